/*
 * Shows the m_info panel filled with the unit from this object's UnitDataDisplay, or hides it.
 * Display does nothing unless both exist and a unit is set.
 */
using UnityEngine;

public class TroopMoreInfo : MonoBehaviour {

    public UnitDataDisplay m_info;

    public void Display()
    {
        UnitDataDisplay display = GetComponent<UnitDataDisplay>();

        if (display != null && display.m_unit != null && m_info != null)
        {
            m_info.SetUnitData(display.m_unit, true);
            m_info.gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        if (m_info != null)
        {
            m_info.gameObject.SetActive(false);
        }
    }
}
