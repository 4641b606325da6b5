/*
 * Handles replay and event log replies and keeps the user's replay timestamps in step with them.
 * replays_status compares the server's latest replay time with m_replayTimestampLastReceived and
 * asks the session to sync when the server is ahead. replays_get adds replays, moves that
 * timestamp forward and flags new ones. replays_outpost_get adds replays and marks their maps.
 * event_log_get rebuilds the event log list from every value in the reply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public static class ParserReplays
{
	public static void replays_status(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
        // A missing or null last_replay_at still reports success; only a newer time triggers
        // SyncLastReport.
        if (p_response.Contains("last_replay_at"))
        {
            if (p_response["last_replay_at"] != null)
            {
                int l_date = int.Parse(p_response["last_replay_at"].ToString());
                if (l_date > Session.UserCurrent.m_replayTimestampLastReceived)
                {
                    Session.SyncLastReport();
                }
            }
        }

        p_listener(p_response, true);
    }

	public static void replays_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
        if (p_response.Contains("replays"))
		{
			// Starts at -1 so the timestamp update below is skipped when no replay is added. Only
			// replays with a map are counted.
			int lastReplayDate = -1;

            IList l_dataList = p_response["replays"] as IList;

            for (int i = 0; i < l_dataList.Count; ++i)
            {
                IDictionary l_data = l_dataList[i] as IDictionary;
                if (Replay.DictionaryIsValid(l_data))
                {
                    Replay l_replay = new Replay(l_data);

                    if (l_replay != null && l_replay.m_map != null)
                    {
                        Session.AddReplay(l_replay);

                        lastReplayDate = Mathf.Max(lastReplayDate, l_replay.m_date);
                    }
                }
            }

			// Example: stored time 100 and replays dated 90 and 120 give 120. m_replayNew becomes
			// true, m_replayNewFilter keeps 100 as the old boundary, and the stored time becomes
			// 120.
			if (lastReplayDate > 0)
			{
				if (lastReplayDate > Session.UserCurrent.m_replayTimestampLastReceived)
				{
					Session.UserCurrent.m_replayNew = true;
					Session.UserCurrent.m_replayNewFilter = Session.UserCurrent.m_replayTimestampLastReceived;
				}

				Session.UserCurrent.m_replayTimestampLastReceived = lastReplayDate;
			}

            p_listener(p_response, true);
		}
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void replays_outpost_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("replays"))
        {
            IList l_dataList = p_response["replays"] as IList;

            for (int i = 0; i < l_dataList.Count; ++i)
            {
                IDictionary l_data = l_dataList[i] as IDictionary;
                if (Replay.DictionaryIsValid(l_data))
                {
                    Replay l_replay = new Replay(l_data);

                    if (l_replay != null && l_replay.m_map != null)
                    {
                        Session.AddReplay(l_replay);

                        // Each map is recorded once in m_replayFlags, however many replays share
                        // it.
                        if (!Session.UserCurrent.m_replayFlags.Contains(l_replay.m_map))
                        {
                            Session.UserCurrent.m_replayFlags.Add(l_replay.m_map);
                        }
                    }
                }
            }
            // Published even when the list is empty.
            NotificationSystem.Publish<ReportUpdatedEvent>(new ReportUpdatedEvent());
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void event_log_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        Session.EventLogs.Clear();
        // Every key of the reply is treated as a group of logs, and each non-null value must
        // enumerate dictionaries.
        foreach(IEnumerable logsData in p_response.Values)
        {
            if (logsData == null) continue;
            foreach (IDictionary logData in logsData)
            {
                Session.AddEventLog(EventLog.CreateEventLog(logData));
            }
        }
        p_listener(p_response, true);
    }

}
