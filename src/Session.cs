/*
 * Holds game-wide state for one launch and drives every scene change. Each Load or Start method
 * first calls Reset, then sets the user state and the current armies or replay, and finally calls
 * LoadMapAndUI, which swaps scenes inside a camera fade. Getters such as UserArmy, MapCurrent and
 * PVEStageDataCurrent read the user state and current battle, so what they return depends on which
 * transition ran last. The Net methods queue named request events and send them as one batch.
 * StagesContainer tracks stage lists and new or old battles, and saves the names of known stages
 * to a JSON file.
 */
using EVDENIX.Unity;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

/// <summary>
/// Store all generic session that needs to be persistent over the whole duration of a game launch.
/// Should be used to store :
/// - Session status
/// - Level objects
/// - Player progression / data
/// </summary>
public static class Session
{
    #region Variables
    //User state
    static UserState _state = UserState.PlayingActive;

    //Campaign Stage
    static CampaignStage _campaignCurrent = null;
    /// <summary>
    /// Every assignment publishes CampaignCurrentUpdateEvent, even when the value is the same or
    /// null.
    /// </summary>
    public static CampaignStage CampaignCurrent { get { return _campaignCurrent; } set { _campaignCurrent = value; NotificationSystem.Publish(new CampaignCurrentUpdateEvent()); } }

    //Level states
    public static IBattle BattleCurrent { get; set; }
    public static Replay m_recordCurrent = null;
    public static bool m_newConquest = false;
    /// <summary>
    /// Set true by LoadMapAndUI before the fade starts and set false inside the fade callback once
    /// both scene loads are issued.
    /// </summary>
    static bool _levelLoading = false;

    public static string GameId { get; set; }

    public static bool Practice { get; private set; }

    public static LeagueResult LeagueResult { get; set; }

    public static League LeagueCurrent { get; set; }

    public static bool WorldmapBeforeReplay { get; set; }
    /// <summary>
    /// Set only by LoadReplay and only when the replay is not a rewatch, so a rewatch keeps the map
    /// seen before the first viewing.
    /// </summary>
    public static Map MapBeforeReplay { get; private set; }

    public static Replay ReplayCurrent { get; private set; }

    public static Army OpponentArmyCurrent { get; private set; }

    public static Army PlanEdited { get; private set; }

    public static bool PVEEdition { get; set; }
    public static PVEStageData PVEEditionStage { get; set; }

    /// <summary>
    /// True from the start of LoadMapAndUI until its fade callback runs, and also while CameraFade
    /// reports it is loading.
    /// </summary>
    public static bool LevelLoading => _levelLoading || CameraFade.Loading;

    /// <summary>
    /// Picks the stage data by casting BattleCurrent to the type that matches its battle type.
    /// Returns null when there is no battle, or for any other type such as ConquestPVP or RaidPVP.
    /// </summary>
    public static PVEStageData PVEStageDataCurrent
    {
        get
        {
            PVEStageData pve = null;
            if (BattleCurrent != null)
            {
                if (BattleCurrent.GetBattleType() == BattleType.Campaign)
                {
                    pve = ((CampaignStage)BattleCurrent).Data;
                }
                else if (BattleCurrent.GetBattleType() == BattleType.ConquestPVE)
                {
                    pve = ((Outpost)BattleCurrent).PVEData;
                }
                else if (BattleCurrent.GetBattleType() == BattleType.PVEPassive || BattleCurrent.GetBattleType() == BattleType.RaidPVE)
                {
                    pve = ((PVEStage)BattleCurrent).Data;
                }
            }
            return pve;
        }
    }

    static Price _campaignBattleTax = null;
    /// <summary>
    /// Never returns null: assigning null makes the next read create a fresh empty Price.
    /// </summary>
    public static Price CampaignBattleTax
    {
        get
        {
            if (_campaignBattleTax == null)
            {
                _campaignBattleTax = new Price();
            }
            return _campaignBattleTax;
        }
        set
        {
            _campaignBattleTax = value;
        }
    }

    /// <summary>
    /// Get current session status
    /// </summary>
    public static UserState State { get { return _state; } }

