/*
 * Builds one mine level from a dictionary: it is passed to the base constructor, then
 * "production_rate" and "max_hold" are parsed as integers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Extends BuildingEvolution for Mine.
/// </summary>
[Serializable]
public class MineEvolution : BuildingEvolution
{
	public MineEvolution(IDictionary p_dictionary) : base(p_dictionary)
	{
		m_productionRate = int.Parse(p_dictionary["production_rate"].ToString());
		m_storageLocal = int.Parse(p_dictionary ["max_hold"].ToString ());
	}

    public int m_storageLocal;

    public float m_productionRate;
}
