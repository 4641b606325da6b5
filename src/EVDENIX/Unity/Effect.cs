/*
 * Runtime instance of an EffectStep template, with a source, a target and a shared context
 * dictionary. Apply invokes each of the template's serialized functions with this effect as the
 * only argument, then adds the computed int value to a running total. UpdateStatus advances timed
 * effects and calls Apply each tick or at the end. UnApply passes the negated total to
 * ReverseEffect when the template sets m_revert.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVDENIX.Unity
{
	public class Effect
	{
		public EffectStep	m_template;
		public object 		m_source;
		public object 		m_target;
		public Vector3		m_sourcePos;
		[HideInInspector]
		public int			m_computedEffectIntValue;
		[HideInInspector]
		public float		m_currentDuration;
		[HideInInspector]
		public int			m_cumulatedComputedValueEffect;
		[HideInInspector]
		public bool			m_isFinished;
		public Dictionary<string, object>	m_context;
		private float 		_currentTick;

		public Effect(EffectStep p_template, Dictionary<string, object> p_context)
		{
			m_template = p_template;
			m_context = p_context;
		}

		public void ReverseEffect(int reverseValue)
		{
			if (m_target != null)
			{
			}
		}

		public void UpdateStatus(float p_incrementDuration)
		{
			// Only templates with a positive indirect time are timed here; for others this method
			// changes nothing. Example: with m_indirectTime 2 and steps of 0.02, the effect
			// finishes after about 100 calls.
			if (m_template.m_indirectTime > 0)
			{
				m_isFinished = false;
				m_currentDuration += p_incrementDuration;
				_currentTick += p_incrementDuration;
				if (m_target == null || m_currentDuration >= m_template.m_indirectTime)
					m_isFinished = true;
				
				
				if (_currentTick >= EffectSystem.m_tickRate)
				{
					// The tick counter is reset to zero rather than reduced by the tick rate, so
					// time left over past the tick is dropped.
					_currentTick = 0;
					if (!m_isFinished && m_template.m_indirectTrigger == EffectIndirectTrigger.EachTick)
						Apply();
				}

				// An AtEnd effect applies on the finishing step, whether or not it completes a tick.
				if (m_isFinished && m_template.m_indirectTrigger == EffectIndirectTrigger.AtEnd)
					Apply();

				if (m_isFinished && m_target != null)
				{
					EffectSystem.RemoveStatus(m_target, this);
				}
			}
		}

		public void Apply()
		{
			for (int i = 0; i < m_template.m_functions.Count; i++)
			{
				SerializedMethod function = m_template.m_functions[i];
				function.Invoke(null, new Effect[] { this });
			}
			m_cumulatedComputedValueEffect += m_computedEffectIntValue;
		}

		public void UnApply()
		{
			if (m_target != null && m_template.m_revert)
			{
				ReverseEffect(m_cumulatedComputedValueEffect * (-1));
			}
		}
		
	}

}
