/// <summary>
/// Event object that carries only the unit that died.
/// </summary>
public class UnitDieEvent
{
    public Unit m_unit;

    public UnitDieEvent(Unit p_unit)
    {
        m_unit = p_unit;
    }
}
