/*
 * Builds an end-of-season league result from a parsed dictionary: each optional key is parsed into
 * a field when present, and absent price keys become empty prices. The leaderboard is rebuilt into
 * a fresh League named after the reward data. Construction also changes the session: on promotion
 * it adds the new league's stage unlock to the current user's unlocked options. CumulatedRewards
 * sums the three prices, and SendCollectEventFrom publishes one collect event per positive amount
 * in that sum.
 */
using UnityEngine;
using System.Collections;
using EVDENIX;
using System.Collections.Generic;

public class LeagueResult
{
	public bool m_promotion;
	public bool m_demotion;
	public int m_rank;
	public int m_oldLeaguePoints;
	public int m_newTrophies; // new trophies number
	public int m_bonusTrophies;
	public string m_previousLeagueNameKey;
	public string m_newLeagueNameKey;
	public long m_newSeasonEndAt;
	public Price m_unharvested;
	public bool m_reset;
	public int m_leaguePointConverted;
	public Price m_convertedMoney;
	public Price m_previousSeasonReward;
	public bool m_demotedForAbsence;
	public League m_lastLeague;
	public LeagueReward m_data;
	public string m_unlock;

	/// <summary>
	/// Values are parsed from their ToString form, so a key that is present but holds a non-numeric
	/// or non-boolean value throws FormatException. A missing key leaves the field at its default
	/// of false, 0 or null.
	/// </summary>
	public LeagueResult (IDictionary p_dictionary)
	{
		if (p_dictionary.Contains ("promotion"))
		{
			m_promotion = bool.Parse (p_dictionary["promotion"].ToString());
		}
		
		if (p_dictionary.Contains ("demotion"))
		{
			m_demotion = bool.Parse (p_dictionary["demotion"].ToString());
		}
		
		if (p_dictionary.Contains ("rank"))
		{
			m_rank = int.Parse (p_dictionary["rank"].ToString());
		}
		
		if (p_dictionary.Contains ("previous_league_name_key"))
		{
			m_previousLeagueNameKey = p_dictionary["previous_league_name_key"].ToString();			
		}
		
		if (p_dictionary.Contains ("new_league_name_key"))
		{
			m_newLeagueNameKey = p_dictionary["new_league_name_key"].ToString();
		}

		if (p_dictionary.Contains ("unharvested_money"))
		{
			m_unharvested = new Price (p_dictionary["unharvested_money"] as IDictionary);
		}
		else
		{
			m_unharvested = new Price();
		}

		if (p_dictionary.Contains ("trophies"))
		{
			m_newTrophies = int.Parse (p_dictionary["trophies"].ToString());
		}

		if (p_dictionary.Contains ("trophy_bonus"))
		{
			m_bonusTrophies = int.Parse (p_dictionary["trophy_bonus"].ToString());
		}

		if (p_dictionary.Contains ("previous_season_score"))
		{
			m_leaguePointConverted = int.Parse (p_dictionary["previous_season_score"].ToString());
		}
		// Nothing in this constructor fills m_convertedMoney, so it adds nothing to
		// CumulatedRewards unless assigned afterwards.
		m_convertedMoney = new Price();

		if (p_dictionary.Contains ("previous_season_reward"))
		{
			m_previousSeasonReward = new Price (p_dictionary["previous_season_reward"] as IDictionary);
		}
		else
		{
			m_previousSeasonReward = new Price ();
		}

		if (p_dictionary.Contains("demoted_for_absence"))
		{
			m_demotedForAbsence = bool.Parse (p_dictionary ["demoted_for_absence"].ToString ());
		}

		// reward bonus is calculated on the reward of previous league
		if (!string.IsNullOrEmpty(m_previousLeagueNameKey))
		{
			m_data = LeagueContent.Reward(m_previousLeagueNameKey);
		}
		
		// Falls back to the current league's data when there was no previous key or the lookup
		// returned null. m_data must be non-null below, since its m_name names the rebuilt league.
		if (m_data == null)
		{
			m_data = Session.LeagueCurrent.Data;
		}
		if (m_promotion && m_newLeagueNameKey != null)
		{
			LeagueReward promotedData = LeagueContent.Reward(m_newLeagueNameKey);
			// The unlock is recorded only if the user lacks it. If the option is already unlocked,
			// m_unlock stays null, so the same unlock is not reported twice.
			if (promotedData != null && !string.IsNullOrEmpty(promotedData.m_stageUnlock) && !Session.UserCurrent.OptionsUnlocked.Contains(promotedData.m_stageUnlock))
			{
				m_unlock = promotedData.m_stageUnlock;
				Session.UserCurrent.OptionsUnlocked.Add(promotedData.m_stageUnlock);
			}
		}

		// compute league result
		m_lastLeague = new League(m_data.m_name, 0, string.Empty);
		// Unlike the other keys, leaderboard is read without a Contains check. Entries missing
		// either nick or score are skipped.
		foreach (IDictionary entry in p_dictionary["leaderboard"] as IEnumerable)
		{
			if (entry.Contains ("nick") && entry.Contains("score"))
			{
				string name = entry["nick"] as string;
				int score = int.Parse (entry["score"].ToString());
				// The user's own score is found by nickname. If several entries share it, the last
				// one wins; if none match, m_oldLeaguePoints stays 0.
				if (name == Session.UserCurrent.NickName)
				{
					m_oldLeaguePoints = score;
				}
				LeagueEntry leagueEntry = new LeagueEntry (m_lastLeague, name, score);
				m_lastLeague.Entries.Add (leagueEntry);
			}
		}
	}

	//
	// Returns the sum of all rewards available for the result of this league
	//
	public Price CumulatedRewards
	{
		get
		{
			return m_previousSeasonReward + m_convertedMoney + m_unharvested;
		}
	}

	//
	// Send an event for each rewards
	//
	public void SendCollectEventFrom(Vector3 p_position)
	{
		// CumulatedRewards builds a new sum on each access, and this loop reads it for both the
		// count and each element.
		for (int i = 0; i < CumulatedRewards.m_values.Count; i++ )
		{
			Money money = CumulatedRewards.m_values[i];
			// Zero or negative amounts are skipped, so only currencies with a positive total
			// produce a LeagueResultCollectEvent starting at p_position.
			if (money.m_value > 0)
			{
				NotificationSystem.Publish (new LeagueResultCollectEvent (p_position, money.m_value, money.m_currency));
			}
		}
	}

}

/// <summary>
/// Pairs a result with reward data for listeners; it holds the two references and nothing else.
/// </summary>
public class LeagueResultDisplayEvent
{
	public LeagueResult m_result;
	public LeagueReward m_data;

	public LeagueResultDisplayEvent(LeagueResult p_result, LeagueReward p_data)
	{
		m_result = p_result;
		m_data = p_data;
	}
}
