/*
 * Shows the hero training ground: its level, a timer for either a hero upgrade or a tent upgrade,
 * and a hero model animation while a hero upgrade runs. Start subscribes to notifications and
 * opens the upgrade popup once when the user flag asks for it. Update checks every frame for an
 * upgrading hero and starts the animation the first time it sees one. The HeroUpgradeEvent with
 * m_finish set clears the played flag, ends the sequence and destroys the spawned model, so the
 * next hero upgrade can animate again.
 */
using UnityEngine;

public class HeroTrainingGroundDisplay : MonoBehaviour
{
    public static bool ForceOpen = false;

    public TimerDisplay m_timerDisplay;
    public UpgradeDisplay m_upgradeDisplay;

    public Animator m_heroUpgradeAnimator;

    private Transform _transform;
    /// <summary>
    /// Set when the hero model is spawned and cleared when the upgrade finishes, so Update spawns
    /// only one model per upgrade.
    /// </summary>
    private bool _heroSequencePlayed = false;

    public SequenceData m_heroUpgradeSequence;
    private GameObject _hero;

    // Use this for initialization
    void Start()
    {
        NotificationSystem.Subscribe(this);

        if(Session.UserCurrent.ShouldOpenTent)
        {
            // The flag is cleared before opening so the popup appears once per request.
            Session.UserCurrent.ShouldOpenTent = false;

            Upgrade();
        }
    }

    public void Init(bool p_animated)
    {
        _transform = transform;

        DelayedUpgradeAnimation(p_animated);
    }

    private void DelayedUpgradeAnimation(bool p_animated)
    {
        string nameKey = Session.UserCurrent.m_heroTent.Data.m_nameKey;
        // Asks the user whether an upgrade animation is pending for the tent's name key.
        bool shouldUpgrade = Session.UserCurrent.ShouldTriggerAnimationUpgrade(nameKey);

        int level = 0;
        if (Session.UserCurrent.m_heroTent != null && Session.UserCurrent.m_heroTent.EvolutionCurrent != null)
        {
            level = Session.UserCurrent.m_heroTent.EvolutionCurrent.m_upgrade.m_level;

            if (shouldUpgrade)
            {
                // A pending animation shows the level one lower, then animates up, e.g. 3 shows 2
                // then 3; Max keeps level 0 from becoming -1.
                level = Mathf.Max(0, level - 1);
            }
        }

        if (m_upgradeDisplay != null)
        {
            m_upgradeDisplay.SetLevel(level, p_animated);

            if (shouldUpgrade)
            {
                m_upgradeDisplay.SetLevel(level + 1, true);
                // Clearing the key keeps the animation from replaying on later Init calls.
                Session.UserCurrent.RemoveAnimationUpgrade(nameKey);
            }
        }
    }

    public void HandleEvent(HeroTentBuyEvent p_event)
    {
        // The level is only rebuilt while the user is in the active editing state.
        if (Session.State == UserState.EditingActive)
        {
            Init(true);
        }
    }

    public void HandleEvent(HeroTentUpgradeEvent p_event)
    {
        if (Session.UserCurrent.m_heroTent != null)
        {
            m_upgradeDisplay.SetLevel(Session.UserCurrent.m_heroTent.EvolutionCurrent.m_upgrade.m_level, true);
        }
    }
    
    public void Upgrade()
    {
        // During the training-hero tutorial step the popup only opens while the sculptor is not
        // upgrading and is still below level 4 (levels summed over its evolutions).
        UnitStock sculptor = Session.UserCurrent.UnitRoster.Stocks.Find(s => s.UnitData.m_nameKey == "unit.sculptor.name");
        
        // GetUpgradingEvolution returning null means no unit evolution at all is in progress, not
        // only the sculptor's.
        if (Session.UserCurrent.TutoState == TutorialState.Done
            || (Session.UserCurrent.TutoState == TutorialState.Step08_TrainingHero
                && sculptor != null && UnitEvolutionsContainer.GetUpgradingEvolution() == null && UnitEvolutionsContainer.GetUnitLevel(sculptor.UnitData, SortType.All) < 4))
        {
            AudioGlobalEmitter.PostEvent("UI_Clic_BuildingPlace", gameObject);
			GameObject popup = Resources.Load("UIPopupUpgradeTrainingGround") as GameObject;              

			if (popup != null)
                PopupSystem.CreateAndShowPopup(popup);
            
            // Show upgrade in progress popup
            UnitEvolution stock = UnitEvolutionsContainer.GetUpgradingEvolution();
            // After the training-ground popup, a running hero upgrade also opens its own popup.
            if (stock != null && stock.UnitData.m_isHero && stock.UpgradeTimeLeft > 0)
                HeroUpgrade.ShowHeroUpgradePopup(stock.UnitData);
        }
    }

