/*
 * Drives the shared running game through its settings-side features and checks what the player
 * sees and what the server keeps. Most tests start from Play.Camp or Veteran, act by invoking
 * button handlers found by path under a popup, and then read popup texts, bank values, saved files
 * or the server's account through Play.OnServer. Fail injects server failures by publishing a
 * ParseFailedEvent. Outgoing calls such as opened links are read from console text that Logged
 * captures. Later tests reuse the same game, so tests that swap the account, language or data
 * folder put that state back at their end, often in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVDENIX.Unity;
using Unity.EVDENIX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Errors and reboot, store, settings, link device, game-service check, notifications, help, credits, exit.
public class SettingsTests
{
	[Fact]
	public void AnExpiredSessionShowsTheErrorAndItsButtonLogsInAgain()
	{
		Play.Camp();
		// The bank refresh below is sent with this token, and the test expects the answer to be
		// the expired-session error.
		RequestManager.Instance.Token = "expired";
		Session.RefreshBank();
		Play.Until(() => PopupSystem.PopupDisplayed("RequestError"));
		ErrorDisplay error = PopupSystem.CurrentPopup.GetComponent<ErrorDisplay>();
		Assert.Equal("Session expired", error.m_title.text);
		Assert.Equal("Your session has expired. Please log in again.", error.m_text.text);

		// The error's only button leads to a reboot, and the assertion after it expects the new
		// log-in to have replaced the token.
		Press(PopupSystem.CurrentPopup, "Button");
		Play.Rebooted();
		Assert.NotEqual("expired", RequestManager.Instance.Token);
	}

	[Fact]
	public void EachServerFailureCodeGetsItsAnswer()
	{
		Play.Camp();
		// Each Fail publishes one failure and then runs one frame, so the popup for that code is
		// already current when its assertion runs. Popups are not closed between codes, so each
		// assertion reads whichever popup is current.
		Fail(403);
		Assert.Equal("This action is not allowed.", PopupSystem.CurrentPopup.GetComponent<ErrorDisplay>().m_text.text);
		Fail(450);
		Assert.Equal("Your account can't be used right now.", PopupSystem.CurrentPopup.GetComponent<ErrorDisplay>().m_text.text);
		// For 450 the error popup also carries the reboot flag.
		Assert.True(PopupSystem.CurrentPopup.GetComponent<ErrorDisplay>().m_reboot);
		Fail(503);
		Assert.True(PopupSystem.PopupDisplayed("maintenance"));
		Assert.Equal("The game is under maintenance. Please come back later.", PopupSystem.CurrentPopup.transform.Find("Text").GetComponent<Text>().text);

		// A 451 that carries a url gets the version popup instead of an error. Its Update button
		// opens exactly that url, which shows up in the captured console text.
		Fail(451, "https://store.example/update");
		Assert.True(PopupSystem.PopupDisplayed("version"));
		Assert.StartsWith("A new version", PopupSystem.CurrentPopup.GetComponent<NewVersion>().m_text.text);
		Assert.Contains("OpenURL https://store.example/update", Logged(() => Press(PopupSystem.CurrentPopup, "Update")));
		// The popups are closed here so the 402 and 400 cases do not start under the version
		// popup.
		PopupSystem.CloseAllPopups();

		int wood = Session.UserCurrent.Bank.Get(CurrencyType.Freemium1);
		// The wood balance is set to 0 on the client. After a 402 the test expects it back at the
		// value read just before, for example 250, then 0, then 250 again.
		Session.UserCurrent.Bank.Set(CurrencyType.Freemium1, 0, true);
		Fail(402);
		Play.Until(() => Session.UserCurrent.Bank.Get(CurrencyType.Freemium1) == wood);

		// A 400 ends in a reboot, so the shared game is logged in again before the next test.
		Fail(400);
		Play.Rebooted();
	}

	[Fact]
	public void ALongPauseSchedulesNotificationsAndRebootsOnReturn()
	{
		Veteran();
		EngineHost.Pause(true);
		// Going to the background schedules the local notifications, and one of them names the
		// current league.
		Assert.Contains(AndroidNotificationManager.Scheduled, n => n.Message.Contains(Session.LeagueCurrent.Data.NameLocalized));
		// With the threshold at 0, the 1.1 s real sleep makes the time spent in the background
		// exceed it, so the resume below reboots.
		AutoLogout.m_thresholdBackgroundReboot = 0;
		System.Threading.Thread.Sleep(1100);
		EngineHost.Pause(false);
		// The resume clears every scheduled notification. As the next assertion expects, it also
		// puts the threshold back to 60, so the 0 set here does not carry into other tests.
		Assert.Empty(AndroidNotificationManager.Scheduled);
		Assert.Equal(60, AutoLogout.m_thresholdBackgroundReboot);
		Play.Rebooted();
	}

	[Fact]
	public void TheCheckOnResumeSendsTheSignedInPlayerAndOffersTheAccountTheServerKnowsItBy()
	{
		Veteran();
		Resume();
		// Once checked, the server knows the signed-in player under this account (the check links it when unknown).
		Assert.Equal(GooglePlayGames.PlayGamesPlatform.Instance.localUser.id, Play.OnServer(a => GameServer.J.Str(a.D["google_user_id"])));
		// The shared account's credentials and nick are kept. The finally block needs them to log
		// that account in again, and the change-account popup is checked against the nick.
		string id = AuthenticationSystem.UserID, password = AuthenticationSystem.UserPassword, nick = Session.UserCurrent.NickName;
		try
		{
			// Another account on this device, its game service still signed in as the same player.
			OtherAccount();
			Resume();
			// The second account is unchecked, and the signed-in game-service player is known
			// under the first account, so the popup offers the first account's nick.
			Assert.True(PopupSystem.PopupDisplayed("changeaccount"));
			Assert.Equal(nick, PopupSystem.CurrentPopup.transform.Find("Name").GetComponent<Text>().text);
			Assert.False(Session.UserCurrent.GameServiceChecked);
		}
		finally
		{
			PopupSystem.CloseAllPopups();
			AuthenticationSystem.UserID = id;
			AuthenticationSystem.UserPassword = password;
			// Reboot(true), without the second argument, logs in again with the credentials just
			// restored, unlike the new account OtherAccount makes.
			Session.Reboot(true);
			Play.Rebooted();
		}
	}

	[Fact]
	public void APaidGemPackReachesThePremium()
	{
		Veteran();
		// PremiumCollect is built by hand with a prefab for its flying items, a target icon and a
		// linear curve from 0 to 1, so a purchase has something to animate toward.
		GameObject hud = new GameObject("PremiumCollect");
		PremiumCollect collect = hud.AddComponent<PremiumCollect>();
		collect.m_prefab = Resources.Load<GameObject>("UIPremiumCollectItem");
		collect.m_premium = new GameObject("PremiumIcon").transform;
		collect.m_animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		List<GameObject> cells = OpenStore();
		Assert.Equal(new[] { "0.99 USD", "1.99 USD", "2.99 USD" }, cells.Select(c => c.GetComponent<InAppProductDisplay>().m_price.text));
		Assert.Equal("100", cells[0].GetComponent<InAppProductDisplay>().m_amount.text);
		int premium = Session.UserCurrent.Bank.Get(CurrencyType.Premium);

		// This arms the next purchase to be paid with this signature and signed data. The unpaid
		// test below skips this step and its purchase adds nothing.
		InAppManager.TestPayNextPurchase("signature", "signed-data");
		cells[0].GetComponent<Button>().onClick.Invoke();
		// The lock overlay covers the store while the purchase is pending.
		Assert.NotNull(GameObject.Find("UIInAppLock(Clone)"));
		// Cell 0 is the 100-gem pack, so a premium of 40 must reach 140.
		Play.Until(() => Session.UserCurrent.Bank.Get(CurrencyType.Premium) == premium + 100);
		Assert.False(PopupSystem.DisplayingPopup);
		Assert.Null(GameObject.Find("UIInAppLock(Clone)"));
		// At least ten flying items spawn under the PremiumCollect object. After one second of
		// play, none of them remain.
		Assert.True(hud.transform.childCount >= 10);
		EngineHost.Run(1);
		Assert.Equal(0, hud.transform.childCount);
		UnityEngine.Object.Destroy(hud);
	}

	[Fact]
	public void AnUnpaidPurchaseLeavesThePremiumAndTheStoreOpen()
	{
		Veteran();
		List<GameObject> cells = OpenStore();
		int premium = Session.UserCurrent.Bank.Get(CurrencyType.Premium);
		// Cell 2 is bought with no paid purchase armed. Once the lock is gone and a second has
		// run, the premium is unchanged and the store is still open.
		cells[2].GetComponent<Button>().onClick.Invoke();
		Play.Until(() => GameObject.Find("UIInAppLock(Clone)") == null);
		EngineHost.Run(1);
		Assert.Equal(premium, Session.UserCurrent.Bank.Get(CurrencyType.Premium));
		Assert.True(PopupSystem.PopupDisplayed("popup_shop"));
		PopupSystem.CloseAllPopups();
	}

	[Fact]
	public void SettingsRenameTheAccountAndKeepTheSwitches()
	{
		Play.Camp();
		GameObject settings = OpenSettings();
		// Ticks are never negative, so the suffix runs from 0 to 999 and the name lies between
		// Renamed0 and Renamed999.
		string nick = "Renamed" + DateTime.UtcNow.Ticks % 1000;
		settings.GetComponent<GameSettings>().m_inputField.text = nick;
		Press(settings, "Ok");
		// The loading overlay stays up while the rename is sent, and the server's nick is read
		// only after it has gone.
		Play.Until(() => GameObject.Find("UILoadingBattleResult(Clone)") == null);
		Assert.Equal(nick, Play.OnServer(a => a.Nick));

		bool music = AudioGlobalEmitter.MusicEnabled;
		Press(settings, "Music");
		Assert.Equal(music ? "Off" : "On", settings.transform.Find("Music/Text").GetComponent<Text>().text);
		// A bool concatenates as True or False. With music on before the press, the file must hold
		// "music":"False".
		Assert.Contains("\"music\":\"" + !music + "\"", File.ReadAllText(Path.Combine(Play.DataFolder, "audio.dat")));
		// Each switch is pressed a second time so the shared game keeps its audio and recording
		// settings.
		Press(settings, "Music");
		Press(settings, "Record");
		Assert.Contains("\"record\":\"" + ReplayKitSystem.RecordEnabled + "\"", File.ReadAllText(Path.Combine(Play.DataFolder, "rec.dat")));
		Press(settings, "Record");
		Assert.Contains("OpenURL https://twitter.com/", Logged(() => Press(settings, "Twitter")));
		PopupSystem.CloseAllPopups();

		// After a relog the account still carries the new nick.
		Play.Relog();
		Assert.Equal(nick, Session.UserCurrent.NickName);
	}

	[Fact]
	public void ANameUnderThreeCharactersIsRefused()
	{
		Play.Camp();
		GameObject settings = OpenSettings();
		string nick = Session.UserCurrent.NickName;
		// The input is four characters counting the spaces, yet the test expects a refusal, so the
		// check counts the two letters inside.
		settings.GetComponent<GameSettings>().m_inputField.text = " ab ";
		Press(settings, "Ok");
		// No loading overlay means no rename was sent.
		Assert.Null(GameObject.Find("UILoadingBattleResult(Clone)"));
		Assert.Equal(nick, Session.UserCurrent.NickName);
		PopupSystem.CloseAllPopups();
	}

	[Fact]
	public void ChoosingAnotherLanguageSavesItAndTheGameRestartsInIt()
	{
		Play.Camp();
		Button[] languages = Languages();
		Assert.Equal(new[] { "English", "Français" }, languages.Select(b => b.GetComponentInChildren<Text>().text));
		// The button of the current language, English, is disabled.
		Assert.False(languages[0].interactable);
		languages[1].onClick.Invoke();
		// The choice is stored under the PlayerPrefs key Language as the name French, not as the
		// label shown.
		Assert.Equal("French", PlayerPrefs.GetString("Language"));
		Play.Rebooted();
		GameObject settings = OpenSettings();
		Assert.Equal("Français", settings.transform.Find("Language/Text").GetComponent<Text>().text);
		// After the reboot the settings labels come from the French strings.
		Assert.Equal(AudioGlobalEmitter.MusicEnabled ? "Activé" : "Désactivé", settings.transform.Find("Music/Text").GetComponent<Text>().text);

		// Back to English for the other tests.
		PopupSystem.CloseAllPopups();
		Languages()[0].onClick.Invoke();
		Play.Rebooted();
		// Level [1] is the English string for common.level, so the reboot loaded English. The push
		// manager's language is checked as well because the push test reads it.
		Assert.Equal("Level [1]", LanguageManager.GetStringForKey("common.level"));
		Play.Until(() => PushManager.Language == "English", 10);
	}

	[Fact]
	public void TheOldDevicesLinkCodeBringsItsAccountToANewDevice()
	{
		// The old device, its account signed in and linked to the game service by the check on resume.
		Veteran();
		Resume();
		Press(OpenSettings(), "LinkDevice");
		Play.Until(() => PopupSystem.PopupDisplayed("linkdevice"), 5);
		GameObject link = PopupSystem.CurrentPopup;
		Press(link, "Choice/OldDevice");
		// On the old-device side, Android gives the platform error instead of a code.
		Press(link, "Platform/Android");
		AssertError("This code was made for another platform.");
		Press(PopupSystem.CurrentPopup, "Button");
		// Dismissing the error leaves the link popup current, so another platform can be chosen.
		Assert.Same(link, PopupSystem.CurrentPopup);
		Press(link, "Platform/Computer");
		InputField shown = link.transform.Find("Old/Code").GetComponent<InputField>();
		Play.Until(() => !string.IsNullOrEmpty(shown.text), 5);
		// The code is two groups of four digits or capital letters split by a space, nine
		// characters in all.
		Assert.Matches("^[0-9A-Z]{4} [0-9A-Z]{4}$", shown.text);
		string code = shown.text, id = AuthenticationSystem.UserID, nick = "Old" + DateTime.UtcNow.Ticks % 1000;
		// The old account gets a fresh nick and 777 premium on the server, so the new device can
		// be seen loading that account's data rather than its own.
		Play.Server.Seed(s => { GameServer.Account a = s.AccountByToken(RequestManager.Instance.Token); a.D["nick"] = nick; a.Money["Premium"] = 777; });
		PopupSystem.CloseAllPopups();

		// The new device: its own data folder (game-service player, saved credentials) and a new account.
		string folder = EngineHost.PersistentDataPath, userFile = User.DataPath;
		// The paths are saved before the try so the finally block can point the game back at the
		// first device's folder and user file.
		try
		{
			EngineHost.PersistentDataPath = Path.Combine(Play.DataFolder, "device2");
			User.DataPath = Path.Combine(Application.persistentDataPath, "user.dat");
			OtherAccount();
			// The new device runs a different account before the link.
			Assert.NotEqual(id, AuthenticationSystem.UserID);
			link = PopupSystem.CreateAndShowPopup(Resources.Load<GameObject>("UIPopupLinkDevice"));
			Press(link, "Choice/NewDevice");
			Button confirm = link.transform.Find("New/Confirm").GetComponent<Button>();
			// Confirm stays disabled until a code is typed.
			Assert.False(confirm.interactable);
			link.transform.Find("New/Code").GetComponent<InputField>().text = code;
			Assert.True(confirm.interactable);
			confirm.onClick.Invoke();
			Play.Until(() => PopupSystem.PopupDisplayed("confirmlinkaccount"), 5);
			// The confirmation names both the old account's nick and the nick of this device's
			// current account.
			Assert.Equal("Switch to the account " + nick + "? The account " + Session.UserCurrent.NickName + " on this device will be replaced.",
				PopupSystem.CurrentPopup.transform.Find("Text").GetComponent<Text>().text);
			Press(PopupSystem.CurrentPopup, "Confirm");
			Play.Rebooted();
			// After the reboot the device runs as the old account, with its user id, the seeded
			// nick and 777 premium.
			Assert.Equal(id, AuthenticationSystem.UserID);
			Assert.Equal(nick, Session.UserCurrent.NickName);
			Assert.Equal(777, Session.UserCurrent.Bank.Get(CurrencyType.Premium));
		}
		finally
		{
			EngineHost.PersistentDataPath = folder;
			User.DataPath = userFile;
		}
	}

	[Fact]
	public void LogInRegistersThePushDevice()
	{
		Play.Camp();
		Play.Until(() => PushManager.DeviceToken != null, 10);
		// The push token is the registration id of the messaging service.
		Assert.Equal(GoogleCloudMessageService.Instance.registrationId, PushManager.DeviceToken);
		Assert.Equal("English", PushManager.Language);
		// The server entry stores the language lower-cased, so the client's English is matched as
		// english.
		Play.Until(() => Play.OnServer(a => a.List("push_devices").Any(d => (string)d["device_token"] == PushManager.DeviceToken && (string)d["language"] == "english")), 5);
	}

	[Fact]
	public void SceneNotificationsReachTheirTriggers()
	{
		Play.Camp();
		int triggered = 0;
		GameObject go = new GameObject("Notified", typeof(Animator));
		NotificationTrigger trigger = go.AddComponent<NotificationTrigger>();
		trigger.m_notification = "troops.ready";
		trigger.m_onTrigger = new UnityEngine.Events.UnityEvent();
		trigger.m_onTrigger.AddListener(() => triggered++);
		SendNotification send = go.AddComponent<SendNotification>();
		send.m_notification = "troops.ready";
		// One frame lets the new components start before anything is sent.
		EngineHost.Frame();

		send.Send();
		go.AddComponent<DispatchNotification>().Notification("troops.ready");
		// Send and DispatchNotification each reach the trigger once, which makes 2.
		Assert.Equal(2, triggered);
		UnityEngine.Object.Destroy(go);
		EngineHost.Frame();
		send.Send();
		// Once the object is destroyed and a frame has passed, a send no longer reaches the
		// trigger, so the count stays 2.
		Assert.Equal(2, triggered);
	}

	[Fact]
	public void HelpOpensTheFaqForThePlayerAndTheBadgeStaysHidden()
	{
		Play.Camp();
		GameObject settings = OpenSettings();
		// The half second of play runs inside the capture, so the calls the help screen makes
		// after the press are logged too.
		string log = Logged(() => { Press(settings, "Help"); EngineHost.Run(0.5f); });
		Assert.Contains("Helpshift setUserIdentifier " + AuthenticationSystem.UserID, log);
		Assert.Contains("Helpshift showFAQs", log);
		Assert.False(settings.transform.Find("Help/Badge").GetComponent<Image>().enabled);
		// The badge stays hidden and its count reads 0.
		Assert.Equal("0", settings.transform.Find("Help/Count").GetComponent<Text>().text);
		PopupSystem.CloseAllPopups();
	}

	[Fact]
	public void CreditsListTheTeams()
	{
		Play.Camp();
		Press(OpenSettings(), "Credits");
		Play.Until(() => PopupSystem.PopupDisplayed("credits"));
		Transform content = PopupSystem.CurrentPopup.transform.Find("Scroll/Content");
		// One frame runs after the popup shows and before its sections are counted.
		EngineHost.Frame();
		Assert.Equal(4, content.childCount);
		Assert.Equal("Programming", content.GetChild(0).Find("Title").GetComponent<Text>().text);
		// This reads child 1 of the Programming section's grid.
		Assert.Equal("Dev Two", content.GetChild(0).Find("Grid").GetChild(1).GetComponent<Text>().text);
		PopupSystem.CloseAllPopups();
	}

	[Fact]
	public void ExitClosesThePopupsAndQuits()
	{
		Play.Camp();
		// The exit popup comes from the prefab held by the scene's AutoLogout.
		GameObject exit = PopupSystem.CreateAndShowPopup(UnityEngine.Object.FindObjectOfType<AutoLogout>().m_popupExit);
		Assert.Equal("Leave the game?", exit.transform.Find("Text").GetComponent<Text>().text);
		Press(exit, "Yes");
		Assert.True(EngineHost.QuitRequested);
		Assert.False(PopupSystem.DisplayingPopup);
		// The device starts the game again: the shared game goes on for the other tests.
		EngineHost.QuitRequested = false;
	}

	// ---- helpers ----

	// The tutorial done, as the player's account is once it is played through.
	static void Veteran()
	{
		Play.Veteran();
		Assert.Equal(TutorialState.Done, Session.UserCurrent.TutoState);
	}

	// The game back from the background: the game-service check runs.
	static void Resume()
	{
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Play.Settle();
	}

	// A new account on this device (no saved credentials), past its tutorial.
	static void OtherAccount()
	{
		Session.Reboot(true, true);
		Play.Rebooted();
		Veteran();
	}

	/// <summary>
	/// Publishes a failure as a ParseFailedEvent. The event carries the code as a string, a fixed
	/// error word and, only when p_url is not null, a url entry. The frame after it lets the game
	/// react before the caller asserts.
	/// </summary>
	static void Fail(int p_code, string p_url = null)
	{
		Dictionary<string, object> error = new Dictionary<string, object> { { "code", p_code.ToString() }, { "error", "refused" } };
		if (p_url != null)
		{
			error["url"] = p_url;
		}
		NotificationSystem.Publish(new ParseFailedEvent(error));
		EngineHost.Frame();
	}

	static void Press(GameObject p_root, string p_path)
	{
		// Transform.Find returns null for a path that matches no child, and GetComponent returns
		// null without a Button. Either case throws here and fails the test at the press.
		p_root.transform.Find(p_path).GetComponent<Button>().onClick.Invoke();
	}

	static void AssertError(string p_text)
	{
		// The error popup must show with exactly p_text.
		Play.Until(() => PopupSystem.PopupDisplayed("RequestError"), 5);
		Assert.Equal(p_text, PopupSystem.CurrentPopup.GetComponent<ErrorDisplay>().m_text.text);
	}

	// The settings popup, as the camp's settings button (an OpenPopup) opens it.
	static GameObject OpenSettings()
	{
		GameObject settings = PopupSystem.CreateAndShowPopup(Resources.Load<GameObject>("UIPopupSettings"));
		// One frame after showing lets the popup set itself up before callers press its buttons.
		EngineHost.Frame();
		return settings;
	}

	// The buttons of the language list, as the settings' language button opens it.
	static Button[] Languages()
	{
		Press(OpenSettings(), "Language");
		Transform list = PopupSystem.CurrentPopup.transform.Find("FadeEffect/List");
		// The list fills after the language button is pressed, so the condition requires its two
		// entries.
		Play.Until(() => list.childCount == 2, 1);
		return list.Cast<Transform>().Select(b => b.GetComponent<Button>()).ToArray();
	}

	// The store, as the camp's premium button opens it, once its products are listed.
	static List<GameObject> OpenStore()
	{
		new GameObject("PremiumButton").AddComponent<OpenInAppStore>().Open();
		Play.Until(() => PopupSystem.PopupDisplayed("popup_shop"), 5);
		Transform list = PopupSystem.CurrentPopup.transform.Find("Carousel/List");
		// A child whose game object was destroyed converts to false. Such children are left out of
		// both the count and the result, so only the three live product cells are returned.
		Play.Until(() => list.Cast<Transform>().Count(c => c.gameObject) == 3, 15);
		return list.Cast<Transform>().Where(c => c.gameObject).Select(c => c.gameObject).ToList();
	}

	static string Logged(Action p_action)
	{
		// Console output goes to a StringWriter only while p_action runs, and the finally block
		// restores it even when the action throws. The exception still propagates, and then
		// nothing is returned.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			p_action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}
}
