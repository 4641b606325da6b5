/*
 * Copies one LeagueResult into whichever of these widgets are wired, checking each for null on its
 * own, so a prefab may use any subset; the rank and trophy texts are formatted here, while rewards
 * and the league change go to their own displays.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

/// <summary>
/// Shows the end of a league season: final rank, points, trophies, promotion or demotion and the
/// rewards. Every reference may be left empty.
/// </summary>
public class LeagueResultDisplay : MonoBehaviour
{
	public Text m_rankLabel;
	public Text m_leaguePoints;
	public Text m_trophies;
	public Text m_bonusTrophies;
	public GameObject m_promotion;
	public GameObject m_demotion;
	public MultiResourcesDisplay m_rewardsDisplay;
	public LeagueChangeDisplay m_leagueChangeDisplay;

	public void SetLeagueResult(LeagueResult p_leagueResult)
	{
		// A null result leaves every widget showing what it had before.
		if (p_leagueResult == null)
			return;

		if (m_rankLabel != null)
		{
			// For rank 3, the translation of "league.rank.3" replaces [RANK] in the
			// "league.finalrank" text; a missing key shows as the key itself.
			m_rankLabel.text = LanguageManager.GetStringForKey("league.finalrank").Replace("[RANK]", LanguageManager.GetStringForKey("league.rank." + p_leagueResult.m_rank));
		}
		if (m_leaguePoints != null)
		{
			m_leaguePoints.text = Utils.GroupNumberSeparated(p_leagueResult.m_oldLeaguePoints);
		}
		if (m_trophies != null)
		{
			m_trophies.text = Utils.GroupNumberSeparated(p_leagueResult.m_newTrophies);
		}
		if (m_bonusTrophies != null)
		{
			m_bonusTrophies.text = "+" + Utils.GroupNumberSeparated(p_leagueResult.m_bonusTrophies);
		}
		if (m_promotion != null)
		{
			m_promotion.SetActive(p_leagueResult.m_promotion);
		}
		if (m_demotion != null)
		{
			m_demotion.SetActive(p_leagueResult.m_demotion);
		}
		if (m_rewardsDisplay != null)
		{
			m_rewardsDisplay.SetPrice(p_leagueResult.CumulatedRewards);
		}
		if (m_leagueChangeDisplay != null)
		{
			m_leagueChangeDisplay.SetLeagueResult(p_leagueResult);
		}
	}
}
