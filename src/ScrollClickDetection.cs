/*
 * Fires m_triggerEvent on a pointer click only if no drag came between the press and the click, so
 * a scroll gesture does not count as a click. This relies on PointerDown, Drag and PointerClick
 * being called in that order.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollClickDetection : MonoBehaviour 
{	
	public EventTrigger.TriggerEvent m_triggerEvent;

	bool _detectClick;

	public void PointerDown()
	{
		_detectClick = true;
	}

	public void Drag()
	{
		_detectClick = false;
	}

	public void PointerClick()
	{
		if (_detectClick && m_triggerEvent != null)
		{
			m_triggerEvent.Invoke(new BaseEventData(EventSystem.current));
		}
	}
}
