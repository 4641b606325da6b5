/*
 * Marks the tutorial named by m_tutorialKey as completed when this object starts, unless it
 * already is.
 */
using UnityEngine;

public class CompleteTutorial : MonoBehaviour
{
	public string m_tutorialKey;

	private void Start()
	{
		if (!Tutorial.TutorialCompleted(m_tutorialKey))
		{
			Tutorial.CompleteTutorial(m_tutorialKey);
		}
	}
}
