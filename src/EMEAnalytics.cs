/*
 * Sends analytics events through EMPSDK. Init must run first: it hooks the SDK callbacks, selects
 * the app key for the current server and starts a session. FireEvent then wraps each event's data
 * in a JSON object, and failed sends are resent from the failure callback.
 */
using System.Collections.Generic;
using MiniJSON;
using EVDENIX.Unity;

public class EMEAnalytics
{
    private static string AppKey
    {
        get
        {
            if (RequestManager.Server == ServerType.Prod)
            {
                return "YOUR_PROD_APP_KEY";
            }
            else
            {
                return "YOUR_DEV_APP_KEY";
            }
        }
    }

    public static void Init()
    {
        EMPSDK.handlerStartSession += onStartSession;
        EMPSDK.handlerStartSessionFail += onStartSessionFailed;
        EMPSDK.handlerFireEvent += onFireEvent;
        EMPSDK.handlerFireEventFail += onFireEventFail;

        EMPSDK.setAppKey(AppKey);
        EMPSDK.startSession(false);
    }

    public static void FireEvent(string p_eventName, string p_value = null, string p_label = null, Dictionary<string, string> p_params = null)
    {
        Dictionary<string, string> l_dict = new Dictionary<string, string>();

        // Every event carries the version and build joined by an underscore, and a user id that
        // falls back to TrackingAnalytics.TempGUID while the user has none.
        l_dict["version"] = Session.Data.m_version + "_" + Session.Data.m_buildVersion;

        if (!string.IsNullOrEmpty(AuthenticationSystem.UserID))
        {
            l_dict["user_id"] = AuthenticationSystem.UserID;
        }
        else
        {
            l_dict["user_id"] = TrackingAnalytics.TempGUID;
        }

        if (p_value != null)
        {
            l_dict["value"] = p_value;
        }

        if (p_label != null)
        {
            l_dict["label"] = p_label;
        }

        if (p_params != null)
        {
            foreach (KeyValuePair<string,string> item in p_params)
            {
                // Add throws if a custom key repeats version, user_id, value or label already in
                // the dictionary.
                l_dict.Add(item.Key, item.Value);
            }
        }

        string l_others = Json.Serialize(l_dict);
        EMPSDK.fireEvent(p_eventName, l_others);
    }

    static void onStartSession(string p_param)
    {
    }

    static void onStartSessionFailed(int p_error)
    {
    }

    static void onFireEvent()
    {
    }

    static void onFireEventFail(int p_error, string p_contents, string p_others, int p_retryCount)
    {
        // Resends while the reported retry count is below 3, passing that count along with the
        // event.
        if (p_retryCount < 3)
        {
            EMPSDK.fireEvent(p_contents, p_others, p_retryCount);
        }
    }
}
