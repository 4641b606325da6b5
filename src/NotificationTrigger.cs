/*
 * Forwards the NotificationCenter notification named in m_notification to the UnityEvent
 * m_onTrigger; the observer is added in Start and removed in OnDestroy, and an empty name
 * registers nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using EVDENIX.Unity;

public class NotificationTrigger : MonoBehaviour {

    public string m_notification;
    public UnityEvent m_onTrigger;

    private void Start() {
        if (!string.IsNullOrEmpty(m_notification)) {
            NotificationCenter.AddObserver(m_notification, HandleNotification);
        }
    }

    private void OnDestroy() {
        if (!string.IsNullOrEmpty(m_notification)) {
            NotificationCenter.RemoveObserver(m_notification, HandleNotification);
        }
    }

    public void HandleNotification(Notification p_notification) {
        if (m_onTrigger != null) {
            m_onTrigger.Invoke();
        }
    }
}
