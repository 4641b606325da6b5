/*
 * Fills a battle confirmation popup from an IBattle. SetBattle stores the battle, its type and its
 * tax, then rebuilds the whole display. The masterlock, tax and requirement passes run first,
 * because the requirement results live in two fields that the reward, production and unlock cells
 * read afterwards. For campaign stages, squad heroes and roster troops are checked against the
 * stage's level and count rules, and failing units appear as icons under m_requirementRoot.
 * OpenCamp and ShowHint read the same state to send the player to the camp or show a hint.
 */
using UnityEngine;
using EVDENIX.Unity;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class ConfirmBattleDisplay : MonoBehaviour {
	public  Image				m_background;
	public	Sprite				m_backgroundPVE;
	public	Sprite				m_backgroundPVP;

	public	Text				m_title;

	// Masterlock
	public GameObject			m_unlockMasterLockLabel;
	public GameObject			m_unlockMasterLockHeroes;
	public Text					m_unlockMasterLockHeroesLabel;
	public GameObject			m_unlockMasterLockCamps;
	public Text					m_unlockMasterLockCampsLabel;

	public	GameObject			m_cellReward;
	public	GameObject			m_cellUnlock;
	public	GameObject			m_cellUnlockHero;
	public	GameObject			m_cellConquestMine;
	public	GameObject			m_cellLeaguePoint;
	public	GameObject			m_space;

	public	GameObject			m_cellRequirement;
	public	GameObject			m_cellButton;
	public	RectTransform		m_multiResourcesContainer;

	public	Transform			m_requirementRoot;
	public	GameObject			m_requirementPrefab;

	public	Text				m_requirementText;
	public	Image				m_requirementIcon;
	
	public	Sprite				m_heroRequirementIcon;
	public	Sprite				m_troopRequirementIcon;

	public	Image				m_conquestMineIcon;
	public	Text				m_conquestMine;
	public	Text				m_leaguePoint;
	public	MultiResourcesDisplay	m_productionMultiResources;
	
	public	Image				m_unlockImage;
	public	Text				m_unlockText;
	public	Image				m_unlockHeroImage;
	public	Text				m_unlockHeroText;

	/// <summary>
	/// Set by SetBattle; for campaign types every pass casts it to CampaignStage.
	/// </summary>
	IBattle						_battle					= null;
	Price 						_battleTax				= null;
	BattleType					_battleType				= BattleType.Campaign;
	/// <summary>
	/// When set, both requirements count as met, the launch button stays hidden and ShowHint shows
	/// its toaster.
	/// </summary>
	bool						_nextBossBattle			= false;
	MultiResourcesDisplay		_multiResourcesDisplay	= null;

	/// <summary>
	/// Results of the last UpdateRequirements run, read by the reward, production and unlock cells
	/// and by OpenCamp.
	/// </summary>
	bool						_requirementTroopFilled	= false;
	bool						_requirementHeroFilled	= false;

	/// <summary>
	/// Without a container no tax display is created, so UpdateTaxe does nothing and the tax
	/// visibility step is skipped.
	/// </summary>
	void Awake ()
	{
		if(m_multiResourcesContainer != null)
			_multiResourcesDisplay = MultiResourcesDisplay.AddDisplayTo(m_multiResourcesContainer, "MultiResourcesDisplayTaxes");
	}

	public void SetBattle(IBattle p_battle)
	{
		_battle = p_battle;
		_battleType = _battle.GetBattleType();
		// A campaign battle other than the current campaign stage is treated as the next boss
		// battle.
		if (_battleType == BattleType.Campaign && (_battle as CampaignStage) != Session.CampaignCurrent)
		{
			_nextBossBattle = true;
		}
		_battleTax = _battle.GetBattleTax();
		UpdateDisplay();
	}

	/// <summary>
	/// A null tax or a missing display leaves the tax display unchanged.
	/// </summary>
	void UpdateTaxe()
	{
		if (_battleTax != null && _multiResourcesDisplay != null)
			_multiResourcesDisplay.SetPrice(_battleTax, true, true);
	}

	void UpdateMasterlockUnlock()
	{
		// A battle that is not a CampaignStage counts as masterlock level 0, which hides all three
		// masterlock objects; at level 3 both labels get [L] replaced by 3.
		CampaignStage p_campaignStage = _battle as CampaignStage;
		int p_current = 0;
		if (p_campaignStage != null)
			p_current = p_campaignStage.m_masterlockLevel;

		bool p_view = (p_current > 0);

		if (m_unlockMasterLockLabel != null)
			m_unlockMasterLockLabel.SetActive(p_view);
		if (m_unlockMasterLockHeroes != null)
			m_unlockMasterLockHeroes.SetActive(p_view);
		if (m_unlockMasterLockCamps != null)
			m_unlockMasterLockCamps.SetActive(p_view);
		if (p_view == true)
		{
			if (m_unlockMasterLockHeroesLabel != null)
				m_unlockMasterLockHeroesLabel.text = LanguageManager.GetStringForKey("unlock.HeroML").Replace("[L]", p_current.ToString());
			if (m_unlockMasterLockCampsLabel != null)
				m_unlockMasterLockCampsLabel.text = LanguageManager.GetStringForKey("unlock.CampML").Replace("[L]", p_current.ToString());
		}
	}

	/// <summary>
	/// The troop check runs before the hero check, so when both fail the hero pass, which clears
	/// and refills the same icon root and text, is what stays on screen. The launch button needs
	/// both checks met and no next boss battle; the requirement cell shows when either check fails.
	/// </summary>
	void UpdateRequirements()
	{
		bool p_isCampaign = true;
		// If it's war boss, no more comparison, it's just a progress
		if(_nextBossBattle == true)
		{
			_requirementTroopFilled = true;
			_requirementHeroFilled = true;
		}
		else
		{
			_requirementTroopFilled = ComputeRequirement(false);
			_requirementHeroFilled = ComputeRequirement(true);
		}

		m_cellButton.SetActive(_requirementTroopFilled && _requirementHeroFilled && _nextBossBattle == false);
		m_cellRequirement.SetActive(_requirementTroopFilled == false || _requirementHeroFilled == false);

		if(m_multiResourcesContainer != null)
		{		
			// Tax shows only while the requirement cell is hidden and the tax reports a value.
			bool p_taxVisibility = m_cellRequirement.activeSelf == false && _battleTax.HasValue() == p_isCampaign;
			m_multiResourcesContainer.gameObject.SetActive(p_taxVisibility);
		}
	}

	public void ShowHint()
	{
		if (_nextBossBattle)
		{
			Tutorial.DisplayInfo("battlepopup.kingProgToaster", true, null, true, false);
		}
	}

	/// <summary>
	/// Does nothing until the tutorial is done; an unmet hero requirement flags the tent, any other
	/// case flags the forge, and the flag is set before the camp loads.
	/// </summary>
	public void OpenCamp()
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			if(_requirementHeroFilled == false)
				Session.UserCurrent.ShouldOpenTent = true;
			else
				Session.UserCurrent.ShouldOpenForge = true;
			Session.LoadUserCamp();
		}
	}

	/// <summary>
	/// Non-campaign battles always pass. Heroes come from the squads and troops from roster stocks
	/// not marked as heroes. Example: three heroes needed at level 10, with squad heroes at 12, 10
	/// and 8, counts 2, fails, and shows three icons with the level-8 one marked invalid.
	/// </summary>
	bool ComputeRequirement(bool p_hero)
	{
		bool p_done = true;

		if(_battleType == BattleType.Campaign)
		{
			CampaignStage stage = _battle as CampaignStage;
			int p_unitLevelRequired = stage.m_requirementTroopLevel;
			int p_unitsRequired = stage.m_requirementTroopNumber;
			if(p_hero == true)
			{
				p_unitLevelRequired = stage.m_requirementHeroLevel;
				p_unitsRequired = stage.m_requirementHeroNumber;
			}
			List <UnitData> p_units = new List<UnitData>();
			int p_filterCpt = 0;

			// Prefill list with squads
			if(p_hero == true)
			{
				for(int i=0; i<Session.UserArmy.m_squads.Count; i++)
				{
					Squad p_squad = Session.UserArmy.m_squads[i];
					if(p_squad.m_hero != null)
						p_units.Add(p_squad.m_hero);
				}
			}
			// Or get units/heroes from roaster
			else
			{			
				for(int i=0; i<Session.UserCurrent.UnitRoster.Stocks.Count; i++)
				{
					UnitStock p_stock = Session.UserCurrent.UnitRoster.Stocks[i];
					if(p_stock.UnitData.m_isHero == p_hero)
						p_units.Add(p_stock.UnitData);
				}
			}			

			// Check if there are hero/troop with level required
			for(int i=0; i<p_units.Count; i++)
			{
				UnitData p_unit = p_units[i];
				int p_unitLevel = p_unit.GetUnitLevel ();
				if(p_unitLevel >= p_unitLevelRequired)
					p_filterCpt++;
			}

			// Sort by level
			p_units.Sort(delegate(UnitData p_unitA, UnitData p_unitB)
			{
			    return p_unitB.GetUnitLevel().CompareTo(p_unitA.GetUnitLevel());
			});

			// Just take 6 first
			if(p_units.Count > 6)
				p_units = p_units.GetRange(0, 6);
			
			p_done = p_filterCpt >= p_unitsRequired;

			// Fill requirement if need be
			if(p_done == false)
			{
				// Remove icons from a previous fill
				foreach(Transform p_child in m_requirementRoot)
					GameObject.Destroy(p_child.gameObject);

				// Instanciate hero icon and put if valid or not
				for(int i=0; i<p_units.Count; i++)
				{
					UnitData p_unit = p_units[i];
					GameObject p_heroGo = GameObject.Instantiate(m_requirementPrefab) as GameObject;
					p_heroGo.GetComponent<HeroRequirement>().SetHero(p_unit, p_unitLevelRequired, false);
					p_heroGo.transform.SetParent(m_requirementRoot, false);
				}
				
				// Fill texts
				if(m_requirementText != null)
				{
					// The key ends with the required count, so each count needs its own string;
					// [1] becomes the required level.
					if(p_hero == true)
						m_requirementText.text = LanguageManager.GetStringForKey("battlepopup.condition.hero.details"+p_unitsRequired).Replace("[1]", p_unitLevelRequired.ToString());
					else
						m_requirementText.text = LanguageManager.GetStringForKey("battlepopup.condition.troop.details"+p_unitsRequired).Replace("[1]", p_unitLevelRequired.ToString());
				}
				if(m_requirementIcon != null)
				{
					if(p_hero == true)
						m_requirementIcon.sprite = m_heroRequirementIcon;
					else
						m_requirementIcon.sprite = m_troopRequirementIcon;
				}
			}
		}

		return p_done;
	}

	/// <summary>
	/// The three update passes run first so the requirement flags are current before the cells
	/// below read them.
	/// </summary>
	void UpdateDisplay()
	{
		bool p_requirementValidation = true;

		UpdateMasterlockUnlock();
		UpdateTaxe();
		UpdateRequirements();

		if (_battle != null)
		{
			if(m_background != null)
			{
				// Campaign, conquest PVE and raid PVE get the PVE sprite; every other type gets
				// the PVP sprite.
				if(_battleType == BattleType.Campaign || _battleType == BattleType.ConquestPVE || _battleType == BattleType.RaidPVE)
					m_background.sprite = m_backgroundPVE;
				else
					m_background.sprite = m_backgroundPVP;
			}

			int p_leaguePoints = 0;
			if(_battleType == BattleType.Campaign)
			{     
				BattleReward battleReward = null;
				// Until the tutorial is done, the fixed tutorial reward from Session.Data is shown
				// instead of the stage's own reward.
				if (Session.UserCurrent.TutoState == TutorialState.Done)
				{
					battleReward = _battle.GetReward();
				}
				else
				{
					battleReward = new BattleReward(Session.Data.m_tutorialFakeReward);
				}
				if (battleReward != null)
				{
					// The same 0.5 factor is passed for resources and league points; the reward
					// cell shows only when both requirements are met.
					Price battlePrice = battleReward.ComputeRewardPrice(0.5f);
					m_productionMultiResources.SetPrice(battlePrice, false, false);
					p_leaguePoints = battleReward.ComputeRewardLeaguePoint(0.5f);
					m_cellReward.SetActive(_requirementTroopFilled && _requirementHeroFilled);
				}
				else
				{
					m_productionMultiResources.SetPrice(null, true, false);
					m_cellReward.SetActive(false);
				}
				m_cellConquestMine.SetActive(false);
				m_cellLeaguePoint.SetActive(_requirementTroopFilled && _requirementHeroFilled && p_leaguePoints > 0);

				CampaignStage p_stage =  _battle as CampaignStage;
				
				m_title.text = LanguageManager.GetStringForKey("worldmap.campaign").
					Replace("[N]", p_stage.m_ordering.ToString());
			}
			else if(_battleType == BattleType.ConquestPVE || _battleType == BattleType.ConquestPVP)
			{
				// The resource shown is the mine's current production rate truncated to int, not a
				// battle reward, and its label is switched to the per-hour format below.
				Outpost p_outpost = (Outpost)_battle;	
				p_leaguePoints = 0;
				BattleReward p_reward = ConquestRewardContent.Reward(_battleType == BattleType.ConquestPVE);
				if (p_reward != null)
				{
					p_leaguePoints = p_reward.ComputeRewardLeaguePoint(0.5f);
				}

				int	p_prod	= (int)p_outpost.Mine.EvolutionCurrent.m_productionRate;
				m_productionMultiResources.SetPrice(new Price (p_outpost.Mine.Data.m_currency, p_prod), false, false);

				m_cellReward.SetActive(true);
				m_cellConquestMine.SetActive(true);
				m_cellLeaguePoint.SetActive(p_leaguePoints > 0);

				// The lower-cased currency name builds both the mine sprite key and the label key.
				string	p_keyCurrency			= p_outpost.Mine.Data.m_currency.ToString().ToLower();
				m_conquestMineIcon.sprite		= SpriteCollection.Get("unlock.building.mine."+p_keyCurrency);
				m_conquestMine.text				= LanguageManager.GetStringForKey("mine."+p_keyCurrency);
				m_title.text					= LanguageManager.GetStringForKey("battlepopup.conquest");
			}
			else
			{
				// Raids and any other type take resources and league points from the battle's own
				// reward.
				Price battlePrice = _battle.GetReward().ComputeRewardPrice(0.5f);
				m_productionMultiResources.SetPrice(battlePrice, false, false);
				p_leaguePoints = _battle.GetReward().ComputeRewardLeaguePoint(0.5f);
				m_cellConquestMine.SetActive(false);
				m_cellLeaguePoint.SetActive(p_leaguePoints > 0);

				if(_battleType == BattleType.RaidPVE)
					m_title.text = LanguageManager.GetStringForKey("battlepopup.raidpve");
				else
					m_title.text = LanguageManager.GetStringForKey("battlepopup.raid");
			}
			m_leaguePoint.text = Utils.GroupNumberSeparated(p_leaguePoints);

			if(_battleType == BattleType.ConquestPVE || _battleType == BattleType.ConquestPVP)
			{
				m_productionMultiResources.SetLocalizationKey("production.hour.short", "[1]");
			}

			// Because == binds tighter than &&, this reads as hero filled and troop filled equal
			// to true, so production shows only when both are met.
			m_productionMultiResources.gameObject.SetActive(_requirementHeroFilled && _requirementTroopFilled == p_requirementValidation);

			UpdateUnlock();

			m_space.SetActive(m_cellReward.activeSelf || m_cellConquestMine.activeSelf);
		}
	}

	/// <summary>
	/// Only a campaign stage with both requirements met shows an unlock. The first match wins, in
	/// this order: a unit the user has not unlocked, the turtle, the hero shop, a hero, then a
	/// building. A hero uses its own cell with its head icon, while the others share m_cellUnlock.
	/// A stage without Data leaves both cells as they were.
	/// </summary>
	private void UpdateUnlock()
	{
		if (_battle != null && _battle.GetBattleType() == BattleType.Campaign && _requirementTroopFilled && _requirementHeroFilled)
		{
			CampaignStage p_stage = _battle as CampaignStage;

			if (p_stage.Data != null)
			{
				if (p_stage.Data.m_unlockUnit != null && Session.UserCurrent.m_unlockedUnits.Contains(p_stage.Data.m_unlockUnit) == false)
				{
					//it's a unit!
					m_unlockImage.sprite = p_stage.Data.m_unlockUnit.m_imageFull;
					m_unlockText.text = LanguageManager.GetStringForKey("unlock.unit").Replace("[UNIT]",LanguageManager.GetStringForKey(p_stage.Data.m_unlockUnit.m_pluralNameKey));
					m_cellUnlock.SetActive (true);
					m_cellUnlockHero.SetActive (false);
				}
				else if (p_stage.Data.m_unlockTurtle == true)
				{
					m_unlockImage.sprite = Session.Data.m_turtleIcon;
					m_unlockText.text = LanguageManager.GetStringForKey("unlock.turtle");
					m_cellUnlock.SetActive (true);
					m_cellUnlockHero.SetActive (false);
				}
				else if (p_stage.Data.m_unlockHeroShop == true)
				{
					m_unlockImage.sprite = Session.Data.m_heroShopIcon;
					m_unlockText.text = LanguageManager.GetStringForKey("unlock.heroshop");
					m_cellUnlock.SetActive (true);
					m_cellUnlockHero.SetActive (false);
				}
				else if (p_stage.Data.m_unlockHero != null)
				{
					string p_name = p_stage.Data.m_unlockHero.LocalizedName;
					m_unlockHeroImage.sprite = p_stage.Data.m_unlockHero.m_iconHead;
					m_unlockHeroText.text = LanguageManager.GetStringForKey("unlock.hero").
														Replace("[UNIT]", p_name);
					m_cellUnlock.SetActive (false);
					m_cellUnlockHero.SetActive (true);
				}
				else if (string.IsNullOrEmpty(p_stage.Data.m_unlockBuilding) == false)
				{
					// The text key uses the lower-cased building name; the sprite key uses the
					// name as stored.
					string p_building = LanguageManager.GetStringForKey(p_stage.Data.m_unlockBuilding.ToLower());
					m_unlockImage.sprite = SpriteCollection.Get("unlock.building."+p_stage.Data.m_unlockBuilding);
					m_unlockText.text = LanguageManager.GetStringForKey("unlock.building").
															Replace("[BUILDING]", p_building);
					m_cellUnlock.SetActive (true);
					m_cellUnlockHero.SetActive (false);
				}				
				else
				{
					m_cellUnlock.SetActive(false);
					m_cellUnlockHero.SetActive (false);
				}
			}
		}
		else
		{
			m_cellUnlock.SetActive (false);
			m_cellUnlockHero.SetActive (false);
		}
	}
}
