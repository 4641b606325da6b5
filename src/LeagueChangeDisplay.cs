/*
 * Shows the outcome of a finished league. SetLeagueResult stores the result and fills whichever of
 * the three linked displays are set, using the league that matches the user's current trophies.
 * Validate sends the collect event from this object's position and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX;
using EVDENIX.Unity;

public class LeagueChangeDisplay : MonoBehaviour 
{
	public Text m_textLeagueChange;
	public LeagueDataDisplay m_leagueDataDisplay;
	
	public LeagueResultDisplay m_leagueResultDisplay;
	
	private LeagueResult _leagueResult;
		
	private void Start()
	{		
	}
	
	public void SetLeagueResult(LeagueResult p_leagueResult)
	{
		_leagueResult = p_leagueResult;
		UpdateDisplay();
	}
	
	private void UpdateDisplay()
	{		
		if (_leagueResult != null)
		{	
			LeagueReward league = LeagueContent.Reward(Session.UserCurrent.Trophies);

			if (m_textLeagueChange != null)
			{
				string leagueChangeText = null;
				
				// Promotion is checked first, so it wins if both flags are set; with neither flag,
				// the text is set to null.
				if (_leagueResult.m_promotion)
				{
					leagueChangeText = LanguageManager.GetStringForKey("league.end.promotion");
				}
				else if (_leagueResult.m_demotion)
				{
					leagueChangeText = LanguageManager.GetStringForKey("league.end.demotion");
				}
	
				if (leagueChangeText != null)
				{
					leagueChangeText = leagueChangeText.Replace("[LEAGUE]", league.NameLocalized);
				}
				
				m_textLeagueChange.text = leagueChangeText;
			}
			
			if (m_leagueDataDisplay != null)
			{
				m_leagueDataDisplay.SetLeagueData(league, null);
				// Only a demotion greys out the banner.
				if (_leagueResult.m_demotion)
				{
					m_leagueDataDisplay.DesaturateBanner();
				}
			}
			
			if (m_leagueResultDisplay != null)
			{
				m_leagueResultDisplay.SetLeagueResult( _leagueResult);				
			}
		}
	}
	
	public void Validate()
	{
		if (_leagueResult != null)
		{
			_leagueResult.SendCollectEventFrom(transform.position);
		}

		PopupSystem.ClosePopup(true);
	}
}
