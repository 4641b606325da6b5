using System.Linq;
using UnityEngine;
using EVDENIX.Unity;

/// <summary>
/// Hero tent building: it is never bought or priced like a building and opens the hero training
/// popup instead.
/// </summary>
public class HeroTentDisplay : UnitsCampDisplay {

    protected override string FocusName
    {
        get
        {
            return "focus_heroes_camp";
        }
    }

    protected override void Start()
    {
        // Set before base.Start so the base class reads this rotation when it starts its sequence.
        _sequenceContext["unit_rotation"] = Quaternion.Euler(0f, 90f, 0f);
        base.Start();
    }

	protected override void Focus()
	{
		// Only focuses when the session flag asks for it, and clears the flag first so the tent
		// opens once per request.
		if (Session.UserCurrent.ShouldOpenTent)
		{
			Session.UserCurrent.ShouldOpenTent = false;
			Upgrade();
			base.Focus();
		}
	}

	public void Upgrade()
	{
		// Outside the tutorial the tent always opens; during the hero training step it opens only
		// while nothing is upgrading and the named hero is below level 4.
		bool canOpenTent = Session.UserCurrent.TutoState == TutorialState.Done;

        if (Session.UserCurrent.TutoState == TutorialState.Step08_TrainingHero)
        {
            // Assumes the roster holds this hero during that tutorial step; a missing stock would
            // make unitStock null on the next call.
            UnitStock unitStock = Session.UserCurrent.UnitRoster.Stocks.Find(s => s.UnitData.m_nameKey == "unit.sculptor.name");
            UnitEvolution upgradingEvolution = UnitEvolutionsContainer.GetUpgradingEvolution();
            int heroLevel = UnitEvolutionsContainer.GetUnitLevel(unitStock.UnitData, SortType.All);
            if (upgradingEvolution == null && heroLevel < 4)
            {
                canOpenTent = true;
            }
        }

		if (canOpenTent)
		{			
			AudioGlobalEmitter.PostEvent("UI_Clic_BuildingPlace", gameObject);
			
			GameObject popup = Resources.Load("UIPopupUpgradeTrainingGround") as GameObject;
			if (popup != null)
			{
                // Other popups are closed so the training popup is shown alone.
                PopupSystem.CloseAllPopups();
				PopupSystem.CreateAndShowPopup(popup, BlurMode.NoBlur);
			}								

			// If a hero is already upgrading, its upgrade popup is opened on top of the training
			// popup.
			UnitEvolution unitEvolution = UnitEvolutionsContainer.GetUpgradingEvolution();
			if (unitEvolution != null && unitEvolution.UnitData != null && unitEvolution.UnitData.m_isHero)
			{
				HeroUpgrade.ShowHeroUpgradePopup(unitEvolution.UnitData);
			}
		}
	}

    #region Overriden methods

    protected override string GetHintLabel()
    {
        string hintString = LanguageManager.GetStringForKey("upgrade.hero.finished");
        return hintString;
    }

    protected override string GetAnimationUpgradeName()
    {
        return "hero_tent_anim_";
    }

    /// <summary>
    /// Tent button has not specific sprite
    /// </summary>
    protected override Sprite GetBuyButtonSprite()
    {
        return null;
    }

    public override bool IsUnlocked()
    {
        return true;
    }

    /// <summary>
    /// Tent price is handled by other.
    /// </summary>
    protected override Price GetBuildingPrice()
    {
        return null;
    }

    /// <summary>
    /// Tent is not handled as a building
    /// </summary>
    protected override void SendBuyRequest()
    {
    }

    /// <summary>
    /// Tent is not handled as a building
    /// </summary>
    protected override void SendBuyNotification()
    {
    }

    /// <summary>
    /// Tent is not handled as a building
    /// </summary>
    protected override void CreateNewBuilding()
    {
    }

    /// <summary>
    /// Tent is not handled as a building
    /// </summary>
    protected override bool CanBuy()
    {
        return false;
    }

    /// <summary>
    /// Tent level is the session master lock level
    /// </summary>
    protected override int GetCurrentBuildingLevel(bool p_delayedAnimation)
    {
        // The tent level follows the player's master lock level instead of a stored building
        // level.
        return Session.UserCurrent.MasterLockLevel;
    }

    #endregion
}
