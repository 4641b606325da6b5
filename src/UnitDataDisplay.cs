/*
 * Fills a UI panel from a UnitData: images, name, description, level, stat labels, price and lock
 * text. Every widget reference is optional and skipped when unassigned. SetUnitData is the main
 * entry point and shows a placeholder state for a null unit; SetAttributeLabel formats one stat
 * from the unit's variable bundle. WatchPower plays a hero's power video after publishing a
 * WatchHeroEvent. DisplayUnitInfo opens a hero or troop popup that holds another instance of this
 * component and configures it through SetUnitData.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

/// <summary>
/// Published through NotificationSystem just before a hero power video starts, carrying the hero's
/// data.
/// </summary>
public class WatchHeroEvent
{
    public UnitData m_unit;

    public WatchHeroEvent(UnitData p_unit)
    {
        m_unit = p_unit;
    }
}

public class UnitDataDisplay : MonoBehaviour
{
    /// <summary>
    /// Active only when a unit is set and its availability is Yes.
    /// </summary>
    public GameObject m_disableIfNull;

    /// <summary>
    /// Set by SetUnitData. WatchPower, SetAttributeLabel and DisplayUnitInfo read it.
    /// </summary>
    [HideInInspector]
    public UnitData m_unit;

    [Header("Display Colors")]
    public Image    m_colorBackground;

    [Header("Display Images")]
    public Image m_imageCard;
    public Image m_imageFull;
    public Image m_imageIcon;
    public Image m_imageIconHead;
    public Image m_imagePortrait;
    /// <summary>
    /// When true, the attack icon replaces the normal icon, except in passive editing.
    /// </summary>
    public bool  m_useAttackIcon = false;
	public Image m_iconPremium;
	public Image m_iconFreemium;

	[Header("Display Labels")]
    public Text m_unitName;

    public PowerInfoDisplay m_power1Display;

    public GameObject m_powerBanner;

    public GameObject m_level;
    public Transform m_life;
    public Transform m_damageClose;
    public Transform m_damageRanged;
    public Transform m_armor;
    public Transform m_speed;

	public Text         m_levelLabel;
	/// <summary>
	/// When true, the level is inserted at [1] in the common.level localized text. The same flag is
	/// passed to the LevelDisplay.
	/// </summary>
	public bool         m_levelPrefix;
	public LevelDisplay m_levelDisplay;
    public Text m_lifeLabel;
    public Text m_damageCloseLabel;
    public Text m_damageRangedLabel;
    public Text m_armorLabel;
    public Text m_description;
	public Text m_price;

    public GameObject   m_noUnit;
    public Sprite       m_noUnitIcon;

    public GameObject   m_watchButton;

    public Text m_campaignLockedLabel;

    /// <summary>
    /// Runs only for heroes whose power has a video URL. Analytics are logged only once the
    /// tutorial is done, and the background reboot threshold is raised before playback.
    /// </summary>
    public void WatchPower()
    {
        if (m_unit != null && m_unit.m_isHero && !string.IsNullOrEmpty(m_unit.m_power1.m_videoUrl))
        {
            if (Session.UserCurrent.TutoState == TutorialState.Done)
            {
                GoogleAnalyticsV3.instance.LogScreen(new AppViewHitBuilder()
                    .SetScreenName("Hero Video")
                    .SetCustomDimension(4, m_unit.m_nameKey));
            }

            NotificationSystem.Publish(new WatchHeroEvent(m_unit)); //Notification for Quests etc...
            AutoLogout.m_thresholdBackgroundReboot = 300; // 5 minutes cause it can be pretty long
            Handheld.PlayFullScreenMovie(m_unit.m_power1.m_videoUrl);
        }
    }

    /// <summary>
    /// Sets the display using the UnitData
    /// <param name="p_hideVideo">defines whether the display will show a video, may be used in affection and army selection</param>
    /// </summary>
    public void SetUnitData(UnitData p_newCharacter, bool p_displayLevel = true, bool p_hideVideo = false)
    {
        // Stored before any widget update. The LevelDisplay is refreshed even when the unit is
        // null.
        m_unit = p_newCharacter;

        if (m_levelDisplay != null)
            m_levelDisplay.UpdateWithUnit(m_unit, m_levelPrefix);

        if (m_unit != null)
        {
            if (m_colorBackground != null)
            {
                m_colorBackground.color = m_unit.m_backgroundColor;
            }

            if(m_description != null)
            {
				m_description.text = LanguageManager.GetStringForKey("description." + m_unit.m_nameKey);
            }

            if (m_noUnit != null)
            {
                m_noUnit.SetActive(false);
            }

            if (m_imageFull != null)
            {
                m_imageFull.sprite = m_unit.m_imageFull;
                // Coming-soon units have their full image tinted black.
                if(m_unit.m_availability == Availability.ComingSoon)
                    m_imageFull.color = Color.black;
            }

            if (m_imageIcon != null)
            {
                m_imageIcon.enabled = true;
                if (m_useAttackIcon && Session.State != UserState.EditingPassive)
                {
                    m_imageIcon.sprite = m_unit.m_iconAttack;
                }
                else
                {
                    m_imageIcon.sprite = m_unit.m_icon;
                }
            }

            if (m_imageIconHead != null)
            {
                m_imageIconHead.enabled = true;
                m_imageIconHead.sprite = m_unit.m_iconHead;
            }

            if (m_imagePortrait != null)
            {
                m_imagePortrait.enabled = true;
                m_imagePortrait.sprite = m_unit.m_portrait;
            }

            if (m_unitName != null)
            {
                m_unitName.text = m_unit.LocalizedName;
            }

            if (m_power1Display != null)
            {
                m_power1Display.SetPowerInfo(m_unit.m_power1);
            }

            if (m_powerBanner != null)
            {
                // Reads the icon of m_power1Display, so a panel with m_powerBanner assigned also
                // needs m_power1Display. The banner mirrors whether the power icon is active.
                if (!m_power1Display.m_icon.gameObject.activeSelf)
                {
                    m_powerBanner.SetActive(false);
                }
                else
                {
                    m_powerBanner.SetActive(true);
                }
            }

            if (m_levelLabel != null)
            {
				// The level shown is never below 1, even when the evolutions container returns 0
				// or less.
				string levelDisplay = Mathf.Max(1, UnitEvolutionsContainer.GetUnitLevel(p_newCharacter)).ToString();
				if(m_levelPrefix)
				{
					m_levelLabel.text = LanguageManager.GetStringForKey("common.level").Replace("[1]", levelDisplay);
				}
				else
				{
					m_levelLabel.text = levelDisplay;
				}
            }

            if (m_lifeLabel != null)
            {
                SetAttributeLabel(m_lifeLabel, "hp", m_unit.m_categoryHp);
            }

            if (m_damageCloseLabel != null)
            {
                SetAttributeLabel(m_damageCloseLabel, "damage.close", m_unit.m_categoryCloseDamage);
            }

            if (m_damageRangedLabel != null)
            {
                SetAttributeLabel(m_damageRangedLabel, "damage.range", m_unit.m_categoryRangedDamage);
            }

            if (m_armorLabel != null)
            {
                SetAttributeLabel(m_armorLabel, "armor", m_unit.m_categoryArmor);
            }
			
			Price price = UnitContent.PriceForUnit(m_unit.m_nameKey);
			int premiumPrice = price.Value(CurrencyType.Premium);
			int freemiumPrice = price.Value(CurrencyType.Freemium1);
			// A positive premium price wins, shown with the premium icon. Otherwise the freemium
			// price is shown with the freemium icon, even when it is 0.
			if(premiumPrice > 0)
			{
				if (m_price != null)
				{
					m_price.text = premiumPrice.GroupNumberSeparated();
				}
				if (m_iconPremium != null)
				{	
					m_iconPremium.gameObject.SetActive(true);
				}
				if (m_iconFreemium != null)
				{	
					m_iconFreemium.gameObject.SetActive(false);
				}
			}
			else
			{
                if (m_price != null)
                {
                    m_price.text = freemiumPrice.GroupNumberSeparated();
                }
                if (m_iconPremium != null)
                {	
                    m_iconPremium.gameObject.SetActive(false);
                }
                if (m_iconFreemium != null)
                {	
                    m_iconFreemium.gameObject.SetActive(true);
                }
			}

            if (m_campaignLockedLabel != null)
            {
                m_campaignLockedLabel.text = CampaignStage.CampaignLockedString(m_unit);
            }
        }
        else
        {
            // For a null unit, shows the placeholder and swaps the icon for m_noUnitIcon, or hides
            // the icon when that sprite is unset.
            if (m_noUnit != null)
            {
                m_noUnit.SetActive(true);
            }

            if (m_imageIcon != null)
            {
                m_imageIcon.enabled = true;
                if (m_noUnitIcon != null)
                    m_imageIcon.sprite = m_noUnitIcon;
                else
                    m_imageIcon.enabled = false;
            }

            if (m_levelLabel != null && m_unit != null)
            {
                m_levelLabel.text = string.Empty;
            }
        }

        // These last toggles run for null and non-null units alike.
        if (m_disableIfNull != null)
        {
            m_disableIfNull.SetActive(m_unit != null && m_unit.m_availability == Availability.Yes);
        }

        if (m_level != null)
        {
            m_level.SetActive(m_unit != null && p_displayLevel);
        }

        if (m_watchButton != null)
        {
            // The watch button follows only p_hideVideo, not whether a video exists.
            m_watchButton.SetActive(!p_hideVideo);
        }
    }

    /// <summary>
    /// Reads the stat through ComputedVariableInt, so bundle coefficients apply. Heroes show the
    /// bare number. Other units show "-" for 0, or the number followed by their skill category's
    /// localized name, looked up as category plus the lowercased enum name; for example, a category
    /// named Heavy uses category.heavy.
    /// </summary>
    private void SetAttributeLabel(Text p_label, string p_variableName, SkillCategory p_category)
    {
        if (m_unit != null)
        {
            VariableBundle bundle = UnitsBundleManager.GetUnitBundle(m_unit.m_nameKey);
            int attribute = UnitData.ComputedVariableInt(bundle, p_variableName);

            if (m_unit.m_isHero)
            {
                p_label.text = attribute.ToString();
            }
            else if (attribute == 0)
            {
                p_label.text = "-";
            }
            else
            {
                p_label.text = attribute.ToString() + " (" + LanguageManager.GetStringForKey("category." + p_category.ToString().ToLower()) + ")";
            }
        }

    }
	
	/// <summary>
	/// Needs m_unit to be set. Builds a new popup from the hero or troop prefab and fills its own
	/// UnitDataDisplay with the level and video button shown. It then hands the popup to
	/// PopupSystem with normal blur.
	/// </summary>
	public void DisplayUnitInfo()
	{
		GameObject popup = null;
		if(m_unit.m_isHero)
		{
			popup = Instantiate(Prefabs.PopupHeroInfo);
		}
		else
		{
			popup = Instantiate(Prefabs.PopupTroopInfo);
		}
		
		UnitDataDisplay infoDisplay = popup.GetComponent<UnitDataDisplay>();
	    infoDisplay.SetUnitData(m_unit, true, false);
		
		PopupSystem.AddPopup(popup, BlurMode.Normal);
	}
}
