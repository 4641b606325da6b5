using System;
using System.Collections;
using System.Linq;
using System.Text.Json.Nodes;
using EVDENIX.Unity;
using GameServer;
using Unity.EVDENIX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Units, heroes and the army: hero shop, evolutions and forge, refill, squads, shipyard.
public class ArmyTests
{
	[Fact]
	public void BuyingAHeroFromTheShopAddsItToTheRoster()
	{
		Veteran();
		UnitData priestess = Unit("unit.priestess.name");
		int freemium = Session.UserCurrent.Bank.Get(CurrencyType.Freemium1);
		Assert.Null(Roster.GetStock(priestess));

		GameObject shop = new GameObject("BuySystem");
		shop.AddComponent<BuySystem>().m_popupBuyHero = Resources.Load<GameObject>("UIPopupBuyHero");
		Hidden<GridHero>().OpenBuyHero();
		Carousel carousel = PopupSystem.CurrentPopup.GetComponentInChildren<Carousel>();
		GameObject cell = carousel.m_list.Cast<Transform>().First(c => c.GetComponent<UnitDataDisplay>().m_unit == priestess).gameObject;
		cell.GetComponent<CarouselCell>().CellPressed();

		GameObject info = PopupSystem.CurrentPopup;
		Assert.Equal("popup_info_hero", info.GetComponent<Popup>().m_name);
		info.transform.Find("Button").GetComponent<Button>().onClick.Invoke();
		Assert.Equal(freemium - 300, Session.UserCurrent.Bank.Get(CurrencyType.Freemium1));
		AskUntil("heroes_get", () => Roster.GetStock(priestess) != null && Session.UserCurrent.Bank.Get(CurrencyType.Freemium1) == freemium - 300);
		Assert.Equal(1, Roster.GetStock(priestess).Number);
		Assert.Equal(1, priestess.GetUnitLevel());
		Assert.False(PopupSystem.DisplayingPopup);
		UnityEngine.Object.Destroy(shop);
	}

	[Fact]
	public void AHeroAlreadyOwnedCannotBeBoughtAgain()
	{
		Veteran();
		UnitData dwarf = Unit("unit.dwarf.name");
		GameObject shop = new GameObject("BuySystem");
		shop.AddComponent<BuySystem>().m_popupBuyHero = Resources.Load<GameObject>("UIPopupBuyHero");
		BuySystem.OpenBuyHero();
		EngineHost.Run(0.2f);
		GameObject cell = PopupSystem.CurrentPopup.GetComponentInChildren<Carousel>().m_list.Cast<Transform>().First(c => c.GetComponent<UnitDataDisplay>().m_unit == dwarf).gameObject;
		Assert.Contains(dwarf.LocalizedName, cell.GetComponent<BuyHeroCell>().m_textRecruited.text);
		cell.GetComponent<CarouselCell>().CellPressed();
		EngineHost.Run(0.2f);
		Assert.False(PopupSystem.CurrentPopup.GetComponent<BuyUnit>().m_button.activeSelf);
		PopupSystem.CloseAllPopups();
		UnityEngine.Object.Destroy(shop);
	}

	[Fact]
	public void TheForgeTrainsATroopEvolutionThatMakesTheTroopStronger()
	{
		Veteran();
		Gems();
		UnitData peasant = Unit("unit.peasant.name");
		int level = peasant.GetUnitLevel();
		int hp = Hp(peasant);
		ForgeCampDisplay forge = Hidden<ForgeCampDisplay>();
		if (!Tutorial.TutorialCompleted("forge"))
		{
			forge.Buy();
		}

		forge.OpenPopup();
		EngineHost.Run(0.2f);
		Press("Info");
		PopupInfoDisplay info = PopupSystem.CurrentPopup.GetComponent<PopupInfoDisplay>();
		Assert.Equal(new[] { "Forge", "The forge makes your troops stronger." }, new[] { info.TitleLabel.text, info.DescriptionLabel.text });
		Press("Close");
		Card(peasant).GetComponent<CellSelectionDisplay>().Select();
		EngineHost.Run(0.2f);
		Assert.Equal("popup_forge_evolution", PopupSystem.CurrentPopup.GetComponent<Popup>().m_name);
		Press("Buy");
		Assert.Same(peasant, UnitEvolutionsContainer.GetUpgradingEvolution().UnitData);
		Assert.False(PopupSystem.DisplayingPopup);
		AskUntil("troops_get", () => Training(peasant));

		// The forge opens on the evolution in training, which the player speeds up with premium.
		int premium = Session.UserCurrent.Bank.Get(CurrencyType.Premium);
		forge.OpenPopup();
		EngineHost.Run(0.2f);
		Press("Accelerate");
		Play.Until(() => peasant.GetUnitLevel() == level + 1);
		Assert.True(Hp(peasant) > hp);
		Assert.True(Session.UserCurrent.Bank.Get(CurrencyType.Premium) < premium);
		AskUntil("troops_get", () => !Training(peasant) && peasant.GetUnitLevel() == level + 1);
		PopupSystem.CloseAllPopups();
	}

