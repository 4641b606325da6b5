using UnityEngine;
using UnityEngine.Events;

public class TimeTrigger : MonoBehaviour {
	private bool _init;

	private float _timeCurrent;

	private float _timeTotal;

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

			if (_timeCurrent >= _timeTotal) {
				m_onTrigger.Invoke();
			}
		}
	}
}