    /// <summary>
    /// Get user's army from current session context
    /// </summary>
    public static Army UserArmy
    {
        // Chooses the army from the user state. EditingPassive gives the edited plan, or null if
        // none is set. PlayingPassive gives the selected plan of MapCurrent. WatchingReplay gives
        // the replay's passive army. Both active states give the user's active army. Any other
        // case returns null.
        get
        {
            Army army = null;
            if (_state == UserState.EditingPassive && PlanEdited != null)
                army = PlanEdited;
            else if (_state == UserState.PlayingPassive)
                army = UserCurrent.GetPlan(Session.MapCurrent.m_nameKey, UserCurrent.IndexPlanSelected);
            else if (_state == UserState.WatchingReplay && ReplayCurrent != null)
                army = ReplayCurrent.m_userPassiveArmy;
            else if (_state == UserState.EditingActive || _state == UserState.PlayingActive)
                army = UserCurrent.ActiveArmy;
            return army;
        }
    }

    static Map _mapCamp;
    static Map _mapCurrent;
    /// <summary>
    /// Get the data of the current level being played
    /// </summary>
    public static Map MapCurrent
    {
        // In EditingActive this returns the camp map, loaded once from Resources and cached. In
        // every other state it returns the map last passed to LoadMapAndUI. _mapCurrent is not
        // cleared on entering the camp, so LoadUserOutpost and LoadMapAndUI still compare against
        // the last outpost or battle map.
        get
        {
            if (_state == UserState.EditingActive)
            {
                if (_mapCamp == null)
                    _mapCamp = Resources.Load("Map/MapCamp") as Map;
                return _mapCamp;
            }
            else
                return _mapCurrent;
        }
    }

    public static ReplayUploadInfo ReplayUploadInfo { get; set; }
    #endregion

    #region Contents
    static List<UnitData> _allUnits = null;
    public static List<UnitData> AllUnits
    {
        get
        {
            // The cached list is the same List instance as Data.m_units, so the sort reorders
            // GlobalData's own list by m_ordering, once, on first access.
            if (_allUnits == null)
            {
                _allUnits = Data.m_units;
                _allUnits.Sort((u1, u2) => { return u1.m_ordering.CompareTo(u2.m_ordering); });
            }
            return _allUnits;
        }
    }

    /// <summary>
    /// Builds a new list on each read: heroes whose availability is not No. Heroes with a Roster
    /// stock come first, then each group is ordered by m_ordering. For example, hero A with
    /// ordering 5 and a stock sorts before hero B with ordering 1 and no stock.
    /// </summary>
    public static List<UnitData> OrderedHeroes
    {
        get
        {
            List<UnitData> units = new List<UnitData>();

            List<UnitData> allUnits = Session.AllUnits;
            for (int i = 0; i < allUnits.Count; ++i)
            {
                UnitData u = allUnits[i];
                if (u.m_isHero && u.m_availability != Availability.No)
                {
                    units.Add(u);
                }
            }

            units.Sort((u1, u2) => {
                UnitStock stock1 = Roster.GetStock(u1);
                UnitStock stock2 = Roster.GetStock(u2);
                if (stock1 == null && stock2 != null)
                {
                    return 1;
                }
                else if (stock1 != null && stock2 == null)
                {
                    return -1;
                }
                
                return u1.m_ordering.CompareTo(u2.m_ordering);
            });

            return units;
        }
    }

    static List<Map> _allMaps = null;
    public static List<Map> AllMaps
    {
        get
        {
            if (_allMaps == null)
            {
                // Only a reference to Data.m_maps is cached. ReloadAllData nulls it, so the next
                // read takes the list from Data again.
                _allMaps = Data.m_maps;
            }
            return _allMaps;
        }
    }
    #endregion

    #region Replays and events
    /// <summary>
    /// Replays of the current player
    /// </summary>
    static List<Replay> _replays = null;
    public static List<Replay> Replays
    {
        get
        {
            if (_replays == null)
            {
                _replays = new List<Replay>();
            }
            return _replays;
        }
    }

    /// <summary>
    /// Replays pages by Outpost
    /// </summary>
    static Dictionary<Map, List<Replay>> _replaysOutpost = null;
    /// <summary>
    /// One list per map, filled by AddReplay and kept newest first; Reboot drops the whole
    /// dictionary.
    /// </summary>
    public static Dictionary<Map, List<Replay>> ReplaysOutpost
    {
        get
        {
            if (_replaysOutpost == null)
            {
                _replaysOutpost = new Dictionary<Map, List<Replay>>();
            }

            return _replaysOutpost;
        }
    }

    /// <summary>
    /// EventLogs of the current player
    /// </summary>
    static List<EventLog> _eventLogs = null;
    public static List<EventLog> EventLogs
    {
        get
        {
            if (_eventLogs == null)
            {
                _eventLogs = new List<EventLog>();
            }

            return _eventLogs;
        }
    }
    #endregion

