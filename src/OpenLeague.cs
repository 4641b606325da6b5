/*
 * Opens a league popup once the tutorial is done. With a league set via SetLeague, it opens even
 * over other popups and fills the list, entry list, display and data panels with that league.
 * Without one, the popup is shown unfilled.
 */
using UnityEngine;

public class OpenLeague : MonoBehaviour
{
	public GameObject m_popup;
	public League m_customLeague;

	private League _league;

	public void SetLeague(League p_league)
	{
	   _league = p_league;
	}
	
	public void Open()
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			// don't do anything if another popup is open & no specific league
			if (!PopupSystem.DisplayingPopup || _league != null)
			{
				GameObject popup = PopupSystem.CreateAndShowPopup (m_popup, BlurMode.Normal);
				if (_league != null)
				{
					popup.GetComponentInChildren<LeagueList>().SetLeague(_league);
					popup.GetComponentInChildren<LeagueEntryList>().SetLeague (_league, false);
					popup.GetComponentInChildren<LeagueDisplay>().SetLeague(_league);
					
					// display
					popup.GetComponentInChildren<LeagueDataDisplay> ().SetLeagueData (_league.Data, null);
				}
			}
		}
	}
}
