/*
 * Waits for PathManager to initialize, then polls once per second to see whether the current
 * league season has ended. Once the end timestamp has passed, it asks the session to refresh the
 * league and retries on failure. When Session.LeagueResult becomes non-null, it shows the result
 * popup, publishes a LeagueResultEvent, then clears the result and its own polling state. Every
 * trigger also batches a league_get request.
 */
using UnityEngine;
using System.Collections;
using EVDENIX;
using EVDENIX.Unity;
using System.Collections.Generic;

public class LeagueResultSystem : MonoBehaviour
{
	public GameObject m_popup;

	/// <summary>
	/// -1 means the end time is not cached yet. CheckLeagueEnd loads it on one tick and compares
	/// against the current time on later ticks.
	/// </summary>
	private int _leagueEnd = -1;

	// don't spam successive requests
	private bool _requesting = false;

	private IEnumerator Start()
	{
		do
		{
			yield return new WaitForEndOfFrame();
		} while (!PathManager.IsInitialized);

		StartCoroutine (CheckLeagueEnd());
	}

	private void OnDestroy()
	{
		StopAllCoroutines ();
	}

	private IEnumerator CheckLeagueEnd()
	{
		while (true)
		{
			if (Session.UserCurrent.TutoState == TutorialState.Done && Session.LeagueCurrent != null)
			{
				if (Session.State == UserState.EditingActive || Session.State == UserState.EditingPassive)
				{
					if (Session.LeagueResult == null)
					{
						if (_leagueEnd < 0)
						{
							_leagueEnd = Session.LeagueCurrent.LeagueEnd;
						}
						else if ((_leagueEnd - Utils.TimestampDouble(true)) < 0.0 && !_requesting)
						{
							// Cleared only in TriggerLeagueResult, after a result has actually
							// been shown.
							_requesting = true;
							Session.RefreshLeague(LeagueStatusHandler);
						}
					}
					else
					{
						TriggerLeagueResult ();
					}
				}
			}
			yield return new WaitForSeconds (1);
		}
	}

	private void LeagueStatusHandler(IDictionary p_values, bool p_success)
	{
		if (!p_success)
		{
			// A failed refresh is retried at once, with no delay or limit. Success does nothing
			// here; the loop reacts only when Session.LeagueResult turns non-null.
			Session.RefreshLeague(LeagueStatusHandler);
		}
	}

	//
	// ask some stuff, to foster another chance to get a response
	//
	private void LeagueGetHandler(IDictionary p_values, bool p_success)
	{
		if (!p_success)
		{
			RequestManager.BatchEvent("league_get", null, LeagueGetHandler);
			RequestManager.BatchSend();
		}
	}

	public void TriggerLeagueResult()
	{
		// The popup is held back while the shop tutorial popup is stacked. In that case the result
		// stays set, so the next poll tries again. The league_get request below is sent either
		// way.
		if (!Session.UserCurrent.TutoShop || !PopupSystem.PopupInStack("popup_shop"))
		{
			// display the result popup
			GameObject popup = PopupSystem.CreateAndShowPopup (m_popup, BlurMode.Dark);
			popup.GetComponent<LeagueResultDisplay>().SetLeagueResult(Session.LeagueResult);
			NotificationSystem.Publish(new LeagueResultEvent(Session.LeagueResult, Session.LeagueCurrent.Data));

			// reset leagueresult
			Session.LeagueResult = null;
			_leagueEnd = -1;
			_requesting = false;
		}

		// refresh Session
		RequestManager.BatchEvent("league_get", null, LeagueGetHandler);
		RequestManager.BatchSend();
	}
}
