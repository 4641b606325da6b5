/*
 * Development settings asset with flags for token bypass, the debug console, custom hero levels,
 * plan sending, tutorial skip and gizmos. DebugHeroLevel pairs a unit with a level.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DebugHeroLevel
{
	public UnitData	m_data;
	public int m_level;
}

[ System.Serializable ]
public class DebugData : ScriptableObject
{
	// Bypass the token check for development.
	public bool m_bypassTokenAuth = false;

	// Activate the debug console
	public bool	m_isDebug = false;
	
	public	bool		m_useCustomHeroesLevel = false;
	public System.Collections.Generic.List<DebugHeroLevel>	m_heroesLevel;
	
	public bool			m_sendPlanAnyway;
	
	public bool			m_bypassTutorial;

	/// <summary>
	/// Hidden from the Inspector.
	/// </summary>
	[HideInInspector]
	public bool 		m_displayContainerGizmo = false;
	}
