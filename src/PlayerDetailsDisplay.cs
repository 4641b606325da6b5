using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

/// <summary>
/// World map panel about one league player: rank, name, score and outposts held.
/// </summary>
public class PlayerDetailsDisplay : MonoBehaviour
{
	/// <summary>
	/// Set by the tutorial: while true the panel stays hidden.
	/// </summary>
	public static bool m_disabled;

	public Text m_rank;
	public Text m_name;
	public Text m_score;
	public Text m_outposts;

	public void SetPlayer(LeagueEntry p_leagueEntry)
	{
		if (m_disabled)
		{
			gameObject.SetActive(false);
			return;
		}

		if (p_leagueEntry == null)
			return;

		if (m_rank != null)
		{
			m_rank.text = LanguageManager.GetStringForKey("league.rank." + p_leagueEntry.Rank.ToString());
		}
		if (m_name != null)
		{
			m_name.text = p_leagueEntry.m_name;
		}
		if (m_score != null)
		{
			m_score.text = p_leagueEntry.Score.ToString();
		}
		if (m_outposts != null)
		{
			m_outposts.text = p_leagueEntry.OutpostOwned.Count.ToString();
		}
	}
}
