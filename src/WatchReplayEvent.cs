/// <summary>
/// Published by DefenseLogCell when a real replay is launched, carrying that replay and its log
/// origin.
/// </summary>
public class WatchReplayEvent {
	public Replay m_replay;
	public DefenseLogOrigin m_origin;

	public WatchReplayEvent(Replay p_replay, DefenseLogOrigin p_origin) {
		m_replay = p_replay;
		m_origin = p_origin;
	}
}
