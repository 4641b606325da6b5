using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A modifier of one unit variable (evolutions and army modifiers name them): while active, the
/// variable m_variableName takes the value m_value.
/// </summary>
[Serializable]
public class MutagenData
{
	public string m_name;
	public string m_variableName;
	public float m_value;
}

/// <summary>
/// Every mutagen of the game, referenced by GlobalData.
/// </summary>
[Serializable]
public class MutagenDataBase : ScriptableObject
{
	public List<MutagenData> m_mutagens = new List<MutagenData>();

	/// <summary>
	/// The mutagen of that name, or null.
	/// </summary>
	public static MutagenData Mutagen(string p_name)
	{
		MutagenDataBase dataBase = Session.Data.m_mutagenDataBase;
		if (dataBase == null)
		{
			return null;
		}
		return dataBase.m_mutagens.Find(m => m.m_name == p_name);
	}
}
