/*
 * Fills the popup's icon, localized title and colored effect text from a map area setting. Each UI
 * element that is left unassigned is simply skipped.
 */
using UnityEngine;
using EVDENIX.Unity;
using UnityEngine.UI;

public class MapAreaDisplay : MonoBehaviour
{

	#region Variables

    public Image m_image = null;
    public Text m_title = null;
    public Text m_effect = null;

	#endregion

	#region Other methods

    public void Init(MapAreaSetting p_setting)
    {

        if (m_image != null)
        {
            m_image.sprite = p_setting.m_icon;          
        }
        if (m_title != null)
        {
            // Only the title is localized; the effect text is shown exactly as stored in the
            // setting.
            m_title.text = LanguageManager.GetStringForKey(p_setting.m_name);
        }
        if (m_effect != null)
        {
            m_effect.text = p_setting.m_effect;
            m_effect.color = ColorPalette.Get(p_setting.m_colorKey);
        }
    }

	#endregion
}