    #region Events
    /// <summary>
    /// News from all the server or the user itself
    /// </summary>
    static List<NewObject> _news = null;
    public static List<NewObject> News
    {
        get
        {
            if (_news == null)
            {
                _news = new List<NewObject>();
            }
            return _news;
        }
    }

    /// <summary>
    /// News is kept newest first by AddNew, so the index of the first item published at or before
    /// LastNewRead equals the number of newer, unread items. For example, times 30, 20, 10 with
    /// LastNewRead 20 give index 1, so one unread. If every item is newer, FindIndex returns -1 and
    /// all items count.
    /// </summary>
    public static void UpdateUnreadNews(bool p_ignorePopup = false)
    {
        int index = News.FindIndex((n) => { return n.PublishedTime <= UserCurrent.LastNewRead; });
        if (index == -1)
        {
            UnreadNews = News.Count;
        }
        else
        {
            UnreadNews = index;
        }

        NotificationSystem.Publish(new NewsUpdatedEvent { UnreadNews = UnreadNews, IgnorePopup = p_ignorePopup });
    }

    public static int UnreadNews { get; set; }
    #endregion

    public static GlobalData Data
    {
        get
        {
            // The first read also sets the screen sleep timeout to the system setting, so this
            // side effect happens once, together with loading GlobalData.
            if (_data == null)
            {
                // Use the system sleep timeout setting
                Screen.sleepTimeout = SleepTimeout.SystemSetting;

                //Load data
                _data = Resources.Load<GlobalData>("GlobalData");
            }

            return _data;
        }
    }

    static GlobalData _data = null;

    public static DebugData Debug
    {
        get
        {
            if (_debugMode == null)
            {
                _debugMode = Resources.Load<DebugData>("DebugData");
            }

            return _debugMode;
        }
    }
    static DebugData _debugMode = null;

    public static User UserCurrent
    {
        get
        {
            if (_userCurrent == null)
            {
                _userCurrent = new User();
            }
            return _userCurrent;
        }
    }
    static User _userCurrent = null;

    /// <summary>
    /// Counts as PVP for practice, for any replay, for playing a passive plan, and for conquest or
    /// raid PVP battles.
    /// </summary>
    public static bool BattleIsPVP { get { return (Practice || ReplayCurrent != null || State == UserState.PlayingPassive || ((BattleCurrent != null && (BattleCurrent.GetBattleType() == BattleType.ConquestPVP || BattleCurrent.GetBattleType() == BattleType.RaidPVP)))); } }
    /// <summary>
    /// This initializer runs when Session's static fields are first initialized, so GlobalData is
    /// loaded and the sleep timeout set at that point. _data is declared earlier in the class, so
    /// it is already null when this line reads Data.
    /// </summary>
    private static EnvironmentType _environmentType = Data.m_defaultEnvironmentType;
    public static EnvironmentType Environment { get { return _environmentType; } set { _environmentType = value; } }

    #region Set Opponent
    /// <summary>
    /// Set the opponent's army of the current level being played
    /// </summary>
    public static void SetOpponent(Army p_army)
    {
        Session.PlanEdited = null;
        Session.ReplayCurrent = null;
        Session.OpponentArmyCurrent = p_army;
    }

    public static void SetPassiveArmyCurrentlyEdited(Army p_army)
    {
        Session.PlanEdited = p_army;
        Session.ReplayCurrent = null;
        Session.OpponentArmyCurrent = null;
    }

    /// <summary>
    /// Set the replay of the current level being played
    /// </summary>
    public static void SetReplayCurrent(Replay p_replay)
    {
        Session.PlanEdited = null;
        Session.ReplayCurrent = p_replay;
        Session.OpponentArmyCurrent = null;
    }
    #endregion

    #region Replay Management
    /// <summary>
    /// Adds the replay to its map's page, creating the page on first use, and to the global list.
    /// An id already present in a list is not added again, and the existing entry is not replaced.
    /// Both lists are then sorted newest first by m_date.
    /// </summary>
    public static void AddReplay(Replay p_replay)
    {
        List<Replay> reps = null;

        if (ReplaysOutpost.ContainsKey(p_replay.m_map))
        {
            reps = ReplaysOutpost[p_replay.m_map];
        }
        else
        {
            reps = new List<Replay>();
            ReplaysOutpost[p_replay.m_map] = reps;
        }

        if (reps.Find((r) => { return r.m_id == p_replay.m_id; }) == null)
        {
            reps.Add(p_replay);
        }

        if (Replays.Find((r) => { return r.m_id == p_replay.m_id; }) == null)
        {
            Replays.Add(p_replay);
        }

        // Keep order
        reps.Sort((replayA, replayB) => { return replayB.m_date.CompareTo(replayA.m_date); });
        Replays.Sort((replayA, replayB) => { return replayB.m_date.CompareTo(replayA.m_date); });
    }

