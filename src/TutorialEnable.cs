/*
 * Shows this object only while the user's tutorial state equals m_unlockIf, checked once at start.
 */
using UnityEngine;

public class TutorialEnable : MonoBehaviour
{
	public TutorialState m_unlockIf;

	private void Start()
	{
		UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		base.gameObject.SetActive(Session.UserCurrent.TutoState == m_unlockIf);
	}
}
