/*
 * Carries the map name and currency of a harvest that failed.
 */
using UnityEngine;

public class MineHarvestFailedEvent
{
    public MineHarvestFailedEvent(string p_mapName, CurrencyType p_currency)
    {
        m_mapName = p_mapName;
        m_currency = p_currency;
    }

    public string m_mapName;
    public CurrencyType m_currency;
}
