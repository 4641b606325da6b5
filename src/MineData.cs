using System;
using System.Collections.Generic;

/// <summary>
/// Extends BuildingData for Mine
/// </summary>
[Serializable]
public class MineData : BuildingData
{
    public CurrencyType m_currency;

	/// <summary>
	/// Mine looks entries up by level; with duplicate levels, the first listed wins.
	/// </summary>
	public List<MineEvolution> m_evolutions = new List<MineEvolution>();
}
