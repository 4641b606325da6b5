/*
 * Turns decoded server replies, given as nested IDictionary and IList trees, into client state,
 * then reports the outcome through a listener taking the reply and a success flag. Most public
 * handlers check for one key, pass the reply to a private Parse helper and call the listener with
 * true, or with false when the key is absent; many others only acknowledge with true. The helpers
 * write into Session.UserCurrent, Session, StagesContainer, the request token and
 * AuthenticationSystem, and some publish NotificationSystem events before the listener runs.
 * ParseSession chains most helpers so one login reply can refresh every section at once. ParseArmy
 * and ParseSquad are public so battle plans, opponents and the active army share one army decoder.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class ParseMethods
{
	/// <summary>
	/// Comparison used by replays_get to sort Session.Replays newest first; holding it in a field
	/// reuses one delegate instance across every sort.
	/// </summary>
	private static System.Comparison<Replay> comparison_sort_replay_by_date = condition_compare_replay_by_date;

    #region Session
    /// <summary>
    /// Success depends only on "token"; a reply without it changes no state and reports false. The
    /// whole reply goes to ParseSession, which reads each section from the top level.
    /// </summary>
    public static void session_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
		if (p_response.Contains("token"))
		{
			ParseMethods.ParseSession(p_response);
            p_listener(p_response, true);
		}
		else
		{
            p_listener(p_response, false);
		}
    }
    /// <summary>
    /// Same rule as session_get: "token" decides success, and all other sections are optional and
    /// parsed by ParseSession.
    /// </summary>
    public static void login(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
		if (p_response.Contains("token"))
		{
			ParseMethods.ParseSession(p_response);
            p_listener(p_response, true);
		}
		else
		{
            p_listener(p_response, false);
		}
    }
    /// <summary>
    /// Applies a session snapshot: the token is stored first, then each optional top-level section
    /// goes to its parser only when its key is present, so a partial reply updates just those parts
    /// and leaves the rest as it was. Callers check for "token" before calling.
    /// </summary>
    private static void ParseSession(IDictionary p_response)
    {
        // The "as" cast yields null when the value is not a string.
        EVDENIX.Unity.RequestManager.Instance.Token = p_response["token"] as string;

        if (p_response.Contains("headquarter"))
        {
            // ParseStorage reads "headquarter" from this same top-level dictionary.
            ParseMethods.ParseStorage(p_response);
        }

        if (p_response.Contains("user"))
        {
            // "user" is a nested dictionary, unlike the other sections, which their helpers read
            // from the top-level reply.
            ParseMethods.ParseUser(p_response["user"] as IDictionary);
        }
        if (p_response.Contains("id"))
        {
            // ToString turns a numeric id into its text, e.g. a boxed 42 becomes "42".
            AuthenticationSystem.UserID = p_response["id"].ToString();
        }
        if (p_response.Contains("password"))
        {
            AuthenticationSystem.UserPassword = p_response["password"].ToString();
        }

        if (p_response.Contains("money"))
        {
            // Runs after ParseUser, so when both the top level and "user" carry "money", the
            // top-level amounts are the ones left in the bank.
            Session.UserCurrent.Bank.Set(p_response["money"] as IDictionary);
        }

        if (p_response.Contains("mine"))
        {
            ParseMethods.ParseMine(p_response);
        }
        if (p_response.Contains("camps"))
        {
            ParseMethods.ParseCamps(p_response);
        }
        if (p_response.Contains("training_ground"))
        {
            ParseMethods.ParseHeroTent(p_response);
        }
        if (p_response.Contains("units"))
        {
            ParseMethods.ParseUnitStock(p_response);
        }
        if (p_response.Contains("battle_plans"))
        {
            ParseMethods.ParsePlans(p_response);
        }
        if (p_response.Contains("army"))
        {
            ParseMethods.ParseActiveArmy(p_response);
        }
        if (p_response.Contains("world_map"))
        {
            ParseWorldMap(p_response);
        }      

        // Set only after every section has been parsed.
        Session.UserCurrent.LoginState = LoginStatus.IsLogged;

        // Saved after the login state changes, so the local copy records the logged-in state and
        // every section parsed above.
        Session.UserCurrent.SaveLocal();
    }
    #endregion

    #region User
    /// <summary>
    /// Success depends only on "token". Only the token, user, credentials, money, battle plans and
    /// world map are read; storage, mine, camps, hero tent, units and army are ignored here even
    /// when present.
    /// </summary>
    public static void user_create(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
		if (p_response.Contains("token"))
		{
			// Stored directly instead of through ParseSession, which would also parse the sections
			// this reply is not read for.
			EVDENIX.Unity.RequestManager.Instance.Token = p_response["token"] as string;

			if (p_response.Contains("user"))
			{
				ParseMethods.ParseUser(p_response["user"] as IDictionary);
			}

            if (p_response.Contains("id"))
            {
                AuthenticationSystem.UserID = p_response["id"].ToString();
            }
            if (p_response.Contains("password"))
            {
                AuthenticationSystem.UserPassword = p_response["password"].ToString();
            }

			if (p_response.Contains("money"))
			{
				Session.UserCurrent.Bank.Set(p_response["money"] as IDictionary);
			}
            if (p_response.Contains("battle_plans"))
            {
                ParseMethods.ParsePlans(p_response);
            }
            if (p_response.Contains("world_map"))
            {
                ParseWorldMap(p_response);
            }			
            // As in ParseSession, the session is marked logged in and saved locally only after the
            // sections above are applied.
            Session.UserCurrent.LoginState = LoginStatus.IsLogged;

            Session.UserCurrent.SaveLocal();

            // The listener runs after the local save, so it sees the saved state.
            p_listener(p_response, true);
        }        
		else
		{
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// ParseUser publishes UserUpdateEvent before this listener is called, so event subscribers see
    /// the new values first.
    /// </summary>
    public static void user_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("user"))
        {
            ParseMethods.ParseUser(p_response["user"] as IDictionary);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// The bank is set from the "money" dictionary as a whole; nothing else in the reply is read.
    /// </summary>
    public static void user_money_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("money"))
        {
            Session.UserCurrent.Bank.Set(p_response["money"] as IDictionary);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// Acknowledgement only; the completed-tutorial list changes only when ParseUser reads
    /// "tutorial_completed".
    /// </summary>
    public static void tutorial_update(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    /// <summary>
    /// Unlike most handlers here, a null listener is accepted, so the user parse runs even when no
    /// one waits for the result.
    /// </summary>
    public static void user_update(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("user"))
        {
            ParseUser(p_response["user"] as IDictionary);
            if (p_listener != null)
            {
                p_listener(p_response, true);
            }
        }
        else if (p_listener != null)
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// Each key is optional and only present keys overwrite fields. UserUpdateEvent is published at
    /// the end even when none of the keys matched.
    /// </summary>
    private static void ParseUser(IDictionary p_response)
    {
        if (p_response.Contains("nick"))
        {
            Session.UserCurrent.NickName = (string)p_response["nick"];
        }

        if (p_response.Contains("money"))
        {
            Session.UserCurrent.Bank.Set(p_response["money"] as IDictionary);
        }

		if (p_response.Contains("last_replay_watched_at"))
		{
			// ToString followed by int.Parse accepts any numeric type whose text is a whole
			// number, e.g. a boxed long 1700 becomes "1700" and then 1700.
			Session.UserCurrent.m_replayTimestampLastReceived = int.Parse(p_response["last_replay_watched_at"].ToString());
		}

		if (p_response.Contains("tutorial_completed"))
		{
			// The completed list is replaced, not merged: it is cleared here and refilled from
			// this reply.
			Session.UserCurrent.m_tutorialCompleted.Clear();

			// Names are gathered into a local list first so the "account_creation" check runs on
			// the new set before it is stored.
			List<string> tutorialsComplete = new List<string>();

			foreach (string tuto in p_response["tutorial_completed"] as IEnumerable)
			{
				tutorialsComplete.Add(tuto);
			}

			// Only "account_creation" moves the tutorial to Done; a list without it leaves
			// TutoState unchanged, so an earlier Done stays.
			if (tutorialsComplete.Contains("account_creation"))
			{
				Session.UserCurrent.TutoState = TutorialState.Done;
			}

			Session.UserCurrent.m_tutorialCompleted.AddRange(tutorialsComplete);
		}

        // Unlock parsing is left to the user object itself.
        if (p_response.Contains("unlocked"))
        {
            Session.UserCurrent.ParseUnlocks(p_response["unlocked"] as IDictionary);
        }

        NotificationSystem.Publish(new UserUpdateEvent());
    }
    #endregion
    
    #region Mines
    /// <summary>
    /// Success depends only on "mine"; ParseMine then rebuilds the mine list from it.
    /// </summary>
    public static void mines_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("mine"))
        {
            ParseMethods.ParseMine(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// The mine list is cleared first, then at most one Mine is added, and only when all three keys
    /// are present; otherwise the list stays empty.
    /// </summary>
    private static void ParseMine(IDictionary p_response)
    {
        Session.UserCurrent.m_mines.Clear();

        IDictionary mineDic = p_response["mine"] as IDictionary;
        if (mineDic.Contains("last_harvest_at") &&
            mineDic.Contains("level") &&
            mineDic.Contains("next_level_at"))
        {
            // Only one currency and index 0 are produced here, one mine per reply.
            CurrencyType currencyType = CurrencyType.Freemium1;

            // "level" must be non-null, since ToString is called on it directly.
            int level = int.Parse(mineDic["level"].ToString());
            // -1 stands for a timestamp that arrived as null.
            int nextLevelAt = -1;
            int lastHavestAt = -1;

            if (mineDic["last_harvest_at"] != null)
            {
                lastHavestAt = int.Parse(mineDic["last_harvest_at"].ToString());
            }
            if (mineDic["next_level_at"] != null)
            {
                nextLevelAt = int.Parse(mineDic["next_level_at"].ToString());
            }

            // The second argument is the fixed index 0, matching the single mine parsed.
            Session.UserCurrent.m_mines.Add(new Mine(currencyType, 0, level, nextLevelAt, lastHavestAt));
        }
    }
    /// <summary>
    /// Upgrade, harvest and league harvest are acknowledged without reading the reply; state
    /// changes come back through mines_get or the session reply.
    /// </summary>
    public static void mines_upgrade(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    public static void mines_harvest(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    public static void mines_league_harvest(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    #endregion

    #region Camps
    /// <summary>
    /// Success depends only on "camps", which ParseCamps reads as a list of dictionaries.
    /// </summary>
    public static void camps_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("camps"))
        {
            ParseCamps(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// Replaces the whole camp list. Entries missing any of the three keys are skipped, e.g. a list
    /// of three camps where one lacks "level" leaves two.
    /// </summary>
    private static void ParseCamps(IDictionary p_response)
    {
        Session.UserCurrent.m_camps.Clear();

        IList campsList = p_response["camps"] as IList;
        foreach (IDictionary campDic in campsList)
        {
            if (campDic.Contains("name_key") &&
                campDic.Contains("level") &&
                campDic.Contains("next_level_at"))
            {
                // The kind may be null when "name_key" is not a string.
                string kind = campDic["name_key"] as string;
                int level = int.Parse(campDic["level"].ToString());
                int nextLevelAt = -1;

                // A null "next_level_at" keeps -1.
                if (campDic["next_level_at"] != null)
                {
                    nextLevelAt = int.Parse(campDic["next_level_at"].ToString());
                }

                Camp camp = new Camp(kind, level, nextLevelAt);
                Session.UserCurrent.m_camps.Add(camp);
            }
        }
    }
    /// <summary>
    /// Accelerate, upgrade and buy are acknowledged without reading the reply.
    /// </summary>
    public static void camps_accelerate(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    public static void camps_upgrade(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    public static void camps_buy(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    #endregion

    #region Storage
    /// <summary>
    /// Success depends only on "headquarter".
    /// </summary>
    public static void storage_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("headquarter"))
        {
            ParseStorage(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// Reads the headquarter level and next level time, then replaces the storage entry for the
    /// main currency at index 0.
    /// </summary>
    private static void ParseStorage(IDictionary p_response)
    {
        IDictionary hqDic = p_response["headquarter"] as IDictionary;

        // "level" is read without a Contains check, so the headquarter dictionary must carry it.
        int level = int.Parse(hqDic["level"].ToString());
        int nextLevelAt = -1;

        if (hqDic["next_level_at"] != null)
        {
            nextLevelAt = int.Parse(hqDic["next_level_at"].ToString());
        }

        // The headquarter is the first storage of the main currency.
        Session.UserCurrent.m_storages.RemoveAll(s => s.Currency == CurrencyType.Freemium1 && s.Index == 0);
        // Removing and then adding keeps exactly one entry for this currency and index; other
        // storages are untouched.
        Session.UserCurrent.m_storages.Add(new Storage(CurrencyType.Freemium1, 0, level, nextLevelAt));
        // Called after the list changes so it sees the new headquarter entry.
        Session.UserCurrent.Bank.UpdateMax(CurrencyType.Freemium1);
    }
    /// <summary>
    /// Upgrade and accelerate are acknowledged without reading the reply.
    /// </summary>
    public static void storage_upgrade(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    public static void storage_accelerate(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    #endregion

    #region Hero Tent
    /// <summary>
    /// Like user_update, a null listener is accepted.
    /// </summary>
    public static void hero_tent_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("training_ground"))
        {
            ParseHeroTent(p_response);
            if (p_listener != null)
            {
                p_listener(p_response, true);
            }
        }
        else if (p_listener != null)
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// The hero tent object is replaced, not updated in place.
    /// </summary>
    private static void ParseHeroTent(IDictionary p_response)
    {
        IDictionary tentDic = p_response["training_ground"] as IDictionary;

        // "level" is read without a Contains check, so the "training_ground" dictionary must carry
        // it.
        int level = int.Parse(tentDic["level"].ToString());
        int nextLevelAt = -1;

        if (tentDic["next_level_at"] != null)
        {
            nextLevelAt = int.Parse(tentDic["next_level_at"].ToString());
        }

        Session.UserCurrent.m_heroTent = new HeroTent(level, nextLevelAt);
    }
    /// <summary>
    /// Upgrade and accelerate are acknowledged without reading the reply.
    /// </summary>
    public static void hero_tent_upgrade(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    public static void hero_tent_accelerate(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    #endregion

    #region Replays
    /// <summary>
    /// Only a server timestamp strictly greater than the last received one starts SyncLastReport.
    /// The listener reports true in every case, including when "last_replay_at" is absent.
    /// </summary>
    public static void replays_status(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("last_replay_at"))
        {
            int replayLastTimestamp = int.Parse(p_response["last_replay_at"].ToString());
            if (replayLastTimestamp > Session.UserCurrent.m_replayTimestampLastReceived)
            {
				Session.SyncLastReport();
            }
        }

        p_listener(p_response, true);
    }

    /// <summary>
    /// Adds valid replays to Session.Replays, keeping the entries already there, then sorts and
    /// updates the new-replay markers. Success depends only on "replays".
    /// </summary>
    public static void replays_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("replays"))
        {
            // Starts at -1 so any real date replaces it; if no replay is kept it stays -1 and the
            // marker block below is skipped.
            int lastReplayOverAllTimestamp = -1;
            IList repListDic = p_response["replays"] as IList;
            foreach (IDictionary repDic in repListDic)
            {
                if (Replay.DictionaryIsValid(repDic))
                {
                    Replay replay = new Replay(repDic);
                    // Replays whose map is null are dropped and do not count toward the newest
                    // timestamp.
                    if (replay != null && replay.m_map != null)
                    {
                        Session.Replays.Add(replay);
                        lastReplayOverAllTimestamp = Mathf.Max(lastReplayOverAllTimestamp, replay.m_date);
                    }
                }
            }
            // Sorts the whole list, old and new entries together, newest first.
            Session.Replays.Sort(comparison_sort_replay_by_date);         

            // Example: last received is 100 and kept replays are dated 90 and 120. The maximum is
            // 120, which is above 100, so m_replayNew is set and the filter keeps the old mark
            // 100; then the received mark becomes 120.
            if (lastReplayOverAllTimestamp > 0)
            {
                if (lastReplayOverAllTimestamp > Session.UserCurrent.m_replayTimestampLastReceived)
                {
                    Session.UserCurrent.m_replayNew = true;
                    Session.UserCurrent.m_replayNewFilter = Session.UserCurrent.m_replayTimestampLastReceived;
                }

                Session.UserCurrent.m_replayTimestampLastReceived = lastReplayOverAllTimestamp;
            }

            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

	/// <summary>
	/// Compares B to A, reversing the order to descending: for dates 5 and 9, 9.CompareTo(5) is
	/// positive, so the replay dated 9 sorts first.
	/// </summary>
	private static int condition_compare_replay_by_date(Replay replayA, Replay replayB)
	{
		return replayB.m_date.CompareTo(replayA.m_date);
	}
    #endregion

    #region Units
    /// <summary>
    /// Success depends only on "units".
    /// </summary>
    public static void units_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("units"))
        {
            ParseMethods.ParseUnitStock(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// Clears troops and heroes, then sets stock per entry. Entries need "unit_name_key" and
    /// "quantity"; names not found in Session.AllUnits are skipped.
    /// </summary>
    private static void ParseUnitStock(IDictionary p_response)
    {
        Session.UserCurrent.UnitRoster.ClearTroops();
        Session.UserCurrent.UnitRoster.ClearHeroes();

        IList unitsDicList = p_response["units"] as IList;
        foreach (IDictionary unitDic in unitsDicList)
        {
            if (unitDic.Contains("unit_name_key") &&
                unitDic.Contains("quantity"))
            {
                string unitNameKey = unitDic["unit_name_key"] as string;
                // Looks up the unit definition by name key; null when no definition matches.
                UnitData unit = Session.AllUnits.Find(c => c.m_nameKey == unitNameKey);

                int quantity = int.Parse(unitDic["quantity"].ToString());
                int nextAt = -1;
                int nextLevelAt = -1;
                int level = 0;

                if (quantity > 0)
                {
                    level = 1;
                }

                if (unitDic.Contains("level") && unitDic["level"] != null)
                {
                    level = int.Parse(unitDic["level"].ToString());
                }
                // "next_at" is optional; absent or null keeps -1.
                if (unitDic.Contains("next_at") && unitDic["next_at"] != null)
                {
                    nextAt = int.Parse(unitDic["next_at"].ToString());
                }
                if (unitDic.Contains("next_level_at") && unitDic["next_level_at"] != null)
                {
                    nextLevelAt = int.Parse(unitDic["next_level_at"].ToString());
                }

                // Stock is set only once the tutorial is Done, so before that the roster stays
                // empty after the clears above.
                if (unit != null && Session.UserCurrent.TutoState == TutorialState.Done)
                {
                    Session.UserCurrent.UnitRoster.SetStock(unit, quantity, nextAt);
                }
            }
        }
    }
    /// <summary>
    /// Success depends on "money"; only the bank is updated, and unit stock is not refreshed by
    /// this reply.
    /// </summary>
    public static void units_buy(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("money"))
        {
            Session.UserCurrent.Bank.Set(p_response["money"] as IDictionary);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// Upgrade and accelerate are acknowledged without reading the reply.
    /// </summary>
    public static void units_upgrade(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    public static void units_accelerate(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    #endregion

    #region Battle Plans
    /// <summary>
    /// Success depends only on "battle_plans".
    /// </summary>
    public static void user_battleplans_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("battle_plans"))
        {
            ParsePlans(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    
    /// <summary>
    /// Clears the plan list, then adds each plan ParseArmy can decode.
    /// </summary>
    private static void ParsePlans(IDictionary p_response)
    {
        Session.UserCurrent.m_plans.Clear();

        IList armyListDic = p_response["battle_plans"] as IList;
        foreach (IDictionary planDic in armyListDic)
        {
            // Plans are parsed as the passive team; an entry without "squads" gives null and is
            // skipped.
            Army plan = ParseMethods.ParseArmy(planDic, TeamPlayer.Passive);

            if (plan != null)
            {
                Session.UserCurrent.AddPlan(plan);
            }
        }
    }

    /// <summary>
    /// Acknowledgement only; plans are read back through user_battleplans_get or the session reply.
    /// </summary>
    public static void user_battleplans_update(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    #endregion

    #region Start Battle
    /// <summary>
    /// Success depends on "game_id"; ParseStartBattle stores it and any replay upload info.
    /// </summary>
    public static void campaign_start_battle(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("game_id"))
        {
            ParseStartBattle(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// Same rule as campaign_start_battle.
    /// </summary>
    public static void raid_pve_start_battle(IDictionary p_response, System.Action<IDictionary,bool> p_listener)
    {
        if (p_response.Contains("game_id"))
        {
            ParseStartBattle(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
	/// <summary>
	/// Both "game_id" and "pve_plan_name_key" are required for success.
	/// </summary>
	public static void conquest_pve_start_battle(IDictionary p_response, System.Action<IDictionary,bool> p_listener)
	{
		if (p_response.Contains("game_id") && p_response.Contains("pve_plan_name_key"))
		{
			string pvePlanName = p_response["pve_plan_name_key"].ToString();
			
			// The stage is looked up only when the current battle is a conquest PVE battle; if no
			// stage name matches, null is assigned to the outpost.
			if (Session.BattleCurrent.GetBattleType() == BattleType.ConquestPVE)
			{
				PVEStageData stage = StagesContainer.PVEData.Find(p => p.m_name == pvePlanName);
				
				(Session.BattleCurrent as Outpost).PVEData = stage;
			}
			
			ParseStartBattle(p_response);
			p_listener(p_response, true);
		}
		else
		{
			p_listener(p_response, false);
		}
	}
	/// <summary>
	/// Success depends on "battle_plan", not "game_id"; the opponent army is set first, then
	/// ParseStartBattle leaves GameId null if "game_id" is absent.
	/// </summary>
	public static void raid_pvp_start_battle(IDictionary p_response, System.Action<IDictionary,bool> p_listener)
	{
		if (p_response.Contains("battle_plan"))
		{
			Army plan = ParseArmy(p_response["battle_plan"] as IDictionary, TeamPlayer.Passive);
			Session.SetOpponent(plan);

            ParseStartBattle(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
	/// <summary>
	/// Same flow as raid_pvp_start_battle.
	/// </summary>
	public static void conquest_pvp_start_battle(IDictionary p_response, System.Action<IDictionary,bool> p_listener)
	{
		if (p_response.Contains("battle_plan"))
		{
			Army plan = ParseArmy(p_response["battle_plan"] as IDictionary, TeamPlayer.Passive);
			Session.SetOpponent(plan);
			
            ParseStartBattle(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    /// <summary>
    /// GameId is overwritten on every call, with null when "game_id" is absent. Replay upload info
    /// is replaced only when both the upload URL and file name are present; otherwise the previous
    /// value stays.
    /// </summary>
    private static void ParseStartBattle(IDictionary p_response)
    {
		string gameId = null;
		
        if (p_response.Contains("game_id"))
        {
            gameId = p_response["game_id"].ToString();
        }

		Session.GameId = gameId;

        if (p_response.Contains("upload_url") && p_response.Contains("upload_file_name"))
        {
            Session.ReplayUploadInfo = new ReplayUploadInfo(p_response["upload_url"].ToString(), p_response["upload_file_name"].ToString());
        }
	}
    #endregion

    #region Active Army
    /// <summary>
    /// Success depends only on "army".
    /// </summary>
    public static void army_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("army"))
        {
            ParseActiveArmy(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// A null or non-dictionary "army", or one without "squads", leaves the active army as it was.
    /// </summary>
    private static void ParseActiveArmy(IDictionary p_response)
    {
        IDictionary armyDic = p_response["army"] as IDictionary;
        if (armyDic != null)
        {
            // Parsed as the active team.
            Army plan = ParseMethods.ParseArmy(armyDic, TeamPlayer.Active);
            if (plan != null)
            {
                // The active army is cleared, then takes over the squad list of the freshly parsed
                // army, not a copy of it.
                Session.UserCurrent.ActiveArmy.Clear();
                Session.UserCurrent.ActiveArmy.m_squads = plan.m_squads;
            }
        }
    }

    /// <summary>
    /// Update and refill are acknowledged without reading the reply.
    /// </summary>
    public static void army_update(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void army_refill(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    #endregion
    
    #region Parse API
    /// <summary>
    /// Returns null when "squads" is absent. The location comes from "outpost_name_key", with
    /// "map_name_key" used when that key is absent or null. Id and owner are optional.
    /// </summary>
    public static Army ParseArmy(IDictionary p_planDic, TeamPlayer p_team)
    {
        if (p_planDic.Contains("squads"))
        {
            string locationKind = null;
            if (p_planDic.Contains("outpost_name_key"))
            {
                locationKind = (string)p_planDic["outpost_name_key"];
            }
            // The null test lets a present but null outpost key fall through to the map key.
            if (locationKind == null && p_planDic.Contains("map_name_key"))
            {
                locationKind = (string)p_planDic["map_name_key"];
            }

            Army army = new Army(locationKind);
            if (p_planDic.Contains("id"))
            {
                army.m_id = p_planDic["id"].ToString();
            }
            if (p_planDic.Contains("owner"))
            {
                army.m_ownerName = p_planDic["owner"].ToString();
            }

            IList squadDicList = p_planDic["squads"] as IList;
            foreach (IDictionary squadDic in squadDicList)
            {
                // The count of squads kept so far is passed as the fallback index.
                Squad squad = ParseMethods.ParseSquad(squadDic, p_team, army.m_squads.Count, army);

                if (squad != null)
                {
                    // A squad whose m_index is already taken is dropped, so the first squad with
                    // that index wins.
                    if (army.m_squads.Find(s => s.m_index == squad.m_index) == null)
                    {
                        army.m_squads.Add(squad);
                    }
                }
            }

            return army;
        }
        return null;
    }

    /// <summary>
    /// The team is set before parsing; composition needs "units" and data needs "data", and failing
    /// either returns null.
    /// </summary>
    public static Squad ParseSquad(IDictionary p_squadDic, TeamPlayer p_team, int p_fallbackIndex, Army p_army)
    {
        Squad squad = new Squad(p_army);
        squad.m_team = p_team;

        // Composition is parsed first, so hero and units are already set when the data step runs.
        bool compositionParsed = ParseSquadComposition(squad, p_squadDic);
        if (!compositionParsed)
        {
            return null;
        }

        // A squad with no "data", or with an infinite deploy position, is dropped.
        if (!ParseSquadData(squad, p_squadDic, p_fallbackIndex))
        {
            return null;
        }

        return squad;
    }

    /// <summary>
    /// "data" holds a JSON string nested inside the reply, decoded here with MiniJSON into its own
    /// dictionary. Returns false when "data" is absent or the deploy position has an infinite
    /// component.
    /// </summary>
    private static bool ParseSquadData(Squad p_squad, IDictionary p_squadDic, int p_fallbackIndex)
    {
        if (p_squadDic.Contains("data"))
        {
            string json = p_squadDic["data"] as string;
            IDictionary dicData = MiniJSON.Json.Deserialize(json) as IDictionary;

            if (dicData.Contains("number"))
            {
                // m_index is set only when "number" is present.
                p_squad.m_index = int.Parse(dicData["number"].ToString());
            }

            if (dicData.Contains("unit_type"))
            {
                // The unit type becomes null when no definition matches the name.
                p_squad.UnitType = Session.AllUnits.Find(u => u.m_nameKey == dicData["unit_type"].ToString());
            }

            if (dicData.Contains("deployment"))
            {
                IDictionary deploymentDic = dicData["deployment"] as IDictionary;

                if (deploymentDic.Contains("position"))
                {
                    // The check below reads the squad's Position after this call, i.e. what
                    // SetDeployPosition stored.
                    p_squad.SetDeployPosition(EVDENIX.Unity.Utils.ParseVector3(deploymentDic["position"] as string), true, false);

                    if (float.IsInfinity(p_squad.Position.x) ||
                        float.IsInfinity(p_squad.Position.y) ||
                        float.IsInfinity(p_squad.Position.z))
                    {
                        return false;
                    }
                }

                if (deploymentDic.Contains("command"))
                {
                    // A new Order tied to this squad is built and fills itself from the command
                    // string.
                    p_squad.m_order = new Order(p_squad);
                    p_squad.m_order.Parse(deploymentDic["command"] as string);
                }
            }

            // A missing "bonus" reads as null, so the metadata stays empty after the clear; "a;b"
            // gives the two entries "a" and "b".
            string metaBonus = dicData["bonus"] as string;
            p_squad.m_metaData.Clear();
            if (metaBonus != null)
            {
                p_squad.m_metaData.AddRange(metaBonus.Split(';'));
            }
            return true;
        }
        else
        {
            // The fallback index is assigned here before the false result is returned.
            p_squad.m_index = p_fallbackIndex;
            return false;
        }
    }

    /// <summary>
    /// Returns false without "units". A "hero" key names the hero when a matching definition
    /// exists. Each unit entry needs "quantity" and "name_key"; unknown names are skipped.
    /// </summary>
    private static bool ParseSquadComposition(Squad p_squad, IDictionary p_squadDic)
    {
        if (p_squadDic.Contains("units"))
        {
            if (p_squadDic.Contains("hero"))
            {
                string heroName = p_squadDic["hero"].ToString();
                UnitData hero = Session.AllUnits.Find(u => u.m_nameKey == heroName);

                if (hero != null)
                {
                    p_squad.m_hero = hero;
                }
            }

            IList unitList = p_squadDic["units"] as IList;
            foreach (IDictionary unitDic in unitList)
            {
                int quantity = int.Parse(unitDic["quantity"].ToString());
                string name = unitDic["name_key"].ToString();

                UnitData unit = Session.AllUnits.Find(u => u.m_nameKey == name);

                if (unit != null)
                {
                    // While no hero is set, the first hero-type unit becomes the hero instead of
                    // being added. Example: no "hero" key and units [hero_x x1, archer x3] gives
                    // hero hero_x and three archers; with a "hero" key set, a listed hero-type
                    // unit is added quantity times like any other unit.
                    if (p_squad.m_hero == null && unit.m_isHero)
                    {
                        p_squad.m_hero = unit;
                    }
                    else
                    {
                        // Each unit is added once per count, so quantity 3 adds the same
                        // definition three times.
                        for (int i = 0; i < quantity; ++i)
                        {
                            p_squad.m_units.Add(unit);
                        }
                    }
                }
            }
            return true;
        }
        return false;
    }
    #endregion
    
    #region League
    /// <summary>
    /// Builds a new current league and a season result from "season_result"; without it nothing
    /// changes, but the listener is still called, with false.
    /// </summary>
    public static void league_status(IDictionary p_response, System.Action<IDictionary, bool> p_listener) 
    {
        bool success = false;

        if (p_response.Contains("season_result"))
        {
            IDictionary resultDic = p_response["season_result"] as IDictionary;

            // Both keys are read without Contains checks, so the result dictionary must carry
            // them.
            string name = resultDic["new_league_name_key"].ToString();
            int endAt = int.Parse(resultDic["new_season_end_at"].ToString());

            Session.LeagueCurrent = new League(name, endAt);
            Session.LeagueResult = new LeagueResult(resultDic);

            success = true;
        }

        p_listener(p_response, success);
    }

    /// <summary>
    /// Needs all four league keys; otherwise nothing changes and false is reported. Outposts and
    /// leaderboard entries lacking required keys are skipped.
    /// </summary>
    public static void league_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        bool success = false;

        if (p_response.Contains("league"))
        {
            IDictionary leagueDic = p_response["league"] as IDictionary;
            if (leagueDic != null &&
                leagueDic.Contains("name_key") &&
                leagueDic.Contains("end_at") &&
                leagueDic.Contains("leaderboard") &&
                leagueDic.Contains("outposts"))
            {
                string name = leagueDic["name_key"].ToString();
                int endAt = int.Parse(leagueDic["end_at"].ToString());
                List<Outpost> outPosteList = new List<Outpost>();

                IList outPostsDic = leagueDic["outposts"] as IList;
                foreach (IDictionary outPostDic in outPostsDic)
                {
                    // "protected_until" is not among these required keys; when its value is null
                    // it stays -1.
                    if (outPostDic.Contains("name_key") &&
                        outPostDic.Contains("controlled_by_me") &&
                        outPostDic.Contains("user_nick") &&
                        outPostDic.Contains("battle_plan_id") &&
                        outPostDic.Contains("attacked_by") &&
                        outPostDic.Contains("cannot_attack_until") &&
                        outPostDic.Contains("captured_at") &&
                        outPostDic.Contains("last_harvest_at"))
                    {
                        string nameKey = outPostDic["name_key"].ToString();
                        bool controlledByMe = bool.Parse(outPostDic["controlled_by_me"].ToString());
                        string nick = null;
                        if (outPostDic["user_nick"] != null)
                        {
                            nick = outPostDic["user_nick"].ToString();
                        }
                        string attackedBy = null;
                        if (outPostDic["attacked_by"] != null)
                        {
                            attackedBy = outPostDic["attacked_by"].ToString();
                        }
                        // -1 marks fields that arrived as null.
                        int canAttackAt = -1;
                        if (outPostDic["cannot_attack_until"] != null)
                        {
                            canAttackAt = int.Parse(outPostDic["cannot_attack_until"].ToString());
                        }
                        int protectedUntil = -1;
                        if (outPostDic["protected_until"] != null)
                        {
                            protectedUntil = int.Parse(outPostDic["protected_until"].ToString());
                        }
                        int capturedAt = -1;
                        if (outPostDic["captured_at"] != null)
                        {
                            capturedAt = int.Parse(outPostDic["captured_at"].ToString());
                        }
                        int harvestAt = -1;
                        if (outPostDic["last_harvest_at"] != null)
                        {
                            harvestAt = int.Parse(outPostDic["last_harvest_at"].ToString());
                        }
                        Outpost outPost = new Outpost(nameKey, controlledByMe, nick, attackedBy, protectedUntil, canAttackAt, capturedAt, harvestAt);
                        outPosteList.Add(outPost);
                    }
                }

                // The outpost list is replaced only after every entry has been built.
                StagesContainer.Outposts.Clear();
                StagesContainer.Outposts.AddRange(outPosteList);

                // The league is created before the leaderboard loop so each entry can reference
                // it.
                Session.LeagueCurrent = new League(name, endAt);

                IList leaderboardDic = leagueDic["leaderboard"] as IList;
                foreach (IDictionary entryDic in leaderboardDic)
                {
                    if (entryDic.Contains("nick") && entryDic.Contains("score"))
                    {
                        string nick = entryDic["nick"] as string;
                        int score = int.Parse(entryDic["score"].ToString());

                        LeagueEntry entry = new LeagueEntry(Session.LeagueCurrent, nick, score);
                        Session.LeagueCurrent.Entries.Add(entry);
                    }
                }

                // Both events are published after outposts and leaderboard are in place.
                NotificationSystem.Publish(new WorldmapUpdateEvent());
                NotificationSystem.Publish(new LeagueUpdateEvent());

                success = true;
            }
        }

        p_listener(p_response, success);
    }
    #endregion

    #region WorldMap
    /// <summary>
    /// Success depends only on "world_map".
    /// </summary>
    public static void world_map_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("world_map"))
        {
            ParseWorldMap(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    /// <summary>
    /// Does nothing when "world_map" is absent or not a dictionary. Otherwise it sets the campaign
    /// stage and default reward, clears both stage lists, refills them and publishes
    /// WorldmapUpdateEvent.
    /// </summary>
    private static void ParseWorldMap(IDictionary p_response)
    {
        IDictionary worldmapDic = p_response["world_map"] as IDictionary;

        if (worldmapDic != null)
        {
            BattleReward defaultReward = new BattleReward(worldmapDic["battle_reward"] as IDictionary);

            // "current_campaign_stage_index" is read without a Contains check, so the world map
            // dictionary must carry it.
            int campaignStageIndex = int.Parse(worldmapDic["current_campaign_stage_index"].ToString());
            // The lookup may return null, which is checked before the reward is set.
            Session.CampaignCurrent = CampaignStage.CampaignStageForIndex(campaignStageIndex);

            if (Session.CampaignCurrent != null)
            {
                Session.CampaignCurrent.SetReward(defaultReward);
            }

            // Cleared here because the location parsers only add.
            StagesContainer.PVPStages.Clear();
            StagesContainer.PVEStages.Clear();

            ParsePVELocations(worldmapDic);
            ParsePVPLocations(worldmapDic);

            NotificationSystem.Publish(new WorldmapUpdateEvent());
        }
    }
    /// <summary>
    /// Reads "pvp_locations" from whichever dictionary it is given: the world map section in
    /// ParseWorldMap, or the top-level reply in world_map_refresh. Adds stages without clearing.
    /// </summary>
    public static void ParsePVPLocations(IDictionary p_response)
    {
        if (p_response.Contains("pvp_locations"))
        {
            IList pvpDicList = p_response["pvp_locations"] as IList;
            foreach (IDictionary pvpDic in pvpDicList)
            {
                // "battle_reward" is not required; when it is absent or not a dictionary, null is
                // passed to BattleReward.
                if (pvpDic.Contains("battle_plan_id") && pvpDic.Contains("player_name") && pvpDic.Contains("location_index"))
                {
                    int seedIndex = int.Parse(pvpDic["location_index"].ToString());
                    string name = (string)pvpDic["player_name"];
                    string planId = (string)pvpDic["battle_plan_id"];
                    BattleReward reward = new BattleReward(pvpDic["battle_reward"] as IDictionary);

                    PVPStage stage = new PVPStage(seedIndex, name, planId, reward);
                    StagesContainer.AddNewBattle(stage);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as ParsePVPLocations for "pve_locations", with the stage name key instead of a
    /// player and plan id.
    /// </summary>
    public static void ParsePVELocations(IDictionary p_response)
    {
        if (p_response.Contains("pve_locations"))
        {
            IList pveDicList = p_response["pve_locations"] as IList;
            foreach (IDictionary pveDic in pveDicList)
            {
                if (pveDic.Contains("stage_name_key") && pveDic.Contains("location_index"))
                {
                    int seedIndex = int.Parse(pveDic["location_index"].ToString());
                    string name = (string)pveDic["stage_name_key"];
                    BattleReward reward = new BattleReward(pveDic["battle_reward"] as IDictionary);

                    PVEStage stage = new PVEStage(seedIndex, name, reward);
                    StagesContainer.AddNewBattle(stage);
                }
            }
        }
    }

    /// <summary>
    /// Reads locations from the top-level reply and adds them without clearing the stage lists,
    /// leaving the campaign stage untouched; reports true even when neither key is present.
    /// </summary>
    public static void world_map_refresh(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        ParsePVELocations(p_response);
        ParsePVPLocations(p_response);

        NotificationSystem.Publish(new WorldmapUpdateEvent());

        p_listener(p_response, true);
    }
    #endregion

    /// <summary>
    /// Battle results are acknowledged without reading the reply.
    /// </summary>
    public static void campaign_battle_result(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
	public static void raid_pve_battle_result(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		p_listener(p_response, true);
	}	
	public static void raid_pvp_battle_result(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		p_listener(p_response, true);
	}
	public static void conquest_pve_battle_result(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		p_listener(p_response, true);
	}
	public static void conquest_pvp_battle_result(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		p_listener(p_response, true);
	}
	
	#region Push Notifications
    /// <summary>
    /// Acknowledged as a success; the reply carries no data.
    /// </summary>
    public static void push_device_add(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    /// <summary>
    /// Acknowledged as a success without reading the reply.
    /// </summary>
    public static void push_device_remove(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
	#endregion
	
	#region Content Revision
	/// <summary>
	/// The whole reply goes to the economy data parser; success is reported whatever it contains.
	/// </summary>
	public static void content_revision_exchange_rate(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		ContentRevisionSystem.m_economyData.ParseData(p_response, true);
		
		p_listener(p_response, true);
	}
	/// <summary>
	/// Same flow for league content data.
	/// </summary>
	public static void content_revision_league(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		ContentRevisionSystem.m_leagueData.ParseData(p_response, true);
		
		p_listener(p_response, true);
	}
	/// <summary>
	/// Same flow for unit content data.
	/// </summary>
	public static void content_revision_unit(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		ContentRevisionSystem.m_unitData.ParseData(p_response, true);
		
		p_listener(p_response, true);
	}
	#endregion
	
	#region Network Ping
	/// <summary>
	/// The opposite of most handlers here: any key at all means failure, while a null or empty
	/// reply means success.
	/// </summary>
	public static void ping(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		// Empty Hashtable is OK.
		if (p_response == null || p_response.Count == 0)
		{
			p_listener(p_response, true);
		}
		// Anything else is an error.
		else
		{
			p_listener(p_response, false);
		}
	}
	#endregion
	
	#region Third-Party Authentication
	/// <summary>
	/// Acknowledged as a success without reading the reply.
	/// </summary>
	public static void third_party_authentication_check(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		p_listener(p_response, true);
	}

	/// <summary>
	/// Same rule as ping: only a null or empty reply counts as success.
	/// </summary>
	public static void third_party_authentication_connect(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		// Empty Hashtable is OK.
		if (p_response == null || p_response.Count == 0)
		{
			p_listener(p_response, true);
		}
		// Anything else is an error.
		else
		{
			p_listener(p_response, false);
		}
	}
	#endregion
}
