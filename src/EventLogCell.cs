/*
 * Fills one league result row with league data, the result, the final rank text and the time since
 * the event.
 */
using EVDENIX.Unity;
using UnityEngine.UI;
using System;
using UnityEngine;

public class EventLogCell : MonoBehaviour {
	public Color 				m_alternateBackgroundColor = Color.grey;
	public LeagueDataDisplay    m_leagueDataDisplay;
	public LeagueResultDisplay	m_leagueResultDisplay;
	public Text 				m_eventDate;
	public Text 				m_rankLabel;
	public Image				m_backgroundImage;


	public void UpdateBackground(int p_index) {
		if (p_index % 2 != 0) {
			m_backgroundImage.color = m_alternateBackgroundColor;
		}
	}

	public void UpdateWith(EventLogLeagueResult p_eventLog, int p_index) {
		UpdateBackground(p_index);

		// Data and rank text are skipped when the log has no league result, but SetLeagueResult is
		// still called with it.
		if (m_leagueDataDisplay != null && p_eventLog.m_leagueResult != null) {
			m_leagueDataDisplay.SetLeagueData(p_eventLog.m_leagueResult.m_data, null);
		}
		if (m_leagueResultDisplay != null) {
			m_leagueResultDisplay.SetLeagueResult(p_eventLog.m_leagueResult);
		}
		if (m_rankLabel != null && p_eventLog.m_leagueResult != null) {
			// The rank value is appended to "league.rank." to find the localized rank name that
			// replaces [RANK].
			m_rankLabel.text = LanguageManager.GetStringForKey("league.finalrank").Replace ("[RANK]", LanguageManager.GetStringForKey ("league.rank." + p_eventLog.m_leagueResult.m_rank));
		}
		if (m_eventDate != null) {
			// Elapsed time is the current timestamp minus the event date, formatted the same way
			// as in defense log cells.
			int l_time = Utils.Timestamp(true) - p_eventLog.m_date;
			m_eventDate.text = LanguageManager.GetStringForKey("defenselog.cell.date").Replace("[1]", TimerDisplay.StringForTime(l_time, true));
		}
	}
}
