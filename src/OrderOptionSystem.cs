/*
 * Holds a single scene instance that opens and closes the OrderOption popup for one timer. Open
 * instantiates the popup prefab, hands it the timer and enters Opening. Close publishes the chosen
 * time and the close and selection notifications, then enters Closing. Update moves Opening to
 * Open, or Closing to Closed while destroying the popup, after _timeTotal seconds. Every static
 * member except Disable reads _instance without a null check, so Awake must have run first.
 */
using System;
using UnityEngine;

public class OrderOptionSystem : MonoBehaviour
{
	public GameObject m_popupEditOrder;

	private GameObject _editOrder;

	private OrderOption _orderOption;

	private static OrderOptionSystem _instance;

	private Timer _timer;

	private float _timeCurrent;

	/// <summary>
	/// Length in seconds of both the opening and the closing transition.
	/// </summary>
	private float _timeTotal = 0.25f;

	private PopupState _state;

	private bool _disabled;

	/// <summary>
	/// Below zero, Close always proceeds; otherwise Close only proceeds when the timer's trigger
	/// time equals this value, e.g. after SetCloseOnlyTime(30) the popup stays open until the timer
	/// reads 30.
	/// </summary>
	private int _closeOnlyTime = -1;

	private void Awake()
	{
		OrderOptionSystem._instance = this;
		SquadBonus.Selected = null;
	}

	public static PopupState State
	{
		get
		{
			return OrderOptionSystem._instance._state;
		}
	}

	public static void Disable(bool p_disable)
	{
		if (OrderOptionSystem._instance != null)
		{
			OrderOptionSystem._instance._disabled = p_disable;
		}
	}

	public static void SetCloseOnlyTime(int p_time)
	{
		OrderOptionSystem._instance._closeOnlyTime = p_time;
	}

	public static void Open(Timer p_timer)
	{
		OrderOptionSystem._instance.ActionOpen(p_timer);
	}

	public void ActionOpen(Timer p_timer)
	{
		// Once the tutorial is done the popup always may open; before that it needs the system not
		// disabled and a selected order owned by the squad with index 1.
		bool canOpen = Session.UserCurrent.TutoState == TutorialState.Done || (!this._disabled && Order.Selected != null && Order.Selected.OwnerSquad != null && Order.Selected.OwnerSquad.m_index == 1);
		if (canOpen && p_timer != null)
		{
			PopupSystem.CloseAllPopups();
			this._timer = p_timer;
			// Destroying the previous popup first keeps at most one instance alive.
			if (this._editOrder != null)
			{
				UnityEngine.Object.Destroy(this._editOrder);
			}
			this._editOrder = UnityEngine.Object.Instantiate<GameObject>(this.m_popupEditOrder);
			this._orderOption = this._editOrder.GetComponent<OrderOption>();
			this._orderOption.InitTimer(this._timer);
			this._timeCurrent = 0f;
			this._state = PopupState.Opening;
		}
	}

	public static void Close()
	{
		if (OrderOptionSystem._instance._closeOnlyTime < 0 || (OrderOptionSystem._instance._timer != null && OrderOptionSystem._instance._timer.m_triggerTime == OrderOptionSystem._instance._closeOnlyTime))
		{
			NotificationSystem.Publish(new TimerSetEvent(OrderOptionSystem._instance._timer.m_triggerTime));
			OrderOptionSystem._instance._orderOption.m_animator.SetBool("Open", false);
			OrderOptionSystem._instance._state = PopupState.Closing;
			OrderOptionSystem._instance._timeCurrent = 0f;
			// Clearing the selected order happens before the notifications go out, so their
			// handlers already see no selection.
			Order.Selected = null;
			NotificationSystem.Publish(new OrderOptionCloseEvent());
			NotificationSystem.Publish(new HeroObjectSelectionEvent(null));
		}
	}

	private void Update()
	{
		if (this._state == PopupState.Closing || this._state == PopupState.Opening)
		{
			this._timeCurrent += Time.deltaTime;
			// Time.deltaTime accumulates from zero, so each transition finishes on the first frame
			// at or past _timeTotal.
			if (this._timeCurrent >= this._timeTotal)
			{
				if (this._state == PopupState.Closing)
				{
					this._state = PopupState.Closed;
					UnityEngine.Object.Destroy(this._editOrder);
				}
				else
				{
					this._state = PopupState.Open;
				}
			}
		}
	}
}
