/*
 * Drives the upgrade buttons for either a building or a unit evolution: the buy button, the
 * acceleration button with its timer and premium price, the level and master lock panels, the
 * max-level panel and a tutorial arrow. A caller binds a target with UpdateWithBuilding or
 * UpdateWithUnitEvolution, which stores it and sets every widget's visibility through UpdateInfo.
 * After that, Unity's per-frame Update keeps the timer and acceleration price current from
 * whichever target is stored. The Buy method raises m_buyEvent, and an acceleration price of zero
 * raises m_accelerationEnd. Once a hero or building upgrade event arrives through
 * NotificationSystem, the tutorial arrow stays hidden for the rest of this instance's life.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

public class EvolutionButtonsDisplay : MonoBehaviour
{
	public RectTransform m_multiResourcesContainer;
	public GameObject m_buyButton;
	public Text m_buyButtonText;
	public Text m_buyButtonDurationText;
	public GameObject m_accelerateButton;
	public Text m_accelerateTimeText;
	public Text m_acceleratePriceText;
	public GameObject m_levelLockDisplay;
	public Text m_lockText;
	public GameObject m_masterLockDisplay;
	public Text m_masterLockText;
	public GameObject m_maxLevelReachedDisplay;
	public GameObject m_tutorialArrow;

	public event Action m_buyEvent;
	public event Action m_accelerationEnd;

	/// <summary>
	/// Created once in Awake, and only when m_multiResourcesContainer is assigned, so later code
	/// null-checks it.
	/// </summary>
	private MultiResourcesDisplay _multiResourcesDisplay;

	private UnitEvolution _unitEvolution;
	private Building _building;

	/// <summary>
	/// Latched to true by either HandleEvent overload and never reset, so UpdateTutorialArrow keeps
	/// the arrow off from then on.
	/// </summary>
	private bool _hideTutorialArrow = false;

	/// <summary>
	/// Loads the "EvolutionButtonsDisplay" prefab from Resources and parents it with
	/// worldPositionStays false, so it keeps its prefab layout and sits on its anchor.
	/// </summary>
	public static EvolutionButtonsDisplay AddDisplayTo(RectTransform p_parent)
	{
		var ressource = Resources.Load<EvolutionButtonsDisplay>("EvolutionButtonsDisplay");
		var instance = Instantiate(ressource);
		var rt = instance.GetComponent<RectTransform>();
		rt.SetParent(p_parent, false);
		rt.anchoredPosition = Vector2.zero;
		return instance;
	}

	public void Awake()
	{
		// Registers this instance with NotificationSystem; the two HandleEvent overloads below
		// take the upgrade events.
		NotificationSystem.Subscribe(this);
		if (m_multiResourcesContainer != null) {
			_multiResourcesDisplay = MultiResourcesDisplay.AddDisplayTo(m_multiResourcesContainer, "MultiResourcesDisplay");
		}
	}

	public void HandleEvent(HeroUpgradeEvent p_event)
	{
		if (m_tutorialArrow != null)
		{
			_hideTutorialArrow = true;
			m_tutorialArrow.SetActive(false);
		}
	}

	public void HandleEvent(BuildingUpgradeEvent p_event)
	{
		if(m_tutorialArrow != null)
		{
			_hideTutorialArrow = true;
			m_tutorialArrow.SetActive(false);
		}
	}

	/// <summary>
	/// When both targets are set, the unit evolution is used for the timer and the building is
	/// ignored.
	/// </summary>
	private void Update()
	{
		if (_unitEvolution != null)
			UpdateTime(_unitEvolution.Upgrading, _unitEvolution.UpgradeTimeLeft, _unitEvolution.NextEvolution != null ? _unitEvolution.NextEvolution.m_upgrade : null);
		else if (_building != null)
			UpdateTime(_building.InConstruction, _building.BuldingTimeLeft, _building.EvolutionNext != null ? _building.EvolutionNext.m_upgrade : null);
	}

	public void UpdateWithBuilding(Building p_building)
	{
		_building = p_building;

		if (p_building != null)
		{
			// The buy button needs an unlocked building that has a next evolution and is not under
			// construction.
			bool showBuyButton = _building.Locked == false && p_building.EvolutionNext != null && p_building.InConstruction == false;
			Upgrade upgrade = null;
			if (p_building.EvolutionNext != null)
			{
				upgrade = p_building.EvolutionNext.m_upgrade;
			}
			// Passed to UpdateInfo as p_hasBought: for a building, "bought" means it has a current
			// evolution, so one with a current evolution and no next shows the max-level panel.
			var pDisplayPrice = p_building.EvolutionCurrent != null;

			// Refreshes the timer and price texts first, so they are current before UpdateInfo
			// switches panels on.
			Update();
			UpdateInfo(showBuyButton, _building.Locked, _building.MasterLockedString, p_building.InConstruction, pDisplayPrice, upgrade);
		}
		else
		{
			HideAll();
		}
	}

	public void UpdateWithUnitEvolution(UnitEvolution p_unitEvolution)
	{
		_unitEvolution = p_unitEvolution;

		if (p_unitEvolution != null)
		{
			bool showBuyButton = p_unitEvolution.Locked == false && p_unitEvolution.NextEvolution != null && p_unitEvolution.Upgrading == false;
			Upgrade upgrade = null;
			if (p_unitEvolution.NextEvolution != null)
			{
				upgrade = p_unitEvolution.NextEvolution.m_upgrade;
			}

			Update();
			// For a unit evolution, p_hasBought comes from UserBought instead of a current
			// evolution.
			UpdateInfo(showBuyButton, p_unitEvolution.Locked, p_unitEvolution.LockedString, p_unitEvolution.Upgrading, p_unitEvolution.UserBought, upgrade);
		}
		else
		{
			HideAll();
		}
	}

	/// <summary>
	/// The timer text is filled only while upgrading and cleared otherwise; the price text also
	/// needs an upgrade to compute from.
	/// </summary>
	private void UpdateTime(bool p_upgrading, double p_timeLeft, Upgrade p_upgrade)
	{
		if (m_accelerateTimeText != null)
		{
			if (p_upgrading)
			{
				m_accelerateTimeText.text = TimerDisplay.StringForTime(p_timeLeft, false);
			}
			else
			{
				m_accelerateTimeText.text = string.Empty;
			}
		}

		if (m_acceleratePriceText != null)
		{
			if (p_upgrading && p_upgrade != null)
			{
				// The remaining time is truncated to whole seconds before pricing, so 90.7 s left
				// is priced as 90 against the upgrade's full m_duration.
				int price = EconomyContent.GetPremiumPriceForTime((int) p_timeLeft, p_upgrade.m_duration);
				m_acceleratePriceText.text = price.ToString();
				// Raised on each call that computes a price of 0 while upgrading, which includes
				// every frame through Update.
				if (price == 0 && m_accelerationEnd != null)
				{
					m_accelerationEnd();
				}
			}
			else
			{
				m_acceleratePriceText.text = string.Empty;
			}
		}
	}

	private void UpdateInfo(bool showBuyButton, bool p_locked, string p_lockedString, bool p_upgrading, bool p_hasBought, Upgrade p_upgrade)
	{
		if (m_buyButton != null)
		{
			m_buyButton.SetActive(showBuyButton && p_locked == false);
		}

		if (m_multiResourcesContainer != null)
		{
			// The price shows whenever a next upgrade exists and nothing is in progress, even
			// while the target is locked.
			bool showPrice = p_upgrading == false && p_upgrade != null;
			m_multiResourcesContainer.gameObject.SetActive(showPrice);
		}

		if (_multiResourcesDisplay != null && p_upgrade != null)
		{
			_multiResourcesDisplay.SetPrice(p_upgrade.m_price, true, false);
		}

		// Buildings keep the "campupgrade.validate" key and an empty name; unit evolutions switch
		// to the hero or troop key, filled with the singular or plural name. "[1]" becomes the
		// upgrade level.
		if (m_buyButtonText != null && showBuyButton && p_locked == false)
		{
			string level = p_upgrade.m_level.ToString();

			string textKey = "campupgrade.validate";
			string troopOrHeroName = string.Empty;

			if (_unitEvolution != null)
			{
				UnitData unitData = _unitEvolution.UnitData;

				if (unitData.m_isHero)
				{
					textKey = "upgrade.upgradeHero";
					troopOrHeroName = LanguageManager.GetStringForKey(unitData.m_nameKey);
				}
				else
				{
					textKey = "upgrade.upgradeTroop";
					troopOrHeroName = LanguageManager.GetStringForKey(unitData.m_pluralNameKey);
				}
			}

			m_buyButtonText.enabled = true;
			m_buyButtonText.text = LanguageManager.GetStringForKey(textKey).Replace("[1]", level).Replace("[TROOPS_NAME]", troopOrHeroName).Replace("[HERO_NAME]", troopOrHeroName);
		}
		
		// Only written, never cleared, so the last duration stays in the text while an upgrade
		// runs.
		if (m_buyButtonDurationText != null && p_upgrade != null && p_upgrading == false)
		{
			m_buyButtonDurationText.text = TimerDisplay.StringForTime(p_upgrade.m_duration, true);
		}
		if (m_accelerateButton != null)
		{
			m_accelerateButton.SetActive(p_upgrading == true);
		}

		if (m_levelLockDisplay != null)
		{
			// The level and master lock panels share one lock string; IsMasterLocked picks which
			// panel is shown.
			m_levelLockDisplay.SetActive(p_locked && IsMasterLocked == false);
		}

		if (m_lockText != null)
		{
			m_lockText.text = p_lockedString;
		}

		if (m_masterLockDisplay != null)
		{
			m_masterLockDisplay.SetActive(p_locked && IsMasterLocked == true);
		}

		if (m_masterLockText != null)
		{
			m_masterLockText.text = p_lockedString;
		}

		if (m_maxLevelReachedDisplay != null)
		{
			// The max-level panel needs something owned and no further upgrade.
			m_maxLevelReachedDisplay.gameObject.SetActive(p_hasBought && p_upgrade == null);
		}

		UpdateTutorialArrow();
	}

	private void UpdateTutorialArrow()
	{
		if (m_tutorialArrow != null)
		{
			if (_unitEvolution != null)
				m_tutorialArrow.SetActive(_unitEvolution.ShowTutorialArrow && !_hideTutorialArrow);

			// Runs after the unit evolution check, so when both targets are set the building
			// decides the arrow.
			if (_building != null)
				m_tutorialArrow.SetActive(_building.ShowTutorialArrow && !_hideTutorialArrow);
		}
	}

	/// <summary>
	/// Leaves the tutorial arrow and the timer and price texts untouched. It disables the buy
	/// label, which UpdateInfo turns back on when the button shows.
	/// </summary>
	private void HideAll()
	{
		if (m_buyButton != null)
		{
			m_buyButton.SetActive(false);
		}
		
		if (m_buyButtonText != null)
		{
			m_buyButtonText.enabled = false;
		}
		
		if (m_levelLockDisplay != null)
		{
			m_levelLockDisplay.SetActive(false);
		}

		if (m_masterLockDisplay != null)
		{
			m_masterLockDisplay.SetActive(false);
		}
		
		if (m_multiResourcesContainer != null)
		{
			m_multiResourcesContainer.gameObject.SetActive(false);
		}
		
		if (m_accelerateButton != null)
		{
			m_accelerateButton.SetActive(false);
		}
		
		if (m_maxLevelReachedDisplay != null)
		{
			m_maxLevelReachedDisplay.gameObject.SetActive(false);
		}
	}

	public void Buy()
	{
		if (m_buyEvent != null)
		{
			m_buyEvent();
		}
	}

	private bool IsMasterLocked
	{
		get
		{
			// True if either bound target is master locked.
			return 	(_building != null && _building.MasterLocked) ||
					(_unitEvolution != null && _unitEvolution.MasterLocked);
		}
	}

	public void OnLockClick()
	{
		// A master-locked building shows a fixed toaster key; any other lock repeats the current
		// lock text.
		if (_building != null && _building.MasterLocked)
		{
			Tutorial.DisplayError("upgrade.MLrequiredToaster", true);
		}
		else if( m_lockText != null )
		{
			Tutorial.DisplayError(m_lockText.text, true);
		}
	}
}
