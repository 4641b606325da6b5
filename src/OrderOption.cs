/*
 * Shows a popup slider for moving a timer's trigger time in steps of _step. InitTimer sets the
 * slider's range from the map time and any selected squad bonus. It also tints the fill and
 * background with the selected hero's banner colour and shows the timer. ChangeTimer writes each
 * slider move back to the timer, marks the autosave dirty and plays a sound. Once a change has
 * been made, the next left-mouse release closes the popup through OrderOptionSystem.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrderOption : MonoBehaviour
{
	public Slider m_slider;

	public OrderDisplay m_display;

	public Animator m_animator;

	public Image m_fill;

	public Image m_background;

	private Timer _timer;

	/// <summary>
	/// Set by ChangeTimer and reset on enable, so Update only closes the popup after the slider has
	/// actually moved.
	/// </summary>
	private bool _modified;

	private float _minTime;

	private float _maxTime;

	/// <summary>
	/// True only while InitTimer runs; ChangeTimer ignores calls made while the slider bounds and
	/// value are being assigned.
	/// </summary>
	private bool _init;

	private static float _step = 5f;

	public void Start()
	{
		this.m_animator.SetBool("Open", true);
	}

	public void Close()
	{
		OrderOptionSystem.Close();
	}

	public void InitTimer(Timer p_timer)
	{
		this._init = true;
		this._timer = p_timer;
		float bonusTimeMin = 0f;
		float bonusTimeMax = 0f;
		if (SquadBonus.Selected != null)
		{
			bonusTimeMin = SquadBonus.Selected.GetTimeMin();
			bonusTimeMax = SquadBonus.Selected.GetTimeMax();
		}
		if (SquadBonus.Selected != null || Order.Selected != null)
		{
			// The hero of the selected order's squad wins; the selected squad bonus's hero is only
			// the fallback.
			UnitData unitData = null;
			if (Order.Selected != null && Order.Selected.OwnerSquad != null && Order.Selected.OwnerSquad.m_hero != null)
			{
				unitData = Order.Selected.OwnerSquad.m_hero;
			}
			else if (SquadBonus.Selected != null && SquadBonus.Selected.m_squad.m_hero != null)
			{
				unitData = SquadBonus.Selected.m_squad.m_hero;
			}
			if (unitData != null)
			{
				if (this.m_fill != null)
				{
					this.m_fill.color = unitData.m_heroBannerColor;
				}
				if (this.m_background != null)
				{
					this.m_background.color = unitData.m_heroBannerColor;
				}
			}
		}
		this._minTime = bonusTimeMin;
		// Slider units are time divided by _step: with a map time of 300 and a bonus maximum of
		// 20, _maxTime is 280 and the slider maximum is 56.
		this._maxTime = Session.MapCurrent.m_time - bonusTimeMax;
		this.m_slider.minValue = this._minTime / OrderOption._step;
		this.m_slider.maxValue = this._maxTime / OrderOption._step;
		this.m_slider.value = this._timer.m_triggerTime / OrderOption._step;
		this.m_display.SetTimer(this._timer);
		this._init = false;
	}

	private void OnEnable()
	{
		this._modified = false;
	}

	private void Update()
	{
		if (Input.GetMouseButtonUp(0) && this._modified)
		{
			this.Close();
		}
	}

	public void ChangeTimer()
	{
		if (this._timer != null && !this._init)
		{
			this._modified = true;
			// Converts back to time, truncated to int: a slider value of 12.5 gives SetTime(62).
			this._timer.SetTime((int)(OrderOption._step * this.m_slider.value));
			this.m_display.UpdateTimer();
			AutoSaveSystem.Dirty = true;
			AudioGlobalEmitter.PostEvent("UI_Plan_Timer");
		}
	}
}
