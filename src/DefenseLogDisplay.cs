/*
 * Builds a scrolling list that mixes replay rows and league result rows. Start and
 * ReportUpdatedEvent rebuild the unfiltered list through UpdateLog, while SetTimestampFilter
 * builds a popup list of recent entries. Both paths set _origin, then MergeLogs optionally adds
 * event logs, sorts newest first and trims to _maxNumberOfCells. UpdateList then destroys the old
 * rows and instantiates one cell per entry. Each replay cell receives _origin, so it must be set
 * before MergeLogs runs.
 */
using System;
using EVDENIX;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DefenseLogDisplay: MonoBehaviour {
	
	public DefenseLogCell		m_cellPrefab;
	public EventLogCell			m_eventLogCellPrefab;
	public Text					m_noDefenseLog;
	public Transform			m_cellParent;
	public ScrollRect			m_scrollRect;
	public Text					m_popupTitle;

	/// <summary>
	/// Once true, Start and ReportUpdatedEvent stop rebuilding, and only SetTimestampFilter fills
	/// the list.
	/// </summary>
	public bool					m_filtered;
	
	/// <summary>
	/// Zero, the default, means no limit; SetTimestampFilter sets it to 3.
	/// </summary>
	private int					_maxNumberOfCells;
	private DefenseLogOrigin	_origin;

	public void HandleEvent(ReportUpdatedEvent p_event) {
		if (!m_filtered) {
			UpdateLog();
		}
	}

	private void Start() {
		NotificationSystem.Subscribe(this, false);
		if(Session.UserCurrent.TutoState == TutorialState.Done){	
			GoogleAnalyticsV3.instance.LogScreen("Replay List");}//replay result listed
		if (!m_filtered) {
			UpdateLog();
		}
	}
	
	private void UpdateLog() {
		bool p_addEventLogs = false;
		List<Replay> l_replays;
		
		// Outpost view: only the current map's replays are shown, with no event logs; a map with
		// no entry in ReplaysOutpost gives an empty list.
		if (!OpenWorldmap.WorldmapDisplayed
		    && Session.State == UserState.EditingPassive 
		    && Session.MapCurrent != null) {
			
			if (Session.ReplaysOutpost.ContainsKey(Session.MapCurrent)) {

				l_replays = Session.ReplaysOutpost[Session.MapCurrent];
			} else {
				l_replays = new List<Replay>();
			}
			_origin = DefenseLogOrigin.Map;
		} else {
			p_addEventLogs = true;
			_origin = DefenseLogOrigin.List;
			l_replays = Session.Replays;
		}

		MergeLogs(l_replays, p_addEventLogs);
	}

	public void SetTimestampFilter(int p_timestampFilter) {
		m_filtered = true;
		List<Replay> l_replays;
		if (Session.UserCurrent.TutoState == TutorialState.Done) {
			// After the tutorial only real replays newer than the filter are kept; during it only
			// fake replays are kept.
			l_replays = Session.Replays.FindAll(r => r.m_fakeReplay == null && r.m_date > p_timestampFilter);
		}else{
			l_replays = Session.Replays.FindAll(r => r.m_fakeReplay != null && r.m_date > p_timestampFilter);
		}

		_origin = DefenseLogOrigin.Popup;
		_maxNumberOfCells = 3;

		MergeLogs(l_replays, true, p_timestampFilter);
	}

	/// <summary>
	/// A p_timestampFilter of -1 means event logs are added without a date filter.
	/// </summary>
	private void MergeLogs(List<Replay> p_replays, bool p_addEventLogs = true, int p_timestampFilter = -1){
		List<EventLog> l_sortedData = p_replays.ConvertAll(r => (EventLog)r);
		
		if (p_addEventLogs) {
			// Merge Logs
			if (p_timestampFilter != -1) {
				l_sortedData.AddRange(Session.EventLogs.FindAll(e => e.m_date > p_timestampFilter));
			} else {
				l_sortedData.AddRange(Session.EventLogs);
			}
			// Newest first. Sorting happens only when event logs are merged, so outpost replays
			// keep their session order.
			l_sortedData.Sort((EventLog a, EventLog b) => {
				return b.m_date.CompareTo(a.m_date);
			});
		}
		// Limit Range
		if (_maxNumberOfCells > 0 && l_sortedData.Count > _maxNumberOfCells) {
			l_sortedData = l_sortedData.GetRange(0, _maxNumberOfCells);
		}
		
		UpdateList(l_sortedData);
	}
	
	private void UpdateList(List<EventLog> p_eventLogs) {
		if (m_popupTitle != null) {//replay result description update
			m_popupTitle.text = LanguageManager.GetStringForKey("battleresults.title");}
		
		// Destroy only takes effect at the end of the frame, so childCount stays stable while this
		// loop runs.
		for(int i = 0; i < m_cellParent.childCount; i++) {
			Transform l_child = m_cellParent.GetChild(i);
			Destroy(l_child.gameObject); 
		}

		// i counts every entry, so striping follows list position; entries that are neither a
		// Replay nor an EventLogLeagueResult get no cell.
		for (int i = 0; i < p_eventLogs.Count; i++) {		
			Replay l_eventLog = p_eventLogs[i] as Replay; 
			if (l_eventLog != null) {
				DefenseLogCell l_dlc = Instantiate(m_cellPrefab);
				l_dlc.transform.SetParent(m_cellParent, false);
				l_dlc.UpdateWith(l_eventLog, i, _origin);
				l_dlc.UpdateBackground(i);
			} else {
				EventLogLeagueResult l_eventLogLR = p_eventLogs[i] as EventLogLeagueResult; 
				if (l_eventLogLR != null) {
					EventLogCell l_el = Instantiate(m_eventLogCellPrefab);
					l_el.transform.SetParent(m_cellParent, false);
					l_el.UpdateWith(l_eventLogLR, i);
					l_el.UpdateBackground(i);
				} 
			}
		}

		if (m_noDefenseLog != null) {
			// The empty text depends on the merged list count, and it uses the same outpost
			// condition as UpdateLog to pick map or global wording.
			m_noDefenseLog.gameObject.SetActive(p_eventLogs.Count == 0);

			if (!OpenWorldmap.WorldmapDisplayed && Session.State == UserState.EditingPassive && Session.MapCurrent != null) {
				m_noDefenseLog.text = LanguageManager.GetStringForKey("defenselog.nolog.map").Replace("[MAP]", LanguageManager.GetStringForKey(Session.MapCurrent.m_nameKey));
			} else {
				m_noDefenseLog.text = LanguageManager.GetStringForKey("defenselog.nolog.global");
			}
		}
	}
}
