/*
 * Serializable data for one map area: movement coefficients, and the icon, name, effect text and
 * color key used by the popup.
 */
using UnityEngine;

[System.Serializable]
public class MapAreaSetting
{

	#region Variables

    public MapAreaID m_ID;
    public float m_moveAnimCoef;
    public float m_moveCoef;
    public Sprite m_icon = null;
    public string m_name;
    public string m_effect;
    public string m_colorKey;

	#endregion
}
