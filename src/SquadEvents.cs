/*
 * Payload classes published through NotificationSystem when squads or their units change. Each
 * carries only what its constructor receives; the selection events carry nothing, so receivers
 * read the current state themselves.
 */
using UnityEngine;
using EVDENIX;

public class AssignUnitEvent
{
	public Unit m_unit;

	public AssignUnitEvent(Unit p_unit)
	{
		m_unit = p_unit;
	}
}

public class SquadEditionEvent
{
	public Squad m_squad;

	public SquadEditionEvent(Squad p_squad)
	{
		m_squad = p_squad;
	}
}

public class SquadSelectionEvent
{
	public SquadSelectionEvent()
	{
	}
}

public class SquadEditionSelectionEvent
{
	public SquadEditionSelectionEvent()
	{
	}
}

public class RemoveSquadEvent
{
	public int m_index;
	public TeamPlayer m_team;

	public RemoveSquadEvent(TeamPlayer p_team, int p_index)
	{
		m_team = p_team;
		m_index = p_index;
	}
}
