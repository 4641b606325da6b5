/*
 * Wraps the Helpshift SDK behind static methods and publishes unread counts as
 * HelpshiftRefreshEvent through NotificationSystem. Awake installs the SDK into the static
 * _instance, so every static method needs some instance's Awake to have run first.
 * GetNotificationsCount publishes the locally known count at once and starts at most one
 * asynchronous query. Its reply arrives as a string in didReceiveNotificationCount, which clears
 * the pending flag and publishes the parsed count.
 */
using UnityEngine;
using System.Collections;

// Helpshift doc http://helpshift.github.io/helpshift-unity3d/examples/


public class HelpshiftManager : MonoBehaviour
{
    private static Helpshift.HelpshiftSdk _instance;

    private static string APPID
    {
        get{return "YOUR_HELPSHIFT_APP_ID";}
    }
    /// <summary>
    /// Set while an asynchronous count query is pending, so repeated calls do not start more; it is
    /// reset on reply and on resume.
    /// </summary>
    private static bool isWaitingNotificationCount = false;

    #region Unity U3d
    public void didReceiveNotificationCount(string p_notificationCount)
    {
		isWaitingNotificationCount = false;
		NotificationSystem.Publish(new HelpshiftRefreshEvent(){NotificationCount = int.Parse(p_notificationCount)});
    }

    public void Awake()
    {
        InitializeHelpshift();
    }

    public void helpshiftSessionEnded()
    {
        GetNotificationsCount();
    }

    /// <summary>
    /// On resume the pending flag is cleared first, in case a reply never came while paused, and
    /// then the count is polled for a while.
    /// </summary>
    public void OnApplicationPause(bool isPaused)
	{
		if(!isPaused)
		{
            isWaitingNotificationCount = false;
            StartCoroutine(TimedRefresh(20.0f));
		}
	}

	void OnDestroy()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// Calls GetNotificationsCount once per second until currentTime exceeds p_secondes.
	/// </summary>
	IEnumerator TimedRefresh(float p_secondes)
	{
		float currentTime = 0.0f;
		while(currentTime <= p_secondes)
		{
            GetNotificationsCount();
			yield return new WaitForSeconds(1);
			currentTime += 1.0f/5.0f;
		}
	}
    #endregion

    #region Helpshift Methods
    private static void InitializeHelpshift()
    {
        _instance = Helpshift.HelpshiftSdk.getInstance();
        _instance.install("YOUR_HELPSHIFT_API_KEY", "support.helpdesk.example", APPID);
    }

    public static void RegisterDeviceToken(string deviceToken)
    {
        _instance.registerDeviceToken(deviceToken);
    }

    public static void RegisterForPush(string gcmID)
    {
        _instance.registerForPush(gcmID);
    }

    public static void Refresh()
    {
        _instance.install();
    }

    public static void ShowFAQ()
    {
        _instance.setUserIdentifier(AuthenticationSystem.UserID);
        _instance.showFAQs();
    }

    public static void GetNotificationsCount()
    {
		NotificationSystem.Publish(new HelpshiftRefreshEvent(){NotificationCount = _instance.getNotificationCount(false)});
        if(!isWaitingNotificationCount)
        {
            isWaitingNotificationCount = true;
            _instance.getNotificationCount(true);
        }
    }
    #endregion
}
