/*
 * A serializable effect step that only holds data: a target group, the serialized methods to call,
 * typed values (int, float, string), a type, a tag and a name. It reports itself as "Effect".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace EVDENIX.Unity
{
	[Serializable]
	public class EffectStep : SequenceStep 
	{

		public string m_targetGroup;
		public List<SerializedMethod> m_functions = new List<SerializedMethod>();

		/// <summary>
		/// The indirect-trigger settings are kept out of the default inspector, which only hides
		/// them from display; Unity still serializes them.
		/// </summary>
		[HideInInspector]
		public List<SerializedMethod> m_indirectConditions = new List<SerializedMethod>();
		[HideInInspector]
		public float m_indirectTime;
		[HideInInspector]
		public bool m_revert;
		[HideInInspector]
		public EffectIndirectTrigger m_indirectTrigger;
		[HideInInspector]
		public bool m_resetDurationOnReaffect;
		public string keyValue;
		public int m_intValue;
		public float m_floatValue;
		public string m_stringValue;
		public EffectType m_type;
		public EffectTag m_tag;
		public string m_name;
		public EffectStep(Vector2 p_nodePos)
			: base(p_nodePos)
		{
		}
		override public string ActionStepType
		{
			get { return "Effect"; }
		}
	}
}
