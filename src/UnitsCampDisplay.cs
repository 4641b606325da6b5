/*
 * Base display for camps that show hero or troop upgrades, as chosen by m_displayHeroes. Start
 * plays the upgrade sequence, refreshes the display and focuses the camera. The timer comes from
 * the single upgrading evolution in UnitEvolutionsContainer when its hero flag matches. A finished
 * upgrade is shown at once when CanShowUpgrade allows it. Otherwise it is stored as a pending
 * animation under the animation name plus the unit key, and ShowDelayedAnimation replays it when
 * the world map toggles, a popup appears or the display refreshes.
 */
using UnityEngine;
using System.Collections;
using EVDENIX;
using System.Collections.Generic;

public abstract class UnitsCampDisplay : BuildingDisplay
{
	public bool m_displayHeroes = false;
	public bool m_showBannerOnTimer = false;
	public Transform m_heroUpgradeParent;
	public SequenceData m_heroUpgradeSequence;
	
	/// <summary>
	/// The flag pairs the StartUpgrade and EndUpgrade triggers, so repeated IsUpgrading calls fire
	/// StartUpgrade only once.
	/// </summary>
	private bool _heroSequencePlayed = false;
    /// <summary>
    /// One context is shared by every sequence call. unit_parent is set in Start and unit_prefab is
    /// set when an upgrade animation begins.
    /// </summary>
    protected Dictionary<string, object> _sequenceContext = new Dictionary<string, object>();
	
	protected virtual string FocusName
	{
		get { return null; }
	}

    protected virtual bool CanPlaySequence
    {
        get { return true; }
    }

	protected override void Start()
	{
		base.Start();
        // The parent is set before PlaySequence so that the sequence can read it.
        _sequenceContext["unit_parent"] = m_heroUpgradeParent;		
		if(CanPlaySequence)
		{
            PlaySequence();
		}
		
		UpdateDisplay(false);
		Focus();
	}

    protected void PlaySequence()
    {
        SequenceSystem.PlaySequence(m_heroUpgradeSequence, _sequenceContext, this, transform);
    }

    public void HandleEvent(WorldmapDisplayEvent p_event)
    {
        // The camera refocuses only when the world map is hidden, while the pending-animation
        // check runs on either change.
        if(p_event.m_isDisplayed == false)
        {
            Focus();
        }
        ShowDelayedAnimation();
    }
			
	public void HandleEvent(PopupDisplayedEvent p_event)
	{
		ShowDelayedAnimation();
	}
	
	public void HandleEvent(HeroUpgradeEvent p_event)
	{	
		// Only finished upgrades are handled, and only when the unit's hero flag matches this
		// camp's kind.
		if(p_event.m_finish && p_event.m_unit.m_isHero == m_displayHeroes)
		{
			UnitUpgradeCompleted(p_event.m_unit);
		}
	}
	
	private void ShowDelayedAnimation()
	{
		if(CanShowUpgrade())
		{
			UnitData unit;
			// A pending upgrade yields its unit and starts a coroutine that begins the animation
			// and completes it half a second later.
			bool unitUpgraded = Session.UserCurrent.ShouldTriggerUnitAnimationUpgrade(GetAnimationUpgradeName(), out unit);
			if(unitUpgraded)
			{
				StartCoroutine(ShowUpgradeCompleted(unit));
			}
		}	
	}

    IEnumerator ShowUpgradeCompleted(UnitData p_unit)
    {
		StartHeroUpgradeAnimation(p_unit);
		
		yield return new WaitForSeconds(0.5f);
        UnitUpgradeCompleted(p_unit);
    }
	
	protected virtual void Focus()
	{
		if(FocusName != null)
		{
			Dictionary<string, object> context = new Dictionary<string, object>();
			context.Add("cameraFocus", FocusName);
			
			SequenceSystem.PlaySequence(Session.Data.m_sequenceNewCamp, context, this, transform);
		}
	}

    protected override bool IsUpgrading(out double p_timeLeft, out int p_duration)
    {
		bool result = false;
		
		p_timeLeft = 0;
		p_duration = 0;
		
        // Besides reporting the timer, this starts the upgrade animation, which the flag limits to
        // once. The duration is the next evolution's upgrade duration.
        UnitEvolution upt = UnitEvolutionsContainer.GetUpgradingEvolution();
		
        if(upt != null && upt.UnitData.m_isHero == m_displayHeroes)
        {
			result = true;
			
			p_timeLeft = upt.UpgradeTimeLeft;
			p_duration = upt.NextEvolution.m_upgrade.m_duration;
			
			StartHeroUpgradeAnimation(upt.UnitData);
        }
		
		return result;
    }
	
	protected override TimerDisplay CreateTimer()
	{
		return TimerDisplay.Create(transform, TimerIcon(), m_showBannerOnTimer);
	}
    
    protected override UnityEngine.Sprite TimerIcon()
    {
        return UnitEvolutionsContainer.GetUpgradingEvolution().UnitData.m_iconHead;
    }

    protected override void UpdateUpgradeDisplay(bool p_animated)
    {
        ShowDelayedAnimation();

        if (m_upgradeDisplay != null)
		{
			m_upgradeDisplay.SetLevel(GetCurrentBuildingLevel(false), p_animated);
		}
    }
	
	private void StartHeroUpgradeAnimation(UnitData p_unit)
	{
		if(_heroSequencePlayed == false)
		{
			_heroSequencePlayed = true;

            // The first model of the unit is used as the sequence prefab.
            _sequenceContext["unit_prefab"] = p_unit.m_model[0];
			SequenceSystem.TriggerEvent(this, "StartUpgrade");
		}
	}
	
	protected virtual void UnitUpgradeCompleted(UnitData p_unit)
	{
        if(CanShowUpgrade())
        {
			if(p_unit != null)
			{
				// The pending record is removed under the same key that AddAnimationUpgradeData
				// uses: the animation name plus the unit name key.
				Session.UserCurrent.RemoveAnimationUpgrade(GetAnimationUpgradeName() + p_unit.m_nameKey);
		
				// The hint label's [L], [TROOPS_NAME] and [HERO_NAME] placeholders are replaced
				// with the unit's level, plural name and singular name.
				string info = GetHintLabel().Replace("[L]", UnitEvolutionsContainer.GetUnitLevel(p_unit, SortType.All).ToString());
				info = info.Replace("[TROOPS_NAME]", p_unit.LocalizedNamePlural);
				info = info.Replace("[HERO_NAME]", p_unit.LocalizedName);
				
	            Tutorial.DisplayInfo(info, false, Color.white, true, false);		
			}
			
			AudioGlobalEmitter.PostEvent("Action_HeroUp", this.gameObject);
	
	        _heroSequencePlayed = false;
			SequenceSystem.TriggerEvent(this, "EndUpgrade");
        }
		else if(p_unit != null)
		{
			// When the upgrade can't be shown now, it is recorded so that ShowDelayedAnimation can
			// replay it later.
			Session.UserCurrent.AddAnimationUpgradeData(GetAnimationUpgradeName() + p_unit.m_nameKey, -1);
		}
	}

	protected abstract string GetHintLabel();
}
