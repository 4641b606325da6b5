/*
 * A point in a camp where units are parked. Link adds a unit and sends it walking there, Update
 * watches linked units arrive, and Release lets them all go. On arrival, a Building spot removes
 * and destroys the unit. Other spot types root the unit, turn it toward the spot's yaw and, once
 * it is within one degree, play the enter sequence or freeze its animator. _unitReachSpot is
 * shared by every linked unit, so once one unit aligns, non-Building spots stop processing units
 * until the next Link.
 */
using UnityEngine;
using System.Collections.Generic;

public class CampSpot : MonoBehaviour
{
    Transform               _transform;
    public SequenceData     m_sequenceOnEnter;
    public List<GameObject> m_targetsOnEnter;
    public SequenceData     m_sequenceOnExit;
    bool                    _unitReachSpot;

    public CampSpotType     m_type;

    private List<Unit>      _units = new List<Unit>();

    /// <summary>
    /// Returns the first linked unit, or null when the spot is empty.
    /// </summary>
    public Unit Unit
    {
        get
        {
            if (_units.Count > 0)
                return _units[0];
            else
                return null;
        }
    }

    public bool Empty { get { return _units.Count == 0; } }

    private void Awake()
    {
        _transform = transform;
    }

    public Vector3 Link (Unit p_unit)
    {
        // Linking clears the arrival flag so Update processes units again. The unit's path is
        // replaced by a single point at the spot.
        _unitReachSpot = false;

        _units.Add(p_unit);

        p_unit.m_move.SetPath(new List<Vector3>() { _transform.position });

        return _transform.position;
    }

    public void Update()
    {
        for (int i = 0; i < _units.Count; ++i)
        {
            Unit unit = _units[i];
            // Building spots ignore the arrival flag and keep checking every frame.
            if (unit != null && unit.m_transform != null && (!_unitReachSpot || (m_type == CampSpotType.Building)))
            {
                float dist = Vector3.Distance(unit.m_transform.position, _transform.position);
                // A unit has arrived only when its move component reports the destination reached
                // and its real distance is within UnitMove.RangeDestReached.
                if (unit.m_move.DestinationReached && dist <= UnitMove.RangeDestReached)
                {
                    if (m_type == CampSpotType.Building)
                    {
                        // The unit is taken out of the global unit list before its game object is
                        // destroyed.
                        global::Unit.m_allUnits.Remove(unit);
                        Destroy(unit.m_transform.gameObject);
                    }
                    else
                    {
                        unit.m_move.EnableOrientation(false);
                        unit.AddFlag(UnitFlag.Rooted);
                        if (m_type == CampSpotType.Training)
                        {
                            unit.AddFlag(UnitFlag.Training);
                        }
                        
                        // Orientation
                        Vector3 euler = _transform.rotation.eulerAngles;
                        euler.x = 0;
                        euler.z = 0;
                        // Only the yaw is kept. A lerp factor of deltaTime*5 eases the turn over
                        // several frames: at 60 fps each frame closes about 8% of the remaining
                        // angle.
                        unit.m_transform.rotation = Quaternion.Lerp(unit.m_transform.rotation, Quaternion.Euler(euler), Time.deltaTime * 5);

                        // Arrival counts only once the yaw is within 1 degree. The shortest angle
                        // difference is used, so headings on either side of 0/360 also match.
                        if (Mathf.Abs(Mathf.DeltaAngle(unit.m_transform.rotation.eulerAngles.y, euler.y)) < 1)
                        {
                            _unitReachSpot = true;
                            if (m_sequenceOnEnter != null)
                            {
                                Dictionary<string, object> param = new Dictionary<string, object>();
                                // The target list is copied, so the sequence gets its own list
                                // rather than the serialized field.
                                List<GameObject> targets = new List<GameObject>();
                                targets.AddRange(m_targetsOnEnter);
                                param.Add(SequenceSystem.kTargets, targets);
                                SequenceSystem.PlaySequence(m_sequenceOnEnter, param, unit, unit.m_transform, unit.m_animation.m_animator);
                            }
                            else
                            {
                                // Without an enter sequence, the animator is turned off and the
                                // unit stays frozen in its pose.
                                unit.m_animation.m_animator.enabled = false;
                            }
                        }
                    }
                }
            }
        }
    }

    public void Release()
    {
        for (int i = 0; i < _units.Count; ++i)
        {
            Unit unit = _units[i];
			// Release undoes the arrival: orientation comes back, and then either the enter
			// sequence is stopped or the animator is turned back on.
			unit.m_move.EnableOrientation(true);
            if (m_sequenceOnEnter != null)
            {
                SequenceSystem.StopSequence(m_sequenceOnEnter, unit);
            }
            else if (unit.m_animation.m_animator != null)
			{
                unit.m_animation.m_animator.enabled = true;
			}

            if (unit.m_animation.m_animator != null)
			{
                // Units blend back to the Idle state over half a second.
                unit.m_animation.m_animator.CrossFade("Idle", .5f);
			}

            // With an exit sequence, Rooted is not removed here. Without one, only non-Training
            // spots unroot their units, so training units stay rooted.
            if (m_sequenceOnExit != null)
            {
                SequenceSystem.PlaySequence(m_sequenceOnExit, null, unit, unit.m_transform, unit.m_animation.m_animator);
            }
            else if (m_type != CampSpotType.Training)
            {
                unit.RemoveFlag(UnitFlag.Rooted);
            }
        }

        // The list is cleared only after every unit has been restored.
        _units.Clear();
    }

    void OnDrawGizmos()
    {
        // Picks the editor icon for the spot type; a type not listed draws with an empty name.
        string imageName = string.Empty;

        switch (m_type)
        {
            case CampSpotType.Normal:
                imageName = "CampSpot_normal.png";
                break;
            case CampSpotType.Building:
                imageName = "CampSpot_building.png";
                break;
            case CampSpotType.Training:
                imageName = "CampSpot_training.png";
                break;
        }
        
        Gizmos.DrawIcon(transform.position, imageName);
    }
}