    public static void AddEventLog(EventLog p_eventLog)
    {
        EventLogs.Add(p_eventLog);
    }

    /// <summary>
    /// The newest-first sort here is what UpdateUnreadNews relies on to count unread items by
    /// index.
    /// </summary>
    public static void AddNew(NewObject p_newObject)
    {
        News.Add(p_newObject);
        News.Sort((newObjectA, newObjectB) => { return newObjectB.PublishedTime.CompareTo(newObjectA.PublishedTime); });

        UpdateUnreadNews();
    }

    public static void ClearNews()
    {
        UnreadNews = 0;  // Will be properly calculated later
        News.Clear();

        // Publishes zero without the popup flag, so listeners see the list as empty.
        NotificationSystem.Publish(new NewsUpdatedEvent { UnreadNews = UnreadNews });
    }
    #endregion

    #region Data Management
    /// <summary>
    /// Drops the cached PVE data and map list; the next read of either takes them from Data again.
    /// </summary>
    public static void ReloadAllData()
    {
        StagesContainer.ResetPVEData();
        _allMaps = null;
    }
    #endregion

    #region Login Management
    /// <summary>
    /// Reboot the app
    /// </summary>
    public static void Reboot(bool p_cleanToken = false, bool p_cleanCredentials = false, bool p_clearDiffBattles = false)
    {
        // User cleanup the credential / access token
        _userCurrent.CleanAuth(p_cleanToken, p_cleanCredentials);

        StagesContainer.ClearAllStages(p_clearDiffBattles);

        Reset();

        SequenceSystem.Reset();
        ObjectPoolManager.Clear<ObjectPoolAgent>();
        SharedContext.ClearAllContexts();

        // After this, the UserCurrent read below creates a fresh User, which receives the
        // CurrentlyLogin state.
        _userCurrent = null;
        LeagueCurrent = null;
        LeagueResult = null;
        _state = UserState.PlayingActive;
        _replays = null;
        // News and event logs are not cleared here, only the replay lists and league data.
        _replaysOutpost = null;

        UserCurrent.LoginState = LoginStatus.CurrentlyLogin;

        UnitEvolutionsContainer.m_upgradingEvolution = null;
        SceneManager.LoadScene("LoginScene", LoadSceneMode.Single);

        Session.PVEEdition = false;

        UnitsBundleManager.ClearBundles(true, true, true);

        TrackingAnalytics.StartTimer("Launch", "Total", "Sync");

        NotificationSystem.Publish(new RebootEvent());
    }
    #endregion

    #region Main
    /// <summary>
    /// Clears the unit and group registries, sequences and commands from the previous scene. Every
    /// transition calls it before it changes the state.
    /// </summary>
    private static void Reset()
    {
        Group.ClearAll();
        Unit.m_allUnits.Clear();
        Unit.m_preloaded.Clear();
        SequenceSystem.Clear();
        CommandSystem.Reset();
    }

    /// <summary>
    /// Forces the lazy loads up front, so later getter calls do not pay the first-load cost during
    /// play.
    /// </summary>
    public static void PreloadData()
    {
        SequenceSystem.PreloadSequences();
        SpriteCollection.PreloadData();
        StagesContainer.PreloadPVEData();
        _allMaps = AllMaps;
        _data = Data;
    }

    public static void LoadUserCamp()
    {
        Session.PVEEdition = false;

        // When already in the camp, only the world map overlay is hidden and no scene is loaded.
        if (_state == UserState.EditingActive)
        {
            OpenWorldmap.DisplayWorldMap(false);
        }
        else
        {
            Session.Environment = EnvironmentType.Forest;

            if (UserCurrent.TutoState == TutorialState.Done)
            {
                GoogleAnalyticsV3.instance.LogScreen("Island");
            }

            // The reset, the clearing of the armies and the switch to EditingActive all happen
            // inside the fade callback, so State keeps its old value until the callback runs.
            CameraFade.StartFadeInOut(() =>
                {
                    Reset();
                    ReplayCurrent = null;
                    OpponentArmyCurrent = null;
                    PlanEdited = null;
                    _state = UserState.EditingActive;

                    PoolSystem.Clear();
                    EditSquadSystem.PreloadPrefab();

                    AudioGlobalEmitter.PostEvent("Screen_Camp");

                    SceneManager.LoadScene("CampScene", LoadSceneMode.Single);
                    Tutorial.PlayTutorial();
                }, true, 0.2f, 0.2f);

            AudioGlobalEmitter.SetMusic("Music_Camp", false);
        }
    }

