/*
 * Shows the shop tutorial hint only when the tutorial is done and the shop tutorial flag is set.
 * It rechecks at start and whenever the tutorial state changes or a hero is bought. Open closes
 * the buy system, then opens its hero section.
 */
using UnityEngine;
using System;
using EVDENIX.Unity;

public class OpenBuyMenu : MonoBehaviour {

    public GameObject m_tuto;
	void Start () {
        UpdateDisplay();
        NotificationSystem.Subscribe(this, false);
	}

    public void HandleEvent(TutorialStateUpdateEvent p_event)
    {
        UpdateDisplay();
    }

    public void HandleEvent(BuyHeroEvent p_event)
    {
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        if(m_tuto != null)
        {
            m_tuto.SetActive(Session.UserCurrent.TutoState == TutorialState.Done && Session.UserCurrent.TutoShop);
        }
    }

    public void Open()
    {
        BuySystem.Close();
        BuySystem.OpenBuyHero();
    }
}
