/*
 * Defines the configuration of a unit type: a ScriptableObject holding data, display, UI, model
 * and sequence settings, plus per-level evolution entries built from dictionaries.
 * UnitEvolutionData reads optional keys, then derives its sort type from the category and collects
 * its mutagen keys. UnitData exposes derived values such as the leadership key, localized names,
 * maximum level and attack range. ComputedVariableInt reads an integer stat from a variable bundle
 * and scales it by coefficients.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EVDENIX.Unity;

// Unit information definition
[Serializable]
public class PowerInfo
{
	public Sprite 	m_icon;

	public string 	m_nameKey;
	public string 	m_descriptionBattleKey;
	public string   m_descriptionPlanKey; 
	public string 	m_loadingBattleKey;
	public string	m_videoUrl;
	public string 	m_youtubeUrl;
}

[Serializable]
public class UnitEvolutionData
{
	// Unit core data
	public string				m_name;
	public string				m_category;
	public SortType				m_sortType;
	/// <summary>
	/// Read from the is_free key.
	/// </summary>
	public bool					m_auto;
	public bool         		m_isStarter;
	/// <summary>
	/// Read from the min_hero_level key.
	/// </summary>
	public int					m_minUnitLevel;
	public int					m_minCampLevel;
	public int					m_minMasterLockLevel;

	public Upgrade				m_upgrade;
	public List<string>			m_mutagens;	//List of mutagens' nameKey

	/// <summary>
	/// Each key is optional and leaves its field at the default when absent. The integer keys also
	/// tolerate a null value. int.Parse and bool.Parse throw on text that is not an integer or not
	/// true or false. The Upgrade is built from the same dictionary.
	/// </summary>
	public UnitEvolutionData(IDictionary p_dictionary)
	{
		m_upgrade = new Upgrade(p_dictionary);

		// Name (for data)
		if(p_dictionary.Contains("name_key"))
			m_name = p_dictionary["name_key"].ToString();

		// Auto
		if(p_dictionary.Contains("is_free"))
			m_auto = bool.Parse(p_dictionary["is_free"].ToString());

		// Category
		if(p_dictionary.Contains("category"))
			m_category = p_dictionary["category"].ToString();

		// Min camp level
		if(p_dictionary.Contains("min_camp_level") && p_dictionary["min_camp_level"] != null)
			m_minCampLevel = int.Parse(p_dictionary["min_camp_level"].ToString());

		// Is starter
		if(p_dictionary.Contains("is_starter"))
			m_isStarter = bool.Parse(p_dictionary["is_starter"].ToString());

		// Min hero level
		if(p_dictionary.Contains("min_hero_level") && p_dictionary["min_hero_level"] != null)
			m_minUnitLevel = int.Parse(p_dictionary["min_hero_level"].ToString());
		
		// Min Master Lock level
		if(p_dictionary.Contains("min_master_lock_level") && p_dictionary["min_master_lock_level"] != null)
			m_minMasterLockLevel = int.Parse(p_dictionary["min_master_lock_level"].ToString());

		// Runs after the category has been read, because the sort type is derived from it.
		SetSortType();
		UpdateMutagens(p_dictionary);
	}

	/// <summary>
	/// Sets the SortType of this instance using the category.
	/// There are 2 special types (Leadership and Power) in the enum, all the rest use the Stat type.
	/// If the Category identifies any of those two, return the special type. Return the Stat type otherwise.
	/// </summary>
	private void SetSortType()
	{
		m_sortType = SortType.Stat;

		if (!string.IsNullOrEmpty(m_category))
		{
			// Both checks run, so a category containing both words ends up as Power. These are
			// substring matches: a category such as stat.leadership.bonus gives Leadership.
			if (m_category.Contains("leadership"))
				m_sortType = SortType.Leadership;
			if (m_category.Contains("ability"))
				m_sortType = SortType.Power;
		}
	}

	private void UpdateMutagens(IDictionary p_dictionary)
	{
		// Always a fresh list, left empty when the key is absent. When present, the key's value
		// must be a list.
		m_mutagens = new List<string>();
		if(p_dictionary.Contains("game_modifiers_name_key"))
		{
			IList modifiers = p_dictionary["game_modifiers_name_key"] as IList;

			for(int i = 0; i < modifiers.Count; ++i)
			{
				string nameKey = modifiers[i].ToString();
				m_mutagens.Add(nameKey);
			}	
		}
	}
}

[Serializable]
public class UnitData : ScriptableObject
{
	[Header("Data")]
	public int 					m_battleValue = 50;
	public bool 				m_isSelectable = true;
	public string 				m_nameKey;
	public string 				m_pluralNameKey;
	public bool 				m_canRotate = true;
	public bool 				m_targetObjective = true;

	[Space (20)]
	public ActiveOrderType 		m_pathTypeOverride;
	public GameObject 			m_pathDestination;

	public VariableBundle		m_template;

	public SkillCategory 		m_categoryHp;
	public SkillCategory 		m_categoryArmor;
	public SkillCategory 		m_categoryCloseDamage;
	public SkillCategory 		m_categoryRangedDamage;

	[Space (20)]
	public int 					m_ordering;
	
	[Space (20)]
	public bool					m_summon;
	public string 				m_soundSelection;
	public string 				m_soundAttackClose;
	public string 				m_soundDeath;
	public string 				m_soundEpic;
	public string 				m_soundDialog;
	
	[Header("Display")]
	public bool 				m_isHero;

	public bool 				m_displayLifeBar;
	public bool 				m_isMounted;
	public float 				m_modelScale = 1.0f;
	public bool					m_useNavMesh = true;
    public float			    m_rangeAggroPassiveOverride = 0.0f;

	[Header("Unlock")]
	public SequenceData 		m_unlockSequence;

	[Header("UI")]
	public Sprite 				m_imageFull;
	public Sprite 				m_icon;
	public Sprite 				m_iconAttack;
	public Sprite 				m_portrait;
	public Sprite 				m_iconHead;
	public Texture				m_iconBanner;
	public Color				m_heroBannerColor;
	public Mesh					m_heroBannerMesh;
	public PowerInfo 			m_power1;
	public Color 				m_backgroundColor;
	public Color 				m_arrowLitColor;
	public Color 				m_arrowUnlitColor;

	public Availability			m_availability;
	
	[Header("Model")]
	public List<GameObject>		m_model;
	public List<GameObject>		m_model_opp;
	public List<GameObject>		m_modelMounted;
	public float 				m_size;

	[Space (20)]
	public SequenceData 		m_actionClose;
	public SequenceData 		m_actionRanged;
	public float 				m_actionCloseRange = 1.1f;

	public AttackRangedType 	m_attackRangedType;

	public List<SequenceData>	m_additionalSequences;

	public SequenceData			m_specificHurtSequence;
	public SequenceData			m_specificDieSequence;

	public SequenceData			m_specificGroupMoveSequence;

	public List<UnitEvolutionData> m_evolutions;
	
	public List<UnitFlag> m_defaultFlags;

	private string _leadershipName;

	public string LeadershipName
	{
		get
		{
			// Built once and then cached. Removes unit. and .name from the name key, so
			// unit.archer.name becomes leadership.archer. Replace removes every occurrence, not
			// only the prefix and suffix.
			if(string.IsNullOrEmpty(_leadershipName))
				_leadershipName =  "leadership." + m_nameKey.Replace("unit.","").Replace(".name","");
			return _leadershipName;
		}
	}

	public string 	LocalizedName 		{ get { return LanguageManager.GetStringForKey(m_nameKey); } }
	public string 	LocalizedNamePlural { get { return LanguageManager.GetStringForKey(m_pluralNameKey); } }

	/// <summary>
	/// Level of the last evolution entry, or 1 when there are none. For example, evolutions with
	/// levels 2, 3 and 4 give 4.
	/// </summary>
	public int		MaxLevel	{ get { return m_evolutions.Count > 0 ? m_evolutions[m_evolutions.Count - 1].m_upgrade.m_level : 1; } }
	
	/// <summary>
	/// Short and Long types use the session-wide combat ranges. Any other type uses
	/// m_actionCloseRange, which defaults to 1.1.
	/// </summary>
	public float	AttackRange	{ get { return m_attackRangedType == AttackRangedType.Short ? Session.Data.m_rangeShortCombat : (m_attackRangedType == AttackRangedType.Long ? Session.Data.m_rangeLongCombat : m_actionCloseRange); } }
	
	/// <summary>
	/// Returns 0 for a missing bundle or a missing or non-integer variable. The value is scaled
	/// first by coef.power and then by the variable's own coef entry, truncating to int after each
	/// step. Example: 7 with a coef.power of 1.5 gives 10, then a coef.hp of 1.5 gives 15. A
	/// coefficient that is absent is skipped.
	/// </summary>
	public static int ComputedVariableInt(VariableBundle p_bundle, string p_variableName)
	{
		int typedValue = 0;
		if(p_bundle != null)
		{
			VariableInt variable = p_bundle.Get(p_variableName) as VariableInt;
			if(variable != null)
			{
				typedValue = variable.Value;

                VariableFloat coefPower = p_bundle.Get("coef.power") as VariableFloat;
                if (coefPower != null)
                {
                    float result = typedValue * coefPower.Value;
                    typedValue = (int)result;
                }

                coefPower = p_bundle.Get("coef." + p_variableName) as VariableFloat;
                if (coefPower != null)
                {
                    float result = typedValue * coefPower.Value;
                    typedValue = (int)result;
                }
			}
		}
		return typedValue;
	}
}
