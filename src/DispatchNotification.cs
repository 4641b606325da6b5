/*
 * Forwards Animator events on this object to SequenceSystem and NotificationCenter, passing the
 * event name through.
 */
using EVDENIX;
using UnityEngine;

using EVDENIX.Unity;

public class DispatchNotification : MonoBehaviour
{
	public void EventAnimation(string p_notifName)
	{
		SequenceSystem.EventAnimation(GetComponent<Animator>(), p_notifName);
	}
	
	public void Notification(string p_notifName)
	{
		NotificationCenter.Notify(GetComponent<Animator>(), p_notifName, null);
	}
}
