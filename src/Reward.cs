/*
 * Reward pairs a price with a league-point count, and two rewards can be added together.
 * BattleReward keeps one reward per battle outcome band, built from a dictionary or a list of six
 * prices. It maps a victory fraction to that band's price or league points. Add returns a new
 * BattleReward with a reward added to every band, leaving the original's fields unassigned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class Reward
{
	public Reward ()
	{
		m_price = new Price();
	}
	
	public Reward(Price p_price, int p_leaguePoint)
	{
		m_price = p_price;
		m_leaguePoint = p_leaguePoint;
	}
	
	/// <summary>
	/// The whole dictionary is passed to Price. league_points is optional and defaults to 0.
	/// </summary>
	public Reward(IDictionary p_dictionary)
	{
		m_price = new Price(p_dictionary);
		
		if (p_dictionary.Contains("league_points"))
		{
			m_leaguePoint = int.Parse(p_dictionary["league_points"].ToString());
		}
	}
	
	public Price m_price {get; set;}
	public int m_leaguePoint {get; set;}	
	
	// Combine two rewards as one
	public static Reward operator +(Reward r1, Reward r2)
	{
		return new Reward()
		{
			m_leaguePoint = r1.m_leaguePoint + r2.m_leaguePoint,
			m_price = r1.m_price + r2.m_price
		};
	}
}

public class BattleReward
{
	private Reward _epicDefeat;
    private Reward _totalDefeat;
	private Reward _defeat;
	private Reward _victory;
	private Reward _goodVictory;
	private Reward _perfectVictory;
	
	public BattleReward() 
	{
	}
	
	public BattleReward(IDictionary p_dictionary)
	{
		// epic_defeat is optional; the other five keys are read unchecked. When epic_defeat is
		// absent, that band stays null until Add fills it with the additive reward alone.
		if (p_dictionary.Contains("epic_defeat"))
		{
			_epicDefeat = new Reward(p_dictionary["epic_defeat"] as IDictionary);
		}
		_totalDefeat = new Reward(p_dictionary["total_defeat"] as IDictionary);
		_defeat = new Reward(p_dictionary["defeat"] as IDictionary);
		_victory = new Reward(p_dictionary["victory"] as IDictionary);
		_goodVictory = new Reward(p_dictionary["good_victory"] as IDictionary);
		_perfectVictory = new Reward(p_dictionary["perfect_victory"] as IDictionary);
	}
	
	/// <summary>
	/// Expects at least six prices, ordered from epic defeat to perfect victory, each given zero
	/// league points.
	/// </summary>
	public BattleReward(List<Price> p_prices)
	{
		_epicDefeat = new Reward(p_prices[0], 0);
		_totalDefeat = new Reward(p_prices[1], 0);
		_defeat = new Reward(p_prices[2], 0);
		_victory = new Reward(p_prices[3], 0);
		_goodVictory = new Reward(p_prices[4], 0);
		_perfectVictory = new Reward(p_prices[5], 0);
	}	
				
	/// <summary>
	/// A null band receives additiveReward itself rather than a sum, so that band and the argument
	/// are the same object.
	/// </summary>
	public BattleReward Add (Reward additiveReward)
	{
		BattleReward result = new BattleReward();
				
		if (_epicDefeat != null)
		{
			result._epicDefeat = _epicDefeat + additiveReward;
		}
		else
		{
			result._epicDefeat = additiveReward;
		}
		
		if (_totalDefeat != null)
		{
			result._totalDefeat = _totalDefeat + additiveReward;
		}
		else
		{
			result._totalDefeat = additiveReward;
		}
		
		if (_defeat != null)
		{
			result._defeat = _defeat + additiveReward;
		}
		else
		{
			result._defeat = additiveReward;
		}
		
		if (_victory != null)
		{
			result._victory = _victory + additiveReward;
		}
		else
		{
			result._victory = additiveReward;
		}
		
		if (_goodVictory != null)
		{
			result._goodVictory = _goodVictory + additiveReward;
		}
		else
		{
			result._goodVictory = additiveReward;
		}
		
		if (_perfectVictory != null)
		{
			result._perfectVictory = _perfectVictory + additiveReward;
		}
		else
		{
			result._perfectVictory = additiveReward;
		}
		
		return result;
	}
	
	/// <summary>
	/// Bands: exactly 0 is epic defeat, below 0.3 is total defeat (negatives included), below 0.5
	/// is defeat, below 0.7 is victory, below 1 is good victory, and 1 or more is perfect. Example:
	/// 0.65 fails the first three tests and returns the victory price.
	/// </summary>
	public Price ComputeRewardPrice (float p_percentVictory)
	{
		if (p_percentVictory == 0)
			return _epicDefeat.m_price;

		if (p_percentVictory < 0.3)
			return _totalDefeat.m_price;

		if (p_percentVictory < 0.5)
			return _defeat.m_price;
		
		if (p_percentVictory < 0.7)
			return _victory.m_price;
		
		if (p_percentVictory < 1.0f)
			return _goodVictory.m_price;
		
		return _perfectVictory.m_price;
	}
		
	/// <summary>
	/// Uses the same thresholds as ComputeRewardPrice, so one fraction selects the same band in
	/// both methods.
	/// </summary>
	public int ComputeRewardLeaguePoint (float p_percentVictory)
	{
		if (p_percentVictory == 0)
			return _epicDefeat.m_leaguePoint;

		if (p_percentVictory < 0.3)
			return _totalDefeat.m_leaguePoint;

		if (p_percentVictory < 0.5)
			return _defeat.m_leaguePoint;
		
		if (p_percentVictory < 0.7)
			return _victory.m_leaguePoint;
		
		if (p_percentVictory < 1.0f)
			return _goodVictory.m_leaguePoint;	
		
		return _perfectVictory.m_leaguePoint;
	}		
}
