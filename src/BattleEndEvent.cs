/// <summary>
/// Wraps a single BattleResult, set at construction, in a public field.
/// </summary>
public class BattleEndEvent
{
	public BattleResult m_result;
	
	public BattleEndEvent(BattleResult p_result)
	{
		m_result = p_result;
	}
}
