/*
 * Holds a building's level and construction timer and runs its upgrade lifecycle through the
 * NotificationSystem and the current user's session. BuildNextLevel starts a construction by
 * stamping a completion time in _nextLevelAt. The construction ends in UpgradeEnded, reached
 * either from UpdateTime once that time has passed or from AccelerateBuild after premium is spent.
 * Subclasses supply the level change and the events published at start and end.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using EVDENIX;

public abstract class Building
{
    /// <summary>
    /// Instantiates the CampBuyButton prefab under p_parent and places it at the parent's local
    /// origin. The instance is returned even if it holds no Button, in which case neither the
    /// action nor the icon is applied. The icon goes on the Image of the button's first child, and
    /// a null icon leaves the prefab's sprite.
    /// </summary>
    public static GameObject CreateBuyButton(Transform p_parent, Sprite p_icon, Action p_action)
    {
        GameObject instBuyButton = GameObject.Instantiate(Resources.Load("CampBuyButton")) as GameObject;
        instBuyButton.transform.SetParent(p_parent, true);
        instBuyButton.transform.localPosition = Vector3.zero;

        Button button = instBuyButton.GetComponentInChildren<Button>();
        if (button != null)
        {
            if (p_action != null)
            {
                button.onClick.AddListener(() =>
                {
                    p_action();
                });
            }

            Transform buttonTransform = button.transform.childCount > 0 ? button.transform.GetChild(0) : null;
            if (buttonTransform != null)
            {
                Image image = buttonTransform.GetComponent<Image>();
                if (image != null && p_icon != null)
                {
                        image.sprite = p_icon;
                }
            }
        }

        return instBuyButton;
    }

    public BuildingEvolution     EvolutionCurrent   { get { return _evolutionCurrent; } }
    public BuildingEvolution     EvolutionNext      { get { return _evolutionNext; } }
    /// <summary>
    /// Completion timestamp minus now, so completion at 1300 with now 1240.5 gives 59.5. It drops
    /// to zero or below once that time passes, which is what UpdateTime checks, and it is 0 when
    /// idle.
    /// </summary>
    public double                BuldingTimeLeft    { get { return InConstruction ? _nextLevelAt - EVDENIX.Unity.Utils.TimestampDouble(true) : 0; } }
    /// <summary>
    /// Any positive completion timestamp counts as under construction. Both 0 and the -1 written
    /// after an upgrade ends or is cancelled mean idle.
    /// </summary>
    public bool                  InConstruction     { get { return _nextLevelAt > 0; } }
    public BuildingData          Data               { get { return _data; } }
    public string                AnimationUpgradeName { get; set; }

    public bool Locked
    {
        get
        {
            bool locked = true;
            return MasterLocked == locked;
        }
    }

    public bool MasterLocked
    {
        get
        {
            // The building is locked when its next evolution needs a higher master lock level than
            // the user has, for example 3 needed against 2 held. A building with no next evolution
            // is never master-locked.
            return _evolutionNext != null && _evolutionNext.m_minMasterLockLevel > Session.UserCurrent.MasterLockLevel;
        }
    }

    public string MasterLockedString
    {
        get
        {
            string masterLockedString = string.Empty;
            if (MasterLocked)
            {
                // Finds the campaign stage that grants exactly the required level and puts its
                // ordering into [N]. The string stays empty when no stage matches.
                CampaignStage stageToComplete = Session.Data.m_campaign.Find(campaignStage => campaignStage.m_masterlockLevel == EvolutionNext.m_minMasterLockLevel);
                if (stageToComplete != null)
                {
                    masterLockedString = EVDENIX.Unity.LanguageManager.GetStringForKey("label.lockcampaign").Replace("[N]", stageToComplete.m_ordering.ToString());
                }
            }

            return masterLockedString;
        }
    }

    public bool ShowTutorialArrow
    {
        get
        {
            bool tutoArrow = false;
            // True only during the peasant-upgrade tutorial step, and only for buildings whose
            // unit name key contains peasant.
            if (Session.UserCurrent.TutoState == TutorialState.Step09_UpgradePeasants)
            {
                if (Data.m_unit != null)
                {
                    if (Data.m_unit.m_nameKey.Contains("peasant"))
                    {
                        tutoArrow = true;
                    }
                }
            }
            return tutoArrow;
        }
    }

    protected BuildingEvolution     _evolutionCurrent;
    protected BuildingEvolution     _evolutionNext;
    protected int                   _nextLevelAt;
    protected BuildingData          _data;

    public virtual BuildingUpgradeBeginEvent CreateUpgradeBeginEvent()
    {
        return null;
    }

    public virtual void BatchAccelerateRequest()
    {
    }

    protected abstract void UpdateLevel(int p_level);
    protected abstract BuildingUpgradeEndEvent CreateUpgradeEvent();

    public virtual string GetName()
    {
        return null;
    }

    public virtual string GetNameKey()
    {
        return null;
    }

    /// <summary>
    /// Restores saved state: the level is applied first, then the completion timestamp, where 0 or
    /// less leaves the building idle.
    /// </summary>
    public void SetState(int p_level, int p_upgradeAvailableTimestamp)
    {
        UpdateLevel(p_level);
        _nextLevelAt = p_upgradeAvailableTimestamp;
    }

    public void BuildNextLevel()
    {
        if (_evolutionNext != null)
        {
            // Completion is now plus the next evolution's duration, for example 1000 + 300 = 1300.
            // The same timestamp is stored as animation data under AnimationUpgradeName. Nothing
            // happens when there is no next evolution.
            _nextLevelAt = EVDENIX.Unity.Utils.Timestamp(true) + _evolutionNext.m_upgrade.m_duration;
            BuildingUpgradeBeginEvent beginEvent = CreateUpgradeBeginEvent();
            if (beginEvent != null)
            {
                NotificationSystem.Publish(beginEvent);
            }

            Session.UserCurrent.AddAnimationUpgradeData(AnimationUpgradeName, _nextLevelAt);
        }
    }

    public void AccelerateBuild(int p_premiumAcceleration)
    {
        // Published before any change, so the event carries the time that was still left and the
        // premium spent.
        NotificationSystem.Publish(new BuildingAccelerateEvent(BuldingTimeLeft, this, p_premiumAcceleration));

        // remove premium
        Session.UserCurrent.Bank.Sub(CurrencyType.Premium, p_premiumAcceleration);
            
        if (AnimationUpgradeName != null)
        {
            // animation trigger
            Session.UserCurrent.AddAnimationUpgradeData(AnimationUpgradeName, -1);
        }

        // level increment
        if (_evolutionNext != null && InConstruction)
        {
            // Ends the upgrade only when one is running and a next evolution exists, since
            // UpgradeEnded reads _evolutionNext.
            UpgradeEnded();
        }
    }
        
    public virtual void CancelBuild()
    {
        // While constructing, the level is reset to the current evolution's level; when idle, it
        // drops to one below that level.
        if (InConstruction)
            UpdateLevel(_evolutionCurrent.m_upgrade.m_level);
        else
            UpdateLevel(_evolutionCurrent.m_upgrade.m_level - 1);

        NotificationSystem.Publish(CreateUpgradeEvent());
        
        _nextLevelAt    = -1;
    }

    public virtual void UpdateTime()
    {
        if (InConstruction && BuldingTimeLeft <= 0)
        {
            UpgradeEnded();
        }
    }

    /// <summary>
    /// Applies the next evolution's level through the subclass, publishes the end event, then marks
    /// the building idle. Callers must make sure _evolutionNext is set.
    /// </summary>
    private void UpgradeEnded()
    {
        UpdateLevel(_evolutionNext.m_upgrade.m_level);
        NotificationSystem.Publish(CreateUpgradeEvent());
        _nextLevelAt        = -1;
    }
}

/// <summary>
/// m_unit may be null, which ShowTutorialArrow checks before using it.
/// </summary>
[System.Serializable]
public class BuildingData
{
    public string                   m_nameKey;
    public UnitData                 m_unit;
}
