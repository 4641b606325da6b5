/// <summary>
/// Records a ranking change as previous and new values, both set at construction.
/// </summary>
public class UserRankingUpdateEvent
{
	public int m_previousRanking;
	public int m_newRanking;

	public UserRankingUpdateEvent(int p_previousRanking, int p_newRanking)
	{
		m_previousRanking = p_previousRanking;
		m_newRanking      = p_newRanking;
	}
}
