/*
 * Moves a group of units as one body over the Unity navmesh. Orders (teleport, single destination
 * or path) fill a waypoint list. NextWaypoint and SetDestination turn the current waypoint into a
 * navmesh path whose end is spread into a spiral formation, with one end point per unit. Each
 * frame, Update recomputes the centroid from unit positions; for non-aggressive groups it also
 * advances waypoints and pushes idle groups apart from overlapping same-team groups. A static
 * counter gives each newly ordered group a higher priority, which decides which of two overlapping
 * groups gives way.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GroupMove : MonoBehaviour
{
	//----------------------------------------------------------------------------------------
	//
	//	STATIC
	//
	//----------------------------------------------------------------------------------------
	static int _highestPriority = 0;

	//----------------------------------------------------------------------------------------
	//
	//	MEMBERS
	//
	//----------------------------------------------------------------------------------------
	public Group m_group = null;

	/// <summary>
	/// Taken from the static counter at Start and again on every new waypoint, so a larger value
	/// means a more recent order. Separation makes this group move away only from groups whose
	/// value is larger.
	/// </summary>
	int _priority = 0;
	/// <summary>
	/// True while idle. NextWaypoint clears it, and UpdateDestination sets it again once the last
	/// waypoint is passed.
	/// </summary>
	bool _destinationCurrentReached = true;
	Vector3 _groupSeparation;
	/// <summary>
	/// _waypoints holds the ordered targets and _waypointsIndex the one being walked to.
	/// HasDestination is true while the index is inside the list.
	/// </summary>
	List<Vector3> _waypoints = new List<Vector3>();
	List<Group> _groupInContact = new List<Group>();
	List<Vector3> path;
	public List<Vector3> m_orderPath = new List<Vector3>();
	/// <summary>
	/// Starts at -1, below any valid minimum, so the first read of Radius computes it.
	/// </summary>
	float _radius = -1;
	int _waypointsIndex = 0;
	/// <summary>
	/// Centroid reads _centroid. SetGroup and UpdateCentroid set _newCentroid, and Start copies it
	/// into _centroid.
	/// </summary>
	Vector3 _centroid = Vector3.zero;
	Vector3 _newCentroid = Vector3.zero;
	/// <summary>
	/// Vector from the centroid to the last requested destination, set in SetDestination.
	/// </summary>
	Vector3 _orientation = Vector3.zero;
	public MoveType m_moveType = MoveType.None;

	//----------------------------------------------------------------------------------------
	//
	//	ACCESSORS
	//
	//----------------------------------------------------------------------------------------
	public Vector3 Orientation
	{
		get
		{
            // Player groups face along the first leg of their order path; with fewer than two
            // points they get zero.
            if (m_group != null && m_group.m_team == TeamPlayer.Player)
			{
			    if (m_orderPath.Count > 1)
			    {
				    return m_orderPath[1] - m_orderPath[0];
			    }
            }
			else
			{
				// Other groups, including one with no Group assigned, report the last move
				// direction, but only while the battle runs.
				if (BattleSystem.Status == BattleStatus.InBattle)
				{
					return _orientation;
				}
			}
			return Vector3.zero;
		}
	}

	public bool HasDestination
	{
		get { return _waypointsIndex < _waypoints.Count; }
	}
	
	public Vector3 CurrentDestination
	{
		get; private set;
	}

	public Vector3 LastDestination
	{
		get; set;
	}

	public float DistanceToDestination
	{
		get; private set;
	}

	public float Radius
	{
		get
		{
			// Recomputes on demand while the cached value is below the configured minimum, which
			// covers the initial -1.
			if (_radius < Session.Data.m_groupRadiusMin)
			{
				UpdateRadius();
			}
			return _radius;
		}
	}

	public Vector3 Centroid
	{
		get
		{
			// Before landing, the position comes from deployment data: the squad position for the
			// player, the hero's deployment slot for others. With no hero found it falls back to
			// the cached centroid.
			if(BattleSystem.Status == BattleStatus.WaitingLanding)
			{
				if (m_group.m_team == TeamPlayer.Player)
				{
					if (m_group != null && m_group.m_squad != null)
					{
						return m_group.m_squad.Position;
					}
				}
				else
				{
					for (int i = 0; i < m_group.m_units.Count; i++)
					{
						Unit unit = m_group.m_units[i];
						if (unit.m_unitData.m_isHero)
						{
							return DeploymentSystem.GetDeploymentPositionForUnit(unit.m_id);
						}
					}
				}
			}
			return _centroid;
		}
	}

	public Vector3 MoveOrigin
	{
		get
		{
			// Prefers the hero's live position, then the first unit's, then the centroid;
			// SetDestination uses it as the start of the navmesh path.
			for (int i = 0; i < m_group.m_units.Count; i++)
			{
				Unit unit = m_group.m_units[i];
				if (unit.m_unitData.m_isHero && unit.m_transform != null)
				{
					return unit.m_transform.position;
				}
			}
			if (m_group.m_units.Count > 0)
			{
				Unit unit = m_group.m_units[0];
				if (unit.m_transform != null)
				{
					return unit.m_transform.position;
				}
			}
			return Centroid;
		}
	}

	public float MaxSpeed
	{
		get; private set;
	}

	//----------------------------------------------------------------------------------------
	//
	//	MONOBEHAVIOUR
	//
	//----------------------------------------------------------------------------------------
	void Start()
	{
		// The creation order becomes the initial priority, so older groups rank below newer ones.
		_priority = _highestPriority++;
		
		// Radius refreshes every 0.5 s, distance every 0.1 s, and speed every 0.2 s after a 0.2 s
		// delay. These methods are invoked by name, so renaming one stops its timer.
		InvokeRepeating("UpdateRadius", 0, 0.5f);
		InvokeRepeating("UpdateDistanceToDestination", 0, 0.1f);
		InvokeRepeating("UpdateMaxSpeed", 0.2f, 0.2f);

		if (m_group != null && m_group.m_squad != null)
		{
			LastDestination = m_group.m_squad.Position;
		}

		// Picks up the squad position seeded by SetGroup. A zero destination is read as unset and
		// replaced by the centroid.
		_centroid = _newCentroid;
		if(CurrentDestination == Vector3.zero)
		{
			CurrentDestination = Centroid;
		}
	}

	//----------------------------------------------------------------------------------------
	//
	//	METHODS
	//
	//----------------------------------------------------------------------------------------
	public void SetGroup(Group p_group)
	{
		m_group = p_group;
		// Player groups start their centroid at the squad position, so Centroid is meaningful
		// before the first Update; this reads p_group.m_squad, so player groups need one here.
		if (m_group.m_team == TeamPlayer.Player)
		{
			_centroid = p_group.m_squad.Position;
			_newCentroid = p_group.m_squad.Position;
		}
	}

	void UpdateDistanceToDestination()
	{
		// Path length over the navmesh, not straight-line distance.
		DistanceToDestination = EVDENIX.Unity.Utils.NavMeshDistance(Centroid, CurrentDestination);
	}

	void UpdateMaxSpeed()
	{
		if (m_group != null)
		{
			MaxSpeed = 0;
			bool isLate = false;
			int unitCount = 0;
			for(int i = 0; i < m_group.m_units.Count; ++i)
			{
				Unit unit = m_group.m_units[i];

				// The hero is left out of the average unless it is the only unit. Example: troops
				// at 4 and 6 give 5, which is scaled by m_unitMoveWaitLate if any living counted
				// unit is late. Dead units still count in the average.
				if(!unit.m_unitData.m_isHero || m_group.m_units.Count==1)
				{
					MaxSpeed += unit.m_move.MaxSpeed;
					unitCount++;

					if (!unit.HasFlag(UnitFlag.Dead) && unit.m_move.Late)
					{
						isLate = true; 
					}
				}
			}
			// With no counted unit, MaxSpeed stays 0.
			if (unitCount > 0)
			{
				MaxSpeed /= unitCount;
			}
			if(isLate)
			{
				MaxSpeed *= Session.Data.m_unitMoveWaitLate;
			}
		}
	}

	void UpdateCentroid()
	{
		if (m_group != null)
		{
			Vector3 centroid = Vector3.zero;
			int count = 0;

			Vector3 centroidLate = Vector3.zero;
			int countLate = 0;
			for (int i = 0; i < m_group.m_units.Count; ++i)
			{
				Unit unit = m_group.m_units[i];
				if (unit != null && unit.m_move != null && unit.m_transform != null)
				{
					if (!unit.m_move.Late)
					{
						centroid += unit.m_transform.position;
						count++;
					}
					else
					{
						centroidLate += unit.m_transform.position;
						countLate++;
					}
				}
			}

			// The non-late units are averaged; with none, the late units are averaged instead, and
			// with no units at all it stays zero.
			if (count > 0)
			{
				centroid /= count;
			}
			else if(countLate>0)
			{
				centroid = centroidLate / countLate;
			}

			_newCentroid = centroid;
			_centroid = _newCentroid;
		}
	}

	void UpdateRadius()
	{
		if (m_group != null && m_group.m_squad != null)
		{
			int aliveUnits = 0;

			float maxDist = 0;
			for (int i = 0; i < m_group.m_units.Count; ++i)
			{
				Unit unit = m_group.m_units[i];
				// Only living, non-late units with a transform count toward the size.
				if (unit != null && unit.m_transform != null && !unit.HasFlag(UnitFlag.Dead) && !unit.m_move.Late)
				{
					aliveUnits ++;
					float dist = Vector3.Distance(unit.m_transform.position, Centroid);
					maxDist = Mathf.Max(maxDist, dist);
				}
			}

			// The size comes from the squad's unit-count curve, not from the measured spread.
			// Example: with min 2, max 6 and 10 units for max, 5 counted units give 4, then kept
			// inside min..max.
			_radius = Mathf.Clamp(m_group.m_squad.Radius(aliveUnits), Session.Data.m_groupRadiusMin, Session.Data.m_groupRadiusMax);
		}
	}
	
	public void SetTeleportationOrder(Vector3 p_destination)
	{
		// Each unit is placed at a third of its spiral offset around the snapped point, so
		// teleported units land in a tighter formation than walking ones.
		p_destination = Map.NavMeshPositionFromMapPosition(p_destination);

		int index = 0;
		for (int i = 0; i < m_group.m_units.Count; ++i)
		{
			Unit unit = m_group.m_units[i];
			
			Vector3 offsetPos = (OffsetPos(index, m_group.m_units.Count) * Session.Data.m_unitSeparation)/3;
			Vector3 unitDest = Map.NavMeshPositionFromMapPosition(p_destination + offsetPos);
			unit.m_move.SetPosition(unitDest);

			index++;
		}

		LastDestination = p_destination;

		if(m_group != null)
		{
			// A player squad move resumes its previous destination from the new spot. Any other
			// case turns the teleport point into a fresh Player destination.
			if (m_group.m_team == TeamPlayer.Player && m_moveType == MoveType.Squad)
			{
				ResumeDestination();
			}
			else
			{
				SetDestinationOrder(p_destination, MoveType.Player);
			}
		}
	}

	public void SetPathOrder(List<Vector3> p_waypoints, MoveType p_moveOrderType)
	{
		m_moveType = p_moveOrderType;

		// The waypoints are copied before the insert below, so MoveOrigin stays out of _waypoints.
		// The insert does change the caller's list, which the sequences receive as a path starting
		// at the group's origin.
		_waypointsIndex = 0;
		_waypoints.Clear();
		_waypoints.AddRange(p_waypoints);

		Dictionary<string, System.Object> parms = new Dictionary<string, System.Object>();
		p_waypoints.Insert(0, m_group.m_move.MoveOrigin);
		parms.Add("path", p_waypoints);

		// A sequence is played once for each unit that defines one, so several such units play it
		// several times.
		for (int i = 0; i < m_group.m_units.Count; ++i)
		{
			Unit unit = m_group.m_units[i];
			if (unit.m_unitData.m_specificGroupMoveSequence != null)
			{
				SequenceSystem.PlaySequence(unit.m_unitData.m_specificGroupMoveSequence, parms, m_group, m_group.m_transform, null);
			}
		}

		// The centroid is refreshed first because SetDestination derives the orientation from it.
		UpdateCentroid();
		NextWaypoint();
	}

	public void SetDestinationOrder(Vector3 p_waypoint, MoveType p_moveOrderType)
	{
		m_moveType = p_moveOrderType;

		_waypointsIndex = 0;
		_waypoints.Clear();
		_waypoints.Add(p_waypoint);

		UpdateCentroid();
		NextWaypoint();
	}

	void NextWaypoint()
	{
		// Each waypoint gets a fresh, highest priority, so the group that moved last has right of
		// way in Separation.
		if(_waypointsIndex < _waypoints.Count)
		{
			_destinationCurrentReached = false;
			_priority = _highestPriority++;
			SetDestination(_waypoints[_waypointsIndex], true);
		}
	}

    void SetDestination(Vector3 p_dest, bool p_startFromPreviousWaypoint = false)
	{
		_orientation = (p_dest - Centroid);

		CurrentDestination = Map.NavMeshPositionFromMapPosition(p_dest);
		NavMeshHit navmeshHit;

		NavMeshPath navMeshPath = new NavMeshPath();
        Vector3 moveOrigin = MoveOrigin;
        // For the second and later waypoints, the path starts at the previous waypoint instead of
        // the units' current position.
        if (p_startFromPreviousWaypoint && _waypointsIndex - 1 >= 0)
        {
            moveOrigin = _waypoints[_waypointsIndex - 1];
        }
        Vector3 dest = p_dest;

		// Snaps the target to the nearest navmesh point within 50 units; if none is found, the raw
		// point is used.
		if (NavMesh.SamplePosition(dest, out navmeshHit, 50f, NavMesh.AllAreas))
		{
			dest = navmeshHit.position;
		}
        NavMesh.CalculatePath(moveOrigin, dest, NavMesh.AllAreas, navMeshPath);

		// Corners are pushed away from navmesh edges by the group radius.
		path = PathNormalize(navMeshPath);

		// An empty path, as when no route is found, leaves the unit orders unchanged.
		if (path.Count > 0)
		{
			List<Vector3> waypoints = new List<Vector3>();
			// All units share the inner corners; the first corner (the origin) and the last are
			// dropped.
			for (int i = 1; i < path.Count - 1; i++)
			{
				waypoints.Add(path[i]);
			}

			Vector3 centerPath = path[path.Count - 1];

			int index = 0;
			for (int i = 0; i < m_group.m_units.Count; ++i)
			{
				Unit unit = m_group.m_units[i];
				
				if (unit.m_move != null)
				{
					// Each unit's end point is the final corner plus its spiral slot. The shared
					// list is extended with that point for SetPath and then shrunk again. Units
					// without a move component do not use up a slot.
					Vector3 d1 = centerPath + OffsetPos(index, m_group.m_units.Count) * Session.Data.m_unitSeparation;
					waypoints.Add(d1);
					unit.m_move.SetPath(waypoints);
					waypoints.Remove(d1);

					index++;
				}
			}
		}
	}

	List<Vector3> PathNormalize(NavMeshPath p_path)
	{
		List<Vector3> path = new List<Vector3>();

		for (int i = 0; i < p_path.corners.Length; ++i)
		{
			Vector3 point = p_path.corners[i];
			path.Add(point + OffsetFromNavMesh(point));
		}
		return path;
	}

	public Vector3 OffsetFromNavMesh(Vector3 p_point)
	{
		Vector3 outVector = Vector3.zero;
		
		// Probes 24 directions, 0.5 units out at 15-degree steps. A probe with no navmesh within
		// 0.2 units, or one more than 5 units away by navmesh path, counts as blocked and adds the
		// opposite direction.
		for (int i = 0; i < 360; i += 15)
		{
			NavMeshHit hit;
			Vector3 vectOffset = new Vector3(0.5f * Mathf.Cos(i * Mathf.Deg2Rad), 0, 0.5f * Mathf.Sin(i * Mathf.Deg2Rad));
			
			Vector3 pos = p_point + vectOffset;
			bool positionRegistered = NavMesh.SamplePosition(pos, out hit, 0.2f, NavMesh.AllAreas);
			float dist = EVDENIX.Unity.Utils.NavMeshDistance(pos, p_point);
			
			if(!positionRegistered || !hit.hit ||  dist > 5)
			{
				outVector += -vectOffset;
			}
		}
		// Normalize turns a zero sum into zero, so a point with no blocked probe gets no offset.
		// Otherwise the result pushes away from the blocked side with length Radius.
		outVector.Normalize();
		outVector *= Radius;

		return outVector;
	}
	

	public void ResumeDestination()
	{
		// Re-paths to the current destination from where the units stand, without changing the
		// waypoint list or the priority.
		UpdateCentroid();
		SetDestination(CurrentDestination, false);
	}

	public static Vector3 OffsetPos(int p_index, int p_total)
	{
		Vector3 result = Vector3.zero;
		// Offsets are measured from the formation's mean, so the group centre lands on the target.
		// Example: with one unit, the only point is the origin and the offset is zero. p_index
		// must be below p_total. Spiral adds random jitter, so each call gives slightly different
		// offsets.
		List<Vector2> spiral = Spiral(p_total);
		
		result.x = spiral[p_index].x;
		result.z = spiral[p_index].y;
		result -= OffsetCentroid(p_total);
		
		return result;
	}

	public  static Vector3 OffsetCentroid(int p_nbUnit)
	{
		List<Vector2> spiral = Spiral(p_nbUnit);
		Vector3 vResult = Vector3.zero;
		for (int i = 0; i < spiral.Count; i++)
		{
			Vector2 pos = spiral[i];
			vResult += new Vector3(pos.x, 0, pos.y);
		}

		// Spiral returns at least one point, so this never divides by zero.
		vResult /= spiral.Count;
		return vResult;
	}

	public static List<Vector2> Spiral(int p_size)
	{
		List<Vector2> outList = new List<Vector2>();

		// The first slot is the centre; with p_size 0 or 1, only this slot is returned.
		outList.Add(Vector2.zero);

		if(outList.Count < p_size)
		{
			int angleStep = 6;
			// The first ring spreads evenly over the units left, up to 6 of them. Example: p_size
			// 4 gives 3 points at 120-degree steps; p_size 10 gives 6 points at 60 degrees, then
			// starts a second ring.
			int angleStepCount = (360 / Mathf.Min(angleStep, p_size - outList.Count));
			int currAngle = 0;
			float radiusStep = Session.Data.m_unitSeparation;

			int offset = 0;

            // Each point is jittered on both axes by up to half the unit arrival range.
            float randomOffset = UnitMove.RangeDestReached / 2;

			while (outList.Count < p_size)
			{
				// A full turn starts a new ring 1.5 times wider at 60-degree steps. Every other
				// ring is rotated by a random 25 to 35 degrees so neighbouring rings do not line
				// up.
				if (currAngle >= 360 + offset)
				{
					radiusStep *= 1.5f; //Dirty magic number

					angleStepCount = 360/angleStep;

					offset = offset > 0?0:UnityEngine.Random.Range(25, 35);
					currAngle = offset;
				}
				// Generate points around a circle about the Y axis.
						
				outList.Add(new Vector2(
                    radiusStep * Mathf.Cos(currAngle * Mathf.Deg2Rad) + UnityEngine.Random.Range(-randomOffset, randomOffset),
                    radiusStep * Mathf.Sin(currAngle * Mathf.Deg2Rad) + UnityEngine.Random.Range(-randomOffset, randomOffset)));
				
				currAngle += angleStepCount;
			}
		}
		
		return outList;
	}
	
	void UpdateDestination()
	{
		if (!_destinationCurrentReached)
		{
			bool nextWaypoint = false;

			

			int movingUnitCount = 0;
			for (int i = 0; i < m_group.m_units.Count; ++i)
			{
				Unit unit = m_group.m_units[i];

                // The waypoint counts as passed when any unit is within path range of it, when no
                // living unit is still moving, or when the group centre is within range.
                if (unit != null && unit.m_transform != null)
				{
					if (!unit.HasFlag(UnitFlag.Dead) && unit.m_move != null && !unit.m_move.DestinationReached)
					{
						movingUnitCount++;
					}

					float distToDest = Vector3.Distance(unit.m_transform.position, CurrentDestination);
					if (distToDest <= UnitMove.RangePathReached)
					{
						nextWaypoint = true;
						break;
					}
				}
			}

			if (movingUnitCount == 0)
			{
				nextWaypoint = true;
			}
			
			float groupDistToDest = Vector3.Distance(m_group.m_move.Centroid, CurrentDestination);

			if (!nextWaypoint && groupDistToDest <= UnitMove.RangePathReached)
			{
				nextWaypoint = true;
			}

            if (nextWaypoint)
			{
				// Only squad moves record the reached point as LastDestination.
				if (m_moveType == MoveType.Squad)
				{
					LastDestination = CurrentDestination;
				}

				_waypointsIndex++;

				if (_waypointsIndex < _waypoints.Count)
				{
					NextWaypoint();
				}
				else
				{
					_destinationCurrentReached = true;
				}
			}
		}
	}

	void Update()
	{
		UpdateCentroid();

		// Aggressive groups still update their centroid but skip waypoint and contact handling.
		if (m_group != null && !m_group.IsAggressive)
		{
			UpdateDestination();
			UpdateGroupInContact();
		}
	}

	public void UpdateGroupInContact()
	{
		// Only idle groups outside active editing check for crowding.
		if (!HasDestination && Session.State != UserState.EditingActive)
		{
			_groupInContact.Clear();

			if (m_group.m_squad != null)
			{
				Vector3 currentPos = Centroid;
				for (int i = 0; i < Group.m_allGroups.Count; ++i)
				{
					Group group = Group.m_allGroups[i];
					if (group.m_squad != null && group != m_group && group.m_team == m_group.m_team && group.m_units.Count > 0)
					{
						float dist = Vector3.Distance(group.m_move.Centroid, currentPos);
						// Contact distance is the sum of the two base radii, scaled by
						// m_deployGroupSeparationCoef.
						if (dist < (m_group.m_squad.RadiusBase + group.m_squad.RadiusBase) * Session.Data.m_deployGroupSeparationCoef)
						{
							_groupInContact.Add(group);
						}
					}
				}
			}

			if (_groupInContact.Count > 0)
			{
				_groupSeparation = Separation(_groupInContact);
	
				for (int i = 0; i < _groupInContact.Count; i++)
				{
					Group group = _groupInContact[i];
					// A group moves only when its destination overlaps a contact's destination and
					// it sits on its own target or inside the other group. Only the first such
					// contact triggers a move. The new order sets a destination, which turns this
					// check off until the group is idle again.
					if (Vector3.Distance(CurrentDestination, group.m_move.CurrentDestination) < Radius + group.m_move.Radius)
					{
						if (Vector3.Distance(CurrentDestination, Centroid) < Radius || Vector3.Distance(CurrentDestination, group.m_move.Centroid) < group.m_move.Radius)
						{
							SetDestinationOrder(Centroid + _groupSeparation, m_moveType);
							break;
						}
					}
				}
			}
		}
	}

	public Vector3 Separation(List<Group> p_groups)
	{
		Vector3 steer = Vector3.zero;
		int count = 0;

		for (int i = 0; i < p_groups.Count; i++)
		{
			Group group = p_groups[i];

			// Another group is considered when both are idle or when that group is still moving;
			// of these, only more recently ordered groups push.
			if ((_destinationCurrentReached && group.m_move._destinationCurrentReached) || !group.m_move._destinationCurrentReached)
			{
				if (_priority < group.m_move._priority)
				{
					Vector3 difference = group.m_move.Centroid - Centroid;
					// Each push has the length by which the pair is closer than contact distance.
					// Example: base radii 3 and 3 with a coefficient of 1.5 give 9; at distance 5
					// with the other group toward +x, this adds 4 along +x, and the negated
					// average moves this group 4 toward -x.
					steer += difference.normalized * ((m_group.m_squad.RadiusBase + group.m_squad.RadiusBase) * Session.Data.m_deployGroupSeparationCoef - difference.magnitude);
					count++;
				}
			}
		}

		if (count > 0)
		{
			steer /= count;
		}
		
		return steer * -1f;
	}
}
