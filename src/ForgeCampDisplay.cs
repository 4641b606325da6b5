/*
 * Adapts UnitsCampDisplay to the forge, whose purchase is completing the "forge" tutorial instead
 * of a paid request. Whether "forge" is in the user's m_tutorialCompleted gates playing the
 * sequence, opening the popup, the reported level and whether buying is offered. Once the forge
 * tutorial is complete, the level mirrors the user's MasterLockLevel. CreateNewBuilding completes
 * the tutorial, refreshes the display and plays the sequence, so the buy notification and buy
 * request overrides stay empty.
 */
using UnityEngine;
using EVDENIX.Unity;

public class ForgeCampDisplay : UnitsCampDisplay
{
	public Sprite m_icon;

	protected override string FocusName
	{
		get { return "focus_forge"; }
	}

	protected override bool CanPlaySequence
	{
		get { return Session.UserCurrent.m_tutorialCompleted.Contains("forge"); }
	}

	protected override void Start()
	{
		// Set in the shared context before base.Start runs.
		_sequenceContext["unit_rotation"] = Quaternion.Euler(0,180,0);

		base.Start();
	}

	protected override void Focus()
	{
		// ShouldOpenForge is a one-shot flag: it is cleared before the popup opens, so later focus
		// calls skip both steps until it is set again.
		if(Session.UserCurrent.ShouldOpenForge)
		{
			Session.UserCurrent.ShouldOpenForge = false;

			OpenPopup();
			base.Focus();
		}
	}

	public void OpenPopup()
	{
		if (Session.UserCurrent.m_tutorialCompleted.Contains("forge") == true)
		{
			GameObject forgeCampPopup = Resources.Load("UIPopupForgeCamp") as GameObject;
			// Skips opening when a popup with the same m_name is already shown; otherwise it
			// closes every other popup first.
			if (forgeCampPopup != null && PopupSystem.PopupDisplayed(forgeCampPopup.GetComponent<Popup>().m_name) == false)
			{
				AudioGlobalEmitter.PostEvent("UI_Clic_BuildingPlace", gameObject, null);
				PopupSystem.CloseAllPopups();
				PopupSystem.CreateAndShowPopup(forgeCampPopup, BlurMode.NoBlur);
			}
		}
	}

	protected override int GetCurrentBuildingLevel(bool p_delayedAnimation)
	{
		// Stays 0 until the forge tutorial is complete.
		int buildingLevel = 0; 
		if (Session.UserCurrent.m_tutorialCompleted.Contains("forge") == true)
		{
			buildingLevel = Session.UserCurrent.MasterLockLevel;
		}

		return buildingLevel;
	}

	protected override string GetHintLabel()
	{
		string campHintKey = "upgrade.troop.finished";
		string campHint = LanguageManager.GetStringForKey(campHintKey);
		return campHint;
	}
	
	protected override string GetAnimationUpgradeName()
	{		
		return "forge_anim_";
	}
	
	protected override Sprite GetBuyButtonSprite()
	{
		return m_icon;
	}
	
	public override bool IsUnlocked()
	{
		return Session.UserCurrent.BuildingIsUnlocked("forge", -1);
	}
	
	protected override bool CanBuy()
	{
		bool free = true;
		// free only names the value true: buying is offered while the tutorial is incomplete and
		// the forge building is unlocked.
		return (Session.UserCurrent.m_tutorialCompleted.Contains("forge") == false && IsUnlocked() == free);
	}
	
	protected override Price GetBuildingPrice()
	{
		// The forge costs nothing: zero Freemium1.
		return new Price(CurrencyType.Freemium1, 0);
	}
	
	protected override void CreateNewBuilding()
	{
		// BuyHandler is handed over as the completion callback.
		Tutorial.CompleteTutorial("forge", BuyHandler, null);
		UpdateDisplay(true);
		PlaySequence();
	}
	
	protected override void SendBuyNotification()
	{
	}
	
	protected override void SendBuyRequest()
	{
	}
}
