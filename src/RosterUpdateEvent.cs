/// <summary>
/// Published after a roster was parsed; m_troops tells whether troops (true) or heroes (false) were
/// replaced.
/// </summary>
public class RosterUpdateEvent
{
    public bool m_troops;

    public RosterUpdateEvent(bool p_troops)
    {
        m_troops = p_troops;
    }
}
