using System.Collections.Generic;

/// <summary>
/// The shared variable bundle of each unit type, built from the unit's template. The user's
/// bundles carry the mutagens of the user's evolutions; the opponent's bundles carry the modifiers
/// of the opponent's army. A Unit copies its bundle when it is made.
/// </summary>
public static class UnitsBundleManager
{
	private static Dictionary<string, VariableBundle> _userBundles = new Dictionary<string, VariableBundle>();
	private static Dictionary<string, VariableBundle> _opponentBundles = new Dictionary<string, VariableBundle>();

	/// <summary>
	/// Null when no unit has that name key.
	/// </summary>
	public static VariableBundle GetUnitBundle(string p_unitNameKey, bool p_opponent = false)
	{
		Dictionary<string, VariableBundle> bundles = p_opponent ? _opponentBundles : _userBundles;
		VariableBundle bundle = null;
		if (!bundles.TryGetValue(p_unitNameKey, out bundle))
		{
			UnitData unitData = Session.AllUnits.Find(u => u.m_nameKey == p_unitNameKey);
			if (unitData != null)
			{
				bundle = new VariableBundle();
				bundle.InitWithBundle(unitData.m_template);
				bundles.Add(p_unitNameKey, bundle);
			}
		}
		return bundle;
	}

	/// <summary>
	/// Drops the cached bundles of either side. p_reapplyEvolutions puts the user's evolution
	/// mutagens back on the user's bundles.
	/// </summary>
	public static void ClearBundles(bool p_user, bool p_opponent, bool p_reapplyEvolutions)
	{
		if (p_user)
		{
			_userBundles.Clear();
		}
		if (p_opponent)
		{
			_opponentBundles.Clear();
		}
		if (p_reapplyEvolutions)
		{
			UnitEvolutionsContainer.ResetMutagens();
		}
	}

	/// <summary>
	/// The mutagens active on the user's bundle of every unit of the army (troops and heroes), by
	/// unit name key; units without mutagens are left out.
	/// </summary>
	public static Dictionary<string, List<string>> GetUserModifiers(Army p_army)
	{
		Dictionary<string, List<string>> modifiers = new Dictionary<string, List<string>>();
		for (int i = 0; i < p_army.m_squads.Count; ++i)
		{
			Squad squad = p_army.m_squads[i];
			List<UnitData> units = new List<UnitData>(squad.m_units);
			if (squad.m_hero != null)
			{
				units.Add(squad.m_hero);
			}

			for (int j = 0; j < units.Count; ++j)
			{
				UnitData unit = units[j];
				if (unit != null && !modifiers.ContainsKey(unit.m_nameKey))
				{
					VariableBundle bundle = GetUnitBundle(unit.m_nameKey, false);
					if (bundle != null)
					{
						List<string> mutagens = bundle.MutagensName();
						if (mutagens.Count > 0)
						{
							modifiers[unit.m_nameKey] = mutagens;
						}
					}
				}
			}
		}
		return modifiers;
	}
}
