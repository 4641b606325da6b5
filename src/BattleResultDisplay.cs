/*
 * Fills the end-of-battle screen from a BattleResult: a localized summary line, currency and
 * league counters, unlock panels and a banner chosen by who won. SetBattleResult first shows
 * counters for zero objectives. Each BattleResultObjectiveEvent then recomputes the reward for the
 * objectives counted so far and plays a scale animation on each counter that changes. Awake
 * subscribes before Start publishes BattleResultDisplayEvent. HandleEvent ignores objective events
 * until SetBattleResult has stored a result.
 */
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

/// <summary>
/// Carries no data and is published once from Start.
/// </summary>
public class BattleResultDisplayEvent {}

public class BattleResultDisplay : MonoBehaviour
{
	public Text m_info;
	public MultiResourcesDisplay m_resourcesDisplay;
	public GameObject m_league;
	public Text m_leagueValue;
	public GameObject m_unlock;
	public Text m_unlockText;
	public Image m_unlockImage;
	public GameObject m_unlockHero;
	public Text m_unlockHeroText;
	public Image m_unlockHeroImage;
	public RectTransform m_banner;
	public RectTransform m_backgroundActivePlayerWin;
	public RectTransform m_backgroundActiveOpponentWin;
	public RectTransform m_backgroundPassivePlayerWin;
	public RectTransform m_backgroundPassiveOpponentWin;
	public RectTransform m_backgroundSkullWin;

	private BattleResult _result;

	private void Awake()
	{
		NotificationSystem.Subscribe(this);
	}

	private void Start()
	{
		NotificationSystem.Publish(new BattleResultDisplayEvent());
	}

	public void SetBattleResult(BattleResult p_result)
	{
		_result = p_result;

		UpdateRewards();
		UpdateInfo();

		UpdateTitle();
	}

	/// <summary>
	/// A win picks the active or passive background by the local user's role. A loss in conquest
	/// PVE, raid PVE or campaign uses the skull background. Any other loss shows the opposing
	/// side's background. Each call instantiates another copy under m_banner.
	/// </summary>
	private void UpdateTitle()
	{
		RectTransform background = null;

		if (_result.PlayerWin())
		{
			if (m_banner != null)
			{
				if (Session.State == UserState.PlayingActive)
				{
					background = m_backgroundActivePlayerWin;
				}
				else
				{
					background = m_backgroundPassivePlayerWin;
				}
			}
		}
		else if (m_banner != null)
		{
			if (_result.m_battleType == BattleType.ConquestPVE || _result.m_battleType == BattleType.RaidPVE || _result.m_battleType == BattleType.Campaign)
			{
				background = m_backgroundSkullWin;
			}
			else if (Session.State == UserState.PlayingActive)
			{
				// The local user attacked and lost, so the passive side is shown as the winner.
				background = m_backgroundPassiveOpponentWin;
			}
			else
			{
				background = m_backgroundActiveOpponentWin;
			}
		}

		if (background != null)
		{
			RectTransform banner = Instantiate(background);
			banner.SetParent(m_banner, false);
			banner.anchoredPosition = Vector3.zero;
			banner.localScale = new Vector3(1f, 1f, 1f);
		}
	}

	/// <summary>
	/// m_index is zero-based. For example, index 0 of 3 control points gives a share of 1/3, and
	/// index 2 gives 1.
	/// </summary>
	public void HandleEvent(BattleResultObjectiveEvent p_event)
	{
        if (_result != null && _result.m_reward != null)
        {
            float percentObjective = (float)(p_event.m_index + 1) / _result.m_controlPointsTotal;
            Price reward = _result.m_reward.ComputeRewardPrice(percentObjective);
            UpdateReward(reward);
            // The league counter shows the reward for this share plus the user's existing points.
            UpdateLeaguePoint((_result.m_reward.ComputeRewardLeaguePoint(percentObjective)) + _result.m_activeUserLeaguePoints);
        }
	}

    private void UpdateReward(Price p_reward)
    {
        if (m_resourcesDisplay != null)
		{
			// Currencies whose shown value differs from the new one replay their ScaleUp state at
			// once, with a zero crossfade, before the whole price is replaced.
			for (int i = 0; i < p_reward.m_values.Count; i++)
			{
				Money money = p_reward.m_values[i];
				if (money.m_value != m_resourcesDisplay.m_price.Value(money.m_currency))
				{
					PriceContainer container = m_resourcesDisplay.m_priceContainers.Find(p => p.m_money.m_currency == money.m_currency);
					if (container != null)
					{
						Animator animator = container.GetComponent<Animator>();
						
						if (animator != null)
						{
							animator.CrossFade("ScaleUp", 0);
						}
					}
				}
			}
			
            m_resourcesDisplay.SetPrice(p_reward, false);
		}
    }

    private void UpdateLeaguePoint(int p_leaguePoint)
    {
        if (m_league != null && p_leaguePoint.ToString() != m_leagueValue.text)
        {
            m_league.GetComponent<Animator>().CrossFade("ScaleUp", 0);
            m_leagueValue.text = Utils.GroupNumberSeparated(p_leaguePoint);
            // Negative totals are shown in red.
            m_leagueValue.color = p_leaguePoint >= 0 ? Color.white : Color.red;
        }
    }

