using System;
using System.Linq;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BattleTests : IDisposable
{
	public void Dispose()
	{
		SceneManager.sceneLoaded -= SceneLoaded;
		PopupSystem.CloseAllPopups();
		// The world map hides the camp's camera; the host's camera outlives the camp scene here.
		s_camera?.SetActive(true);
		Play.Camp();
	}

	// Scenes are not written: what the map and UI scenes hold comes from the prefabs in Scenes/ as they load.
	internal static void SceneLoaded(Scene p_scene, LoadSceneMode p_mode)
	{
		string content = Session.MapCurrent != null && p_scene.name == Session.MapCurrent.m_nameKey ? "BattleMap" : p_scene.name == "BattleScene" || p_scene.name == "OutpostScene" ? p_scene.name : null;
		if (content != null)
		{
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("../tests/Game.Tests/Scenes/" + content));
		}
	}

	[Fact]
	public void TheWorldMapShowsTheStagesAndKeepsTheSeenOnes()
	{
		// A raid of another test drops its opponent from the map until the next sync.
		Camp();
		Session.SyncWorldmap();
		Play.Until(() => StagesContainer.PVPStages.Any(s => s.GetName() == "Grimbold"), 10);
		GameObject map = WorldMap();
		Assert.NotNull(Session.CampaignCurrent);
		Assert.NotEmpty(StagesContainer.PVEStages);
		Assert.Contains(StagesContainer.PVPStages, s => s.GetName() == "Grimbold");
		Play.Until(() => map.GetComponentsInChildren<OpenBattle>().Length >= 1 + StagesContainer.PVEStages.Count + StagesContainer.PVPStages.Count, 10);
		Assert.Contains(map.GetComponentsInChildren<BattleDisplay>(), d => d.m_name.text == "Grimbold");
		Assert.Contains(map.GetComponentsInChildren<OpenOutpost>(), o => o.m_title.text == "Grimbold");
		Assert.Contains(StagesContainer.PVEStages[0].GetName(), System.IO.File.ReadAllText(StagesContainer.DataPath));
		OpenWorldmap.DisplayWorldMap(false);
	}

	[Fact]
	public void ARaidStartsAgainstTheComputerArmyAndPaysItsTax()
	{
		PVEStage stage = null;
		int gold = 0;
		ConfirmBattle confirm = Confirm(() =>
		{
			stage = StagesContainer.PVEStages[0];
			gold = Session.UserCurrent.Bank.Get(CurrencyType.Freemium1);
			return stage.GetName();
		});
		Assert.Equal("Raid", confirm.GetComponent<ConfirmBattleDisplay>().m_title.text);
		confirm.Launch();
		Play.Until(() => BattleSystem.Status == BattleStatus.WaitingLanding && Group.m_allGroups.Count > 2, 30);
		Assert.Equal(gold - stage.GetBattleTax().m_values[0].m_value, Session.UserCurrent.Bank.Get(CurrencyType.Freemium1));
		Assert.Equal(stage.Data.m_army, Session.OpponentArmyCurrent);
		Assert.Contains(Group.m_allGroups, g => g.m_team == TeamPlayer.Passive && g.m_units.Count > 1);
	}

	[Fact]
	public void TheArmiesLandMeetAndFightUntilTheTimeIsUp()
	{
		Fight(() => Session.CampaignCurrent.GetName());
		Play.Until(() => Unit.m_allUnits.Where(u => u.m_team == TeamPlayer.Passive).All(u => u.HasFlag(UnitFlag.Dead)), 60);
		Assert.Contains(Unit.m_allUnits, u => u.m_team == TeamPlayer.Active && !u.HasFlag(UnitFlag.Dead));
		Assert.Equal(BattleStatus.InBattle, BattleSystem.Status);
		// Without orders the squads hold the landing objective only: 1 of 3 when the time is up is a loss.
		Play.Until(() => BattleSystem.Status != BattleStatus.InBattle, 70);
		Assert.Equal(BattleStatus.ActiveLose, BattleSystem.Status);
		Assert.True(TimerSystem.TimeCurrent >= Session.MapCurrent.m_time);
		Assert.Equal(1, Objective.NbObjective(ObjectiveOwner.PlayerActive));
		Play.Until(() => PopupSystem.DisplayingPopup, 20);
	}

	[Fact]
	public void ARaidWonByItsObjectivesPaysTheRewardCountedUpByItsPopupAndUploadsTheReplay()
	{
		PVEStage stage = null;
		int pearls = 0;
		Fight(() =>
		{
			stage = StagesContainer.PVEStages[0];
			pearls = Session.UserCurrent.Bank.Get(CurrencyType.Freemium2);
			return stage.GetName();
		});
		string upload = Session.ReplayUploadInfo.m_uploadURL;
		int score = Session.LeagueCurrent.UserEntry.Score;
		Play.Until(() => Unit.m_allUnits.Where(u => u.m_team == TeamPlayer.Passive).All(u => u.HasFlag(UnitFlag.Dead)), 60);
		TakeTheObjectives();
		Play.Until(() => UnityEngine.Object.FindObjectOfType<BattleResultDisplay>() != null && Session.ReplayUploadInfo == null, 20);
		BattleResultDisplay popup = UnityEngine.Object.FindObjectOfType<BattleResultDisplay>();
		Assert.Equal("You won the raid against the skulls on " + LanguageManager.GetStringForKey(Session.MapCurrent.m_nameKey), popup.m_info.text);
		Assert.Equal(pearls + stage.GetReward().ComputeRewardPrice(1f).Value(CurrencyType.Freemium2), Session.UserCurrent.Bank.Get(CurrencyType.Freemium2));
		Assert.Equal(score + stage.GetReward().ComputeRewardLeaguePoint(1f), Session.LeagueCurrent.UserEntry.Score);
		// The popup counts the reward up as it shows the objectives taken, to what the server paid.
		int paid = Session.UserCurrent.Bank.Get(CurrencyType.Freemium2) - pearls;
		Play.Until(() => popup.m_resourcesDisplay.m_price.Value(CurrencyType.Freemium2) > 0, 5);
		Assert.True(popup.m_resourcesDisplay.m_price.Value(CurrencyType.Freemium2) < paid);
		Play.Until(() => popup.m_resourcesDisplay.m_price.Value(CurrencyType.Freemium2) == paid, 5);
		using (var http = new System.Net.Http.HttpClient())
		{
			Assert.NotEmpty(http.GetByteArrayAsync(upload).Result);
		}
		popup.transform.Find("Exit").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Play.Until(() => Play.Scene == "CampScene", 30);
		Assert.DoesNotContain(stage, StagesContainer.PVEStages);
	}

	[Fact]
	public void ADragGivesTheSelectedSquadAnOrderItFollows()
	{
		Fight(() => Session.CampaignCurrent.GetName());
		Group group = Group.m_allGroups.First(g => g.m_team == TeamPlayer.Active && g.m_units.Count > 0);
		Vector3 destination = group.m_move.Centroid + new Vector3(0, 0, -8);
		InputSystem input = UnityEngine.Object.FindObjectOfType<InputSystem>();
		// The player's finger on the squad (no raycasts here), dragged to the destination and lifted.
		Squad.Selected = group.m_squad;
		input.UpdateInput(InputType.PointerDown);
		input.UpdateInput(InputType.Drag);
		ActiveOrderSystem.ActiveOrderPosition = destination;
		input.UpdateInput(InputType.PointerUp);
		Assert.Null(Squad.Selected);
		Assert.Equal(MoveType.Player, group.m_move.m_moveType);
		Play.Until(() => Vector3.Distance(group.m_move.Centroid, destination) < 2, 20);
	}

	[Fact]
	public void FleeingARaidCountsAsALossAndReturnsToTheCamp()
	{
		ConfirmBattle confirm = Confirm(() => "Grimbold");
		confirm.Launch();
		Assert.NotNull(WorldMapPopup.BattleToConfirm);
		Assert.StartsWith("Players defend with their best squads", GameObject.Find("HelpInfo/Text").GetComponent<UnityEngine.UI.Text>().text);
		confirm.Launch();
		Play.Until(() => BattleSystem.Status == BattleStatus.WaitingLanding && Group.m_allGroups.Count > 2, 30);
		Assert.Equal("Grimbold", Session.OpponentArmyCurrent.m_ownerName);
		EngineHost.Frame();
		GameObject.Find("BattleScene(Clone)/Flee").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		PopupTexts confirmFlee = UnityEngine.Object.FindObjectOfType<PopupTexts>();
		Assert.Equal("Leave the battle?", confirmFlee.m_text.text);
		confirmFlee.transform.Find("Flee").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Play.Until(() => Play.Scene == "CampScene", 30);
		Assert.Equal(BattleStatus.NoBattle, BattleSystem.Status);
		Assert.DoesNotContain(StagesContainer.PVPStages, s => s.GetName() == "Grimbold");
	}

	[Fact]
	public void AResultTheServerRefusesShowsItsErrorPopup()
	{
		ConfirmBattle confirm = Confirm(() => StagesContainer.PVEStages[0].GetName());
		confirm.Launch();
		Play.Until(() => BattleSystem.Status == BattleStatus.WaitingLanding && Group.m_allGroups.Count > 2, 30);
		// A game the server does not know (lost on its side).
		Session.GameId = "lost";
		EngineHost.Frame();
		GameObject.Find("BattleScene(Clone)/Flee").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		UnityEngine.Object.FindObjectOfType<PopupTexts>().transform.Find("Flee").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Play.Until(() => UnityEngine.Object.FindObjectsOfType<PopupTexts>().Any(p => p.name == "UIPopupBattleResultError(Clone)"), 30);
		PopupTexts error = UnityEngine.Object.FindObjectsOfType<PopupTexts>().First(p => p.name == "UIPopupBattleResultError(Clone)");
		Assert.Equal("Result not sent", error.m_title.text);
		Assert.Equal("Something went wrong. Please try again.", error.m_text.text);
		error.transform.Find("GiveUp").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Play.Until(() => Play.Scene == "CampScene", 30);
	}

	[Fact]
	public void ATaxTheBankCannotPayIsCompletedWithPremium()
	{
		ConfirmBattle confirm = Confirm(() =>
		{
			// The premium to complete it with: other tests spend it.
			Play.Server.Seed(s => { GameServer.Account a = s.AccountByToken(RequestManager.Instance.Token); a.Money["Freemium1"] = 5; a.Money["Premium"] = 100; });
			Session.RefreshBank();
			Play.Until(() => Session.UserCurrent.Bank.Get(CurrencyType.Freemium1) == 5, 10);
			return StagesContainer.PVEStages.Last().GetName();
		});
		int premium = Session.UserCurrent.Bank.Get(CurrencyType.Premium);
		confirm.Launch();
		PopupMissingResources missing = UnityEngine.Object.FindObjectOfType<PopupMissingResources>();
		int price = int.Parse(missing.m_premiumPrice.text);
		Assert.True(price > 0);
		missing.OnBuyButtonClick();
		Play.Until(() => BattleSystem.Status == BattleStatus.WaitingLanding, 30);
		Assert.Equal(premium - price, Session.UserCurrent.Bank.Get(CurrencyType.Premium));
		Assert.Equal(0, Session.UserCurrent.Bank.Get(CurrencyType.Freemium1));
	}

	[Fact]
	public void ADefensePlanIsCreatedCopiedErasedAndItsOrdersAreReadBack()
	{
		Plan();
		Multiplan multiplan = UnityEngine.Object.FindObjectOfType<Multiplan>();
		multiplan.CreateCopy();
		Play.Until(() => Session.UserCurrent.IndexPlanSelected == 1 && Session.PlanEdited.m_squads.Count > 0 && !string.IsNullOrEmpty(Session.PlanEdited.m_id) && DeploymentSystem.Init, 30);
		string map = Session.MapCurrent.m_nameKey;
		Assert.Equal(2, Session.UserCurrent.GetBattleplan(map).m_plans.Count);
		multiplan = UnityEngine.Object.FindObjectOfType<Multiplan>();
		multiplan.DisplayPopup(0);
		multiplan.ErasePlan();
		Play.Until(() => Session.UserCurrent.GetBattleplan(map).m_plans.Count == 1 && !AutoSaveSystem.Saving, 10);
		// The squad's banner dropped back on the squad gives no order; dragged away, its order is auto-saved
		// and comes back from the server on a new log-in.
		Squad squad = Session.PlanEdited.m_squads[0];
		ElementInteraction banner = squad.m_group.m_groupEdition.OrderGameObject.GetComponent<ElementInteraction>();
		Drag(banner, squad.Position);
		Assert.Null(squad.m_order);
		Drag(banner, new Vector3(2, 0, -6));
		Assert.NotNull(squad.m_order.m_transformWaypoint);
		Play.Until(() => !AutoSaveSystem.Dirty && !AutoSaveSystem.Saving, 30);
		// A squad whose data has no bonus entry is read all the same; a squad with no data, here with a
		// hero of a level that no unit bears, is left out.
		Play.Relog(a => GameServer.J.Objs(a.D["battle_plans"]).Where(p => GameServer.J.Objs(p["squads"]).Any()).ToList().ForEach(p =>
		{
			foreach (System.Text.Json.Nodes.JsonObject q in GameServer.J.Objs(p["squads"]))
			{
				System.Text.Json.Nodes.JsonObject data = System.Text.Json.Nodes.JsonNode.Parse(GameServer.J.Str(q["data"])).AsObject();
				data.Remove("bonus");
				q["data"] = data.ToJsonString();
			}
			p["squads"].AsArray().Add(new System.Text.Json.Nodes.JsonObject { ["units"] = new System.Text.Json.Nodes.JsonArray(), ["hero"] = "unit.nobody.name", ["level"] = 3 });
		}));
		Army plan = Session.UserCurrent.GetBattleplan(map).m_plans.Single();
		Assert.Equal(new Vector3(2, 0, -6), Assert.Single(plan.m_squads).m_order.m_destination);
	}

	[Fact]
	public void PracticeFightsTheOwnPlanAndShowsItsResult()
	{
		Plan();
		UnityEngine.Object.FindObjectOfType<Practice>().m_practiceButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Play.Until(() => BattleSystem.Status == BattleStatus.WaitingLanding && Group.m_allGroups.Count > 1, 30);
		Assert.True(Session.Practice);
		EngineHost.Frame();
		GameObject.Find("BattleScene(Clone)/Start").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Play.Until(() => BattleSystem.Status == BattleStatus.ActiveWin || BattleSystem.Status == BattleStatus.ActiveLose, 70);
		Play.Until(() => UnityEngine.Object.FindObjectOfType<BattleResultDisplay>() != null, 10);
		Assert.Equal("UIPopupBattleResultPractice(Clone)", UnityEngine.Object.FindObjectOfType<BattleResultDisplay>().name);
		UnityEngine.Object.FindObjectOfType<BattleResultDisplay>().transform.Find("Exit").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Play.Until(() => Session.State == UserState.EditingPassive && DeploymentSystem.Init, 30);
	}

	[Fact]
	public void TheHeroesSkillsArePlacedInTheirPlanAndActInItsPractice()
	{
		Plan();
		foreach (string name in new[] { "unit.sculptor.name", "unit.priestess.name" }.Where(h => !Session.PlanEdited.m_squads.Any(q => q.m_hero.m_nameKey == h)))
		{
			Squad squad = Session.PlanEdited.AddSquad(TeamPlayer.Passive, Session.PlanEdited.m_squads.Count);
			squad.m_hero = Session.AllUnits.Find(u => u.m_nameKey == name);
			squad.Fill(Session.AllUnits.Find(u => u.m_nameKey == "unit.peasant.name"), false);
			squad.SetDeployPosition(DeploymentSystem.Position(squad.m_index, TeamPlayer.Passive), true, false);
			squad.Load();
		}
		// The dwarf's trap and ice trap, the sculptor's meteor and teleporter (both heroes of level 3), the priestess's bird.
		Play.Until(() => Session.PlanEdited.m_squads.SelectMany(q => q.m_bonuses).Select(b => b.GetBonusType()).Distinct().Count() == 5, 5);
		// The player drags each skill onto the attackers' landing (the meteor onto the left turtle, the orb far off) and lets it go.
		Vector3 left = new Vector3(-5, 0, -8), orb = new Vector3(-20, 0, 20);
		var places = new System.Collections.Generic.Dictionary<string, Vector3> { { "TrapFlask", new Vector3(0, 0, -8) }, { "IceTrap", left }, { "Bird", left }, { "Meteor", new Vector3(-6, 0, -14) }, { "Teleporter", orb } };
		foreach (ElementInteraction skill in UnityEngine.Object.FindObjectsOfType<ElementInteraction>().Where(e => places.ContainsKey(e.name.Split('_')[0])))
		{
			skill.transform.position = places[skill.name.Split('_')[0]];
			skill.m_onPointerUp.Invoke();
		}
		Play.Until(() => !AutoSaveSystem.Dirty && !AutoSaveSystem.Saving, 30);
		UnityEngine.Object.FindObjectOfType<Practice>().m_practiceButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Play.Until(() => BattleSystem.Status == BattleStatus.WaitingLanding && Group.m_allGroups.Count > 4, 30);
		Func<Group, string, bool> hero = (g, h) => g.m_team == TeamPlayer.Passive && g.m_squad.m_hero.m_nameKey == h;
		Group priestess = Group.m_allGroups.Single(g => hero(g, "unit.priestess.name")), sculptor = Group.m_allGroups.Single(g => hero(g, "unit.sculptor.name"));
		// The units' life (what their life bars would show) is private.
		Func<Group, int> life = g => g.m_units.Sum(u => (int)typeof(UnitLife).GetField("_lifeCurrent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(u.m_life));
		var attackers = Group.m_allGroups.Where(g => g.m_team == TeamPlayer.Active).ToDictionary(g => g, life);
		EngineHost.Frame();
		GameObject.Find("BattleScene(Clone)/Start").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		// Far from the defenders, the meteor hits the left squad and the trap the right one; the ice trap freezes the left one.
		Play.Until(() => attackers.All(a => life(a.Key) < a.Value) && attackers.Keys.Any(g => g.OneUnitHasFlag(UnitFlag.Frozen) && g.m_move.Centroid.x < -3), 5);
		// The bird sends the priestess's squad where it saw an attacker (within its radius of 5), the orb takes the sculptor's away at 10 s.
		Play.Until(() => priestess.m_move.m_moveType == MoveType.Player && Vector3.Distance(priestess.m_move.CurrentDestination, left) < 5, 5);
		Play.Until(() => Vector3.Distance(sculptor.m_move.Centroid, orb) < 2, 15);
	}

	[Fact]
	public void AConquestWonTakesTheOutpostWithAPlanForItAndTheDefendersLoot()
	{
		Army();
		GameServer.Account defender = OtherPlayer("Defender", "map.outpost.2");
		// Held by another player with pearls to lose; the player keeps no plan for it.
		Play.OnServer(a => GameServer.J.Objs(a.D["battle_plans"]).Where(p => GameServer.J.Str(p["outpost_name_key"]) == "map.outpost.2").ToList().All(a.List("battle_plans").Remove));
		Play.Server.Seed(s => defender.Money["Freemium2"] = 1000);
		Session.SyncLeague();
		Func<Outpost> outpost = () => StagesContainer.Outposts.Single(o => o.Data.m_map.m_nameKey == "map.outpost.2");
		Play.Until(() => outpost().OwnerName == "Defender", 10);
		int pearls = Session.UserCurrent.Bank.Get(CurrencyType.Freemium2);
		Fight(() => null, outpost);
		TakeTheObjectives();
		Play.Until(() => UnityEngine.Object.FindObjectOfType<BattleResultDisplay>() != null && !Session.LevelLoading, 20);
		Play.Settle();
		Assert.Equal(OutpostOwner.Me, outpost().Owner);
		Assert.False(string.IsNullOrEmpty(Session.UserCurrent.GetBattleplan("map.outpost.2").m_plans.Single().m_id));
		int loot = Session.UserCurrent.Bank.Get(CurrencyType.Freemium2) - pearls;
		Assert.Equal(1000 - loot, Play.OnServer(a => GameServer.J.Int(defender.Money["Freemium2"])));
	}

	[Fact]
	public void TheWorldMapsInfoPopupsOpenWithTheirData()
	{
		Camp();
		// Another player's conquest of Grimbold's outpost is under way: the outpost can't be attacked, its shield info opens.
		GameServer.Account raider = OtherPlayer("Raider");
		Play.Server.Seed(s => s.Dispatch(new GameServer.Call { Account = raider, Now = GameServer.GameState.Timestamp() }, "conquest_pvp_start_battle", new System.Text.Json.Nodes.JsonObject { ["outpost_name_key"] = "Vindil" }));
		Session.SyncLeague();
		Play.Until(() => StagesContainer.Outposts.Single(o => o.Data.m_map.m_nameKey == "Vindil").UnderAttack, 10);
		GameObject map = WorldMap();
		Play.Until(() => map.GetComponentsInChildren<OpenOutpost>().Any(o => o.m_title.text == "Grimbold"), 10);
		OpenOutpost grimbold = map.GetComponentsInChildren<OpenOutpost>().First(o => o.m_title.text == "Grimbold");
		Assert.Equal("Under attack!", grimbold.m_underAttackText.text);
		grimbold.Open();
		Assert.Equal("Grimbold", map.GetComponentInChildren<OutpostShieldDisplay>().m_title.text);
		// The player's own details, from the camp's marker on the map.
		GameObject point = new GameObject("Camp", typeof(UnityEngine.UI.Image));
		point.transform.SetParent(map.transform, false);
		OpenCamp camp = new GameObject("OpenCamp").AddComponent<OpenCamp>();
		camp.transform.SetParent(point.transform, false);
		camp.OpenInfo();
		Assert.Equal(Session.LeagueCurrent.UserEntry.Score.ToString(), map.GetComponentInChildren<PlayerDetailsDisplay>().m_score.text);
		Assert.NotNull(map.GetComponentInChildren<RefillTroopButton>());
		// A launch without an army asks for one.
		Session.UserCurrent.ActiveArmy.Clear();
		map.GetComponentsInChildren<BattleDisplay>().First().GetComponent<OpenBattle>().Launch();
		map.GetComponentInChildren<ConfirmBattle>().Launch();
		Assert.Equal("No army", GameObject.Find("UIPopupNeedActiveArmy(Clone)/Title").GetComponent<UnityEngine.UI.Text>().text);
		OpenWorldmap.DisplayWorldMap(false);
		// A terrain zone of a battle map tells its name.
		MapArea zone = new GameObject("Zone") { tag = "Quicksand" }.AddComponent<MapArea>();
		EngineHost.Frame();
		zone.DisplayInfo();
		Assert.Equal("Quicksand", UnityEngine.Object.FindObjectOfType<MapAreaDisplay>().m_title.text);
		UnityEngine.Object.Destroy(zone.gameObject);
		MapArea.CleanPopup();
	}

	// The player's drag of an order banner to p_to (no touches here: its events as the input system raises them).
	static void Drag(ElementInteraction p_banner, Vector3 p_to)
	{
		p_banner.m_onPointerDown.Invoke();
		p_banner.transform.position = p_to;
		p_banner.m_onDrag.Invoke();
		p_banner.m_onPointerUp.Invoke();
		EngineHost.Frame();
	}

	// The defense plan of an outpost the player holds, opened from the world map, with one squad in it.
	static void Plan()
	{
		Army();
		if (!StagesContainer.Outposts.Any(o => o.Owner == OutpostOwner.Me))
		{
			Play.Server.Seed(s => s.GiveOutpost(AuthenticationSystem.UserID, "map.outpost.2", 0));
			Session.SyncLeague();
			Play.Until(() => StagesContainer.Outposts.Any(o => o.Owner == OutpostOwner.Me), 10);
		}
		Outpost outpost = StagesContainer.Outposts.First(o => o.Owner == OutpostOwner.Me);
		GameObject map = WorldMap();
		Play.Until(() => map.GetComponentsInChildren<OpenOutpost>().Length > 0, 10);
		OpenOutpost view = map.GetComponentsInChildren<OpenOutpost>().First(o => o.transform.parent.name == outpost.LocationIndex.ToString());
		view.Open();
		if (UnityEngine.Object.FindObjectOfType<ConfirmOpenOutpost>() == null)
		{
			// The first tap harvests a full mine.
			view.Open();
		}
		UnityEngine.Object.FindObjectOfType<ConfirmOpenOutpost>().Open();
		Play.Until(() => Session.State == UserState.EditingPassive && DeploymentSystem.Init, 30);
		if (string.IsNullOrEmpty(Session.PlanEdited.m_id))
		{
			UnityEngine.Object.FindObjectOfType<Multiplan>().CreatePlan();
			Play.Until(() => !string.IsNullOrEmpty(Session.PlanEdited.m_id) && DeploymentSystem.Init, 30);
		}
		if (Session.PlanEdited.m_squads.Count == 0)
		{
			Squad squad = Session.PlanEdited.AddSquad(TeamPlayer.Passive, 0);
			squad.m_hero = Session.UserCurrent.UnitRoster.Heroes()[0].UnitData;
			squad.Fill(Session.AllUnits.Find(u => u.m_nameKey == "unit.peasant.name"), false);
			squad.SetDeployPosition(DeploymentSystem.Position(0, TeamPlayer.Passive), true, false);
			squad.Load();
			AutoSaveSystem.Dirty = true;
			Play.Until(() => !AutoSaveSystem.Dirty, 30);
		}
	}

	// The world map's battle named p_name (or the outpost p_outpost), read once the map is open; its confirm
	// popup opened by the player's tap.
	static ConfirmBattle Confirm(Func<string> p_name, Func<Outpost> p_outpost = null)
	{
		Army();
		GameObject map = WorldMap();
		string name = p_name();
		if (p_outpost != null)
		{
			Play.Until(() => map.GetComponentsInChildren<OpenOutpost>().Length > 0, 10);
			map.GetComponentsInChildren<OpenOutpost>().First(o => o.transform.parent.name == p_outpost().LocationIndex.ToString()).Open();
		}
		else
		{
			Play.Until(() => map.GetComponentsInChildren<BattleDisplay>().Any(d => d.m_name.text == name), 10);
			map.GetComponentsInChildren<BattleDisplay>().First(d => d.m_name.text == name).GetComponent<OpenBattle>().Launch();
		}
		return map.GetComponentInChildren<ConfirmBattle>();
	}

	// The battle launched, landed and started by the player's start button.
	internal static void Fight(Func<string> p_name, Func<Outpost> p_outpost = null)
	{
		ConfirmBattle confirm = Confirm(p_name, p_outpost);
		confirm.Launch();
		// Below three turtles the first launch of a PVP battle only warns the player.
		if (WorldMapPopup.BattleToConfirm != null)
		{
			confirm.Launch();
		}
		Play.Until(() => BattleSystem.Status == BattleStatus.WaitingLanding && DeploymentSystem.Init, 30);
		EngineHost.Frame();
		GameObject.Find("BattleScene(Clone)/Start").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Play.Until(() => BattleSystem.Status == BattleStatus.InBattle, 5);
	}

	// The player's orders: every squad onto each objective in turn, until the battle is won.
	static void TakeTheObjectives()
	{
		foreach (Objective objective in Objective.m_allObjectives.ToList())
		{
			foreach (Group group in Group.m_allGroups.Where(g => g.m_team == TeamPlayer.Active))
			{
				group.MoveTo(objective.transform.position, MoveType.Player);
			}
			Play.Until(() => objective.m_owner == ObjectiveOwner.PlayerActive, 30);
		}
		Play.Until(() => BattleSystem.Status == BattleStatus.ActiveWin, 5);
	}

	// Another player's account on the server (as another device makes it), holding p_outpost with an empty defense plan.
	static GameServer.Account OtherPlayer(string p_nick, string p_outpost = null)
	{
		var call = new GameServer.Call { Now = GameServer.GameState.Timestamp() };
		Play.Server.Seed(s =>
		{
			s.Dispatch(call, "user_create", new System.Text.Json.Nodes.JsonObject { ["nick"] = p_nick });
			if (p_outpost != null)
			{
				s.Dispatch(call, "user_battleplans_new", new System.Text.Json.Nodes.JsonObject { ["index"] = 0, ["outpost_name_key"] = p_outpost, ["squads"] = new System.Text.Json.Nodes.JsonArray() });
				s.GiveOutpost(call.Account.Id, p_outpost, 0);
			}
		});
		return call.Account;
	}

	// The camp, with the tutorial done; the map and UI scenes get their content as they load.
	static void Camp()
	{
		Play.Veteran();
		SceneManager.sceneLoaded -= SceneLoaded;
		SceneManager.sceneLoaded += SceneLoaded;
	}

	// The camp with an army as the player sets it up: each hero leads a full squad of peasants. Battles and
	// taxes of other tests cost troops and gold; the camps' and mines' production is granted on the server
	// and read back on a new log-in.
	static void Army()
	{
		Camp();
		UnitData peasant = Session.AllUnits.Find(u => u.m_nameKey == "unit.peasant.name");
		if (Session.UserCurrent.UnitRoster.NumberOfUnit(peasant) < 15 || Session.UserCurrent.Bank.Get(CurrencyType.Freemium1) < 300)
		{
			Play.Relog(account =>
			{
				account.List("troops").OfType<System.Text.Json.Nodes.JsonObject>().First(t => GameServer.J.Str(t["unit_name_key"]) == peasant.m_nameKey)["quantity"] = 15;
				account.Money["Freemium1"] = Math.Max(300, GameServer.J.Int(account.Money["Freemium1"]));
			});
		}
		Army army = Session.UserCurrent.ActiveArmy;
		for (int i = 0; i < Session.UserCurrent.NbTurtleUnlocked; i++)
		{
			Squad squad = army.m_squads.Find(q => q.m_index == i) ?? army.AddSquad(TeamPlayer.Active, i);
			squad.m_hero = Session.UserCurrent.UnitRoster.Heroes()[i].UnitData;
			squad.Fill(peasant, army, false);
		}
		AutoSaveSystem.Dirty = true;
	}

	internal static GameObject s_camera;

	// The camp's world map (the camp scene holds OpenWorldmap), opened by its button.
	static GameObject WorldMap()
	{
		Camp();
		return OpenMap();
	}

	internal static GameObject OpenMap()
	{
		s_camera = Camera.main.gameObject;
		OpenWorldmap open = new GameObject("OpenWorldmap").AddComponent<OpenWorldmap>();
		open.m_popupWorldmap = Resources.Load<GameObject>("UIWorldmap");
		EngineHost.Frame();
		open.OpenWorldMap();
		EngineHost.Frame();
		return UnityEngine.Object.FindObjectOfType<WorldMapPopup>().gameObject;
	}
}
