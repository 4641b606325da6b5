/*
 * Locks an object until the tutorial reaches m_lockBefore, by disabling its collider or, without
 * one, the whole object, and re-checks on every tutorial state update.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialLock : MonoBehaviour
{
	public Collider m_collider;

	public TutorialState m_lockBefore;

	public List<TutorialState> m_unlockException;

	private void Start()
	{
		NotificationSystem.Subscribe(this);
		UpdateDisplay();
	}

	public void HandleEvent(TutorialStateUpdateEvent p_event)
	{
		UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		// Earlier states in m_unlockException leave the object as it is; e.g. with m_lockBefore 5,
		// state 3 locks unless 3 is an exception.
		if (Session.UserCurrent.TutoState < m_lockBefore)
		{
			if (!m_unlockException.Contains(Session.UserCurrent.TutoState))
			{
				if (m_collider != null)
				{
					m_collider.enabled = false;
				}
				else
				{
					base.gameObject.SetActive(false);
				}
			}
		}
		else if (m_collider != null)
		{
			m_collider.enabled = true;
		}
		else
		{
			base.gameObject.SetActive(true);
		}
	}
}