    /// <summary>
    /// Clears the price display and sets the league text to 0 so that the first objective event
    /// animates from there.
    /// </summary>
    private void UpdateRewards()
	{
		if (m_resourcesDisplay != null)
		{
            m_resourcesDisplay.SetPrice(new Price(), false);
		}

		if (m_league != null)
		{
			if (m_leagueValue != null)
			{
				m_leagueValue.text = "0";
			}
			int league_point = _result.m_rewardLeaguePoint + _result.m_activeUserLeaguePoints;
			// The league panel is hidden when the final total is zero.
			if (league_point != 0)
			{
				m_league.SetActive(true);
				// With a reward, the starting display is the reward at 0% objectives plus the user's
				// points, not the final total; without one it is the final total.
				UpdateLeaguePoint(_result.m_reward != null ? _result.m_reward.ComputeRewardLeaguePoint(0) + _result.m_activeUserLeaguePoints : league_point);
			}
			else
			{
				m_league.SetActive(false);
			}
		}

		// At most one unlock is shown, in this order: unit, turtle, hero shop, building. The hero
		// panel below is independent of it.
		if (m_unlock != null)
		{
			m_unlock.SetActive(false);
			
			if (_result.m_unlockUnit != null)
			{
				if (m_unlockText != null)
				{
					string unit = LanguageManager.GetStringForKey(_result.m_unlockUnit.m_pluralNameKey);
					m_unlockText.text = LanguageManager.GetStringForKey("battleresult.unlockunit").Replace("[UNIT]", unit);
				}
				
				if (m_unlockImage != null)
				{
					m_unlockImage.sprite = _result.m_unlockUnit.m_imageFull;
				}
				
				m_unlock.SetActive(true);
			}
			else if (_result.m_unlockTurtle)
			{
				if (m_unlockText != null)
				{
					m_unlockText.text = LanguageManager.GetStringForKey("battleresult.unlockturtle");
				}
				
				if (m_unlockImage != null)
				{
					m_unlockImage.sprite = Session.Data.m_turtleIcon;
				}
				
				m_unlock.SetActive(true);
			}
			else if (_result.m_unlockHeroShop)
			{
				if (m_unlockText != null)
				{
					m_unlockText.text = LanguageManager.GetStringForKey("battleresult.unlockheroshop");
				}
				
				if (m_unlockImage != null)
				{
					m_unlockImage.sprite = Session.Data.m_heroShopIcon;
				}
				
				m_unlock.SetActive(true);
			}
			else if (!string.IsNullOrEmpty(_result.m_unlockBuilding))
			{
				if (m_unlockText != null)
				{
					// The text key uses the lowercased building name, while the sprite key keeps
					// its original case.
					m_unlockText.text = LanguageManager.GetStringForKey("battleresult.unlock." + _result.m_unlockBuilding.ToLower());
				}
				
				if (m_unlockImage != null)
				{
					m_unlockImage.sprite = SpriteCollection.Get("unlock.building." + _result.m_unlockBuilding);
				}
				
				m_unlock.SetActive(true);
			}
		}

		if (m_unlockHero != null)
		{
			m_unlockHero.SetActive(false);
			
			if (_result.m_unlockHero != null)
			{
				if (m_unlockHeroText != null)
				{
					string hero = _result.m_unlockHero.LocalizedName;
					m_unlockHeroText.text = LanguageManager.GetStringForKey("battleresult.unlockhero").Replace("[UNIT]", hero);
				}
				
				if (m_unlockHeroImage != null)
				{
					m_unlockHeroImage.sprite = _result.m_unlockHero.m_iconHead;
				}
				
				m_unlockHero.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Builds the text key from parts. For example, a campaign defeat gives
	/// battleresult.campaign.defeat.skulls, and a fled replay won by the defending side gives
	/// battleresult.flee. The skulls suffix is added in both branches.
	/// </summary>
	private void UpdateInfo()
	{
		if (m_info != null)
		{
			string player = string.Empty;

			string s = "battleresult";

			bool playerWin = _result.PlayerWin();

			if (Session.State == UserState.WatchingReplay && _result.m_flee && playerWin)
			{
				s += ".flee";
			}
			else
			{
				if (Session.State == UserState.WatchingReplay)
				{
					s += ".replay";
				}
				
				if (_result.m_battleType == BattleType.ConquestPVP || _result.m_battleType == BattleType.ConquestPVE)
				{
					s += ".conquest";
				}
				else if (_result.m_battleType == BattleType.Campaign)
				{
					s += ".campaign";
				}
				else
				{
					s += ".raid";
				}

				if (playerWin)
				{
					s += ".victory";
				}
				else
				{
					s += ".defeat";
				}
			}
			
			if (_result.m_battleType == BattleType.Campaign || _result.m_battleType == BattleType.RaidPVE || _result.m_battleType == BattleType.ConquestPVE)
			{
				s += ".skulls";
				player = LanguageManager.GetStringForKey("outpost.skulls");
			}
			else if (Session.State == UserState.WatchingReplay && Session.ReplayCurrent != null)
			{
				player = Session.ReplayCurrent.m_userActiveName;
			}
			else
			{
				player = _result.m_opponentName;
			}
			
			string number = string.Empty;

			// The replay number is filled only while watching a replay, which reads
			// Session.ReplayCurrent.
			if (Session.State == UserState.WatchingReplay)
			{
				number = Session.ReplayCurrent.Number;
			}

			// Replaces the map, player and number placeholders. The number is empty outside
			// replays.
			m_info.text = LanguageManager.GetStringForKey(s).Replace("[MAP]", LanguageManager.GetStringForKey(Session.MapCurrent.m_nameKey)).Replace("[PLAYER1]", player).Replace("[NUMBER]", number);
		}
	}

	public void Close()
	{
		// Destroys the whole screen object, not only this component.
		Destroy(gameObject);
	}
}
