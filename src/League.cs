/*
 * Holds one league's standings: its entries, the reward data looked up by name at construction,
 * and the end timestamp. TimeLeft counts down from that timestamp and turns negative once it has
 * passed.
 */
using UnityEngine;
using System.Collections.Generic;
using EVDENIX;
using EVDENIX.Unity;

public class LeagueUpdateEvent
{
}

public class League
{
	private List<LeagueEntry> _entries;
	
	private LeagueReward _data;
	private int _leagueEnd;
	private string _channelURL;
	
	public League(string p_name, int p_leagueEnd, string p_channelURL = "")
	{
		_leagueEnd = p_leagueEnd;
		_data = LeagueContent.Reward(p_name);
		_entries = new List<LeagueEntry>();
		_channelURL = p_channelURL;
	}
	
	public double TimeLeft
	{
		get
		{
			double r = _leagueEnd - Utils.TimestampDouble(true);
			return r;
		}
	}
	
	public int LeagueEnd
	{
		get
		{
			return _leagueEnd;
		}
	}
	
	public LeagueReward Data
	{
		get
		{
			return _data;
		}
	}
	
	public int TopSize
	{
		get
		{
			// With factor 0.1, max 10 and 45 entries, (int)4.5+1 = 5 and min(10,5) = 5; an empty
			// league gives 1 unless the max is lower.
			return Mathf.Min(LeagueContent.TopSizeMax(Data.m_name), (int)(LeagueContent.TopSizeFactor(Data.m_name) * _entries.Count) + 1);
		}
	}
	
	public List<LeagueEntry> Entries
	{
		get
		{
			return _entries;
		}
	}
	
	public string ChannelURL
	{
		get
		{
			return _channelURL;
		}
	}
	
	public LeagueEntry UserEntry
	{
		get
		{
			return Entries.Find( delegate(LeagueEntry l)
			{
				return l.m_name == Session.UserCurrent.NickName;
			} );
		}
	}
}
