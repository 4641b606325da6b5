/*
 * Describes one league: its top and other rewards, top-group sizing, unlocked stage and threshold.
 * The localized name, icons and colour are looked up by prefixing m_name, so a league named gold
 * reads league.gold, icon.league.gold, iconBig.league.gold and colour league.gold.
 */
using UnityEngine;
using EVDENIX;
using EVDENIX.Unity;

public class LeagueReward 
{
	public string m_name;
	
	public Price m_rewardTop;
	public Price m_rewardOther;
	public float m_topSizeFactor;
	public int m_topSizeMax;
	
	public string m_stageUnlock;
	public int m_threshold;
	
	public LeagueReward(string p_name, Price p_rewardTop, Price p_rewardOther, float p_topSizeFactor, int p_topSizeMax, string p_stageUnlock, int p_threshold)
	{
		m_name = p_name;
		m_rewardTop = p_rewardTop;
		m_rewardOther = p_rewardOther;
		m_topSizeFactor = p_topSizeFactor;
		m_topSizeMax = p_topSizeMax;
		m_stageUnlock = p_stageUnlock;
		m_threshold = p_threshold;
	}
	
	public string NameLocalized
	{
		get
		{
			return LanguageManager.GetStringForKey("league." + m_name);
		}
	}
	
	public Sprite Icon
	{
		get
		{
			return SpriteCollection.Get("icon.league." + m_name);
		}
	}
	
	public Sprite IconBig
	{
		get
		{
			return SpriteCollection.Get("iconBig.league." + m_name);
		}
	}

	public Color Color
	{
		get
		{
			return ColorPalette.Get("league." + m_name);
		}
	}
}
