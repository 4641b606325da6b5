using System;
using EVDENIX.Unity;
using UnityEngine;

/// <summary>
/// Data class holding the name, icons and color of one league.
/// </summary>
[Serializable]
public class LeagueData
{
    public string m_name;
    public Sprite m_icon;
    public Sprite m_iconBig;
    public Color m_color;

    private string _nameLocalized;
    public string NameLocalized
    {
        get
        {
            // Caches the lookup only once it gives a non-empty result, so a missing key is looked
            // up again on each read.
            if (!string.IsNullOrEmpty(m_name) && string.IsNullOrEmpty(_nameLocalized))
            {
                _nameLocalized = LanguageManager.GetStringForKey("league." + m_name);
            }
            return _nameLocalized;
        }
    }
}
