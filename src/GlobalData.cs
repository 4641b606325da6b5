/*
 * Holds game-wide tuning values and data lists as a Unity ScriptableObject asset, and refreshes
 * several of those lists from JSON strings. Each Parse method deserializes its string with
 * MiniJSON into a list of dictionaries. Shop products are updated in place, while outposts, mines,
 * storages and the campaign are cleared and rebuilt. ParseOutpostMineData reads m_outposts, so it
 * must run after ParseOutpostsData, which replaces every outpost object and drops mine data
 * attached earlier. Outposts link to maps through Session.AllMaps, so that list must be filled
 * first. A string that does not deserialize to a list makes the cast null, and the foreach then
 * throws.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using EVDENIX;
using EVDENIX.Unity;

[Serializable]
public class GlobalData : ScriptableObject
{
	public string m_version = "1.0";
	public int m_buildVersion = 1;
	public List<UnitData> m_units;

	public List<PVEStageData>	m_PVE;
	public List<Map>			m_maps;
	// data logs
	public string	m_jiverAppID;
	public DebugData m_debugData;

	// evolution var
	public List<string>			m_evolutionsOrdering;
	public float				m_minCoefProdToHarvest = 0.3f;
	
	// battle var
	public int					m_maxNbSquad = 6;
	public float				m_autoStartBattle = 30;
	public float				m_aiRange = 20;
	public float				m_rangeAggroObjective = 6.0f;
	/// <summary>
	/// Space and Header attributes only lay out the Inspector; they do not change the serialized
	/// values.
	/// </summary>
	[Space(20)]
	public float				m_timeDeploy = 10;
	[Header("Range")]
	public float				m_rangeAggroActive = 3.0f;
	public float				m_rangeAggroPassive = 6.0f;
	public float				m_rangeDetourAddedDistance = 6.0f;
	public float				m_rangeShortCombat = 10.0f;
	public float				m_rangeLongCombat = 999;
	/// <summary>
	/// Range(1, 10) only limits the Inspector slider; values assigned from code are not clamped.
	/// </summary>
	[Range(1, 10)]
	[Space(20)]
	public int					m_animIdleCount = 1;
	[Range(1, 10)]
	public int					m_animHurtCount = 1;
	[Range(1, 10)]
	public int					m_animDieCount = 1;
	[Range(1, 10)]
	public int					m_animKnockedDownCount = 1;
	[Range(1, 10)]
	public int					m_animGetUp = 1;
	[Range(1, 10)]
	public int					m_animTalkCount = 1;
	[Space(20)]
	public float				m_deployGroupSeparationCoef = 1.0f;
	public float				m_unitSeparation = 1.0f;
	public float				m_unitSizeWalkingCoef = 1.0f;

	public SequenceData			m_heroShopFirstPurchase;
	public SequenceData			m_tutorialInsufficientCapacity;
	public SequenceData			m_tutorialFirstConquest;
	public SequenceData			m_tutorialHintWorldmap;
	public PVEStageData			m_tutorialConquest;
	public List<Price>			m_tutorialFakeReward;
	public string				m_tutorialPlan;

	// dialog
	public GameObject			m_dialog;
	public SequenceData			m_activeOrder;

	public List<InAppProductData> m_productData;

	#region Aggregation
	[Space(20)]
	public float				m_groupRadiusMin = 1.5f;
	public float				m_groupRadiusMax = 4.0f;
	public float				m_groupRadiusElasticity = 1.5f;
	public float				m_groupRadiusCoefLate = 1.5f;
	public float				m_groupUnitMax = 9;
	#endregion

	#region Collider Coef
	[Space(20)]
	public float				m_colliderUnitCoefCamera = 2.0f;
	public float				m_colliderUnitCoefGroup = 2.0f;
	#endregion

	#region move units
	[Space(20)]
	public float				m_unitMoveAggressive = 1.5f;
	public float				m_unitMoveCamp = 3.0f;
	public float				m_unitMoveLate = 2.0f;
	public float				m_unitMoveWaitLate = 0.75f;
	#endregion

	#region damage
	public int					m_minimumDamage = 20;
	public float				m_frozenDamageCoef = 0.5f;

	#endregion

	#region save
	[Space(20)]
	public float				m_autoSaveFrequency = 5.0f;

	#endregion

	#region Resources
	public List<MineData>		m_minesData;
	public List<StorageData>	m_storagesData;
	public HeroTentData			m_heroTentData;
	#endregion

	#region Campaign
	public List<CampaignStage>	m_campaign;
	#endregion

	#region Map outpost
	public List<OutpostData>	m_outposts;
	#endregion

	#region Camp
	public CampDataBase m_campDataBase = null;
	#endregion

	#region Mutagen
	public MutagenDataBase m_mutagenDataBase = null;
	#endregion

	#region Map
	public EnvironmentType						m_defaultEnvironmentType;
	public List<EnvironmentType>	m_environmentType;
	#endregion

	#region shop
	public Sprite				m_trainingIcon;
	public Sprite				m_turtleIcon;
	public Sprite				m_heroShopIcon;
	#endregion

	#region camera zoom
	[Space(20)]
	public int 					m_zoomInMax = 5;
	public int 					m_zoomOutMax = 20;
	public int 					m_zoomOutMaxTablet = 20;
	#endregion

	#region tutorial
	[Space(20)]
	public List<SequenceData> 	m_tutorial = new List<SequenceData>();
	#endregion

	#region AI
	[Header("AI")]
	[Space(20)]
	public bool					m_aiOn = false;
	[Space(20)]
	public List<MapAreaSetting>	m_areas;

	//AreaState - Squad
	[Space(20)]
	public List<SequenceData>	m_sequencesCommon;
	
	public SequenceData			m_sequenceDie;
	public SequenceData			m_sequenceHurt;
	public SequenceData			m_sequenceLevelUp;
	public SequenceData			m_sequenceVictory;
	
	public SequenceData			m_sequenceNewRookie;
	public SequenceData			m_sequenceNewHero;
	public SequenceData			m_sequenceNewCamp;
	
	//Generic
	[Space(20)]
	public SequenceData			m_sequenceGroupMove;
	
	public SequenceData			m_sequenceGroup;
	#endregion

	#region parsing
	public Color m_defaultArrowShadowColor;

	/// <summary>
	/// Updates only products already listed in m_productData, matching name_key against m_name.
	/// JSON entries with no match are ignored, and listed products missing from the JSON keep their
	/// old values. Each match gets a price built from the amount dictionary, plus its Android and
	/// Apple store identifiers.
	/// </summary>
	public void ParseShop(string p_data)
	{
		IList products = Json.Deserialize(p_data) as IList;

		foreach (IDictionary product in products)
		{
			string productName = product["name_key"].ToString();
			InAppProductData productData = m_productData.Find(p => p.m_name == productName);
			if (productData != null)
			{
				productData.m_amount = new Price(product["amount"] as IDictionary);
				productData.m_androidId = product["android_product_id"].ToString();
				productData.m_appleId = product["apple_item_id"].ToString();
				productData.m_appleProduct = product["apple_product_id"].ToString();
			}
		}
	}

	public void ParseLeagueTypesData(string p_data)
	{
	}

	/// <summary>
	/// Rebuilds m_outposts from scratch with one OutpostData per JSON entry. Each outpost's map is
	/// looked up by name key in Session.AllMaps and stays null when nothing matches. A field that
	/// int.Parse cannot read throws and leaves the list partly rebuilt.
	/// </summary>
	public void ParseOutpostsData(string p_data)
	{
		Debug.Log(p_data);
		m_outposts.Clear();
		IList datas = Json.Deserialize(p_data) as IList;
		
		foreach (IDictionary data in datas)
		{
			OutpostData outpost = new OutpostData();
			outpost.m_location = int.Parse(data["location_index"].ToString());
			outpost.m_mapNameKey = data["name_key"].ToString();
			outpost.m_maxSquads = int.Parse(data["max_num_squads"].ToString());
			outpost.m_controlPoints = int.Parse(data["num_control_points"].ToString());

			Map map = Session.AllMaps.Find(m => m.m_nameKey == outpost.m_mapNameKey);
			outpost.m_map = map;
			
			m_outposts.Add(outpost);
		}
		
		// Example: locations arriving as 3, 1, 2 end as 1, 2, 3.
		m_outposts.Sort((outpostA, outpostB) =>  outpostA.m_location.CompareTo(outpostB.m_location));
	}
	
	/// <summary>
	/// Appends mine entries to outposts already in m_outposts, matched by outpost_name_key; rows
	/// for unknown outposts are skipped. Nothing is cleared first, so a second call without
	/// reparsing outposts adds every row again. Each outpost's mine list is created on its first
	/// row.
	/// </summary>
	public void ParseOutpostMineData(string p_data)
	{
		Debug.Log(p_data);
		
		IList outpostMines = Json.Deserialize(p_data) as IList;
		foreach (IDictionary item in outpostMines)
		{
			string mapNameKey = item["outpost_name_key"].ToString();
			OutpostData outpost = m_outposts.Find(o => o.m_mapNameKey == mapNameKey );
			
			if (outpost != null)
			{
				if (outpost.m_mineData == null)
				{
					outpost.m_mineData = new List<OutpostMineData>();
				}
				
				// Enum.Parse throws if resource_type is not a CurrencyType name or value, and name
				// matching is case-sensitive.
				CurrencyType currencyType = (CurrencyType)Enum.Parse(typeof(CurrencyType), item["resource_type"].ToString());
				string leagueNameKey = item["league_name_key"].ToString();
				int level = int.Parse(item["level"].ToString());
				
				OutpostMineData data = new OutpostMineData();
				data.m_currencyType = currencyType;
				data.m_leagueNameKey = leagueNameKey;
				data.m_mineLevel = level;
				outpost.m_mineData.Add(data);
			}
		}
	}

	/// <summary>
	/// Groups rows by resource_type. The first row of a currency creates its MineData, and later
	/// rows of that currency only add evolutions, kept in JSON order and not sorted. Example: rows
	/// for currencies A, B, A give two MineData, with A holding two evolutions.
	/// </summary>
	public void ParseMineData(string p_data)
	{
		m_minesData.Clear();
		IList datas = Json.Deserialize(p_data) as IList;
		
		foreach (IDictionary data in datas)
		{
			CurrencyType currency = (CurrencyType)Enum.Parse(typeof (CurrencyType), data["resource_type"].ToString());
			
			MineData mineData = m_minesData.Find(d => d.m_currency == currency);
			if (mineData == null)
			{
				mineData = new MineData();
				mineData.m_nameKey = "mine";
				mineData.m_currency = currency;
				mineData.m_evolutions = new List<MineEvolution>();
				
				m_minesData.Add(mineData);
			}
			MineEvolution evolution = new MineEvolution(data);
			mineData.m_evolutions.Add(evolution);
		}
	}

	/// <summary>
	/// Uses the same grouping by currency as ParseMineData. After each row, the touched storage's
	/// evolutions are re-sorted by upgrade level, so rows may arrive in any order.
	/// </summary>
	public void ParseStorageData(string p_data)
	{
		m_storagesData.Clear();
		IList datas = Json.Deserialize(p_data) as IList;
		
		foreach (IDictionary data in datas)
		{
			CurrencyType currency = (CurrencyType)Enum.Parse(typeof (CurrencyType), data["resource_type"].ToString());
			
			StorageData storageData = m_storagesData.Find(d => d.m_currency == currency);
			if (storageData == null)
			{
				storageData = new StorageData();
				storageData.m_nameKey = "storage";
				storageData.m_currency = currency;
				storageData.m_evolutions = new List<StorageEvolution>();
				
				m_storagesData.Add(storageData);
			}
			
			StorageEvolution evolution = new StorageEvolution(data);
			storageData.m_evolutions.Add(evolution);
			
			// Example: levels arriving as 3, 1, 2 end as 1, 2, 3.
			storageData.m_evolutions.Sort((evA, evB) => evA.m_upgrade.m_level.CompareTo(evB.m_upgrade.m_level));
		}
	}

	/// <summary>
	/// Rows for which CreateCampaignStage returns null are dropped, and the rest are sorted by
	/// m_ordering.
	/// </summary>
	public void ParseCampaignData(string p_data)
	{
		m_campaign.Clear();
		IList datas = Json.Deserialize(p_data) as IList;
		
		foreach (IDictionary data in datas)
		{
			CampaignStage campStage = CampaignStage.CreateCampaignStage(data);
			if (campStage != null)
			{
				m_campaign.Add(campStage);
			}
		}
		
		m_campaign.Sort((campA, campB) => campA.m_ordering.CompareTo(campB.m_ordering));
	}
	#endregion
}
