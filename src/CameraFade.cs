/*
 * Drives a full-screen fade through one scene instance that registers itself in Awake and is
 * reached through static calls. StartFade sets the start delay, picks which overlay object is
 * shown and then calls Fade, which resets the timers and enables the canvas. Update waits out the
 * delay, runs the countdown, maps it through the animation curve to the image alpha, and sends
 * that alpha to the audio parameter and, while loading, to the info group. When the countdown
 * ends, a fade In hides the canvas, and the stored callback runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LoadingStartEvent
{
}

public class CameraFade : MonoBehaviour
{
	public AnimationCurve m_animationCurve;

	public Image m_image;

	private float _delay;

	private float _currentDelay;

	private float _totalTime;

	private float _currentTime;

	private FadeMode _fade;

	private Action _onFadeFinish;

	private bool _loading;

	public CanvasGroup m_info;

	public GameObject m_infoGameObject;

	public GameObject m_loading;

	public Canvas m_canvas;

	public static CameraFade _instance;

	private void Awake()
	{
		_instance = this;
	}

	public static bool Loading
	{
		get
		{
			return _instance != null && _instance.m_canvas != null && _instance.m_canvas.enabled;
		}
	}

	public static void StartFade(FadeMode p_fade, bool p_loading = false, float p_time = 0.2f, Action p_onFadeFinish = null, float p_delay = 0f)
	{
		if (_instance != null)
		{
			_instance._delay = p_delay;
			_instance.m_infoGameObject.SetActive(p_loading);
			_instance.m_loading.SetActive(!p_loading);
			// LoadingStartEvent is published only when a loading fade-out starts and the previous
			// mode was not Out, so repeated Out calls do not publish it again.
			if (p_loading && p_fade == FadeMode.Out && _instance._fade != p_fade)
			{
				NotificationSystem.Publish(new LoadingStartEvent());
			}
			_instance.Fade(p_fade, p_loading, p_time, p_onFadeFinish);
		}
	}

	public static void StartFadeInOut(Action p_onTransition, bool p_loading = false, float p_time = 0.2f, float p_delay = 0f)
	{
		// When the last mode was Out, another Out fade runs with no delay, and its callback runs
		// the transition and then fades In after p_delay; otherwise the transition runs at once
		// and the fade In reuses the stored loading flag.
		if (_instance._fade == FadeMode.Out)
		{
			StartFade(FadeMode.Out, p_loading, p_time, delegate
			{
				p_onTransition();
				StartFade(FadeMode.In, p_loading, p_time, null, p_delay);
			});
			return;
		}
		p_onTransition();
		StartFade(FadeMode.In, _instance._loading, p_time, null, p_delay);
	}

	public void Fade(FadeMode p_fade, bool p_loading = false, float p_time = 0.2f, Action p_onFadeFinish = null)
	{
		_currentDelay = 0f;
		m_canvas.enabled = true;
		_loading = p_loading;
		_fade = p_fade;
		_currentTime = p_time;
		_totalTime = p_time;
		_onFadeFinish = p_onFadeFinish;
	}

	private void Update()
	{
		// A zero p_time leaves _currentTime at 0, so this returns at once: the alpha never changes
		// and the callback never runs.
		if (!(_currentTime > 0f))
		{
			return;
		}
		if (_currentDelay >= _delay)
		{
			_currentTime -= Time.deltaTime;
		}
		else
		{
			_currentDelay += Time.deltaTime;
		}
		if (_currentTime < 0f)
		{
			_currentTime = 0f;
		}
		// t runs from 0 to 1; e.g. with a total of 0.2 and 0.05 elapsed, _currentTime is 0.15 and
		// t is 0.25.
		float t = 1f - _currentTime / _totalTime;
		Color color = m_image.color;
		if (_fade == FadeMode.In)
		{
			color.a = 1f - m_animationCurve.Evaluate(t);
		}
		else
		{
			color.a = m_animationCurve.Evaluate(t);
		}
		AudioGlobalEmitter.SetRTPCValue("Screen_loading", color.a);
		m_image.color = color;
		if (_loading)
		{
			m_info.alpha = color.a;
		}
		// After the end frame _currentTime stays 0, so the early return stops later frames and
		// _onFadeFinish fires once per fade.
		if (t >= 1f)
		{
			if (_fade == FadeMode.In)
			{
				// In (the screen shown again) ends by disabling the canvas, which also makes Loading false.
				m_canvas.enabled = false;
				m_infoGameObject.SetActive(false);
				_instance.m_infoGameObject.SetActive(false);
			}
			if (_onFadeFinish != null)
			{
				_onFadeFinish();
			}
		}
	}
}
