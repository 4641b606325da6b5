/*
 * Shows the headquarters, the current user's first Freemium1 storage, as an upgrade level and a
 * build timer, and opens its upgrade popup. Start subscribes this display to notifications, and
 * the storage buy and upgrade events then refresh the level. Init runs the level display, which
 * plays a pending upgrade animation once and then clears its key from the user. Each HQStorage
 * read searches the user's storages again, so nothing is cached between frames.
 */
using UnityEngine;

public class HQDisplay : MonoBehaviour
{
    public TimerDisplay m_timerDisplay;
    public UpgradeDisplay m_upgradeDisplay;
    private Transform _transform;

    // The headquarter is the first storage of the main currency.
    private Storage HQStorage { get { return Session.UserCurrent.m_storages.Find(s => s.Currency == CurrencyType.Freemium1 && s.Index == 0); } }

    // Use this for initialization
    void Start()
    {
        NotificationSystem.Subscribe(this);


    }

    public void Init(bool p_animated)
    {
        _transform = transform;

        DelayedUpgradeAnimation(p_animated);
	}

    private void DelayedUpgradeAnimation(bool p_animated)
	{
        string nameKey = HQStorage.Data.m_nameKey;
        // Asks the user whether an upgrade animation is pending for this building's name key.
        bool shouldUpgrade = Session.UserCurrent.ShouldTriggerAnimationUpgrade(nameKey);

        int level = 0;
        if (HQStorage != null && HQStorage.EvolutionCurrent != null)
        {
            level = HQStorage.EvolutionCurrent.m_upgrade.m_level;

            if (shouldUpgrade)
            {
                // With a pending animation the level is first shown one lower and then stepped up
                // with animation, e.g. level 3 shows 2, then animates to 3; Max keeps a level-0
                // storage at 0.
                level = Mathf.Max(0, level - 1);
            }
        }

        if (m_upgradeDisplay != null)
        {
            m_upgradeDisplay.SetLevel(level, p_animated);

            if (shouldUpgrade)
            {
                m_upgradeDisplay.SetLevel(level + 1, true);
                // Clearing the key makes the animation play once; later Init calls show the level
                // directly.
                Session.UserCurrent.RemoveAnimationUpgrade(nameKey);
            }
        }
    }

    public void HandleEvent(StorageBuyEvent p_event)
    {
        // The level is only rebuilt while the user is in the active editing state.
        if (Session.State == UserState.EditingActive)
        {
            Init(true);
        }
    }

    public void HandleEvent(StorageUpgradeEvent p_event)
    {
        if (HQStorage != null)
        {
            m_upgradeDisplay.SetLevel(HQStorage.EvolutionCurrent.m_upgrade.m_level, true);
        }
    }

    public void Upgrade()
    {
        // The upgrade popup stays closed until the tutorial is done.
        if (HQStorage != null && Session.UserCurrent.TutoState == TutorialState.Done)
        {
            AudioGlobalEmitter.PostEvent("UI_Clic_BuildingPlace", gameObject);
			GameObject popup = Resources.Load("UIPopupUpgradeHQ") as GameObject;              

            if (popup != null)
            {
                // The building is given the animation key this display reads, as BuildingDisplay does.
                HQStorage.AnimationUpgradeName = HQStorage.Data.m_nameKey;
                popup = Instantiate(popup) as GameObject;
                popup.GetComponent<BuyHQUpgrade>().SetStorage(HQStorage);
                PopupSystem.ShowPopup(popup);
            }
        }
    }

    public void Buy()
    {
    }
    
	private void Update ()
    {
        if (m_timerDisplay != null)
	    {
		    double timerStart = 0.0;
		    double timerLeft = 0.0;
		
		    // With no build running, both values stay 0 and are still passed to the timer each
		    // frame.
		    if (HQStorage != null && HQStorage.BuldingTimeLeft > 0)
		    {
			    timerLeft = HQStorage.BuldingTimeLeft;
			    // The total duration comes from the next evolution, the level being built, e.g. 30
			    // seconds left of 120.
			    timerStart = HQStorage.EvolutionNext.m_upgrade.m_duration;
		    }
		
	        m_timerDisplay.UpdateTimer(timerLeft, timerStart);
	    }
	}
}
