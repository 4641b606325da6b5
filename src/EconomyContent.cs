/*
 * Prices soft-currency amounts and remaining wait times in premium currency by linear
 * interpolation over tables parsed from content data. ParseData fills four lists of (value,
 * premium) pairs. The static price methods find the pairs just below and above a value, and
 * GetPremiumUsingValues interpolates between them. They read the latest constructed instance
 * without a null check, so one must exist and hold non-empty tables first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Unity.EVDENIX;

[System.Serializable]
public class EconomyPair
{
	public int m_value;
	public int m_premium;
}

public class EconomyContent : ContentRevision 
{
	private static EconomyContent _instance;
	
	public List<EconomyPair> m_freemium1ToPremium = new List<EconomyPair>();
	public List<EconomyPair> m_freemium2ToPremium = new List<EconomyPair>();
	public List<EconomyPair> m_freemium3ToPremium = new List<EconomyPair>();
	
	public List<EconomyPair> m_secondToPremium = new List<EconomyPair>();
	
	public EconomyContent()
	{
		_instance = this;
	}
	
	public static EconomyContent Instance
	{
		get
		{
			return _instance;
		}
	}
	
	public override void ParseData(IDictionary p_data, bool p_saveJson)
	{
		// Unless all four tables are present, nothing is cleared and the base parse is skipped.
		if (p_data.Contains("seconds")
			&& p_data.Contains("freemium1")
		    && p_data.Contains("freemium2")
		    && p_data.Contains("freemium3"))
		{
			base.ParseData(p_data, p_saveJson);

			m_secondToPremium.Clear();
			m_freemium1ToPremium.Clear();
			m_freemium2ToPremium.Clear();
			m_freemium3ToPremium.Clear();
			IDictionary secondToPremium = p_data["seconds"] as IDictionary;
			
			// Keys and values must be integer strings, since int.Parse throws otherwise. Pairs
			// keep the dictionary's enumeration order, and the lookups below stop at the first
			// larger key, so they expect ascending keys.
			foreach (string key in secondToPremium.Keys)
			{
				EconomyPair pair = new EconomyPair();
				pair.m_value = int.Parse(key);
				pair.m_premium = int.Parse(secondToPremium[key].ToString());
				m_secondToPremium.Add(pair);
			}	
			
			IDictionary freemium1 = p_data["freemium1"] as IDictionary;
			
			foreach (string key in freemium1.Keys)
			{
				EconomyPair pair = new EconomyPair();
				pair.m_value = int.Parse(key);
				pair.m_premium = int.Parse(freemium1[key].ToString());
				m_freemium1ToPremium.Add(pair);
			}	
			
			IDictionary freemium2 = p_data["freemium2"] as IDictionary;
			
			foreach (string key in freemium2.Keys)
			{
				EconomyPair pair = new EconomyPair();
				pair.m_value = int.Parse(key);
				pair.m_premium = int.Parse(freemium2[key].ToString());
				m_freemium2ToPremium.Add(pair);
			}	
			
			IDictionary freemium3 = p_data["freemium3"] as IDictionary;
			
			foreach (string key in freemium3.Keys)
			{
				EconomyPair pair = new EconomyPair();
				pair.m_value = int.Parse(key);
				pair.m_premium = int.Parse(freemium3[key].ToString());
				m_freemium3ToPremium.Add(pair);
			}	
			
		}
	}
	
	/// <summary>
	/// Sums the per-currency prices with a floor of 1, so an empty list or all-zero amounts still
	/// cost 1.
	/// </summary>
	public static int GetPremiumPriceForFreemium(List<Money> p_freemiums)
	{
		int r = 0;
		
		for (int i=0; i<p_freemiums.Count; ++i)
		{
			Money money = p_freemiums[i];
			r+= GetPremiumPriceForFreemium(money);
		}
		
		if (r <= 0)
		{
			r = 1;
		}
		return r;
	}
	
	private static int GetPremiumPriceForFreemium(Money p_freemium)
	{
		int r = 0;
		
		
		// Non-positive amounts and currencies other than Freemium1 to Freemium3 price at 0.
		if (p_freemium.m_value > 0)
		{
			List<EconomyPair> values = null;
			
			switch (p_freemium.m_currency)
			{
			case CurrencyType.Freemium1:
				values = Instance.m_freemium1ToPremium;
				break;
			case CurrencyType.Freemium2:
				values = Instance.m_freemium2ToPremium;
				break;
			case CurrencyType.Freemium3:
				values = Instance.m_freemium3ToPremium;
				break;
			}
			
			if (values != null)
			{
				EconomyPair min = values[0];
				EconomyPair max = values[0];
				
				// With [(100,1),(1000,5),(10000,20)] and 500, min stays (100,1) and max stops at
				// (1000,5). Above the last key, max is the last pair and min the one before, so
				// 20000 extrapolates to (19000/9000)*15 = 31, plus 5 gives 36.
				for (int i=0; i<values.Count; ++i)
				{
					EconomyPair v = values[i];
					max = v;
					if (v.m_value > p_freemium.m_value || max == values[values.Count-1])
					{
						break;
					}
					min = v;
				}
				
				r += GetPremiumUsingValues(min, max, p_freemium.m_value);
			}
		}
		
		return r;
	}
	
	public static int GetPremiumPriceForTime(int p_timeInSeconds, int p_timeTotalInSeconds)
	{
		if (p_timeInSeconds <= 0) return 0;
		
		// A remaining time longer than the total becomes the total, giving a ratio of 1.
		if (p_timeInSeconds > p_timeTotalInSeconds)
		{
			p_timeTotalInSeconds = p_timeInSeconds;
		}
		
		EconomyPair min = Instance.m_secondToPremium[0];
		EconomyPair max = Instance.m_secondToPremium[0];
		
		for (int i=0; i<Instance.m_secondToPremium.Count; ++i)
		{
			EconomyPair v = Instance.m_secondToPremium[i];
			max = v;
			if (v.m_value > p_timeTotalInSeconds || max == Instance.m_secondToPremium[Instance.m_secondToPremium.Count-1])
			{
				break;
			}
			min = v;
		}
		
		// The full duration is priced, then scaled by the share still remaining. With
		// (60,1),(3600,10), a total of 1800 and 900 left, the full price is 4+1 = 5, and half of
		// it truncates to 2.
		float ratio = (float)p_timeInSeconds / (float)p_timeTotalInSeconds;
		int r = (int)(GetPremiumUsingValues(min, max, p_timeTotalInSeconds) * ratio);
		if (r <= 0)
		{
			r = 1;
		}
		return r;
	}

	private static int GetPremiumUsingValues(EconomyPair p_min, EconomyPair p_max, int p_value)
	{
		// Values below the lowest key cost 1. Otherwise: 500 between (100,1) and (1000,5) gives
		// (400/900)*4 = 1.78, truncated to 1, plus 1 gives 2.
		if (p_value < p_min.m_value)
		{
			return 1;
		}
		
		float ratio = (float)(p_value - p_min.m_value) / (p_max.m_value - p_min.m_value);
		return (int)(ratio * (p_max.m_premium - p_min.m_premium)) + p_min.m_premium;
	}
}
