/*
 * Parses account replies into session, authentication and bank state, and acknowledges settings
 * and content updates. Login and session replies go through ParseSession in this order: token,
 * user fields via ParseUser, then id, password and top-level money. Finally the user is marked
 * logged in, saved locally, and a UserLoginEvent is published. user_create repeats that sequence
 * inline and also parses battle plans and the world map. Content revision handlers hand the reply
 * to the matching store, and the authentication callbacks decide success from key checks alone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zlib;
using EVDENIX.Unity;

/// <summary>
/// Empty marker type: its publication after login or account creation is the signal, and it carries
/// no data.
/// </summary>
public class UserLoginEvent
{
    
}

public static class ParserUser
{
    /// <summary>
    /// Identical to login: a token is the only success condition.
    /// </summary>
    public static void session_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("token"))
        {
            ParseSession(p_response);

            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void login(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("token"))
        {
            ParseSession(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    private static void ParseSession(IDictionary p_response)
    {
        // The as-cast stores null if the token value is not a string.
        RequestManager.Instance.Token = p_response["token"] as string;

        string l_debugString = string.Empty;
        EVDENIX.Unity.Utils.DisplayDictionaryString(ref l_debugString, p_response);

        if(p_response.Contains("user"))
        {
            ParseUser(p_response["user"] as IDictionary);
        }

        if (p_response.Contains("id"))
        {
            // The user id is also passed to the analytics service as its user id override.
            AuthenticationSystem.UserID = p_response["id"].ToString();
            GoogleAnalyticsV3.instance.SetUserIDOverride(AuthenticationSystem.UserID);
        }

        if (p_response.Contains("password"))
        {
            AuthenticationSystem.UserPassword = p_response["password"].ToString();
        }


        // Top-level money is applied after ParseUser, so it overrides any money inside user.
        if (p_response.Contains("money"))
        {
            Session.UserCurrent.Bank.Set(p_response["money"] as IDictionary);
        }

        // Marking the user logged in and saving come after all fields are set, so the saved copy
        // holds the new state. The login event follows the save.
        Session.UserCurrent.LoginState = LoginStatus.IsLogged;
        Session.UserCurrent.SaveLocal();

        NotificationSystem.Publish<UserLoginEvent>(new UserLoginEvent());
    }

    /// <summary>
    /// Follows the same order as ParseSession without calling it, and adds battle plans and the
    /// world map before the user is marked logged in.
    /// </summary>
    public static void user_create(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("token"))
        {
            RequestManager.Instance.Token = p_response["token"] as string;


            if (p_response.Contains("user"))
            {
                ParseUser(p_response["user"] as IDictionary);
            }

            if (p_response.Contains("id"))
            {
                AuthenticationSystem.UserID = p_response["id"].ToString();
                GoogleAnalyticsV3.instance.SetUserIDOverride(AuthenticationSystem.UserID);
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
                ParserArmy.ParsePlans(p_response);
            }

            if (p_response.Contains("world_map"))
            {
                ParserWorldmap.ParseWorldMap(p_response);
            }

            Session.UserCurrent.LoginState = LoginStatus.IsLogged;
            Session.UserCurrent.SaveLocal();

            NotificationSystem.Publish<UserLoginEvent>(new UserLoginEvent());

            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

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

    public static void tutorial_update(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void user_update(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    /// <summary>
    /// Applies only the fields present, except master_lock_level and trophies, which fall back to 2
    /// and 0 when absent. UserUpdateEvent is published at the end.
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

        // A null last_replay_watched_at leaves the stored timestamp as it was.
        if (p_response.Contains("last_replay_watched_at"))
        {
            if (p_response["last_replay_watched_at"] != null)
            {
                Session.UserCurrent.m_replayTimestampLastReceived = int.Parse(p_response["last_replay_watched_at"].ToString());
            }
        }

        if (p_response.Contains("tutorial_completed"))
        {
            // The completed list is replaced, not merged.
            Session.UserCurrent.m_tutorialCompleted.Clear();

            List<string> newCompletedTutorials = new List<string>();
            IList l_dataList = p_response["tutorial_completed"] as IList;

            for (int i = 0; i < l_dataList.Count; ++i)
            {
                string completedTutorial = l_dataList[i].ToString();

                newCompletedTutorials.Add(completedTutorial);
            }

            // This only ever sets Done; a list without account_creation leaves TutoState
            // unchanged. TutoState decides whether ParserUnits writes unit stock.
            if (newCompletedTutorials.Contains("account_creation"))
            {
                Session.UserCurrent.TutoState = TutorialState.Done;
            }

            Session.UserCurrent.m_tutorialCompleted.AddRange(newCompletedTutorials);
        }


        if (p_response.Contains("unlocked"))
        {
            Session.UserCurrent.ParseUnlocks(p_response["unlocked"] as IDictionary);
        }


        if (p_response.Contains("master_lock_level"))
        {
            Session.UserCurrent.MasterLockLevel = int.Parse(p_response["master_lock_level"].ToString());
        }
        else
        {
            Session.UserCurrent.MasterLockLevel = 2;
        }

        if (p_response.Contains("trophies"))
        {
            Session.UserCurrent.Trophies = int.Parse(p_response["trophies"].ToString());
        }
        else
        {
            Session.UserCurrent.Trophies = 0;
        }

        NotificationSystem.Publish<UserUpdateEvent>(new UserUpdateEvent());
    }

    #region economy & competition & social
    public static void content_revision_exchange_rate(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        // Each content revision handler passes the whole reply to its store and reports success;
        // only conquest rewards are saved locally afterward.
        ContentRevisionSystem.m_economyData.ParseData(p_response);

        p_listener(p_response, true);
    }

    public static void content_revision_league(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        ContentRevisionSystem.m_leagueData.ParseData(p_response);

        p_listener(p_response, true);
    }

    public static void content_revision_unit(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        ContentRevisionSystem.m_unitData.ParseData(p_response);

        p_listener(p_response, true);
    }

    // conquest
    public static void content_revision_conquest_reward(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        ContentRevisionSystem.m_conquestRewardData.ParseData(p_response);
        ContentRevisionSystem.SaveLocal();
        p_listener(p_response, true);
    }


    #endregion

    #region authentication system callbacks
    public static void client(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        // Success needs a non-null reply whose env and api_url are both non-empty; the values are
        // not stored here.
        bool l_success = false;

        if (p_response != null)
        {
            if (p_response.Contains("env") && p_response.Contains("api_url"))
            {
                string l_environment = p_response["env"].ToString();
                string l_url = p_response["api_url"].ToString();

                if(!string.IsNullOrEmpty(l_url) && !string.IsNullOrEmpty(l_environment))
                {
                    l_success = true;
                }
            }
        }
        p_listener(p_response, l_success);
    }

    public static void third_party_authentication_check(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void third_party_authentication_connect(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        // Success is reported only for a null or empty reply; any content counts as failure.
        if (p_response == null || p_response.Count == 0)
        {
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }
    #endregion
}
