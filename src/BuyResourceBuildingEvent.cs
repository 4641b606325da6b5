/*
 * Event naming a bought resource building by its type string and currency.
 */
using UnityEngine;

public class BuyResourceBuildingEvent
{
    public string m_type;
    public CurrencyType m_currency;

    public BuyResourceBuildingEvent(string p_type, CurrencyType p_currency)
    {
        m_type = p_type;
        m_currency = p_currency;
    }
}
