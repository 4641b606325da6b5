/*
 * Plays a teleport sequence for a squad at most once. Init sets the squad and Trigger arms it. The
 * first Update after that in which no unit in the squad's group is frozen plays the sequence from
 * the group to this object's position.
 */
using System.Collections.Generic;
using EVDENIX;
using UnityEngine;

public class TeleportContainer : MonoBehaviour
{
    public SequenceData m_sequence;
    private Squad _squad;
    private bool _done = false;
    private bool _triggered;
    
    public void Init(Squad p_squad)
    {
        _squad = p_squad;
    }

    public void Trigger()
    {
        _triggered = true;
    }

    void Update()
    {
        if (_triggered && !_done && _squad != null && _squad.m_group != null && !_squad.m_group.OneUnitHasFlag(UnitFlag.Frozen))
        {
            // Setting this before playing makes sure later frames never start the sequence again.
            _done = true;

            if (_squad != null && _squad.m_group != null)
            {
                Unit hero = _squad.m_group.m_units.Find(u => u.m_unitData.m_isHero);
                // The group's centroid is the fallback origin. The first hero unit found in the
                // group overrides it.
                Vector3 origin = _squad.m_group.m_move.Centroid;
                if (hero != null)
                {
                    origin = hero.m_transform.position;    
                }

                Dictionary<string, object> tempData = new Dictionary<string, object> {{"destination", transform.position}, {"origin", origin}};
                SequenceSystem.PlaySequence(m_sequence, tempData, _squad.m_group, _squad.m_group.m_transform);
            }
        }
    }
}
