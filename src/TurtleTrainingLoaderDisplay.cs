/*
 * Shows a squad's training state. The fill is m_time over m_timeMax, the text is the cumulative
 * remaining time that TimerBuildingSystem computes, including earlier squads of the same unit
 * type, and the icon is the unit's head icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class TurtleTrainingLoaderDisplay : MonoBehaviour
{
    public Image m_trainingFill;
    public Text m_trainingText;
    public Image m_trainingIcon;
    public void UpdateProgressWithSquad(Squad squad)
    {
        if (m_trainingFill != null)
        {
            m_trainingFill.fillAmount = (float)(squad.m_time / squad.m_timeMax);
        }

        if (m_trainingText != null)
        {
            m_trainingText.text = TimerDisplay.StringForTime(squad.m_timeMaxCumulated - squad.m_timeCumulated, true);
        }

        if (m_trainingIcon != null)
        {
            m_trainingIcon.sprite = squad.UnitType.m_iconHead;
        }
    }
}
