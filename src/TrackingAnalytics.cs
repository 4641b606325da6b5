/*
 * Reports gameplay, tutorial, purchase and launch events to Google Analytics, EMEAnalytics and
 * Adjust, and keeps a small JSON file holding a purchase counter and a temporary player id. Awake
 * starts the launch timer. Start waits for PathManager, then loads and saves the file and
 * subscribes the component to NotificationSystem. Each HandleEvent overload turns one event type
 * into analytics hits, and most of them do nothing until the current user's tutorial state is
 * Done. The purchase handlers share CheckFirstBuy, AddPrice and AddPremium, so the analytics hit
 * and the EMEAnalytics parameters carry the same tags and amounts.
 */
using UnityEngine;
using System.Collections.Generic;
using EVDENIX.Unity;
using System.IO;
using MiniJSON;
using System;

public class TrackingAnalytics : MonoBehaviour
{
	/// <summary>
	/// Full path of the JSON file. It is null until Start finishes, so LoadLocalData, SaveLocalData
	/// and ClearLocalData must not run before then.
	/// </summary>
	public static string	DataPath;
	/// <summary>
	/// Battle count for the session. In this class it is only ever reset to 0, when the app-launch
	/// event arrives.
	/// </summary>
	public static int		NbBattle = 0;

	/// <summary>
	/// Id sent as the Adjust user_id, and as ftue_temp_id at registration, while
	/// AuthenticationSystem.UserID is empty. It has the form "ftue_" plus a new GUID, and it is
	/// written to the data file so the same value returns on the next launch.
	/// </summary>
	public static string	TempGUID = null;
	/// <summary>
	/// Number of tagged purchases so far, from 0 to 100. It is persisted under the "buy" key.
	/// </summary>
	private static int		_firstBuys = 0;


	//Debug only
	public static bool Debug	{ get; set;}

	//---------------------------------------------------------------------------
	void Awake()
	//---------------------------------------------------------------------------
	{
		// Builds the key "Launch_Total_Full" in _timers. A later pause clears it.
		StartTimer("Launch", "Total", "Full");

	}

	//---------------------------------------------------------------------------
	private System.Collections.IEnumerator Start()
	//---------------------------------------------------------------------------
	{
		// Runs the loop body before testing the condition, so at least one end-of-frame wait
		// always happens, even when PathManager is already initialized.
		do
		{
			yield return new WaitForEndOfFrame();
		}
		while (!PathManager.IsInitialized);

		// Joins the two parts with plain string concatenation and adds no separator.
		DataPath	= PathManager.PersistentDataPath + "ga.dat";

		// Loading comes before saving, so a stored counter and GUID are read first and then
		// written back unchanged. On a first run, the save stores the newly generated TempGUID, so
		// later launches reuse it.
		LoadLocalData();
		SaveLocalData();
		// Subscribes only after the local data is ready, so the handlers that read TempGUID get
		// the loaded value.
		NotificationSystem.Subscribe(this, false);
	}

	//---------------------------------------------------------------------------
	public static void StartTimer(string p_timerCategory, string p_timerName, string p_timerLabel)
	//---------------------------------------------------------------------------
	{
		if (_timers != null)
		{
			// Composite key, e.g. ("Launch", "Total", "Full") gives "Launch_Total_Full". Starting
			// the same timer again overwrites its timestamp.
			string timer = p_timerCategory + "_" + p_timerName + "_" + p_timerLabel;

			_timers[timer] = Utils.TimestampDouble();
		}
	}

	//---------------------------------------------------------------------------
	public static void LogTimer(string p_timerCategory, string p_timerName, string p_timerLabel)
	//---------------------------------------------------------------------------
	{
	}

	//---------------------------------------------------------------------------
	static Dictionary<string, double> _timers = new Dictionary<string, double>();
	//---------------------------------------------------------------------------

