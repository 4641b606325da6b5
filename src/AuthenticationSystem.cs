using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EVDENIX.Unity;
using GooglePlayGames;

/// <summary>
/// The account credentials, the game-service (Google Play games) sign-in and the log-in flow that
/// the LoginScene starts: client, then session_get / login / user_create, then the camp's data,
/// then the camp.
/// </summary>
public static class AuthenticationSystem
{
    public static string UserID { get; set; }
    public static string UserPassword { get; set; }

    /// <summary>
    /// True while the game service is signed in.
    /// </summary>
    public static bool IsAuthenticate { get; set; }

    // False until the first log-in of the run is done: a later one follows a reboot.
    private static bool _launched = false;

    #region game service
    /// <summary>
    /// Signs in the game service (Google Play games); the answer comes later, on another frame.
    /// </summary>
    public static void GameServiceConnect(Action<bool> p_callback)
    {
        PlayGamesPlatform.Instance.localUser.Authenticate(p_success =>
        {
            IsAuthenticate = p_success;
            if (p_callback != null)
            {
                p_callback(p_success);
            }
        });
    }

    /// <summary>
    /// The signed-in game service's auth data (its player's id); without a sign-in there is none
    /// (false, empty).
    /// </summary>
    public static void GetGameServiceAuthData(Action<bool, Dictionary<string, object>> p_callback)
    {
        RequestManager.Instance.StartCoroutine(AnswerNextFrame(() =>
        {
            if (p_callback != null)
            {
                Dictionary<string, object> l_authData = new Dictionary<string, object>();
                if (IsAuthenticate)
                {
                    l_authData["google_user_id"] = PlayGamesPlatform.Instance.localUser.id;
                }
                p_callback(IsAuthenticate, l_authData);
            }
        }));
    }

    /// <summary>
    /// Forgets the game-service sign-in (after switching to another account).
    /// </summary>
    public static void ClearGameServiceAuthData()
    {
        IsAuthenticate = false;
    }

    /// <summary>
    /// Asks the server which account the game-service account belongs to ({id, nick}).
    /// </summary>
    public static void GameServiceCheckAccountRequest(Action<IDictionary, bool> p_callback)
    {
        SendWithAuthData("third_party_authentication_check", p_callback);
    }

    /// <summary>
    /// Links the game-service account to the current account.
    /// </summary>
    public static void GameServiceLinkAccountRequest(Action<IDictionary, bool> p_callback)
    {
        SendWithAuthData("third_party_authentication_connect", p_callback);
    }

    /// <summary>
    /// The request goes only with auth data; without it the callback gets a failure.
    /// </summary>
    private static void SendWithAuthData(string p_event, Action<IDictionary, bool> p_callback)
    {
        GetGameServiceAuthData((p_result, p_authData) =>
        {
            if (p_result)
            {
                Dictionary<string, object> l_data = new Dictionary<string, object>();
                l_data["auth_type"] = "google_account";
                l_data["auth_data"] = p_authData;

                RequestManager.BatchEvent(p_event, l_data, p_callback);
                RequestManager.BatchSend();
            }
            else if (p_callback != null)
            {
                p_callback(null, false);
            }
        });
    }

    private static IEnumerator AnswerNextFrame(Action p_answer)
    {
        yield return null;
        p_answer();
    }
    #endregion

    #region log-in flow
    /// <summary>
    /// Entry of the LoginScene (first start and every Session.Reboot).
    /// </summary>
    public static void Login()
    {
        RequestManager.Instance.StartCoroutine(LoginCoroutine());
    }

    private static IEnumerator LoginCoroutine()
    {
        while (!PathManager.IsInitialized)
        {
            yield return null;
        }

        // RequestManager.Start waits for the same flag at the end of a frame, then reads serv.dat and
        // its parser list: two more frames make sure it has.
        yield return null;
        yield return null;

        // Credentials, token, tutorial state of the last run.
        Session.UserCurrent.LoadLocal();
        Session.UserCurrent.LoginState = LoginStatus.CurrentlyLogin;

        Configuration l_configuration = Resources.Load<Configuration>("Configuration");
        RequestManager.SendRequest(StartUrl(l_configuration), "client", new Dictionary<string, object>(), ClientHandler);
    }

    /// <summary>
    /// The start URL of the server type the last run was given (serv.dat); production when unknown.
    /// </summary>
    private static string StartUrl(Configuration p_configuration)
    {
        if (RequestManager.Server == ServerType.Staging)
        {
            return p_configuration.m_urlStaging;
        }
        return p_configuration.m_urlProd;
    }

    private static ServerType ServerForEnvironment(string p_environment)
    {
        if (p_environment == "production")
        {
            return ServerType.Prod;
        }
        if (p_environment == "staging")
        {
            return ServerType.Staging;
        }
        return ServerType.Dev;
    }