	[Fact]
	public void AHeroEvolutionWaitsForTheOneInTrainingAndForTheMoney()
	{
		Veteran();
		Gems();
		UnitData archer = Unit("unit.archer.name"), dwarf = Unit("unit.dwarf.name");
		ForgeCampDisplay forge = Hidden<ForgeCampDisplay>();
		if (!Tutorial.TutorialCompleted("forge"))
		{
			forge.Buy();
		}
		forge.OpenPopup();
		EngineHost.Run(0.2f);
		Card(archer).GetComponent<CellSelectionDisplay>().Select();
		EngineHost.Run(0.2f);
		Press("Buy");
		AskUntil("troops_get", () => Training(archer));

		// The hero tent lists the heroes; the dwarf's dearest evolution is asked for.
		Hidden<HeroTentDisplay>().Upgrade();
		EngineHost.Run(0.2f);
		PopupSystem.CurrentPopup.GetComponentsInChildren<HeroUpgrade>().First(h => h.GetComponent<UnitDataDisplay>().m_unit == dwarf).m_button.onClick.Invoke();
		EngineHost.Run(0.2f);
		Assert.Equal("popup_upgrade_hero", PopupSystem.CurrentPopup.GetComponent<Popup>().m_name);
		UnitEvolution dearest = UnitEvolutionsContainer.GetUpgradableEvolutions(dwarf).OrderBy(e => e.NextEvolution.m_upgrade.m_price.m_values[0].m_value).Last();
		Money price = dearest.NextEvolution.m_upgrade.m_price.m_values[0];
		Assert.True(Session.UserCurrent.Bank.Get(price.m_currency) < price.m_value);
		Card(dwarf, dearest).GetComponent<CellSelectionDisplay>().Select();
		EngineHost.Run(0.2f);
		Press("Buy");
		Assert.Equal("popup_accelerate_other", PopupSystem.CurrentPopup.GetComponent<Popup>().m_name);

		// Speeding up the troops lets the hero's turn come, but the bank lacks its price.
		int premium = Session.UserCurrent.Bank.Get(CurrencyType.Premium);
		Press("Buy");
		Assert.Equal("popup_missing_resources", PopupSystem.CurrentPopup.GetComponent<Popup>().m_name);
		Play.Until(() => UnitEvolutionsContainer.GetUpgradingEvolution() == null);
		Assert.False(dearest.Upgrading);
		AskUntil("troops_get", () => !Training(archer) && Session.UserCurrent.Bank.Get(CurrencyType.Premium) < premium);
		PopupSystem.CloseAllPopups();
	}

	[Fact]
	public void TheShipyardShowsOneTurtlePerUnlockedSquadAndTurtlesLand()
	{
		Veteran();
		GameObject shipyard = new GameObject("Shipyard");
		shipyard.SetActive(false);
		for (int i = 1; i <= Session.Data.m_maxNbSquad; i++)
		{
			new GameObject("Turtle" + i).AddComponent<CampNode>().m_levelAppear = i;
			GameObject.Find("Turtle" + i).transform.SetParent(shipyard.transform);
		}
		shipyard.AddComponent<ShipyardDisplay>().m_upgradeDisplay = shipyard.AddComponent<UpgradeDisplay>();
		shipyard.SetActive(true);
		EngineHost.Frame();
		int shown = shipyard.GetComponentsInChildren<CampNode>().Length;
		Assert.Equal(Session.UserCurrent.NbTurtleUnlocked, shown);
		Assert.Equal(2, shown);

		GameObject turtle = new GameObject("TurtleLanding");
		turtle.SetActive(false);
		new GameObject("Body").transform.SetParent(turtle.transform);
		TurtleAnimation animation = turtle.AddComponent<TurtleAnimation>();
		animation.m_startingPos = new GameObject("Start").transform;
		animation.m_landingPos = new GameObject("Beach").transform;
		animation.m_landingPos.position = new Vector3(10, 0, 5);
		animation.m_foam = new GameObject("Foam").transform;
		animation.m_foamCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		animation.m_waterEffect = new GameObject("Splash");
		animation.m_waterEffectLoop = new GameObject("Loop");
		animation.m_waterRipples = new GameObject("Ripples");
		turtle.AddComponent<TurtleLanding>();
		turtle.SetActive(true);
		animation.Land(LandingType.DirectLanding);
		EngineHost.Run(2);
		Assert.Equal(new Vector3(10, 0, 5), turtle.transform.GetChild(0).position);
		UnityEngine.Object.Destroy(shipyard);
		UnityEngine.Object.Destroy(turtle);
	}