    public void Buy()
    {
        // The tent starts at level 2 with a -1 timestamp, and the published event makes this
        // display run Init again while in active editing.
        Session.UserCurrent.m_heroTent = new HeroTent(2, -1);
        NotificationSystem.Publish(new HeroTentBuyEvent());
    }

    private void Update()
    {
        if (m_timerDisplay != null)
        {
            double timerStart = 0.0;
            double timerLeft = 0.0;

            // If upgrade in progress
            UnitEvolution stock = UnitEvolutionsContainer.GetUpgradingEvolution();
            // A running hero upgrade takes priority over a tent upgrade; the icon is only
            // reassigned when it differs.
            if (stock != null && stock.UnitData.m_isHero && stock.UpgradeTimeLeft > 0)
            {
                if (m_timerDisplay.m_icon.sprite != stock.UnitData.m_iconHead)
                    m_timerDisplay.SetIcon(stock.UnitData.m_iconHead);

                timerLeft = stock.UpgradeTimeLeft;
                // The total duration comes from the hero's next evolution, the one being built.
                timerStart = stock.NextEvolution.m_upgrade.m_duration;

                //Start the heroUpgradeSequence
                StartHeroUpgradeAnimation(stock.UnitData);
            }
            // else if hero tent upgrade in progress
            else if (Session.UserCurrent.m_heroTent != null && Session.UserCurrent.m_heroTent.BuldingTimeLeft > 0)
            {
                // For a tent upgrade the timer goes back to its default icon.
                if (m_timerDisplay.m_icon.sprite != m_timerDisplay.m_defaultSprite)
                    m_timerDisplay.SetIcon(m_timerDisplay.m_defaultSprite);

                timerLeft = Session.UserCurrent.m_heroTent.BuldingTimeLeft;
                // The tent's next evolution gives the total build time.
                timerStart = Session.UserCurrent.m_heroTent.EvolutionNext.m_upgrade.m_duration;
            }

            m_timerDisplay.UpdateTimer(timerLeft, timerStart);
        }
    }

    private void StartHeroUpgradeAnimation(UnitData p_unit)
    {
        if (!_heroSequencePlayed && m_heroUpgradeAnimator != null)
        {
            _heroSequencePlayed = true;

            // The unit's first model is spawned, then parented to the animator and placed 0.1
            // units above it in local space.
            _hero = Instantiate(p_unit.m_model[0], Vector3.zero, Quaternion.identity) as GameObject;

            Transform heroTransform = _hero.transform;

            heroTransform.parent = m_heroUpgradeAnimator.transform;
            heroTransform.localPosition = new Vector3(0f,0.1f,0f);
            heroTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);

            // Starts the animator's upgrade state before the sequence plays on the model.
            m_heroUpgradeAnimator.SetTrigger("TriggerStartUpgrade");

            // Play sequence
            SequenceSystem.PlaySequence(m_heroUpgradeSequence, null, _hero, heroTransform, null);
            
        }

    }
    
    public void HandleEvent(HeroUpgradeEvent p_event)
    {
        if (p_event.m_finish)
        {
            // Clearing the flag lets the next hero upgrade spawn a new model.
            _heroSequencePlayed = false;

            SequenceSystem.TriggerEvent(this, "EndUpgrade");

            //Play UpgradeSound
            AudioGlobalEmitter.PostEvent("Action_HeroUp", gameObject);
            if (m_heroUpgradeAnimator != null)
            {
                m_heroUpgradeAnimator.SetTrigger("TriggerEndUpgrade"); 

                if (_hero != null)
                {
                    // The model is only destroyed when an animator is assigned, which is also the
                    // only case in which one was spawned.
                    Destroy(_hero); //destroying instantiated hero
                }
            }
        }
    }
    
}
