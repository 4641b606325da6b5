    /// <summary>
    /// Pairs a league result with its LeagueReward data so both travel in one event.
    /// </summary>
    public class LeagueResultEvent
    {
        public LeagueResult m_result;
        public LeagueReward m_data;

        public LeagueResultEvent(LeagueResult p_result, LeagueReward p_data)
        {
            m_result = p_result;
            m_data = p_data;
        }
    }
