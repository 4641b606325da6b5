/// <summary>
/// Carries the detector that fired and the unit that triggered it.
/// </summary>
public class AreaDetectionEvent
{
    public AreaDetection m_areaDetection;
    public Unit m_unit;

    public AreaDetectionEvent(AreaDetection p_areaDetection, Unit p_unit)
    {
        m_areaDetection = p_areaDetection;
        m_unit = p_unit;
    }
}
