/*
 * Drives the camp's building screens against the game server. Each test reseeds the server's
 * account through Login, builds the scene objects a building display needs (Place, CampView, Bar),
 * presses buttons or lets the game clock run, and then checks both the client (Session, its Bank,
 * the displays) and the server's account through Play.OnServer. Await polls the server until a
 * request's effect is recorded, then runs a second of frames so the client handles the answer;
 * After waits in real time until a seeded timestamp passes. Every object a test builds goes
 * through Created, and xUnit calls Dispose after each test, which closes popups and destroys those
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using EVDENIX.Unity;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The camp (jobs 3–9): buildings, upgrades, acceleration, new buildings, mines, storages, troop camps.
// Each test logs in again on an account past the tutorial, seeded with the state it starts from.
public class CampTests : IDisposable
{
	/// <summary>
	/// An archer camp upgrade is seeded to end 6 s after login, with 650 gold and no premium.
	/// </summary>
	[Fact]
	public void TheCampShowsLevelsBankAndTimerAndTheLevelRisesWhenTheUpgradeEnds()
	{
		long end = GameState.Timestamp() + 6;
		Login(a => { Money(a, 0, 650); Find(a, "camps", "camp.archer")["next_level_at"] = end; });
		UserDisplay user = Bar();
		CampDisplay camp = CampView("unit.archer.name");
		StorageDisplay storage = Place<StorageDisplay>(d => d.m_currencyType = CurrencyType.Freemium1);
		Assert.Equal("650", user.m_freemium.text);
		// The slider's maximum is the bank's gold capacity, 1000 with the new player's single gold
		// storage at level 1.
		Assert.Equal(1000, user.m_freemiumSlider.maxValue);
		Assert.Equal(1, storage.m_upgradeDisplay.m_level);
		Assert.Equal(1, camp.m_upgradeDisplay.m_level);
		// The seeded next_level_at makes this camp the building whose timer the timer system runs.
		Assert.Equal(Camp("camp.archer"), TimerBuildingSystem.m_buildingUpgrading);
		TimerDisplay timer = camp.GetComponentInChildren<TimerDisplay>();
		// The login's frames have already used part of the 6 s, so the text may show any whole
		// second from 1 to 6.
		Assert.Matches("^[1-6]s$", timer.m_timerText.text);

		// Once the clock passes end, the client raises the level, the camp's model shows it, and
		// the timer display is removed.
		After(end);
		Assert.Equal(2, Camp("camp.archer").EvolutionCurrent.m_upgrade.m_level);
		Assert.Equal(2, camp.m_upgradeDisplay.m_level);
		Assert.Null(camp.GetComponentInChildren<TimerDisplay>());
	}

	/// <summary>
	/// Starts with 5 premium and 900 gold. The archer camp's level 2 costs 400 gold, so 500 are
	/// left on the client and on the server.
	/// </summary>
	[Fact]
	public void UpgradingACampTakesThePriceAndRunsItsTimerOnTheServer()
	{
		Login(a => Money(a, 5, 900));
		CampView("unit.archer.name").Upgrade();
		BuyCampUpgrade popup = PopupSystem.CurrentPopup.GetComponent<BuyCampUpgrade>();
		// Runs a fifth of a second of frames so the popup's texts are filled before they are read.
		EngineHost.Run(0.2f);
		Assert.Equal("Level 1", popup.m_level.text);
		Assert.Equal("Upgrade to level 2", Buttons(popup).m_buyButtonText.text);
		// The Info button stacks the troop popup on top of the upgrade popup. Closing it must
		// return to the upgrade popup, because the buy button below belongs to that popup.
		Press(popup.transform.Find("Info").gameObject);
		UnitDataDisplay troop = PopupSystem.CurrentPopup.GetComponent<UnitDataDisplay>();
		Assert.Equal(new[] { "Archer", "Level 1" }, new[] { troop.m_unitName.text, troop.m_levelLabel.text });
		Press(troop.transform.Find("Close").gameObject);

		Press(Buttons(popup).m_buyButton);
		// Waits until the server has recorded the camp's timer. Buying also closes the popup.
		Await(a => Find(a, "camps", "camp.archer")["next_level_at"] != null);
		Assert.False(PopupSystem.DisplayingPopup);
		Assert.True(Camp("camp.archer").InConstruction);
		Assert.Equal(500, Gold);
		Assert.Equal(500, Play.OnServer(a => J.Int(a.Money["Freemium1"])));
	}

	[Fact]
	public void WithTooLittleMoneyTheMissingResourcesArePaidWithPremium()
	{
		// The stone storage's level 2 costs 800 wood; 100 are missing.
		Login(a => { Money(a, 5, 100); a.Money["Freemium2"] = 700; });
		// Storage upgrades go through the BuyHQUpgrade popup, not the camp popup.
		Place<StorageDisplay>(d => d.m_currencyType = CurrencyType.Freemium3).Upgrade();
		Press(Buttons(PopupSystem.CurrentPopup.GetComponent<BuyHQUpgrade>()).m_buyButton);

		// The 100 missing are priced at 2 premium. Buying spends all 700 Freemium2 and 2 of the 5
		// premium, which leaves 3 on both sides.
		PopupMissingResources missing = PopupSystem.CurrentPopup.GetComponent<PopupMissingResources>();
		Assert.Equal("2", missing.m_premiumPrice.text);
		Assert.Equal("100", missing.GetComponentInChildren<PriceContainer>().m_priceLabel.text);
		Press(missing.transform.Find("Buy").gameObject);
		Await(a => Find(a, "storages", "Freemium3")["next_level_at"] != null);
		Assert.True(Session.UserCurrent.m_storages.Find(b => b.Currency == CurrencyType.Freemium3).InConstruction);
		Assert.Equal(3, Premium);
		Assert.Equal(0, Session.UserCurrent.Bank.Get(CurrencyType.Freemium2));
		Assert.Equal(3, Play.OnServer(a => J.Int(a.Money["Premium"])));
		Assert.Equal(0, Play.OnServer(a => J.Int(a.Money["Freemium2"])));
	}

	/// <summary>
	/// The gold mine is seeded mid-upgrade with 50 s left, and the account has 5 premium and 100
	/// gold. This makes the camp's upgrade meet a running timer and a shortfall of 300 of its 400
	/// gold.
	/// </summary>
	[Fact]
	public void ASecondUpgradeOffersToAccelerateTheRunningOneThenToPayTheMissingGold()
	{
		Login(a => { Money(a, 5, 100); Find(a, "mines", "Freemium1")["next_level_at"] = GameState.Timestamp() + 50; });
		CampView("unit.archer.name").Upgrade();
		Press(Buttons(PopupSystem.CurrentPopup.GetComponent<BuyCampUpgrade>()).m_buyButton);

		// Only one building upgrades at a time, so the camp's buy first offers to finish the mine
		// for 1 premium.
		PopupAccelerateBuilding other = PopupSystem.CurrentPopup.GetComponent<PopupAccelerateBuilding>();
		Assert.Equal("Gold mine is already being upgraded. Speed it up to start upgrading Archer camp?", other.m_text.text);
		Assert.Equal("1", other.m_premiumPrice.text);
		Press(other.transform.Find("Buy").gameObject);
		// Then the camp's missing gold, in premium: the popup stays open until the player buys.
		EngineHost.Run(1);
		PopupMissingResources missing = PopupSystem.CurrentPopup.GetComponent<PopupMissingResources>();
		Assert.Equal("2", missing.m_premiumPrice.text);
		Press(missing.transform.Find("Buy").gameObject);
		// Both effects must be on the server: the mine at level 2 and the camp's timer started. 5
		// premium minus 1 for the mine and 2 for the gold leaves 2.
		Await(a => J.Int(Find(a, "mines", "Freemium1")["level"]) == 2 && Find(a, "camps", "camp.archer")["next_level_at"] != null);
		Assert.Equal(2, Session.UserCurrent.m_mines[0].EvolutionCurrent.m_upgrade.m_level);
		Assert.True(Camp("camp.archer").InConstruction);
		Assert.Equal(2, Premium);
		Assert.Equal(2, Play.OnServer(a => J.Int(a.Money["Premium"])));
	}

	[Fact]
	public void AcceleratingPaysTheTimeLeftInPremiumAndTheStorageHoldsMore()
	{
		// 675 of 900 s left: three quarters of the 6 premium that 900 s cost.
		Action<Account> storage = a =>
		{
			// Raises the master_lock_level from the 2 that Login sets.
			a.User["master_lock_level"] = 3;
			JsonObject gold = Find(a, "storages", "Freemium1");
			gold["level"] = 2;
			gold["next_level_at"] = GameState.Timestamp() + 675;
		};
		// 3 premium is below the price shown below, so accelerating cannot be paid.
		Login(a => { storage(a); Money(a, 3, 100); });
		Place<StorageDisplay>(d => d.m_currencyType = CurrencyType.Freemium1).Upgrade();
		EvolutionButtonsDisplay buttons = Buttons(PopupSystem.CurrentPopup.GetComponent<BuyHQUpgrade>());
		EngineHost.Run(0.2f);
		// Three quarters of 6 is 4.5, and the button shows 4.
		Assert.Equal("4", buttons.m_acceleratePriceText.text);
		Press(buttons.m_accelerateButton);
		// Without enough premium, the shop popup opens and the storage stays in construction.
		Assert.Equal("popup_shop", PopupSystem.CurrentPopup.GetComponent<Popup>().m_name);
		Assert.True(Session.UserCurrent.m_storages[0].InConstruction);

		// The same storage with 10 premium: accelerating at 4 leaves 6, and level 3 raises the
		// gold capacity to 6000 on the bank and on the slider.
		Login(a => { storage(a); Money(a, 10, 100); });
		UserDisplay user = Bar();
		Place<StorageDisplay>(d => d.m_currencyType = CurrencyType.Freemium1).Upgrade();
		Press(Buttons(PopupSystem.CurrentPopup.GetComponent<BuyHQUpgrade>()).m_accelerateButton);
		Await(a => J.Int(Find(a, "storages", "Freemium1")["level"]) == 3);
		Assert.Equal(6, Premium);
		Assert.Equal(6, Play.OnServer(a => J.Int(a.Money["Premium"])));
		Assert.Equal(6000, Session.UserCurrent.Bank.GetMax(CurrencyType.Freemium1));
		Assert.Equal(6000, user.m_freemiumSlider.maxValue);
	}

	[Fact]
	public void TheHQUpgradeBoughtFromItsDisplayRaisesItsLevel()
	{
		// No storage display in the scene names the storage's upgrade animation: the HQ display does.
		Login(a => Money(a, 5, 900));
		// The HQ display is built by hand, with its level model on its own object and not under a
		// child.
		HQDisplay hq = Created("HQDisplay").AddComponent<HQDisplay>();
		hq.m_upgradeDisplay = hq.gameObject.AddComponent<UpgradeDisplay>();
		hq.Upgrade();
		// 900 gold less the storage's level 2 price of 800 leaves 100.
		Press(Buttons(PopupSystem.CurrentPopup.GetComponent<BuyHQUpgrade>()).m_buyButton);
		Await(a => Find(a, "storages", "Freemium1")["next_level_at"] != null);
		Assert.Equal(100, Gold);

		// The second Upgrade finds the first running, and its accelerate button finishes it at
		// once.
		hq.Upgrade();
		Press(Buttons(PopupSystem.CurrentPopup.GetComponent<BuyHQUpgrade>()).m_accelerateButton);
		Await(a => J.Int(Find(a, "storages", "Freemium1")["level"]) == 2);
		Assert.Equal(2, Session.UserCurrent.m_storages[0].EvolutionCurrent.m_upgrade.m_level);
		Assert.Equal(2, hq.m_upgradeDisplay.m_level);
	}

	[Fact]
	public void BuyingAStorageAMineAndACampBuildsThemAtLevelOne()
	{
		// Unlocks a second gold storage (index 1), a Freemium2 mine and the horseman units, with
		// 900 gold and no premium.
		Login(a =>
		{
			Money(a, 0, 900);
			a.User["unlocked"]["buildings"] = new JsonArray("storage.freemium1", "storage.freemium1.2", "mine.freemium2");
			((JsonArray)a.User["unlocked"]["units"]).Add("unit.horseman.name");
		});
		UserDisplay user = Bar();
		// The second gold storage adds its capacity to the bank as soon as it is bought: 1000
		// becomes 2000 before any answer arrives.
		Press(BuyButton(Place<StorageDisplay>(d => { d.m_currencyType = CurrencyType.Freemium1; d.m_index = 1; })));
		Assert.Equal(2000, user.m_freemiumSlider.maxValue);
		Press(BuyButton(Place<MineDisplay>(d => d.m_currencyType = CurrencyType.Freemium2)));
		CampDisplay horsemen = CampView("unit.horseman.name");
		Press(BuyButton(horsemen));
		// Waits until all three purchases are on the server. The three together cost 800 of the
		// 900 gold.
		Await(a => a.List("camps").Count == 3 && a.List("mines").Count == 2 && a.List("storages").Count == 4);

		Assert.Equal(100, Gold);
		Assert.Equal(100, Play.OnServer(a => J.Int(a.Money["Freemium1"])));
		Assert.Equal(2000, Session.UserCurrent.Bank.GetMax(CurrencyType.Freemium1));
		Assert.Equal(1, Session.UserCurrent.m_mines.Find(m => m.m_type == CurrencyType.Freemium2).EvolutionCurrent.m_upgrade.m_level);
		Assert.Equal(1, horsemen.m_upgradeDisplay.m_level);
		// A new horseman camp comes with 5 horsemen in stock.
		Assert.Equal(5, Roster.GetStock(horsemen.m_unit).Number);
	}

	[Fact]
	public void HarvestingAMinePaysWhatItProducedSinceTheLastHarvest()
	{
		// The mine's last harvest is seeded an hour back, so an hour's production is waiting.
		Login(a => { Money(a, 0, 500); Find(a, "mines", "Freemium1")["last_harvest_at"] = GameState.Timestamp() - 3600; });
		GameObject harvest = HarvestButton(Place<MineDisplay>(d => d.m_currencyType = CurrencyType.Freemium1));
		// Clears the recorded analytics hits, so Single below finds only this harvest's Collect
		// hit.
		GoogleAnalyticsV3.Hits.Clear();
		Press(harvest);
		// The client pays the 100 produced at once, without waiting for the server.
		Assert.Equal(600, Gold);
		// Tracked under the gold metric.
		Assert.Equal("100", GoogleAnalyticsV3.Hits.Single(h => h.GetValueOrDefault("action") == "Collect")["cm1"]);
		// Once the server has moved last_harvest_at to the present, its answer must not pay the
		// harvest a second time: gold is still 600.
		Await(a => J.Long(Find(a, "mines", "Freemium1")["last_harvest_at"]) > GameState.Timestamp() - 60);
		Assert.Equal(600, Gold);
		Assert.Equal(600, Play.OnServer(a => J.Int(a.Money["Freemium1"])));
	}

	[Fact]
	public void AHarvestFillsTheStorageOnlyUpToItsMaximum()
	{
		// 950 gold plus the hour's 100 would make 1050. The level-1 storage's 1000 caps it, on the
		// server as well.
		Login(a => { Money(a, 0, 950); Find(a, "mines", "Freemium1")["last_harvest_at"] = GameState.Timestamp() - 3600; });
		MineDisplay mine = Place<MineDisplay>(d => d.m_currencyType = CurrencyType.Freemium1);
		Press(HarvestButton(mine));
		Await(a => J.Int(a.Money["Freemium1"]) == 1000);
		Assert.Equal(1000, Gold);

		// Full: the button turns red and a harvest is refused with a toast.
		HarvestButtonDisplay button = mine.GetComponentInChildren<HarvestButtonDisplay>();
		// A full storage colors the harvest background red. Pressing the button then shows the
		// toast and pays nothing.
		Assert.Equal(Color.red, button.m_harvestBackgroundImage.color);
		Press(button.GetComponentInChildren<Button>().gameObject);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<Text>(), t => t.text == "Your gold storage is full.");
		Assert.Equal(1000, Gold);
	}

	[Fact]
	public void TroopCampsTrainOneUnitAfterAnotherUpToTheirPopulation()
	{
		// The seventh archer of the camp's eight is seeded to arrive 5 s after login.
		long next = GameState.Timestamp() + 5;
		Login(a => Troop(a, "unit.archer.name")["new_unit_at"] = next);
		CampDisplay archers = CampView("unit.archer.name");
		UnitStock stock = Roster.GetStock(archers.m_unit);
		Assert.Equal(6, stock.Number);

		After(next);
		// Once it arrives, the eighth starts training, with 40 to 45 s left. The training loader
		// shows it.
		Assert.Equal(7, stock.Number);
		Assert.InRange(stock.TrainingTimeLeft, 40, 45);
		Assert.NotNull(archers.GetComponentInChildren<TrainingLoaderDisplay>());

		// The peasants' camp is full (15 of 15 at level 2): nothing trains there.
		Assert.False(Roster.GetStock(Session.AllUnits.Find(u => u.m_nameKey == "unit.peasant.name")).UnitInProduction);
	}

	#region helpers
	/// <summary>
	/// Every object built through Created, so Dispose can destroy them after the test.
	/// </summary>
	readonly List<GameObject> _created = new List<GameObject>();

	/// <summary>
	/// Popups are closed first, then the objects are destroyed. Unity's Destroy takes effect at the
	/// end of a frame, so one frame runs before the next test.
	/// </summary>
	public void Dispose()
	{
		PopupSystem.CloseAllPopups();
		_created.ForEach(o => UnityEngine.Object.Destroy(o));
		EngineHost.Frame();
	}

	/// <summary>
	/// Gold and Premium read the client's bank, not the server's account.
	/// </summary>
	static int Gold { get { return Session.UserCurrent.Bank.Get(CurrencyType.Freemium1); } }
	static int Premium { get { return Session.UserCurrent.Bank.Get(CurrencyType.Premium); } }

	// Logs in again (as after a restart) once the server's account is past the tutorial, with a new
	// player's buildings and troops and what p_seed sets.
	void Login(Action<Account> p_seed)
	{
		// Makes sure the game is started and in its camp before relogging, then closes any popup
		// left open.
		Play.Camp();
		PopupSystem.CloseAllPopups();
		// The seed runs on the server's account before the game reboots and logs in again.
		Play.Relog(a =>
		{
			JsonArray done = (JsonArray)a.User["tutorial_completed"];
			// Marks account_creation as completed only if it is absent, so a relog never lists it
			// twice.
			if (!done.Any(n => J.Str(n) == "account_creation")) done.Add("account_creation");
			// Each list is copied from the shared NewPlayer seed. DeepClone is needed because a
			// JsonNode can belong to only one parent, and the seed must stay unchanged for later
			// tests.
			foreach (string key in new[] { "storages", "mines", "camps", "troops" }) a.D[key] = Play.NewPlayer[key].DeepClone();
			a.User["unlocked"] = Play.NewPlayer["user"]["unlocked"].DeepClone();
			a.User["master_lock_level"] = 2;
			// A harvest time of now leaves the gold mine nothing to pay, unless p_seed sets it
			// back.
			Find(a, "mines", "Freemium1")["last_harvest_at"] = GameState.Timestamp();
			// Runs last, so the test's seed overrides every default above.
			p_seed(a);
		});
		// The camp scene's coroutine host (the animated info texts run on it) and its deployment system
		// (units in the camp).
		if (UnityEngine.Object.FindObjectOfType<CoroutineContainer>() == null) new GameObject("CoroutineContainer").AddComponent<CoroutineContainer>();
		Created("DeploymentSystem").AddComponent<DeploymentSystem>();
		EngineHost.Run(1);
	}

	// Real time passes until the game's clock (the server's time as the game reckons it; its timers read it)
	// passes p_timestamp, then a second of frames.
	static void After(long p_timestamp)
	{
		while (Utils.TimestampDouble() <= p_timestamp) System.Threading.Thread.Sleep(100);
		EngineHost.Run(1);
	}

	// Waits until the server's account shows the request's effect, then lets its answer come back.
	static void Await(Func<Account, bool> p_done)
	{
		// Play.Until fails the test if the server's account does not show the effect within 30 s
		// of game time.
		Play.Until(() => Play.OnServer(p_done));
		EngineHost.Run(1);
	}

	static void Money(Account a, int p_premium, int p_gold)
	{
		a.Money["Premium"] = p_premium;
		a.Money["Freemium1"] = p_gold;
	}

	// A camp by name_key, or the index 0 storage or mine of a currency.
	static JsonObject Find(Account a, string p_list, string p_key)
	{
		// Matches a camp by name_key, or a storage or mine by resource_type at index 0. For
		// example, Find(a, "storages", "Freemium1") returns the first gold storage and never the
		// index 1 one. First throws if nothing matches.
		return J.Objs(a.D[p_list]).First(b => J.Str(b["name_key"]) == p_key || (J.Str(b["resource_type"]) == p_key && J.Int(b["index"]) == 0));
	}

	// Six archers of eight, the seventh coming at new_unit_at.
	static JsonObject Troop(Account a, string p_unit)
	{
		// Returns the troop entry so the caller can set its new_unit_at.
		JsonObject troop = J.Objs(a.D["troops"]).First(t => J.Str(t["unit_name_key"]) == p_unit);
		troop["quantity"] = 6;
		return troop;
	}

	static Camp Camp(string p_nameKey) { return Session.UserCurrent.m_camps.Find(c => c.Data.m_nameKey == p_nameKey); }

	/// <summary>
	/// Invokes the click listeners directly, without pointer events or the button's interactable
	/// check.
	/// </summary>
	static void Press(GameObject p_button) { p_button.GetComponent<Button>().onClick.Invoke(); }

	static EvolutionButtonsDisplay Buttons(BuyBuildingUpgrade p_popup) { return p_popup.GetComponentInChildren<EvolutionButtonsDisplay>(); }

	/// <summary>
	/// Takes the first Button under the display, which these tests use as its buy button.
	/// </summary>
	static GameObject BuyButton(BuildingDisplay p_display) { return p_display.GetComponentInChildren<Button>().gameObject; }

	static GameObject HarvestButton(MineDisplay p_mine)
	{
		// The harvest button display appears only once the mine has something to harvest, or is
		// full. Waits up to 20 s for it.
		Play.Until(() => p_mine.GetComponentInChildren<HarvestButtonDisplay>() != null, 20);
		return p_mine.GetComponentInChildren<HarvestButtonDisplay>().GetComponentInChildren<Button>().gameObject;
	}

	// The resource bar of the camp's HUD.
	UserDisplay Bar()
	{
		GameObject go = Created("UserDisplay");
		// Kept inactive while the fields are assigned, because Awake and OnEnable of a component
		// on an inactive object run only at activation and then find their references set.
		go.SetActive(false);
		UserDisplay bar = go.AddComponent<UserDisplay>();
		bar.m_freemium = Created("Gold").AddComponent<Text>();
		bar.m_freemiumSlider = Created("GoldBar").AddComponent<Slider>();
		bar.m_trophiesContainer = Created("Trophies");
		go.SetActive(true);
		// One frame lets Start run before the test reads the bar.
		EngineHost.Frame();
		return bar;
	}

	// A building as the camp scene holds it, with its level model; the camp's start (DeploymentSystem.InitCamps)
	// refreshes every building display.
	T Place<T>(Action<T> p_set) where T : BuildingDisplay
	{
		GameObject go = Created(typeof(T).Name);
		go.SetActive(false);
		T display = go.AddComponent<T>();
		display.m_upgradeDisplay = Created("Model").AddComponent<UpgradeDisplay>();
		display.m_upgradeDisplay.transform.SetParent(go.transform, false);
		// The caller's settings, such as the currency or unit, are applied before activation, for
		// the same reason as in Bar.
		p_set(display);
		go.SetActive(true);
		EngineHost.Frame();
		// Refreshes the display once it has started, then runs a frame for the refresh to take
		// effect.
		display.UpdateDisplay(false);
		EngineHost.Frame();
		return display;
	}

	// A troop camp with its spots (one for training); a new level model rebuilds the spots.
	CampDisplay CampView(string p_unit)
	{
		return Place<CampDisplay>(d =>
		{
			d.m_unit = Session.AllUnits.Find(u => u.m_nameKey == p_unit);
			// The spot collection sits under the camp and holds one training spot. Training needs
			// that spot for its loader to show.
			d.m_spotCollection = Created("Spots").AddComponent<SpotCollection>();
			d.m_spotCollection.m_unit = d.m_unit;
			d.m_spotCollection.transform.SetParent(d.transform, false);
			CampSpot training = Created("Training").AddComponent<CampSpot>();
			training.m_type = CampSpotType.Training;
			training.transform.SetParent(d.m_spotCollection.transform, false);
			// Gives the model an event of its own, with the spots' rebuild as its listener, so a
			// level change rebuilds the spots.
			d.m_upgradeDisplay.m_onDisplayChange = new UnityEngine.Events.UnityEvent();
			d.m_upgradeDisplay.m_onDisplayChange.AddListener(d.m_spotCollection.UpdateCampSpots);
		});
	}

	GameObject Created(string p_name)
	{
		GameObject go = new GameObject(p_name);
		_created.Add(go);
		return go;
	}
	#endregion
}