    public static void LoadUserOutpost(Map p_map)
    {
        // When already editing this outpost, the world map overlay is only hidden.
        if (State == UserState.EditingPassive && p_map == _mapCurrent)
        {
            OpenWorldmap.DisplayWorldMap(false);
        }
        else
        {
            // Uses the user's selected plan index for this map. If no plan exists there, a new
            // army with index 0 is created and appended to the map's battleplan, so the next call
            // finds it.
            int index = UserCurrent.IndexPlan(p_map);
            Battleplan bp = UserCurrent.GetBattleplan(p_map.m_nameKey);
            Army passiveArmy = UserCurrent.GetPlan(p_map.m_nameKey, index);
            if (passiveArmy == null)
            {
                passiveArmy = new Army(p_map);
                passiveArmy.m_index = 0;
                bp.m_plans.Add(passiveArmy);
            }

            LoadUserOutpost(passiveArmy);
        }
    }

    public static void LoadUserOutpost(Army p_army)
    {
        // An army with no map cannot open an outpost scene, so the game fades back to the login
        // scene instead.
        if (p_army.m_map != null)
        {
            LoadOutpostMap(p_army.m_map, p_army);
        }
        else
        {
            CameraFade.StartFadeInOut(() =>
            {
                SceneManager.LoadScene("LoginScene", LoadSceneMode.Single);
            }, false, 0.2f, 0f);
        }
    }

    /// <summary>
    /// Makes the army the edited plan in EditingPassive, so UserArmy returns it while the outpost
    /// scene is shown.
    /// </summary>
    public static void LoadOutpostMap(Map p_map, Army p_army)
    {
        Practice = false;
        Reset();
        Session.SetPassiveArmyCurrentlyEdited(p_army);
        _state = UserState.EditingPassive;

        AudioGlobalEmitter.PostEvent("Screen_Plan");

        EditSquadSystem.PreloadPrefab();
        Session.Environment = p_map.m_defaultEnvironment;

        LoadMapAndUI(p_map, "OutpostScene");

        AudioGlobalEmitter.SetMusic("Music_Camp", false);
    }

    public static void StartPVEPassive()
    {
        Practice = false;
        PVEStageData pve = PVEStageDataCurrent;
        // Runs only for passive PVE stages; otherwise nothing changes and no scene loads.
        if (pve != null && pve.m_PVEPassive)
        {
            int teamIndexer = 0;
            for (int i = 0; i < pve.m_army.m_squads.Count; i++)
            {
                var sq = pve.m_army.m_squads[i];
                sq.m_index = teamIndexer; //Required to have correct unit feedback float (respected FIFO)
                sq.m_team = TeamPlayer.Active;
                teamIndexer++;
            }

            // The stage army is stored as the opponent even though its squads were just set to the
            // Active team.
            OpponentArmyCurrent = pve.m_army;

            Reset();
            _state = UserState.PlayingPassive;

            AudioGlobalEmitter.PostEvent("Screen_Battle");
            Session.Environment = pve.m_army.m_map.m_defaultEnvironment;

            LoadMapAndUI(pve.m_army.m_map, "BattleScene");
        }
    }

    public static void LoadOpponentPVE()
    {
        Practice = false;
        PVEStageData pve = PVEStageDataCurrent;
        if (pve != null)
        {
            // Passive stages load their army on the Active team and all others on the Enemy team.
            pve.Load(pve.m_PVEPassive ? TeamPlayer.Active : TeamPlayer.Enemy);
            if (pve.m_PVEPassive)
            {
                // For passive stages the player builds a new, empty army on the stage map in the
                // outpost scene.
                Army passiveArmy = new Army(pve.m_army.m_map);

                Reset();
                Session.SetPassiveArmyCurrentlyEdited(passiveArmy);
                _state = UserState.EditingPassive;
                AudioGlobalEmitter.PostEvent("Screen_Plan");

                Session.Environment = pve.m_army.m_map.m_defaultEnvironment;

                LoadMapAndUI(pve.m_army.m_map, "OutpostScene");
            }
            else
            {
                Session.SetOpponent(pve.m_army);

                LoadOpponentPlan();
            }
        }
    }

