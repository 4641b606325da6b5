/*
 * Plain payloads for camp notifications: a bought unit, an upgrade end with an animation flag, and
 * the start and end of unit training.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX;

public class CampBuyEvent
{
    public UnitData m_unit;

    public CampBuyEvent(UnitData p_unit)
    {
        m_unit = p_unit;
    }
}

public class CampUpgradeEvent : BuildingUpgradeEndEvent
{
    public Camp m_camp;
    public bool m_animated;

    /// <summary>
    /// Animated unless told otherwise; Camp.CreateUpgradeEvent passes false for zero-duration
    /// upgrades.
    /// </summary>
    public CampUpgradeEvent(Camp p_camp, bool p_animated = true)
    {
        m_camp = p_camp;
        m_animated = p_animated;
    }
}

public class CampTrainingBeginEvent
{
    public UnitData m_unit;

    public CampTrainingBeginEvent(UnitData p_unit)
    {
        m_unit = p_unit;
    }
}

public class CampTrainingEndEvent
{
    public UnitData m_unit;

    public CampTrainingEndEvent (UnitData p_unit)
    {
        m_unit = p_unit;
    }
}
