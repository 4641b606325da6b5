/*
 * Builds the news list. On start, and on each NewsUpdatedEvent not flagged IgnorePopup, it
 * replaces all cells with one per session news item, then marks the news as read.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

public class NewPopupDisplay : MonoBehaviour
{
    public NewDisplay   CellPrefab;
    public Transform    CellParent;
    public ScrollRect   ScrollRect;

    int maxNumberOfCells;

    // Handlers
    public void HandleEvent(NewsUpdatedEvent p_event)
    {
        if (!p_event.IgnorePopup)
        {
            UpdateList();
        }
    }

    void Start()
    {
        NotificationSystem.Subscribe(this);
        UpdateList();
    }

    // Private functions
    void UpdateList()
    {
        // Destroy is deferred to the end of the frame, so child indices stay valid while iterating
        // forward.
        for (int i = 0; i < CellParent.childCount; i++)
        {
            Transform child = CellParent.GetChild(i);
            Destroy(child.gameObject);
        }

        for (int i = 0; i < Session.News.Count; i++)
        {
            NewObject l = Session.News[i];

            NewDisplay cell = Instantiate(CellPrefab);
            cell.transform.SetParent(CellParent, false);
            cell.InitNew(i, l);
        }

        // Update user
        if (Session.News.Count > 0)
        {
            // The first item's PublishedTime is stored as the last read time and saved locally
            // before unread news are recounted.
            Session.UserCurrent.LastNewRead = Session.News[0].PublishedTime;
            Session.UserCurrent.SaveLocal();
            Session.UpdateUnreadNews(true);
        }
    }
}
