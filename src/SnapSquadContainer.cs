/*
 * Makes an object follow the squad it is snapped to. Each HeroObjectSelectionEvent naming another
 * object, or none, re-enables following and snaps to a friendly squad within range. When the
 * jumper unit bundle lacks the BirdSnapUnit mutagen, the object unsnaps instead. Update sets the
 * animator's IsSnapped flag and fires TriggerUnsnap when the squad in range changes. While enabled
 * and snapped, it also moves the object onto that squad's group centroid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SnapSquadContainer : MonoBehaviour
{
	public Animator m_animator;

	private SnapSquad _snapSquad;

	private bool _enable;

	private Transform _transform;

	private List<Squad> _excludedSquad = new List<Squad>();

	private int _tempSnapSquadID = -1;

	/// <summary>
	/// Excluded squads accumulate across calls; the list is never cleared.
	/// </summary>
	public void Init(SnapSquad p_snapSquad, List<Squad> p_excludedSquad)
	{
		if (p_excludedSquad != null)
		{
			this._excludedSquad.AddRange(p_excludedSquad);
		}
		this._snapSquad = p_snapSquad;
		this._enable = true;
	}

	private void Start()
	{
		this._transform = base.transform;
		NotificationSystem.Subscribe(this, false);
	}

	public void HandleEvent(HeroObjectSelectionEvent p_event)
	{
		if (p_event.m_gameObject == base.gameObject)
		{
			// Following stops while this object itself is the selected one.
			this._enable = false;
		}
		else
		{
			this._enable = true;
			int progenitorSnap = CheckSnapping();
			VariableBundle unitBundle = UnitsBundleManager.GetUnitBundle("unit.jumper.name", false);
			if (!unitBundle.HasMutagen("BirdSnapUnit"))
                progenitorSnap = -1;
			this._snapSquad.SnapTo(progenitorSnap);
		}
	}

	private int CheckSnapping()
	{
		int result = -1;
		// The last in-range match wins, not the nearest: if two squads are within range, the one
		// whose group comes later in m_allGroups is returned.
		for (int i = 0; i < Group.m_allGroups.Count; i++)
		{
			Group group = Group.m_allGroups[i];
			if (group.m_squad != null && group.m_move != null && group.m_squad.m_team == this._snapSquad.m_team && !this._excludedSquad.Contains(group.m_squad))
			{
				float distance = Vector3.Distance(group.m_move.Centroid, this._transform.position);
				if (distance < this._snapSquad.m_distance)
				{
					result = group.m_squad.m_index;
				}
			}
		}
		return result;
	}

	private void Update()
	{
		bool isSnapped = this._snapSquad != null && this._snapSquad.SquadId >= 0;
		if (isSnapped)
		{
			int squadInRangeID = this.CheckSnapping();
			if (squadInRangeID != this._tempSnapSquadID)
			{
				// Leaving a previously found squad fires the unsnap trigger; the first change away
				// from -1 does not.
				if (this.m_animator.isInitialized && this._tempSnapSquadID > -1)
				{
					this.m_animator.SetTrigger("TriggerUnsnap");
				}
				this._tempSnapSquadID = squadInRangeID;
			}
		}
		if (this.m_animator.isInitialized)
		{
			this.m_animator.SetBool("IsSnapped", isSnapped);
		}
		if (this._enable && isSnapped)
		{
			// Matches by squad index and team; with no match the position is left unchanged.
			Group group = Group.m_allGroups.Find((Group g) => g.m_squad != null && g.m_squad.m_index == this._snapSquad.SquadId && g.m_squad.m_team == this._snapSquad.m_team);
			if (group != null)
			{
				this._transform.position = group.m_move.Centroid;
			}
		}
	}
}
