/*
 * Base for dated log entries; CreateEventLog picks a subclass from "event_type", and only
 * "league_end" produces an object, so every other type, or a missing key, returns null.
 */
using System.Collections;
using System.Collections.Generic;

public class EventLog {
	public enum EventType{
		LeagueEnd,
		Replay
	};
	public EventType m_type;
	public int m_date;

	protected EventLog() {
	}

	protected EventLog(IDictionary p_dic) {
		// m_date stays 0 when "updated_at" is absent; int.Parse throws if the value is not an
		// integer.
		if(p_dic.Contains("updated_at")){
			m_date = int.Parse (p_dic["updated_at"].ToString());
		}
	}

	public static EventLog CreateEventLog(IDictionary p_dic) {
		EventLog l_eventLog = null;

		if (p_dic.Contains("event_type")) {
			string l_eventType = (string)p_dic["event_type"].ToString();
			switch (l_eventType) {
				case "league_end":
					l_eventLog = new EventLogLeagueResult(p_dic);
					break;				
				default: 
					break;
			}
		}
	
		return l_eventLog;
	}
}
