/*
 * Holds two event payloads for hero upgrades and accelerations, plus the hero upgrade panel that
 * lists a unit's evolutions in three grids. Init stores the unit, gives all three grids the same
 * cell identifier and starts polling UpdateDisplay. The panel subscribes to notifications in
 * Awake. A CellSelectionEvent reaching HandleEvent opens the details view for an evolution of this
 * unit, and any other selection shows the full unit image again. CloseDetails publishes a
 * selection with no object under the shared identifier, which closes the details the same way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;
using EVDENIX;

public class HeroUpgradeEvent
{
    public UnitData m_unit;
    public bool m_finish;
    public Price m_upgradePrice;
    public UnitEvolution m_evolution;

    public HeroUpgradeEvent(UnitData p_unit, bool p_finish, UnitEvolution p_evolution = null, Price p_price = null)
    {
        m_evolution = p_evolution;
        m_unit = p_unit;
        m_finish = p_finish;
        m_upgradePrice = p_price;
    }
}

public class HeroAccelerateEvent
{
    public int m_premiumAcceleration;
    public UnitEvolution m_evolution;
    public double m_timeRemaining;

    public HeroAccelerateEvent(double p_timeRemaining, UnitEvolution p_evolution, int p_premiumAcceleration)
    {
        m_timeRemaining = p_timeRemaining;
        m_evolution = p_evolution;
        m_premiumAcceleration = p_premiumAcceleration;
    }
}

public class BuyHeroUpgrade : MonoBehaviour
{
	/// <summary>
	/// All three grids get this identifier in Init, so selections from any grid carry it and
	/// CloseDetails can read it from whichever grid exists.
	/// </summary>
	public const string CELL_IDENTIFIER = "cell_hero_evolutions";

    public GameObject m_buttonValidate;
    public GameObject m_buttonAccelerate;

    public Text m_acceleratePrice;
    public Text m_upgradeTime;
    public Text m_upgradeText;
    public Text m_title;
    public Text m_textUnavailable;
    public Text m_textPrice;

    public UnitDataDisplay m_display;
    public HeroEvolutionDetailsDisplay m_evolutionDisplay;

    public ScrollRect m_scrollRect;

    public GridUnitEvolution m_gridStat;
    public GridUnitEvolution m_gridLeadership;
    public GridUnitEvolution m_gridPower;

    [HideInInspector]
    public bool m_centerCell = false;

    [Space]
    public float m_autoScrollDuration = 1.5f;
    public float m_autoScrollDelay = 0.5f;

    private Price _upgradePrice;
    private UnitData _unitData;

    private void Awake()
    {
        NotificationSystem.Subscribe(this, false);
    }

    public void Init(UnitData p_unit)
    {
        _unitData = p_unit;
        if(m_title != null)
        {
            m_title.text = LanguageManager.GetStringForKey(_unitData.m_nameKey);
        }

        if (m_gridStat != null)
        {
            m_gridStat.m_cellIdentifier = CELL_IDENTIFIER;
            m_gridStat.SetUnitData(_unitData);
        }
        if (m_gridLeadership != null)
        {
            m_gridLeadership.m_cellIdentifier = CELL_IDENTIFIER;
            m_gridLeadership.SetUnitData(_unitData);
        }
        if (m_gridPower != null)
        {
            m_gridPower.m_cellIdentifier = CELL_IDENTIFIER;
            m_gridPower.SetUnitData(_unitData);
        }

        InvokeRepeating("UpdateDisplay", 0, 0.1f);

        // This runs only on the first visit after the tutorial. The flag is completed at once so
        // later opens skip it. The content snaps to the bottom and then glides to the top, since a
        // vertical normalized position of 1 is the top of a ScrollRect.
        if (Session.UserCurrent.TutoState == TutorialState.Done && !Tutorial.TutorialCompleted("hero_upgrade_ui"))
        {
            Tutorial.CompleteTutorial("hero_upgrade_ui");
            
            ScrollToBottom();
            StartCoroutine(ScrollTo(1.0f));
        }

		if (_unitData != null)
		{
			GoogleAnalyticsV3.instance.LogScreen(new AppViewHitBuilder()
												 .SetScreenName("Train Hero")
												 .SetCustomDimension(4, _unitData.m_nameKey));
		}
    }

    public void Close()
    {
        PopupSystem.CloseAllPopups();
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Hides the unavailable text and both action buttons on every call, then pushes the unit data
    /// to the display again.
    /// </summary>
    void UpdateDisplay()
    {
        if (m_textUnavailable != null)
        {
            m_textUnavailable.gameObject.SetActive(false);
        }
            
        bool hasButtonAccelerate = false;
        bool hasButtonValidate = false;

        if (m_buttonAccelerate != null)
        {
            m_buttonAccelerate.SetActive(hasButtonAccelerate);
        }
        if (m_buttonValidate != null)
        {
            m_buttonValidate.SetActive(hasButtonValidate);
        }
        if (m_display != null)
        {
            m_display.SetUnitData(_unitData);
        }
    }

    /// <summary>
    /// A null object means a deselection. An evolution belonging to a different unit is also
    /// treated as a deselection, so this panel never shows another hero's details.
    /// </summary>
    public void HandleEvent(CellSelectionEvent p_event)
    {
        UnitEvolution evolution = null;

        if(p_event.m_object != null)
        {
            evolution = p_event.m_object as UnitEvolution;
            
            if(evolution.UnitData != _unitData)
            {
                evolution = null;
            }
        }

        OpenEvolutionDisplay(evolution, p_event.m_cellIdentifier);
    }

    /// <summary>
    /// The full unit image and the details view are shown alternately: a null evolution shows the
    /// image and hides the details.
    /// </summary>
    void OpenEvolutionDisplay(UnitEvolution p_unitEvolution, string p_cellIdentifier)
    {
        if(m_display != null && m_display.m_imageFull != null)
        {
            m_display.m_imageFull.gameObject.SetActive(p_unitEvolution == null);
        }
        if(m_evolutionDisplay != null)
        {
            m_evolutionDisplay.gameObject.SetActive(p_unitEvolution != null);
            m_evolutionDisplay.SetUnitEvolution(p_unitEvolution);
            m_evolutionDisplay.m_cellIdentifier = p_cellIdentifier;
        }

        // Auto-scrolling happens once per m_centerCell request, and Leadership evolutions are left
        // where they are.
        if(p_unitEvolution != null && m_scrollRect != null && m_centerCell)
        {
            m_centerCell = false;
            if (p_unitEvolution.SortType != SortType.Leadership)
            {
                ScrollToBottom();
            }

        }
    }

    void ScrollToBottom()
    {
        Canvas.ForceUpdateCanvases(); 

        RectTransform content = m_scrollRect.content;
        // With the pivot at the bottom, a vertical anchored position of 0 puts the content's
        // bottom edge at its anchor point.
        content.pivot = Vector2.zero;
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0);
    }

    IEnumerator ScrollTo(float p_normalizedVerticalPosition)
    {
        yield return new WaitForSeconds(m_autoScrollDelay);

        // time is clamped to the duration so the last frame lands exactly on the target. For
        // example, with 1.5 seconds and frames of 0.4, the fractions run 0.27, 0.53, 0.8 and 1.0,
        // each eased by SmoothStep.
        float time = 0;
        float startPosition = m_scrollRect.verticalNormalizedPosition;
        while(time < m_autoScrollDuration)
        {
            time = Mathf.Min(time + Time.deltaTime, m_autoScrollDuration);
            m_scrollRect.verticalNormalizedPosition = Mathf.SmoothStep(startPosition, p_normalizedVerticalPosition, time / m_autoScrollDuration);
            yield return new WaitForEndOfFrame();
        }
    }

    public void CloseDetails()
    {
        // Takes the identifier from the first grid present, and it stays empty if none is
        // assigned. Every assigned grid carries CELL_IDENTIFIER after Init.
        string cellID = string.Empty;
        if(m_gridStat != null)
        {
            cellID = m_gridStat.m_cellIdentifier;
        }
        else if(m_gridPower != null)
        {
            cellID = m_gridPower.m_cellIdentifier;
        }
        else if (m_gridLeadership != null)
        {
            cellID = m_gridLeadership.m_cellIdentifier;
        }

        NotificationSystem.Publish(new CellSelectionEvent(null, cellID));
    }
}
