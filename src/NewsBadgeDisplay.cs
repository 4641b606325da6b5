/*
 * Shows the unread news count on a badge, reading Session.UnreadNews at start and each
 * NewsUpdatedEvent's count afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

public class NewsBadgeDisplay : MonoBehaviour
{
    public Text     NotificationBadgeCount;
    public Image    NotificationBadge;

    void Start()
    {
        NotificationSystem.Subscribe(this);
        UpdateDisplay(Session.UnreadNews);
    }

    public void HandleEvent(NewsUpdatedEvent p_event)
    {
        UpdateDisplay(p_event.UnreadNews);
    }

    // Private Functions
    private void UpdateDisplay(int unreadNews)
    {
        // Both references are optional; the count text and the badge are visible only when the
        // count is above zero.
        if (NotificationBadgeCount != null)
        {
            NotificationBadgeCount.text = unreadNews.ToString();
            NotificationBadgeCount.enabled = unreadNews > 0;
        }

        if (NotificationBadge != null)
        {
            NotificationBadge.enabled = unreadNews > 0;
        }
    }
}
