/*
 * Resource asset mapping names to sprites, loaded lazily from "SpriteCollection" on first access.
 * Get scans the list in order and returns the first exact name match, or null when nothing
 * matches.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpriteCollectionEntry
{
	public string m_name;
	public Sprite m_sprite;
}

[System.Serializable]
public class SpriteCollection : ScriptableObject
{
	public List<SpriteCollectionEntry> m_sprites;
	
	private static SpriteCollection _data;
	private static SpriteCollection Data
	{
		get
		{
			PreloadData();
			return _data;
		}
	}

	public static void PreloadData()
	{
		// Loads only once; later calls reuse the cached asset.
		if( _data == null )
			_data = Resources.Load<SpriteCollection>("SpriteCollection");
	}

	public static Sprite Get(string p_name)
	{
		Sprite sprite = null;
		for (int i = 0; i < Data.m_sprites.Count; i++)
		{
			SpriteCollectionEntry entry = Data.m_sprites[i];
			if (entry.m_name == p_name)
			{
				sprite = entry.m_sprite;
				break;
			}
		}
		return sprite;
	}
}
