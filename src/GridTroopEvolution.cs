/*
 * Replaces the grid's evolution source with the evolutions of every non-hero unit, concatenated in
 * Session.AllUnits order, ignoring m_sortType and any set unit; only the first m_maxCells get
 * cells.
 */
using System.Collections.Generic;

public class GridTroopEvolution : GridUnitEvolution
{
	protected override List<UnitEvolution> GetEvolutions()
	{
		List<UnitEvolution> allEvolutions = new List<UnitEvolution>();
		for (int i = 0; i < Session.AllUnits.Count; i++)
		{
			UnitData unitData = Session.AllUnits[i];
			if (unitData.m_isHero == false)
			{
				List<UnitEvolution> unitEvolutions = UnitEvolutionsContainer.GetUnitEvolutions(unitData, SortType.All, false);
				if (unitEvolutions != null)
				{
					allEvolutions.AddRange(unitEvolutions);
				}
			}
		}

		return allEvolutions;
	}
}
