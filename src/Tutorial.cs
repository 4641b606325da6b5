/*
 * Shows help, error and hero messages through UI prefabs, rebuilds the player's units, camps,
 * outposts, currencies and campaign stage to match the saved tutorial step, plays that step's
 * sequence, and records finished tutorial names with the server. Animated messages wait in a
 * shared static list that a single coroutine works through one at a time, and a static handle
 * stops a second coroutine from starting. Immediate and non-animated messages skip that list.
 * PlayTutorial calls UpdateTutorialData before it looks up the sequence, so the world state is in
 * place before the step plays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using MiniJSON;
using EVDENIX;

public static class Tutorial 
{
    /// <summary>
    /// One queued message: either a localization key or literal text, whether to localize it, and
    /// an optional color that overrides the prefab's color.
    /// </summary>
    class TutorialInfo
    {
        public string Text;
        public bool Localize;
        public Color? TextColor;

        public TutorialInfo(string p_text, bool p_localize = true, Color? p_color = null)
        {
            Text = p_text;
            Localize = p_localize;
            TextColor = p_color;
        }

        /// <summary>
        /// Loads the UIHelpInfo prefab and creates a new copy on each call. If the resource is
        /// missing, nothing is shown. If Text is null, the prefab's own text is left as it is.
        /// </summary>
        public void Display()
        {
            GameObject uiHelp = Resources.Load("UIHelpInfo") as GameObject;
            if (uiHelp != null)
            {
                GameObject help = (GameObject)GameObject.Instantiate(uiHelp);
                Text text = help.GetComponentInChildren<Text>();
                if (text != null && Text != null)
                {
                    if (Localize)
                    {
                        text.text = EVDENIX.Unity.LanguageManager.GetStringForKey(Text);
                    }
                    else
                    {
                        text.text = Text;
                    }

                    if (TextColor.HasValue)
                    {
                        text.color = TextColor.Value;
                    }
                }

                Animator animator = help.GetComponent<Animator>();
                if (animator != null)
                {
                    animator.Play("Fade");
                }

                // The copy lives for three seconds, the same time DisplayInfoAsync waits before
                // showing the next queued message.
                GameObject.DestroyObject(help, 3f);
            }
        }
    }
    
    /// <summary>
    /// Used first in, first out despite its name: entry 0 is shown and then removed. It stays in
    /// the list while it shows, so AddTutorialInfo still counts it as a duplicate.
    /// </summary>
    static List<TutorialInfo> messageStack = new List<Tutorial.TutorialInfo>();
    /// <summary>
    /// Handle of the running drain coroutine, or null when none runs. DisplayInfo starts a
    /// coroutine only while this is null.
    /// </summary>
    static Coroutine messageDispaly = null;

    #region Help/info/error

    /// <summary>
    /// Creates a new HeroTalk copy on each call. The text is used as given, without localization,
    /// and this method never destroys the object.
    /// </summary>
    public static void DisplayHeroTalk(UnitData p_unit, string p_text = null)
    {
        GameObject help = (GameObject)GameObject.Instantiate(Prefabs.HeroTalk);
        help.GetComponent<UnitDataDisplay>().SetUnitData(p_unit, true, false);
        
        if (p_text != null)
        {
            help.GetComponentInChildren<Text>().text = p_text;
        }
    }

    /// <summary>
    /// Errors are shown in red, animated and immediate, so they skip the queue and its duplicate
    /// check.
    /// </summary>
    public static void DisplayError(string p_text, bool p_localize = true)
    {
        DisplayInfo(p_text, p_localize, Color.red, true, true);
    }

    /// <summary>
    /// Messages added while the loop runs join the same run. For example, with three queued
    /// messages, they appear at about 0, 3 and 6 seconds (plus one frame each), and the handle
    /// clears at about 9 seconds.
    /// </summary>
    public static IEnumerator DisplayInfoAsync()
    {
        while (messageStack.Count > 0)
        {
            messageStack[0].Display();
            yield return new WaitForEndOfFrame();

            // The entry is removed only after the frame ends, so a message with the same text that
            // arrives during that frame is dropped.
            messageStack.RemoveAt(0);
            yield return new WaitForSeconds(3f);
        }

        // Clearing the handle lets the next queued DisplayInfo call start a fresh coroutine.
        messageDispaly = null;

        yield break;
    }

    /// <summary>
    /// Drops a new message whose Text equals any queued entry's Text, compared before localization
    /// and case-sensitively. Color and the localize flag are ignored, so the same key in another
    /// color is also dropped.
    /// </summary>
    private static void AddTutorialInfo(TutorialInfo p_newInfo)
    {
        for (int i = 0; i < messageStack.Count; i++)
        {
            if (messageStack[i].Text.Equals(p_newInfo.Text))
            {
                return;
            }
        }

        messageStack.Add(p_newInfo);
    }

    /// <summary>
    /// Has three paths. Animated and not immediate queues the message. Animated and immediate shows
    /// a new copy now. Not animated reuses one persistent object, and p_immediate is then ignored.
    /// </summary>
    public static void DisplayInfo(string p_text, bool p_localize = true, Color? p_color = null, bool p_animated = false, bool p_immediate = false)
    {
        if (p_animated)
        {
            if (!p_immediate)
            {
                AddTutorialInfo(new TutorialInfo(p_text, p_localize, p_color));

                if (messageDispaly == null)
                {
                    messageDispaly = CoroutineContainer.Instance.StartCoroutine(DisplayInfoAsync());
                }
            }
            else
            {
                TutorialInfo newInfo = new TutorialInfo(p_text, p_localize, p_color);
                newInfo.Display();
            }
        }
        else
        {
            // Only an active object named HelpInfo is found, so one panel is created once and its
            // text is overwritten on every later call. This method never destroys it.
            GameObject go = GameObject.Find("HelpInfo");
            if (go == null)
            {
                go = (GameObject)(GameObject.Instantiate(Resources.Load("UIHelpInfo") as GameObject));
                go.name = "HelpInfo";
            }

            Text text = go.GetComponentInChildren<Text>();
            if (text != null && p_text != null)
            {
                if (p_localize)
                {
                    text.text = EVDENIX.Unity.LanguageManager.GetStringForKey(p_text);
                }
                else
                {
                    text.text = p_text;
                }

                if (p_color.HasValue)
                {
                    text.color = p_color.Value;
                }
            }
        }
    }
    #endregion
    
    /// <summary>
    /// For any step except Done, sets up the state the tutorial expects at that step. Steps are
    /// compared by enum order, so each threshold also covers every later step. When the state is
    /// Done, nothing changes.
    /// </summary>
    public static void UpdateTutorialData()
    {
        User user = Session.UserCurrent;

        if (user.TutoState != TutorialState.Done)
        {
            // Jumping to Step12 before the checks below makes every later-step branch apply.
            if (DebugMode.BypassTutorial)
            {
                user.TutoState = TutorialState.Step12_PlayerName;
            }

            // Units are found by name key. Find returns null when no unit matches.
            UnitData Sculptor = Session.AllUnits.Find(n => n.m_nameKey == "unit.sculptor.name");
            UnitData Dwarf = Session.AllUnits.Find(n => n.m_nameKey == "unit.dwarf.name");
            UnitData Archer = Session.AllUnits.Find(n => n.m_nameKey == "unit.archer.name");
            UnitData Peasant = Session.AllUnits.Find(n => n.m_nameKey == "unit.peasant.name");
            
            user.UnlockUnit(Peasant);
            user.UnlockUnit(Dwarf);
            if (user.TutoState >= TutorialState.Step3_GoBackMain)
            {
                user.UnlockUnit(Sculptor); 
            }

            user.NbTurtleUnlocked = 2;

            // From Step10 on, the archer is unlocked and campaign stage 2 is set. Before that, the
            // archer is removed again, so going back to an earlier step undoes the unlock. Stage 1
            // is set from Step2, otherwise stage 0.
            if (user.TutoState >= TutorialState.Step10_OpenCampList_1)
            {
                user.UnlockUnit(Archer);
                Session.CampaignCurrent = CampaignStage.CampaignStageForIndex(2);
            }
            else
            {
                user.m_unlockedUnits.Remove(Archer);

                if (user.TutoState >= TutorialState.Step2_Conquest)
                {
                    Session.CampaignCurrent = CampaignStage.CampaignStageForIndex(1);
                }
                else
                {
                    Session.CampaignCurrent = CampaignStage.CampaignStageForIndex(0);
                }
            }

            // Starting amounts of 700 and 20 are set only when Has(…, 1) is false, for example on
            // an empty balance. Any existing balance is kept.
            if (!user.Bank.Has(CurrencyType.Freemium1, 1))
            {
                user.Bank.Set(CurrencyType.Freemium1, 700, true);
            }

            if (!user.Bank.Has(CurrencyType.Premium, 1))
            {
                user.Bank.Set(CurrencyType.Premium, 20, true);
            }

            //-- Set Units
            List<object> DwarfEvolutionData, HeroEvolutionData;

            // Evolution records with completed_at 0, in the same dictionary shape
            // ParseUnitEvolutions reads for the dwarf and the hero.
            DwarfEvolutionData = new List<object>
            {
                new Dictionary<string, object>
                {
                    { "name_key", "leadership_peasant_2" },
                    { "completed_at", 0 }
                },

                new Dictionary<string, object>
                {
                    { "name_key", "leadership_archer_1" },
                    { "completed_at", 0 }
                }
            };

            HeroEvolutionData = new List<object>
            {
                new Dictionary<string, object>
                {
                    { "name_key", "leadership_peasant_2" },
                    { "completed_at", 0 }
                },

                new Dictionary<string, object>
                {
                    { "name_key", "leadership_archer_1" },
                    { "completed_at", 0 }
                }
            };

            user.UnitRoster.SetStock(Dwarf, 1);
            UnitEvolutionsContainer.ParseUnitEvolutions(Dwarf, DwarfEvolutionData);

            // Sculptor stock is 0 up to Step1. From there up to Step08 it is 1 with two
            // evolutions, and after Step08 a third record, leadership_peasant_3, is added.
            if (user.TutoState <= TutorialState.Step1_Intro)
            {
                user.UnitRoster.SetStock(Sculptor, 0);
            }
            else if (user.TutoState <= TutorialState.Step08_TrainingHero)
            {
                // Up to the hero training step, where the player trains it, the level 3 peasant
                // leadership upgrade is changed to a duration of 4 and a first price of 10; this
                // edits the shared unit data itself.
                UnitEvolutionData SculptorFirstEvolution = Sculptor.m_evolutions.Find(e => e.m_category == "leadership_peasant" && e.m_upgrade.m_level == 3);
                if (SculptorFirstEvolution != null)
                {
                    SculptorFirstEvolution.m_upgrade.m_duration = 4;
                    // Only the first price value is changed, and only when the price list is not
                    // empty.
                    if (SculptorFirstEvolution.m_upgrade.m_price.m_values.Count > 0)
                    {
                        SculptorFirstEvolution.m_upgrade.m_price.m_values[0].m_value = 10;
                    }
                }

                user.UnitRoster.SetStock(Sculptor, 1);
                UnitEvolutionsContainer.ParseUnitEvolutions(Sculptor, HeroEvolutionData);
            }
            else
            {
                user.UnitRoster.SetStock(Sculptor, 1); 
                HeroEvolutionData.Add(new Dictionary<string, object>
                {
                    { "name_key", "leadership_peasant_3" },
                    { "completed_at", 0 }
                });
                UnitEvolutionsContainer.ParseUnitEvolutions(Sculptor, HeroEvolutionData);
            }
            
            //-- Outposts
            StagesContainer.Outposts.Clear();
            // Outposts are rebuilt on every call. Up to Step3 there is one outpost from map 0 that
            // carries the tutorial conquest data. After that, map 0 is added with its flag true
            // and map 1 with its flag false.
            if (user.TutoState <= TutorialState.Step3_GoBackMain)
            {
                Outpost tutoOutpost = new Outpost(Session.Data.m_outposts[0].m_map.m_nameKey, false, null, null, -1, -1, -1, -1, new Price());
                tutoOutpost.PVEData = Session.Data.m_tutorialConquest;
                StagesContainer.Outposts.Add(tutoOutpost);
            }
            else
            {
                Outpost playerOutpost = new Outpost(Session.Data.m_outposts[0].m_map.m_nameKey, true, null, null, -1, -1, -1, -1, new Price());
                StagesContainer.Outposts.Add(playerOutpost);

                Outpost tutoOutpost = new Outpost(Session.Data.m_outposts[1].m_map.m_nameKey, false, null, null, -1, -1, -1, -1, new Price());
                StagesContainer.Outposts.Add(tutoOutpost);
            }

            // The tutorial plan is parsed from JSON only when no plan named Vindil exists, so
            // repeated calls don't add it twice.
            if (user.TutoState > TutorialState.Step4_NotifyCampaign)
            {
                Army playerTeam = user.GetPlan("Vindil");
                if (playerTeam == null)
                {
                    IDictionary currentPlan = Json.Deserialize(Session.Data.m_tutorialPlan) as IDictionary;
                    Army tutorialArmy = ParserArmy.ParseArmy(currentPlan, TeamPlayer.Passive);
                    user.AddPlan(tutorialArmy);
                }
            }
            
            //-- Camps
            CampData campDataPeasant = Session.Data.m_campDataBase.m_unitCamps.Find(u => u.m_unit == Peasant);

            if (campDataPeasant != null)
            {
                Camp campPeasant = Session.UserCurrent.m_camps.Find(c => c.Data == campDataPeasant);

                if (Session.UserCurrent.TutoState <= TutorialState.Step09_UpgradePeasants)
                {
                    // Any camp set that does not match the step is cleared and replaced by a
                    // single peasant camp at level 1 up to the peasant upgrade step, where the
                    // player upgrades it, or level 2 after it.
                    if(campPeasant == null || campPeasant.EvolutionCurrent.m_upgrade.m_level != 1)
                    {
                        user.m_camps.Clear();

                        campPeasant = new Camp(campDataPeasant.m_nameKey, 1, -1);
                        user.m_camps.Add(campPeasant);

                        // Stock is filled to the max population of the camp's current evolution.
                        user.UnitRoster.SetStock(campPeasant.Data.m_unit, campPeasant.EvolutionCurrent.m_maxPopulation);
                        UnitEvolutionsContainer.ParseUnitEvolutions(campPeasant.Data.m_unit, null);
                    }
                }
                else if (Session.UserCurrent.TutoState > TutorialState.Step09_UpgradePeasants)
                {
                    if(campPeasant == null || campPeasant.EvolutionCurrent.m_upgrade.m_level != 2)
                    {
                        user.m_camps.Clear();

                        campPeasant = new Camp(campDataPeasant.m_nameKey, 2, -1);
                        user.m_camps.Add(campPeasant);

                        user.UnitRoster.SetStock(campPeasant.Data.m_unit, campPeasant.EvolutionCurrent.m_maxPopulation);
                        UnitEvolutionsContainer.ParseUnitEvolutions(campPeasant.Data.m_unit, null);
                    }
                }
            }
            
            CampData campDataArcher = Session.Data.m_campDataBase.m_unitCamps.Find(u => u.m_unit == Archer);

            if (campDataArcher != null)
            {
                Camp campArcher = Session.UserCurrent.m_camps.Find(c => c.Data == campDataArcher);

                // From Step11 on, an archer camp at level 1 is added if missing. This runs after
                // the peasant branch, which may clear every camp, so the archer camp is restored
                // in the same call.
                if (Session.UserCurrent.TutoState >= TutorialState.Step11_CreateCamp_1)
                {
                    if (campArcher == null)
                    {
                        campArcher = new Camp(campDataArcher.m_nameKey, 1, -1);
                        user.m_camps.Add(campArcher);

                        user.UnitRoster.SetStock(campArcher.Data.m_unit, campArcher.EvolutionCurrent.m_maxPopulation);
                        UnitEvolutionsContainer.ParseUnitEvolutions(campArcher.Data.m_unit, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays the tutorial sequence of the saved step (GlobalData.m_tutorial holds one a step, its
    /// m_id the step's name; a new account starts with the first) after rebuilding that step's
    /// world. It plays on the persistent SequenceSystem, so it goes on through the tutorial's
    /// battles and scenes; each step's sequence plays the next one. Nothing plays once done.
    /// </summary>
    public static void PlayTutorial()
    {
        UpdateTutorialData();
        if (Session.UserCurrent.TutoState != TutorialState.Done)
        {
            SequenceData sequence = Session.Data.m_tutorial.Find(s => s.m_id == Session.UserCurrent.TutoState.ToString()) ?? Session.Data.m_tutorial[0];
            // The SequenceSystem found here is used both as the owner and as the parent transform
            // for the sequence.
            SequenceSystem owner = Object.FindObjectOfType<SequenceSystem>();
            SequenceSystem.PlaySequence(sequence, null, owner, owner.transform);
        }
    }

    #region Saving tutorial state
    /// <summary>
    /// True only when the exact name is in the local completed list.
    /// </summary>
    public static bool TutorialCompleted(string p_tutorialName)
    {
        return Session.UserCurrent.m_tutorialCompleted.Contains(p_tutorialName);
    }

    /// <summary>
    /// Does nothing for a name already completed, so each name is sent at most once per local list.
    /// The name is added before the request is batched, so it counts as completed locally at once,
    /// whatever the request returns.
    /// </summary>
    public static void CompleteTutorial(string p_tutorialName, System.Action<IDictionary, bool> p_delegate = null, Dictionary<string, object> p_additionalParameters = null)
    {
        if (!TutorialCompleted(p_tutorialName))
        {
            Session.UserCurrent.m_tutorialCompleted.Add(p_tutorialName);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (p_additionalParameters != null)
            {
                //-- Defensive copy
                foreach (KeyValuePair<string, object> entry in p_additionalParameters)
                {
                    parameters.Add(entry.Key, entry.Value);
                }
            }

            // Callers must not pass a "step" key, because Dictionary.Add throws on a duplicate
            // key.
            parameters.Add("step", p_tutorialName);
            
            // The event is batched, and BatchSend is called right after it.
            EVDENIX.Unity.RequestManager.BatchEvent("tutorial_update", parameters, p_delegate);
            EVDENIX.Unity.RequestManager.BatchSend();

            // Published after the local list has changed, so listeners see the new completed name.
            NotificationSystem.Publish(new TutorialStateUpdateEvent());
        }
    }
    #endregion
}
