/*
 * Carries a position, a quantity and a currency for a collected league result, all set once in the
 * constructor.
 */
using UnityEngine;

public class LeagueResultCollectEvent
{
    public Vector3 m_origin;
    public int m_quantity;
    public CurrencyType m_currency;

    public LeagueResultCollectEvent(Vector3 p_position, int p_quantity, CurrencyType p_currency)
    {
        m_origin = p_position;
        m_quantity = p_quantity;
        m_currency = p_currency;
    }
}
