/*
 * Serializable outpost settings (map, location, control points, squad limit and per-league mine
 * data) from which GetMine builds a Mine for a given league.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class OutpostData
{
    public string m_mapNameKey;
    public int m_location;
    public int m_controlPoints;

    public int m_maxSquads;

    public Map m_map;
    public List<OutpostMineData> m_mineData;

    public Mine GetMine(string p_leagueNameKey, int p_lastHarvestAt, string p_outpostNameKey)
    {
        // Takes the first entry for the league; with none it logs an error and returns null.
        OutpostMineData data = m_mineData.Find(l => l.m_leagueNameKey == p_leagueNameKey);

        Mine mine = null;
        if (data != null)
        {
            mine = new Mine(data.m_currencyType, -1, data.m_mineLevel, -1, p_lastHarvestAt, p_outpostNameKey);

        }
        else
        {
            Debug.LogError("no mine on " + m_mapNameKey + " for league: " + p_leagueNameKey);
        }
        return mine;
    }
}

[System.Serializable]
public class OutpostMineData
{
    public int m_mineLevel;
    public CurrencyType m_currencyType;
    public string m_leagueNameKey;
}
