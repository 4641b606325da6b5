/*
 * Popup that covers a shortfall in resources with premium currency. `UpdateMissingResources`
 * remembers the purchase type and context object, creates the multi-resource display once, and
 * computes what is missing and its premium price. It then publishes a
 * `DisplayMissingResourcesEvent`. On buy, the premium is deducted and a `BuyMissingResourcesEvent`
 * carries the amount, the missing resources, the type and the context object to subscribers before
 * `OnBuy` runs.
 */
using System.Collections.Generic;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;
using System;

public class DisplayMissingResourcesEvent {
    public MissingResourcesType m_type;

    public DisplayMissingResourcesEvent(MissingResourcesType p_type) {
        m_type = p_type;
    }
}

/// <summary>
/// Its payload is published through `NotificationSystem` when the shortfall is paid. `m_object` is
/// the opaque context object passed to `UpdateMissingResources`.
/// </summary>
public class BuyMissingResourcesEvent 
{
    public MissingResourcesType m_type;
    public Price m_resources;
    public int m_premium;
    public object m_object;

    public BuyMissingResourcesEvent(int p_premium, Price p_resources, MissingResourcesType p_type, object p_object) {
        m_resources = p_resources;
        m_premium = p_premium;
        m_type = p_type;
        m_object = p_object;
    }
}

public class PopupMissingResources : MonoBehaviour {

    public List<PriceContainer> m_resources;
    public Text m_premiumPrice;
    public RectTransform m_multiResourcesContainer;
    public Action OnBuy;
    
    private MultiResourcesDisplay _multiResourcesDisplay;
    private int m_premiumRequired;
    private Price _missingResources = new Price();
    private MissingResourcesType _type;
    private object _object;

    public void UpdateMissingResources(Price p_price, MissingResourcesType p_type, object p_object) {
        _type = p_type;
        _object = p_object;

        // The display is created only once per popup and only when a container is assigned.
        // `UpdatePrice` calls it without a null check, so the container must be set.
        if (m_multiResourcesContainer != null && _multiResourcesDisplay == null) {
            _multiResourcesDisplay = MultiResourcesDisplay.AddDisplayTo (m_multiResourcesContainer, "MultiResourcesDisplay");
        }

        UpdatePrice (p_price);

        NotificationSystem.Publish(new DisplayMissingResourcesEvent (_type));
    }

    private void UpdatePrice(Price p_price) {
        // The same `_missingResources` object is cleared and refilled on every call instead of
        // being replaced.
        _missingResources.m_values.Clear ();
        for (int i = 0; i < p_price.m_values.Count; i++) 
        {
            Money money = p_price.m_values [i];
            if (!BankAccount.Bankable (money)) {
                // Only unaffordable entries are kept, each reduced by the amount held. For
                // example, a price of 500 in one currency with 320 in the bank records 180
                // missing.
                int missingValue = money.m_value - Session.UserCurrent.Bank.Get (money.m_currency);
                _missingResources.m_values.Add (new Money (money.m_currency, missingValue));
            }
        }
        _multiResourcesDisplay.SetPrice (_missingResources);

        // The premium is priced on the missing amounts only, not on the full price.
        m_premiumRequired = EconomyContent.GetPremiumPriceForFreemium(_missingResources.m_values);
        m_premiumPrice.text = m_premiumRequired.ToString();
    }
	
	public void OnBuyButtonClick()
    {
        if (Session.UserCurrent.Bank.Has (CurrencyType.Premium, m_premiumRequired)) {            
            // With no `OnBuy` handler, the click does nothing even when the player can pay.
            if (OnBuy != null) {
                Session.UserCurrent.Bank.Sub (CurrencyType.Premium, m_premiumRequired);
                NotificationSystem.Publish(new BuyMissingResourcesEvent (m_premiumRequired, _missingResources, _type, _object));                               
                // The popup closes before `OnBuy` runs, after the premium is deducted and the
                // event is published.
                PopupSystem.ClosePopup (true);
                OnBuy ();
            }
        } 
        else {
            GameObject popupInApp = Resources.Load("UIPopupInApp") as GameObject;                         
            PopupSystem.CreateAndShowPopup(popupInApp, BlurMode.Normal);
        }
    }
}
