/*
 * Filters a candidate target list in place. SearchTargetAround keeps only units strictly within a
 * radius of a position or an agent. The enemy and unit searches run that filter first, then drop
 * dead units, units on the wrong team and, optionally, units in invisible groups.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ActionSystemTargeting
{
	/// <summary>
	/// If the source is neither a Vector3 nor resolves to an agent with a transform, the list is
	/// left unchanged. Otherwise, entries that are not units are removed. The loop runs backwards
	/// so that removing an entry does not shift the ones still to be visited.
	/// </summary>
	public static void SearchTargetAround(List<object> p_targets, object p_source, float p_areaRadius) 
	{
		Vector3 sourcePosition = Vector3.zero;
		bool founded = false;

		if( p_source.GetType() == typeof( Vector3 ) )
		{
			sourcePosition = (Vector3) p_source;
			founded = true;
		}
		else
		{
			SequenceAgent sourceAgent = SequenceSystem.Agent( p_source );

			if( sourceAgent != null && sourceAgent.m_transform != null )
			{
				// The source and the targets both use world position.
				sourcePosition = sourceAgent.m_transform.position;
				founded = true;
			}
		}

		if (founded)
		{
			for (int i = p_targets.Count - 1 ; i >= 0 ; i--)
			{
				Unit target = p_targets[i] as Unit;
			
				// The bound is exclusive: with a radius of 5, a unit exactly 5 away is removed.
				if( target == null || target.m_transform == null || Vector3.Distance(sourcePosition, target.m_transform.position) >= p_areaRadius)
					p_targets.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Enemies are those on a different team from the source agent's owning unit. If the source has
	/// no unit owner, no team filter applies and only dead and invisible units are removed.
	/// </summary>
	public static void SearchEnemyAround(List<object> p_targets, object p_source, float p_areaRadius, bool p_includeInvisibles) 
	{
		SequenceAgent sourceAgent = SequenceSystem.Agent( p_source ) ;
		Unit unit = null;

		if (sourceAgent != null)
		{
			unit = sourceAgent.Owner as Unit;
		}
        
		SearchTargetAround(p_targets, p_source, p_areaRadius) ;

		for (int iTarget = p_targets.Count - 1; iTarget >= 0; iTarget--)
		{
			object elemenet = p_targets[iTarget];

			if (elemenet.GetType().IsAssignableFrom(typeof(Unit)))
			{
				Unit target = elemenet as Unit;

				// && binds tighter than ||, so the team comparison runs only when a source unit
				// exists.
				if (unit != null && target.m_team == unit.m_team || target.HasFlag(UnitFlag.Dead) || (!p_includeInvisibles && target.m_group.HasFlag(UnitFlag.Invisibility)))
				{
					p_targets.RemoveAt(iTarget);
				}
			}
		}
	}

	/// <summary>
	/// Keeps only live units of the given team within the radius, with invisible groups dropped
	/// unless requested.
	/// </summary>
	public static void SearchUnitAround(List<object> p_targets, object p_source, float p_areaRadius, TeamPlayer p_team, bool p_includeInvisibles) 
	{
		SearchTargetAround(p_targets, p_source, p_areaRadius) ;

		for (int iTarget = p_targets.Count - 1 ; iTarget >= 0  ; iTarget--)
		{
			object elemenet = p_targets[iTarget];

			if( elemenet.GetType().IsAssignableFrom( typeof(Unit) ) )
			{
				Unit target = elemenet as Unit ;
				
				if ( target.m_team != p_team || target.HasFlag(UnitFlag.Dead) || ( !p_includeInvisibles && target.m_group.HasFlag(UnitFlag.Invisibility) ) )
				{
					p_targets.RemoveAt(iTarget);
				}
			}
		}
	}
}
