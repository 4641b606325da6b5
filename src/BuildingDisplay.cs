/*
 * Shows one building on the map: its level badge, construction timer, buy button and interaction
 * state, refreshed together by UpdateDisplay. It subscribes to the NotificationSystem in Start. It
 * refreshes the badge when the world map is hidden, when the last popup closes and when an upgrade
 * ends. Upgrade animations are keyed by the name from GetAnimationUpgradeName, and that name is
 * pushed onto the Building when it is assigned so both sides use the same key. Buy debits the
 * price and creates the building locally before any server request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EVDENIX;

public abstract class BuildingDisplay : MonoBehaviour
{
    public UpgradeDisplay       m_upgradeDisplay;

    protected abstract string   GetAnimationUpgradeName();
    protected abstract Sprite   GetBuyButtonSprite();

    private Building            _privateBuilding;
    /// <summary>
    /// Assigning a building gives it this display's animation name, so the animation data it
    /// records in BuildNextLevel is found later by UpdateUpgradeDisplay.
    /// </summary>
    protected Building _building
    {
        get
        {
            return _privateBuilding;
        }
        set
        {
            _privateBuilding = value;
            if (_privateBuilding != null)
            {
                _privateBuilding.AnimationUpgradeName = GetAnimationUpgradeName();
            }
        }
    }

    protected HighlightObject   _highlightObject;
    private ElementInteraction  _interaction;
    private TimerDisplay        _timerDisplay;
    private GameObject          _buyButton;

    public abstract bool        IsUnlocked();
    protected abstract Price    GetBuildingPrice();
    protected abstract void     SendBuyRequest();
    protected abstract void     SendBuyNotification();
    protected abstract void     CreateNewBuilding();

    protected virtual void Start()
    {
        NotificationSystem.Subscribe(this);
        _interaction        = GetComponent<ElementInteraction>();
        _highlightObject    = GetComponent<HighlightObject>();
    }

    public void HandleEvent(WorldmapDisplayEvent p_event)
    {
        if(!p_event.m_isDisplayed)
        {
            UpdateUpgradeDisplay(false);
        }
    }

    public void HandleEvent(PopupDisplayedEvent p_event)
    {
        // Refreshes only once no popup remains on screen.
        if (PopupSystem.DisplayingPopup == false)
        {
            UpdateUpgradeDisplay(false);
        }
    }

    public void HandleEvent(BuildingUpgradeEndEvent p_event)
    {
        UpdateUpgradeDisplay(false);
    }

    protected bool CanShowUpgrade()
    {
        // Level-up animations and hints are shown only when neither the world map nor a popup
        // covers the scene.
        return(OpenWorldmap.WorldmapDisplayed == false && PopupSystem.DisplayingPopup == false);
    }

    protected virtual bool IsUpgrading(out double p_timeLeft, out int p_duration)
    {
        bool isUpgrading    = false;
        p_timeLeft          = 0;
        p_duration          = 0;

        // Relies on EvolutionNext being set whenever time remains, because its duration is read
        // for the timer.
        if(_building != null && _building.BuldingTimeLeft > 0)
        {
            isUpgrading     = true;
            p_timeLeft      = _building.BuldingTimeLeft;
            p_duration      = _building.EvolutionNext.m_upgrade.m_duration;
        }
        return isUpgrading;
    }

    protected virtual TimerDisplay CreateTimer()
    {
        return TimerDisplay.Create(transform, TimerIcon());
    }

    protected virtual Sprite TimerIcon()
    {
        // Returns the timer's own default sprite. On first creation CreateTimer therefore gets
        // null, and Update sets the real icon right after.
        Sprite icon = null;
        if(_timerDisplay != null)
        {
            icon = _timerDisplay.m_defaultSprite;
        }
        return icon;
    }

    protected virtual void Update()
    {
        double  timeLeft = 0;
        int duration = 0;
        // The timer is created on the first frame of a construction and destroyed on the first
        // frame without one.
        if(IsUpgrading(out timeLeft, out duration))
        {
            if(_timerDisplay == null)
            {
                _timerDisplay = CreateTimer();
            }

            _timerDisplay.SetIcon(TimerIcon());
            _timerDisplay.UpdateTimer(timeLeft, duration);
        }
        else if (_timerDisplay != null)
        {
            Destroy(_timerDisplay.gameObject);
            _timerDisplay = null;
        }
    }

    protected virtual void UpgradeEventReceived()
    {
        if(CanShowUpgrade())
        {
            UpdateDisplay(true);
        }
        else
        {
            // When the upgrade cannot be shown now, -1 is recorded under this building's animation
            // name, the same value AccelerateBuild stores.
            Session.UserCurrent.AddAnimationUpgradeData(GetAnimationUpgradeName(), -1);
        }
    }

    public virtual void UpdateDisplay(bool p_animated = false)
    {
        UpdateUpgradeDisplay(p_animated);
        UpdateBuyButton();
        UpdateInteraction();
    }

    protected virtual int GetCurrentBuildingLevel(bool p_delayedAnimation)
    {
        int buildingLevel = 0;
        if(_building != null && _building.EvolutionCurrent != null)
        {
            buildingLevel = _building.EvolutionCurrent.m_upgrade.m_level;

            // With an animation pending, the shown level is one below the real level, clamped at
            // zero: level 4 shows 3, and level 0 stays 0.
            if (p_delayedAnimation)
            {
                buildingLevel = Mathf.Max(0, buildingLevel - 1);
            }
        }
        return buildingLevel;
    }

    protected virtual string GetHintLabel()
    {
        string hintLabel = string.Empty;
        if (this._building != null)
        {
            // Assumes EvolutionCurrent is set whenever a building is assigned.
            int buildingLevel = this._building.EvolutionCurrent.m_upgrade.m_level;
            string buildingName = _building.GetName();
            hintLabel = EVDENIX.Unity.LanguageManager.GetStringForKey("upgrade.building.finished").Replace("[BUILDING_NAME]", buildingName).Replace("[L]", buildingLevel.ToString());
        }

        return hintLabel;
    }

    protected virtual void UpdateUpgradeDisplay(bool p_animated)
    {
        string animationName = GetAnimationUpgradeName();
        // Whether a level-up animation is pending; if it is, the badge first shows the previous
        // level.
        bool b = Session.UserCurrent.ShouldTriggerAnimationUpgrade(animationName);
        int buildingLevel = GetCurrentBuildingLevel(b);

        if(_highlightObject != null)
        {
            // Level 0 means nothing is built yet, so highlighting is switched off.
            _highlightObject.SetDisabled(buildingLevel == 0);
        }

        if (m_upgradeDisplay != null)
        {
            m_upgradeDisplay.SetLevel(buildingLevel, p_animated);

            // The badge animates from the previous level to the real one (buildingLevel + 1), and
            // the pending animation is removed. If the scene is covered, the animation stays
            // pending and the badge stays one level behind until a later refresh.
            if (b && CanShowUpgrade())
            {
                Tutorial.DisplayInfo(GetHintLabel(), false, Color.white, true, false);
                m_upgradeDisplay.SetLevel(buildingLevel + 1, true);
                Session.UserCurrent.RemoveAnimationUpgrade(animationName);
            }
        }
    }

    protected virtual void UpdateInteraction()
    {
        if(_interaction != null)
        {
            _interaction.m_enabled      = IsUnlocked();
        }
    }

    protected virtual bool CanBuy()
    {
        bool isLocked = true;
        // Buyable only when no building exists yet and the slot is unlocked.
        return(_building == null && IsUnlocked() == isLocked);
    }

    protected virtual void UpdateBuyButton()
    {
        if (CanBuy())
        {
            if (_buyButton == null)
            {
                // The button is created once and reused, then destroyed as soon as buying is no
                // longer possible.
                _buyButton = Building.CreateBuyButton(this.transform, GetBuyButtonSprite(), Buy);               
            }
        }
        else if (_buyButton != null)
        {
            Destroy(_buyButton);
            _buyButton = null;
        }
    }

    public void Buy()
    {
        Price price = GetBuildingPrice();
        // Does nothing when there is no price or the user cannot afford it.
        if (price != null && BankAccount.Bankable(price))
        {
            AudioGlobalEmitter.PostEvent("UI_Clic_BuildingPlace", this.gameObject);
            Session.UserCurrent.Bank.Sub(price);
            CreateNewBuilding();
            SendBuyNotification();            

            // During the tutorial the purchase stays local; the server request is sent only once
            // the tutorial is done.
            if (Session.UserCurrent.TutoState == TutorialState.Done)   
                SendBuyRequest();
        }
    }

    public virtual void BuyHandler(IDictionary p_values, bool p_success)
    {
        if (p_success == false)
        {
            // A failed server reply restarts the session.
            Session.Reboot();
        }
    }
}

/// <summary>
/// Published when an upgrade is bought, carrying the building and the price paid.
/// </summary>
public class BuildingUpgradeEvent
{
    public Building             m_building;
    public Price                m_upgradePrice;
        
    public BuildingUpgradeEvent(Building p_building, Price p_upgradePrice)
    {
        m_building      = p_building;
        m_upgradePrice  = p_upgradePrice;
    }
}

public class BuildingAccelerateEvent
{
    public Building             m_building;
    public int                  m_premiumAcceleration;
    public double               m_timeRemaining;

    /// <summary>
    /// Carries the time left before acceleration, the building and the premium spent.
    /// </summary>
    public BuildingAccelerateEvent(double p_timeRemaining, Building p_building, int p_premiumAcceleration)
    {
        m_timeRemaining         = p_timeRemaining;
        m_building              = p_building;
        m_premiumAcceleration   = p_premiumAcceleration;
    }
}

public abstract class BuildingUpgradeEndEvent
{
}

public abstract class BuildingUpgradeBeginEvent
{
}