	[Fact]
	public void ASquadMadeOnTheBeachJoinsTheActiveArmyAndIsSaved()
	{
		Veteran();
		UnitData dwarf = Unit("unit.dwarf.name"), peasant = Unit("unit.peasant.name");
		GameObject camp = Camp();
		Army army = Session.UserCurrent.ActiveArmy;
		foreach (Squad old in army.m_squads.Where(q => q.m_hero == dwarf).ToList())
		{
			old.Remove();
		}
		int index = Enumerable.Range(0, Session.UserCurrent.NbTurtleUnlocked).First(i => army.GetSquad(i) == null);
		OpenNewSquad turtle = new GameObject("Turtle").AddComponent<OpenNewSquad>();
		turtle.Init(index, TeamPlayer.Active);
		turtle.OpenEdit();
		EngineHost.Run(0.2f);
		Assert.Equal("popup_edit_squad", PopupSystem.CurrentPopup.GetComponent<Popup>().m_name);
		Choose<HeroChoice>(dwarf);
		Choose<TroopChoice>(peasant);
		Assert.False(PopupSystem.DisplayingPopup);

		Squad squad = army.GetSquad(index);
		Assert.Same(dwarf, squad.m_hero);
		int troops = squad.NumberOfUnit(peasant.m_nameKey);
		Assert.Equal(Squad.MaxNumberOfUnit(dwarf, peasant), troops);

		// Saved by the auto-save; the army read back is the one saved.
		Play.Until(() => !AutoSaveSystem.Dirty && !AutoSaveSystem.Saving);
		Ask("army_get");
		squad = Session.UserCurrent.ActiveArmy.GetSquad(index);
		Assert.Same(dwarf, squad.m_hero);
		Assert.Equal(troops, squad.NumberOfUnit(peasant.m_nameKey));
		// An army read back with no squads entry leaves the active army as it was.
		Play.OnServer(a => a.D["army"].AsObject().Remove("squads"));
		Ask("army_get");
		Assert.Same(squad, Session.UserCurrent.ActiveArmy.GetSquad(index));

		EditSquadSystem.EditSquad(squad);
		EditSquadSystem.RemoveSquadEdited();
		AutoSaveSystem.ForceSave();
		Play.Until(() => !AutoSaveSystem.Saving);
		UnityEngine.Object.Destroy(turtle.gameObject);
		UnityEngine.Object.Destroy(camp);
	}

	// Plays as an account past its tutorial with a new player's money, troops, army and unlocked units:
	// other tests spend them, fill squads and unlock units.
	static void Veteran()
	{
		Play.Veteran();
		Play.Relog(a =>
		{
			foreach (string key in new[] { "money", "troops", "army" }) a.D[key] = Play.NewPlayer[key].DeepClone();
			a.User["unlocked"] = Play.NewPlayer["user"]["unlocked"].DeepClone();
		});
		PopupSystem.CloseAllPopups();
	}

	static UnitData Unit(string p_nameKey)
	{
		return Session.AllUnits.Find(u => u.m_nameKey == p_nameKey);
	}

	// A scene component whose OnEnable would need inspector fields the test doesn't use.
	internal static T Hidden<T>() where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	// Sends one request event and waits for its answer.
	static void Ask(string p_event)
	{
		bool done = false;
		RequestManager.BatchEvent(p_event, null, (v, ok) => done = true);
		RequestManager.BatchSend();
		Play.Until(() => done);
	}

	// Whether the server's roster, as parsed, has an evolution of the unit in training.
	static bool Training(UnitData p_unit)
	{
		return UnitEvolutionsContainer.GetEvolutions(p_unit).Any(e => e.Upgrading);
	}