	//---------------------------------------------------------------------------
	private string FirstBuys
	//---------------------------------------------------------------------------
	{
		// Reading this property changes state: each read below the cap increments the counter and
		// rewrites the file. Every CheckFirstBuy call therefore uses up one slot. Example: with
		// _firstBuys at 99, a read stores 100 and returns "Buy 100", and every later read returns
		// null.
		get
		{
			if (_firstBuys >= 100)
				return null;

			_firstBuys++;
			SaveLocalData();
			return "Buy "+_firstBuys;
		}
	}

	//---------------------------------------------------------------------------
	private void LoadLocalData()
	//---------------------------------------------------------------------------
	{
		string data = null;

		// With no file, both values keep their defaults and only TempGUID is generated below.
		if (File.Exists(DataPath))
		{
			data = File.ReadAllText(DataPath);

			if (data != null)
			{
				// MiniJSON returns null on unparsable text. The as-cast then yields null and the
				// stored values are skipped.
				System.Collections.IDictionary var = Json.Deserialize(data) as System.Collections.IDictionary;
				if (var != null)
				{
					if (var.Contains("buy"))
					{
						// int.Parse throws on a value that is not an integer.
						_firstBuys = int.Parse(var["buy"].ToString());
					}
					if (var.Contains("temp_guid"))
					{
						TempGUID = var["temp_guid"].ToString();
					}
				}
			}
		}

		// Runs whether or not a file existed, so TempGUID is never null after loading.
		if (TempGUID == null)
			TempGUID = "ftue_"+System.Guid.NewGuid().ToString();
	}

	//---------------------------------------------------------------------------
	public static void ClearLocalData()
	//---------------------------------------------------------------------------
	{
		if (File.Exists(DataPath))
			File.Delete(DataPath);
		// A fresh id replaces the old one. _firstBuys keeps its in-memory value, and SaveLocalData
		// writes that value back into the new file.
		TempGUID = "ftue_" + System.Guid.NewGuid().ToString();

		SaveLocalData();
	}

	//---------------------------------------------------------------------------
	private static void SaveLocalData()
	//---------------------------------------------------------------------------
	{
		// The whole file is rewritten on every save, and both keys are always present. Example
		// content: {"buy":"3","temp_guid":"ftue_..."}. The counter is stored as a string, which is
		// why loading parses it back with int.Parse.
		if (File.Exists(DataPath))
			File.Delete(DataPath);

		Dictionary<string, string> data = new Dictionary<string, string>();
		data.Add("buy", _firstBuys.ToString());
		data.Add("temp_guid", TempGUID);
		string dataStr = Json.Serialize(data);
		File.WriteAllText(DataPath, dataStr);
		
	}

