/*
 * Shows a Helpshift unread-notification badge that hides itself at zero. It starts hidden and
 * subscribes to NotificationSystem. It asks HelpshiftManager for a fresh count when enabled or on
 * a WorldmapDisplayEvent, and redraws whenever a HelpshiftRefreshEvent carries a count.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpshiftRefreshEvent
{
	public int NotificationCount;
}

public class HelpshiftDisplay : MonoBehaviour
{
	public Text NotificationBadgeCount;
	public Image NotificationBadge;

	void Awake()
	{
		UpdateDisplay(0);
	}

	void Start()
	{
		NotificationSystem.Subscribe(this);
	}

	void OnEnable()
	{
		HelpshiftManager.GetNotificationsCount();
	}

	public void HandleEvent(WorldmapDisplayEvent p_event)
	{
		HelpshiftManager.GetNotificationsCount();
	}

	public void HandleEvent(HelpshiftRefreshEvent p_event)
	{
		UpdateDisplay(p_event.NotificationCount);
	}

	void UpdateDisplay(int notificationCount)
	{
		if(NotificationBadgeCount!=null)
		{
			NotificationBadgeCount.text = notificationCount.ToString();
			NotificationBadgeCount.enabled = notificationCount > 0;
		}
		if(NotificationBadge!=null)
		{
			NotificationBadge.enabled = notificationCount > 0;
		}
	}
}
