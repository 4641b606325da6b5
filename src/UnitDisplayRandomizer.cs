/*
 * Shows a random available hero on the attached data display each time loading starts, after
 * subscribing to notifications in Awake.
 */
using System.Linq;
using EVDENIX.Engine;
using EVDENIX.Unity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UnitDisplayRandomizer : MonoBehaviour
{
    public UnitDataDisplay m_unitDataDisplay;

    public void SetRandomHero()
    {
        if (m_unitDataDisplay != null)
        {
            var localizedUnit = (UnitData)null;
            // Draws random units until one is a hero with availability Yes, retrying every draw
            // that does not match.
            while (localizedUnit == null)
            {
                var randomUnit = Session.AllUnits[Random.Range(0, Session.AllUnits.Count)];
                if (randomUnit.m_isHero && randomUnit.m_availability == Availability.Yes)
                {
                    localizedUnit = randomUnit;
                }
            }
            m_unitDataDisplay.SetUnitData(localizedUnit, false, false);
        }
    }

    void Awake()
    {
        // Subscribing here lets the Subscribe-tagged HandleEvent receive LoadingStartEvent.
        NotificationSystem.Subscribe(this);
    }
    
    [Subscribe]
    public void HandleEvent(LoadingStartEvent p_event)
    {
        SetRandomHero();
    }
}
