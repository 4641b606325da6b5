using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

/// <summary>
/// Header of a ranking list: the reward of the league's top players, or of the others.
/// </summary>
public class LeagueRewardDisplay : MonoBehaviour
{
	public Text m_title;
	public MultiResourcesDisplay m_rewardDisplay;

	public void SetReward(LeagueReward p_data, bool p_top)
	{
		if (m_title != null)
		{
			m_title.text = LanguageManager.GetStringForKey(p_top ? "league.reward.top" : "league.reward.other");
		}
		if (m_rewardDisplay != null)
		{
			m_rewardDisplay.SetPrice(p_data != null ? (p_top ? p_data.m_rewardTop : p_data.m_rewardOther) : null);
		}
	}
}
