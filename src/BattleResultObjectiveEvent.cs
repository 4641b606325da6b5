/// <summary>
/// Event payload carrying a single objective index, set once at construction.
/// </summary>
public class BattleResultObjectiveEvent
{
    public int m_index;

    public BattleResultObjectiveEvent(int p_index)
    {
        m_index = p_index;

    }
}