	static int Hp(UnitData p_unit)
	{
		return ((VariableInt)UnitsBundleManager.GetUnitBundle(p_unit.m_nameKey).Get("hp")).Value;
	}

	// The evolution card of a unit in the popup shown (its first track, or the one given).
	static GameObject Card(UnitData p_unit, UnitEvolution p_evolution = null)
	{
		return PopupSystem.CurrentPopup.GetComponentsInChildren<UnitEvolutionDisplay>()
			.First(c => c.UnitEvolution != null && c.UnitEvolution.UnitData == p_unit && (p_evolution == null || c.UnitEvolution == p_evolution)).gameObject;
	}

	// Clicks a button of the popup shown, by name.
	static void Press(string p_name)
	{
		PopupSystem.CurrentPopup.GetComponentsInChildren<Button>().First(b => b.name == p_name).onClick.Invoke();
		EngineHost.Run(0.2f);
	}

	// Asks the server again until the parsed answer shows what the test waits for.
	static void AskUntil(string p_event, Func<bool> p_cond)
	{
		for (int i = 0; i < 20 && !p_cond(); i++)
		{
			EngineHost.Run(0.5f);
			Ask(p_event);
		}
		Assert.True(p_cond());
	}

	// What the camp scene holds for its army: the deployment of the squads and the auto-save.
	static GameObject Camp()
	{
		GameObject camp = new GameObject("Camp");
		camp.AddComponent<DeploymentSystem>();
		camp.AddComponent<AutoSaveSystem>();
		Play.Until(() => DeploymentSystem.Init);
		return camp;
	}

	// Taps the cell of a unit in the squad editor's hero or troop grid.
	static void Choose<T>(UnitData p_unit) where T : Component
	{
		PopupSystem.CurrentPopup.GetComponentsInChildren<T>().First(c => c.GetComponent<UnitDataDisplay>().m_unit == p_unit).GetComponent<Button>().onClick.Invoke();
		EngineHost.Run(0.2f);
	}

	// Some premium to speed up with: a gem pack bought when the bank has little left.
	static void Gems()
	{
		int premium = Session.UserCurrent.Bank.Get(CurrencyType.Premium);
		if (premium < 10)
		{
			InAppManager.TestPayNextPurchase("signature", "signed-data");
			InAppStoreSystem.BuyProduct(Session.Data.m_productData[0].m_androidId);
			Play.Until(() => Session.UserCurrent.Bank.Get(CurrencyType.Premium) > premium);
		}
	}

	[Fact]
	public void RefillingWithPremiumFillsTheArmyAtOnce()
	{
		Veteran();
		UnitData peasant = Unit("unit.peasant.name");
		// Back from a lost battle: the dwarf's squad holds the two peasants left of its five.
		JsonNode[] kept = Lost(2, a => a.Money["Premium"] = 100, new JsonObject { ["hero"] = "unit.dwarf.name", ["level"] = 1,
			["units"] = new JsonArray(new JsonObject { ["name_key"] = peasant.m_nameKey, ["quantity"] = 2 }),
			["data"] = "{\"number\":0,\"unit_type\":\"unit.peasant.name\",\"bonus\":\"\"}" });
		GameObject camp = Camp();
		OpenNewSquad turtle = new GameObject("Turtle").AddComponent<OpenNewSquad>();
		turtle.m_training = new GameObject("Training");
		turtle.Init(0, TeamPlayer.Active);
		EngineHost.Frame();
		// The squad's turtle on the beach counts down the three peasants to come, 25 s each.
		Assert.Matches("^1m 1[0-5]s$", turtle.m_training.GetComponentInChildren<TurtleTrainingLoaderDisplay>().m_trainingText.text);
		RefillTroopButton button = new GameObject("RefillTroopButton").AddComponent<RefillTroopButton>();
		button.m_button = new GameObject("Buy");
		EngineHost.Frame();
		Assert.True(button.m_button.activeSelf);

		button.OnBuy();
		EngineHost.Run(0.2f);
		Assert.Equal("popup_refill_troops", PopupSystem.CurrentPopup.GetComponent<Popup>().m_name);
		int price = PopupSystem.CurrentPopup.GetComponentInChildren<RefillTroopButton>().PremiumForRefill, premium = Session.UserCurrent.Bank.Get(CurrencyType.Premium);
		Assert.Equal(price.ToString(), PopupSystem.CurrentPopup.transform.Find("Buy/Price").GetComponent<Text>().text);
		Press("Buy");
		Assert.False(PopupSystem.DisplayingPopup);
		Assert.Equal(5, Roster.GetStock(peasant).Number);
		Assert.Equal(5, Session.UserCurrent.ActiveArmy.GetSquad(0).NumberOfUnit(peasant.m_nameKey));
		Assert.Equal(premium - price, Session.UserCurrent.Bank.Get(CurrencyType.Premium));
		Assert.False(button.m_button.activeSelf);
		Play.Until(() => Play.OnServer(a => J.Int(J.Objs(a.D["troops"]).First(t => J.Str(t["unit_name_key"]) == peasant.m_nameKey)["quantity"]) == 5
			&& J.Int(a.Money["Premium"]) == premium - price && J.Objs(a.D["army"]["squads"]).Any()));
		UnityEngine.Object.Destroy(button.gameObject);
		UnityEngine.Object.Destroy(turtle.gameObject);
		UnityEngine.Object.Destroy(camp);
		Play.Relog(a => { a.D["troops"] = kept[0]; a.D["army"] = kept[1]; });
	}

