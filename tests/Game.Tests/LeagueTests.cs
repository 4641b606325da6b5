/*
 * Exercises the league side of the game from its camp. Each test starts with Ready, seeds the
 * server (replays, a season's end, an outpost, news), triggers the game's own sync or popup code,
 * waits with Play.Until, asserts on popups and Session, and ends with Leave. Objects a test builds
 * go into s_made, through Made or directly, and Leave destroys them. UploadReplay records and
 * uploads a battle through the game's Replay, and Defended adds a server-side log entry pointing
 * at a url, so the defense log and the replay viewer read what the game itself wrote.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Replays, defense and event logs, the league and its outposts, news: through the game's own code.
public class LeagueTests
{
	[Fact]
	public void WatchingADefenseReplayPlaysItsRecordedCommands()
	{
		// A replay won by the raider is uploaded, then logged on the server as a raid against this
		// account.
		Ready();
		string url = UploadReplay(true);
		Defended(url, "Raider");
		// A Report component is in the scene before the refresh whose defense log popup is
		// awaited.
		Made<Report>("Report");
		Session.RefreshReport();
		Play.Until(() => PopupSystem.PopupInStack("DefenseLogsRecent"), 10);

		DefenseLogCell cell = PopupSystem.CurrentPopup.GetComponentsInChildren<DefenseLogCell>().First(c => c.m_activePlayerName.text == "Raider");
		// The entry's Vindil map shows as Wolf Rock, and passive_user_is_victorious false shows as
		// a lost raid.
		Assert.Equal("Wolf Rock : raid lost", cell.m_replayMap.text);
		Assert.True(cell.m_raidDefeat.activeSelf);
		cell.transform.Find("Watch").GetComponent<Button>().onClick.Invoke();
		// Watch loads the scene named by the replay's map, and then the fade ends.
		Play.Until(() => Session.State == UserState.WatchingReplay && !CameraFade.Loading, 20);
		Assert.Equal("Vindil", Play.Scene);

		// What the replay scene holds: its battle system and the map's control point.
		PopupSystem.CloseAllPopups();
		// The control point starts with the passive side. The replay's objective command, recorded
		// at frame 30, hands it to the active side.
		Objective point = new GameObject("Objective").AddComponent<Objective>();
		point.m_owner = ObjectiveOwner.PlayerPassive;
		new GameObject("UIReplay").AddComponent<UIReplay>();
		new GameObject("BattleSystem").AddComponent<BattleSystem>().m_sequenceBattleStart = Resources.Load<SequenceData>("Sequences/battle_start");
		Play.Until(() => point.m_owner == ObjectiveOwner.PlayerActive, 10);
		Assert.True(CommandSystem.CurrentFrame >= 30);
		// The battle-end command recorded at frame 60 ends the replay with the active side's win.
		Play.Until(() => BattleSystem.Status == BattleStatus.ActiveWin, 10);
		// The result popup shows the league points the battle's record holds.
		Play.Until(() => UnityEngine.Object.FindObjectOfType<BattleResultDisplay>() != null, 10);
		// 12 is the m_rewardLeaguePoint that UploadReplay put in the recorded result.
		Assert.Equal("12", UnityEngine.Object.FindObjectOfType<BattleResultDisplay>().m_leagueValue.text);

		// The result popup's exit button.
		NotificationCenter.Notify(null, "Exit");
		// The exit notification takes the game back to its camp scene.
		Play.Until(() => Play.Scene == "CampScene" && !CameraFade.Loading, 20);
		Leave();
	}

	[Fact]
	public void AReplayThatFailsToDownloadOrToReadLeavesTheCampShown()
	{
		Ready();
		// A file the server lacks, and one it holds that is no replay.
		new System.Net.Http.HttpClient().PutAsync(Play.Server.BaseUrl + "/uploads/broken", new System.Net.Http.ByteArrayContent(new byte[] { 1, 2, 3 })).Result.EnsureSuccessStatusCode();
		foreach (string file in new[] { "missing", "broken" })
		{
			// A log entry with the fields the server sends, pointing at a missing file in the
			// first pass and at an unreadable one in the second.
			Replay replay = new Replay(new System.Collections.Hashtable { { "id", file }, { "battle_plan_index", 0 }, { "map_name_key", "Vindil" },
				{ "created_at", 1 }, { "passive_user_is_victorious", true }, { "active_user", "Ghost" }, { "url", Play.Server.BaseUrl + "/uploads/" + file },
				{ "passive_user_loot", null }, { "passive_user_auto_harvest", null }, { "game_type", "raid:pvp" } });
			// Built from the game's own cell prefab and added to s_made, so Leave destroys it.
			DefenseLogCell cell = UnityEngine.Object.Instantiate(Resources.Load<DefenseLogCell>("DefenseLogCell"));
			s_made.Add(cell.gameObject);
			cell.UpdateWith(replay, 0, DefenseLogOrigin.List);
			cell.LaunchReplay();
			// Launching starts the fade before the download.
			Assert.True(CameraFade.Loading);
			Play.Until(() => GameObject.Find("@ReplayDetailsLoader") == null, 10);
			EngineHost.Run(1);
			// Each failure leaves the replay unloaded, the state back to editing, the camp scene
			// shown and the fade ended.
			Assert.False(replay.DataLoaded);
			Assert.Equal(UserState.EditingActive, Session.State);
			Assert.Equal("CampScene", Play.Scene);
			Assert.False(CameraFade.Loading);
		}
		Leave();
	}

	[Fact]
	public void OnlyANewerReplaySyncsTheDefenseAndEventLogs()
	{
		Ready();
		// A season end with score 0 gives the account a league result, so the event logs hold an
		// entry before the count is taken.
		Play.Server.Seed(s => s.EndSeason(AuthenticationSystem.UserID, 0));
		Session.SyncLeague();
		Play.Until(() => PopupSystem.PopupInStack("LeagueResult"), 10);
		PopupSystem.CloseAllPopups();
		int events = Session.EventLogs.Count;
		Session.RefreshReport();
		// A refresh with no newer replay leaves the event logs as they were.
		EngineHost.Run(2);
		Assert.Equal(events, Session.EventLogs.Count);

		// The url points at a file the server lacks. Only the log entry matters here, and its
		// later created_at makes the refresh sync both logs.
		Defended(Play.Server.BaseUrl + "/uploads/none", "Corsair");
		Made<Report>("Report");
		Session.RefreshReport();
		Play.Until(() => PopupSystem.PopupInStack("DefenseLogsRecent"), 10);
		Assert.Contains(PopupSystem.CurrentPopup.GetComponentsInChildren<DefenseLogCell>(), c => c.m_activePlayerName.text == "Corsair");
		Assert.True(Session.EventLogs.Count > events);
		PopupSystem.CloseAllPopups();

		// The whole log, from the camp's defense log button: replays and league results.
		OpenPopup open = Made<OpenPopup>("OpenDefenseLog");
		open.m_popup = Resources.Load<GameObject>("UIPopupDefenseLogsRecent");
		open.Open();
		EngineHost.Run(0.2f);
		// The whole log opens from its button and lists event cells beside the replays, among them
		// the season's result.
		Assert.Contains(PopupSystem.CurrentPopup.GetComponentsInChildren<EventLogCell>(), c => c.m_rankLabel.text.StartsWith("You finished"));
		Leave();
	}

	[Fact]
	public void TheLeaguePopupShowsTheLeaderboardAndTimeLeft()
	{
		Ready();
		OpenLeague open = Made<OpenLeague>("OpenLeague");
		open.m_popup = Resources.Load<GameObject>("UIPopupLeague");
		open.Open();
		EngineHost.Run(0.5f);
		GameObject popup = PopupSystem.CurrentPopup;
		// The popup shows the time left in the season, the leaderboard with the player in it, and
		// the current league's localized name.
		Assert.StartsWith("Ends in ", popup.GetComponent<LeagueDisplay>().m_endLeague.text);
		string[] names = popup.GetComponentsInChildren<LeagueEntryDisplay>().Select(e => e.m_name.text).ToArray();
		Assert.Equal("Grimbold", names[0]);
		Assert.Contains(Session.UserCurrent.NickName, names);
		Assert.Equal(Session.LeagueCurrent.Data.NameLocalized, popup.GetComponentInChildren<LeagueDataDisplay>().m_name.text);
		Leave();
	}

	[Fact]
	public void ASeasonEndPromotesWithPointsAndDemotesWithout()
	{
		Ready();
		int premium = Session.UserCurrent.Bank.Get(CurrencyType.Premium);
		// 600 points at the season's end promote. Collect pays a premium reward and switches the
		// session to the silver league.
		LeagueChangeDisplay change = EndSeason(600);
		Assert.Equal("Promoted!", change.m_textLeagueChange.text);
		Assert.Equal("Silver league", change.m_leagueDataDisplay.m_name.text);
		change.transform.Find("Collect").GetComponent<Button>().onClick.Invoke();
		Play.Until(() => !PopupSystem.DisplayingPopup && Session.LeagueCurrent.Data.m_name == "league.silver", 10);
		Assert.True(Session.UserCurrent.Bank.Get(CurrencyType.Premium) > premium);

		// With no points the account is demoted. Validate closes the result and takes it back to
		// bronze.
		change = EndSeason(0);
		Assert.Equal("Demoted", change.m_textLeagueChange.text);
		Assert.True(change.GetComponentInParent<LeagueResultDisplay>().m_demotion.activeSelf);
		change.Validate();
		Play.Until(() => Session.LeagueCurrent.Data.m_name == "league.bronze", 10);
		Leave();
	}

	[Fact]
	public void AHeldOutpostHarvestsItsMineIntoTheBank()
	{
		Ready();
		// The server gives the account an outpost, and the league sync brings it to the client as
		// owned by the player.
		Play.Server.Seed(s => s.GiveOutpost(AuthenticationSystem.UserID, "map.outpost.3", 7200));
		Session.SyncLeague();
		Play.Until(() => StagesContainer.Outposts.Any(o => o.Data.m_map.m_nameKey == "map.outpost.3" && o.Owner == OutpostOwner.Me), 10);
		int stone = Session.UserCurrent.Bank.Get(CurrencyType.Freemium3);

		// The outpost marker is attached to the map with SetMap. After a second of frames, its
		// harvest button and the player's name show.
		OpenOutpost outpost = OutpostView();
		outpost.SetMap(Session.AllMaps.Find(m => m.m_nameKey == "map.outpost.3"));
		EngineHost.Run(1);
		Assert.True(outpost.m_harvestButton.activeSelf);
		Assert.Equal(Session.UserCurrent.NickName, outpost.m_title.text);
		// Opening a held outpost with its harvest button shown harvests into the bank at once.
		outpost.Open();
		int harvested = Session.UserCurrent.Bank.Get(CurrencyType.Freemium3);
		Assert.True(harvested > stone);
		// The server paid the same harvest: the bank read back from it keeps it.
		EngineHost.Run(2);
		Session.RefreshBank();
		EngineHost.Run(2);
		// The bank read back from the server must match the client's harvest within one unit
		// either way.
		Assert.InRange(Session.UserCurrent.Bank.Get(CurrencyType.Freemium3), harvested - 1, harvested + 1);

		// Emptied, the outpost opens its details instead: its mine and production.
		outpost.Open();
		ConfirmOpenOutpost details = UnityEngine.Object.FindObjectOfType<ConfirmOpenOutpost>();
		Assert.Equal("Stone mine", details.m_conquestMine.text);
		Assert.EndsWith("/h", details.m_conquestFreemiumProd.text);
		WorldMapPopup.ClosePoiPopup();
		Leave();
	}

	[Fact]
	public void UnreadNewsAreCountedUntilTheNewsPopupIsOpened()
	{
		Ready();
		// A news item published now, so it is newer than any the player has read.
		Play.Server.Seed(s => s.AddNews(new JsonObject { ["title"] = "Storm season", ["text"] = "Winds rise.", ["icon"] = "news", ["published_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
			["button"] = "Read", ["button_link"] = "https://news.example/storm" }));
		NewsBadgeDisplay badge = Made<NewsBadgeDisplay>("NewsBadge");
		// The badge's count label is a Text on the badge itself.
		badge.NotificationBadgeCount = badge.gameObject.AddComponent<Text>();
		// Publishing the event makes the game fetch the news.
		NotificationSystem.Publish(new UpdateNewsEvent());
		Play.Until(() => Session.News.Any(n => n.Title == "Storm season"), 10);
		EngineHost.Run(0.2f);
		// At least this item is unread, and the badge shows the same count as Session.
		Assert.True(Session.UnreadNews >= 1);
		Assert.Equal(Session.UnreadNews.ToString(), badge.NotificationBadgeCount.text);

		OpenPopup open = Made<OpenPopup>("OpenNews");
		open.m_popup = Resources.Load<GameObject>("UIPopupNews");
		open.Open();
		EngineHost.Run(0.2f);
		NewDisplay first = PopupSystem.CurrentPopup.GetComponentInChildren<NewDisplay>();
		Assert.Equal("Storm season", first.Title.text);
		// Opening the news popup marks everything read and hides the badge's count.
		Assert.Equal(0, Session.UnreadNews);
		Assert.False(badge.NotificationBadgeCount.enabled);
		User saved = new User();
		// A fresh User read from the local save shows that the newest news time was written to
		// disk.
		saved.LoadLocal();
		Assert.Equal(Session.News[0].PublishedTime, saved.LastNewRead);
		Leave();
	}

	// The game in its camp with the tutorial done (as the server recorded it), no popup open.
	static void Ready()
	{
		// Veteran logs in and finishes the tutorial if needed. The fade is awaited, then Leave
		// clears popups and anything an earlier test left.
		Play.Veteran();
		Play.Until(() => !CameraFade.Loading, 10);
		Leave();
	}

	/// <summary>
	/// Static, like the game's own state, because every test here runs on the same started game.
	/// </summary>
	static readonly System.Collections.Generic.List<GameObject> s_made = new System.Collections.Generic.List<GameObject>();

	// A scene object of this test (on the camp scene, gone with Leave).
	static T Made<T>(string p_name) where T : Component
	{
		GameObject go = new GameObject(p_name);
		s_made.Add(go);
		return go.AddComponent<T>();
	}

	// Leaves the camp as found: no popup open, this test's scene objects gone.
	static void Leave()
	{
		PopupSystem.CloseAllPopups();
		// Destroy takes effect at the frame's end, so the list is cleared and one frame runs.
		s_made.ForEach(UnityEngine.Object.Destroy);
		s_made.Clear();
		EngineHost.Frame();
	}

	// A battle recorded as the game records one (a control point taken at frame 30, the end at
	// frame 60), uploaded by the game to a battle's upload url.
	static string UploadReplay(bool p_activeWins)
	{
		// The battle plan for the Vindil map, with the id the replay records.
		Army plan = new Army(Session.AllMaps.Find(m => m.m_nameKey == "Vindil"));
		plan.m_id = "plan-1";
		Replay record = new Replay(plan, Session.UserCurrent.ActiveArmy);
		CommandData taken = new CommandData(new CommandObjective(0, ObjectiveOwner.PlayerActive));
		record.Record(taken);
		// Each command's frame is set after it is recorded: 30 for the control point and 60 for
		// the battle's end, the frames the playback test checks.
		taken.Frame = 30;
		BattleResult result = new BattleResult(BattleType.RaidPVP, p_activeWins ? BattleStatus.ActiveWin : BattleStatus.ActiveLose, true, 1, 1, false);
		result.m_rewardPrice = new Price();
		// The league points the result popup shows after playback.
		result.m_rewardLeaguePoint = 12;
		CommandData end = new CommandData(new CommandBattleEnd(result, true));
		record.Record(end);
		end.Frame = 60;
		string id = Guid.NewGuid().ToString("N");
		// The upload info gives the url and file name that SendReplay uploads to.
		Session.ReplayUploadInfo = new ReplayUploadInfo(Play.Server.BaseUrl + "/uploads/" + id, id + ".replay");
		record.SendReplay();
		// The test treats the clearing of ReplayUploadInfo as the end of the upload.
		Play.Until(() => Session.ReplayUploadInfo == null, 10);
		return Play.Server.BaseUrl + "/uploads/" + id;
	}

	/// <summary>
	/// The created_at of the last seeded replay. Each new one is at least one second later. For
	/// example, if the last was 1000 and the clock still reads 1000, the next gets 1001. This way a
	/// replay seeded within the same second still counts as newer.
	/// </summary>
	static long s_lastReplayAt;

	// The server keeps a replay of a raid on the account's Wolf Rock plan, as another player's battle leaves it.
	static void Defended(string p_url, string p_raider)
	{
		Play.Server.Seed(s => s.AddReplay(AuthenticationSystem.UserID, new JsonObject { ["id"] = Guid.NewGuid().ToString("N"), ["battle_plan_index"] = 0,
			["map_name_key"] = "Vindil", ["created_at"] = s_lastReplayAt = Math.Max(s_lastReplayAt + 1, DateTimeOffset.UtcNow.ToUnixTimeSeconds()), ["passive_user_is_victorious"] = false,
			["active_user"] = p_raider, ["url"] = p_url, ["passive_user_loot"] = new JsonObject { ["Freemium1"] = 40 }, ["passive_user_auto_harvest"] = new JsonObject(),
			["game_type"] = "raid:pvp" }));
	}

	// The account's season ends on the server with that score; the next league sync brings the result popup.
	static LeagueChangeDisplay EndSeason(int p_score)
	{
		// The season ends on the server with p_score, and the league sync brings the result popup
		// whose change display is returned.
		Play.Server.Seed(s => s.EndSeason(AuthenticationSystem.UserID, p_score));
		Session.SyncLeague();
		Play.Until(() => PopupSystem.PopupInStack("LeagueResult"), 10);
		return PopupSystem.CurrentPopup.GetComponentInChildren<LeagueChangeDisplay>();
	}

	// The world map's outpost marker on its map point, and the map's popup host, as the world map holds them.
	static OpenOutpost OutpostView()
	{
		// The map canvas stays inactive while the popup host's fields are assigned, so they are
		// set when it starts.
		GameObject map = new GameObject("WorldMap", typeof(Canvas));
		s_made.Add(map);
		map.SetActive(false);
		WorldMapPopup popups = map.AddComponent<WorldMapPopup>();
		popups.m_map = (RectTransform)map.transform;
		popups.m_canvas = map.GetComponent<Canvas>();
		popups.m_popupRoot = map.transform;
		popups.m_confirmOpenOutpost = Resources.Load<GameObject>("UIPopupConfirmOpenOutpost");
		map.SetActive(true);
		// An Image point on the map, with the outpost marker as its child.
		GameObject point = new GameObject("Point", typeof(Image));
		point.transform.SetParent(map.transform, false);
		GameObject go = new GameObject("Outpost");
		// The marker is inactive while its title, harvest button and icon are assigned, then
		// activated.
		go.SetActive(false);
		go.transform.SetParent(point.transform, false);
		OpenOutpost outpost = go.AddComponent<OpenOutpost>();
		outpost.m_title = go.AddComponent<Text>();
		outpost.m_harvestButton = new GameObject("Harvest");
		outpost.m_harvestButton.transform.SetParent(go.transform, false);
		outpost.m_harvestIcon = outpost.m_harvestButton.AddComponent<Image>();
		go.SetActive(true);
		return outpost;
	}
}