    /// <summary>
    /// Does nothing unless an opponent army is set. Unlike the other transitions it does not set
    /// Environment, so the previous value stays.
    /// </summary>
    public static void LoadOpponentPlan()
    {
        Practice = false;
        if (OpponentArmyCurrent != null)
        {
            Reset();
            _state = UserState.PlayingActive;
            AudioGlobalEmitter.PostEvent("Screen_Battle");

            LoadMapAndUI(OpponentArmyCurrent.m_map, "BattleScene");
        }
    }

    /// <summary>
    /// Runs only when a plan is being edited. The edited plan becomes the opponent, and the user's
    /// active army is filled to play against it. Practice then makes BattleIsPVP true.
    /// </summary>
    public static void StartPractice()
    {
        if (Session.PlanEdited != null)
        {
            Reset();
            Session.Practice = true;

            FillSquadSystem.FillActiveArmy();

            _state = UserState.PlayingActive;
            // PlanEdited is not cleared here, so the edited plan and the opponent army refer to
            // the same army.
            Session.OpponentArmyCurrent = Session.PlanEdited;
            AudioGlobalEmitter.PostEvent("Screen_Battle");

            Session.Environment = Session.OpponentArmyCurrent.m_map.m_defaultEnvironment;

            LoadMapAndUI(Session.OpponentArmyCurrent.m_map, "BattleScene");
        }
    }

    public static void LoadReplay(Replay p_replay, bool p_rewatch = false)
    {
        // A rewatch keeps the map and world map flag saved on the first viewing, so the replay
        // returns to where it was first opened. In the camp, MapCurrent here is the camp map.
        if (!p_rewatch)
        {
            MapBeforeReplay = MapCurrent;
            WorldmapBeforeReplay = OpenWorldmap.WorldmapDisplayed;
        }

        Practice = false;
        // The replay is reset before it is set as current, so playback starts from its beginning.
        p_replay.Reset();
        Reset();
        _state = UserState.WatchingReplay;
        Session.SetReplayCurrent(p_replay);
        AudioGlobalEmitter.PostEvent("Screen_Battle");
        Session.Environment = ReplayCurrent.m_map.m_defaultEnvironment;

        LoadMapAndUI(ReplayCurrent.m_map, "ReplayScene");
    }

    /// <summary>
    /// The map scene is loaded in Single mode and the UI scene Additively after it. In the reverse
    /// order the Single load would unload the UI. The flag passed to the fade is true only when the
    /// map differs from the previous one.
    /// </summary>
    static void LoadMapAndUI(Map p_map, string p_ui)
    {
        _levelLoading = true;
        bool battleField = _mapCurrent != p_map;
        _mapCurrent = p_map;

        CameraFade.StartFadeInOut(() =>
        {
            SceneManager.LoadScene(p_map.m_nameKey, LoadSceneMode.Single);

            SceneManager.LoadScene(p_ui, LoadSceneMode.Additive);

            _levelLoading = false;
        }, battleField, 0.2f, 0f);
    }
    #endregion

    #region Net
    /// <summary>
    /// Sends nothing until the tutorial is done, and only in the two editing states. The callback
    /// is attached to league_get, so it receives the league data.
    /// </summary>
    public static void SyncLeague(System.Action<IDictionary, bool> p_delegate = null)
    {
        if (UserCurrent.TutoState == TutorialState.Done)
        {
            if (State == UserState.EditingActive || State == UserState.EditingPassive)
            {
                RequestManager.BatchEvent("league_status", null, null);
                RequestManager.BatchEvent("user_money_get", null, null);
                RequestManager.BatchEvent("league_get", null, p_delegate);
                RequestManager.BatchSend();
            }
        }
    }

    /// <summary>
    /// Same guards as SyncLeague, but the callback is on league_status and the league itself is not
    /// fetched.
    /// </summary>
    public static void RefreshLeague(System.Action<IDictionary, bool> p_delegate = null)
    {
        if (UserCurrent.TutoState == TutorialState.Done)
        {
            if (State == UserState.EditingActive || State == UserState.EditingPassive)
            {
                RequestManager.BatchEvent("league_status", null, p_delegate);
                RequestManager.BatchEvent("user_money_get", null, null);
                RequestManager.BatchSend();
            }
        }
    }

