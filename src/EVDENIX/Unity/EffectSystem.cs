/*
 * Static entry point that keeps one EffectManager per target object and ticks all of them every
 * FixedUpdate. The managers live in a singleton component that is created on first use and kept
 * across scene loads. AddEffect copies the template's int value into the effect, then applies a
 * direct effect at once or files an indirect one with its target's manager. The manager is created
 * on first use. Removal calls go to the target's manager, which queues them until its next update;
 * RemoveAllStatus instead flushes that queue at once and drops the manager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVDENIX.Unity
{
	public class EffectSystem : MonoBehaviour
	{
		private static EffectSystem _instance;

		/// <summary>
		/// Seconds of accumulated time between EachTick applications in Effect.UpdateStatus; all
		/// effects share this value.
		/// </summary>
		public static float m_tickRate = 0.5f;

		private Dictionary<object, EffectManager>	_managers = new Dictionary<object, EffectManager>();
		private List<object>						_toRemove = new List<object>();

		private static EffectSystem Instance
		{
			get
			{
				// object.ReferenceEquals skips Unity's overloaded null check, so a new instance is
				// made only while the field was never assigned.
				if (object.ReferenceEquals(null, _instance))
				{
					var gameObject = new GameObject();
					_instance = gameObject.AddComponent<EffectSystem>();
					DontDestroyOnLoad(gameObject);
				}
				return _instance;
			}
		}

		public static bool HasStatus(object p_object, string p_statusName)
		{
			EffectManager unitStatus = null;
			if (Instance._managers.TryGetValue(p_object, out unitStatus))
				return unitStatus.HasStatus(p_statusName);
			return false;
		}

		public static void AddEffect(Effect p_effect)
		{
			p_effect.m_computedEffectIntValue = p_effect.m_template.m_intValue;
			if (p_effect.m_template.m_type == EffectType.Indirect)
			{
				EffectManager unitStatus = null;

				if (!Instance._managers.TryGetValue(p_effect.m_target, out unitStatus))
				{
					unitStatus = new EffectManager();
					Instance._managers.Add(p_effect.m_target, unitStatus);
				}

				if (unitStatus != null)
				{
					unitStatus.AddStatus(p_effect);
				}
			}
			else
			{
				p_effect.Apply();
			}
		}
		
		/// <summary>
		/// Unlike AddEffect, this files the effect under the given object instead of its m_target,
		/// and does not set m_computedEffectIntValue.
		/// </summary>
		public static void AddStatus(object p_object, Effect p_effect)
		{
			EffectManager unitStatus = null;
			
			if (!Instance._managers.TryGetValue(p_object, out unitStatus))
			{
				unitStatus = new EffectManager();
				Instance._managers.Add(p_object, unitStatus);
			}
			
			if (unitStatus != null)
			{
				unitStatus.AddStatus(p_effect);
			}
		}
		
		public static void RemoveStatus(object p_object, Effect p_status)
		{
			EffectManager unitStatus = null;
			if (Instance._managers.TryGetValue(p_object, out unitStatus))
				unitStatus.RemoveStatus(p_status);
		}

		public static void RemoveStatus(object p_object, string p_statusName)
		{
			EffectManager unitStatus = null;
			
			if (Instance._managers.TryGetValue(p_object, out unitStatus))
			{
				unitStatus.RemoveStatus(p_statusName);
			}
		}
		
		public static void RemoveAllStatus(object p_object)
		{
			EffectManager unitStatus = null;
			
			if (Instance._managers.TryGetValue(p_object, out unitStatus))
			{
				unitStatus.RemoveAllStatus();
				// Process the queued removals now, so each status is unapplied before the manager goes.
				unitStatus.UpdateStatus(0f);
			}
			// The key is removed even when no manager was found.
			Instance._managers.Remove(p_object);
		}

		private void FixedUpdate()
		{
			UpdateStatus(Time.fixedDeltaTime);
		}

		private void UpdateStatus(float p_timeElapsed)
		{
			
			// Keys without a manager are collected into _toRemove and removed after the loop,
			// because the dictionary cannot change while it is being enumerated.
			foreach (var key in _managers.Keys)
			{
				EffectManager unitStatus = null;
				if (key != null)
					_managers.TryGetValue(key, out unitStatus);
				if (unitStatus != null)
				{
					unitStatus.UpdateStatus(p_timeElapsed);
				}
				else
				{
					_toRemove.Add(key);
				}
			}
			for (int i = 0; i < _toRemove.Count; i++)
			{
				var target = _toRemove[i];
				RemoveAllStatus(target);
			}
			_toRemove.Clear();
		}
	}

}