	[Fact]
	public void ASquadLargerThanTheTroopsLeftTakesThemAndTheNextSquadFindsNone()
	{
		Veteran();
		UnitData dwarf = Unit("unit.dwarf.name"), sculptor = Unit("unit.sculptor.name"), peasant = Unit("unit.peasant.name");
		JsonNode[] kept = Lost(5, a => { });
		GameObject camp = Camp();
		Army army = Session.UserCurrent.ActiveArmy;

		// The sculptor leads seven peasants; the five left fill his squad without a word.
		Edit(0);
		Choose<HeroChoice>(sculptor);
		Choose<TroopChoice>(peasant);
		Assert.False(PopupSystem.DisplayingPopup);
		Assert.Equal(5, army.GetSquad(0).NumberOfUnit(peasant.m_nameKey));

		// The next squad can't have him, nor peasants, nor the horsemen no camp trains.
		Edit(1);
		Choose<HeroChoice>(sculptor);
		Assert.True(Shown(sculptor.LocalizedName + " already leads another squad."));
		Choose<HeroChoice>(dwarf);
		Choose<TroopChoice>(peasant);
		Assert.True(Shown("All your units of this kind are already in squads."));
		Choose<TroopChoice>(Unit("unit.horseman.name"));
		Assert.True(Shown("Win campaign battle 6 to unlock"));
		Assert.Equal(0, army.GetSquad(1).NumberOfUnit(peasant.m_nameKey));
		EditSquadSystem.Close();
		Assert.Null(army.GetSquad(1));
		UnityEngine.Object.Destroy(camp);
		Play.Relog(a => { a.D["troops"] = kept[0]; a.D["army"] = kept[1]; });
	}

	// The server's account as a lost battle leaves it: p_left peasants, no horsemen, the squads
	// given as its army; the game logs in again with it. Returns the troops and army to put back.
	static JsonNode[] Lost(int p_left, Action<Account> p_seed, params JsonObject[] p_squads)
	{
		JsonNode[] kept = null;
		Play.Relog(a =>
		{
			kept = new[] { a.D["troops"].DeepClone(), a.D["army"].DeepClone() };
			a.D["troops"] = new JsonArray(J.Objs(a.D["troops"]).Where(t => J.Str(t["unit_name_key"]) != "unit.horseman.name").Select(t => t.DeepClone()).ToArray());
			JsonObject peasants = J.Objs(a.D["troops"]).First(t => J.Str(t["unit_name_key"]) == "unit.peasant.name");
			peasants["quantity"] = p_left;
			peasants["new_unit_at"] = null;
			a.D["army"] = new JsonObject { ["squads"] = new JsonArray(p_squads), ["modifiers"] = new JsonObject() };
			p_seed(a);
		});
		return kept;
	}

	// Opens the squad editor on the beach turtle of a free squad slot.
	static void Edit(int p_index)
	{
		OpenNewSquad turtle = new GameObject("Turtle").AddComponent<OpenNewSquad>();
		turtle.Init(p_index, TeamPlayer.Active);
		turtle.OpenEdit();
		EngineHost.Run(0.2f);
		UnityEngine.Object.Destroy(turtle.gameObject);
	}

	// Whether a text on screen reads p_text (the red error line of the squad editor).
	static bool Shown(string p_text)
	{
		return UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == p_text);
	}
}