    /// <summary>
    /// With no map this asks for the overall replay status. With a map it requests that outpost's
    /// replays only when the map is not in the user's replay flags.
    /// </summary>
    public static void RefreshReport(Map p_map = null)
    {
        if (p_map == null)
        {
            RequestManager.BatchEvent("replays_status", null, null);
            RequestManager.BatchSend();
        }
        else
        {
            if (!UserCurrent.m_replayFlags.Contains(p_map))
            {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("outpost_name_key", p_map.m_nameKey);

                RequestManager.BatchEvent("replays_outpost_get", args, null);
                RequestManager.BatchSend();
            }
        }
    }

    public static void RefreshWorldmap()
    {
        if (UserCurrent.TutoState == TutorialState.Done)
        {
            RequestManager.BatchEvent("world_map_refresh", null, null);
            RequestManager.BatchSend();
        }
    }

    public static void RefreshBank()
    {
        RequestManager.BatchEvent("user_money_get", null, null);
        RequestManager.BatchSend();
    }

    public static void SyncLastReport()
    {
        RequestManager.BatchEvent("replays_get", null, null);
        RequestManager.BatchEvent("event_log_get", null, null);
        RequestManager.BatchEvent("user_money_get", null, null);
        RequestManager.BatchSend();
    }

    public static void SyncWorldmap()
    {
        if (UserCurrent.TutoState == TutorialState.Done)
        {
            RequestManager.BatchEvent("world_map_refresh", null, null);
            RequestManager.BatchEvent("world_map_get", null, null);
            RequestManager.BatchSend();
        }
    }

    /// <summary>
    /// The callback fires for the nickname update, and the league is fetched again in the same
    /// batch.
    /// </summary>
    public static void EditName(System.Action<IDictionary, bool> p_delegate, string p_name)
    {
        Dictionary<string, object> args = new Dictionary<string, object>();
        args.Add("nick", p_name);

        RequestManager.BatchEvent("user_update", args, p_delegate);
        RequestManager.BatchEvent("league_get", null, null);
        RequestManager.BatchSend();
    }
    #endregion
}

/// <summary>
/// Keeps the PVE, PVP and outpost stage lists and the new and old battle lists. The names and
/// location indices of the PVE and PVP stages are saved to a JSON file, so stages already seen can
/// be removed from the new list on a later run.
/// </summary>
public static class StagesContainer
{
    const string PVEStagesKey = "pve";
    const string PVPStagesKey = "pvp";
    /// <summary>
    /// Built once when the class is first initialized.
    /// </summary>
    public static string DataPath = PathManager.PersistentDataPath + "sd.dat";

    /// <summary>
    /// Creates both lists before any member is used, so IsNew, IsOld and LoadLocalData can use them
    /// right away.
    /// </summary>
    static StagesContainer()
    {
        NewBattles = new List<IBattle>();
        OldBattles = new List<IBattle>();
    }

    public static List<IBattle> NewBattles { get; set; }
    public static List<IBattle> OldBattles { get; set; }

    static List<PVEStage> _PVEStages;
    public static List<PVEStage> PVEStages
    {
        get
        {
            if (_PVEStages == null)
            {
                _PVEStages = new List<PVEStage>();
            }
            return _PVEStages;
        }
    }
    static List<PVPStage> _PVPStages;
    public static List<PVPStage> PVPStages
    {
        get
        {
            if (_PVPStages == null)
            {
                _PVPStages = new List<PVPStage>();
            }
            return _PVPStages;
        }
    }
    static List<Outpost> _outposts;
    public static List<Outpost> Outposts
    {
        get
        {
            if (_outposts == null)
            {
                _outposts = new List<Outpost>();
            }
            return _outposts;
        }
    }
    static List<PVEStageData> _PVEData;
    public static List<PVEStageData> PVEData
    {
        get
        {
            if (_PVEData == null)
            {
                // Caches a reference to Data.m_PVE; ResetPVEData nulls it, so the next read takes
                // it from Data again.
                _PVEData = Session.Data.m_PVE;
            }

            return _PVEData;
        }
    }
    public static void PreloadPVEData()
    {
        _PVEData = PVEData;
    }

    /// <summary>
    /// If the file is missing or its JSON is not an object, nothing changes. Each saved stage
    /// removes its match from NewBattles, so the stage lists must be filled before this call for
    /// any match to be found.
    /// </summary>
    public static void LoadLocalData()
    {
        if (File.Exists(DataPath))
        {
            string json = File.ReadAllText(DataPath);

            IDictionary dataDic = Json.Deserialize(json) as IDictionary;

            if (dataDic != null)
            {
                LoadLocalData(dataDic, PVEStagesKey, PVEStages);
                LoadLocalData(dataDic, PVPStagesKey, PVPStages);
            }
        }
    }

