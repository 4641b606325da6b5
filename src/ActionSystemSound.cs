/*
 * Sequence steps that post audio events through AudioGlobalEmitter. Events are either posted
 * globally or attached to the agent's or unit's game object. The unit steps take the sequence
 * element and use the sound name stored in its unit data.
 */
using EVDENIX.Unity;
using UnityEngine;

public static class ActionSystemSound
{
	public static void PlayEvent( Sequence p_sequence, CustomStep p_step, string p_event, NotificationParameter p_notificationParameter = null) 
	{
		AudioGlobalEmitter.PostEvent(p_event);
	}
    
	public static void PlayMusic( Sequence p_sequence, CustomStep p_step, string p_music, bool p_force, NotificationParameter p_notificationParameter = null) 
	{
		AudioGlobalEmitter.SetMusic(p_music, p_force);
	}

	/// <summary>
	/// Also forwards the second event name along with the agent's object. With no agent or
	/// transform, nothing is posted.
	/// </summary>
	public static void PlayEventOnGameObject( Sequence p_sequence, CustomStep p_step, string p_event, string p_eventOnDestroy, NotificationParameter p_notificationParameter = null) 
	{
		SequenceAgent agent = p_sequence.Agent ;
		
		if ( agent != null && agent.m_transform != null && agent.m_transform.gameObject != null)
		{
			AudioGlobalEmitter.PostEvent(p_event, agent.m_transform.gameObject, p_eventOnDestroy);
		}
	}

	public static void PlayEventUnitDeath(Sequence p_sequence, CustomStep p_step, NotificationParameter p_notificationParameter = null)
	{
		// The element is taken with null arguments and must be a Unit. A unit with an empty death
		// sound posts nothing.
		Unit unit = p_sequence.GetElement( null, null ) as Unit;
		if( unit != null && !string.IsNullOrEmpty(unit.m_unitData.m_soundDeath)
			&& unit.m_transform != null && unit.m_transform.gameObject != null)
		{
			AudioGlobalEmitter.PostEvent(unit.m_unitData.m_soundDeath, unit.m_transform.gameObject);
		}
	}

	public static void PlayEventUnitAttackClose(Sequence p_sequence, CustomStep p_step, NotificationParameter p_notificationParameter = null)
	{
		Unit unit = p_sequence.GetElement( null, null ) as Unit;
		// Same checks as the death step, but for the close attack sound.
		if( unit != null && !string.IsNullOrEmpty(unit.m_unitData.m_soundAttackClose) 
		    && unit.m_transform != null && unit.m_transform.gameObject != null)
		{
			AudioGlobalEmitter.PostEvent(unit.m_unitData.m_soundAttackClose, unit.m_transform.gameObject);
		}
	}
}
