/*
 * Sends the configured notification name through NotificationCenter with this as sender; an empty
 * or null name sends nothing.
 */
using UnityEngine;
using EVDENIX.Unity;

public class SendNotification : MonoBehaviour 
{
    public string m_notification;

    public void Send()
    {
        if(!string.IsNullOrEmpty(m_notification))
            NotificationCenter.Notify(this, m_notification, null);
    }
}
