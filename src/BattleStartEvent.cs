/// <summary>
/// Holds a float delay, set at construction, in a public field.
/// </summary>
public class BattleStartEvent
{
	public float m_delay;
	
	public BattleStartEvent(float p_delay)
	{
		m_delay = p_delay;
	}
}
