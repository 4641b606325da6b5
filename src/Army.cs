/*
 * Holds one army's squads, hero levels, string modifiers and optional map, and turns it into a
 * JSON-style dictionary. JSON() picks the passive or active format from whether a map is set, and
 * the two-argument JSON chooses where the modifiers come from. Squads are kept ordered by m_index
 * after AddSquad, and lookup, removal and counting go through that index. CopyArmy builds a new
 * Army by serializing this one and parsing the result with ParserArmy for the given team.
 */
using System.Collections;
using System.Collections.Generic;

public class Army
{
    public string m_ownerName;
    public string m_id;
    public int m_index;
    /// <summary>
    /// Per-unit levels; LevelForUnit falls back to 1 for any unit missing here.
    /// </summary>
    public Dictionary<UnitData, int> m_heroLevels = new Dictionary<UnitData, int>();
    public List<Squad> m_squads = new List<Squad>();
    public Map m_map;
    /// <summary>
    /// Written to JSON unchanged only when no unit level is given and the army is not the active
    /// player's own army in an active session.
    /// </summary>
    public Dictionary<string, List<string>> m_modifiers = new Dictionary<string, List<string>>();

    #region Constructor
    /// <summary>
    /// Looks the map up by name key in Session.AllMaps; a null or empty name, or no matching map,
    /// leaves m_map null.
    /// </summary>
    public Army(string p_mapName)
    {
        if (string.IsNullOrEmpty(p_mapName) == false)
        {
            m_map = Session.AllMaps.Find(delegate(Map m)
            {
                return m != null && m.m_nameKey == p_mapName;
            });
        }
    }

    public Army(Map p_map)
    {
        m_map = p_map;
    }

    public Army(string p_armyId, string p_ownerName)
    {
        m_id = p_armyId;
        m_ownerName = p_ownerName;
    }
    #endregion
    #region Json
    public Dictionary<string, object> JSON()
    {
        // Plans (passive armies) are tied to a map; the active army has none.
        return JSON(m_map != null);
    }

    /// <summary>
    /// Modifiers are chosen in order: a positive p_unitsLevel gives per-unit evolution modifiers
    /// for that level, added only if non-empty; otherwise an active non-passive army in
    /// PlayingActive state gets UnitsBundleManager's user modifiers; otherwise m_modifiers. A
    /// positive level also serializes squads in PVE form.
    /// </summary>
    public Dictionary<string, object> JSON(bool p_passive, int p_unitsLevel = 0)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        if (p_passive)
        {
            // Passive output needs m_map set, because its name key is read without a null check.
            data.Add("outpost_name_key", m_map.m_nameKey);
            data.Add("id", m_id);
            data.Add("index", m_index);
        }

        data.Add("squads", JSONSquads(p_passive, (p_unitsLevel > 0)));
        if (p_unitsLevel > 0)
        {
            Dictionary<string, List<string>> userModifiers = JSONUnitEvolutions(p_unitsLevel);
            if (userModifiers.Count > 0)
            {
                data.Add("modifiers", userModifiers);   
            }
        }
        else if (Session.State == UserState.PlayingActive && p_passive == false)
        {
            Dictionary<string, List<string>> userModifiers = UnitsBundleManager.GetUserModifiers(this);
            data.Add("modifiers", userModifiers);
        }
        else
        {
            data.Add("modifiers", m_modifiers);
        }

