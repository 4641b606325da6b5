/*
 * Schedules Android local notifications when the app is paused and handles what happens when it
 * resumes: on resume it cancels them and may reboot the session if the app was away too long. On
 * pause it records a timestamp and, once the tutorial is done, schedules notifications for troops,
 * league end, unit upgrade and building upgrade. It also turns server error codes from
 * ParseFailedEvent into reboots, popups or a bank refresh, and opens an exit popup on Escape.
 * Start waits for PathManager before building DataPath, loading push.dat and subscribing, so
 * DataPath is null until then. Update keeps _timeStamp current while focused, so the pause handler
 * measures time spent in the background.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using EVDENIX.Unity;

public class AutoLogout : MonoBehaviour
{
	public GameObject m_popupMaintenance = null;
	public GameObject m_popupExit = null;
	public GameObject m_popupVersion = null;

	/// <summary>
	/// Popup instances created here; a null reference means none is showing, which stops a second
	/// copy from being created.
	/// </summary>
	private GameObject _popupExit = null;
	private GameObject _popupMaintenance = null;
	private GameObject _popupVersion = null;
	public static bool m_autoResetDisabled = false;
	public static string DataPath = null;
	/// <summary>
	/// Set in Awake; the static DisplayVersionPopup reads it, so it needs an AutoLogout that has
	/// already run Awake.
	/// </summary>
	public static AutoLogout _instance = null;
	/// <summary>
	/// Time reference from Utils.Timestamp. On resume, the time away is measured against the value
	/// stored here at pause.
	/// </summary>
	private int _timeStamp = 0;
	private bool _hasFocus = true;

	/// <summary>
	/// Integers stored in push.dat under the "push" key. In this class they are only loaded from
	/// and written back to that file.
	/// </summary>
	private List<int> _notificationList = new List<int>();



	/// <summary>
	/// Limits on the time away before a resume reboots the session: this one for users who have
	/// finished the tutorial, the next for users still in it.
	/// </summary>
	public static int m_thresholdBackgroundReboot = 60;
	public static int m_thresholdBackgroundRebootTutorial = 20;

	void Awake()
	{
		_instance = this;
		_timeStamp = EVDENIX.Unity.Utils.Timestamp(false);
	}
	
	IEnumerator Start()
	{
		// Polls once per frame end until PathManager is ready, because DataPath is built from
		// PersistentDataPath.
		do
			yield return new WaitForEndOfFrame();
		while (!PathManager.IsInitialized);

		DataPath = PathManager.PersistentDataPath + "push.dat";
		LoadLocalData();
		
		// Clears notifications left over from a previous run as soon as the paths are ready.
		ClearNotifications();

		// Survives scene loads only after the wait, so the pause timing and the event subscription
		// persist for the whole session.
		MonoBehaviour.DontDestroyOnLoad(this.gameObject);
		// Registers this object so the HandleEvent overloads receive RecoverGameServiceEvent and
		// ParseFailedEvent.
		NotificationSystem.Subscribe(this, false);
	}

	void LoadLocalData()
	{
		if (File.Exists(DataPath))
		{
			string data = File.ReadAllText(DataPath);
			
			// Invalid JSON gives null and the file is ignored. The list is cleared and refilled
			// only when a "push" key exists.
			Dictionary<string, object> dic = Json.Deserialize(data) as Dictionary<string, object>;
			if (dic != null && dic.ContainsKey("push"))
			{
				_notificationList.Clear();
				List<object> notif = dic["push"] as List<object>;
				if (notif != null)
				{
					for (int i = 0; i < notif.Count; i++)
					{
						int value = (int)notif[i];
						_notificationList.Add(value);
					}
				}
			}
		}
	}

	void SaveLocalData()
	{
		// The file is deleted and rewritten whole each time, so it always holds only the current
		// list.
		if (File.Exists(DataPath))
			File.Delete(DataPath);

		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("push", _notificationList);

		string data = Json.Serialize(dic);
		
		File.WriteAllText(DataPath, data);
	}

	private void ClearNotifications()
	{
		AndroidNotificationManager.Instance.CancelAllLocalNotifications();
	}

	void HandlePause(bool paused)
	{
		// Pause changes that come before PathManager is ready are ignored entirely.
		if (PathManager.IsInitialized)
		{
			// Notifications are cancelled on both pause and resume; the pause branch then
			// schedules a fresh set.
			ClearNotifications();
			if (!paused)
			{
				// Counts as in the tutorial only for states other than Done and Undefined. An
				// Undefined state therefore matches neither reboot condition.
				bool isInTutorial =
					Session.UserCurrent.TutoState != TutorialState.Done &&
					Session.UserCurrent.TutoState != TutorialState.Undefined;

				// Time spent in the background. Example: paused at 1000 and resumed at 1025 gives
				// 25.
				int stamp = EVDENIX.Unity.Utils.Timestamp(false) - _timeStamp;

				// Example: in the tutorial, logged in, stamp 25 > 20 reboots. With the tutorial
				// done, stamp 45 is not above 60, so there is no reboot.
				if ((isInTutorial && Session.UserCurrent.LoginState == LoginStatus.IsLogged && stamp > m_thresholdBackgroundRebootTutorial) ||
				    (Session.UserCurrent.TutoState == TutorialState.Done && stamp > m_thresholdBackgroundReboot))
					Session.Reboot(false, false, false);

				// Resets the limit after every resume, so any other value written to it lasts for
				// one resume only.
				m_thresholdBackgroundReboot = 60;
			}
			else
			{
				// Stores the pause moment that the next resume subtracts from.
				_timeStamp = EVDENIX.Unity.Utils.Timestamp(false);

				// Notifications are only scheduled once the tutorial is done.
				if (Session.UserCurrent.TutoState == TutorialState.Done && PathManager.IsInitialized)
				{
					LocalNotificationTroops();
					LocalNotificationLeague();
					LocalNotificationUnitUpgrade();
					LocalNotificationBuildingUpgrade();
				}
			}
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// Clearing _hasFocus stops Update from overwriting _timeStamp while paused; otherwise the
		// measured time away would be close to zero.
		_hasFocus = !pauseStatus;
		HandlePause(pauseStatus);
	}
	
	/// <summary>
	/// Focus changes are ignored; only pause and resume drive the timing and notifications.
	/// </summary>
	private void OnApplicationFocus(bool p_focusStatus)
	{
	}
	
	/// <summary>
	/// A game service recovery cancels any pending local notifications.
	/// </summary>
	public void HandleEvent(RecoverGameServiceEvent p_event)
	{
		ClearNotifications();
	}

	public void HandleEvent(EVDENIX.Unity.ParseFailedEvent p_event)
	{
		if (p_event.m_dic.Contains("code"))
		{
			// The "code" value is parsed as an int; a non-numeric value makes int.Parse throw.
			int codeNumber = int.Parse(p_event.m_dic["code"].ToString());
			switch (codeNumber)
			{
			case 400:	// Trigger reboot of the app in a events are missmatched.
				if (Session.UserCurrent.LoginState == LoginStatus.IsLogged)
					Session.Reboot(false, false, false);
				break;
			case 401:	// Error Authentification
				if (Session.UserCurrent.LoginState == LoginStatus.IsLogged)
					ErrorDisplay.DisplayPopupError(401, true);
				break;
			case 503:	// Maintenance
				// The maintenance popup is created at most once while its reference is non-null.
				if (_popupMaintenance == null)
					_popupMaintenance = PopupSystem.CreateAndShowPopup(m_popupMaintenance, BlurMode.Normal);

			break;
			 
			case 450:
					ErrorDisplay.DisplayPopupError(p_event.m_dic, true);

			break;
			case 451:	// Bad Version
			{
				// Code 451 expects the event dictionary to contain a "url" entry.
				DisplayVersionPopup(p_event.m_dic["url"].ToString());
			}
			break;
			case 403:
				ErrorDisplay.DisplayPopupError(p_event.m_dic, true);
			break;
			}

			// Code 402 only refreshes the bank. Codes not listed here do nothing.
			if (codeNumber == 402)
				Session.RefreshBank();
		}
	}
	
	public static void DisplayVersionPopup(string p_url)
	{
		// The version popup is created only once; the URL is passed to its NewVersion component.
		if (_instance._popupVersion == null)
		{
			_instance._popupVersion = PopupSystem.CreateAndShowPopup(_instance.m_popupVersion, BlurMode.Normal);
			_instance._popupVersion.GetComponent<NewVersion>().SetVersion(p_url);
		}
	}

	// --- LOCAL NOTIFICATION HANDLERS



	// --------------------------------------------------------------------------------------------
	// Troops
	public void LocalNotificationTroops()
	{
		// The guard checks m_camps and the list, but the loop below reads ActiveArmy.m_squads.
		if (Session.UserCurrent.m_camps != null && _notificationList != null)
		{
			// Keeps the largest remaining time (max minus cumulated) over all squads, truncated to
			// int. Example: squads with 30.5 and 12 left give 30.
			int remainingTime = 0;

			for (int i = 0; i < Session.UserCurrent.ActiveArmy.m_squads.Count; i++)
			{
				Squad squad = Session.UserCurrent.ActiveArmy.m_squads[i];
				if (squad.m_timeMaxCumulated - squad.m_timeCumulated > remainingTime)
					remainingTime = (int)(squad.m_timeMaxCumulated - squad.m_timeCumulated);
			}

			// Remaining times of 5 or less schedule nothing.
			if (remainingTime > 5)
			{
				// Fills the [LEAGUE] placeholder with the current league name, or with an empty
				// string when there is no league data.
				string notif = LanguageManager.GetStringForKey("localnotification.troops").Replace("[LEAGUE]", (Session.LeagueCurrent != null && Session.LeagueCurrent.Data != null) ? Session.LeagueCurrent.Data.NameLocalized : string.Empty);

				AndroidNotificationManager.Instance.ScheduleLocalNotification("Battleplans", notif, remainingTime);
				// The notification list is saved after scheduling.
				SaveLocalData();
			}
		}
	}

	// --------------------------------------------------------------------------------------------
	// League
	public void LocalNotificationLeague()
	{
		if (Session.LeagueCurrent != null && Session.LeagueCurrent.Data != null && _notificationList != null) 
		{
			// Duration until the league ends. Example: LeagueEnd 10000 ahead of now schedules the
			// one-hour warning at 6400 and the end notice at 10000.
			int currentTimeStamp = EVDENIX.Unity.Utils.Timestamp(true);
			int duration = Session.LeagueCurrent.LeagueEnd - currentTimeStamp;

			// When an hour or less is left, only the end notification is scheduled.
			if (duration > 3600)
			{
				string notif = LanguageManager.GetStringForKey("localnotification.league.onehourleft").Replace("[LEAGUE]", Session.LeagueCurrent.Data.NameLocalized);

				AndroidNotificationManager.Instance.ScheduleLocalNotification("Battleplans", notif, duration - 3600);
			}

			string notifEnd = LanguageManager.GetStringForKey("localnotification.league.end").Replace("[LEAGUE]", Session.LeagueCurrent.Data.NameLocalized);

			AndroidNotificationManager.Instance.ScheduleLocalNotification("Battleplans", notifEnd, duration);

			SaveLocalData();
		}
	}

	// --------------------------------------------------------------------------------------------
	// Unit upgrade
	public void LocalNotificationUnitUpgrade()
	{
		// Only the single evolution returned as upgrading is considered. The level shown is the
		// unit's current level plus one.
		UnitEvolution evolution = UnitEvolutionsContainer.GetUpgradingEvolution();

		if (evolution != null && evolution.UpgradeTimeLeft > 5)
		{
			string notif = string.Empty;

			// Heroes and troops use different text keys and different placeholders for the name.
			if (evolution.UnitData.m_isHero)
				notif = LanguageManager.GetStringForKey("upgrade.hero.finished").Replace("[L]", (UnitEvolutionsContainer.GetUnitLevel(evolution.UnitData, SortType.All) + 1).ToString()).Replace("[HERO_NAME]", evolution.UnitData.LocalizedName);
			else
				notif = LanguageManager.GetStringForKey("upgrade.troop.finished").Replace("[L]", (UnitEvolutionsContainer.GetUnitLevel(evolution.UnitData, SortType.All) + 1).ToString()).Replace("[TROOPS_NAME]", evolution.UnitData.LocalizedNamePlural);

			AndroidNotificationManager.Instance.ScheduleLocalNotification("Battleplans", notif, (int)evolution.UpgradeTimeLeft); 
		}
	}

	// --------------------------------------------------------------------------------------------
	// Building upgrade
	public void LocalNotificationBuildingUpgrade()
	{
		// Only one building notification is scheduled. Each loop takes the first building with
		// more than 5 left, and later loops overwrite earlier ones, so storages win over mines and
		// mines over camps. Example: camp 100 and mine 50 schedule the mine at 50.
		double remainingTime = 0;
		string notif = string.Empty;

		List<Camp> camps = Session.UserCurrent.m_camps;
		for (int i = 0; i < camps.Count; i++)
		{
			Camp camp = camps[i];

			if (camp.BuldingTimeLeft > 5)
			{
				remainingTime = camp.BuldingTimeLeft;
				notif = LanguageManager.GetStringForKey("upgrade.building.finished").Replace("[BUILDING_NAME]", camp.GetName()).Replace("[L]", camp.EvolutionNext.m_upgrade.m_level.ToString());
				break;
			}
		}

		List<Mine> mines = Session.UserCurrent.m_mines;
		for (int i = 0; i < mines.Count; i++)
		{
			Mine mine = mines[i];

			if (mine.BuldingTimeLeft > 5)
			{
				remainingTime = mine.BuldingTimeLeft;
				notif = LanguageManager.GetStringForKey("upgrade.building.finished").Replace("[BUILDING_NAME]", mine.GetName()).Replace("[L]", mine.EvolutionNext.m_upgrade.m_level.ToString());
				break;
			}
		}

		List<Storage> storages = Session.UserCurrent.m_storages;
		for (int i = 0; i < storages.Count; i++)
		{
			Storage storage = storages[i];

			if (storage.BuldingTimeLeft > 5)
			{
				remainingTime = storage.BuldingTimeLeft;
				notif = LanguageManager.GetStringForKey("upgrade.building.finished").Replace("[BUILDING_NAME]", storage.GetName()).Replace("[L]", storage.EvolutionNext.m_upgrade.m_level.ToString());
				break;
			}
		}

		// Nothing is scheduled when no building is upgrading.
		if (!string.IsNullOrEmpty(notif))
		{
			AndroidNotificationManager.Instance.ScheduleLocalNotification("Battleplans", notif, (int)remainingTime);
		}
	}
	// --- LOCAL NOTIFICATION HANDLERS

	void Update()
	{
		// Refreshes the reference time every frame while focused, so a pause always measures from
		// the last active frame.
		if (_hasFocus)
			_timeStamp = EVDENIX.Unity.Utils.Timestamp(true);

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape opens the exit popup only if none is open, with battle blur while a battle is
			// running.
			if (_popupExit == null)
			{
				BlurMode mode = BattleSystem.Status == BattleStatus.InBattle ? BlurMode.InBattle : BlurMode.Normal;
				_popupExit = PopupSystem.CreateAndShowPopup(m_popupExit, mode);
			}
		}
	}
}
