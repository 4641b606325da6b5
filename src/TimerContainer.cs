/*
 * Shows a Timer's trigger time in a label placed over its parent on screen. Init binds the timer,
 * and TimerUpdateEvent notifications refresh the label only for that timer. DisplayTime and
 * OpenOrderOption reposition the display and toggle it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;


/// <summary>
/// Display time
/// </summary>
public class TimerContainer : MonoBehaviour
{
	// Actual timer
	private Timer _timer;

	// References
	public GameObject m_rootDisplay;
	public Text m_timeLabel;
	private Camera _camera;

	private void Awake()
	{
		_camera = Camera.main;
	}

	private void Start()
	{
		// Event subscription
		NotificationSystem.Subscribe(this, false);
	}

	public void HandleEvent(TimerUpdateEvent p_event)
	{
		// Events for other timers are ignored, and before Init nothing is updated.
		if (p_event.m_timer == _timer)
		{
			if (_timer != null)
				UpdateTime();
		}
	}

	private void UpdateTime()
	{
		if (_timer != null && m_timeLabel != null)
		{
			m_timeLabel.text = TimerSystem.FormatTime(_timer.m_triggerTime, true);
		}
	}

	// --------------------------------------------------------------------------------------------
	// TIMER UPDATE WHEEL
	// --------------------------------------------------------------------------------------------
	private void UpdateTimerPos(bool p_hasOffset)
	{
		if (_camera != null)
		{
			Vector3 offset = Vector3.zero;
			if (p_hasOffset)
				offset = new Vector3( 0, _camera.pixelHeight * 0.05f, 0);
			
			// The parent is projected to screen space, shifted there and projected back. The
			// screen z is kept, so the result stays at the same depth.
			Vector3 wPt = _camera.WorldToScreenPoint(m_rootDisplay.transform.parent.position);
			Vector3 ptOffset = wPt + offset;

			m_rootDisplay.transform.position = _camera.ScreenToWorldPoint(ptOffset);
		}
	}

	// --------------------------------------------------------------------------------------------
	// PUBLIC INTERFACE
	// --------------------------------------------------------------------------------------------
	public void Init(Timer p_timer)
	{
		_timer = p_timer;
	}

	public void OpenOrderOption()
	{
		if (_timer != null)
		{
			// Opens the order options for the bound timer and shows its time without the offset.
			OrderOptionSystem.Open(_timer);
			DisplayTime(true);
		}
	}

	public void DisplayTime(bool p_enable, bool p_hasOffset = false)
	{
		if (_timer != null && m_rootDisplay != null && m_timeLabel != null)
		{
			UpdateTimerPos(p_hasOffset);
			// Stays hidden when the trigger time is 0, even if enabling is requested.
			m_rootDisplay.SetActive(p_enable && _timer.m_triggerTime != 0);
			UpdateTime();
		}
	}
}