    /// <summary>
    /// The start URL answers {env, api_url}: the API of that environment.
    /// </summary>
    private static void ClientHandler(IDictionary p_values, bool p_success)
    {
        if (!p_success)
        {
            LoginFailed(p_values);
            return;
        }

        string l_environment = p_values["env"].ToString();
        RequestManager.EnvironmentName = l_environment;

        // Another server than last time: its token and credentials don't hold there.
        if (RequestManager.SetApiUrl(p_values["api_url"].ToString(), ServerForEnvironment(l_environment)))
        {
            Session.UserCurrent.CleanAuth(true, true);
        }

        SendSession();

        if (!_launched)
        {
            NotificationSystem.Publish(new AppLaunchEvent());
        }
    }

    /// <summary>
    /// A held token resumes its session (unless the debug data bypasses it); saved credentials log
    /// in; a first run creates the account.
    /// </summary>
    private static void SendSession()
    {
        bool l_bypassToken = Session.Debug != null && DebugMode.BypassTokenAuth;

        if (!string.IsNullOrEmpty(RequestManager.Instance.Token) && !l_bypassToken)
        {
            RequestManager.SendEvent("session_get", new Dictionary<string, object>(), SessionGetHandler);
        }
        else if (!string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(UserPassword))
        {
            Dictionary<string, object> l_data = new Dictionary<string, object>();
            l_data["id"] = UserID;
            l_data["password"] = UserPassword;

            RequestManager.SendEvent("login", l_data, LoginHandler);
        }
        else
        {
            RequestManager.SendEvent("user_create", new Dictionary<string, object>(), UserCreateHandler);
        }
    }

    /// <summary>
    /// A refused token is dropped and the credentials are tried.
    /// </summary>
    private static void SessionGetHandler(IDictionary p_values, bool p_success)
    {
        if (p_success)
        {
            LoadUserData();
        }
        else if (!string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(UserPassword))
        {
            RequestManager.Instance.Token = null;
            SendSession();
        }
        else
        {
            LoginFailed(p_values);
        }
    }

    private static void LoginHandler(IDictionary p_values, bool p_success)
    {
        if (p_success)
        {
            LoadUserData();
        }
        else
        {
            LoginFailed(p_values);
        }
    }

    private static void UserCreateHandler(IDictionary p_values, bool p_success)
    {
        if (p_success)
        {
            LoadUserData();
            NotificationSystem.Publish(new CreateAccountEvent());
        }
        else
        {
            LoginFailed(p_values);
        }
    }

    /// <summary>
    /// Everything the camp shows, in one batch; replays_status comes last and always answers
    /// success, so its handler runs once every other answer is parsed (or fails with the batch).
    /// </summary>
    private static void LoadUserData()
    {
        RequestManager.BatchEvent("storages_get", null, null);
        RequestManager.BatchEvent("mines_get", null, null);
        RequestManager.BatchEvent("camps_get", null, null);
        RequestManager.BatchEvent("troops_get", null, null);
        RequestManager.BatchEvent("heroes_get", null, null);
        RequestManager.BatchEvent("army_get", null, null);
        RequestManager.BatchEvent("user_battleplans_get", null, null);

        // As Session.SyncWorldmap: new opponents only once the tutorial is done.
        if (Session.UserCurrent.TutoState == TutorialState.Done)
        {
            RequestManager.BatchEvent("world_map_refresh", null, null);
        }
        RequestManager.BatchEvent("world_map_get", null, null);

        RequestManager.BatchEvent("league_status", null, null);
        RequestManager.BatchEvent("league_get", null, null);
        ContentRevisionSystem.BatchSync(null);
        NewsManager.BatchUpdateEvent();
        RequestManager.BatchEvent("replays_status", null, UserDataHandler);
        RequestManager.BatchSend();
    }

    private static void UserDataHandler(IDictionary p_values, bool p_success)
    {
        if (!p_success)
        {
            LoginFailed(p_values);
            return;
        }

        TrackingAnalytics.LogTimer("Launch", "Total", _launched ? "Sync" : "Full");
        _launched = true;

        Session.PreloadData();
        Session.LoadUserCamp();
    }

    /// <summary>
    /// AutoLogout already shows the popups of 403, 450, 451 and 503; any other failure shows the
    /// request error popup, whose button reboots to log in again.
    /// </summary>
    private static void LoginFailed(IDictionary p_values)
    {
        int l_code = -1;
        if (p_values != null && p_values.Contains("code") && p_values["code"] != null)
        {
            int.TryParse(p_values["code"].ToString(), out l_code);
        }

        Debug.LogWarning("AuthenticationSystem: log-in failed, code " + l_code);

        if (l_code != 403 && l_code != 450 && l_code != 451 && l_code != 503)
        {
            ErrorDisplay.DisplayPopupError(l_code, true);
        }
    }
    #endregion
}
