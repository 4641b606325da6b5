/*
 * Drives a unit's NavMeshAgent. It steers along a waypoint path with group cohesion and heads for
 * the group centroid when the unit lags behind. Each frame it sets the agent's speed, radius,
 * avoidance priority and facing, and during replays it interpolates recorded positions. Init must
 * run before Update does any work. SetPath supplies waypoints, and UpdateMoveOnPath, called from
 * outside this class, chooses the destination handed to the agent. Velocity is cached from the
 * agent or from replay data and feeds orientation and IsMoving.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EVDENIX.Unity;

public class UnitMove : MonoBehaviour
{
    /// <summary>
    /// Distance at which a waypoint counts as reached and the path index advances.
    /// </summary>
    public static float RangePathReached = 1.5f;
    /// <summary>
    /// Agent stopping distance, and the Seek cutoff while the path is still being followed.
    /// </summary>
    public static float RangeDestReached = 0.5f;
    /// <summary>
    /// Wider Seek cutoff used once the last waypoint has been reached.
    /// </summary>
    public static float FinalRangeDestReached = 0.75f;

    public Unit m_unit;

    private bool _init = false;
    private bool _replayRotation;

    /// <summary>
    /// Fetched in Init; most methods assume it is set.
    /// </summary>
    private NavMeshAgent _agent;

    #region Path properties

    /// <summary>
    /// Index of the waypoint currently steered toward; reset to 0 by SetPath.
    /// </summary>
    private int _indexPath = 0;
    private List<Vector3> _pathMoveOrder = new List<Vector3>();
    private Vector3 _lastDest = Vector3.zero;

    #endregion

    #region Movement properties

    private Vector3 _velocity;
    private Vector3 Velocity
    {
        get
        {
            return _velocity;
        }
        set
        {
            // Vertical motion is dropped, so speed checks and facing only consider the horizontal
            // plane.
            _velocity = value;
            _velocity.y = 0f;
        }
    }

    public Vector3 MoveDirection
    {
        get
        {
            Vector3 moveDirection = Vector3.zero;

            if (_pathMoveOrder.Count > 0)
            {
                // Points from the unit to its current waypoint; not normalised.
                moveDirection = _pathMoveOrder[_indexPath] - m_unit.m_transform.position;
            }
            return moveDirection;
        }
    }

    public bool IsMoving
    {
        get
        {
            // Agent drift below 0.25 units per second does not count as moving.
            return m_unit.CanMove && Velocity.magnitude > 0.25f;
        }
    }

    public float MaxSpeed
    {
        get
        {
            // Example: move.speed 4, a camp coefficient 0.5 outside battle, an aggressive
            // coefficient 1.5 and a terrain coefficient 0.8 give 4 × 0.5 × 1.5 × 0.8 = 2.4. A
            // missing move.speed gives 0.
            float speed = 0f;

            if (m_unit != null)
            {
                speed = 0f;
                VariableFloat moveSpeed = m_unit.m_variableBundle.Get("move.speed") as VariableFloat;

                if (moveSpeed != null)
                {
                    speed = moveSpeed.Value;
                }

                if (BattleSystem.Status == BattleStatus.None)
                {
                    speed *= Session.Data.m_unitMoveCamp;
                }

                if (m_unit.IsAggressive)
                {
                    speed *= Session.Data.m_unitMoveAggressive;
                }
                else if (m_unit.m_targeting.UnitDetectedOnMyWay && m_unit.HasFlag(UnitFlag.Mounted))
                {
                    // Mounted units get the aggressive multiplier when a unit is detected on their
                    // way; the else keeps it from being applied twice.
                    speed *= Session.Data.m_unitMoveAggressive;
                }

                if (m_unit.m_mapArea != null)
                {
                    float areaMoveCoef = m_unit.m_mapArea.Area.m_moveCoef;

                    if (m_unit.m_group != null && m_unit.m_group.HasFlag(UnitFlag.ImmuneToTerrain))
                    {
                        // Groups flagged ImmuneToTerrain ignore the area coefficient.
                        areaMoveCoef = 1f;
                    }
                    speed *= areaMoveCoef;
                }
            }
            return speed;
        }
    }

    private float MaxSpeedInGroup
    {
        get
        {
            // Grouped members move at the group's speed, scaled by m_unitMoveLate while lagging;
            // units that cannot move get 0.
            if (m_unit.CanMove)
            {
                if (m_unit.m_group != null)
                {
                    float speedCoef = 1f;

                    if (Late)
                    {
                        speedCoef = Session.Data.m_unitMoveLate;
                    }
                    return m_unit.m_group.m_move.MaxSpeed * speedCoef;
                }
                else
                {
                    return MaxSpeed;
                }
            }
            return 0f;
        }
    }

    /// <summary>
    /// Set by UpdateMoveOnPath through CheckLate; it also changes avoidance priority and the
    /// CheckLate threshold.
    /// </summary>
    public bool Late { get; private set; }
    /// <summary>
    /// Set when the last waypoint is within RangePathReached; cleared by SetPath.
    /// </summary>
    public bool DestinationReached { get; private set; }

    private bool _rotationEnabled = true;

    #endregion

    private void Start()
    {
        NotificationSystem.Subscribe(this);
    }

    public void HandleEvent(UnitFlagUpdateEvent p_event)
    {
        // Zeroing both speed and velocity stops a frozen unit at once; UpdateMoveSize recomputes
        // speed on each Update.
        if (_agent != null && m_unit != null && m_unit.HasFlag(UnitFlag.Frozen))
        {
            _agent.speed = 0f;
            _agent.velocity = Vector3.zero;
        }
    }

    #region Public functions

    public void Init()
    {
        if (m_unit != null)
        {
            _agent = GetComponent<NavMeshAgent>();
            // The agent stops within RangeDestReached of its destination.
            _agent.stoppingDistance = RangeDestReached;

            _agent.radius = (Session.State == UserState.EditingActive) ? 0f : m_unit.m_unitData.m_size;
            _agent.acceleration = 50f;

            // Final radius is zero in editing and replay and the unit's size otherwise;
            // UpdateMoveSize later sets 0.6 × size each frame.
            if (Session.State == UserState.EditingActive || Session.State == UserState.WatchingReplay)
            {
                _agent.radius = 0f;
            }
            else
            {
                _agent.radius = m_unit.m_unitData.m_size;
            }

            VariableBundle variables = m_unit.m_variableBundle;
            VariableFloat unitAngularSpeed = variables.Get("move.angularspeed") as VariableFloat;

            if (unitAngularSpeed != null)
            {
                _agent.angularSpeed = unitAngularSpeed.Value;
            }
            else
            {
                // Fallback when the unit has no move.angularspeed; the value also scales the Lerp
                // factor in UpdateOrientation.
                _agent.angularSpeed = 3f;
            }

            if (m_unit.m_unitData.m_useNavMesh)
            {
                // Snaps the unit onto the nav mesh and moves both agent and transform there so
                // they agree.
                Vector3 unitPos = Map.NavMeshPositionFromMapPosition(m_unit.m_transform.position);
                _agent.Warp(unitPos);
                m_unit.m_transform.position = unitPos;
            }
            _init = true;
        }
    }

    #endregion

    public void SetPosition(Vector3 p_position)
    {
        if (_agent != null && _agent.isActiveAndEnabled)
        {
            _agent.Warp(p_position);
        }

        if (Session.State == UserState.WatchingReplay)
        {
            // With both replay endpoints on the same point, FixedUpdate's interpolation keeps the
            // unit where it was placed.
            _lastPosition = p_position;
            _replayDestination = p_position;
        }

        if (m_unit != null && m_unit.m_transform != null)
        {
            m_unit.m_transform.position = p_position;
        }
    }

    private Vector3 _lastPosition;
    private Vector3 _replayDestination;
    private Vector3 _replayOrientation;
    private float _replayIndex;

    /// <summary>
    /// Starts one replay step from p_position to p_destination and sets velocity and facing from
    /// their difference.
    /// </summary>
    public void SetReplayDestination(Vector3 p_position, Vector3 p_destination)
    {
        if (_agent.isActiveAndEnabled)
        {
            _agent.Warp(p_position);
        }
        _lastPosition = p_position;
        _replayDestination = p_destination;
        m_unit.m_transform.position = p_position;
        // Restarts the step counter that FixedUpdate turns into the interpolation fraction.
        _replayIndex = 0f;

        Velocity = _replayDestination - _lastPosition;

        _replayOrientation = _replayDestination - _lastPosition;
        // Once set, UpdateOrientation faces along the recorded movement unless the unit is acting
        // on a target.
        _replayRotation = true;
    }

    /// <summary>
    /// Replay interpolation only runs in battle with an active agent; an endpoint exactly at
    /// Vector3.zero counts as unset and disables it.
    /// </summary>
    void FixedUpdate()
    {
        // Use fixed update for replay
        if (_replayDestination != Vector3.zero &&
            _lastPosition != Vector3.zero &&
            _agent != null &&
            _agent.isActiveAndEnabled &&
            BattleSystem.Status == BattleStatus.InBattle)
        {
            // Each fixed step adds one to _replayIndex, or two when time is accelerated. With
            // m_recordRate 5 the fractions run 0, 0.2 … 1, and later steps stay at the destination
            // because Lerp clamps.
            _agent.Warp(Vector3.Lerp(_lastPosition, _replayDestination, _replayIndex / FrameRecord.m_recordRate));
            _replayIndex++;

            if (TimerSystem.Accelerated)
            {
                _replayIndex++;
            }
        }
    }

    public void HandleEvent(UnitDieEvent p_event)
    {
        if (p_event.m_unit == this.m_unit)
        {
            
        }
    }

    #region Update functions

    public void EnableOrientation(bool p_enable)
    {
        _rotationEnabled = p_enable;
    }

    public void EnableAgent(bool p_enable)
    {
        if (_agent != null)
        {
            _agent.enabled = p_enable;
        }
    }

    /// <summary>
    /// Nothing runs until Init has set _init; priority and size are refreshed before facing.
    /// </summary>
    void Update()
    {
        if (_init && m_unit != null)
        {
            UpdateMovePriority();
            UpdateMoveSize();

            if (_rotationEnabled)
            {
                UpdateOrientation();
            }

            if (_agent != null && Session.State != UserState.WatchingReplay)
            {
                Velocity = _agent.velocity;
            }
        }
    }

    #endregion

    #region Internal functions

    private void UpdateMoveSize()
    {
        // Dead or knocked-down units take up no space and stop moving.
        if (m_unit.HasFlag(UnitFlag.Dead | UnitFlag.KnockedDown))
        {
            _agent.radius = 0f;
            _agent.speed = 0f;
            _agent.velocity = Vector3.zero;
        }
        else
        {
            if (Session.State == UserState.WatchingReplay || Session.State == UserState.EditingActive)
            {
                _agent.radius = 0f;
            }
            else
            {
                _agent.radius = m_unit.m_unitData.m_size * 0.6f;
            }

            // Speed is recomputed every frame, overriding speed changes made elsewhere such as the
            // frozen handler.
            _agent.speed = MaxSpeedInGroup;
        }
    }

    private void UpdateOrientation()
    {
        if (m_unit.CanMove)
        {
            Vector3 direction = Velocity;

            // Facing order: the targeted unit while acting, then the recorded replay direction,
            // then the group's orientation when stopped without a target, otherwise the current
            // velocity.
            if (m_unit.m_targeting != null && m_unit.m_targeting.UnitTargeted != null
                && m_unit.m_targeting.UnitTargeted.m_transform != null && m_unit.m_ai.IsActing)
            {
                direction = m_unit.m_targeting.UnitTargeted.m_transform.position - m_unit.m_transform.position;
            }
            else if (_replayRotation)
            {
                direction = _replayOrientation;
            }
            else if (direction == Vector3.zero && m_unit.m_group != null && // Unit stopped (target reached)
                !m_unit.m_group.IsAggressive && m_unit.m_targeting != null && !m_unit.m_targeting.HasTarget)  // We use group orientation
            {
                direction = m_unit.m_group.Orientation;
            }

            if (direction != Vector3.zero)
            {
                Vector3 targetRotation = Quaternion.LookRotation(direction).eulerAngles;
                // Only yaw is kept, so the unit stays upright.
                targetRotation.x = 0;
                targetRotation.z = 0;

                // The Lerp factor is deltaTime × angularSpeed, e.g. 0.02 s × 3 = 0.06 of the
                // remaining turn per frame; factors above 1 snap straight to the target.
                m_unit.m_transform.rotation = Quaternion.Lerp(m_unit.m_transform.rotation, Quaternion.Euler(targetRotation), Time.deltaTime * _agent.angularSpeed);
            }
        }
    }

    private void UpdateMovePriority()
    {
        if (m_unit.CanMove)
        {
            if (Session.State == UserState.PlayingActive || Session.State == UserState.PlayingPassive
            || Session.State == UserState.WatchingReplay)
            {
                // NavMeshAgent avoidance treats lower numbers as more important. Units without
                // move.speed rank first, then heavy units, late units, heroes, units with a close
                // target, aggressive units not yet in attack range, and finally path followers.
                if (!m_unit.CanMove || !m_unit.m_variableBundle.Has("move.speed"))
                {
                    _agent.avoidancePriority = 0;
                }
                else if (m_unit.m_variableBundle.Has("size.heavy"))
                {
                    _agent.avoidancePriority = 1;
                }
                else if (Late)
                {
                    _agent.avoidancePriority = 2;
                }
                else if (m_unit.m_unitData.m_isHero)
                {
                    _agent.avoidancePriority = 3;
                }
                else if (m_unit.m_targeting.TargetInCloseRange)
                {
                    _agent.avoidancePriority = 4;
                }
                else if (m_unit.IsAggressive && !m_unit.m_targeting.TargetInAttackRange)
                {
                    _agent.avoidancePriority = 5;
                }
                else if (_pathMoveOrder != null && _pathMoveOrder.Count > 0)
                {
                    // Path followers become less important the nearer they are to their waypoint:
                    // 1 unit away gives 6 + int(10 × 2) = 26, and 3 or more units away gives 6.
                    _agent.avoidancePriority = 6 + (int)(10f * Mathf.Max(3f - Vector3.Distance(m_unit.m_transform.position, _pathMoveOrder[_indexPath]), 0f));
                }
                else
                {
                    _agent.avoidancePriority = 6;
                }
            }
        }
    }

    #endregion

    #region Update position

    public void SetPath(List<Vector3> p_pathMove)
    {
        DestinationReached = false;

        // Each waypoint is moved to the nearest nav mesh point within 5 units, over all areas;
        // points with no mesh nearby are kept unchanged.
        _pathMoveOrder.Clear();
        for (int i = 0; i < p_pathMove.Count; i++)
        {
            Vector3 pathPos = p_pathMove[i];

            NavMeshHit navMeshHit = new NavMeshHit();
            if (NavMesh.SamplePosition(pathPos, out navMeshHit, 5f, -1))
            {
                pathPos = navMeshHit.position;
            }
            _pathMoveOrder.Add(pathPos);
        }
        _indexPath = 0;
    }

    /// <summary>
    /// Nav-mesh distance from the unit to the group's current destination, compared with the
    /// group's own distance to tell lagging units from leading ones.
    /// </summary>
    float _distDestination = 0f;

    private void UpdateDistanceDestination()
    {
        if (Session.State == UserState.PlayingActive || Session.State == UserState.PlayingPassive
            || Session.State == UserState.WatchingReplay)
        {
            if (m_unit != null && m_unit.m_group != null && m_unit.m_transform != null)
            {
                // Only refreshed in playing and replay states and only for grouped units;
                // otherwise the previous value stays.
                _distDestination = Utils.NavMeshDistance(m_unit.m_transform.position, m_unit.m_group.m_move.CurrentDestination);
            }
        }
    }

    public void UpdateMoveOnPath()
    {
        if (m_unit != null && _agent != null)
        {
            // Must run before CheckLate and CohesionCoef, which compare against _distDestination.
            UpdateDistanceDestination();

            if (Session.State == UserState.EditingActive || Session.State == UserState.EditingPassive)
            {
                // In editing, the agent heads straight for the last waypoint, and SetDestination
                // is reissued only when that point changes.
                if (_agent.isActiveAndEnabled && _pathMoveOrder.Count > 0)
                {
                    Vector3 groupDestination = _pathMoveOrder[_pathMoveOrder.Count - 1];

                    if (_lastDest != groupDestination)
                    {
                        _lastDest = groupDestination;
                        _agent.SetDestination(groupDestination);
                    }

                    if ((Vector3.Distance(m_unit.m_transform.position, groupDestination) <= RangePathReached))
                    {
                        DestinationReached = true;
                    }
                }
            }
            else
            {
                if (CheckLate())
                {
                    if (_agent.isActiveAndEnabled)
                    {
                        // A lagging unit stops following the path and heads for the group
                        // centroid.
                        _agent.SetDestination(m_unit.m_group.m_move.Centroid);
                    }

                    Late = true;
                }
                else
                {
                    if (_agent.isActiveAndEnabled && _agent.isOnNavMesh)
                    {
                        // The destination is one steering step ahead: the Seek vector scaled by
                        // cohesion, which reaches 0 for a unit far ahead of its group and leaves
                        // the destination at its own position.
                        _agent.SetDestination(m_unit.m_transform.position + PathFollowing() * CohesionCoef());
                    }

                    Late = false;
                }
            }

            Velocity = _agent.velocity;

            if (_agent.isActiveAndEnabled && _agent.isOnNavMesh)
            {
                // Agent rotation is enabled only while the unit can move; UpdateOrientation also
                // turns the transform.
                _agent.updateRotation = m_unit.CanMove;
                _agent.Resume();
            }
        }
    }

    public void StopMove()
    {
        if (_agent != null && _agent.isActiveAndEnabled)
        {
            // Velocity is zeroed too, so IsMoving and facing react in the same frame.
            _agent.Stop(true);
            Velocity = Vector3.zero;
        }
    }

    public void UpdateMoveToPosition(Vector3 p_position)
    {
        if (m_unit != null && _agent != null)
        {
            // Uses m_unit.m_move's group speed and skips path following, lateness and cohesion.
            _agent.speed = m_unit.m_move.MaxSpeedInGroup;
            if (_agent.isActiveAndEnabled)
            {
                _agent.SetDestination(p_position);
                _agent.Resume();
            }
        }

        Velocity = _agent.velocity;
    }

    private Vector3 PathFollowing()
    {
        Vector3 targetMove = Vector3.zero;

        if (_pathMoveOrder != null && _pathMoveOrder.Count > 0)
        {
            Vector3 pathPos = _pathMoveOrder[_indexPath];

            // Advances at most one waypoint per call; the final waypoint is never passed and sets
            // DestinationReached instead.
            if (Vector3.Distance(m_unit.m_transform.position, pathPos) <= RangePathReached)
            {
                if (_indexPath + 1 >= _pathMoveOrder.Count)
                {
                    DestinationReached = true;
                }
                else
                {
                    _indexPath++;
                }
            }
            // Still steers toward the waypoint just reached in this call, not the next one.
            targetMove = Seek(pathPos, (DestinationReached) ? FinalRangeDestReached : RangeDestReached);
        }
        
        return targetMove;
    }

    private Vector3 Seek(Vector3 p_target, float p_rangeDestReached)
    {
        Vector3 desired = p_target - m_unit.m_transform.position;
        float targetDistance = desired.magnitude;

        // Set velocity desired
        desired = Mathf.Min(MaxSpeedInGroup, targetDistance) * desired.normalized;

        if (targetDistance <= p_rangeDestReached)
        {
            desired = Vector3.zero;
        }
        return desired;
    }

    private bool CheckLate()
    {
        // True only when the unit is outside the group radius in straight-line distance, beyond
        // the threshold in nav-mesh distance, and farther from the destination than the group.
        if (m_unit != null && m_unit.m_group != null)
        {
            float maxGroupRadius = m_unit.m_group.m_move.Radius;

            if (!Late)
            {
                // Before the unit is late, the nav-mesh threshold is scaled by
                // m_groupRadiusCoefLate; once late, the plain radius applies. For example, radius
                // 4 and coefficient 1.5 give 6 to become late and 4 to stay late.
                maxGroupRadius *= Session.Data.m_groupRadiusCoefLate;
            }

            if (m_unit.m_transform != null)
            {
                if (Vector3.Distance(m_unit.m_group.m_move.Centroid, m_unit.m_transform.position) > m_unit.m_group.m_move.Radius
                    && Utils.NavMeshDistance(m_unit.m_group.m_move.Centroid, m_unit.m_transform.position) > maxGroupRadius
                    && m_unit.m_group.m_move.DistanceToDestination < _distDestination)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private float CohesionCoef()
    {
        // No damping outside battle or without a group and squad.
        if (m_unit.m_group == null || BattleSystem.Status == BattleStatus.None || m_unit.m_group.m_squad == null)
        {
            return 1f;
        }

        // Damping applies only when the unit is no farther from the destination than its group,
        // that is, level with or ahead of it.
        if (m_unit.m_group.m_move.DistanceToDestination >= _distDestination)
        {
            float dist    = Vector3.Distance(m_unit.m_group.m_move.Centroid, m_unit.m_transform.position);
            float maxDist = m_unit.m_group.m_squad.RadiusBase * Session.Data.m_groupRadiusElasticity;
            float minDist = m_unit.m_group.m_squad.RadiusBase;

            if (dist > maxDist)
            {
                return 0f;
            }
            else if (dist > minDist)
            {
                // Linear falloff between the base radius and the elastic radius, e.g. base 2 and
                // elasticity 2: distance 3 gives 1 − (3 − 2)/(4 − 2) = 0.5, and beyond 4 the
                // result is 0.
                return 1 - (dist - minDist) / (maxDist - minDist);
            }
        }
        return 1f;
    }

    #endregion

    #region Debug

    void OnDrawGizmosSelected()
    {
        if (m_unit != null)
        {
            Gizmos.color = Color.red;
            Vector3 lastPoint = m_unit.m_transform.position;

            // Draws the remaining path from the unit through the unreached waypoints; a sphere
            // marks a late unit and a wire sphere the agent's stopping range.
            for (int i = _indexPath; i < _pathMoveOrder.Count; i++)
            {
                Gizmos.DrawLine(lastPoint, _pathMoveOrder[i]);
                lastPoint = _pathMoveOrder[i];
            }

            if (Late)
            {
                Gizmos.DrawSphere(m_unit.m_transform.position, 0.5f);
            }

            if (_agent != null)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(_agent.destination, _agent.stoppingDistance);

                Gizmos.color = Color.white;
                Gizmos.DrawLine(m_unit.m_transform.position, m_unit.m_transform.position + Velocity);
            }
        }
    }

    #endregion
}
