/*
 * One hero cell's selection logic. Init stores the hero, the owning grid and the selected state,
 * and shows the tutorial arrow only on the edit-squad tutorial step for the dwarf name key. Choose
 * tries to put the hero into the edited squad, swapping heroes with another active squad that
 * already holds it, or shows an error when the hero is used up. Choose always finishes by
 * refreshing the grid.
 */
using UnityEngine;
using System.Collections.Generic;
using EVDENIX.Unity;

public class HeroChoice : MonoBehaviour
{
	public GameObject m_tutoArrow;
	public GameObject m_selected;

	private UnitData _unit;
	private GridHero _grid;
	private bool _isSelected;

	public void Init(UnitData p_unit, GridHero p_grid, bool p_selected)
	{
		_unit = p_unit;
		_grid = p_grid;
		_isSelected = p_selected;
		m_selected.SetActive(_isSelected);

		if (m_tutoArrow != null)
		{
			m_tutoArrow.SetActive(Session.UserCurrent.TutoState == TutorialState.Step01_EditSquad && _unit != null && _unit.m_nameKey == "unit.dwarf.name");
		}
	}

	public void Choose()
	{
		if (_unit != null)
		{
			var error = Roster.HasUnit(_unit);
			// && binds tighter than ||: it is accepted when the roster has no error, when the hero
			// is already the edited squad's hero, or when all copies are used while editing the
			// active army in edit mode.
			if (error == RosterError.None || (EditSquadSystem.SquadEdited != null && EditSquadSystem.SquadEdited.m_hero == _unit || ((error & RosterError.AllUnitsUsed) != 0) && Session.State == UserState.EditingActive && EditSquadSystem.EditMode))
			{
				bool unitRemovedFromOldSquad = false;

				// Swap: each active squad holding this hero is given the edited squad's current
				// hero, which is removed from the edited squad.
				if(((error & RosterError.AllUnitsUsed) != 0) && Session.State == UserState.EditingActive)
				{
					List<Squad> squads = Session.UserCurrent.ActiveArmy.m_squads;
					for (int i = 0; i < squads.Count; ++i)
					{
						Squad squad = squads[i];
						if (squad.m_hero == _unit)
						{
							unitRemovedFromOldSquad = true;

							UnitData unitToRemove = EditSquadSystem.SquadEdited.m_hero;
							EditSquadSystem.SquadEdited.RemoveUnit(unitToRemove);
							squad.AddUnit(unitToRemove, true, true);
						}
					}
				}

				// An edited squad with no troop type counts as empty; AddUnit then gets false as
				// its second argument.
				bool squadWasEmpty = (EditSquadSystem.SquadEdited != null && EditSquadSystem.SquadEdited.UnitType == null);

				if (EditSquadSystem.SquadEdited != null && EditSquadSystem.SquadEdited.AddUnit(_unit, !squadWasEmpty, true))
				{
					AudioGlobalEmitter.PostEvent(_unit.m_soundSelection);
					if (EditSquadSystem.SquadEdited.m_group != null)
					{
						EditSquadSystem.SquadEdited.m_group.AnimTeleportation();
					}
					// An empty squad or a swap moves on to troop selection; otherwise editing
					// closes.
					if (squadWasEmpty || unitRemovedFromOldSquad)
					{
						EditSquadSystem.SelectTroop();
					}
					else
					{
						EditSquadSystem.Close(true);
					}
				}
			}
			else if((error & RosterError.AllUnitsUsed) != 0)
			{
				// The message key differs for the active army and for the defensive one.
				if (Session.State == UserState.EditingActive)
				{
					string tErrMsg = LanguageManager.GetStringForKey("squad.hero.used").Replace("[HERO_NAME]", _unit.LocalizedName);
					Tutorial.DisplayError(tErrMsg,false);
				}
				else
				{
					string tErrMsg = LanguageManager.GetStringForKey("squad.hero.defUsed").Replace("[HERO_NAME]", _unit.LocalizedName);
					Tutorial.DisplayError(tErrMsg,false);
				}
			}
		}

		if (_grid != null)
		{
			// Runs after every choice, accepted or not, so selection marks are redrawn.
			_grid.Refresh();
		}
	}
}
