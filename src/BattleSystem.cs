/*
 * Runs one battle scene from landing to exit, through a single static instance that the static
 * methods and notification observers all reach. Awake registers the instance and sets the
 * WaitingLanding status. Start loads the opponent and plays a landing sequence; DisplayUI then
 * arms an auto-start countdown that FixedUpdate checks. StartBattle plays the start sequence, and
 * Landing switches the status to InBattle, after which FixedUpdate polls objectives and queues the
 * end command. EndBattle applies losses and rewards, sends the result request, and shows the
 * result popup either after a delay or from BattleResultHandler; Exit and ExitBattle then leave
 * for the outpost or the camp.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BattleSystem : MonoBehaviour
{
    /// <summary>
    /// Set by EndBattle and read again in BattleResultHandler, so a popup deferred until the server
    /// answers still honours the caller's choice.
    /// </summary>
    bool _displayPopupResult;

    public SequenceData m_sequenceLanding;
    public SequenceData m_sequenceBattleStart;
    public SequenceData m_sequenceBattleEnd;

    /// <summary>
    /// Scene UI objects; every use first checks for null, so any of them may be left unassigned.
    /// </summary>
    public GameObject m_uiTimer;
    public GameObject m_uiMapInfo;
    public GameObject m_uiStart;
    public GameObject m_uiFlee;
    public GameObject m_uiAutoLanding;
    public UnityEngine.UI.Text m_textAutoLanding;

    public UnitDataDisplay m_heroDisplay;

    /// <summary>
    /// Set when the player flees while still WaitingLanding. It makes CommandBattleEnd get false as
    /// its second argument and feeds the "no_replay" value of the result request.
    /// </summary>
    bool _fleeBeforeStart;
    bool _autoStartEnabled;
    /// <summary>
    /// Absolute time at which FixedUpdate starts the battle by itself, in the same unit as the
    /// utility timestamp it is compared with.
    /// </summary>
    double _timestampAutoStart;

    /// <summary>
    /// Keeps the hero unlock sequence in Exit from playing a second time.
    /// </summary>
    bool _sequenceUnlockDisplayed;

    /// <summary>
    /// Static, so the camera size recorded by the static DisplayUI is still there when StartBattle
    /// compares against it.
    /// </summary>
    static float _lastOrthographicSize;

    /// <summary>
    /// Loading overlay created while the result request is pending, and destroyed when the result
    /// popup coroutine runs.
    /// </summary>
    GameObject _loading;

    GameObject _battleResultPopup;
    GameObject _battleResultPopupReplay;
    GameObject _battleResultPopupPractice;
    GameObject _confirmFleePopup;
    
    /// <summary>
    /// Loads the popup prefab from Resources on first access and caches it in the field. Callers
    /// instantiate a copy each time, so the cached object itself is never shown.
    /// </summary>
    GameObject BattleResultPopup
    {
        get
        {
            if (_battleResultPopup == null)
            {
                _battleResultPopup = Resources.Load("UIPopupBattleResult") as GameObject;
            }

            return _battleResultPopup;
        }
    }

    GameObject BattleResultPopupReplay
    {
        get
        {
            if (_battleResultPopupReplay == null)
            {
                _battleResultPopupReplay = Resources.Load("UIPopupBattleResultReplay") as GameObject;
            }

            return _battleResultPopupReplay;
        }
    }

    GameObject BattleResultPopupPractice
    {
        get
        {
            if (_battleResultPopupPractice == null)
            {
                _battleResultPopupPractice = Resources.Load("UIPopupBattleResultPractice") as GameObject;
            }

            return _battleResultPopupPractice;
        }
    }

    GameObject ConfirmFleePopup
    {
        get
        {
            if (_confirmFleePopup == null)
            {
                _confirmFleePopup = Resources.Load("UIPopupConfirmFlee") as GameObject;
            }

            return _confirmFleePopup;
        }
    }

    /// <summary>
    /// Safe to read when no battle scene exists: with no instance it reports NoBattle instead of
    /// touching a destroyed object.
    /// </summary>
    public static BattleStatus Status
    {
        get
        {
            if (ReferenceEquals(null, _instance))
            {
                return BattleStatus.NoBattle;
            }

            return _instance._status;
        }
    }

    /// <summary>
    /// Player unit losses for this battle, keyed by unit type, with a count per type. It is cleared
    /// at each real start in StartBattle and consumed by EndBattle and RequestBattleResult.
    /// </summary>
    Dictionary<UnitData, int> _casualties =  new Dictionary<UnitData, int>();


    BattleResult _battleResult;
    BattleStatus _status;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Every static method except Status and Landing
    /// dereferences it without a check, so they may only run while the scene is alive.
    /// </summary>
    static BattleSystem _instance = null;

    static System.Predicate<Unit> ans;

    /// <summary>
    /// Registers the instance and the five notification observers before any Start method runs,
    /// then hides the battle UI until the landing sequence enables it.
    /// </summary>
    void Awake()
    {
        _instance = this;
        // Clears the current recording slot; RequestBattleResult only uploads a replay if
        // something fills it during this battle.
        Session.m_recordCurrent = null;
        NotificationSystem.Subscribe(this);

        EVDENIX.Unity.NotificationCenter.AddObserver("Exit", Exit);
        EVDENIX.Unity.NotificationCenter.AddObserver("GiveUp", GiveUp);
        EVDENIX.Unity.NotificationCenter.AddObserver("RetryBattleResultRequest", RetryRequest);
        EVDENIX.Unity.NotificationCenter.AddObserver("Flee", ConfirmFlee);
        EVDENIX.Unity.NotificationCenter.AddObserver("WatchAgain", WatchAgain);

        _status = BattleStatus.WaitingLanding;

        DisplayUI(false);
    }

    /// <summary>
    /// Undoes Awake: it turns the tracking SDK back on after Start turned it off, drops the
    /// instance, and removes sequences and observers that belong to this object. Stopping
    /// coroutines also cancels any pending result popup.
    /// </summary>
    public void OnDestroy()
    {
		com.adjust.sdk.Adjust.setEnabled(true);
        _instance = null;
        SequenceSystem.Remove(this);

        EVDENIX.Unity.NotificationCenter.RemoveObserver("Exit", Exit);
        EVDENIX.Unity.NotificationCenter.RemoveObserver("GiveUp", GiveUp);
        EVDENIX.Unity.NotificationCenter.RemoveObserver("RetryBattleResultRequest", RetryRequest);
        EVDENIX.Unity.NotificationCenter.RemoveObserver("Flee", ConfirmFlee);
        EVDENIX.Unity.NotificationCenter.RemoveObserver("WatchAgain", WatchAgain);

        StopAllCoroutines();
    }

    /// <summary>
    /// The map info panel only appears before landing. After StartBattle or Landing, enabling the
    /// timer no longer brings it back.
    /// </summary>
    public static void DisplayTimer(bool p_enable)
    {
        if (_instance.m_uiMapInfo != null)
        {
            _instance.m_uiMapInfo.SetActive(p_enable && _instance._status == BattleStatus.WaitingLanding);
        }

        if (_instance.m_uiTimer != null)
        {
            _instance.m_uiTimer.SetActive(p_enable);
        }
    }

    /// <summary>
    /// Called with true once landing is shown and with false from Awake. The passive path ignores
    /// the flag and starts the battle at once.
    /// </summary>
    public static void DisplayUI(bool p_enable)
    {
        // Records the camera size now, so StartBattle can tell whether the camera was zoomed in
        // the meantime.
        _lastOrthographicSize = Camera.main.orthographicSize;
        DisplayTimer(p_enable);

        if (p_enable)
        {
            // Replays and passive battles get their own music track; the music only changes when
            // the UI is being enabled.
            if (Session.State == UserState.WatchingReplay || Session.State == UserState.PlayingPassive)
            {
                AudioGlobalEmitter.SetMusic("Music_Battle_Replay");
            }
            else
            {
                AudioGlobalEmitter.SetMusic("Music_Battle");
            }
        }

        if (Session.State == UserState.PlayingPassive)
        {
            if (_instance.m_uiFlee != null)
            {
                _instance.m_uiFlee.SetActive(false);
            }

            _instance.StartBattle();
        }
        else
        {
            if (_instance.m_uiStart != null)
            {
                _instance.m_uiStart.SetActive(p_enable);
            }

            if (_instance.m_uiFlee != null)
            {
                // Flee and auto-start are only offered once the tutorial is finished, so tutorial
                // battles wait for the start button.
                _instance.m_uiFlee.SetActive(p_enable && Session.UserCurrent.TutoState == TutorialState.Done);
            }

            if (p_enable && Session.UserCurrent.TutoState == TutorialState.Done)
            {
                if (_instance.m_uiAutoLanding != null)
                {
                    _instance.m_uiAutoLanding.SetActive(true);
                }
                _instance._autoStartEnabled = true;
                // Example: with a timestamp of 1000 and an m_autoStartBattle of 10, the deadline
                // is 1010. FixedUpdate then shows the remaining 10 and starts the battle once it
                // reaches 0 or less.
                _instance._timestampAutoStart = EVDENIX.Unity.Utils.TimestampDouble() + Session.Data.m_autoStartBattle;
            }
            else
            {
                if (_instance.m_uiAutoLanding != null)
                {
                    _instance.m_uiAutoLanding.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Turns the tracking SDK off for the duration of the battle; OnDestroy turns it back on.
    /// </summary>
    void Start()
    {
		com.adjust.sdk.Adjust.setEnabled(false);
		
        // Shows the hero of the first squad in the active army, and nothing if the army has no
        // squads.
        if (m_heroDisplay != null && Session.UserCurrent.ActiveArmy.m_squads.Count > 0)
        {
            m_heroDisplay.SetUnitData(Session.UserCurrent.ActiveArmy.m_squads[0].m_hero);
        }

        // Empties the agent pool and the shared contexts, so nothing from an earlier scene leaks
        // into this battle. EndBattle does the same again at the end.
        ObjectPoolManager.Clear<ObjectPoolAgent>();
        SharedContext.ClearAllContexts();

        LoadOpponentArmy();

        // Replays and passive battles have no landing phase: the UI comes up and the start
        // sequence is played at once.
        if (Session.State == UserState.WatchingReplay || Session.State == UserState.PlayingPassive)
        {
            DisplayUI(true);
            StartBattle();
        }
        else
        {
            // A stage-specific landing sequence replaces the default one only for tutorial battles
            // or campaign stages. Other stages fall back to m_sequenceLanding.
            if (Session.PVEStageDataCurrent != null && Session.PVEStageDataCurrent.m_specificLandingSequence != null && (Session.UserCurrent.TutoState != TutorialState.Done || Session.PVEStageDataCurrent.IsCampaign))
            {
                SequenceSystem.PlaySequence(Session.PVEStageDataCurrent.m_specificLandingSequence, null, this, transform, null);
            }
            else
            {
                Dictionary<string, object> context = new Dictionary<string, object>();
                if (Session.CampaignCurrent != null)
                {
                    // Passes the campaign's master lock level to the default landing sequence.
                    context.Add("campaign", Session.CampaignCurrent.m_masterlockLevel);
                }
                SequenceSystem.PlaySequence(m_sequenceLanding, context, this, transform, null);
            }
        }

        NotificationSystem.Publish(new BattleObservationPhaseEvent());

        // The observation screen is only logged for a real, post-tutorial active battle that has a
        // current battle object.
        if (Session.State == UserState.PlayingActive && Session.BattleCurrent != null && Session.UserCurrent.TutoState == TutorialState.Done)
        {
           GoogleAnalyticsV3.instance.LogScreen(new AppViewHitBuilder().SetScreenName("Observation").SetCustomDimension(1, GAKey.GABattleType(Session.BattleCurrent.GetBattleType())).SetCustomDimension(2, GAKey.GAMap));
        }
    }

    /// <summary>
    /// Loads the opponent army for active and passive play only. Replays and other states load
    /// nothing here.
    /// </summary>
    public void LoadOpponentArmy()
    {
        if (Session.State == UserState.PlayingActive)
        {
            DeploymentSystem.LoadArmy(Session.OpponentArmyCurrent);
        }
        else if (Session.State == UserState.PlayingPassive)
        {
            DeploymentSystem.LoadArmy(Session.OpponentArmyCurrent);
        } 
    }

    public static void ForceStartBattle()
    {
        _instance.StartBattle();
    }

    /// <summary>
    /// Can be called from the start button path, the auto-start deadline, ForceStartBattle,
    /// DisplayUI and Start. The UI changes happen on every call, but the reset and the start
    /// sequence only run while the status is still WaitingLanding.
    /// </summary>
    public void StartBattle()
    {
        // Turns off the auto-start countdown first, so FixedUpdate cannot trigger a second start.
        _autoStartEnabled = false;

        if (m_uiMapInfo != null)
        {
            m_uiMapInfo.SetActive(false);
        }

        if (m_uiTimer != null)
        {
            m_uiTimer.SetActive(true);
        }
        
        if (m_uiStart != null)
        {
            m_uiStart.SetActive(false);
        }

        if (m_uiAutoLanding != null)
        {
            m_uiAutoLanding.SetActive(false);
        }

        if (_status == BattleStatus.WaitingLanding)
        {
            if (Session.State == UserState.PlayingActive && Session.BattleCurrent != null && Session.UserCurrent.TutoState == TutorialState.Done)
            {
                GoogleAnalyticsV3.instance.LogScreen(new AppViewHitBuilder().SetScreenName("Battle").SetCustomDimension(1, GAKey.GABattleType(Session.BattleCurrent.GetBattleType())).SetCustomDimension(2, GAKey.GAMap));
            }

            // Clears any previous result and loss counts before a new battle begins.
            _battleResult = null;
            _casualties.Clear();

            Dictionary<string, object> context = new Dictionary<string, object>();
            
            // True when the camera size is within 0.2 of the size recorded in DisplayUI. For
            // example, 5.0 then 5.1 gives true, and 5.0 then 6.0 gives false. The value reaches
            // the start sequence as "AnimZoom".
            bool hasZoom = Mathf.Abs(_lastOrthographicSize - Camera.main.orthographicSize) < 0.2f;

            context.Add("AnimZoom", hasZoom);

            SequenceSystem.PlaySequence(m_sequenceBattleStart, context, this, transform, null);
        }
    }

    /// <summary>
    /// Static entry point that moves the battle into InBattle. The WaitingLanding check makes it
    /// act only once per battle, and the null check makes it harmless after the scene is gone.
    /// </summary>
    public static void Landing(float p_delay)
    {
        if (_instance != null && _instance._status == BattleStatus.WaitingLanding)
        {
            _instance._status = BattleStatus.InBattle;

            // The delay is passed on to BattleStartEvent and to the FPS sampling window, so
            // everything starts off the same landing delay.
            NotificationSystem.Publish(new BattleStartEvent(p_delay));

            FPSCounter.SampleFPS(5f,p_delay);

            // Sends "BattleStart" to each unit's sequences, so unit behaviour starts only after
            // landing.
            for (int i = 0; i < Unit.m_allUnits.Count; ++i)
            {
                Unit unit = Unit.m_allUnits[i];
                SequenceSystem.TriggerEvent(unit, "BattleStart");
            }

            if(Session.State == UserState.PlayingActive)
            {
                // In active play, one of the player's heroes is picked at random to post its epic
                // sound. Heroes with no sound key stay silent.
                List<Unit> units = Unit.m_allUnits.FindAll(u => u.m_unitData.m_isHero && u.m_team == TeamPlayer.Active);
                
                if (units.Count > 0)
                {
                    Unit unit = units[Random.Range(0, units.Count)];

                    if(!string.IsNullOrEmpty(unit.m_unitData.m_soundEpic))
                    {
                        AudioGlobalEmitter.PostEvent(unit.m_unitData.m_soundEpic, unit.m_transform.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fleeing is only possible before landing or during the battle. Practice skips the
    /// confirmation popup and ends the battle right away.
    /// </summary>
    public void Flee()
    {
        if (_status == BattleStatus.InBattle || _status == BattleStatus.WaitingLanding)
        {
            if (Session.Practice)
            {
                ConfirmFlee();
            }
            else
            {
                GameObject popup = GameObject.Instantiate(ConfirmFleePopup);
                PopupTexts popupTexts = popup.GetComponent<PopupTexts>();

                if (popupTexts != null)
                {
                    BattleType battleType = Session.BattleCurrent.GetBattleType();
                    // Only ConquestPVP battles use the flee text that differs from the "NoDefeat"
                    // variant.
                    string textKey = battleType == BattleType.ConquestPVP ? "battleflee.text" : "battleflee.textNoDefeat";
                    popupTexts.m_text.text = EVDENIX.Unity.LanguageManager.GetStringForKey(textKey);
                }

                PopupSystem.ShowPopup(popup, BlurMode.NoBlur);
            }
        }
    }

    /// <summary>
    /// Also registered as the observer for the "Flee" notification, so it ends the battle without
    /// asking again. It queues a lost result through CommandSystem rather than calling EndBattle
    /// directly.
    /// </summary>
    public void ConfirmFlee(EVDENIX.Unity.Notification p_notification = null)
    {
        if (_status == BattleStatus.WaitingLanding)
        {
            _fleeBeforeStart = true;
        }

        // Picks the battle type by precedence: practice first, then the replay's own type, then
        // the current battle's type.
        BattleType battleType = BattleType.Practice;

        if (Session.Practice)
        {
            battleType = BattleType.Practice;
        }
        else if (Session.State == UserState.WatchingReplay && Session.ReplayCurrent != null)
        {
            battleType = Session.ReplayCurrent.m_battleType;
        }
        else
        {
            battleType = Session.BattleCurrent.GetBattleType();
        }

        // Fleeing always counts as a loss for the side the user is playing.
        BattleStatus battleStatus = Session.State == UserState.PlayingActive ? BattleStatus.ActiveLose : BattleStatus.PassiveLose;

        BattleResult result = new BattleResult(battleType, battleStatus, true, 0, Objective.m_allObjectives.Count);

        // The second argument is false when the player fled before landing or is in practice, and
        // true otherwise.
        CommandSystem.AddCommand(new CommandBattleEnd(result, !_fleeBeforeStart && !Session.Practice));
    }

    /// <summary>
    /// Ends the battle directly as an active loss: the popup is shown, no result request is sent,
    /// and no delay is applied. The current battle must not be null.
    /// </summary>
    public void GiveUp(EVDENIX.Unity.Notification p_notification = null)
    {
        BattleType battleType = Session.BattleCurrent.GetBattleType();

        BattleStatus battleStatus = BattleStatus.ActiveLose;

        BattleResult result = new BattleResult(battleType, battleStatus, true, 0, Objective.m_allObjectives.Count);

        EndBattle(result,true, false, 0f);
    }

    /// <summary>
    /// Publishes the replay event and then reloads the same replay; it does nothing when no replay
    /// is current.
    /// </summary>
    void WatchAgain(EVDENIX.Unity.Notification p_notification = null)
    {
        if (Session.ReplayCurrent != null)
        {
            NotificationSystem.Publish(new WatchReplayEvent(Session.ReplayCurrent, DefenseLogOrigin.Again));

            Session.LoadReplay(Session.ReplayCurrent, true);
        }
    }

    /// <summary>
    /// An update counts as "taken" when its owner matches the side the user is playing:
    /// PlayerActive in active play, PlayerPassive otherwise. Any other owner counts as "lost".
    /// </summary>
    public void HandleEvent(ObjectiveUpdateEvent p_event)
    {
        if ((Session.State == UserState.PlayingActive && p_event.m_owner == ObjectiveOwner.PlayerActive) || (Session.State != UserState.PlayingActive && p_event.m_owner == ObjectiveOwner.PlayerPassive))
        {
            SequenceSystem.TriggerEvent(this, "ObjectiveTaken");
        }
        else
        {
            SequenceSystem.TriggerEvent(this, "ObjectiveLost");
        }
    }

    /// <summary>
    /// Counts losses only during active play that is InBattle, and only for the player's own units
    /// that are neither heroes nor summons.
    /// </summary>
    public void HandleEvent(UnitDieEvent p_event)
    {
        Unit unit = p_event.m_unit;
        
        if (Status == BattleStatus.InBattle && Session.State == UserState.PlayingActive && unit != null)
        {
            UnitData unitData = p_event.m_unit.m_unitData;

            if (unit.m_team == TeamPlayer.Active && !unitData.m_isHero && !unitData.m_summon)
            {
                Squad squad = p_event.m_unit.m_group.m_squad;

                if (squad != null)
                {
                    // Removes the dead unit's data from its squad straight away, so the army data
                    // loses it even before the stock is reduced in EndBattle.
                    squad.m_units.Remove(unitData);
                }

                // Example: two deaths of the same UnitData leave an entry of 2. UnitStock.Decrease
                // later receives that count.
                if (!_casualties.ContainsKey(unitData))
                {
                    _casualties.Add(unitData, 1);
                }
                else
                {
                    _casualties[unitData]++;
                }
            }
        }
    }

    /// <summary>
    /// Runs on the fixed timestep. Before landing it drives the auto-start countdown, and during
    /// battle it issues move orders and checks whether an objective result has appeared.
    /// </summary>
    public void FixedUpdate()
    {
        if (_status == BattleStatus.WaitingLanding)
        {
            if (m_textAutoLanding != null)
            {
                // The label is refreshed on every step even when auto-start is off, so the
                // remaining time it shows can become negative.
                m_textAutoLanding.text = TimerDisplay.StringForTime(_timestampAutoStart - EVDENIX.Unity.Utils.TimestampDouble());
            }
            if (_instance._autoStartEnabled && Session.UserCurrent.TutoState == TutorialState.Done && _timestampAutoStart - EVDENIX.Unity.Utils.TimestampDouble() <= 0)
            {
                StartBattle();
            }
        }

        if (_status == BattleStatus.InBattle)
        {
            PassiveOrderSystem.LaunchMoveOrders();

            // Returns a result once objective capture decides the battle. The end is queued as a
            // command, and the status only changes when EndBattle runs.
            BattleResult battleResult = BattleResultFactory.CaptureObjective();
            if (battleResult != null)
            {
                // In passive play this flag is false, and in every other state it is true.
                bool giveUp = Session.State != UserState.PlayingPassive;
                CommandSystem.AddCommand(new CommandBattleEnd(battleResult, giveUp));
            }
        }
    }

    /// <summary>
    /// Applies a final result: it stores the result, takes its status, publishes BattleEndEvent and
    /// clears the pools. Losses, bank rewards and league points are applied only for real
    /// post-tutorial active battles.
    /// </summary>
    public static void EndBattle(BattleResult p_battleResult, bool p_displayPopup, bool p_sendRequest = true, float p_waitBeforePopup = 3f)
    {
        _instance._displayPopupResult = p_displayPopup;

        _instance._battleResult = p_battleResult;
        _instance._status = _instance._battleResult.m_status;

        NotificationSystem.Publish(new BattleEndEvent(_instance._battleResult));

        ObjectPoolManager.Clear<ObjectPoolAgent>();
        SharedContext.ClearAllContexts();

		if (Session.UserCurrent.TutoState == TutorialState.Done && !Session.Practice && Session.State== UserState.PlayingActive)
        {
            foreach (var casualty in _instance._casualties)
            {
                UnitStock.Decrease(casualty.Key, casualty.Value);
            }

            Session.UserCurrent.Bank.Add(_instance._battleResult.m_rewardPrice);

            if(Session.LeagueCurrent != null && Session.LeagueCurrent.UserEntry != null)
            {
                // Compares the rank before and after adding league points, and publishes an update
                // only when the rank changed.
                int prevLeagueRank = Session.LeagueCurrent.UserEntry.Rank;

                Session.LeagueCurrent.UserEntry.IncreaseScore(_instance._battleResult.m_rewardLeaguePoint);

                int currentLeagueRank = Session.LeagueCurrent.UserEntry.Rank;

                if (prevLeagueRank != currentLeagueRank)
                {
                    NotificationSystem.Publish(new UserRankingUpdateEvent(prevLeagueRank, currentLeagueRank));
                }
            }
        }

        bool sendRequestResult = false;
        if (p_sendRequest)
        {
            // True when a request was sent. The popup is then left to BattleResultHandler, which
            // shows it once the server has replied.
            sendRequestResult = _instance.RequestBattleResult();
        }
	
        if (_instance._displayPopupResult)
        {
            // The music cue plays straight away, even when the popup itself waits for the server.
            if (_instance._battleResult.PlayerWin())
            {
                AudioGlobalEmitter.PostEvent("Action_Victory_Music");
            }
            else
            {
                AudioGlobalEmitter.PostEvent("Action_Defeat_Music");
            }
                
            if (!sendRequestResult)
            {
                // With no request pending, the popup appears after p_waitBeforePopup seconds (3 by
                // default, 0 from GiveUp).
                _instance.DisplayBattleResult(p_waitBeforePopup);
            }
        }
      
        _instance.UpdatePVEStage();

        if (Session.State == UserState.PlayingActive && Session.BattleCurrent != null && p_battleResult != null && Session.UserCurrent.TutoState == TutorialState.Done)
        {
            AppViewHitBuilder hitBuilder = new AppViewHitBuilder();
            
            if(p_battleResult.PlayerWin())
            {
                hitBuilder.SetScreenName("Battle Result Victory");
            }
            else
            {
                hitBuilder.SetScreenName("Battle Result Defeat");
            }
            hitBuilder.SetCustomDimension(1, GAKey.GABattleType(Session.BattleCurrent.GetBattleType())).SetCustomDimension(2, GAKey.GAMap);
            
            GoogleAnalyticsV3.instance.LogScreen(hitBuilder);
        }

        // Without a popup the scene is left at once, except for a passive tutorial battle, which
        // only clears the current battle and stays.
        if (!_instance._displayPopupResult)
        {
            if (Session.State == UserState.PlayingPassive && Session.UserCurrent.TutoState != TutorialState.Done)
            {
                Session.BattleCurrent = null;
            }
            else
            {
                _instance.Exit();
            }
        }
    }

    /// <summary>
    /// Plays the battle end sequence instead of the popup only for a won PVE stage whose result
    /// carries a master lock above 0, and only in the tutorial or a campaign stage. A missing
    /// sequence or any other case goes to the delayed popup.
    /// </summary>
    void DisplayBattleResult(float p_delay)
    {
        if (Session.PVEStageDataCurrent != null && _battleResult != null && _battleResult.PlayerWin() && _battleResult.m_campaignMasterLock > 0 && (Session.UserCurrent.TutoState != TutorialState.Done || Session.PVEStageDataCurrent.IsCampaign) )
        {
            if (m_sequenceBattleEnd != null)
            {
                if (_loading != null)
                {
                    // Hides the loading overlay so that it does not cover the end sequence.
                    _loading.SetActive(false);
                }
                Dictionary<string, object> context = new Dictionary<string, object>();
                context.Add("delay", p_delay);
                context.Add("campaign", _battleResult.m_campaignMasterLock);
                
                SequenceSystem.PlaySequence(m_sequenceBattleEnd, context, this, transform, null);
            }
            else
            {
                DelayedPopupBattleResult(p_delay);
            }
        }
        else
        {
            DelayedPopupBattleResult(p_delay);
        }
    }

    /// <summary>
    /// Static so that sequences can ask for the popup. It shows the loading overlay while the
    /// coroutine waits.
    /// </summary>
    public static void DelayedPopupBattleResult(float p_delay)
    {
        if (_instance._loading != null)
        {
            _instance._loading.SetActive(true);
        }
        _instance.StartCoroutine(_instance.DisplayPopupBattleResult(p_delay));
    }

    /// <summary>
    /// Observer for "Exit". When the result unlocks a hero that has an unlock sequence, the first
    /// call plays that sequence instead of leaving. In the tutorial, later calls only close the
    /// popups; once the tutorial is done, later calls leave.
    /// </summary>
    void Exit(EVDENIX.Unity.Notification p_notification = null)
    {
        if (_battleResult != null && _battleResult.m_unlockHero != null && _battleResult.m_unlockHero.m_unlockSequence != null)
        {
            if (!_sequenceUnlockDisplayed || Session.UserCurrent.TutoState != TutorialState.Done)
            {
                if (!_sequenceUnlockDisplayed)
                {
                    _sequenceUnlockDisplayed = true;

                    Dictionary<string, object> context = new Dictionary<string, object>();
                    context.Add("unit", _battleResult.m_unlockHero);
                    SequenceSystem.PlaySequence(_battleResult.m_unlockHero.m_unlockSequence, context, this, transform, null);
                }
                else
                {
                    PopupSystem.CloseAllPopups();
                }
            }
            else
            {
                ExitBattle();
            }
        }
        else
        {
            ExitBattle();
        }
    }

    /// <summary>
    /// Observer for "RetryBattleResultRequest": it sends the same result again, using the losses
    /// and the flee flag kept from the first attempt.
    /// </summary>
    void RetryRequest(EVDENIX.Unity.Notification p_notification = null)
    {
        _instance.RequestBattleResult();
    }

    /// <summary>
    /// Chooses where to go next. Practice returns to the map; a replay returns to the map only if
    /// it started from the current map and restores the world map flag; active play shows the world
    /// map after the tutorial. A won conquest instead returns to the map and marks a new conquest.
    /// </summary>
    void ExitBattle()
    {
        NotificationSystem.Publish(new BattleExitEvent());

        bool hasBackMap = false;
        bool hasBackWorldmap = false;
        
        if (Session.Practice)
        {
            hasBackMap = true;
            hasBackWorldmap = false;
        }
        else if (Session.State == UserState.WatchingReplay)
        {
            Debug.LogWarning("Was watching a replay");
            if (Session.MapBeforeReplay == Session.MapCurrent)
            {
                hasBackMap = true;
            }                

            hasBackWorldmap = Session.WorldmapBeforeReplay;
            Session.WorldmapBeforeReplay = false;
        }
        else if (Session.State == UserState.PlayingActive)
        {            
            if (Session.UserCurrent.TutoState == TutorialState.Done)
            {
                hasBackWorldmap = true;
            }

            if (_battleResult != null && _battleResult.PlayerWin() && Session.BattleCurrent != null)
            {
                BattleType battleType = Session.BattleCurrent.GetBattleType();
                if (battleType == BattleType.ConquestPVE || battleType == BattleType.ConquestPVP)
                {
                    Session.m_newConquest = true;
                    hasBackMap = true;
                    hasBackWorldmap = false;
                }
            }
        }

        // The current battle is cleared before the next scene loads, so nothing afterwards still
        // sees this battle as running.
        Session.BattleCurrent = null;

        OpenWorldmap.ShouldDisplayWorldMap = hasBackWorldmap;

        if (hasBackMap)
        {
            Session.LoadUserOutpost(Session.MapCurrent);
        }
        else
        {
            Session.LoadUserCamp();
        }
    }

    /// <summary>
    /// Waits the delay, removes the loading overlay and the battle controls, then shows one result
    /// popup chosen by mode: practice, replay or normal.
    /// </summary>
    IEnumerator DisplayPopupBattleResult(float p_delay)
    {
        yield return new WaitForSeconds(p_delay);

	    if( _loading != null)
	    {
            Destroy(_loading);
        }

        if (m_uiTimer != null)
        {
            m_uiTimer.SetActive(false);
        }

        if (m_uiFlee != null)
        {
            m_uiFlee.SetActive(false);
        }

        if (_battleResult != null)
        {          

            GameObject popupBattleResult = null;

            if (Session.Practice)
            {
                popupBattleResult = UnityEngine.GameObject.Instantiate(BattleResultPopupPractice);
            }
            else if (Session.State == UserState.WatchingReplay)
            {
                popupBattleResult = UnityEngine.GameObject.Instantiate(BattleResultPopupReplay);
            }
            else
            {
                popupBattleResult = UnityEngine.GameObject.Instantiate(BattleResultPopup);
            }

            BattleResultDisplay resultDisplay = popupBattleResult.GetComponent<BattleResultDisplay>();

            if (resultDisplay != null)
            {
                resultDisplay.SetBattleResult(_battleResult);
            }

            bool playerWin = _battleResult.PlayerWin();

            if (playerWin)
            {
                AudioGlobalEmitter.PostEvent("Action_Victory");
            }
            else
            {
                AudioGlobalEmitter.PostEvent("Action_Defeat");
            }

            // Closes any open popup, such as the flee confirmation or an error, before showing the
            // result. A win uses the persistent loud blur mode, and a loss uses the mode that
            // cannot be closed.
            PopupSystem.CloseAllPopups();
            PopupSystem.ShowPopup(popupBattleResult, (playerWin ? BlurMode.NoBlurPersistentLoud : BlurMode.NoBlurNoClosePopup));
        }
    }   

    /// <summary>
    /// Sends the result to the server only for real post-tutorial active battles whose type is one
    /// of the five that map to an event name. Returns true exactly when an event name was chosen,
    /// which is also when a request went out.
    /// </summary>
    bool RequestBattleResult()
    {
        string eventName = string.Empty;

        Dictionary<string, object> values = new Dictionary<string, object>();

        List<System.Collections.IDictionary> casualties = new List<System.Collections.IDictionary>();
       
        // Not in tuto
        if(Session.UserCurrent.TutoState == TutorialState.Done && !Session.Practice && Session.State== UserState.PlayingActive)
        {
		    BattleType battleType = Session.BattleCurrent.GetBattleType();

            // Each loss becomes a dictionary holding the quantity and the unit's name key.
            foreach (var casualty in _casualties)
            {
                Dictionary<string, object> dicCasualty = new Dictionary<string, object>();
                dicCasualty.Add("quantity", casualty.Value);
                dicCasualty.Add("unit_name_key", casualty.Key.m_nameKey);

                casualties.Add(dicCasualty);
            }

            if (battleType == BattleType.Campaign)
            {
                eventName = "campaign_battle_result";
            }
            else if (battleType == BattleType.RaidPVE)
            {
                eventName = "raid_pve_battle_result";
            }
            else if (battleType == BattleType.ConquestPVE)
            {
                eventName = "conquest_pve_battle_result";
            }
            else if (battleType == BattleType.RaidPVP)
            {
                eventName = "raid_pvp_battle_result";
            }
            else if (battleType == BattleType.ConquestPVP)
            {
                eventName = "conquest_pvp_battle_result";
            }

            // The game id is sent only when present. The recorded replay is uploaded in that case
            // only.
            if (Session.GameId != null)
            {
                values.Add("game_id", Session.GameId);

                if (Session.m_recordCurrent != null)
                {
                    Session.m_recordCurrent.SendReplay();
                }
            }

            if (!string.IsNullOrEmpty(eventName))
            {
				// Both validation timers are started; BattleResultHandler logs the Normal one on
				// success and the Error one on failure.
				TrackingAnalytics.StartTimer("Battle","Validation","Normal");

				TrackingAnalytics.StartTimer("Battle","Validation", "Error");

                // True only when nothing was recorded and the player fled before landing.
                values.Add("no_replay", Session.m_recordCurrent == null && _fleeBeforeStart);
                values.Add("casualties", casualties);
                values.Add("control_points_secured", _battleResult.m_controlPointsSecured);

                // Conquest results are batched with league, money, league and battle plan
                // refreshes, so the follow-up data arrives in the same send.
                if (battleType == BattleType.ConquestPVP || battleType == BattleType.ConquestPVE)
                {
                    EVDENIX.Unity.RequestManager.BatchEvent(eventName, values, BattleResultHandler);

                    EVDENIX.Unity.RequestManager.BatchEvent("league_status");
                    EVDENIX.Unity.RequestManager.BatchEvent("user_money_get");
                    EVDENIX.Unity.RequestManager.BatchEvent("league_get");
                    EVDENIX.Unity.RequestManager.BatchEvent("user_battleplans_get");

                    EVDENIX.Unity.RequestManager.BatchSend();                    
                }
                else if (battleType == BattleType.Campaign)
                {
                    EVDENIX.Unity.RequestManager.BatchEvent(eventName, values, BattleResultHandler);

                    // after successful battle result, we need to refresh the world map if you are in a campaign battle
                    EVDENIX.Unity.RequestManager.BatchEvent("world_map_refresh");
                    EVDENIX.Unity.RequestManager.BatchEvent("world_map_get");

                    EVDENIX.Unity.RequestManager.BatchSend();
                }
                else
                {
                    EVDENIX.Unity.RequestManager.BatchEvent(eventName, values, BattleResultHandler);

                    EVDENIX.Unity.RequestManager.BatchSend();
                }

                // Creates the loading overlay once and reuses it if a retry happens; the player
                // can no longer flee while the request is pending.
                if (_loading == null)
                {
                     _loading = GameObject.Instantiate(Prefabs.LoadingBattleResult);
                }

                if (m_uiFlee != null)
                {
                    m_uiFlee.SetActive(false);
                }
            }
        }

        return !string.IsNullOrEmpty(eventName);
    }

    /// <summary>
    /// Callback for the result request. An error code defaults to -1 and is read from "code" when
    /// present.
    /// </summary>
    public void BattleResultHandler(System.Collections.IDictionary p_values, bool p_success)
    {
	    int error = -1;

        if (p_values != null && p_values.Contains("code"))
        {
            error = int.Parse(p_values["code"].ToString());
        }

        if (p_success)
        {
            // On success, the server reward is merged into the result's reward, and the league
            // points are overwritten when they are given.
            if (p_values != null && p_values.Count > 0 && p_values.Contains("battle_reward") && _battleResult != null)
            {
                _battleResult.m_reward = _battleResult.m_reward.Add(new Reward(p_values["battle_reward"] as System.Collections.IDictionary));

                if (p_values.Contains("active_user_league_points"))
                {
                    _battleResult.m_activeUserLeaguePoints = int.Parse(p_values["active_user_league_points"].ToString());
                }
            }

            // Clears the game id once the server has accepted it, so that a later result is not
            // sent with the same id.
            Session.GameId = null;

            TrackingAnalytics.LogTimer("Battle","Validation","Normal");
						
            if (_displayPopupResult)
            {
                // Shows the result after 1 second, but only if EndBattle asked for a popup.
                DisplayBattleResult(1f);
            }
        }
        else
        {
            // A 401 error gets neither the error popup nor the cancellation; any other failure
            // cancels the local result and shows the error popup.
            if (error != 401)
            {
                TrackingAnalytics.LogTimer("Battle","Validation","Error");

                if (_battleResult != null)
                {
                    _battleResult.Cancel();
                }

                PopupSystem.CreateAndShowPopup(Prefabs.PopupBattleResultError, BlurMode.Normal);
            }
        }
    }

    /// <summary>
    /// After an active win in a RaidPVE battle, the current battle, cast to PVEStage, is removed
    /// from the stage container.
    /// </summary>
    void UpdatePVEStage()
    {
        // PVE Raid victory
        if (Session.BattleCurrent != null && Session.State == UserState.PlayingActive && Session.BattleCurrent.GetBattleType() == BattleType.RaidPVE && _battleResult.m_status == BattleStatus.ActiveWin)
        {
            PVEStage pveStage = Session.BattleCurrent as PVEStage;
            StagesContainer.RemoveOldBattle(pveStage);
        }
    }
}
