using System.Collections.Generic;

/// <summary>
/// Evolutions given to the units of a computer army: every track of the unit at the stage's unit
/// level.
/// </summary>
public static class PVEUnitEvolutionData
{
	/// <summary>
	/// Mutagen names of every evolution step of the unit up to p_level (in level order, without
	/// repeats), e.g. level 3 gives the mutagens of steps 1 to 3 of each track.
	/// </summary>
	public static List<string> GetModifierListForUnit(UnitData p_unit, int p_level)
	{
		List<string> modifiers = new List<string>();
		List<UnitEvolutionData> evolutions = p_unit.m_evolutions.FindAll(e => e.m_upgrade.m_level <= p_level);
		evolutions.Sort((a, b) => a.m_upgrade.m_level.CompareTo(b.m_upgrade.m_level));
		for (int i = 0; i < evolutions.Count; i++)
		{
			List<string> mutagens = evolutions[i].m_mutagens;
			for (int j = 0; j < mutagens.Count; j++)
			{
				if (!modifiers.Contains(mutagens[j]))
				{
					modifiers.Add(mutagens[j]);
				}
			}
		}
		return modifiers;
	}
}
