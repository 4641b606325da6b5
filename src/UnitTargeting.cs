using UnityEngine;

/// <summary>
/// Picks what a unit fights or captures during a battle: the nearest enemy unit it can detect
/// within reach, and the nearest objective its side does not hold within the objective aggro range.
/// UnitAI calls UpdateTargeting on each AI tick; the range tests use the current positions.
/// Distances are measured between the units' edges (60% of their size, as their nav agents).
/// </summary>
public class UnitTargeting : MonoBehaviour
{
	[HideInInspector]
	public Unit m_unit;

	/// <summary>
	/// A unit lies "on my way" when it is within this angle of the direction to the next path point.
	/// </summary>
	private static float _onMyWayAngle = 45f;

	private Unit _unitTargeted;
	private Objective _objectiveTargeted;
	private bool _unitDetectedOnMyWay;

	public Unit UnitTargeted
	{
		get
		{
			if (_unitTargeted != null && !IsValidTarget(_unitTargeted))
			{
				_unitTargeted = null;
			}
			return _unitTargeted;
		}
	}

	public Objective ObjectiveTargeted
	{
		get
		{
			if (_objectiveTargeted != null && (_objectiveTargeted.m_owner == OwnSide || _objectiveTargeted.m_transform == null))
			{
				_objectiveTargeted = null;
			}
			return _objectiveTargeted;
		}
	}

	public bool HasTarget
	{
		get { return UnitTargeted != null; }
	}

	public bool TargetInCloseRange
	{
		get { return HasTarget && Distance(_unitTargeted) <= m_unit.m_unitData.m_actionCloseRange; }
	}

	/// <summary>
	/// Ranged attack range, or close range for a unit without ranged attack.
	/// </summary>
	public bool TargetInAttackRange
	{
		get { return HasTarget && Distance(_unitTargeted) <= (m_unit.HasAttackRange ? m_unit.AttackRange : m_unit.m_unitData.m_actionCloseRange); }
	}

	public bool TargetInDetectionRange
	{
		get { return HasTarget && Distance(_unitTargeted) <= m_unit.AggroRange; }
	}

	public bool TargetOnMyWay
	{
		get { return HasTarget && OnMyWay(_unitTargeted); }
	}

	/// <summary>
	/// Some detectable enemy lies ahead within charge range (set by UpdateTargeting).
	/// </summary>
	public bool UnitDetectedOnMyWay
	{
		get { return _unitDetectedOnMyWay; }
	}

	/// <summary>
	/// The unit wants to fight: always-aggressive, or its target is within its aggro range. Only
	/// during the battle.
	/// </summary>
	public bool IsAggressive
	{
		get
		{
			if (m_unit == null || BattleSystem.Status != BattleStatus.InBattle)
			{
				return false;
			}
			bool always = m_unit.HasFlag(UnitFlag.AlwaysAggressive) || (m_unit.m_group != null && m_unit.m_group.HasFlag(UnitFlag.AlwaysAggressive));
			return always || TargetInDetectionRange;
		}
	}

	/// <summary>
	/// A UnitMode value as int (animator parameter): Attacking while the unit goes for its target.
	/// </summary>
	public int TargetingMode
	{
		get { return (int)(HasTarget && m_unit.IsAggressive ? UnitMode.Attacking : UnitMode.Base); }
	}

	public void UpdateTargeting()
	{
		if (m_unit == null || m_unit.m_transform == null)
		{
			return;
		}

		if (BattleSystem.Status != BattleStatus.InBattle)
		{
			_unitTargeted = null;
			_objectiveTargeted = null;
			_unitDetectedOnMyWay = false;
			return;
		}

		// A target already in close range is kept, so a fight is not dropped for a nearer unit.
		if (!(HasTarget && TargetInCloseRange && _unitTargeted.CanBeDetected(m_unit)))
		{
			_unitTargeted = null;
			float reach = Mathf.Max(m_unit.ChargeRange, m_unit.HasAttackRange ? m_unit.AttackRange : 0f);
			float nearest = float.MaxValue;
			for (int i = 0; i < Unit.m_allUnits.Count; i++)
			{
				Unit unit = Unit.m_allUnits[i];
				if (IsValidTarget(unit) && unit.CanBeDetected(m_unit))
				{
					float distance = Distance(unit);
					if (distance <= reach && distance < nearest)
					{
						nearest = distance;
						_unitTargeted = unit;
					}
				}
			}
		}

		_unitDetectedOnMyWay = false;
		for (int i = 0; i < Unit.m_allUnits.Count && !_unitDetectedOnMyWay; i++)
		{
			Unit unit = Unit.m_allUnits[i];
			if (IsValidTarget(unit) && unit.CanBeDetected(m_unit) && Distance(unit) <= m_unit.ChargeRange && OnMyWay(unit))
			{
				_unitDetectedOnMyWay = true;
			}
		}

		_objectiveTargeted = null;
		if (m_unit.m_unitData.m_targetObjective && m_unit.CanCaptureObjective)
		{
			float nearest = float.MaxValue;
			ObjectiveOwner ownSide = OwnSide;
			for (int i = 0; i < Objective.m_allObjectives.Count; i++)
			{
				Objective objective = Objective.m_allObjectives[i];
				if (objective.m_owner != ownSide && objective.m_transform != null)
				{
					float distance = Vector3.Distance(m_unit.m_transform.position, objective.m_transform.position) - objective.m_radius;
					if (distance <= Session.Data.m_rangeAggroObjective && distance < nearest)
					{
						nearest = distance;
						_objectiveTargeted = objective;
					}
				}
			}
		}
	}

	private ObjectiveOwner OwnSide
	{
		get { return m_unit.m_team == TeamPlayer.Active ? ObjectiveOwner.PlayerActive : ObjectiveOwner.PlayerPassive; }
	}

	private bool IsValidTarget(Unit p_unit)
	{
		return p_unit != m_unit && p_unit.m_team != m_unit.m_team && p_unit.m_transform != null && !p_unit.HasFlag(UnitFlag.Dead);
	}

	private float Distance(Unit p_unit)
	{
		float distance = Vector3.Distance(m_unit.m_transform.position, p_unit.m_transform.position);
		return distance - (m_unit.m_unitData.m_size + p_unit.m_unitData.m_size) * 0.6f;
	}

	private bool OnMyWay(Unit p_unit)
	{
		Vector3 way = m_unit.m_move != null ? m_unit.m_move.MoveDirection : Vector3.zero;
		Vector3 toUnit = p_unit.m_transform.position - m_unit.m_transform.position;
		way.y = 0f;
		toUnit.y = 0f;
		if (way == Vector3.zero || toUnit == Vector3.zero)
		{
			return false;
		}
		return Vector3.Angle(way, toUnit) <= _onMyWayAngle;
	}
}
