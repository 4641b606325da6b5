/*
 * Drives one unit's combat behaviour on a fixed tick. After a one-second start delay, it refreshes
 * targeting, then movement, then attacks every 0.2 s of physics time while the unit can act.
 * Attacks are queued as CommandUnitAction, whose Execute later calls LaunchActionSequence here.
 * That call sets _isActing, which makes UpdateMove hold the unit still until ActionEnd, a missing
 * target or incapacity clears it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UnitAI : MonoBehaviour
{
	public Unit m_unit;
	private bool _isActing;
	private bool _initAI;
	private float _currentRate = 0f;
	private static float _aiRate = 0.2f;
	private static float _cooldownActionSwitch = 0.2f;

	private float _cooldownActionRangedCurrent = 0.0f;
	private float _cooldownActionCloseCurrent = 0.0f;
	private float _cooldownActionSwitchCurrent = 0.0f;

	public bool IsActing
	{
		get
		{
			return _isActing;
		}
	}

	void Start()
	{
		NotificationSystem.Subscribe (this,false);

		// AI ticks stay off until StartAI runs one second later, and they never start while
		// watching a replay.
		Invoke("StartAI",1f);
	}

	public void HandleEvent(BattleEndEvent p_event)
	{
		if(m_unit.CanAct && (BattleSystem.Status == BattleStatus.ActiveWin || 
		   BattleSystem.Status == BattleStatus.ActiveLose))
		{
			// A unit wins if the active side wins and it is Active, or if the active side loses
			// and it is Passive. Losers die unless flagged DeathDefeatDisabled, and Active losers
			// die only in replay.
			bool victory = (BattleSystem.Status == BattleStatus.ActiveWin && m_unit.m_team == TeamPlayer.Active)||
				(BattleSystem.Status == BattleStatus.ActiveLose && m_unit.m_team == TeamPlayer.Passive);
			
			if(victory)
			{
				SequenceSystem.PlaySequence(Session.Data.m_sequenceVictory, m_unit);
			}
			else if(!m_unit.HasFlag(UnitFlag.DeathDefeatDisabled))
			{
				if(m_unit.m_team == TeamPlayer.Passive
				   || (m_unit.m_team == TeamPlayer.Active && Session.State == UserState.WatchingReplay))
				{
					m_unit.m_life.ActionDie(EffectTag.Normal, Vector3.zero);
				}
				
			}
		}
	}

	void StartAI()
	{
		//begin AI only if not watch replay mode
		if(Session.State != UserState.WatchingReplay)
		{
			_initAI = true;
		}
	}

	public void ActionSwitch()
	{
		// Blocks new attacks for 0.2 s, because UpdateAction checks this cooldown before anything
		// else.
		_cooldownActionSwitchCurrent = _cooldownActionSwitch;
	}

	void FixedUpdate()
	{
		float dt = Time.fixedDeltaTime;

		if(_cooldownActionRangedCurrent > 0) _cooldownActionRangedCurrent -= dt;
		if(_cooldownActionCloseCurrent > 0) _cooldownActionCloseCurrent -= dt;
		if(_cooldownActionSwitchCurrent > 0) _cooldownActionSwitchCurrent -= dt;

		if(_initAI)
		{
			_currentRate += dt;
			// Subtracting the rate instead of zeroing keeps the leftover time. With a 0.02 s
			// physics step, UpdateAI runs about every tenth step without drifting.
			if(_currentRate >= _aiRate)
			{
				UpdateAI ();
				_currentRate -= _aiRate;
			}
		}
	}

	void UpdateAI()
	{
		if(m_unit != null)
		{
			//if the unit can fight and move
			if(m_unit.CanAct)
			{
				// Order matters: the movement and action decisions read the targeting state
				// refreshed just before them.
				UpdateTargeting();
				UpdateMove();
				UpdateAction();
			}
			else
			{
				_isActing = false;
			}
		}

	}

	void UpdateTargeting()
	{
		// method que gere les target
		if(m_unit.m_targeting != null)
		{
			if(!m_unit.m_targeting.HasTarget)
			{
				// Having no target releases the acting lock before targeting is refreshed.
				_isActing = false;
			}
			m_unit.m_targeting.UpdateTargeting();
		}
	}

	void UpdateMove()
	{
		// method qui gere le mouv d'une unit (quand elle targete, va vers lui, quand on dit de mouv,... )
		if(m_unit.m_move != null)
		{
			bool attacker = m_unit.IsAggressive;
			bool tcr = m_unit.m_targeting.TargetInCloseRange;
			bool car = m_unit.m_targeting.TargetInAttackRange;
			if(Session.State == UserState.EditingActive || Session.State == UserState.EditingPassive)
			{
				m_unit.m_move.UpdateMoveOnPath();
			}
			else if(_isActing || (attacker && tcr) || (attacker && car) || ( !m_unit.m_move.Late && car && !tcr && m_unit.m_targeting.TargetOnMyWay))
			{
				m_unit.m_move.StopMove();
			}
			else if(attacker && !car)
			{
				if(m_unit.m_targeting.UnitTargeted != null)
				{
					m_unit.m_move.UpdateMoveToPosition(m_unit.m_targeting.UnitTargeted.m_transform.position);
				}
				else
				{
					m_unit.m_move.UpdateMoveOnPath();
				}
			}
			else if(m_unit.m_targeting.ObjectiveTargeted != null)
			{
				m_unit.m_move.UpdateMoveToPosition(m_unit.m_targeting.ObjectiveTargeted.transform.position);
			}
			else
			{
				
				m_unit.m_move.UpdateMoveOnPath();
			}
		}
	}

	void UpdateAction()
	{
		// method qui update les action
		if(BattleSystem.Status == BattleStatus.InBattle && m_unit.m_targeting.HasTarget && _cooldownActionSwitchCurrent <= 0 )
		{
			if(m_unit.m_targeting.TargetInCloseRange && m_unit.m_unitData.m_actionClose != null)
			{
				if(_cooldownActionCloseCurrent <= 0)
				{
					VariableFloat cooldown = m_unit.m_variableBundle.Get("cooldown.close") as VariableFloat;
					if(cooldown != null)
					{
						// If the bundle lacks this variable, the timer stays at or below zero and
						// the action is queued again on the next AI tick.
						_cooldownActionCloseCurrent = cooldown.Value;
					}
					RegisterActionSequence(m_unit.m_unitData.m_actionClose);
				}
			}
			else if(m_unit.m_targeting.TargetInAttackRange && m_unit.HasAttackRange)
			{
				if(_cooldownActionRangedCurrent <= 0)
				{
					VariableFloat cooldown = m_unit.m_variableBundle.Get("cooldown.range") as VariableFloat;
					if(cooldown != null)
					{
						_cooldownActionRangedCurrent = cooldown.Value;
					}
					RegisterActionSequence(m_unit.m_unitData.m_actionRanged);
				}
			}
		}
	}

	void RegisterActionSequence(SequenceData p_sequence)
	{
		if(p_sequence !=null && p_sequence.m_actions != null)
		{
			//ask for command execution (action sequence)
			CommandSystem.AddCommand(new CommandUnitAction(m_unit.m_id, p_sequence.m_id, m_unit.m_targeting.UnitTargeted.m_id), false);
		}
	}

	public void LaunchActionSequence(Unit p_target, SequenceData p_sequence)
	{
		//trigger action sequence on local
		_isActing = true;

		if(m_unit != null && m_unit.m_group != null && m_unit.m_group.HasFlag(UnitFlag.Invisibility))
		{
			if(m_unit.m_group.m_squad.m_hero != null)
			{
				AudioGlobalEmitter.PostEvent("Hero_WitchSpecial",m_unit.m_transform.gameObject);
			}

			// Acting breaks the group's invisibility, and the hero sound plays only when the
			// group's squad has a hero.
			m_unit.m_group.RemoveFlag(UnitFlag.Invisibility);
		}

		if(p_sequence != null && p_sequence.m_actions != null)
		{
			var param = new Dictionary<string,object>();
			if(p_target != null && p_target.m_transform != null)
			{
				// Target entries are added only for a live target. The foes, allies and all
				// entries are fresh lists built from the shared unit list at launch time.
				param.Add(SequenceSystem.kTargets, new List<Unit>(){p_target});
				param.Add(SequenceSystem.kTargetPos,p_target.m_transform.position);
			}
			param.Add("foes",Unit.m_allUnits.FindAll(delegate(Unit u){ return !(u.m_team == m_unit.m_team);} ));
			param.Add("allies",Unit.m_allUnits.FindAll(delegate(Unit u){ return (u.m_team == m_unit.m_team);} ));
			param.Add("all",new List<Unit>(Unit.m_allUnits));
			
			
			//set variables used during the action i.e : pass the target, play the animation
			//set dynamic variables used during the action i.e : pass the target
			SequenceSystem.PlaySequence(p_sequence, param , m_unit, m_unit.m_transform, m_unit.m_animation.m_animator);
		}
	}

	public void ActionEnd()
	{
		// Releases the acting lock so UpdateMove can move the unit again.
		_isActing = false;
	}

}
