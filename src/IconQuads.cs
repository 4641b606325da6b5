using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

[System.Serializable]
public class IconQuadsEntry
{
	public string m_name;
	public int m_material = 1;
	public int m_size = 32;
	public float m_x;
	public float m_y;
	public float m_width = 1f;
	public float m_height = 1f;
}

/// <summary>
/// Icons inside texts. A text names an icon with &lt;quad class=NAME&gt; (or class="NAME", with or
/// without a closing slash); WriteQuadsClass turns it into the rich text quad of that icon in the
/// icon material. Unknown names, or no "IconQuads" resource, leave the text as it is.
/// </summary>
[System.Serializable]
public class IconQuads : ScriptableObject
{
	public List<IconQuadsEntry> m_quads;

	private static IconQuads _data;
	private static readonly Regex _quadClass = new Regex("<quad\\s+class\\s*=\\s*\"?([^\"\\s/>]+)\"?\\s*/?>");

	public static string WriteQuadsClass(string p_text)
	{
		if (string.IsNullOrEmpty(p_text))
			return p_text;

		if (_data == null)
			_data = Resources.Load<IconQuads>("IconQuads");
		if (_data == null || _data.m_quads == null)
			return p_text;

		return _quadClass.Replace(p_text, delegate(Match p_match)
		{
			IconQuadsEntry entry = _data.m_quads.Find(q => q.m_name == p_match.Groups[1].Value);
			if (entry == null)
				return p_match.Value;

			return string.Format(CultureInfo.InvariantCulture, "<quad material={0} size={1} x={2} y={3} width={4} height={5} />",
				entry.m_material, entry.m_size, entry.m_x, entry.m_y, entry.m_width, entry.m_height);
		});
	}
}
