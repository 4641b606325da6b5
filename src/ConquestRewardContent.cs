/*
 * Holds the PvP and PvE conquest rewards parsed from content data and serves them through a static
 * accessor. The constructor records the latest instance, ParseData fills the rewards, and Reward
 * returns null until both steps have happened.
 */
using UnityEngine;
using System.Collections;
using EVDENIX;

public class ConquestRewardContent : ContentRevision 
{
	private static ConquestRewardContent _instance;
	
	private BattleReward _conquestPVP;
	private BattleReward _conquestPVE;
	
	public ConquestRewardContent()
	{
		_instance = this;
	}
	
	public static ConquestRewardContent Instance
	{
		get
		{
			return _instance;
		}
	}
	
	public override void ParseData(IDictionary p_data, bool p_saveJson)
	{
		// Data with neither key is ignored, including the base parse; a missing key keeps its
		// earlier reward.
		if (p_data.Contains("conquest:pvp")
		    || p_data.Contains("conquest:pve"))
		{
			base.ParseData(p_data, p_saveJson);
		
			if (p_data.Contains("conquest:pvp"))
			{
				_conquestPVP = new BattleReward(p_data["conquest:pvp"] as IDictionary);
			}
			
			if (p_data.Contains("conquest:pve"))
			{
				_conquestPVE = new BattleReward(p_data["conquest:pve"] as IDictionary);
			}
		}
	}
	
	public static BattleReward Reward(bool p_PVE)
	{
		BattleReward r = null;
		
		if (_instance != null)
		{
			if (p_PVE)
			{
				r = _instance._conquestPVE;
			}
			else
			{
				r = _instance._conquestPVP;
			}
		}
		
		return r;
	}
}
