/*
 * Builds a league-end event log whose LeagueResult is taken from the "season_result" entry nested
 * under "data"; if either level is missing or "data" is not a dictionary, m_leagueResult stays
 * null.
 */
using UnityEngine;
using System.Collections;

public class EventLogLeagueResult: EventLog
{
    public LeagueResult 	m_leagueResult;
	
	public EventLogLeagueResult (IDictionary p_dic) : base (p_dic)
	{
        m_type = EventType.LeagueEnd;

        if (p_dic.Contains("data"))
        {
            IDictionary dic = p_dic[ "data" ] as IDictionary;
            if (dic != null)
            {
                if (dic.Contains("season_result"))
                {
                    m_leagueResult = new LeagueResult(dic["season_result"] as IDictionary);
                }
            }
        }
    }
}
