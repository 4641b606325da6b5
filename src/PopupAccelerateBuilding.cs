/*
 * Popup that offers to finish, for premium currency, a building already under construction so that
 * another building can be upgraded. `UpdateFor` must run before the first `Update`, because
 * `Update` dereferences the building it stores. `Update` re-prices every frame from the time left
 * and closes the popup when the price reaches zero. `OnBuyButtonClick` spends the premium through
 * the building's accelerate calls, or opens the in-app purchase popup when the balance is too low.
 */
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;
using System;

public class PopupAccelerateBuilding : MonoBehaviour {

    public Action OnAccelerate;
    public Text m_premiumPrice;
    public Text m_text;

    private int _premiumRequired;
    private Building _buildingInConstruction;
    private Building _buildingToUpgrade;

    public void UpdateFor(Building p_buildingInConstruction, Building p_building) {
        _buildingInConstruction = p_buildingInConstruction;
        _buildingToUpgrade = p_building;

        // The localized text has two placeholders: `[BUILDING1]` is replaced by the building under
        // construction, `[BUILDING2]` by the one to upgrade.
        m_text.text = LanguageManager.GetStringForKey("common.otheralreadyupgrading").Replace("[BUILDING1]", p_buildingInConstruction.GetName()).Replace("[BUILDING2]", p_building.GetName());

        // The price comes from the remaining seconds, truncated to an int, and the full duration
        // of the next evolution's upgrade.
        _premiumRequired = EconomyContent.GetPremiumPriceForTime((int)p_buildingInConstruction.BuldingTimeLeft, p_buildingInConstruction.EvolutionNext.m_upgrade.m_duration);

        m_premiumPrice.text = _premiumRequired.ToString();
    }

    public void Update() 
    {
        if (m_premiumPrice != null) 
        {
            // Recomputed each frame, so the shown price and the amount charged on click follow the
            // shrinking time left.
            _premiumRequired = EconomyContent.GetPremiumPriceForTime((int)_buildingInConstruction.BuldingTimeLeft, _buildingInConstruction.EvolutionNext.m_upgrade.m_duration);
            // Price decreasing with time =>
            if(_premiumRequired == 0)
                PopupSystem.ClosePopup(true);
            m_premiumPrice.text = _premiumRequired.ToString();
        }

    }

	public void OnBuyButtonClick()
    {
        if (_buildingInConstruction.InConstruction) {
            if (Session.UserCurrent.Bank.Has (CurrencyType.Premium, _premiumRequired)) {
                // The server request is queued first, then the acceleration is applied locally
                // with the same price.
                _buildingInConstruction.BatchAccelerateRequest ();
                _buildingInConstruction.AccelerateBuild (_premiumRequired);
                // The batch is sent right away only when the second building's upgrade price
                // cannot be paid from the bank. Otherwise it stays queued.
                if (!BankAccount.Bankable (_buildingToUpgrade.EvolutionNext.m_upgrade.m_price)) {
                    RequestManager.BatchSend ();
                }
            } else {
                GameObject popupInApp = Resources.Load("UIPopupInApp") as GameObject;
                PopupSystem.CreateAndShowPopup(popupInApp, BlurMode.Normal);
            }
        }

        // Closes and fires OnAccelerate even when nothing was bought or the in-app popup was
        // opened. Its Update stops too, or the zero price would close the popup OnAccelerate
        // opens.
        PopupSystem.ClosePopup(true);
        enabled = false;

        if (OnAccelerate != null) {
            OnAccelerate ();
        }
    }
}
