/*
 * Holds the outcome of one battle: status, type, objective counts, rewards, league points and
 * unlocks. The full constructor computes rewards from the share of objectives held. When the local
 * user won outside a replay, it also applies unlocks to the current user and advances the current
 * campaign stage, which Cancel steps back again. The dictionary constructor and JSON() move
 * status, battle type, flee flag, reward price, league points, opponent name and master lock
 * through short keys. Unlock and objective fields are not written by JSON().
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class BattleResult
{
	/// <summary>
	/// JSON() writes with these keys and the dictionary constructor reads them back, so changing a
	/// value stops older saved data from being read.
	/// </summary>
	private static readonly string kFlee            = "f";
	private static readonly string kReward          = "r";
	private static readonly string kRewardPremium   = "rp";
	private static readonly string kRewardLeaguePoint = "lp";
	private static readonly string kStatus          = "s";
	private static readonly string kBattleType      = "b";
	private static readonly string kOpponentName    = "o";
	private static readonly string kRewardCurrency  = "c";
    private static readonly string kCampaignMasterLock  = "m";


    public BattleStatus m_status;
	public Price        m_rewardPrice;
    public int          m_rewardLeaguePoint;
	public BattleReward m_reward;
	public BattleType   m_battleType;
	public string       m_unlockBuilding;
	public UnitData     m_unlockUnit;
	public UnitData     m_unlockHero;
	public bool         m_unlockTurtle;
	public bool         m_unlockHeroShop;
	public int          m_controlPointsSecured;
	public int          m_controlPointsTotal;
	public int          m_activeUserLeaguePoints;
    public int          m_campaignMasterLock;
    public string       m_opponentName;
	public bool         m_flee;

	public BattleResult() {}

	/// <summary>
	/// The reward share divides owned by total objectives. For example, 2 of 3 gives about 0.667,
	/// while a total of 0 gives NaN or infinity.
	/// </summary>
	public BattleResult(BattleType p_battleType, BattleStatus p_status, bool p_active, int p_objectiveOwned, int p_objectiveTotal, bool p_flee = true)
	{
		if (Session.BattleCurrent != null)
		{
			m_opponentName = Session.BattleCurrent.GetName();
		}
		else
		{
			m_opponentName = string.Empty;
		}

		m_flee = p_flee;

		m_battleType = p_battleType;
		m_controlPointsSecured = p_objectiveOwned;
		m_controlPointsTotal = p_objectiveTotal;
		m_status = p_status;

		// Replays skip rewards, unlocks and campaign progress, so watching one does not change the
		// user's data.
		if (Session.State != UserState.WatchingReplay)
		{
			InitReward((float)p_objectiveOwned / (float)p_objectiveTotal);
			
			if (PlayerWin())
			{
				InitUnlock();
				UpdateCampaignCurrent();
			}
		}
	}

	public BattleResult(IDictionary p_dic)
	{
		// JSON() stores enums by name, and Enum.Parse also accepts numeric strings. A missing
		// status, battle type, reward or flee key makes the indexer return null, and ToString then
		// throws.
		m_status = (BattleStatus)(int)System.Enum.Parse(typeof(BattleStatus), p_dic[kStatus].ToString());
		m_battleType = (BattleType)(int)System.Enum.Parse(typeof(BattleType), p_dic[kBattleType].ToString());
		CurrencyType currency = CurrencyType.Freemium1;

		if (p_dic.Contains(kRewardCurrency))
		{
			currency = (CurrencyType)(int)System.Enum.Parse(typeof(CurrencyType), p_dic[kRewardCurrency].ToString());
		}

		m_rewardPrice = new Price(p_dic[kReward] as IDictionary);
		m_flee = bool.Parse(p_dic[kFlee].ToString());

		if (p_dic.Contains(kRewardLeaguePoint))
		{
			m_rewardLeaguePoint = int.Parse(p_dic[kRewardLeaguePoint].ToString());
		}

		if (p_dic.Contains(kOpponentName) && p_dic[kOpponentName] != null)
		{
			m_opponentName = p_dic[kOpponentName].ToString();
		}

        if (p_dic.Contains(kCampaignMasterLock) && p_dic[kCampaignMasterLock] != null)
        {
            m_campaignMasterLock = int.Parse(p_dic[kCampaignMasterLock].ToString());
        }
    }

	/// <summary>
	/// The local user wins when attacking (PlayingActive) with ActiveWin, or when defending or
	/// watching a replay with ActiveLose. A replay is therefore judged from the defending side.
	/// </summary>
	public bool PlayerWin()
	{
		return ((m_status == BattleStatus.ActiveWin && Session.State == UserState.PlayingActive) ||
				(m_status == BattleStatus.ActiveLose && (Session.State == UserState.PlayingPassive || Session.State == UserState.WatchingReplay)));
	}

	/// <summary>
	/// Conquest battles take their reward from ConquestRewardContent, flagged for PVE. Others ask
	/// the current battle. A null reward leaves the price and league points unset.
	/// </summary>
	private void InitReward(float p_objectivePercent)
	{
		if (Session.BattleCurrent != null)
		{
	        if (m_battleType == BattleType.ConquestPVE || m_battleType == BattleType.ConquestPVP)
	        {
	            m_reward = ConquestRewardContent.Reward(m_battleType == BattleType.ConquestPVE);
	        }
	        else
	        {
				m_reward = Session.BattleCurrent.GetReward();
			}
			
			if (m_reward != null)
			{
                m_rewardPrice = m_reward.ComputeRewardPrice(p_objectivePercent);
                m_rewardLeaguePoint = m_reward.ComputeRewardLeaguePoint(p_objectivePercent);
			}
		}
	}

	/// <summary>
	/// A unit or hero is recorded only when UnlockUnit returns true. An unlocked hero gets one more
	/// stock if it already has one. Otherwise it gets a stock of 1 and a single starting evolution
	/// entry.
	/// </summary>
	private void InitUnlock()
	{
		PVEStageData stageData = Session.PVEStageDataCurrent;
		
		if (stageData != null)
		{
			UnitData unlockUnit = stageData.m_unlockUnit;
			if (Session.UserCurrent.UnlockUnit(unlockUnit))
			{
				m_unlockUnit = unlockUnit;
			}
			
			UnitData unlockHero = stageData.m_unlockHero;
			if (Session.UserCurrent.UnlockUnit(unlockHero))
			{
				UnitStock stock = Roster.GetStock(unlockHero);
				if (stock != null)
				{
					stock.SetNumber(stock.Number + 1);
				}
				else
				{
					Session.UserCurrent.UnitRoster.SetStock(unlockHero, 1);
				
					if (unlockHero != null)
					{
						List<object> evolutions = new List<object> {new Dictionary<string, object> {
									{"name_key", "leadership_peasant_1"},
									{"completed_at", 0}
						}};
						
						UnitEvolutionsContainer.ParseUnitEvolutions(unlockHero, evolutions);
					}
				}

				m_unlockHero = unlockHero;
			}

			// Raises the turtle count on every non-replay win of such a stage.
			if (stageData.m_unlockTurtle)
			{
				Session.UserCurrent.NbTurtleUnlocked++;
				m_unlockTurtle = true;
			}

			if (stageData.m_unlockHeroShop)
			{
				m_unlockHeroShop = true;
			}
			
			if (!string.IsNullOrEmpty(stageData.m_unlockBuilding))
			{
				Session.UserCurrent.BuildingsUnlocked.Add(stageData.m_unlockBuilding);
				m_unlockBuilding = stageData.m_unlockBuilding;
			}
		}
	}

	/// <summary>
	/// A master lock level above zero is copied to the user before the campaign advances to the
	/// stage with the next ordering. If there is none, CampaignCurrent becomes null and
	/// CloudAnimation keeps its previous value.
	/// </summary>
	private void UpdateCampaignCurrent()
	{
		if (Session.BattleCurrent != null)
		{
			if (Session.BattleCurrent.GetBattleType() == BattleType.Campaign && Session.CampaignCurrent != null)
			{
				if (Session.CampaignCurrent.m_masterlockLevel > 0)
				{
					m_campaignMasterLock = Session.CampaignCurrent.m_masterlockLevel;
					Session.UserCurrent.MasterLockLevel = Session.CampaignCurrent.m_masterlockLevel;
				}

				Session.CampaignCurrent = CampaignStage.CampaignStageForIndex(Session.CampaignCurrent.m_ordering + 1);
				
				if (Session.CampaignCurrent != null)
				{
					WorldmapCampaign.CloudAnimation = true;
				}
			}
			else
			{
				WorldmapCampaign.CloudAnimation = false;
			}
		}
	}

	/// <summary>
	/// Steps back one ordering to undo UpdateCampaignCurrent. If that advance left CampaignCurrent
	/// null, nothing is restored.
	/// </summary>
	public void Cancel()
	{
		//Cancel campaign advancement if player win in campaign mode
		if (Session.State != UserState.WatchingReplay && PlayerWin() && m_battleType == BattleType.Campaign)
		{
			if (Session.CampaignCurrent != null)
			{
				Session.CampaignCurrent = CampaignStage.CampaignStageForIndex(Session.CampaignCurrent.m_ordering - 1);
				WorldmapCampaign.CloudAnimation = false;
			}
		}
	}

	/// <summary>
	/// Enums are written as names, matching the Enum.Parse calls in the dictionary constructor.
	/// </summary>
	public Dictionary<string, object> JSON()
	{
		return new Dictionary<string, object>
		{
			{kCampaignMasterLock,       m_campaignMasterLock},
			{kFlee,                     m_flee},
            {kReward,                   m_rewardPrice.JSON()},
			{kRewardLeaguePoint,        m_rewardLeaguePoint},
			{kStatus,                   m_status.ToString()},
			{kBattleType,               m_battleType.ToString()},
			{kOpponentName,             m_opponentName}
		};
	}
}
