/*
 * Drives Animator parameters, layers and cross-fades from sequence steps. Most steps act on the
 * sequence agent's animator and do nothing when it is missing or not yet initialized. One step
 * finds its target by tag and another reads a game object from a context variable. SetFloatMecanim
 * does not set the value itself; it hands the value to an AnimateFloatMecanim component kept per
 * parameter name.
 */
using UnityEngine;

public static class ActionSystemMecanim
{
	public static void TriggerMecanimGeneric( Sequence p_sequence, CustomStep p_step, string p_tag, string p_triggerName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) 
	{
		// Uses the first active object found with the tag and searches its children for an
		// Animator. If nothing is found, the trigger is silently skipped.
		GameObject target = GameObject.FindGameObjectWithTag(p_tag) ;

		if ( target != null )
		{
			Animator animator = target.GetComponentInChildren<Animator>() ;

			if ( animator != null && animator.isInitialized )
			{
				animator.SetTrigger(p_triggerName) ;
			}
		}
	}  

	public static void SetLayerWeight( Sequence p_sequence, CustomStep p_step, int p_layer, float p_weight, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) 
	{
		SequenceAgent agent = p_sequence.Agent ;

		if ( agent != null && agent.m_animator != null && agent.m_animator.isInitialized )
		{
			agent.m_animator.SetLayerWeight(p_layer, p_weight);
		}
	}

	public static void CrossFade( Sequence p_sequence, CustomStep p_step, string p_state, float p_time, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) 
	{
		SequenceAgent agent = p_sequence.Agent ;

		if ( agent != null && agent.m_animator != null && agent.m_animator.isInitialized )
		{
			agent.m_animator.CrossFade(p_state, p_time);
		}
	}
	 
	public static void TriggerMecanim( Sequence p_sequence, CustomStep p_step, string p_triggerName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) 
	{
		SequenceAgent agent = p_sequence.Agent ;

		if ( agent != null && agent.m_animator != null && agent.m_animator.isInitialized )
		{
			agent.m_animator.SetTrigger(p_triggerName);
		}
	}

	public static void SetBoolMecanim( Sequence p_sequence, CustomStep p_step, string p_boolName, bool p_boolValue, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) 
	{
		SequenceAgent agent = p_sequence.Agent ;

		if ( agent != null && agent.m_animator != null && agent.m_animator.isInitialized )
		{
			agent.m_animator.SetBool(p_boolName, p_boolValue);
		}
	}
    
    /// <summary>
    /// A missing key or a value that is not a GameObject does nothing. The Animator is taken from
    /// the object itself, not from its children.
    /// </summary>
    public static void SetBoolMecanimOnVariable( Sequence p_sequence, CustomStep p_step, string p_variableName, string p_boolName, bool p_boolValue, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) 
    {
        if( p_sequence.m_context.ContainsKey(p_variableName) )
        {
            GameObject gameObject = p_sequence.m_context[p_variableName] as GameObject;

            if( gameObject != null )
            {
                gameObject.GetComponent<Animator>().SetBool(p_boolName, p_boolValue);
            }
        }
    }
    
	public static void SetIntMecanim( Sequence p_sequence, CustomStep p_step, string p_intName, int p_intValue, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) 
	{
		SequenceAgent agent = p_sequence.Agent ;

		if ( agent != null && agent.m_animator != null && agent.m_animator.isInitialized )
		{
			agent.m_animator.SetInteger(p_intName, p_intValue);
		}
	}

	public static void SetFloatMecanim( Sequence p_sequence, CustomStep p_step, string p_floatName, float p_floatValue, float p_time, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) 
	{
		SequenceAgent agent = p_sequence.Agent ;
		
		if ( agent != null && agent.m_animator != null && agent.m_animator.isInitialized )
		{
			// Each float name has at most one AnimateFloatMecanim here. A repeated name
			// reinitializes that component, while different names get components that run side by
			// side.
			AnimateFloatMecanim[] components = agent.m_animator.gameObject.GetComponents<AnimateFloatMecanim>();
			AnimateFloatMecanim animateValue = null;

			for (int i = 0; i < components.Length; i++)
			{
				AnimateFloatMecanim component = components[i];

				if (component.m_floatName == p_floatName)
				{
					animateValue = component;
					break;
				}
			}

			if (animateValue == null)
			{
				animateValue = agent.m_animator.gameObject.AddComponent<AnimateFloatMecanim>();
			}

			// Passes the animator, the parameter name, the target value and the time to the
			// component rather than calling SetFloat directly.
			animateValue.Init(agent.m_animator, p_floatName, p_floatValue, p_time);
		}
	}
}