	//---------------------------------------------------------------------------
	void OnApplicationPause(bool paused)
	//---------------------------------------------------------------------------
	{
		// Pausing drops every running timer, including the launch timer started in Awake, so no
		// timer spans a pause. Resuming does not restart any timer.
		if (paused)
		{
			// clear timers
			_timers.Clear();
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(AppLaunchEvent p_event)
	//---------------------------------------------------------------------------
	{
		// google analytics
		GoogleAnalyticsV3.instance.LogScreen("App Start Loading");

		// emetrix
		EMEAnalytics.FireEvent("screen_app_start_loading", null, null, null);

		// The session battle count is reset on each app launch event.
		NbBattle = 0;
		// google analytics
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			// Sends the Launch event only for players who have finished the tutorial, with custom
			// dimension 16 set to "0". The screen hit and the EMEAnalytics event above are sent
			// regardless of tutorial state.
			EventHitBuilder	eventBuilder = new EventHitBuilder()
				.SetEventCategory("General")
				.SetEventAction("Launch")
				.SetCustomDimension(16, "0");

			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);
		}

		// adjust
		GameObject adjust = GameObject.Find("Adjust");
		// Any existing "Adjust" object is destroyed before a new one is created, so repeated
		// launch events do not pile up instances.
		if (adjust != null)
		{
			UnityEngine.Object.Destroy(adjust);
		}
		GameObject go;
		// Chooses the prefab folder by server type. Dev, and any server type not listed, fall
		// through to the Dev prefab.
		switch(RequestManager.Server)
		{
			case ServerType.Prod		: go = Instantiate(Resources.Load("Prod/Adjust")) as GameObject; break;
			case ServerType.Staging		: go = Instantiate(Resources.Load("Staging/Adjust")) as GameObject; break;
			case ServerType.Dev:
			default						: go = Instantiate(Resources.Load("Dev/Adjust")) as GameObject; break;
		}
		// Unity names clones "Adjust(Clone)". Renaming lets GameObject.Find("Adjust") locate this
		// object on the next launch event.
		go.name = "Adjust";

		com.adjust.sdk.AdjustEvent event_adjust;
		// Production servers use the PROD token string and every other server type uses the DEV
		// one. The register and purchase handlers follow the same pattern.
		event_adjust = new com.adjust.sdk.AdjustEvent((RequestManager.Server == ServerType.Prod) ? "ADJUST_TOKEN_LAUNCH_PROD" : "ADJUST_TOKEN_LAUNCH_DEV");
		// An empty or null authenticated id falls back to TempGUID, so the user_id callback
		// parameter is always set.
		if (!string.IsNullOrEmpty(AuthenticationSystem.UserID))
		{
			event_adjust.addCallbackParameter("user_id", AuthenticationSystem.UserID);
		}
		else
		{
			event_adjust.addCallbackParameter("user_id", TempGUID);
		}
		com.adjust.sdk.Adjust.trackEvent(event_adjust);
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(CreateAccountEvent p_event)
	//---------------------------------------------------------------------------
	{
		Dictionary<string, string> paramss = new Dictionary<string, string>();
		// Sends the temporary id with the registration, so events logged before the account
		// existed can be linked to it.
		paramss.Add("ftue_temp_id", TempGUID);
		// EMetrix
		EMEAnalytics.FireEvent("player_register", null, null, paramss);

		// Adjust
		com.adjust.sdk.AdjustEvent adjust;
		adjust = new com.adjust.sdk.AdjustEvent((RequestManager.Server == ServerType.Prod) ? "ADJUST_TOKEN_REGISTER_PROD" : "ADJUST_TOKEN_REGISTER_DEV");
		if (!string.IsNullOrEmpty(AuthenticationSystem.UserID))
		{
			adjust.addCallbackParameter("user_id", AuthenticationSystem.UserID);
		}
		else
		{
			adjust.addCallbackParameter("user_id", TempGUID);
		}
		com.adjust.sdk.Adjust.trackEvent(adjust);
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(UserRankingUpdateEvent p_event)
	//---------------------------------------------------------------------------
	{
		// Sends the new ranking as both the value and the label.
		EMEAnalytics.FireEvent("war_ranking_change", p_event.m_newRanking.ToString(), p_event.m_newRanking.ToString(), null);
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(ActiveOrderEvent p_event)
	//---------------------------------------------------------------------------
	{
		// Fires only during the Step02_CampaignHero tutorial state. The event value is
		// TimerSystem.TimeCurrent truncated to an int.
		if (Session.UserCurrent.TutoState == TutorialState.Step02_CampaignHero)
		{
			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Tuto")
				.SetEventAction("First Move")
				.SetEventValue((int)TimerSystem.TimeCurrent);
			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(ConfirmBattleEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{

			Dictionary<string, string> paramss = new Dictionary<string, string>();
			paramss.Add("battle_id", p_event.m_battleId);
			paramss.Add("battle_type", GAKey.GABattleType(Session.BattleCurrent.GetBattleType()));
			paramss.Add("map", GAKey.GAMap);
			// Current Freemium1 as a whole percentage of its maximum, using integer division.
			// Example: 450 of 1000 gives 45 and 999 of 1000 gives 99.
			int value = Session.UserCurrent.Bank.Get(CurrencyType.Freemium1) * 100 / Session.UserCurrent.Bank.GetMax(CurrencyType.Freemium1);

			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Battle")
				.SetEventAction("Attack")
				.SetEventValue(value)
				.SetEventLabel("NA")
				.SetCustomDimension(1, GAKey.GABattleType(Session.BattleCurrent.GetBattleType()))
				.SetCustomDimension(2, GAKey.GAMap);
			// The battle tax goes into GA custom metrics and into paramss by currency name, so
			// both sinks carry the same amounts.
			AddPrice(eventBuilder, null, paramss, p_event.m_battleTax);

			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);

			EMEAnalytics.FireEvent("battle_begin", value.ToString(), null, paramss);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(BuildingUpgradeEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			Dictionary<string, string> paramss = new Dictionary<string, string>();
			// Label is the next evolution level followed by the building's name key.
			string label = string.Format("{0:00} {1}",
				p_event.m_building.EvolutionNext.m_upgrade.m_level.ToString(),
				p_event.m_building.GetNameKey());
			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Camp")
				.SetEventAction("Upgrade")
				.SetEventLabel(label)
				.SetCustomDimension(11, GAKey.GABoss);

				// Called before AddPrice and before logging, so the "Buy N" tag, when one is still
				// available, lands in dimension 10 and in paramss.
				CheckFirstBuy(eventBuilder, paramss);
				AddPrice(eventBuilder, null, paramss, p_event.m_upgradePrice);

			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);

			// Added after the GA hit is logged, so only EMEAnalytics gets the "boss" key. GA
			// receives the same value as dimension 11.
			paramss.Add("boss", GAKey.GABoss);
			EMEAnalytics.FireEvent("camp_upgrade", null, label, paramss);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(HeroUpgradeEvent p_event)
	//---------------------------------------------------------------------------
	{
		// Skips finished upgrades, so only the start of a hero upgrade is reported.
		if (p_event.m_finish == false && Session.UserCurrent.TutoState == TutorialState.Done)
		{
			Dictionary<string, string> paramss = new Dictionary<string, string>();
			string label = string.Format("{0:00} {1}",
				p_event.m_evolution.NextEvolution.m_upgrade.m_level.ToString(),
				p_event.m_evolution.UnitData.m_nameKey);
			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Camp")
				.SetEventAction("Upgrade")
				.SetEventLabel(label)
				.SetCustomDimension(11, GAKey.GABoss);

			CheckFirstBuy(eventBuilder, paramss);
			AddPrice(eventBuilder, null, paramss, p_event.m_upgradePrice);

			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);

			paramss.Add("boss", GAKey.GABoss);
			EMEAnalytics.FireEvent("camp_upgrade", null, label, paramss);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(BuildingAccelerateEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			Dictionary<string, string> paramss = new Dictionary<string, string>();
			string label = string.Format("{0:00} {1}",
				p_event.m_building.EvolutionNext.m_upgrade.m_level.ToString(),
				p_event.m_building.GetNameKey());
			// The event value is the remaining time truncated to an int. The same number is sent
			// to EMEAnalytics below as a string.
			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Camp")
				.SetEventAction("Accelerate")
				.SetEventValue((int)p_event.m_timeRemaining)
				.SetEventLabel(label);
				
				CheckFirstBuy(eventBuilder, paramss);
				// A premium cost of 0 adds nothing. Any other value becomes metric 2 and the
				// "gems" key.
				AddPremium(eventBuilder, null, paramss, p_event.m_premiumAcceleration);

			EMEAnalytics.FireEvent("camp_accelerate", ((int)p_event.m_timeRemaining).ToString(), label, paramss);
			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(HeroAccelerateEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			Dictionary<string, string> paramss = new Dictionary<string, string>();
			string label = string.Format("{0:00} {1}",
				p_event.m_evolution.NextEvolution.m_upgrade.m_level.ToString(),
				p_event.m_evolution.UnitData.m_nameKey);
			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Camp")
				.SetEventAction("Accelerate")
				.SetEventValue((int)p_event.m_timeRemaining)
				.SetEventLabel(label);

				CheckFirstBuy(eventBuilder, paramss);
				AddPremium(eventBuilder, null, paramss, p_event.m_premiumAcceleration);

			EMEAnalytics.FireEvent("camp_accelerate", ((int)p_event.m_timeRemaining).ToString(), label, paramss);
			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);
		}
	}

	//---------------------------------------------------------------------------
	private void CheckFirstBuy(EventHitBuilder p_hit, Dictionary<string, string> p_data)
	//---------------------------------------------------------------------------
	{
		// Reads the property once. Reading it again would use up a second purchase slot.
		string firstBuys = FirstBuys;
		if (firstBuys != null)
		{
			if (p_hit != null)
				p_hit.SetCustomDimension(10, firstBuys);
			if (p_data != null)
				p_data.Add("first_buys", firstBuys);
		}
	}
	//---------------------------------------------------------------------------
	public static void AddPrice(EventHitBuilder p_eventHit, AppViewHitBuilder p_screenHit, Dictionary<string, string> p_data, Price p_price)
	//---------------------------------------------------------------------------
	{
		// Loops over every currency entry in the price. Entries of zero or less are skipped, so
		// free components leave no metric. The indexer is used for paramss, so if a currency
		// appears twice the later value wins.
		for (int i = 0; i < p_price.m_values.Count; i++)
		{
			Money money = p_price.m_values[i];

			if (money.m_value > 0)
			{
				if (p_eventHit != null)
					p_eventHit.SetCustomMetric(GAKey.MetForCurrency(money.m_currency), money.m_value.ToString());
				if (p_screenHit != null)
					p_screenHit.SetCustomMetric(GAKey.MetForCurrency(money.m_currency), money.m_value.ToString());
				if (p_data != null)
					p_data[GAKey.NameForCurrency(money.m_currency)] = money.m_value.ToString();
			}
		}
	}
		
	//---------------------------------------------------------------------------
	private void AddPremium(EventHitBuilder p_hit, AppViewHitBuilder p_screenHit, Dictionary<string, string> p_data, int p_premium)
	//---------------------------------------------------------------------------
	{
		// Only a zero cost is skipped. A negative value would still be recorded.
		if (p_premium != 0)
		{
			if (p_hit != null)
				p_hit.SetCustomMetric(2, p_premium.ToString());
			if (p_screenHit != null)
				p_screenHit.SetCustomMetric(2, p_premium.ToString());
			if (p_data != null)
				p_data["gems"] = p_premium.ToString();
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(BuyHeroEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			EventHitBuilder eventBuilder = new EventHitBuilder();
			Dictionary<string, string> paramss = new Dictionary<string, string>();

			// The event value is the player's current count of this unit as reported by the roster
			// at handling time.
			int unitCount = Session.UserCurrent.UnitRoster.NumberOfUnit(p_event.m_unit);
			string unitName = p_event.m_unit.m_nameKey;
			string key = "camp_recruit";
			// Tutorial shop purchases go under the "Tuto" category and the "tutorial_recruit"
			// EMEAnalytics key. All other purchases use "Camp" and "camp_recruit".
			if (p_event.m_tutoShop)
			{
				eventBuilder.SetEventCategory("Tuto");
				key = "tutorial_recruit";
			}
			else
				eventBuilder.SetEventCategory("Camp");
			eventBuilder.SetEventAction("Recruit").SetEventValue(unitCount).SetEventLabel(unitName);

			CheckFirstBuy(eventBuilder, paramss);
			// The price is looked up from the unit content by name key, not taken from the event.
			Price recruitPrice = UnitContent.PriceForUnit(p_event.m_unit.m_nameKey);
			AddPrice(eventBuilder, null, paramss, recruitPrice);

			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);
			EMEAnalytics.FireEvent(key, unitCount.ToString(), unitName, paramss);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(BuyRefillEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			Dictionary<string, string> paramss = new Dictionary<string, string>();
			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Camp")
				.SetEventAction("Fill Turtles")
				.SetEventValue((int)p_event.m_time)
				.SetEventLabel(p_event.m_unit.m_nameKey);

			CheckFirstBuy(eventBuilder, paramss);
			AddPremium(eventBuilder, null, paramss, p_event.m_premium);

			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);
			EMEAnalytics.FireEvent("camp_fill_turtle", ((int)p_event.m_time).ToString(), p_event.m_unit.m_nameKey, paramss);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(DisplayMissingResourcesEvent p_event)
	//---------------------------------------------------------------------------
	{
		// Only missing resources for a battle produce a screen hit. Other types are ignored.
		if (Session.UserCurrent.TutoState == TutorialState.Done && p_event.m_type == MissingResourcesType.Battle)
		{
			GoogleAnalyticsV3.instance.LogScreen("Buy missing Attack resources");
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(BuyMissingResourcesEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			Dictionary<string, string> paramss = new Dictionary<string, string>();
			string label = string.Empty;

			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Camp")
				.SetEventAction("Buy Missing");

			// The type of m_object depends on m_type, and each cast here matches its branch. Any
			// type outside the three handled ones leaves the label empty.
			if (p_event.m_type == MissingResourcesType.Battle)
			{
				IBattle battle = (IBattle)p_event.m_object;
				label = GAKey.GABattleType(battle.GetBattleType());
			}
			else if (p_event.m_type == MissingResourcesType.Building)
			{
				Building b = (Building)p_event.m_object;
				label = string.Format("{0:00} {1}", b.EvolutionNext.m_upgrade.m_level.ToString(), b.Data.m_nameKey);
			}
			else if (p_event.m_type == MissingResourcesType.Unit)
			{
				UnitEvolution evol = (UnitEvolution)p_event.m_object;
				label = string.Format("{0:00} {1}", evol.NextEvolution.m_upgrade.m_level.ToString(), evol.UnitData.m_nameKey);
			}

			eventBuilder.SetEventLabel(label);
				// Both the resources bought and the premium paid are recorded on the same hit and
				// in the same parameters.
				CheckFirstBuy(eventBuilder, paramss);
				AddPrice(eventBuilder, null, paramss, p_event.m_resources);
				AddPremium(eventBuilder, null, paramss, p_event.m_premium);

			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);
			EMEAnalytics.FireEvent("camp_resource", null, label, paramss);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(WatchHeroEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Unit")
				.SetEventAction("Video")
				.SetEventLabel(p_event.m_unit.m_nameKey);


			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);
			EMEAnalytics.FireEvent("unit_video", null, p_event.m_unit.m_nameKey, null);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(WatchPlanTipsEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Plan")
				.SetEventAction("Video")
				.SetCustomDimension(2, p_event.m_map.m_nameKey);

			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(SpawnUnitEvent p_event)
	//---------------------------------------------------------------------------
	{
		// Logged only during the two tutorial steps named here, never after the tutorial.
		if (Session.UserCurrent.TutoState == TutorialState.Step04_ActiveCapture
		 || Session.UserCurrent.TutoState == TutorialState.Step10_CampaignTroop)
		{
			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Tuto")
				.SetCustomDimension(2, GAKey.GAMap)
				.SetEventAction("Monk Power");
			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(WatchReplayEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			Dictionary<string, string> paramss = new Dictionary<string, string>();

			string map = p_event.m_replay.m_map.m_nameKey;
			string battleType = GAKey.GABattleType(p_event.m_replay.m_battleType);
			// "W" when the passive user won the replayed battle, otherwise "L". It is sent as
			// dimension 6 and as win_lose.
			string win = (p_event.m_replay.m_userPassiveWin) ? "W" : "L";
			string origin = "Again";

			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Replay")
				.SetEventAction("Play")
				.SetCustomDimension(2, map)
				.SetCustomDimension(1, battleType)
				.SetCustomDimension(6, win);

			// The origin string and the GA label always match. Any origin other than Popup, Map or
			// List is reported as "Again".
			if (p_event.m_origin == DefenseLogOrigin.Popup)
			{
				origin = "Popup";
				eventBuilder.SetEventLabel("Popup");
			}
			else if (p_event.m_origin == DefenseLogOrigin.Map)
			{
				eventBuilder.SetEventLabel("Map");
				origin = "Map";
			}
			else if (p_event.m_origin == DefenseLogOrigin.List)
			{
				eventBuilder.SetEventLabel("List");
				origin = "List";
			}
			else
			{
				origin = "Again";
				eventBuilder.SetEventLabel("Again");
			}

			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);

			paramss.Add("map", map);
			paramss.Add("battle_type", battleType);
			paramss.Add("win_lose", win);
			EMEAnalytics.FireEvent("replay_play", null, origin, paramss);

		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(EditMultiplanEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			Dictionary<string, string> paramss = new Dictionary<string, string>();

			string map = GAKey.GAMap;
			string action = (p_event.m_delete) ? "Delete" : "Create";

			EventHitBuilder eventBuilder = new EventHitBuilder()
				.SetEventCategory("Plan")
				.SetEventAction("Multi")
				.SetEventLabel(action);
			eventBuilder.SetCustomDimension(2, map);

			GoogleAnalyticsV3.instance.LogEvent(eventBuilder);

			paramss.Add("map", map);
			EMEAnalytics.FireEvent("multi_plan", null, action, paramss);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(TimerSetEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			int time = p_event.m_time;

			string name = null;
			// A selected squad bonus takes priority over a selected order. A bonus that is neither
			// Meteor nor Teleporter leaves name null, and then nothing is logged, even if an order
			// is selected.
			if (SquadBonus.Selected != null)
			{
				if (SquadBonus.Selected.GetBonusType() == BonusType.Meteor)
					name = "Meteor";
				else if (SquadBonus.Selected.GetBonusType() == BonusType.Teleporter)
					name = "Orb";
			}
			else if (Order.Selected != null)
				name = "Banner";

			if (name != null)
			{
				Dictionary<string, string> paramss = new Dictionary<string, string>();

				string map = Session.MapCurrent.m_nameKey;

				EventHitBuilder eventBuilder = new EventHitBuilder()
					.SetEventCategory("Plan")
					.SetEventAction("Set Timer")
					.SetEventValue(time)
					.SetEventLabel(name)
					.SetCustomDimension(2, map);

				GoogleAnalyticsV3.instance.LogEvent(eventBuilder);

				paramss.Add("map", map);
				EMEAnalytics.FireEvent("plan_set_timer", time.ToString(), name, paramss);
			}
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(MineHarvestEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			// Harvested amount as a percentage of the mine's local storage, computed in float and
			// truncated. Example: 30 of 120 gives 25, and 119 of 120 gives 99, so only an exactly
			// full harvest reaches 100 ("Mine Full").
			int percent = (int)(100.0f * p_event.m_harvestQuantity / p_event.m_mine.EvolutionCurrent.m_storageLocal);
			TrackCollect(p_event.m_mapName, p_event.m_mine.Data.m_currency, p_event.m_harvestQuantity, percent, false);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(MineHarvestFailedEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			// A failed harvest is reported with zero quantity and zero percent and flagged as
			// storage full. No currency metric is added, and the label becomes "Storage Full".
			TrackCollect(p_event.m_mapName, p_event.m_currency, 0, 0, true);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(LeagueResultEvent p_event)
	//---------------------------------------------------------------------------
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			// Uses a screen hit instead of an event, so AddPrice gets the rewards through its
			// screen-hit parameter.
			AppViewHitBuilder eventBuilder = new AppViewHitBuilder()
				.SetScreenName("League Ends")
				.SetCustomDimension(13, p_event.m_data.m_name);

			Dictionary<string, string> paramss = new Dictionary<string, string>();
			paramss.Add("league", p_event.m_data.m_name);
			AddPrice(null, eventBuilder, paramss, p_event.m_result.CumulatedRewards);

			GoogleAnalyticsV3.instance.LogScreen(eventBuilder);
			EMEAnalytics.FireEvent("screen_league_ends", null, null, paramss);
		}
	}

	//---------------------------------------------------------------------------
	public void HandleEvent(Unity.EVDENIX.InAppBuyEvent p_event)
	//---------------------------------------------------------------------------
	{
		// Purchases are reported whatever the tutorial state is. Metric 2 gets the item amount
		// here, the same slot AddPremium uses for gem costs.
		EventHitBuilder eventBuilder = new EventHitBuilder();
		eventBuilder.SetEventCategory("Camp");
		eventBuilder.SetEventAction("Buy");
		eventBuilder.SetCustomMetric(2, p_event.m_itemAmount.ToString());
		GoogleAnalyticsV3.instance.LogEvent(eventBuilder);

		// Logs the item with quantity 1, then the transaction under the same transaction id.
		GoogleAnalyticsV3.instance.LogItem(p_event.m_transactionID, p_event.m_name, "normal", "pack of gems", p_event.m_revenue, 1, p_event.m_currencyCode);
		GoogleAnalyticsV3.instance.LogTransaction(p_event.m_transactionID, p_event.m_affiliation, p_event.m_revenue, p_event.m_tax, p_event.m_shipping, p_event.m_currencyCode);

		Dictionary<string, string> paramss = new Dictionary<string, string>();
		// The pack name is "Gem" followed by the amount, e.g. 500 gives "Gem500".
		paramss.Add("gem_pack", "Gem" + p_event.m_itemAmount);
		EMEAnalytics.FireEvent("IAP_purchase", p_event.m_itemAmount.ToString(), null, paramss);


		com.adjust.sdk.AdjustEvent adjust;
		adjust = new com.adjust.sdk.AdjustEvent((RequestManager.Server == ServerType.Prod) ? "ADJUST_TOKEN_PURCHASE_PROD" : "ADJUST_TOKEN_PURCHASE_DEV");
		// Only the purchase event carries revenue to Adjust. The launch and register events send
		// just the user id.
		adjust.setRevenue(p_event.m_revenue, p_event.m_currencyCode);

		if (!string.IsNullOrEmpty(AuthenticationSystem.UserID))
		{
			adjust.addCallbackParameter("user_id", AuthenticationSystem.UserID);
		}
		else
		{
			adjust.addCallbackParameter("user_id", TempGUID);
		}
		com.adjust.sdk.Adjust.trackEvent(adjust);
	}

	//---------------------------------------------------------------------------
	void TrackCollect(string p_mapName, CurrencyType p_currency, int p_harvestQuantity, int p_percent, bool p_storageFull)
	//---------------------------------------------------------------------------
	{
		Dictionary<string, string> paramss = new Dictionary<string, string>();
		EventHitBuilder eventBuilder = new EventHitBuilder()
			.SetEventAction("Collect");
		string label = "Normal";
		string emeEvent = "mine_collect";
		// A zero quantity adds no metric and no currency parameter, as with the failed-harvest
		// path.
		if (p_harvestQuantity > 0)
		{
			eventBuilder.SetCustomMetric(GAKey.MetForCurrency(p_currency), p_harvestQuantity.ToString());
			paramss.Add(GAKey.NameForCurrency(p_currency), p_harvestQuantity.ToString());
		}

		// A null map name means a camp mine, logged as "Camp" and "mine_collect". A named map
		// switches to "Worldmap", "map_collect", dimension 2 and a "map" parameter.
		if (p_mapName == null)
		{
			eventBuilder.SetEventCategory("Camp");
		}
		else
		{
			eventBuilder.SetEventCategory("Worldmap")
					.SetCustomDimension(2, p_mapName);
			emeEvent = "map_collect";
			paramss.Add("map", p_mapName);
		}

		// A full storage outranks a 100 percent harvest, and everything else stays "Normal".
		if (p_storageFull)
		{
			label = "Storage Full";
		}
		else if (p_percent == 100)
		{
			label = "Mine Full";
		}


		// The percent is sent as the GA event value and, as a string, as the EMEAnalytics value.
		eventBuilder.SetEventValue(p_percent);
		eventBuilder.SetEventLabel(label);

		GoogleAnalyticsV3.instance.LogEvent(eventBuilder);


		EMEAnalytics.FireEvent(emeEvent, p_percent.ToString(), label, paramss);
	}
}
