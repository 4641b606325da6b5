/// <summary>
/// Timer event types plus Timer, whose ShouldTrigger is true only once TimerSystem.TimeCurrent is
/// strictly greater than its trigger time; SetTime publishes TimerUpdateEvent so listeners see
/// changes.
/// </summary>
public class TimerSetEvent {
	public int m_time;

	public TimerSetEvent(int p_time) {
		m_time = p_time;
	}
}

public class TimerUpdateEvent {
	public Timer m_timer;

	public TimerUpdateEvent(Timer p_timer) {
		m_timer = p_timer;
	}
}

public class Timer {
	public int m_triggerTime;

	public Timer(int p_time) { 
		m_triggerTime = p_time;
	}
	
	public bool ShouldTrigger() {
		return TimerSystem.TimeCurrent > m_triggerTime;
	}

	public void SetTime(int p_time) {
		m_triggerTime = p_time;
		NotificationSystem.Publish(new TimerUpdateEvent(this));
	}
}
