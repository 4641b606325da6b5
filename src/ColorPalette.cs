/*
 * Named colour list kept in a ScriptableObject. It is loaded from the Resources asset
 * "ColorPalette" on first use and cached in a static field. Get returns the first entry whose name
 * matches, and Has reports whether any entry matches.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ColorPaletteEntry
{
    public string m_name;
    public Color m_color;
}

[System.Serializable]
public class ColorPalette : ScriptableObject
{
    public List<ColorPaletteEntry> m_colors;

    private static ColorPalette _data = null;

    private static ColorPalette Data
    {
        get
        {
            if (_data == null)
            {
                _data = Resources.Load<ColorPalette>("ColorPalette");
            }

            return _data;
        }
    }

    public static Color Get(string p_name)
    {
        ColorPaletteEntry entry = null;

        ColorPalette data = Data;
        for (int i = 0; i < data.m_colors.Count; i++)
        {
            ColorPaletteEntry color = data.m_colors[i];
            if (color.m_name == p_name)
            {
                entry = color;
                break;
            }
        }

        // An unknown name leaves entry null, so this line throws. Check with Has first when the
        // name may be absent.
        return entry.m_color;
    }

    public static bool Has(string p_name)
    {
        return Data.m_colors.Find(delegate (ColorPaletteEntry c) { return c.m_name == p_name; }) != null;
    }
}
