/*
 * Shows the popup of recent defense logs once new replays have arrived, checking every second
 * while this component lives. On start it also asks for a report refresh for the current map when
 * the passive map is being edited, the tutorial is done and the map has no replay flag.
 * ReportUpdatedEvent has no members.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using MiniJSON;

public class ReportUpdatedEvent
{

}

public class Report : MonoBehaviour
{
	bool	_init;

	void Start ()
	{
		StartCoroutine ( UpdateReportDisplay () );

        // Check if passive map replays need refresh.
        if(Session.State == UserState.EditingPassive &&
           Session.UserCurrent.TutoState == TutorialState.Done &&
           !Session.UserCurrent.m_replayFlags.Contains(Session.MapCurrent))
        {
            Session.RefreshReport(Session.MapCurrent);
        }
    }

	void OnDestroy ()
	{
		StopAllCoroutines ();
	}

	IEnumerator UpdateReportDisplay ()
	{
		while ( true )
		{
			ShowReportDisplay ();
			yield return new WaitForSeconds ( 1f );
		}
	}

	/// <summary>
	/// The popup appears only outside the tutorial, or during its replay-watching step, and only
	/// when no popup, league result or loading fade is active. Clearing m_replayNew afterwards
	/// keeps the one-second poll from opening it again.
	/// </summary>
	public static void ShowReportDisplay ()
	{
        if (Session.UserCurrent.TutoState == TutorialState.Done ||
            Session.UserCurrent.TutoState == TutorialState.Step06_WatchingReplay)
        {
            if (PopupSystem.DisplayingPopup == false &&
                Session.LeagueResult == null &&
                Session.UserCurrent.m_replayNew == true &&
                Session.UserCurrent.m_postTuto == false &&
                CameraFade.Loading == false)
            {
                GameObject prefab = Resources.Load<GameObject>("UIPopupDefenseLogsRecent");

                GameObject popup = Instantiate(prefab);
                DefenseLogDisplay defenseLog = popup.GetComponent<DefenseLogDisplay>();
                if (defenseLog != null)
                {
                    defenseLog.SetTimestampFilter(Session.UserCurrent.m_replayNewFilter);
                }

                if (Session.UserCurrent.TutoState == TutorialState.Done)
                {
                    GoogleAnalyticsV3.instance.LogScreen("Replay Popup");
                }

                AudioGlobalEmitter.PostEvent("UI_PopUp");

                PopupSystem.ShowPopup(popup, BlurMode.Normal, false);
                
                Session.UserCurrent.m_replayNew = false;
                // The filter moves to the newest received timestamp so the next popup lists only
                // later logs. During the tutorial step it is set to the current time instead.
                Session.UserCurrent.m_replayNewFilter = Session.UserCurrent.m_replayTimestampLastReceived;

                if (Session.UserCurrent.TutoState == TutorialState.Step06_WatchingReplay)
                {
                    Session.UserCurrent.m_replayNewFilter = EVDENIX.Unity.Utils.Timestamp (true);
                }
            }
        }
    }
}
