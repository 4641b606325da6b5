/*
 * Binds the live units of one squad to a shared scene object, keeps every group in the static
 * m_allGroups list, and routes orders, flags and edit-time removal for them. AssignUnit creates a
 * group through the private constructor when the squad has none. That constructor instantiates the
 * group prefab, links its GroupMove, GroupSelection, GroupEdition and GroupAI components back to
 * the group, ties itself to the squad and registers itself. Units are parented under the group's
 * transform. Remove and DisbandUnit detach them again and, depending on the session state, send
 * them to a spot, destroy them or leave them in the world.
 */
using System;
using UnityEngine;
using EVDENIX.Unity;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class Group
{
	// -----------------------------------------------
	// Static
	// -----------------------------------------------

	// list

	public static List<Group> m_allGroups = new List<Group> ();

	/// <summary>
	/// Breaks the squad-group links in both directions before emptying the list; the groups' scene
	/// objects are not destroyed here.
	/// </summary>
	public static void ClearAll ()
	{
		for (int i = 0; i < m_allGroups.Count; i++) {
			Group group = m_allGroups [i];
			if (group.m_squad != null) {
				group.m_squad.m_group = null;
			}
			group.m_squad = null;
		}
		m_allGroups.Clear ();
	}

	public bool HasMobileUnit {
		get {
			// True when any unit's variable bundle defines "move.speed"; false for an empty group.
			return m_units.Exists (u => u.m_variableBundle.Has ("move.speed"));
		}
	}

	public bool CanCaptureObjective {
		get {
			return m_units.Exists (u => u.CanCaptureObjective);
		}
	}

	public Vector3 Orientation {
		get {
			return m_move != null ? m_move.Orientation : Vector3.zero;
		}
	}

	public bool CanFollowActiveOrder {
		get {
			// AllUnitsHasFlag already returns false for an empty list, so the Count check is what
			// rejects empty groups here.
			return !IsAggressive && m_units.Count > 0 && !AllUnitsHasFlag (UnitFlag.Dead);
		}
	}

	// ------------------
	// flags

	public bool HasFlag (UnitFlag p_flag)
	{
		// Every bit of p_flag must be set, so a combined flag passes only when all its parts are
		// present.
		return (_flag & p_flag) == p_flag;
	}

	/// <summary>
	/// Returns false for an empty group and stops at the first unit lacking the flag.
	/// </summary>
	public bool AllUnitsHasFlag (UnitFlag p_flag)
	{
		bool ok = false;
		for (int i = 0; i < m_units.Count; i++) {
			Unit currentUnit = m_units [i];
			ok = currentUnit.HasFlag (p_flag);
			if (!ok)
				break;
		}
		return ok;
	}

	/// <summary>
	/// Returns false for an empty group and stops at the first unit that has the flag.
	/// </summary>
	public bool OneUnitHasFlag (UnitFlag p_flag)
	{
		bool ok = false;
		for (int i = 0; i < m_units.Count; i++) {
			Unit currentUnit = m_units [i];
			ok = currentUnit.HasFlag (p_flag);
			if (ok)
				break;
		}
		return ok;
	}

	/// <summary>
	/// Does nothing when every bit is already set, so UpdateFlag events fire only on an actual
	/// change; each unit is notified even when p_applyOnUnits is false and its own flags stay
	/// untouched.
	/// </summary>
	public void AddFlag (UnitFlag p_flag, bool p_applyOnUnits = false)
	{
		if (!HasFlag (p_flag)) {
			_flag = _flag | p_flag;

			// units
			for (int i = 0; i < m_units.Count; i++) {
				Unit unit = m_units [i];
				if (p_applyOnUnits)
					unit.AddFlag (p_flag);
                SequenceSystem.TriggerEvent(unit, "UpdateFlag");
			}
		}
	}

	/// <summary>
	/// Mirrors AddFlag: the bits are cleared only if all of them are set, then every unit gets
	/// UpdateFlag.
	/// </summary>
	public void RemoveFlag (UnitFlag p_flag, bool p_applyOnUnits = false)
	{
		if (HasFlag (p_flag)) {
			_flag = _flag & ~p_flag;

			// units
			for (int i = 0; i < m_units.Count; i++) {
				Unit unit = m_units [i];
				if (p_applyOnUnits)
					unit.RemoveFlag (p_flag);
                SequenceSystem.TriggerEvent(unit, "UpdateFlag");
			}
		}
	}

	/// <summary>
	/// Falls back to false when the group has no GroupAI component.
	/// </summary>
	public bool IsAggressive {
		get {
			if (m_ai != null) {
				return m_ai.IsAggressive;
			}
			return false;
		}
	}

	// ==============================================================
	// PUBLIC # is the group interractable ?
	// ================================================

	public bool CanBeSelected {
		get {
			bool ok = false;
			// Only the group's own team may select it, never during a replay or passive play, and
			// during active play only once the battle is in progress; EditingPassive with a
			// matching team passes every check.
			if (Session.UserCurrent.Team == m_team) {
				if (Session.State != UserState.WatchingReplay && Session.State != UserState.PlayingPassive) {
					if (Session.State != UserState.PlayingActive || BattleSystem.Status == BattleStatus.InBattle) {
						ok = true;
					}
				}
			}
			return ok;
		}
	}

	// ==============================================================
	// PUBLIC # create a group
	// =====================================================

	public static void AssignUnit (Unit p_unit, TeamPlayer p_team, Squad p_squad)
	{		
		// add to squad if connected to a squad in edition
		bool created = false;
		// The constructor stores itself in p_squad.m_group, so the lines below can rely on it
		// being set.
		if (p_squad.m_group == null) {

			new Group (p_squad, p_team);
			created = true;
		}
		// A unit already in the group or without a transform is not added again, but the refresh,
		// events and spot release below still run.
		if (!p_squad.m_group.m_units.Contains (p_unit)
		    && p_unit.m_transform != null) {
			// Heroes go to the front of the list, so loops over m_units visit them first.
			if (p_unit.m_unitData.m_isHero)
				p_squad.m_group.m_units.Insert (0, p_unit);
			else
				p_squad.m_group.m_units.Add (p_unit);
			p_unit.m_group = p_squad.m_group;
			// Once parented here, the unit would be destroyed with the group object unless it is
			// detached first, as DisbandUnit does.
			p_unit.m_transform.SetParent (p_squad.m_group.m_transform);
		}
		// While the passive plan is being edited, a passive group is moved to the squad's
		// position.
		if (p_squad.m_team == TeamPlayer.Passive && Session.State == UserState.EditingPassive) {
			p_squad.m_group.MoveTo (p_squad.Position, MoveType.Player);
		}

		// refresh edition
		if (p_squad.m_group.m_groupEdition.OrderGameObject != null) {
			// Refreshes the order display only when GroupEdition has created one.
			p_squad.m_group.m_groupEdition.OrderGameObject.GetComponent<OrderEdition> ().UpdateOrder ();
		}

		SequenceSystem.TriggerEvent (p_unit, "AssignUnit");
		SequenceSystem.TriggerEvent (p_unit, "UpdateFlag");
		// The teleportation sequence plays only for a freshly created group, after the unit is in
		// place.
		if (created) {
			p_squad.m_group.AnimTeleportation ();
		}
		SpotCollection.ReleaseSpot (p_unit);
	}

	/// <summary>
	/// Each GetComponent call expects that component on the group prefab; a missing one returns
	/// null and the line after it throws.
	/// </summary>
	private Group (Squad p_squad, TeamPlayer p_team)
	{
		m_squad = p_squad;
		m_squad.m_group = this;
		m_team = p_team;
        // instantiate prefab
        GameObject groupGameObject = GameObject.Instantiate (Prefabs.GroupPrefab);
		m_transform = groupGameObject.transform;
		m_move = m_transform.GetComponent<GroupMove> ();
		m_move.SetGroup (this);
		m_selection = m_transform.GetComponent<GroupSelection> ();
		m_selection.m_group = this;
		m_groupEdition = m_transform.GetComponent<GroupEdition> ();
		m_groupEdition.SetGroup (this);
		m_ai = m_transform.GetComponent<GroupAI> ();
		m_ai.m_group = this;
		m_allGroups.Add (this);
	}

	~Group ()
	{
		SequenceSystem.Remove (this);
	}

	public void AnimTeleportation ()
	{
		SequenceSystem.PlaySequence (Session.Data.m_sequenceGroup, null, this, m_transform, null);
	}

	// var

	public int m_clickPriority;
	/// <summary>
	/// Member units, heroes first; DisbandUnit and RemoveUnit modify this list directly.
	/// </summary>
	public List<Unit> m_units = new List<Unit> ();
	public Squad m_squad;
	public Transform m_transform;
	public GroupMove m_move;
	public GroupSelection m_selection;
	public GroupAI m_ai;
	/// <summary>
	/// Group-level flags, separate from each unit's own flags; AddFlag and RemoveFlag can copy
	/// changes onto units.
	/// </summary>
	private UnitFlag _flag = UnitFlag.None;
	public GroupEdition m_groupEdition;
	public TeamPlayer m_team;

	// ==============================================================
	// PUBLIC # edition
	// =====================================================

	public void Remove (bool p_disband)
	{
		// copy list, beccause units is modified by funcs
		List<Unit> lUnits = new List<Unit> ();
		lUnits.AddRange (m_units);

		// unit
		m_squad.m_group = null;
		// True keeps the units alive through DisbandUnit; false destroys every unit together with
		// the group.
		if (p_disband) {

			for (int i = 0; i < lUnits.Count; i++) {
				Unit u = lUnits [i];
				DisbandUnit (u);
			}
		} else {
			for (int i = 0; i < lUnits.Count; i++) {
				Unit u = lUnits [i];
				RemoveUnit (u, true);
			}
		}
		m_allGroups.Remove (this);
		// Disbanded units were unparented first, so destroying the group object does not take them
		// with it.
		GameObject.Destroy (m_transform.gameObject);

	}

    public void DisbandUnitData (UnitData p_unit) {
        // Only the first unit whose data matches is disbanded; no match does nothing.
        Unit u = m_units.Find ((Unit unit) => {
            return unit.m_unitData == p_unit;
        });
        if (u != null) {
            DisbandUnit (u);
        }
    }

    /// <summary>
    /// WillDisbandUnit fires while the unit is still in the list and still linked to the group.
    /// </summary>
    void DisbandUnit (Unit p_unit)
	{		
		SequenceSystem.TriggerEvent (p_unit, "WillDisbandUnit");		
		m_units.Remove (p_unit);
		p_unit.m_group = null;
		// position
		if (p_unit.m_transform != null) {
			p_unit.m_transform.SetParent (null);
		}

		// at spot
		SpotCollection placeHolder = SpotCollection.SpotCollectionForUnit (p_unit.m_unitData);
		// Outside passive editing, a unit whose data has a spot collection is linked to a spot and
		// walks there. Otherwise it is removed from the world, except during active or passive
		// play and replays, where it stays unparented where it stands.
		if (Session.State != UserState.EditingPassive && placeHolder != null) {
			Vector3 spot = placeHolder.LinkToSpot (p_unit, false);
			p_unit.m_move.SetPath (new List<Vector3> { spot });
		} else if (Session.State != UserState.PlayingActive && Session.State != UserState.PlayingPassive && Session.State != UserState.WatchingReplay) {
			// remove from world
			Unit.m_allUnits.Remove (p_unit);
			GameObject.Destroy (p_unit.m_transform.gameObject);
		}
		// global display refresh
		SequenceSystem.TriggerEvent (p_unit, "UpdateFlag");
	}

	public void RemoveUnitData (UnitData p_unit) {
		Unit u = m_units.Find ((Unit unit) => {
			return unit.m_unitData == p_unit;
		});
		if (u != null) {
			// RemoveUnit with false ends in DisbandUnit, whose second Remove on m_units then finds
			// nothing.
			RemoveUnit (u, false);
		}
	}

	/// <summary>
	/// With p_destroy the unit leaves Unit.m_allUnits and its object is destroyed without any
	/// event; otherwise it goes through DisbandUnit.
	/// </summary>
	public void RemoveUnit (Unit p_unit, bool p_destroy = false)
	{
		m_units.Remove (p_unit);
		if (p_destroy) {
			Unit.m_allUnits.Remove (p_unit);
			GameObject.Destroy (p_unit.m_transform.gameObject);
		} else {
			DisbandUnit (p_unit);
		}
	}

	public void SetDeployPosition (Vector3 p_position)
	{		
		// index counts only units with a mover, while OffsetPos still gets the full count: with
		// three units where the second has no mover, the first takes offset 0 of 3 and the third
		// offset 1 of 3, each scaled by m_unitSeparation.
		int index = 0;
		for (int i = 0; i < m_units.Count; i++) {
			Unit currentUnit = m_units [i];// on ne prend pas en compte les unitées non initialisé comme les heros
			if (currentUnit.m_move != null) {
				Vector3 posUnit = p_position + GroupMove.OffsetPos (index, m_units.Count) * Session.Data.m_unitSeparation;
				currentUnit.m_move.SetPosition (posUnit);
				index++;
			}
		}
	}

	// ==============================================================
	// PUBLIC # change destination
	// =====================================================

	public void SetActiveOrder (Vector3 p_pos)
	{
		// The move sequence receives the target and the group's current move origin as named
		// parameters.
		Dictionary<string, object> dicoParams=new Dictionary<string, object>();		
		dicoParams.Add("destination",p_pos);
		dicoParams.Add("origin",m_move.MoveOrigin);

        bool specific = false;
        // The first unit whose data defines a specific group-move sequence decides it for the
        // whole group, and only that one sequence plays.
        for (int i=0;i<m_units.Count;i++) {
            Unit u = m_units[i];
            if (u.m_unitData.m_specificGroupMoveSequence != null) {
                specific = true;                
                SequenceSystem.PlaySequence(u.m_unitData.m_specificGroupMoveSequence, dicoParams, this, m_transform, null);
                break;
            }
        }
        if (!specific) { 
		    SequenceSystem.PlaySequence(Session.Data.m_sequenceGroupMove, dicoParams, this, m_transform, null);
        }
	}

	public void MoveToPath (List<Vector3> p_waypoints, MoveType p_moveOrderType)
	{
		// An empty waypoint list leaves the mover untouched.
		if (p_waypoints.Count > 0) {
			m_move.SetPathOrder (p_waypoints, p_moveOrderType);
		}
	}

	public void MoveTo (Vector3 p_waypoint, MoveType p_moveOrderType)
	{
		m_move.SetDestinationOrder (p_waypoint, p_moveOrderType);
	}

}
