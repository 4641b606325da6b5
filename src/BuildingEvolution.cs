/*
 * Builds a building evolution from a parsed data dictionary: the upgrade is read from the whole
 * dictionary, plus an optional minimum master lock level.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class BuildingEvolution {
	public Upgrade			m_upgrade;
	public int				m_minMasterLockLevel;

	// CONSTRUCTOR
	public BuildingEvolution() {
		m_upgrade = new Upgrade();
	}

    public BuildingEvolution(IDictionary p_dic) {
		ParseData(p_dic);
	}
	
	// FUNCTIONS
	public void			ParseData(IDictionary p_dic) {
		m_upgrade = new Upgrade(p_dic);

		// A missing or null key leaves the level at 0; otherwise its text must parse as an
		// integer, or Int32.Parse throws.
		if(p_dic.Contains("min_master_lock_level") && p_dic["min_master_lock_level"] != null) {
			m_minMasterLockLevel = Int32.Parse(p_dic["min_master_lock_level"].ToString());
		}

    }

}
