/*
 * Calls m_onTrigger once, when time accumulated in fixed steps during InBattle status reaches the
 * duration given to Init; only the first Init call counts.
 */
using UnityEngine;
using UnityEngine.Events;

public class TimeTrigger : MonoBehaviour {
	private bool _init;

	private float _timeCurrent;

	private float _timeTotal;

	private bool _triggered;

	public UnityEvent m_onTrigger;

	public void Init(float p_time) {
		if (!_init) {
			_init = true;
			_timeTotal = p_time;
		}
	}

	private void FixedUpdate() {
		if (_init && BattleSystem.Status == BattleStatus.InBattle) {
			_timeCurrent += Time.fixedDeltaTime;

			if (!_triggered && _timeCurrent >= _timeTotal) {
				_triggered = true;
				m_onTrigger.Invoke();
			}
		}
	}
}
