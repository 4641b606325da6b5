/*
 * Shows the details of one unit evolution inside a selectable cell and lets the player buy it.
 * Awake builds an EvolutionButtonsDisplay in the buttons container and routes its buy and
 * acceleration-end events back here. UpdateDisplay refreshes those buttons, hides the three detail
 * panels and re-enables only the one matching the evolution's sort type, then fills the title and
 * level label. The _canClose flag is set in Buy from whether an upgrade was already running, and
 * it decides whether the end of an acceleration deselects the cell by publishing a
 * CellSelectionEvent with a null evolution.
 */
using UnityEngine;
using System;

public class HeroEvolutionDetailsDisplay : UnitEvolutionDisplay 
{
    [Space(20f)]
    public UnityEngine.UI.Text m_title;
    public UnityEngine.UI.Text m_levelText;

	public RectTransform m_evolutionButtonsContainer;	

    public LeadershipEvolutionDisplay m_leadershipEvolutionDisplay;
    public AbilityEvolutionDisplay m_abilityEvolutionDisplay;
    public StatsEvolutionDisplay m_statsEvolutionDisplay;

	[HideInInspector]
	public string m_cellIdentifier;

	private EvolutionButtonsDisplay _evolutionButtonDisplay;

	/// <summary>
	/// Starts true, so an acceleration that ends before any Buy deselects the cell. Buy and
	/// AccelerationEnd change it.
	/// </summary>
	private bool _canClose = true;

    protected override void Awake()
    {
        base.Awake();

        // UpdateDisplay calls _evolutionButtonDisplay without a null check once an evolution is
        // set, so this container is required on any display that receives an evolution.
        if (m_evolutionButtonsContainer != null)
        {
            _evolutionButtonDisplay = EvolutionButtonsDisplay.AddDisplayTo(m_evolutionButtonsContainer);
            _evolutionButtonDisplay.m_buyEvent += Buy;
            _evolutionButtonDisplay.m_accelerationEnd += AccelerationEnd;
        }
    }

	public override void Buy()
	{
		if (_unitEvolution != null)
		{
			// The state is read before base.Buy runs, so _canClose reflects whether an upgrade was
			// already in progress at the moment of the click. When it was, the next acceleration
			// end leaves the cell open.
			if (_unitEvolution.Upgrading)
			{
				_canClose = false;
			}
			else
			{
				_canClose = true;
			}
		}
		
		base.Buy();
	}

	private void AccelerationEnd()
	{
		// Deselects at most once per Buy: the flag is cleared before publishing, so a second
		// acceleration end does nothing until Buy sets it again.
		if (_canClose)
		{
			_canClose = false;
			// Same event as OnCloseButtonClick: a null evolution with this cell's identifier.
			NotificationSystem.Publish(new CellSelectionEvent(null, m_cellIdentifier));	
		}
	}
	
    protected override void UpdateDisplay()
    {
        base.UpdateDisplay();

        if (_unitEvolution != null)
        {
            UnitEvolutionData currentEvolution = _unitEvolution.CurrentEvolution;
            UnitEvolutionData nextEvolution = _unitEvolution.NextEvolution;
            _evolutionButtonDisplay.UpdateWithUnitEvolution(_unitEvolution);

            // All three panels are hidden first, so switching sort type never leaves an earlier
            // panel visible. A sort type other than the three handled below leaves all of them
            // hidden.
            if (m_leadershipEvolutionDisplay != null)
            {
                m_leadershipEvolutionDisplay.gameObject.SetActive(false);
            }

            if (m_abilityEvolutionDisplay != null)
            {
                m_abilityEvolutionDisplay.gameObject.SetActive(false);
            }

            if (m_statsEvolutionDisplay != null)
            {
                m_statsEvolutionDisplay.gameObject.SetActive(false);
            }

            switch (_unitEvolution.SortType)
            {
            case SortType.Leadership:
                {
                    if (m_leadershipEvolutionDisplay != null)
                    {
                        m_leadershipEvolutionDisplay.gameObject.SetActive(true);
                        m_leadershipEvolutionDisplay.SetUnitEvolution(_unitEvolution);
                    }
                }
                break;
            case SortType.Power:
                {
                    if (m_abilityEvolutionDisplay != null)
                    {
                        m_abilityEvolutionDisplay.gameObject.SetActive(true);
                        m_abilityEvolutionDisplay.SetUnitEvolution(_unitEvolution);
                    }
                }
                break;
            case SortType.Stat:
                {
                    if (m_statsEvolutionDisplay != null)
                    {
                        m_statsEvolutionDisplay.gameObject.SetActive(true);
                        m_statsEvolutionDisplay.SetUnitEvolution(_unitEvolution);
                    }
                }
                break;
            }

			if (m_title != null)
            {
                // Heroes use the evolution's own name. Troops use a shared template whose
                // [TROOPS_NAME] is replaced by the unit's plural name.
                if (_unitData.m_isHero)
                {
                    m_title.text = EVDENIX.Unity.LanguageManager.GetStringForKey(_unitEvolution.NameKey);
                }
                else
                {
                    m_title.text = EVDENIX.Unity.LanguageManager.GetStringForKey("upgrade.troop.title").Replace("[TROOPS_NAME]", _unitData.LocalizedNamePlural);
                }
            }

            if (m_levelText != null)
            {
                // The level is hidden for heroes, for units with a single evolution and when there
                // is no current evolution. Otherwise [1] in the common.level string is replaced by
                // the current upgrade level; for example, level 3 puts 3 where [1] was.
                if (_unitEvolution.UnitData.m_isHero || _unitEvolution.Evolutions.Count == 1 || currentEvolution == null)
                {
                    m_levelText.gameObject.SetActive(false);
                }
                else if (currentEvolution != null)
                {
                    string levelString = EVDENIX.Unity.LanguageManager.GetStringForKey("common.level");
                    levelString = levelString.Replace("[1]", "" + currentEvolution.m_upgrade.m_level);
                    m_levelText.text = levelString;
                    m_levelText.gameObject.SetActive(true);
                }
            }
        }
    }

    public void OnCloseButtonClick()
    {
        NotificationSystem.Publish(new CellSelectionEvent(null, m_cellIdentifier));
    }
}
