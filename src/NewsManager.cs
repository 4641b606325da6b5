/*
 * Queues and sends a "news" request carrying the current language whenever the tutorial state
 * changes or an UpdateNewsEvent arrives, but only once the tutorial is done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EVDENIX.Unity;

public class UpdateNewsEvent
{

}

public class NewsManager : MonoBehaviour
{
    IEnumerator Start()
    {
        // Wait for manager init
        do
        {
            // Subscription waits until PathManager is initialized; the do-while always waits at
            // least one frame before checking.
            yield return new WaitForEndOfFrame();
        }
        while (!PathManager.IsInitialized);

        NotificationSystem.Subscribe(this);
    }

    public void HandleEvent(TutorialStateUpdateEvent p_event)
    {
        UpdateNews();
    }

    public void HandleEvent(UpdateNewsEvent p_event)
    {
        UpdateNews();
    }

    // Private
    private void UpdateNews()
    {
        if (Session.UserCurrent.TutoState == TutorialState.Done)
        {
            BatchUpdateEvent();

            RequestManager.BatchSend();
        }
    }

    /// <summary>
    /// Static and without sending, so the news request can be added to another batch before it is
    /// sent.
    /// </summary>
    public static void BatchUpdateEvent()
    {
        // Params
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("language", LanguageManager.CurrentLanguage.ToString().ToLower());

        RequestManager.BatchEvent("news", data, null);
    }
}
