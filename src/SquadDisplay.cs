/*
 * Shows a squad's hero, either a squad assigned directly or, when m_useSquadSelected is set, the
 * squad being edited, refreshed on each enable and on every squad edition event.
 */
using UnityEngine;

public class SquadDisplay : MonoBehaviour
{
	public UnitDataDisplay m_heroDisplay;

	public bool m_useSquadSelected;

	[HideInInspector]
	public Squad m_squad;

	private bool _subscribe;

	private void OnEnable()
	{
		// The flag keeps repeated enables from subscribing more than once.
		if (m_useSquadSelected && !_subscribe)
		{
			_subscribe = true;
			NotificationSystem.Subscribe(this);
		}
		UpdateDisplay();
	}

	public void HandleEvent(SquadEditionEvent p_event)
	{
		UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		if (m_useSquadSelected)
		{
			m_squad = EditSquadSystem.SquadEdited;
		}
		if (m_squad != null && m_heroDisplay != null)
		{
			m_heroDisplay.SetUnitData(m_squad.m_hero, true, false);
		}
	}
}
