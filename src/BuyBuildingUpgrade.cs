/*
 * Base popup for upgrading one building; subclasses supply the building and the server request.
 * While enabled, a coroutine refreshes the texts and evolution buttons every 0.1 seconds. The
 * evolution buttons call CallBuy, which starts an upgrade through Buy when the building is idle
 * and speeds up the running one through Accelerate, and the acceleration-end event closes the
 * popup. Buy allows only one construction at a time via TimerBuildingSystem and otherwise falls
 * back to popups that offer acceleration or missing resources.
 */
using UnityEngine;
using EVDENIX;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public abstract class BuyBuildingUpgrade : MonoBehaviour
{
    public   Text                       m_title;
    public   Text                       m_level;
    public   RectTransform              m_evolutionButtonsContainer;

    protected EvolutionButtonsDisplay   _evolutionButtonsDisplay;

    private Price       _upgradePrice;
    /// <summary>
    /// Prevents a second refresh coroutine from starting. It is reset on disable so the next enable
    /// starts one again.
    /// </summary>
    private bool        _coroutine      = false;

    protected abstract Building     GetBuilding();

    protected abstract void         SendBuyUpgradeRequest(bool p_completeWithPremium);

    private void Awake()
    {
        if (m_evolutionButtonsContainer != null)
        {
            _evolutionButtonsDisplay = EvolutionButtonsDisplay.AddDisplayTo(m_evolutionButtonsContainer);
            _evolutionButtonsDisplay.m_buyEvent += this.CallBuy;
            _evolutionButtonsDisplay.m_accelerationEnd += CallClose;
        }
    }

    public void OnEnable()
    {
        StartUpdateDisplay();
    }

    private void OnDisable()
    {
        _coroutine = false;
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
    protected void StartUpdateDisplay()
    {
        if (_coroutine == false)
        {
            StartCoroutine(UpdateDisplayCoroutine());
            _coroutine = true;
        }
    }

    private IEnumerator UpdateDisplayCoroutine()
    {
        while (true)
        {
            UpdateDisplay();
            // Refreshes ten times a second until coroutines are stopped.
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void Close()
    {
        PopupSystem.ClosePopup(true);
        if (this.gameObject != null)
        {
            Destroy(this.gameObject);
        }
    }

    protected virtual bool CanBuy()
    {
        return true;
    }

    protected virtual string GetUpgradingString()
    {
        return EVDENIX.Unity.LanguageManager.GetStringForKey("upgrading.building");
    }

    private Building BuildingInConstruction()
    {
        return TimerBuildingSystem.m_buildingUpgrading;
    }

    protected virtual bool IsInConstruction()
    {
        Building building = GetBuilding();
        return (building != null ? building.InConstruction : false);
    }
       
    protected virtual string GetTitleString()
    {
        string title = null;
        Building building = GetBuilding();
        if (building != null)
        {
            title = building.GetName();
        }
        return title;
    }

    protected virtual void UpdateDisplay()
    {
        if (m_title != null)
        {
            string upgradeTitle = GetTitleString();
            // Falls back to the generic title followed by the current level number when the
            // subclass supplies no name.
            if(upgradeTitle == null && GetBuilding() != null)
            {
                upgradeTitle = EVDENIX.Unity.LanguageManager.GetStringForKey("upgradecamp.title") + GetBuilding().EvolutionCurrent.m_upgrade.m_level;
            }
            m_title.text = upgradeTitle;
        }

        if( m_level != null)
        {
            // Shown as level 1 when there is no building or no current evolution.
            string currentLevel = "1";
            Building building   = GetBuilding();
            if( building != null && building.EvolutionCurrent != null)
            {
                currentLevel    = building.EvolutionCurrent.m_upgrade.m_level.ToString();
            }
            m_level.text        = EVDENIX.Unity.LanguageManager.GetStringForKey("common.level").Replace("[1]", currentLevel);
        }

        if(_evolutionButtonsDisplay != null)
        {
            _evolutionButtonsDisplay.UpdateWithBuilding(GetBuilding());
        }
    }

    protected void CancelUpgrade()
    {
        // Acts only on an upgrade bought through this popup, since Buy records its price. The
        // price is cleared before the build is cancelled.
        if (_upgradePrice != null)
        {
            _upgradePrice = null;
            GetBuilding().CancelBuild();
        }
    }

    /// <summary>
    /// Reached from the missing-resources popup. The upgrade is then bought with
    /// p_completeWithPremium set, which skips the affordability check.
    /// </summary>
    private void PrepareBuyWithPremium()
    {
        UpdateDisplay();
        Buy(true);
    }

    private void AccelerateOtherBuilding()
    {
        // Clears the global slot of the building under construction, so the retried Buy no longer
        // finds it.
        TimerBuildingSystem.m_buildingUpgrading = null;
        Buy();
    }

    public void CallBuy()
    {
        Building building = GetBuilding();
        if (building != null)
        {
            if (!building.InConstruction)
            {
                Buy();
            }
            else
            {
                Accelerate();
            }
        }
    }

    public void CallClose()
    {
        Close();
    }

    public void Buy(bool p_completeWithPremium = false)
    {
        Building building = GetBuilding();
        if (building.EvolutionNext != null)
        {
            _upgradePrice = building.EvolutionNext.m_upgrade.m_price;

            // Only one building may be under construction at a time. Otherwise a popup offers to
            // accelerate that building and then retries this purchase.
            if (BuildingInConstruction() != null)
            {
                GameObject newPopup = Resources.Load("UIPopupAccelerateOtherBuilding") as GameObject;
                GameObject popup = GameObject.Instantiate(newPopup);
                if (popup != null)
                {
                    PopupAccelerateBuilding popupAccelerate = popup.GetComponent<PopupAccelerateBuilding>();
                    popupAccelerate.OnAccelerate = this.AccelerateOtherBuilding;
                    popupAccelerate.UpdateFor(BuildingInConstruction(), building);

                    PopupSystem.ShowPopup(popup, BlurMode.Normal, false);
                }
            }
            else if(BankAccount.Bankable(_upgradePrice) || p_completeWithPremium)
            {
                // The price is debited and construction starts locally before the server request.
                // Close only schedules destruction, so the lines after it still run.
                Session.UserCurrent.Bank.Sub(_upgradePrice);
                building.BuildNextLevel();
                Close();

                // During the tutorial nothing is published or sent.
                if (Session.UserCurrent.TutoState == TutorialState.Done)
                {
                    NotificationSystem.Publish(new BuildingUpgradeEvent(GetBuilding(), _upgradePrice));
                    SendBuyUpgradeRequest(p_completeWithPremium);
                }
            }
            else
            {
                GameObject newPopup = Resources.Load("UIPopupBuyMissingResources") as GameObject;
                GameObject popup = GameObject.Instantiate(newPopup);
                if (popup != null)
                {
                    PopupMissingResources popupMissing = popup.GetComponent<PopupMissingResources>();
                    popupMissing.OnBuy = this.PrepareBuyWithPremium;
                    popupMissing.UpdateMissingResources(_upgradePrice, MissingResourcesType.Building, building);

                    PopupSystem.ShowPopup(popup, BlurMode.Normal, false);
                }
            }
        }
    }

    public void Accelerate()
    {
        Building building = GetBuilding();

        // The time left is cut to a whole number, so a remainder under 1, such as 0.6, counts as
        // finished and nothing is charged.
        if (IsInConstruction() && (int)building.BuldingTimeLeft > 0)
        {
            // The premium cost is computed from the remaining time against the next evolution's
            // full duration.
            int premiumAmount = EconomyContent.GetPremiumPriceForTime((int)building.BuldingTimeLeft, building.EvolutionNext.m_upgrade.m_duration);
            if (BankAccount.Bankable(new Money(CurrencyType.Premium, premiumAmount)))
            {
                // The accelerate request is batched and sent before local state changes, while the
                // building is still under construction.
                building.BatchAccelerateRequest();
                EVDENIX.Unity.RequestManager.BatchSend();

                building.AccelerateBuild(premiumAmount);
                Close();
            }
            else
            {
                // When premium is short, the in-app purchase popup opens instead.
                GameObject popupIapObject = Resources.Load("UIPopupInApp") as GameObject;
                PopupSystem.CreateAndShowPopup(popupIapObject, BlurMode.Normal);
            }
        }
    }
}
