using UnityEngine;
using EVDENIX.Unity;

/// <summary>
/// Occurs when a a building is upgraded
/// </summary>
public class MineUpgradeEvent : BuildingUpgradeEndEvent
{
    /// <summary>
    /// Identifies the upgraded mine by its currency and index, as Mine reports them.
    /// </summary>
    public MineUpgradeEvent(CurrencyType p_currencyType, int p_index)
    {
        m_currencyType = p_currencyType;
        m_index = p_index;
    }

    public CurrencyType m_currencyType;
    public int m_index;
}
