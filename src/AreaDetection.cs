/*
 * Fires a one-shot trigger when a unit enters a sphere around this object during battle. Each
 * physics step it scans the shared unit list and keeps units of the enabled teams that pass the
 * invisibility filter. On the first one inside m_radius it latches, publishes an
 * AreaDetectionEvent and invokes m_onTrigger.
 */
using UnityEngine;
using UnityEngine.Events;

public class AreaDetection : MonoBehaviour
{
    // Inspector
    public float m_radius;
    public bool m_detectActive = true;
    public bool m_detectPassive;
    public bool m_detectInvisibility = true;
    public UnityEvent m_onTrigger;

    // Private
    private Transform _transform;
    /// <summary>
    /// Latches true on the first detection, so the scan never runs again for this component.
    /// </summary>
    private bool _triggered;

    // Functions
    public void SetRadius(float p_radius)
    {
        m_radius = p_radius;
    }

    void Start()
    {
        _transform = transform;
    }

    void FixedUpdate()
    {
        if (!_triggered && BattleSystem.Status == BattleStatus.InBattle)
        {
            for (int i = 0; i < Unit.m_allUnits.Count; i++)
            {
                if (Unit.m_allUnits[i] != null && Unit.m_allUnits[i].m_transform != null)
                {
                    if ((Unit.m_allUnits[i].m_team == TeamPlayer.Active && m_detectActive) || (Unit.m_allUnits[i].m_team == TeamPlayer.Passive && m_detectPassive))
                    {
                        // With invisibility detection off, a unit counts only if neither it nor
                        // its group is invisible; a unit with no group is skipped.
                        if (m_detectInvisibility || (!Unit.m_allUnits[i].HasFlag(UnitFlag.Invisibility) && Unit.m_allUnits[i].m_group != null && !Unit.m_allUnits[i].m_group.HasFlag(UnitFlag.Invisibility)))
                        {
                            // Strict comparison: with a radius of 5, a unit exactly 5 units away
                            // does not trigger.
                            if (Vector3.Distance(_transform.position, Unit.m_allUnits[i].m_transform.position) < m_radius)
                            {
                                _triggered = true;
                                NotificationSystem.Publish(new AreaDetectionEvent(this, Unit.m_allUnits[i]));
                                m_onTrigger.Invoke();
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, m_radius);
    }
}
