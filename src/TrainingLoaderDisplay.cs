/*
 * Instantiates the "CampTrainingLoader" resource at a local position under a parent. SetProgress
 * shows the elapsed fraction as the image fill and the remaining time as compact text.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX;

public class TrainingLoaderDisplay : MonoBehaviour 
{
	public Text m_trainingLeft;
	public Image m_trainingFill;

	public static TrainingLoaderDisplay Create(Transform p_parent, Vector3 p_localPosition)
	{
		GameObject trainingPrefab = Instantiate<GameObject>(Resources.Load<GameObject>("CampTrainingLoader"));
		TrainingLoaderDisplay display = trainingPrefab.GetComponent<TrainingLoaderDisplay>();
		
		trainingPrefab.transform.SetParent(p_parent, true);
		trainingPrefab.transform.localPosition = p_localPosition;
		
		return display;
	}

    public void SetProgress(double p_timeLeft, int p_totalTime)
	{      
		// The fill is the elapsed fraction, so 15 seconds left of 60 gives 0.75.
		m_trainingFill.fillAmount = 1 - (float)(p_timeLeft / p_totalTime);
		m_trainingLeft.text = TimerDisplay.StringForTime(p_timeLeft, true);
	}
}
