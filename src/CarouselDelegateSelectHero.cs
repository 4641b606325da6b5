/*
 * Runs the hero recruit carousel. While the shop tutorial runs, it hides the close button, shows
 * the tutorial element and refuses Close. Pressing a cell whose hero is LockedButAvailable opens a
 * buy popup and refreshes the carousel. Presses on heroes with any other availability only play
 * the click sound.
 */
using UnityEngine;
using System.Collections.Generic;
using EVDENIX.Unity;
using DG.Tweening;

public class CarouselDelegateSelectHero : CarouselDelegate
{
	public GameObject	m_closeButton;
	public GameObject	m_tuto;
	
	public GameObject	m_popup;
	
	public void Start()
	{
		if (m_closeButton != null)
		{
			m_closeButton.SetActive(!Session.UserCurrent.TutoShop);
		}
		
		// The screen is logged to analytics only after the tutorial.
		if (Session.UserCurrent.TutoState == TutorialState.Done)
			GoogleAnalyticsV3.instance.LogScreen("Hero Recruit List");
	}

    public void OnEnable()
    {
        if (m_tuto != null)
        {
            m_tuto.SetActive(Session.UserCurrent.TutoShop);
        }
    }
	
	public void Close()
	{
		if (!Session.UserCurrent.TutoShop)
		{
			PopupSystem.ClosePopup(true);
		}
	}
	
	public override void CellPressed(Carousel p_carousel, GameObject p_cell)
	{
        AudioGlobalEmitter.PostEvent("UI_Generic_Light");

		UnitDataDisplay cell = p_cell.GetComponent<UnitDataDisplay>();
		UnitData unit = cell.m_unit;
		
		if (unit != null && unit.m_availability == Availability.LockedButAvailable)
		{
			BuyHero(unit, p_carousel);
			
			p_carousel.Refresh();
		}
	}
	
	private void BuyHero(UnitData p_unit, Carousel p_carousel)
	{
		// The m_popup prefab is set up through UnitDataDisplay and BuyUnit, and each one is
		// initialized only if the prefab has it.
		GameObject prefab = Instantiate(m_popup);
		
		UnitDataDisplay display = prefab.GetComponent<UnitDataDisplay>();
        BuyUnit buy = prefab.GetComponent<BuyUnit>();
        
		if (display != null)
		{
			display.SetUnitData(p_unit, true, false);
		}
        if (buy != null)
        {
            buy.Init(p_unit, p_carousel); 
        }

        PopupSystem.ShowPopup(prefab, BlurMode.Normal, false);
	}
}
