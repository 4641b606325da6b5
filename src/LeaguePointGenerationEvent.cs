using EVDENIX;
using UnityEngine;

/// <summary>
/// Data of a LP generating event.
/// </summary>
public class LeaguePointGenerationEvent
{
    public Outpost m_outpost;
    public LeagueEntry m_leagueEntry;

    /// <summary>
    /// Keeps the league entry together with the outpost that generated the points.
    /// </summary>
    public LeaguePointGenerationEvent(LeagueEntry p_leagueEntry, Outpost p_outpost)
    {
        m_outpost = p_outpost;
        m_leagueEntry = p_leagueEntry;
    }
}
