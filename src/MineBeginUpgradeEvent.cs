using UnityEngine;
using EVDENIX.Unity;

/// <summary>
/// Occurs when a a building upgrade begins
/// </summary>
public class MineBeginUpgradeEvent : BuildingUpgradeBeginEvent
{
    /// <summary>
    /// Carries the same currency and index pair as the upgrade end event.
    /// </summary>
    public MineBeginUpgradeEvent(CurrencyType p_currencyType, int p_index)
    {
        m_currencyType = p_currencyType;
        m_index = p_index;
    }

    public CurrencyType m_currencyType;
    public int m_index;
}
