/*
 * Plays tutorial steps, action sequences, status effects, audio, analytics, debug displays and
 * replay sharing on the shared running game and checks their results. Sequence, Custom, Condition
 * and Method assemble sequences in code. They run either through a SequencePlayer that Scene
 * creates with its fields set while inactive, or through SequenceSystem.PlaySequence. The long
 * tutorial test moves through its steps with Skip, Win, Campaign and Map and reuses battle helpers
 * from BattleTests. Tests that change the account, tutorial state or recording flag restore them
 * in finally blocks so later tests find the shared game as before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Tutorial, sequences and effects, audio, analytics, debug tools and social sharing, on the shared game.
public class TutorialTests
{
	#region tutorial
	[Fact]
	public void ANewAccountPlaysTheTutorialFromItsFirstStepToDoneAndARestartResumesIt()
	{
		// A new account, as a first start creates it: the camp plays the sequence of its first step. The shared
		// game's account is logged in again at the end.
		Play.Camp();
		// The shared account's credentials and tutorial state are kept first. The finally block
		// restores them and reboots into that account.
		string id = AuthenticationSystem.UserID, password = AuthenticationSystem.UserPassword;
		TutorialState before = Session.UserCurrent.TutoState;
		Session.UserCurrent.TutoState = TutorialState.Undefined;
		// Reboot(true, true) starts a new account with no saved credentials, as a first start
		// would.
		Session.Reboot(true, true);
		Play.Rebooted();
		// BattleTests.SceneLoaded is hooked for the battles below and unhooked in finally.
		SceneManager.sceneLoaded += BattleTests.SceneLoaded;
		try
		{
			User user = Session.UserCurrent;
			// Each Skip names the step whose dialog must be showing and the step that must follow
			// it.
			Skip(TutorialState.Step1_Intro, TutorialState.Training_First);
			Skip(TutorialState.Training_First, TutorialState.Step01_EditSquad);
			// The dialog's skip gives the squad on the beach: the dwarf leading peasants.
			Skip(TutorialState.Step01_EditSquad, TutorialState.Step02_CampaignHero);
			// A restart before Done keeps no army: the step gives the squad again, and its battle is launched.
			Play.Relog();
			user = Session.UserCurrent;
			Assert.Equal(TutorialState.Step02_CampaignHero, user.TutoState);
			// The squad's hero is compared with Unit("dwarf"), the unit whose name key is
			// unit.dwarf.name.
			Play.Until(() => user.ActiveArmy.m_squads.Count == 1 && user.ActiveArmy.m_squads[0].m_hero == Unit("dwarf"));
			Win(Campaign);
			Skip(TutorialState.Step2_Conquest, TutorialState.Step03_Worldmap);
			// The world map opened, then the attack of the tutorial's outpost, captured: the player sets its defense.
			Map();
			// Passing the same step twice only dismisses its dialog, because the wait for the next
			// step is met at once. The step changes after the battle is won.
			Win(() => Skip(TutorialState.Step04_ActiveCapture, TutorialState.Step04_ActiveCapture));
			Skip(TutorialState.Step3_GoBackMain, TutorialState.Step4_NotifyCampaign);
			Skip(TutorialState.Step4_NotifyCampaign, TutorialState.Step6_ExampleEvolutionAppear1_Done);
			Skip(TutorialState.Step6_ExampleEvolutionAppear1_Done, TutorialState.Step06_WatchingReplay);
			// The raid on the outpost that the defense log (the scene's Report) shows: its replay watched, then back
			// to the camp by its button.
			GameObject report = new GameObject("Report", typeof(Report));
			Play.Until(() => UnityEngine.Object.FindObjectOfType<DefenseLogCell>() != null);
			// The replay's map label holds the localized Vindil name.
			Assert.Contains(LanguageManager.GetStringForKey("Vindil"), UnityEngine.Object.FindObjectOfType<DefenseLogCell>().m_replayMap.text);
			UnityEngine.Object.FindObjectOfType<DefenseLogCell>().transform.Find("Watch").GetComponent<Button>().onClick.Invoke();
			Play.Until(() => user.TutoState == TutorialState.Step07_BackToCamp);
			UnityEngine.Object.Destroy(report);
			new GameObject("OpenCamp").AddComponent<OpenCamp>().Open();
			Play.Until(() => user.TutoState == TutorialState.Step7_ClickOnNewCamp);
			Skip(TutorialState.Step7_ClickOnNewCamp, TutorialState.Step08_DefendFirstBattle);
			Skip(TutorialState.Step08_DefendFirstBattle, TutorialState.Step08_TrainingHero);
			// The sculptor's training, from the hero tent's list: its peasant leadership.
			ArmyTests.Hidden<HeroTentDisplay>().Upgrade();
			PopupSystem.CurrentPopup.GetComponentsInChildren<HeroUpgrade>().First(h => h.GetComponent<UnitDataDisplay>().m_unit == Unit("sculptor")).m_button.onClick.Invoke();
			// Each 0.2 s run lets the popup's lists fill before the next lookup.
			EngineHost.Run(0.2f);
			// The evolution picked is the first with category leadership_peasant. The null check
			// skips cells that hold no evolution.
			PopupSystem.CurrentPopup.GetComponentsInChildren<UnitEvolutionDisplay>().First(c => c.UnitEvolution != null && c.UnitEvolution.Category == "leadership_peasant").GetComponent<CellSelectionDisplay>().Select();
			EngineHost.Run(0.2f);
			PopupSystem.CurrentPopup.GetComponentsInChildren<Button>().First(b => b.name == "Buy").onClick.Invoke();
			Play.Until(() => user.TutoState == TutorialState.Step09_UpgradePeasants);
			// The peasant camp's upgrade.
			CampDisplay camp = ArmyTests.Hidden<CampDisplay>();
			// The camp display is pointed at the peasant unit and refreshed before Upgrade, so the
			// popup that opens is the peasant camp's.
			camp.m_unit = Unit("peasant");
			camp.UpdateDisplay();
			camp.Upgrade();
			PopupSystem.CurrentPopup.GetComponentInChildren<EvolutionButtonsDisplay>().m_buyButton.GetComponent<Button>().onClick.Invoke();
			Play.Until(() => user.TutoState == TutorialState.Step10_CampaignTroop);
			UnityEngine.Object.Destroy(camp.gameObject);
			Win(Campaign);
			Skip(TutorialState.Step10_OpenCampList_1, TutorialState.Step11_CreateCamp_1);
			Skip(TutorialState.Step11_CreateCamp_1, TutorialState.Step11_SetupArcher);
			Skip(TutorialState.Step11_SetupArcher, TutorialState.Step12_PlayerName);
			Play.Until(() => PopupSystem.PopupDisplayed("settings"));
			// Splitting a hero's name key on dots keeps the middle part, so unit.dwarf.name gives
			// dwarf. The squads must be the dwarf's and then the sculptor's.
			Assert.Equal(new[] { "dwarf", "sculptor" }, user.ActiveArmy.m_squads.Select(q => q.m_hero.m_nameKey.Split('.')[1]));
			// Vindil must hold one battle plan, the defense set after the capture.
			Assert.Single(user.GetBattleplan("Vindil").m_plans);
			// There are two camps, the first at level 2 after the upgrade and the second at level
			// 1.
			Assert.Equal(new[] { 2, 1 }, user.m_camps.Select(c => c.EvolutionCurrent.m_upgrade.m_level));
			Assert.Equal(2, StagesContainer.Outposts.Count);

			// A restart resumes at the saved step: the settings popup asks for the name; closed once named, the
			// tutorial is done and the server keeps it.
			Play.Relog();
			Assert.Equal(TutorialState.Step12_PlayerName, Session.UserCurrent.TutoState);
			Play.Until(() => PopupSystem.PopupDisplayed("settings"));
			// A name of two letters is refused.
			string nick = "Chief" + Guid.NewGuid().ToString("N").Substring(0, 6);
			PopupSystem.CurrentPopup.GetComponent<GameSettings>().m_name.text = "Ab";
			PopupSystem.CurrentPopup.transform.Find("Ok").GetComponent<Button>().onClick.Invoke();
			Play.Settle();
			Assert.NotEqual("Ab", Play.OnServer(a => a.Nick));
			PopupSystem.CurrentPopup.GetComponent<GameSettings>().m_name.text = nick;
			PopupSystem.CurrentPopup.transform.Find("Ok").GetComponent<Button>().onClick.Invoke();
			Play.Until(() => Play.OnServer(a => a.Nick == nick));
			PopupSystem.CurrentPopup.transform.Find("Close").GetComponent<Button>().onClick.Invoke();
			Play.Until(() => Session.UserCurrent.TutoState == TutorialState.Done && GameObject.Find("Dialog") == null);
			// The server's tutorial_completed list must hold account_creation.
			Play.Until(() => Play.OnServer(a => a.User["tutorial_completed"].AsArray().Any(n => (string)n == "account_creation")));

			// The next log-in comes back done, with the server's camps and the hero shop the troop battle unlocked.
			Play.Relog();
			Assert.Equal(TutorialState.Done, Session.UserCurrent.TutoState);
			Assert.Equal(Play.OnServer(a => a.List("camps").Count), Session.UserCurrent.m_camps.Count);
			Assert.True(Session.UserCurrent.TutoShop);
			// Until the first purchase, the hero shop opens with its hint.
			new GameObject("BuySystem").AddComponent<BuySystem>().m_popupBuyHero = Resources.Load<GameObject>("UIPopupBuyHero");
			BuySystem.OpenBuyHero();
			Play.Until(() => GameObject.Find("Dialog")?.GetComponent<DialogDisplay>().m_textLeft.text == LanguageManager.GetStringForKey("tutorial.heroshop"));
			GameObject.Find("Dialog").GetComponent<DialogDisplay>().Skip();
		}
		finally
		{
			SceneManager.sceneLoaded -= BattleTests.SceneLoaded;
			// The host camera is switched back on in case the world map left it hidden.
			BattleTests.s_camera?.SetActive(true);
			// The tutorial state is put back on the current user before the reboot into the saved
			// credentials.
			Session.UserCurrent.TutoState = before;
			AuthenticationSystem.UserID = id;
			AuthenticationSystem.UserPassword = password;
			Session.Reboot(true);
			Play.Rebooted();
		}
	}

	// The step's dialog skipped once it has shown for 0.8 s (real time), then the next step; a tap before is no skip.
	static void Skip(TutorialState p_step, TutorialState p_next)
	{
		// The dialog's text must also equal the string for tutorial plus the step name, so a
		// dialog left over from the previous step is not taken. For example, Step1_Intro needs the
		// string for tutorial.Step1_Intro.
		Play.Until(() => Session.UserCurrent.TutoState == p_step && GameObject.Find("Dialog") != null && GameObject.Find("Dialog").GetComponent<DialogDisplay>().m_textLeft.text == LanguageManager.GetStringForKey("tutorial." + p_step));
		GameObject.Find("Dialog").GetComponent<DialogDisplay>().Skip();
		// This skip comes before 0.8 s, so one frame later the step must not have moved.
		EngineHost.Frame();
		Assert.Equal(p_step, Session.UserCurrent.TutoState);
		// 850 ms of real sleep passes the 0.8 s, so the second skip counts.
		System.Threading.Thread.Sleep(850);
		GameObject.Find("Dialog").GetComponent<DialogDisplay>().Skip();
		Play.Until(() => Session.UserCurrent.TutoState == p_next);
	}

	/// <summary>
	/// Finds the unit whose name key is unit., the name, then .name.
	/// </summary>
	static UnitData Unit(string p_name) { return Session.AllUnits.Find(u => u.m_nameKey == "unit." + p_name + ".name"); }

	// The camp's world map, opened by its button.
	static GameObject Map()
	{
		// The world map hides the camp's camera; the host's camera outlives the camp scene here.
		BattleTests.s_camera?.SetActive(true);
		return BattleTests.OpenMap();
	}

	// The current campaign stage on the world map, its battle confirmed.
	static void Campaign()
	{
		GameObject map = Map();
		// The current stage's display is found by matching its name to the current campaign's name
		// before it is launched.
		Play.Until(() => map.GetComponentsInChildren<BattleDisplay>().Any(d => d.m_name.text == Session.CampaignCurrent.GetName()), 10);
		map.GetComponentsInChildren<BattleDisplay>().First(d => d.m_name.text == Session.CampaignCurrent.GetName()).GetComponent<OpenBattle>().Launch();
		map.GetComponentInChildren<ConfirmBattle>().Launch();
	}

	// The battle p_launch starts, landed, started and won by the player's squads on every objective; then the
	// result popup's exit.
	static void Win(Action p_launch)
	{
		p_launch();
		// Landing is reached once more than one group exists.
		Play.Until(() => BattleSystem.Status == BattleStatus.WaitingLanding && Group.m_allGroups.Count > 1, 30);
		EngineHost.Frame();
		// The battle scene's Start button ends the landing.
		GameObject.Find("BattleScene(Clone)/Start").GetComponent<Button>().onClick.Invoke();
		Play.Until(() => BattleSystem.Status == BattleStatus.InBattle, 5);
		// ToList iterates a copy, so the loop holds even if the static list changes during the
		// waits.
		foreach (Objective objective in Objective.m_allObjectives.ToList())
		{
			foreach (Group group in Group.m_allGroups.Where(g => g.m_team == TeamPlayer.Active))
			{
				group.MoveTo(objective.transform.position, MoveType.Player);
			}
			// An objective is done when the player holds it or when the battle is already won.
			Play.Until(() => objective.m_owner == ObjectiveOwner.PlayerActive || BattleSystem.Status == BattleStatus.ActiveWin, 60);
		}
		Play.Until(() => UnityEngine.Object.FindObjectOfType<BattleResultDisplay>() != null, 20);
		UnityEngine.Object.FindObjectOfType<BattleResultDisplay>().transform.Find("Exit").GetComponent<Button>().onClick.Invoke();
		// The battle is over once no level is loading and the scene is no longer the battle scene.
		Play.Until(() => !Session.LevelLoading && Play.Scene != "BattleScene", 30);
	}

	[Fact]
	public void TheDebugBypassSkipsTheTutorialToItsLastStep()
	{
		Play.Camp();
		User user = Session.UserCurrent;
		TutorialState before = user.TutoState;
		try
		{
			// With the bypass on, asking for Step1_Intro jumps straight to Step12_PlayerName and
			// gives the archer camp.
			DebugMode.BypassTutorial = true;
			ActionSystemTutorial.SetTutorialState(null, null, TutorialState.Step1_Intro);
			Assert.Equal(TutorialState.Step12_PlayerName, user.TutoState);
			Assert.Contains(user.m_camps, c => c.Data.m_unit.m_nameKey == "unit.archer.name");
		}
		finally
		{
			// The flag and the state are reset, and a relog reads the account again.
			DebugMode.BypassTutorial = false;
			user.TutoState = before;
			Play.Relog();
		}
	}

	[Fact]
	public void ATutorialDialogWaitsForItsSkipThenItsStepIsReportedOnce()
	{
		Play.Camp();
		// A unique step name, so it cannot have been completed in an earlier run.
		string step = "step_" + Guid.NewGuid().ToString("N");
		// OnStart shows the info with common.on and the dialog with common.off. The dialog's skip
		// raises Skipped, which hides both and completes the step.
		SequencePlayer player = Scene<SequencePlayer>(p => p.m_sequenceBase = Sequence(
			Custom("OnStart", "ActionSystemTutorial/ShowInfo", null, "common.on"),
			Custom("OnStart", "ActionSystemTutorial/ShowDialog", null, "Left", "Units/dwarf", "common.off", "Skipped", "0"),
			Custom("Skipped", "ActionSystemTutorial/HideDialog", null, "0"),
			Custom("Skipped", "ActionSystemTutorial/HideInfo", null),
			Custom("Skipped", "ActionSystemTutorial/CompleteTutorial", null, step)));
		DialogDisplay dialog = GameObject.Find("Dialog").GetComponent<DialogDisplay>();
		Assert.Equal(LanguageManager.GetStringForKey("common.on"), GameObject.Find("HelpInfo").GetComponentInChildren<Text>().text);
		Assert.Equal(LanguageManager.GetStringForKey("common.off"), dialog.m_textLeft.text);
		Assert.True(dialog.m_animatorLeft.GetBool("IsVisible"));

		// A tap before the bubble has shown for 0.8 s is no skip.
		dialog.Skip();
		EngineHost.Run(0.2f);
		Assert.False(Tutorial.TutorialCompleted(step));
		// 900 ms of real time passes the 0.8 s, so this skip counts.
		System.Threading.Thread.Sleep(900);
		dialog.Skip();
		Play.Until(() => Play.OnServer(a => a.User["tutorial_completed"].AsArray().Any(s => (string)s == step)));
		Assert.Null(GameObject.Find("Dialog"));
		Assert.Null(GameObject.Find("HelpInfo"));

		bool again = false;
		// Completing the same step again brings no callback within half a second, because the step
		// was already reported.
		Tutorial.CompleteTutorial(step, (values, success) => again = true);
		EngineHost.Run(0.5f);
		Assert.False(again);
		UnityEngine.Object.Destroy(player.gameObject);
	}
	#endregion

	#region sequences
	[Fact]
	public void EverySequenceInResourcesNamesAnActionMethodItsParametersFit()
	{
		// The setting lists the classes whose methods sequences may call. Its method lists name
		// each method as Class/Method.
		SequenceSystemSetting setting = ScriptableObject.CreateInstance<SequenceSystemSetting>();
		setting.m_classListCondition = new List<string> { "ActionSystemCondition" };
		setting.m_classListEffect = new List<string> { "ActionSystemEffect" };
		setting.m_classListTarget = new List<string> { "ActionSystemTargeting" };
		setting.m_classListGeneric = new List<string> { "ActionSystemCamera", "ActionSystemContextVariable", "ActionSystemCustomMethod",
			"ActionSystemMaterial", "ActionSystemMecanim", "ActionSystemScene", "ActionSystemSound", "ActionSystemTutorial", "ActionSystemUnit" };
		Assert.Contains("ActionSystemCondition/TutorialState", setting.GetMethodList(ActionMethodType.ConditionMethod));
		Assert.Equal(typeof(ActionSystemEffect), setting.EffectMethodToClass["ImpactHP"]);
		List<string> generic = setting.m_methodListGeneric;
		Assert.Contains("ActionSystemTutorial/SetTutorialState", generic);

		Assert.NotEmpty(SequenceSystem.AllSequences);
		// Every generic step of every loaded sequence must name a listed method, and reading its
		// parameters must not throw.
		foreach (SequenceData sequence in SequenceSystem.AllSequences)
		{
			foreach (CustomStep step in sequence.m_actions.SelectMany(a => a.m_genericSteps))
			{
				Assert.Contains(step.m_function.m_method, generic);
				List<object> arguments = new List<object> { null, step };
				step.m_function.GetParameters(ref arguments, null);
			}
		}
	}

	[Fact]
	public void ASequenceBranchesOnItsConditions()
	{
		Play.Camp();
		string missing = "never_" + Guid.NewGuid().ToString("N");
		// The current state makes TutorialState true, while TutorialCompleted of a name never
		// completed is false.
		string state = Session.UserCurrent.TutoState.ToString();
		// With one condition false and one true, All goes to NotBoth and Any goes to Either. Both
		// of those raise Counted, which adds 1 twice, so count ends at 2.
		SequencePlayer player = Scene<SequencePlayer>(p => p.m_sequence = Sequence(
			Condition("OnStart", ConditionMode.All, "Both", "NotBoth",
				Method("ActionSystemCondition/TutorialCompleted", missing, "true"), Method("ActionSystemCondition/TutorialState", state)),
			Condition("OnStart", ConditionMode.Any, "Either", "Neither",
				Method("ActionSystemCondition/TutorialCompleted", missing, "true"), Method("ActionSystemCondition/TutorialState", state)),
			Custom("Both", "ActionSystemContextVariable/SetBoolVariable", null, "Both", "Yes", "false"),
			Custom("NotBoth", "ActionSystemContextVariable/SetBoolVariable", "Counted", "NotBoth", "Yes", "false"),
			Custom("Either", "ActionSystemContextVariable/SetBoolVariable", "Counted", "Either", "Yes", "false"),
			Custom("Neither", "ActionSystemContextVariable/SetBoolVariable", null, "Neither", "Yes", "false"),
			Custom("Counted", "ActionSystemContextVariable/SetNumberVariable", null, "count", "1", "Add", "false")));
		player.Trigger();

		Dictionary<string, object> context = SequenceSystem.Agent(player.gameObject).Sequences[0].m_context;
		// Keys starting with @ are left out, and ordinal order puts capitals first: Either,
		// NotBoth, count. Both and Neither are never set.
		Assert.Equal(new[] { "Either", "NotBoth", "count" }, context.Keys.Where(k => !k.StartsWith("@")).OrderBy(k => k, StringComparer.Ordinal));
		Assert.Equal(2, Convert.ToInt32(context["count"]));
		UnityEngine.Object.Destroy(player.gameObject);
	}
	#endregion

	#region effects
	[Fact]
	public void ASequenceEffectTicksOnItsTargetUntilItsEnd()
	{
		Play.Camp();
		GameObject target = new GameObject("Target");
		// An indirect 2 s effect on the objects in the context entry victims. When it starts it
		// raises Poisoned, which sets the poisoned flag.
		EffectStep poison = new EffectStep(Vector2.zero)
		{
			m_event = "OnStart", m_eventTriggered = "Poisoned", m_targetGroup = "victims", m_name = "poison", m_type = EffectType.Indirect,
			m_indirectTime = 2f, m_indirectTrigger = EffectIndirectTrigger.EachTick, m_intValue = -3
		};
		SequenceData data = Sequence(Custom("Poisoned", "ActionSystemContextVariable/SetBoolVariable", null, "poisoned", "Yes", "false"));
		data.m_actions[0].m_effects.Add(poison);
		Dictionary<string, object> context = new Dictionary<string, object> { { "victims", new List<object> { target } } };
		SequenceSystem.PlaySequence(data, context, target, target.transform);
		// The flag is already set when PlaySequence returns.
		Assert.True((bool)context["poisoned"]);

		EngineHost.Run(0.1f);
		Assert.True(EffectSystem.HasStatus(target, "poison"));
		EngineHost.Run(2.1f);
		// 0.1 plus 2.1 makes 2.2 s, past the 2 s duration, so the status is gone.
		Assert.False(EffectSystem.HasStatus(target, "poison"));
		UnityEngine.Object.Destroy(target);
	}

	[Fact]
	public void AStatusAppliesEachTickOnceAtItsEndOrOnceWhenAddedAndDoesNotStack()
	{
		Play.Camp();
		object target = new object();
		Effect Add(string p_name, EffectIndirectTrigger p_trigger, float p_time = 1.1f)
		{
			// Every status is worth 5 on one shared target, and its computed value is set
			// directly.
			Effect effect = new Effect(new EffectStep(Vector2.zero) { m_name = p_name, m_indirectTime = p_time, m_indirectTrigger = p_trigger, m_intValue = 5 }, null) { m_target = target };
			effect.m_computedEffectIntValue = 5;
			EffectSystem.AddStatus(target, effect);
			return effect;
		}
		Effect tick = Add("tick", EffectIndirectTrigger.EachTick);
		Effect end = Add("end", EffectIndirectTrigger.AtEnd, EffectSystem.m_tickRate);
		Effect late = Add("late", EffectIndirectTrigger.AtEnd);
		Effect raise = Add("raise", EffectIndirectTrigger.RaiseOnTrue);
		EngineHost.Run(0.1f);
		// This second tick is added after 0.1 s while tick is still present. It does not stack, so
		// it never accumulates.
		Effect again = Add("tick", EffectIndirectTrigger.EachTick);
		// The run makes 1.4 s in all, past the 1.1 s end of every status.
		EngineHost.Run(1.3f);

		// Ticks every 0.5 s: twice before its end at 1.1 s; AtEnd once, when it ends, on a tick or between two.
		Assert.Equal(10, tick.m_cumulatedComputedValueEffect);
		Assert.Equal(0, again.m_cumulatedComputedValueEffect);
		// RaiseOnTrue applies its 5 once.
		Assert.Equal(5, raise.m_cumulatedComputedValueEffect);
		Assert.Equal(5, end.m_cumulatedComputedValueEffect);
		Assert.Equal(5, late.m_cumulatedComputedValueEffect);
		Assert.False(EffectSystem.HasStatus(target, "tick") || EffectSystem.HasStatus(target, "raise") || EffectSystem.HasStatus(target, "end") || EffectSystem.HasStatus(target, "late"));
	}
	#endregion

	#region audio, analytics, debug tools, social
	[Fact]
	public void TheMusicSwitchIsPostedSavedAndReadBack()
	{
		Play.Camp();
		AkSoundEngine.Calls.Clear();
		GameObject emitter = new GameObject("Waterfall");
		// The emitter is inactive while its start event is set, so it posts Amb_Waterfall when
		// activated.
		emitter.SetActive(false);
		emitter.AddComponent<AudioEmitter>().m_eventOnStart = "Amb_Waterfall";
		emitter.SetActive(true);
		try
		{
			AudioGlobalEmitter.MusicEnabled = false;
			EngineHost.Frame();
			Assert.Contains("PostEvent Misc_Music_Off Listener", AkSoundEngine.Calls);
			Assert.Contains("PostEvent Amb_Waterfall Listener", AkSoundEngine.Calls);
			// LoadLocal reads the saved audio settings back: music off, sounds still on.
			AudioGlobalEmitter.Instance.LoadLocal();
			Assert.False(AudioGlobalEmitter.MusicEnabled);
			Assert.True(AudioGlobalEmitter.SoundsEnabled);
		}
		finally
		{
			// Music goes back on before the file is checked, so the saved file holds True.
			AudioGlobalEmitter.MusicEnabled = true;
			UnityEngine.Object.Destroy(emitter);
		}
		Assert.Contains("\"music\":\"True\"", File.ReadAllText(PathManager.PersistentDataPath + "audio.dat"));
	}

	[Fact]
	public void AnAccountCreationIsTrackedWithTheSavedTemporaryId()
	{
		Play.Camp();
		// The tracked events are cleared so Single sees only what this publish adds. Single throws
		// on zero events or on more than one.
		com.adjust.sdk.Adjust.TrackedEvents.Clear();
		NotificationSystem.Publish(new CreateAccountEvent());
		com.adjust.sdk.AdjustEvent register = com.adjust.sdk.Adjust.TrackedEvents.Single();
		Assert.Equal("ADJUST_TOKEN_REGISTER_DEV", register.eventToken);
		Assert.Equal(AuthenticationSystem.UserID, register.callbackParameters["user_id"]);
		// The temporary id is saved in ga.dat.
		Assert.Contains(TrackingAnalytics.TempGUID, File.ReadAllText(PathManager.PersistentDataPath + "ga.dat"));
	}

	[Fact]
	public void TheDebugToolsShowFrameRateEnvironmentAndAnswerOfTheServer()
	{
		Play.Camp();
		FPSCounter.SampleFPS(1f);
		Text fps = Scene<Text>(t => t.gameObject.AddComponent<FPSDisplay>().m_text = t);
		Text config = Scene<Text>(t => t.gameObject.AddComponent<RequestConfigDisplay>());
		InputField device = Scene<InputField>(f => f.gameObject.AddComponent<DeviceDisplay>());
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		// The console is captured inline because the wait condition reads the log while the
		// capture is still on.
		Console.SetOut(log);
		try
		{
			Scene<RequestTest>(null);
			Play.Until(() => log.ToString().Contains("Succeed") && FPSCounter.IsSampleReady);
			EngineHost.Run(2);
		}
		finally
		{
			Console.SetOut(console);
		}
		// Precision 1 compares to one decimal place, so the sampled rate must match one frame per
		// fixed step.
		Assert.Equal(1f / EngineHost.FixedStep, FPSCounter.FPS, 1);
		Assert.EndsWith("(30 fps)", fps.text);
		Assert.Equal(RequestManager.EnvironmentName + " (" + RequestManager.Instance.SettingName + ")", config.text);
		// Both sides fall back to empty, so a null id matches an empty field.
		Assert.Equal(RequestManager.AdvertisingID ?? string.Empty, device.text ?? string.Empty);
		UnityEngine.Object.Destroy(fps.gameObject);
		UnityEngine.Object.Destroy(config.gameObject);
		UnityEngine.Object.Destroy(device.gameObject);
	}

	[Fact]
	public void AfterARecordedBattleTheShareButtonShowsAndSharingGetsTheDialogsAnswer()
	{
		bool answered = false;
		Action<ReplayKitVideoShareResult> onAnswer = r => answered = true;
		ISN_ReplayKit.ActionShareDialogFinished += onAnswer;
		try
		{
			Play.Veteran();
			ReplayKitSystem.RecordEnabled = true;
			BattleTests.Fight(() => Session.CampaignCurrent.GetName());
			// Fleeing and confirming in the popup ends the recorded battle.
			GameObject.Find("BattleScene(Clone)/Flee").GetComponent<Button>().onClick.Invoke();
			UnityEngine.Object.FindObjectOfType<PopupTexts>().transform.Find("Flee").GetComponent<Button>().onClick.Invoke();
			Play.Until(() => UnityEngine.Object.FindObjectOfType<BattleResultDisplay>() != null, 20);

			// The result's share button shows once the recording has stopped.
			GameObject button = new GameObject("ShareButton");
			// The button starts inactive, and the condition below needs ReplayShare to activate
			// it.
			button.SetActive(false);
			ReplayShare share = Scene<ReplayShare>(s => s.m_buttonShare = button);
			Play.Until(() => button.activeSelf, 3);
			share.Share();
			Play.Until(() => answered, 1);
		}
		finally
		{
			ReplayKitSystem.RecordEnabled = false;
			ISN_ReplayKit.ActionShareDialogFinished -= onAnswer;
			// A disposed BattleTests clears the battle once recording is off and the handler is
			// removed.
			new BattleTests().Dispose();
		}
	}
	#endregion

	#region helpers
	// A scene object holding the component, its inspector values set before it wakes.
	static T Scene<T>(Action<T> p_set) where T : Component
	{
		// The object stays inactive while p_set runs, so the component wakes with those values. A
		// component already on the object is reused, otherwise one is added. One frame after
		// activation lets it start.
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T component = go.GetComponent<T>() ?? go.AddComponent<T>();
		p_set?.Invoke(component);
		go.SetActive(true);
		EngineHost.Frame();
		return component;
	}

	static SequenceData Sequence(params SequenceStep[] p_steps)
	{
		SequenceData data = ScriptableObject.CreateInstance<SequenceData>();
		data.name = "test";
		ActionData action = new ActionData();
		// All steps go into one action: ConditionStep items as its conditions and CustomStep items
		// as its generic steps. Other step types are dropped, so callers add effects to
		// m_actions[0] themselves.
		action.m_conditions.AddRange(p_steps.OfType<ConditionStep>());
		action.m_genericSteps.AddRange(p_steps.OfType<CustomStep>());
		data.m_actions.Add(action);
		return data;
	}

	static SerializedMethod Method(string p_method, params string[] p_parameters)
	{
		return new SerializedMethod { m_method = p_method, m_parameters = p_parameters.ToList() };
	}

	static CustomStep Custom(string p_event, string p_method, string p_then, params string[] p_parameters)
	{
		// p_then becomes the event the step raises after its call.
		return new CustomStep(Vector2.zero) { m_event = p_event, m_eventTriggered = p_then, m_function = Method(p_method, p_parameters) };
	}

	static ConditionStep Condition(string p_event, ConditionMode p_mode, string p_then, string p_else, params SerializedMethod[] p_conditions)
	{
		// p_then is raised when the conditions hold under p_mode, and p_else otherwise.
		return new ConditionStep(Vector2.zero) { m_event = p_event, m_mode = p_mode, m_eventTriggered = p_then, m_eventOnFail = p_else, m_conditions = p_conditions.ToList() };
	}
	#endregion
}
