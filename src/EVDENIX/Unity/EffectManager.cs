/*
 * Holds the active timed statuses of one target and defers every change to them. AddStatus and the
 * RemoveStatus variants only queue work; UpdateStatus ticks the active statuses, then commits
 * additions, then removals. Statuses are matched by template name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVDENIX.Unity
{
	public class EffectManager
	{
		private float _currentTime = 0;
		private List<Effect> _currentIndirectEffects = new List<Effect>();
		private List<Effect> _toRemoveIndirect = new List<Effect>();
		private List<Effect> _toAddIndirect = new List<Effect>();

		public bool HasStatus(string p_statusName)
		{
			if (FindStatus(p_statusName) == null )
				return false;
			return true;
		}

		private Effect FindStatus(string p_statusName)
		{
			Effect res = _currentIndirectEffects.Find(e => e.m_template.m_name == p_statusName);
			return res;
		}

		public void AddStatus(Effect p_effect)
		{
			// Only the active list is searched, so a same-named status still waiting in
			// _toAddIndirect is not found.
			var status = FindStatus(p_effect.m_template.m_name);

			// A repeat of an active status is not queued; when its template sets
			// m_resetDurationOnReaffect, it restarts the existing status's timer.
			if (status != null)
			{
				if (p_effect.m_template.m_resetDurationOnReaffect)
					status.m_currentDuration = 0;
			} 
			else
			{
				p_effect.m_currentDuration = 0;
				p_effect.m_cumulatedComputedValueEffect = 0;
				_toAddIndirect.Add(p_effect);
				// RaiseOnTrue statuses apply once at the moment they are added; their later
				// applications depend on Effect.UpdateStatus.
				if (p_effect.m_template.m_indirectTrigger == EffectIndirectTrigger.RaiseOnTrue)
					p_effect.Apply();
			}
		}

		public void RemoveAllStatus()
		{
			_toRemoveIndirect.AddRange(_currentIndirectEffects);
		}

		public void RemoveStatus(Effect p_status)
		{
			_toRemoveIndirect.Add(p_status);
		}

		public void RemoveStatus(string p_statusName)
		{
			var status = _currentIndirectEffects.Where(e => e.m_template.m_name == p_statusName).ToList();
			_toRemoveIndirect.AddRange(status);
		}


		public void UpdateStatus(float p_timeElapsed)
		{

			for (int i = 0; i < _currentIndirectEffects.Count; i++)
			{
				Effect status = _currentIndirectEffects[i];
				status.UpdateStatus(p_timeElapsed);
				if (status.m_isFinished)
					_toRemoveIndirect.Add (status);
			}

			// Statuses queued during this call join after the tick loop, so they are first
			// advanced on the next call.
			for (int i = 0; i < _toAddIndirect.Count; i++)
			{
				Effect status = _toAddIndirect[i];
				_currentIndirectEffects.Add(status);
			}
			_toAddIndirect.Clear();

			for (int i = 0; i < _toRemoveIndirect.Count; i++)
			{
				Effect status = _toRemoveIndirect[i];
				// Each status is reverted before it is dropped from the active list, once however
				// often it was queued (a finished status with a target also queues itself).
				if (_currentIndirectEffects.Contains(status))
				{
					status.UnApply();
					_currentIndirectEffects.Remove(status);
				}
			}
			_toRemoveIndirect.Clear();
		}
	}




}
