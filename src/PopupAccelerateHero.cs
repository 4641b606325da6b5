/*
 * Popup that offers to finish, for premium currency, a unit evolution already training so that
 * another unit can be trained. `UpdateFor` stores both evolutions, fills the text with their
 * plural names and prices the remaining time. `Update` re-prices every frame and closes the popup
 * at zero. `OnBuyButtonClick` closes and disables the popup first, then either accelerates the
 * training and fires `OnAccelerate`, or opens the in-app purchase popup when premium is short.
 */
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;
using System;

public class PopupAccelerateHero : MonoBehaviour {

    public Action OnAccelerate;
    public Text m_premiumPrice;
    public Text m_text;

    private int _premiumRequired;
    private UnitEvolution _evolutionInTraining;
    private UnitEvolution _evolutionToTrain;
    
    public void UpdateFor(UnitEvolution p_evolutionInTraining, UnitEvolution p_evolutionToTrain) {        
        _evolutionInTraining = p_evolutionInTraining;
        _evolutionToTrain = p_evolutionToTrain;
        
        // Plural unit names fill the `[HERO1]` and `[HERO2]` placeholders of the localized
        // message.
        string plure1 = LanguageManager.GetStringForKey(p_evolutionInTraining.UnitData.m_pluralNameKey);
        string plure2 = LanguageManager.GetStringForKey(p_evolutionToTrain.UnitData.m_pluralNameKey);
        m_text.text = LanguageManager.GetStringForKey("common.otheralreadytraining").Replace("[HERO1]", plure1).Replace("[HERO2]", plure2);
        
        // The price comes from the training time left, truncated to an int, and the full duration
        // of the next evolution's upgrade.
        _premiumRequired = EconomyContent.GetPremiumPriceForTime((int)p_evolutionInTraining.UpgradeTimeLeft, p_evolutionInTraining.NextEvolution.m_upgrade.m_duration);
        
        m_premiumPrice.text = _premiumRequired.ToString();
    }
    
    public void Update() 
    {
        if (m_premiumPrice != null) 
        {
            // `_evolutionInTraining` must have been set by `UpdateFor`, since it is read here
            // every frame.
            _premiumRequired = EconomyContent.GetPremiumPriceForTime((int)_evolutionInTraining.UpgradeTimeLeft, _evolutionInTraining.NextEvolution.m_upgrade.m_duration);
            // Price decreasing with time =>
            if(_premiumRequired == 0)
                PopupSystem.ClosePopup(true);
            m_premiumPrice.text = _premiumRequired.ToString();
        }

    }
    
    public void OnBuyButtonClick()
    {
        // Closes before buying. Unlike the building popup, OnAccelerate fires only after a
        // successful purchase. Its Update stops too, or the zero price would close the popup
        // OnAccelerate opens.
        PopupSystem.ClosePopup(true);
        enabled = false;
        
        // If training already ended, the click only closes the popup, and nothing is charged or
        // fired.
        if (_evolutionInTraining.Upgrading) {            
            if (Session.UserCurrent.Bank.Has (CurrencyType.Premium, _premiumRequired)) {
                _evolutionInTraining.BatchAccelerateRequest ();
                _evolutionInTraining.AccelerateBuild (_premiumRequired);
                // The queued request is sent now only when the follow-up training's price cannot
                // be paid. Otherwise it waits in the batch.
                if (!BankAccount.Bankable (_evolutionToTrain.NextEvolution.m_upgrade.m_price)) {
                    RequestManager.BatchSend ();
                }
                
                if (OnAccelerate != null) {
                    OnAccelerate ();
                }
            } 
            else {
                GameObject popupInApp = Resources.Load("UIPopupInApp") as GameObject;                         
                PopupSystem.CreateAndShowPopup(popupInApp, BlurMode.Normal);
            }
        }

    }
}
