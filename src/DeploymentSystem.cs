/*
 * Places units and squads in the scene for the current session state: editing the attack or
 * defense plan, playing either side of a battle, or watching a replay. One instance registers
 * itself in Awake and backs every static member. Awake records the landing geometry and the
 * original slot poses. Start then shows or hides the opponent and active slots, rearranges slots
 * through the matching table, and loads the relevant armies into their holders. LoadArmy links
 * active squads to UnitHolders, which later answer the deployment-position lookups, and
 * GenerateUnit spawns units at camps or squads. Update plays at most one focus sequence, using the
 * key InitCamps chose.
 */
using EVDENIX.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeploymentSystem : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; every static member dereferences it, so they can only be used after this
    /// component has awoken.
    /// </summary>
    private static DeploymentSystem _instance;

    /// <summary>
    /// Parent of the passive-side slots; its OpenNewSquad descendants, inactive ones included, are
    /// indexed by squad index in Position, HasSquadLocation, LoadArmy and the defense-plan seeding
    /// in Start.
    /// </summary>
    [SerializeField] public Transform m_squadPassiveLocation;
    /// <summary>
    /// Children are the active side's slots while editing the attack plan; child i hosts squad
    /// index i and is shown only when i is below the unlocked turtle count.
    /// </summary>
    [SerializeField] public Transform m_squadActiveLocation;
    /// <summary>
    /// Children are the opponent landing slots. The last two define the beach line, and during an
    /// attack these slots also host the active squads by index.
    /// </summary>
    [SerializeField] public Transform m_squadOpponentLocation;
    /// <summary>
    /// Second parent for the TurtleLanding objects; SwitchTurtlePos moves turtles between its
    /// children and the opponent slots, index for index.
    /// </summary>
    [SerializeField] public Transform m_squadOpponentPreBattleLocation;
    [SerializeField] public Transform m_campsRoot;
    /// <summary>
    /// When assigned, training units spawn here instead of at their camp's training spot.
    /// </summary>
    [SerializeField] public Transform m_unitGenerator;
    /// <summary>
    /// Start shows the obstacle only in the EditingPassive state and hides it in every other state.
    /// </summary>
    [Tooltip("Obstacle to obstruct the middle of the beach during defense battle")]
    [SerializeField] public GameObject m_beachObstacle;

    /// <summary>
    /// UnitHolders that LoadArmy linked to active squads; only ever appended to, and searched by
    /// unit id in the two deployment-position lookups.
    /// </summary>
    private List<UnitHolder> m_holderList = new List<UnitHolder>();
    /// <summary>
    /// Local position, rotation and landing point of each slot child, captured in Awake in original
    /// child order so SetPosition can copy them onto other children. Landing points are only
    /// captured when editing the attack plan.
    /// </summary>
    private List<UnityEngine.Vector3> _turtlesInitialPosition = new List<UnityEngine.Vector3>();
    private List<UnityEngine.Vector3> _turtlesInitialRotation = new List<UnityEngine.Vector3>();
    private List<UnityEngine.Transform> _turtlesLandingPoint = new List<UnityEngine.Transform>();
    /// <summary>
    /// Row r covers r+1 occupied slots: InitActiveLocations gives destination child d the captured
    /// pose of slot _turtleMatching[r, d]. For three squads, row 2 gives destinations 0, 1 and 2
    /// the poses of slots 1, 0 and 2. The -1 entries lie past each row's count and are never read.
    /// </summary>
    private int[,] _turtleMatching = new int[6, 6] 
    {
        {0,-1,-1,-1,-1,-1},
        {1, 0,-1,-1,-1,-1},
        {1, 0, 2,-1,-1,-1},
        {3, 1, 0, 2,-1,-1},
        {3, 1, 0, 2, 4,-1},
        {5, 3, 1, 0, 2, 4},
    };

    /// <summary>
    /// Last two opponent slot positions, their midpoint and a unit vector perpendicular to the line
    /// between them, all set by GetPrelandingPos and used by PrepareForLanding and the gizmos.
    /// </summary>
    private Vector3 _turtle1;
    private Vector3 _turtle2;
    private Vector3 _beachPos;
    private Vector3 _seaDirection;
    
    private MapBounds _boundary;
    
    /// <summary>
    /// Count of opponent slots that matched a squad in InitOpponentLocations; during an attack it
    /// replaces the unlocked turtle count when slots are rearranged.
    /// </summary>
    private int _squadCount = 0;
    /// <summary>
    /// Camera focus key for the pending new-building sequence; InitCamps sets it and Update clears
    /// it to null once the sequence is played.
    /// </summary>
    private string _newCampAnimation = null;

    /// <summary>
    /// Set at the end of Start, or at the end of LoadActiveArmy when editing the attack plan; until
    /// then the squad path of GenerateUnit places units directly at their squad.
    /// </summary>
    private bool _init = false;

    /// <summary>
    /// Filled lazily by the two properties below and kept for this instance's lifetime; once
    /// non-null they are not read from Session again.
    /// </summary>
    private Army _armyActive = null;
    private Army _armyPassive = null;

    /************************************ Properties ***************/
    public static bool Init
    {
        // False until an instance has awoken and finished its state-specific loading.
        get { return _instance != null && _instance._init; }
    }

    public static Army ArmyActive
    {
        get
        {
            // Replays use the recorded attacker, attacking or editing the attack uses the user's
            // active army, and defending uses the opponent's army. In any other state it stays
            // null and is looked up again on the next read.
            if(_instance._armyActive == null)
            {
                if (Session.State == UserState.WatchingReplay)
                {
                    _instance._armyActive = Session.ReplayCurrent.m_userActiveArmy;
                }
                else if (Session.State == UserState.PlayingActive || Session.State == UserState.EditingActive)
                {
                    _instance._armyActive = Session.UserCurrent.ActiveArmy;
                }
                else if(Session.State == UserState.PlayingPassive || Session.State == UserState.EditingPassive)
                {
                    _instance._armyActive = Session.OpponentArmyCurrent;
                }
            }
            return _instance._armyActive;
        }
    }
    
    public static Army ArmyPassive
    {
        get
        {
            // Replays use the recorded defender, attacking uses the opponent, editing the defense
            // uses the edited plan, and defending uses the user's army. Editing the attack leaves
            // it null, so each read re-enters this branch.
            if (_instance._armyPassive == null)
            {
                if(Session.State == UserState.WatchingReplay)
                {
                    _instance._armyPassive = Session.ReplayCurrent.m_userPassiveArmy;
                }
                else if (Session.State == UserState.PlayingActive)
                {
                    _instance._armyPassive = Session.OpponentArmyCurrent;
                }
                else if (Session.State == UserState.EditingActive)
                {
                    _instance._armyPassive = null;
                }
                else if (Session.State == UserState.EditingPassive)
                {
                    _instance._armyPassive = Session.PlanEdited;
                }
                else if (Session.State == UserState.PlayingPassive)
                {
                    _instance._armyPassive = Session.UserArmy;
                }
            }
            return _instance._armyPassive;
        }
    }

    /************************************ Public API Spawn troop ***************/
    public static Unit GenerateUnit(UnitData p_data, TeamPlayer p_team, Squad p_squad, bool p_training, bool p_mounted = false)
    {
        // With a squad, the unit is created for the squad's team. Without a squad it is attached
        // to its camp, and with neither a squad nor a camp, null is returned. At the end, non-hero
        // training units get the Training flag.
        Unit unit = null;
        SpotCollection p_camp = SpotCollection.SpotCollectionForUnit(p_data);
        if (p_squad != null)
        {
            // The army's modifiers for this unit type are added to the shared bundle for that
            // type; the second argument is true when the team differs from the current user's.
            Army army = p_team == TeamPlayer.Active ? ArmyActive : ArmyPassive;
            if (army.m_modifiers.ContainsKey(p_data.m_nameKey))
            {
                VariableBundle unitBundle = UnitsBundleManager.GetUnitBundle(p_data.m_nameKey, p_team != Session.UserCurrent.Team);
                unitBundle.AddMutagens(army.m_modifiers[p_data.m_nameKey]);
            }

            // After initialisation, a unit whose camp has a building spot starts there and gets a
            // one-point path to its squad. During the initial load it is placed directly on the
            // squad.
            if (p_camp != null && p_camp.SpotBuilding != null && _instance._init)
            {
                unit = new Unit(p_data, p_camp.SpotBuilding.position, p_squad.m_team, false, p_mounted);
                unit.m_move.SetPath(new List<Vector3>{p_squad.Position});
            }
            else
            {
                unit = new Unit(p_data, p_squad.Position, p_squad.m_team, false, p_mounted);
            }
        }
        else if (p_camp != null)
        {
            // Units spawn at the camp root by default. Training units use m_unitGenerator instead,
            // or the camp's training spot if no generator is assigned.
            Vector3 correctedPos = p_camp.transform.position;

            if(p_training)
            {
                CampSpot trainingSpot = p_camp.SpotTraining;

                if (_instance.m_unitGenerator != null)
                {
                    correctedPos = _instance.m_unitGenerator.position;
                }
                else if (trainingSpot != null)
                {
                    correctedPos = trainingSpot.transform.position;
                }
            }

            // Non-training units are only created when the camp has a free spot or no building
            // spot, so a full camp yields null.
            if (p_training || p_camp.HasEmptySpot() || p_camp.SpotBuilding == null)
            {
                unit = new Unit(p_data, correctedPos, p_team, p_training, p_mounted);

                // LinkToSpot returns the spot position; only non-training heroes are moved onto it
                // immediately.
                Vector3 linked = p_camp.LinkToSpot(unit, p_training);

                if (!p_training && unit.m_unitData.m_isHero)
                {
                    unit.m_move.SetPosition(linked);
                }
            }
        }
        
        if (unit != null && !unit.m_unitData.m_isHero && p_training)
        {
            unit.AddFlag(UnitFlag.Training);
        }
        return unit;
    }

    /************************************ API Event Handling ***************/
    public void HandleEvent(BuyHeroEvent p_event)
    {
        // A purchased hero spawns only while editing the attack plan. It goes through the training
        // path, so it appears at the generator or training spot, and as a hero it gets no Training
        // flag.
        if (Session.State == UserState.EditingActive)
        {
            GenerateUnit(p_event.m_unit, TeamPlayer.Active, null, true);
            Tutorial.DisplayHeroTalk(p_event.m_unit, LanguageManager.GetStringForKey(p_event.m_unit.m_nameKey + ".recruit"));
        }
    }

    public void HandleEvent(BattleStartEvent p_event)
    {
        // The attacker's ships make a normal landing; every other state lands them directly.
        if (Session.State == UserState.PlayingActive)
        {
            GetTurtles(LandingType.NormalLanding);
        }
        else
        {
            GetTurtles(LandingType.DirectLanding);
        }
    }
    
    public static void SwitchTurtleToBeach(bool p_enable)
    {
        // Static access to the instance: true moves turtles into the opponent slots, and false
        // moves them back to the pre-battle slots.
        _instance.SwitchTurtlePos(p_enable);  
    }
    
    public static void PreLanding(LandingType p_landingType)
    {
        // Static access to the instance for starting a landing of the given type.
        _instance.GetTurtles(p_landingType);
    }
    
    public void GetTurtles(LandingType p_landingType)
    {
        // In each opponent slot, the first TurtleLanding child is told to land if a
        // TurtleAnimation sits on the same object; other slots are skipped.
        if (m_squadOpponentLocation != null)
        {
            for (int i = 0; i < m_squadOpponentLocation.childCount; i++)
            {
                UnityEngine.Transform container = m_squadOpponentLocation.GetChild(i);

                TurtleLanding turtle = container.GetComponentInChildren<TurtleLanding>();
                if (turtle != null)
                {
                    TurtleAnimation animation = turtle.transform.GetComponent<TurtleAnimation>();
                    if (animation != null)
                    {
                        animation.Land(p_landingType);      
                    }
                }
            }
        }
    }

    /************************************ Unity API ***************/

    private void Awake()
    {
        // Registers the instance and clears the ready flag before anything can read Init.
        _instance = this;
        _init = false;

        UnityEngine.Transform p_squadLocation = null;
        // Needed later by PrepareForLanding for its camera transforms.
        _boundary = FindObjectOfType<MapBounds>();
        // Runs before Start rearranges any slots, so the beach line uses the slot positions as
        // placed in the scene.
        GetPrelandingPos();

        // While editing the attack plan, every active slot child needs a UnitHolder; its landing
        // point is recorded under the slot's original index.
        if (m_squadActiveLocation != null && Session.State == UserState.EditingActive)
        {
            p_squadLocation = m_squadActiveLocation;

            for (int i = 0; i < p_squadLocation.childCount; i++)
            {
                UnityEngine.Transform child = p_squadLocation.GetChild(i);
                _turtlesLandingPoint.Add(child.GetComponent<UnitHolder>().m_rootLanding);
            }
        }

        // While attacking, the opponent slots are the ones rearranged, so their poses are
        // captured; no landing points are captured for them.
        if (m_squadOpponentLocation != null && Session.State == UserState.PlayingActive)
        {
            p_squadLocation = m_squadOpponentLocation;
        }

        // Poses are recorded in child order, so list positions are the origin indices that
        // _turtleMatching refers to.
        if (p_squadLocation != null)
        {
            for (int i = 0; i < p_squadLocation.childCount; i++)
            {
                UnityEngine.Transform child = p_squadLocation.GetChild(i);

                _turtlesInitialPosition.Add(child.localPosition);
                _turtlesInitialRotation.Add(child.localEulerAngles);
            }
        }
    }

    public void HandleEvent(SquadEditionEvent p_event)
    {
        // Any squad edit refreshes slot indices for both sides.
        UpdateSquadLocations();
    }
    
    private void Start()
    {
        AudioGlobalEmitter.StartAmbiance();

        // Hidden outside EditingPassive because SetActive receives false in every other state.
        if (m_beachObstacle != null)
        {
            m_beachObstacle.SetActive(Session.State == UserState.EditingPassive);
        }

        NotificationSystem.Subscribe(this);

        // Order matters: InitOpponentLocations shows the opponent slots and counts them in
        // _squadCount, which InitActiveLocations then reads while attacking.
        InitCamps();
        InitOpponentLocations();
        InitActiveLocations();

        UnitsBundleManager.ClearBundles(false, true, true);

        // Each battle-like state loads its armies and then places the opponent camera anchor for
        // the landing.
        if (Session.State == UserState.WatchingReplay)
        {
            LoadArmy(Session.ReplayCurrent.m_userActiveArmy);
            LoadArmy(Session.ReplayCurrent.m_userPassiveArmy);
            PrepareForLanding();
        }
        else if (Session.State == UserState.PlayingActive)
        {
            LoadArmy(Session.UserCurrent.ActiveArmy);
            PrepareForLanding();
        }
        else if (Session.State == UserState.PlayingPassive)
        {
            LoadArmy(Session.UserArmy);
            PrepareForLanding();
        }
        else if (Session.State == UserState.EditingActive)
        {
            // In case the scene is loaded after the user has been loaded (after login)
            // Let a frame pass and only then generate the active units and load the active army
            StartCoroutine(LoadActiveArmy());
        }
        else if (Session.State == UserState.EditingPassive)
        {
            // An empty defense plan is seeded from the active army when a new conquest starts or
            // the tutorial is unfinished. Each active squad that has a passive slot gets a passive
            // copy with the same hero, index and unit type, placed at that slot.
            if (Session.PlanEdited.m_squads.Count == 0)
            {
                if (Session.m_newConquest || Session.UserCurrent.TutoState != TutorialState.Done)
                {
                    Army active = Session.UserCurrent.ActiveArmy;

                    int maxSquad = 0;
                    if (_instance.m_squadPassiveLocation != null)
                    {
                        OpenNewSquad[] squads = _instance.m_squadPassiveLocation.GetComponentsInChildren<OpenNewSquad>(true);
                        maxSquad = squads.Length;
                    }

                    for (int i = 0; i < active.m_squads.Count; ++i)
                    {
                        Squad active_squad = active.m_squads[i];
                        // With 4 passive slots, maxSquad is 4 and copying stops at the first squad
                        // whose index is 3 or more. Because the loop breaks instead of skipping,
                        // later squads in the list are not copied either.
                        if (active_squad.m_index >= maxSquad - 1)   //Prevent overflow
                        {
                            break;
                        }

                        if (HasSquadLocation(active_squad.m_index, false, false))
                        {
                            Squad passive_squad = new Squad(Session.PlanEdited);
                            passive_squad.m_hero = active_squad.m_hero;
                            passive_squad.m_index = active_squad.m_index;
                            passive_squad.m_team = TeamPlayer.Passive;
                            passive_squad.m_units.Clear();
                            passive_squad.Fill(active_squad.UnitType, false);		//For random command camp
                            passive_squad.UnitType = active_squad.UnitType;			//For random command camp

                            Session.PlanEdited.m_squads.Add(passive_squad);

                            // Resolves the world position of the passive slot with the same index.
                            Vector3 position = Position(active_squad.m_index, TeamPlayer.Passive);
                            passive_squad.SetDeployPosition(position, true, false);
                        }
                    }

                    // Sort by index
                    Session.PlanEdited.SortSquads();
                }
            }

            // Clear container for the next plan (if we start a new battle for example)
            Session.m_newConquest = false;

            // Opponent slots are hidden while editing the defense, so m_squadOpponentLocation has
            // to be assigned in this scene.
            _instance.m_squadOpponentLocation.gameObject.SetActive(false);

            if (_instance.m_squadOpponentPreBattleLocation != null)
            {
                _instance.m_squadOpponentPreBattleLocation.gameObject.SetActive(false);
            }

            LoadArmy(Session.PlanEdited);
        }

        UpdateSquadLocations();

        // EditingActive sets the flag at the end of LoadActiveArmy, a frame later.
        if (Session.State != UserState.EditingActive)
        {
            _init = true;
        }
    }
    
    private void OnDestroy()
    {
        // Stops LoadActiveArmy if the object is destroyed before that coroutine finishes.
        StopAllCoroutines();
    }

    /************************************ Class implementation ***************/
    private void PrepareForLanding()
    {
        // The (0,20,-20) offset is removed from the camera position to get its ground target. The
        // sea direction is flipped if it points back from the beach toward that target. The
        // opponent camera anchor is then placed 30 units out to sea from the beach, with the
        // offset added back.
        if (Vector3.Dot((_beachPos - (_boundary.m_cameraPos.position - new Vector3(0, 20f, -20f))).normalized, _seaDirection) < 0)
        {
            _seaDirection = -_seaDirection;
        }

        _boundary.m_cameraPosOpponent.position = _beachPos + _seaDirection * 30f + new Vector3(0, 20f, -20f);

        // The bounds are refreshed after the anchor moves; a CameraPan has to exist in the scene.
        CameraPan cameraPan = FindObjectOfType<CameraPan>();
        cameraPan.UpdateMapBounds();

        Camera.main.orthographicSize = 12f;
    }

    private void GetPrelandingPos()
    {
        if (m_squadOpponentLocation != null)
        {
            // Needs at least two opponent slots, because the last two define the beach line.
            _turtle1 = m_squadOpponentLocation.GetChild(m_squadOpponentLocation.childCount - 2).position;
            _turtle2 = m_squadOpponentLocation.GetChild(m_squadOpponentLocation.childCount - 1).position;

            // Where landing ship will start to be visible
            _beachPos = (_turtle1 + _turtle2) / 2f;

                // On determine seaDirection avec Turtle1 & Turtle2
            Vector3 differenceT1t2 = Vector3.Normalize(_turtle1 - _turtle2);
            // Rotates the normalised difference a quarter turn about Y: a difference of (1,0,0)
            // gives (0,0,1).
            _seaDirection = new Vector3(-differenceT1t2.z, differenceT1t2.y, differenceT1t2.x).normalized;

            // An odd slot count reverses the direction; PrepareForLanding may reverse it again
            // based on the camera.
            if (m_squadOpponentLocation.childCount % 2 != 0)
            {
                _seaDirection = -_seaDirection;
            }
        }
    }

    /// <summary>
    /// Waits one frame, then spawns the roster, loads the user's active army and sets the ready
    /// flag, so Init stays false until this coroutine finishes.
    /// </summary>
    private IEnumerator LoadActiveArmy()
    {
        // Yield to give a chance to the other scripts to subscribe to the user event
        yield return new WaitForEndOfFrame();

        // Done after the frame passes to give the current UnitHolders a chance to be destroyed
        for (int j = 0; j < Session.UserCurrent.UnitRoster.Stocks.Count; j++)
        {
            // Each stock spawns one idle unit per unit in stock, plus one training unit if
            // production is under way.
            UnitStock unitStock = Session.UserCurrent.UnitRoster.Stocks[j];
            for (int i = 0; i < unitStock.Number; i++)
            {
                GenerateUnit(unitStock.UnitData, Session.UserCurrent.Team, null, false);
            }

            if (unitStock.UnitInProduction)
            {
                GenerateUnit(unitStock.UnitData, Session.UserCurrent.Team, null, true);
            }
        }

        LoadArmy(Session.UserCurrent.ActiveArmy);

        _init = true;
    }

    private void Update()
    {
        // The sequence plays only while editing the attack plan with the world map closed and a
        // sequence asset configured. Clearing the key afterwards keeps it from playing again.
        if (Session.State == UserState.EditingActive
            && !string.IsNullOrEmpty(_newCampAnimation)
            && Session.Data.m_sequenceNewCamp != null
            && !OpenWorldmap.WorldmapDisplayed)
        {
            // Prepare the sequence with all the data it needs
            Dictionary<string, object> variables = new Dictionary<string, object>
            {
                { "cameraFocus", _newCampAnimation }
            };

            SequenceSystem.PlaySequence(Session.Data.m_sequenceNewCamp, variables, this, transform);

            _newCampAnimation = null;
        }
    }

    /// <summary>
    /// Chooses at most one focus key, checked in order: the first unlocked unit without a built
    /// camp, the forge, a missing storage, a missing mine, and then the next turtle. Each later
    /// check runs only if no key has been set yet.
    /// </summary>
    private void InitCamps()
    {
        // This forces a camp display to be equipped with all its parts
        // It helps to know sizes for animations : camps scale, smoke sizes...
        foreach (BuildingDisplay display in FindObjectsOfType<BuildingDisplay>())
        {
            display.UpdateDisplay(false);
        }

        // We execute the first camp animation we find
        for (int i = 0; i < Session.Data.m_campDataBase.m_unitCamps.Count; i++)
        {
            var campData = Session.Data.m_campDataBase.m_unitCamps[i];

            // A camp counts as new when its unit is unlocked but the user owns no camp with this
            // data.
            if (Session.UserCurrent.m_unlockedUnits.Contains(campData.m_unit)
                && Session.UserCurrent.m_camps.Find(c => c.Data == campData) == null)
            {
                _newCampAnimation = "focus_" + campData.m_unit.m_nameKey;
                break;
            }
        }

        // If there was no camps to play, check for the storages and mines
        if (string.IsNullOrEmpty(_newCampAnimation))
        {
            bool storagesUnlocked = Session.UserCurrent.BuildingsUnlocked.Exists(b => b == "forge");
            
            // If the forge should be unlocked but isn't
            if (!Session.UserCurrent.m_tutorialCompleted.Contains("forge") && storagesUnlocked)
            {
                _newCampAnimation = "focus_forge";
            }
        }

        // If there were no new camps, we look for new storages
        if (string.IsNullOrEmpty(_newCampAnimation))
        {
            foreach (CurrencyType currencyType in Enum.GetValues(typeof(CurrencyType)))
            {
                List<Storage> userType = Session.UserCurrent.m_storages.FindAll(s => s.Data.m_currency == currencyType);
                // An unlocked entry is the lowercased "storage." plus the currency name. If more
                // are unlocked than built, the next storage number is focused: with one gold
                // storage built, Clamp(2,1,3) gives focus_gold_storage_02, and any count of two or
                // more gives 03.
                List<string> unlockedType = Session.UserCurrent.BuildingsUnlocked.FindAll(b => b == ("storage." + currencyType).ToLower());

                if (unlockedType.Count > userType.Count)
                {
                    switch (currencyType)
                    {
                        case CurrencyType.Freemium1:
                            _newCampAnimation = "focus_gold_storage_0" + Mathf.Clamp(userType.Count + 1, 1, 3);
                            break;
                        case CurrencyType.Freemium2:
                            _newCampAnimation = "focus_pearl_storage_0" + Mathf.Clamp(userType.Count + 1, 1, 3);
                            break;
                        case CurrencyType.Freemium3:
                            _newCampAnimation = "focus_salt_storage_0" + Mathf.Clamp(userType.Count + 1, 1, 3);
                            break;
                    }
                    break;
                }
            }
        }

        // If there were no new camps and no new storages, we look for new mines
        if (string.IsNullOrEmpty(_newCampAnimation))
        {
            foreach (CurrencyType currencyType in Enum.GetValues(typeof(CurrencyType)))
            {
                List<Mine> userType = Session.UserCurrent.m_mines.FindAll(s => s.Data.m_currency == currencyType);
                // Uses the same shortfall test for mines. Only gold mines get a clamped number;
                // the other two currencies each map to one fixed key.
                List<string> unlockedType = Session.UserCurrent.BuildingsUnlocked.FindAll(b => b == ("mine." + currencyType).ToLower());

                if (unlockedType.Count > userType.Count)
                {
                    switch (currencyType)
                    {
                        case CurrencyType.Freemium1:
                            _newCampAnimation = "focus_gold_mine_0" + Mathf.Clamp(userType.Count + 1, 1, 3);
                            break;
                        case CurrencyType.Freemium2:
                            _newCampAnimation = "focus_pearl_farm";
                            break;
                        case CurrencyType.Freemium3:
                            _newCampAnimation = "focus_salt_factory";
                            break;
                    }
                    break;
                }
            }
        }

        // Needs fewer squads than unlocked turtles and at least as many heroes as unlocked
        // turtles; with 2 squads the key becomes focus_turtle_03.
        if (string.IsNullOrEmpty(_newCampAnimation)
            && Session.UserCurrent.ActiveArmy.m_squads.Count < Session.UserCurrent.NbTurtleUnlocked
            && Session.UserCurrent.UnitRoster.Heroes().Count >= Session.UserCurrent.NbTurtleUnlocked)
        {
            _newCampAnimation = "focus_turtle_0" + (Session.UserCurrent.ActiveArmy.m_squads.Count + 1);
        }
    }

    private void InitOpponentLocations()
    {
        Army p_army = null;

        // Replays use the recorded attacker, defending uses the opponent, and every other state
        // uses the user's army. Slot i is shown only if that army has a squad with index i.
        if (Session.State == UserState.WatchingReplay)
        {
            p_army = Session.ReplayCurrent.m_userActiveArmy;
        }
        else if (Session.State == UserState.PlayingPassive)
        {
            p_army = Session.OpponentArmyCurrent;
        }
        else
        {
            p_army = Session.UserArmy;
        }

        if (m_squadOpponentLocation != null)
        {
            for (int i = 0; i < m_squadOpponentLocation.childCount; i++)
            {
                Squad squad = null;

                if (p_army != null)
                {
                    squad = p_army.m_squads.Find(s => s.m_index == i);
                }

                UnityEngine.Transform container = m_squadOpponentLocation.GetChild(i);
                container.gameObject.SetActive(squad != null);

                if (squad != null)
                {
                    // Counts the shown opponent slots for InitActiveLocations, which runs right
                    // after.
                    _squadCount++;
                }
            }
        }

        // Pre-battle slots follow the same index rule but are not counted.
        if (m_squadOpponentPreBattleLocation != null)
        {
            for (int i = 0; i < m_squadOpponentPreBattleLocation.childCount; i++)
            {
                Squad squad = null;

                if (p_army != null)
                {
                    squad = p_army.m_squads.Find(s => s.m_index == i);
                }

                UnityEngine.Transform container = m_squadOpponentPreBattleLocation.GetChild(i);
                container.gameObject.SetActive(squad != null);
            }
        }
    }

    private void InitActiveLocations()
    {
        bool isAttack = false;
        UnityEngine.Transform squadLocation = null;

        // Editing the attack rearranges the active slots for the unlocked turtle count, and
        // attacking rearranges the opponent slots for the shown-squad count. Other states leave
        // the slots as they are.
        int squadcount = Session.UserCurrent.NbTurtleUnlocked;

        // Exclusive when editing the plan (EditingActive state)
        if (m_squadActiveLocation != null && Session.State == UserState.EditingActive)
        {
            for (int i = 0; i < m_squadActiveLocation.childCount; i++)
            {
                UnityEngine.Transform container = m_squadActiveLocation.GetChild(i);
                // Slots at or beyond the unlocked count are hidden.
                container.gameObject.SetActive(Session.UserCurrent.NbTurtleUnlocked > i);
            }

            squadLocation = m_squadActiveLocation;
        }

        if (m_squadOpponentLocation != null && Session.State == UserState.PlayingActive)
        {
            squadLocation = m_squadOpponentLocation;
            isAttack = true;
            squadcount = _squadCount;
        }

        if (squadLocation != null)
        {
            // Turns the count into a row index: with 3 squads, row 2 is used and destinations 0 to
            // 2 are set. A count of zero makes the row -1, so the loop does nothing.
            squadcount--;
            for (int i = 0; i <= squadcount; i++)
            {
                SetPosition(squadLocation, i, _turtleMatching[squadcount, i], isAttack);
            }
        }
    }

    private void SetPosition(UnityEngine.Transform container, int p_destination, int p_origin, bool isAttack)
    {
        // Copies the pose captured for the origin slot onto the destination child; outside an
        // attack, its landing point is copied as well.
        container.GetChild(p_destination).localPosition = _turtlesInitialPosition[p_origin];
        container.GetChild(p_destination).localEulerAngles = _turtlesInitialRotation[p_origin];

        if(!isAttack)
        {
            container.GetChild(p_destination).GetComponent<UnitHolder>().m_rootLanding = _turtlesLandingPoint[p_origin];
        }
    }

    /// <summary>
    /// Refreshes active slots, then passive slots; the notification argument is not read.
    /// </summary>
    public void UpdateSquadLocations(EVDENIX.Unity.Notification p_notification = null)
    {
        UpdateSquadLocation(m_squadActiveLocation, TeamPlayer.Active);
        UpdateSquadLocation(m_squadPassiveLocation, TeamPlayer.Passive);
    }

    private void UpdateSquadIndex()
    {
        // Renumbers the user's squads as 0, 1, 2 and so on in list order, so gaps in m_index are
        // removed.
        int newIndex = 0;
        for (int i = 0; i < Session.UserArmy.m_squads.Count; ++i)
        {
            Squad runner = Session.UserArmy.m_squads[i];
                runner.m_index = newIndex;
                 ++newIndex;
        }
    }

    private void UpdateSquadLocation(UnityEngine.Transform p_root, TeamPlayer p_Team)
    {
        if (p_root != null)
        {
            // While editing the attack, squad indices are renumbered before every slot refresh.
            if(Session.State == UserState.EditingActive)
            {
                UpdateSquadIndex();
            }

            // Only children with OpenNewSquad receive an index, counted in child order. In editing
            // states each one and its UnitHolder is initialised with that index; in other states
            // such children are hidden.
            int squadIndex = 0;
            for (int i = 0; i < p_root.childCount; i++)
            {
                UnityEngine.Transform container = p_root.GetChild(i);
                OpenNewSquad newSquadLocation = container.GetComponent<OpenNewSquad>();
                UnitHolder squadHolder = container.GetComponent<UnitHolder>();
                
                if (newSquadLocation != null)
                {
                    if (Session.State == UserState.EditingActive || Session.State == UserState.EditingPassive)
                    {
                        newSquadLocation.Init(squadIndex, p_Team);
                        if(squadHolder != null)
                        {
                            squadHolder.Init(squadIndex);
                        }
                        squadIndex++;
                    }
                    else
                    {
                        newSquadLocation.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the world position of the passive slot at this index among all OpenNewSquad
    /// descendants, inactive ones included. For the active team, or with no passive root, it
    /// returns Vector3.zero, and an index past the slot count throws IndexOutOfRangeException.
    /// </summary>
    public static Vector3 Position(int p_index, TeamPlayer p_team)
    {
        UnityEngine.Transform locationTransform = null;

        if (p_team == TeamPlayer.Passive)
        {
            locationTransform = _instance.m_squadPassiveLocation;
        }

        if (locationTransform != null)
        {
            OpenNewSquad[] squads = locationTransform.GetComponentsInChildren<OpenNewSquad>(true);
            OpenNewSquad squad = squads[p_index];
            return squad.transform.position;
        }

        return Vector3.zero;
    }
    
    /// <summary>
    /// Every linked holder is scanned, so if several contain the unit the last match decides;
    /// returns zero if none does.
    /// </summary>
    public static Vector3 GetDeploymentPositionForUnit(int p_unitID)
    {
        Vector3 position = Vector3.zero;
        for (int i = 0; i < _instance.m_holderList.Count; i++)
        {
            UnitHolder holder = _instance.m_holderList[i];            
            if (holder.ContainUnit(p_unitID))
            {
                position = holder.m_rootLanding.position;
            }
        }
        
        return position;
    }
    
    /// <summary>
    /// Acts on the first holder containing the unit. The point is converted into the landing
    /// point's own space, y is fixed at 0.6, the result is applied as local position, and the
    /// landing point is then unparented so it stops following the slot.
    /// </summary>
    public static bool SetDeploymentPositionForUnit(int p_unitID, Vector3 p_newPosition)
    {
        for (int i = 0; i < _instance.m_holderList.Count; i++)
        {
            UnitHolder holder = _instance.m_holderList[i];
            if (holder.ContainUnit(p_unitID))
            {                
                Vector3 convertedLocalPosition = holder.m_rootLanding.InverseTransformPoint(p_newPosition);
                convertedLocalPosition.y = 0.6f;
                holder.m_rootLanding.localPosition = convertedLocalPosition;
                holder.m_rootLanding.parent = null;
                return true;
            }
        }
        return false;
    }

    public void SwitchTurtlePos(bool p_landingMode)
    {
        // True moves turtles from pre-battle slots into opponent slots, and false moves them back.
        // Each turtle keeps its slot index, is zeroed in its new parent, and its animation is told
        // the mode; start slots beyond the destination's child count are skipped.
        if (m_squadOpponentLocation != null && m_squadOpponentPreBattleLocation != null)
        {
            UnityEngine.Transform startParent = m_squadOpponentPreBattleLocation;
            UnityEngine.Transform destinationParent = m_squadOpponentLocation;

            if (!p_landingMode)
            {
                startParent = m_squadOpponentLocation;
                destinationParent = m_squadOpponentPreBattleLocation;
            }

            for (int i = 0; i < startParent.childCount; i++)
            {
                if (i < destinationParent.childCount)
                {
                    UnityEngine.Transform container = startParent.GetChild(i);
                    UnityEngine.Transform destination = destinationParent.GetChild(i);

                    TurtleLanding turtle = container.GetComponentInChildren<TurtleLanding>();
                    if (turtle != null)
                    {
                        turtle.transform.SetParent(destination, false);
                        turtle.transform.localPosition = Vector3.zero;

                        TurtleAnimation animation = turtle.transform.GetComponent<TurtleAnimation>();
                        if(animation != null)
                        {
                            animation.SetApproachingMode(p_landingMode);
                        }
                    }
                }
            }
        }
    }
    
    public static void LoadArmy(Army p_army)
    {
        if (p_army != null)
        {
            // Walks the squads from the end so that RemoveAt does not shift squads that are still
            // to be visited.
            for (int i = p_army.m_squads.Count - 1; i >= 0; i--)
            {
                Squad squad = p_army.m_squads[i];
                
                // Clears the done flag on each squad's order so the order can run again.
                if (squad.m_order != null)
                {
                    squad.m_order.m_done = false;
                }

                // In battle states, active squads use the opponent slots; while editing they use
                // the active slots, which also require the turtle to be unlocked.
                bool isAttack = Session.State == UserState.PlayingPassive
                             || Session.State == UserState.PlayingActive 
                             || Session.State == UserState.WatchingReplay;
                
                bool destinationAvailable = HasSquadLocation(squad.m_index, squad.m_team == TeamPlayer.Active, isAttack);
                
                // Passive squads pass this test whatever the slot check returns; active squads
                // need an available slot.
                if (destinationAvailable || squad.m_team == TeamPlayer.Passive)
                {
                    squad.Load();

                    if (squad.m_team == TeamPlayer.Active)
                    {
                        UnityEngine.Transform squadLocation = null;

                        if (isAttack)
                        {
                            // The squad index picks the slot child directly. The first UnitHolder
                            // under it is linked and stored for the deployment-position lookups.
                            squadLocation = _instance.m_squadOpponentLocation.GetChild(squad.m_index);
                        }
                        else
                        {
                            squadLocation = _instance.m_squadActiveLocation.GetChild(squad.m_index);    
                        }
                        
                        if (squadLocation != null)
                        {
                            UnitHolder squadHolder = squadLocation.GetComponentInChildren<UnitHolder>();

                            if (squadHolder != null)
                            {
                                squadHolder.LinkSquad(squad, true);
                                _instance.m_holderList.Add(squadHolder);
                            }
                        }
                    }
                    else
                    {
                        // A passive squad keeps its stored position if it is non-zero; otherwise
                        // it takes its slot's position, if that slot exists.
                        Vector3 position = squad.Position;

                        OpenNewSquad[] squads = _instance.m_squadPassiveLocation.GetComponentsInChildren<OpenNewSquad>(true);
                        if (position == Vector3.zero && squads.Length > squad.m_index)
                        {
                            position = squads[squad.m_index].transform.position;
                        }

                        squad.SetDeployPosition(position, true, true);
                    }
                }
                else
                {
                    // only remove squad from array if its passive and the location is not available
                    if (squad.m_team == TeamPlayer.Passive)
                    {
                        p_army.m_squads.RemoveAt(i);
                    }
                }
            }
        }
    }
    
    public static void RefillRoster(UnitData p_unitData, int p_quantity)
    {
        // Only while editing the attack plan; each call spawns p_quantity idle units at their
        // camp.
        if (Session.State == UserState.EditingActive)
        {
            for (int i = 0; i < p_quantity; ++i)
            {
                DeploymentSystem.GenerateUnit(p_unitData, Session.UserCurrent.Team, null, false);
            }
        }
    }

    /// <summary>
    /// Active with opponent checks the opponent slot count; active alone also needs the index below
    /// the unlocked turtle count. Passive counts OpenNewSquad descendants, inactive ones included,
    /// and ignores p_opponent. Example: with 3 active slots and 2 unlocked turtles, index 2 returns
    /// false.
    /// </summary>
    public static bool HasSquadLocation(int p_index, bool p_active, bool p_opponent)
    {
        if (p_active)
        {
            if (p_opponent)
            {
                if (_instance.m_squadOpponentLocation != null && _instance.m_squadOpponentLocation.childCount > p_index)
                {
                    return true;
                }
            }
            else if (_instance.m_squadActiveLocation != null && _instance.m_squadActiveLocation.childCount > p_index
                && Session.UserCurrent.NbTurtleUnlocked > p_index)
            {
                return true;
            }
        }
        else if (_instance.m_squadPassiveLocation != null)
        {
            OpenNewSquad[] squads = _instance.m_squadPassiveLocation.GetComponentsInChildren<OpenNewSquad>(true);
            return squads.Length > p_index;
        }

        return false;
    }

    private void OnDrawGizmos()
    {
        // Outside play mode the beach line is recomputed on every draw, so slot edits show
        // immediately. Blue joins the last two slots, and green spans 25 units each way along the
        // sea direction.
        if (Application.isEditor && !Application.isPlaying)
        {
            GetPrelandingPos();
        }

        Gizmos.color = UnityEngine.Color.blue;
        Gizmos.DrawLine(_turtle1, _turtle2);
        Gizmos.color = UnityEngine.Color.green;
        Gizmos.DrawLine(_beachPos - _seaDirection * 25f, _beachPos + _seaDirection * 25f);
    }
}
