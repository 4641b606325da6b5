/*
 * Runs a group's automatic behaviour on two timers started in Start: every group re-evaluates its
 * aggressive state every 0.1 s, and passive-team groups also pick an AI destination every second
 * after a 5 s delay. The aggressive state flips only after the wanted state has held for about 0.3
 * s in either direction, and IsAggressive reports it only during battle. UpdateAI searches around
 * the group's last destination for the nearest player objective or visible player group in range
 * and sends the group there with an AI move order.
 */
using UnityEngine;
using EVDENIX.Unity;

public class GroupAI : MonoBehaviour 
{
	public Group m_group;

	/// <summary>
	/// Tick length of UpdateAggressive in seconds, and the step by which the transition counter
	/// moves each tick.
	/// </summary>
	private static float _timestepAggressive=0.1f;
	/// <summary>
	/// Accumulated time needed to turn aggressive; turning calm needs the counter to fall back to
	/// zero.
	/// </summary>
	private static float _transitionAggressive=0.3f;

	private float _transitionAggressiveCurrent;



	private bool _isAggressive;
	/// <summary>
	/// Outside battle the group is never reported aggressive, whatever _isAggressive holds; in
	/// battle AlwaysAggressive forces true.
	/// </summary>
	public bool IsAggressive {
		get {
			if (BattleSystem.Status == BattleStatus.InBattle) {
				if (m_group != null && m_group.HasFlag (UnitFlag.AlwaysAggressive)) {
					return true;
				} else {
					return _isAggressive;
				}
			} else {
				return false;
			}
		}
	}

	/// <summary>
	/// A player move that still has a destination disables the AI; otherwise it runs only while no
	/// unit has a target in detection or attack range.
	/// </summary>
	public bool AIEnabled {
		get {
			if (m_group != null) {
				if (m_group.HasFlag (UnitFlag.AlwaysAggressive)) {
					return true;
				} else if (!m_group.m_move.HasDestination || m_group.m_move.m_moveType == MoveType.AI) {
					for (int i = 0; i < m_group.m_units.Count; i++) {
						Unit u = m_group.m_units [i];
						if (u.m_targeting != null) {
							if (u.m_targeting.TargetInDetectionRange || u.m_targeting.TargetInAttackRange) {
								return false;
							}
						}
					}
					return true;
				}
			}
			return false;
		}
	}


	// Use this for initialization
	void Start () {
		// Only passive-team groups are AI-driven.
		if (m_group.m_team == TeamPlayer.Passive) {
			InvokeRepeating ("UpdateAI", 5, 1);
		}
		InvokeRepeating ("UpdateAggressive", GroupAI._timestepAggressive, GroupAI._timestepAggressive);
	}


	void UpdateAggressive () {
		// Groups flagged AlwaysAggressive skip this state machine entirely.
		if (m_group != null && !m_group.HasFlag (UnitFlag.AlwaysAggressive)) {
			// Outside battle, unless waiting for landing or not started, the group wants
			// aggression; in battle only a unit with aggressive targeting whose mover is not Late
			// makes it want aggression.
			bool shallBeAggressive = true;
			if (BattleSystem.Status == BattleStatus.InBattle) {
				shallBeAggressive = false;
				for (int i = 0; i < m_group.m_units.Count; i++) {
					Unit u = m_group.m_units [i];
					if (u.m_targeting != null && u.m_targeting.IsAggressive && !u.m_move.Late) {
						shallBeAggressive = true;
						break;
					}
				}
			} else if (BattleSystem.Status == BattleStatus.WaitingLanding || BattleSystem.Status == BattleStatus.NotStarted) {
				shallBeAggressive = false;
			}

			// aggressive state
			if (_isAggressive != shallBeAggressive) {
				if (shallBeAggressive) {
					_transitionAggressiveCurrent += GroupAI._timestepAggressive;
					if (_transitionAggressiveCurrent >= GroupAI._transitionAggressive) {
						_isAggressive = true;
					}
				} else {
					_transitionAggressiveCurrent -= GroupAI._timestepAggressive;
					if (_transitionAggressiveCurrent <= 0) {
						_isAggressive = false;
						m_group.m_move.ResumeDestination ();
					}
				}
			}
		}
	}

	void UpdateAI () {
		if (Session.State == UserState.PlayingActive || Session.State == UserState.PlayingPassive) {
			if (BattleSystem.Status == BattleStatus.InBattle && AIEnabled) {

				// have target objective ?
				Objective targetObjective = null;
				float objectiveDistance = Mathf.Infinity;
				for (int i = 0; i < Objective.m_allObjectives.Count; i++) {
					Objective o = Objective.m_allObjectives [i];
					if (o.m_owner == ObjectiveOwner.PlayerActive) {
						// A candidate must lie within m_aiRange in a straight line and within
						// m_aiRange plus m_rangeDetourAddedDistance along the nav mesh; with 30
						// and 10, a target 25 away straight but 45 by path is rejected.
						float distanceAI = Utils.NavMeshDistance (o.m_transform.position, m_group.m_move.LastDestination);
						float distanceVector = Vector3.Distance (o.m_transform.position, m_group.m_move.LastDestination);
						if (distanceVector < Session.Data.m_aiRange && distanceAI < Session.Data.m_aiRange + Session.Data.m_rangeDetourAddedDistance && distanceAI < objectiveDistance) {
							targetObjective = o;
							// The stored distance is measured from LastDestination, like the
							// comparisons that use it.
							objectiveDistance = distanceAI;
						}
					}
				}

				// have target group ?

				Group targetGroup = null;
				float groupDistance = Mathf.Infinity;
				for (int i = 0; i < Group.m_allGroups.Count; i++) {
					Group g = Group.m_allGroups [i];
					if (g.m_team == TeamPlayer.Active && g.m_units.Count > 0) {
						// An invisible player group counts only if this group is invisible too or
						// can detect invisibility.
						if (!g.HasFlag (UnitFlag.Invisibility) || m_group.HasFlag (UnitFlag.Invisibility) || m_group.HasFlag (UnitFlag.CanDetectInvisibility)) {
							float distanceAI = Utils.NavMeshDistance (g.m_move.Centroid, m_group.m_move.LastDestination);
							float distanceVector = Vector3.Distance (g.m_move.Centroid, m_group.m_move.LastDestination);
							if (distanceVector < Session.Data.m_aiRange && distanceAI < Session.Data.m_aiRange + Session.Data.m_rangeDetourAddedDistance && distanceAI < groupDistance) {
								targetGroup = g;
								groupDistance = distanceAI;
								// give priority to objective
								if (distanceAI < objectiveDistance) {
									targetObjective = null;
								}
							}
						}
					}
				}

				// compute target waypoint
				Vector3 destinationAI = m_group.m_move.LastDestination;
				// With no target the group is sent again to its last destination.
				if (targetObjective != null) {
					destinationAI = targetObjective.m_transform.position;
				} else if (targetGroup != null) {
					destinationAI = targetGroup.m_move.Centroid;
				}

				m_group.MoveTo (destinationAI, MoveType.AI);
			}
		}
	}

}
