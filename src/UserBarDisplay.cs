/*
 * Shows or hides the league and resource widgets of the top bar. Start subscribes it to
 * NotificationSystem and draws once, and each HandleEvent overload redraws from the current
 * session, popup and tutorial state.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using EVDENIX.Unity;

public class UserBarDisplay : MonoBehaviour
{
	public GameObject m_league;
	public GameObject m_resources;

	void Start()
	{
		NotificationSystem.Subscribe(this, false);

		UpdateDisplay();
	}

	public void HandleEvent(TutorialStateUpdateEvent p_event)
	{
		UpdateDisplay() ;
	}

	public void HandleEvent(WorldmapDisplayEvent p_event)
	{
		UpdateDisplay();
	}

	public void HandleEvent(PopupDisplayedEvent p_event)
	{
		UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		bool show = true ;
		bool canTappable = true ;
		// Both widgets hide unless the session is in active editing or the world map is open, and
		// also under the league, league result and hero shop popups. Past those checks, forge,
		// shop, upgrade or squad-edit screens, or an unfinished tutorial, hide only the league
		// widget.
		if (Session.State != UserState.EditingActive && ! OpenWorldmap.WorldmapDisplayed)
		{
			show = false ;
		}
		else if ( PopupSystem.PopupDisplayed("league") || PopupSystem.PopupDisplayed("league_result") || PopupSystem.PopupDisplayed("hero_shop") )
		{
			show = false ;
		}
		else if ( PopupSystem.PopupInStack("forge_camp") || PopupSystem.PopupInStack("forge_camp_evolution")|| PopupSystem.PopupDisplayed("popup_shop") || PopupSystem.PopupDisplayed("upgrade_hq") || PopupSystem.PopupDisplayed("upgrade_camp") || EditSquadSystem.Displayed || Session.UserCurrent.TutoState != TutorialState.Done)
		{
			canTappable = false ;
		}
		
		m_league.SetActive(show && canTappable) ;
		m_resources.SetActive(show) ;
	}
}
