/*
 * Drives one hero portrait slot. Init takes a unit, looks up its roster stock and treats the hero
 * as available only when it is owned with a positive count and marked available. It then sets the
 * level number, either the max-level gold styling or the upgrade arrow, and a desaturated, shaded
 * look when the hero is unavailable. Update refreshes a timer every frame, shown only while this
 * hero's evolution is the one upgrading. A click calls Upgrade, which opens the upgrade popup for
 * owned heroes or an info-and-buy popup for unowned ones. Other code can call the static
 * ShowHeroUpgradePopup to open that popup for any unit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using EVDENIX.Unity;

public class HeroUpgrade : MonoBehaviour
{
	/// <summary>
	/// Cached prefab, loaded from Resources on first access through PopupHeroUpgrade and shared by
	/// all instances.
	/// </summary>
	private static GameObject _popupHeroUpgrade;
	
	private UnitData _unit;
	
	// Numbers
	public Button m_button;
	public GameObject m_upgradeRoot;
	public Text m_upgradePrice;
	public GameObject m_levelRoot;
	public Text m_levelText;
	public GameObject m_timeRoot;
	public Text m_timeLeft;
	public GameObject m_comingSoon;
	
	// Images
	public Image m_heroImage;
	public Image m_circleImage;
    public Image m_goldCircleImage;
    public Image m_evolutionImage;
    public Sprite m_circleSpriteNormal;
	public Sprite m_circleSpriteLightGray;
	public GameObject m_shade;

    public Image m_levelIcon;
    public Sprite m_levelIconCompleted;
    public Color m_levelColorCompleted;
	
	private UnitStock _stock;
	
	public GameObject m_tutoArrow;
    private bool _available;

	#region Static accessors

	private static GameObject PopupHeroUpgrade
	{
		get {
            // The load runs only while the cache is null, so a load that returns null is retried
            // on the next access.
            if (_popupHeroUpgrade == null)
            {
                _popupHeroUpgrade = Resources.Load("UIPopupUpgradeHero") as GameObject;
            }
            return _popupHeroUpgrade;
		}
	}

	#endregion

    #region Initialization

    public void Awake()
    {
        // Make a copy of the hero portrait material at each instantiation to change material parameters
        if (m_heroImage != null && m_heroImage.materialForRendering != null)
        {
            // The hero image gets its own material copy, so setting _Desaturate in Init does not
            // change other images that share the original material.
            m_heroImage.material = Instantiate(m_heroImage.materialForRendering);
        }
    }

	public void Init(UnitData p_unit)
	{
		_unit = p_unit;

        // Set the tutorial arrow when hero unlock				
        if (m_tutoArrow != null)
        {
            // The arrow appears only during the hero training tutorial step, and only on the slot
            // of that one named unit.
            m_tutoArrow.SetActive(Session.UserCurrent.TutoState == TutorialState.Step08_TrainingHero && _unit != null && _unit.m_nameKey == "unit.sculptor.name");
        }

		bool isLocked = false;
        // Starts true, but on a first Init with a null unit _stock stays null, so every check
        // below that needs both _stock and _available still treats the slot as locked.
        _available = true;

		if (m_comingSoon != null)
		{
            m_comingSoon.SetActive(_unit == null || _unit.m_availability == Availability.ComingSoon);
		}

        if (_unit != null)
        {
		    _stock = Roster.GetStock(_unit);
            if (_stock != null)
            {			
                // Owning the unit is not enough: the stock count must be above zero and the unit's
                // availability must be Yes.
                _available = _stock.Number > 0 && _unit.m_availability == Availability.Yes;
            }
            else
            {
                _available = false;
            }
        }

        // Display the label according to available state
        UpdateAvailabityLabel();

        if (_stock != null && _available)
        {
            if (m_levelText != null)
            {
                // Clamped to at least 1, so a level of 0 from the container is shown as 1.
                m_levelText.text = Math.Max(1, UnitEvolutionsContainer.GetUnitLevel(_stock.UnitData, SortType.All)).ToString();
            }
        }
        else if (m_levelRoot != null)
        {
            m_levelRoot.SetActive(false);
        }

		// show up arrow if unit can be upgraded
        if (_stock != null && _available)
        {
            // At max level the slot shows the gold circle and the completed icon and color instead
            // of the upgrade arrow.
            if (UnitEvolutionsContainer.MaxLevelReached(_stock.UnitData))
            {
                if (m_goldCircleImage != null)
                {
                    m_goldCircleImage.enabled = true;
                }

                if(m_evolutionImage != null)
                {
                    m_evolutionImage.enabled = false;
                }

                if(m_levelIcon != null)
                {
                    m_levelIcon.sprite = m_levelIconCompleted;
                }

                if (m_levelText != null)
                {
                    m_levelText.color = m_levelColorCompleted;
                }
            }
            else
            {
                if (m_goldCircleImage != null)
                {
                    m_goldCircleImage.enabled = false;
                }

                if (m_evolutionImage != null)
                {

                    List<UnitEvolution> upgradableEvolutions = UnitEvolutionsContainer.GetUpgradableEvolutions(_stock.UnitData);
                    bool canUpgrade = false;
                    // The arrow shows if the bank can pay the next step of any upgradable
                    // evolution. The loop stops at the first affordable one.
                    for (int i = 0; i < upgradableEvolutions.Count; i++)
                    {
                        UnitEvolution unitEvolution = upgradableEvolutions[i];
                        if (Session.UserCurrent.Bank.Has(unitEvolution.NextEvolution.m_upgrade.m_price))
                        {
                            canUpgrade = true;
                            break;
                        }
                    }
                    m_evolutionImage.enabled = canUpgrade;
                }
            }
        }
        else
        {
            if (m_goldCircleImage != null)
            {
                m_goldCircleImage.enabled = false;
            }

            if (m_evolutionImage != null)
            {
                m_evolutionImage.enabled = false;
            }
        }

		// True when the hero is owned and available, which gives full color, the normal circle and
		// no shade. Otherwise the portrait is desaturated, the circle is light gray and the shade
		// is shown.
		isLocked = _stock != null && _available;
		if (m_heroImage != null && m_heroImage.material != null && m_heroImage.material.HasProperty("_Desaturate"))
		{
			if (isLocked)
			{
				m_heroImage.material.SetFloat("_Desaturate", 0f);
			}
			else
			{
				m_heroImage.material.SetFloat("_Desaturate", 1f);
			}
		}

		if (m_circleImage != null)
		{
			m_circleImage.sprite = isLocked ? m_circleSpriteNormal : m_circleSpriteLightGray;
		}

        if(m_shade != null)
        {
            m_shade.SetActive(!isLocked);
        }
	}

    #endregion

	private void Update()
	{
		// Polled every frame so the remaining upgrade time keeps counting down.
		UpdateAvailabityLabel();
	}

	private void UpdateAvailabityLabel()
	{
        // Timed or upgradable
        bool isUpgradable = false;

        UnitEvolution upgradingEvolution = UnitEvolutionsContainer.GetUpgradingEvolution();

        // If the unit is upgradable
        if (_unit != null)
        {
            // The upgrading evolution's unit is compared with this slot's unit by reference, so
            // only the slot of the unit being upgraded shows the timer.
            isUpgradable = upgradingEvolution != null && upgradingEvolution.UnitData == _unit;
        }

        if (m_timeRoot != null)
        {
            m_timeRoot.SetActive(isUpgradable);
            if (isUpgradable && m_timeLeft != null)
            {
                m_timeLeft.text = TimerDisplay.StringForTime(upgradingEvolution.UpgradeTimeLeft, true);
            }
        }

        if (m_upgradeRoot != null)
        {
            // The upgrade root is hidden on every refresh, whatever the state.
            m_upgradeRoot.SetActive(false);
        }
	}

	/// <summary>
	/// Called on button clicked
	/// </summary>
	public void Upgrade()
	{
        if (_unit != null)
        {
            if (_stock != null)
            {
                TutorialState state = Session.UserCurrent.TutoState;
                // Owned heroes open the upgrade popup once the tutorial is done. During the hero
                // training step, only the named unit can open it.
                if (state == TutorialState.Done || (state == TutorialState.Step08_TrainingHero && _unit.m_nameKey == "unit.sculptor.name"))
                {
                    ShowHeroUpgradePopup(_unit);
                }
            }
            else 
            {
                // Unowned heroes get an info popup carrying a buy component, and only after the
                // tutorial is done.
                if(Session.UserCurrent.TutoState == TutorialState.Done)
                {
                    GameObject popupInfo = Instantiate(Prefabs.PopupHeroInfo);
                    UnitDataDisplay unitDataDisplay = popupInfo.GetComponent<UnitDataDisplay>();
                    BuyUnit buyUnit = popupInfo.GetComponent<BuyUnit>();
                    if(unitDataDisplay != null)
                    {
                        unitDataDisplay.SetUnitData(_unit, true, false);
                    }
                    if(buyUnit != null)
                    {
                        buyUnit.Init(_unit, null);
                    }

                    PopupSystem.ShowPopup(popupInfo, BlurMode.Normal, false);
                }
            }
		}
	}

	public static void ShowHeroUpgradePopup(UnitData p_unit)
	{
		GameObject popup = Instantiate(PopupHeroUpgrade);
        BuyHeroUpgrade buyUpgradeDisplay = popup.GetComponent<BuyHeroUpgrade>();

        // Initialize the evolution display
        if (buyUpgradeDisplay != null)
        {
            buyUpgradeDisplay.Init(p_unit);

            UnitEvolution unitEvolution = UnitEvolutionsContainer.GetUpgradingEvolution();
            // The popup centers its cell only when this unit is the one already upgrading.
            buyUpgradeDisplay.m_centerCell = unitEvolution != null && unitEvolution.UnitData == p_unit;

			// Publishes the selection of the upgrading evolution, which may be null, for the
			// cell_hero_evolutions cell.
			NotificationSystem.Publish(new CellSelectionEvent(unitEvolution, "cell_hero_evolutions"));
        }

		PopupSystem.ShowPopup(popup, BlurMode.Normal, false);
	}
}
