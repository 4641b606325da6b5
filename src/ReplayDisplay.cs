/*
 * Fills one replay row in the UI with the opponent's name, the win or lose text and the localized
 * map name. Each label is optional and is skipped when not assigned.
 */
using UnityEngine;
using UnityEngine.UI;


public class ReplayDisplay : MonoBehaviour
{
    public Replay   m_replay;
	public Text 	m_opponentName, 
    				m_battleResult, 
					m_map;
	public GameObject m_labelNew;
	public Outline	m_outline;

    public void SetReplay(Replay p_recorder)
    {
        m_replay = p_recorder;

        if (m_replay != null)
        {
            if (m_opponentName != null)
            {
                m_opponentName.text = m_replay.m_userActiveName;
            }

			if (m_outline != null) {
					m_outline.effectColor = Color.black;
			}

            if (m_battleResult != null)
            {
                // The result is seen from the passive user's side, since m_userPassiveWin decides
                // the text.
                m_battleResult.text = m_replay.m_userPassiveWin ? "You win" : "You lose";
                m_battleResult.color = Color.black;
            }

            if (m_map != null)
            {
                m_map.text = EVDENIX.Unity.LanguageManager.GetStringForKey ( p_recorder.m_map.m_nameKey );
                m_map.color = Color.black;
            }
        }
    }
}