    static void LoadLocalData(IDictionary p_dic, string p_key, IList p_stages)
    {
        if (p_dic.Contains(p_key))
        {
            IList stages = p_dic[p_key] as IList;
            if (stages != null)
            {
                for (int i = 0; i < stages.Count; i++)
                {
                    IDictionary stageRaw = stages[i] as IDictionary;

                    if (stageRaw != null)
                    {
                        string stageName = stageRaw["name_key"].ToString();
                        int locationIndex = int.Parse(stageRaw["location_index"].ToString());

                        for (int j = 0; j < p_stages.Count; j++)
                        {
                            IBattle battle = p_stages[j] as IBattle;

                            // A saved entry matches only when both the location index and the name
                            // are the same. For example, a saved name with location 3 does not
                            // match the same stage at location 4.
                            if (battle.LocationIndex == locationIndex && battle.GetName() == stageName)
                            {
                                NewBattles.Remove(battle);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The file is rewritten from the current PVE and PVP lists. A list with no stages adds no key,
    /// so with both lists empty the file holds an empty JSON object.
    /// </summary>
    public static void SaveLocalData()
    {
        if (File.Exists(DataPath))
        {
            File.Delete(DataPath);
        }

        Dictionary<string, List<Dictionary<string, object>>> dataDic = new Dictionary<string, List<Dictionary<string, object>>>();
        SaveLocalData(dataDic, PVEStagesKey, PVEStages);
        SaveLocalData(dataDic, PVPStagesKey, PVPStages);

        string s = Json.Serialize(dataDic);

        File.WriteAllText(DataPath, s);
    }

    static void SaveLocalData(IDictionary p_dic, string p_key, IList p_stages)
    {
        if (p_stages.Count > 0)
        {
            List<Dictionary<string, object>> stages = new List<Dictionary<string, object>>();

            for (int i = 0; i < p_stages.Count; i++)
            {
                IBattle battle = p_stages[i] as IBattle;
                stages.Add(new Dictionary<string, object>()
                {
                    { "name_key", battle.GetName() },
                    { "location_index", battle.LocationIndex },
                });
            }

            p_dic.Add(p_key, stages);
        }
    }

    public static void ResetPVEData()
    {
        _PVEData = null;
    }

    /// <summary>
    /// When asked, the new and old lists are cleared too. The stage lists are emptied first, so the
    /// file saved by ClearDiffBattles lists no stages.
    /// </summary>
    public static void ClearAllStages(bool p_clearDiffBattles)
    {
        Debug.Log("Clear");

        PVPStages.Clear();
        PVEStages.Clear();
        Outposts.Clear();
        if (p_clearDiffBattles)
        {
            ClearDiffBattles();
        }
    }

    public static void ClearDiffBattles()
    {
        NewBattles.Clear();
        OldBattles.Clear();
        SaveLocalData();
    }

    /// <summary>
    /// A PVE or PVP stage is also added to its typed list. Any other battle type is only recorded
    /// as new.
    /// </summary>
    public static void AddNewBattle(IBattle p_battle)
    {
        if (p_battle as PVEStage != null)
        {
            PVEStages.Add(p_battle as PVEStage);
        }
        else if (p_battle as PVPStage != null)
        {
            PVPStages.Add(p_battle as PVPStage);
        }

        NewBattles.Add(p_battle);
    }

    /// <summary>
    /// A PVE or PVP stage is removed from its typed list. Every battle passed in is recorded as
    /// old, whatever its type.
    /// </summary>
    public static void RemoveOldBattle(IBattle p_battle)
    {
        if (p_battle as PVEStage != null)
        {
            PVEStages.Remove(p_battle as PVEStage);
        }
        else if (p_battle as PVPStage != null)
        {
            PVPStages.Remove(p_battle as PVPStage);
        }

        OldBattles.Add(p_battle);
    }

    /// <summary>
    /// Membership uses the list's default equality on the battle object, not the name and location
    /// match used by LoadLocalData.
    /// </summary>
    public static bool IsNew(IBattle p_battle)
    {
        return NewBattles.Contains(p_battle);
    }

    public static bool IsOld(IBattle p_battle)
    {
        return OldBattles.Contains(p_battle);
    }
}
