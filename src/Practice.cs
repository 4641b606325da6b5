/*
 * Shows the practice button only while the session is in passive editing, checked once at Start.
 */
using UnityEngine;

public class Practice : MonoBehaviour
{
	public GameObject m_practiceButton;

	private void Start()
	{
		this.UpdateDisplay();
	}

	public void StartPractice()
	{
		Session.StartPractice();
	}

	private void UpdateDisplay()
	{
		if (this.m_practiceButton != null)
		{
			this.m_practiceButton.SetActive(Session.State == UserState.EditingPassive);
		}
	}
}