        return data;
    }

    /// <summary>
    /// Squads whose own JSON returns null are dropped, so the list can be shorter than m_squads.
    /// </summary>
    public List<System.Collections.IDictionary> JSONSquads(bool p_passive, bool p_PVE = false)
    {
        List<System.Collections.IDictionary> squads = new List<System.Collections.IDictionary>();
        for (int i = 0; i < m_squads.Count; ++i)
        {
            Squad s = m_squads[i];
            Dictionary<string, object> squadParsed = s.JSON(p_passive, p_PVE);
            if (squadParsed != null)
            {
                squads.Add(squadParsed);   
            }
        }
        return squads;
    }

    /// <summary>
    /// Gathers each distinct unit (troops plus hero) across all squads, keyed by m_nameKey; a name
    /// key already present is not queried again, and units with no modifiers are left out. Example:
    /// two squads both holding the same troop type give a single entry.
    /// </summary>
    public Dictionary<string, List<string>> JSONUnitEvolutions(int p_level)
    {
        Dictionary<string, List<string>> modifiers = new Dictionary<string, List<string>>();
        for (int i = 0; i < m_squads.Count; ++i)
        {
            Squad s = m_squads[i];
            // Copied so that appending the hero does not change the squad's own unit list.
            List<UnitData> newUnitList = new List<UnitData>(s.m_units);
            if (s.m_hero != null)
            {
                newUnitList.Add(s.m_hero);   
            }

            for (int j = 0; j < newUnitList.Count; j++)
            {
                UnitData ud = newUnitList[j];

                if (ud != null && modifiers.ContainsKey(ud.m_nameKey) == false)
                {
                    List<string> modifiersList = PVEUnitEvolutionData.GetModifierListForUnit(ud, p_level);
                    UnityEngine.Debug.Log(ud.name + " => " + modifiersList.Count);
                    if (modifiersList.Count > 0)
                    {
                        modifiers[ud.m_nameKey] = modifiersList;
                    }
                }
            }
        }
        return modifiers;
    }
    #endregion
    #region Util Methdos
    public bool IsValid
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Serializes as passive when the target team is Passive, with level 0 so the default modifier
    /// rules apply, then parses the dictionary into a new Army.
    /// </summary>
    public static Army CopyArmy(Army p_armyOrigin, TeamPlayer p_team)
    {
        IDictionary origin = p_armyOrigin.JSON((p_team == TeamPlayer.Passive), 0);
        Army army = ParserArmy.ParseArmy(origin, p_team);
        return army;
    }

    public void Clear()
    {
        m_squads.Clear();
    }

    /// <summary>
    /// Linear search returning the first squad with that index, or null when none has it.
    /// </summary>
    public Squad GetSquad(int p_index)
    {
        Squad squad = null;
        for (int i = 0; i < m_squads.Count; i++)
        {
            Squad s = m_squads[i];
            if (s.m_index == p_index)
            {
                squad = s;
                break;
            }
        }
        return squad;
    }

    /// <summary>
    /// The new squad is owned by this army; re-sorting keeps m_squads ordered by index. A duplicate
    /// index is not rejected.
    /// </summary>
    public Squad AddSquad(TeamPlayer p_team, int p_index)
    {
        Squad squad = new Squad(this);
        squad.m_team = p_team;
        squad.m_index = p_index;
        m_squads.Add(squad);
        SortSquads();

        return squad;
    }

    public void SortSquads()
    {
        // List.Sort is not stable, so squads sharing an index may swap places.
        m_squads.Sort(delegate(Squad a, Squad b)
        {
            return a.m_index.CompareTo(b.m_index);
        });
    }

    /// <summary>
    /// Removes every squad with that index; with no match the list is unchanged.
    /// </summary>
    public void RemoveSquad(int p_index)
    {
        m_squads.RemoveAll(delegate(Squad s)
        {
            return s.m_index == p_index;
        });
    }

    public int NumberOfUnit(string p_unitNameKey)
    {
        int nb = 0;
        for (int i = 0; i < m_squads.Count; i++)
        {
            Squad squad = m_squads[i];
            nb += squad.NumberOfUnit(p_unitNameKey);
        }

        return nb;
    }

    /// <summary>
    /// Only squads led by this hero (compared by reference) or whose UnitType is this unit count;
    /// each adds Squad.MaxNumberOfUnit for its own hero and the unit.
    /// </summary>
    public int MaxNumberOfUnit(UnitData p_unit)
    {
        int max = 0;
        for (int i = 0; i < m_squads.Count; ++i)
        {
            Squad squad = m_squads[i];
            if ((p_unit.m_isHero && squad.m_hero == p_unit) ||
                (squad.m_units != null && squad.UnitType != null && squad.UnitType == p_unit))
                max += Squad.MaxNumberOfUnit(squad.m_hero, p_unit);
        }

        return max;
    }

    public int LevelForUnit(UnitData p_unitData)
    {
        int level = 1;
        if (m_heroLevels.ContainsKey(p_unitData))
        {
            level = m_heroLevels[p_unitData];
        }
        return level;
    }
    #endregion
}
