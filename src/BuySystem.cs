/*
 * Keeps a static reference to the live BuySystem so static callers can open or close the hero
 * purchase popup. The reference is set in Awake and cleared in OnDestroy, and both static methods
 * do nothing without it.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX;

public class BuySystem : MonoBehaviour
{
	private static BuySystem _instance;

    public GameObject m_BuyHeroButton;
    public GameObject m_popupBuyHero;

    private GameObject _buyHero;
   
	private void Awake()
	{
		_instance = this;
	}

    void Start()
    {
        NotificationSystem.Subscribe(this, false);
    }

	private void OnDestroy()
	{
		_instance = null;
	}

    public void Cancel()
    {
        Close();
    }

    public static void OpenBuyHero()
    {
        // Opening requires the tutorial to be done. While TutoShop is set, the first-purchase
        // sequence plays alongside the popup.
        if (_instance != null && Session.UserCurrent.TutoState == TutorialState.Done)
        {
            if (Session.UserCurrent.TutoShop)
            {
                SequenceSystem.PlaySequence(Session.Data.m_heroShopFirstPurchase, null, _instance, _instance.transform);
            }
			
			PopupSystem.CreateAndShowPopup(_instance.m_popupBuyHero);
        }
    }

    public static void Close()
    {
        if (_instance != null)
        {
            PopupSystem.ClosePopup();
        }
    }
}
