/*
 * One selectable unit entry in a troop grid. Init stores the unit, the grid and the selection
 * state, and toggles the selection markers and the tutorial arrow. Choose assigns the unit to the
 * squad being edited when the roster allows it, shows an error otherwise, and always refreshes the
 * grid afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using EVDENIX;

public class TroopChoice : MonoBehaviour
{
    public List<GameObject> m_selectionObjects;
    public GameObject m_tutoArrow;
	
	private UnitData _unit;
	private GridTroop _grid;
	private bool _isSelected;

    public void Init(UnitData p_unit, GridTroop p_grid, bool p_selected)
    {
		_unit = p_unit;
		_grid = p_grid;
		_isSelected = p_selected;

        for(int i = 0 ; i < m_selectionObjects.Count ; ++i)
        {
            GameObject selection = m_selectionObjects[i];
            selection.SetActive(_isSelected);
        }

        if(m_tutoArrow != null)
        {
            // The arrow appears only on the peasant entry during the Training_First tutorial
            // state.
            m_tutoArrow.SetActive(Session.UserCurrent.TutoState == TutorialState.Training_First && _unit != null && _unit.m_nameKey == "unit.peasant.name");
        }       
    }

	public void Choose()
	{		
		// The method does nothing when no squad is being edited or when the squad already uses
		// this unit type.
		if(_unit != null && EditSquadSystem.SquadEdited != null && EditSquadSystem.SquadEdited.UnitType != _unit)
		{
			RosterError error = Roster.HasUnit(_unit);

			// A CampTooSmall result still lets the unit be assigned.
			if(error == RosterError.OK || error == RosterError.CampTooSmall)
			{
				// A squad without a unit type holds only its hero. The hero is taken off and added
				// back as a unit before Fill, and in PVE edition its modifiers are first reset to
				// the stage's unit level.
				if(EditSquadSystem.SquadEdited.UnitType == null)
				{
					// Remove the hero
					UnitData hero = EditSquadSystem.SquadEdited.m_hero;
                    EditSquadSystem.SquadEdited.m_hero = null;
                                        
                    if(Session.PVEEdition)
                    {
                        Session.PlanEdited.m_modifiers[hero.m_nameKey] = PVEUnitEvolutionData.GetModifierListForUnit(hero, Session.PVEEditionStage.m_unitsLevel);
                    }

                    EditSquadSystem.SquadEdited.AddUnit(hero, true, true);
				}

                EditSquadSystem.SquadEdited.Fill(_unit, true);

                if(EditSquadSystem.SquadEdited.m_group != null)
                {
                    EditSquadSystem.SquadEdited.m_group.AnimTeleportation();
                }
                
				EditSquadSystem.Close(true);
			}
			else if((error & RosterError.NoCamp) != 0)
			{
                string errorMsg = CampaignStage.CampaignLockedString(_unit);
				Tutorial.DisplayError(errorMsg, true);
			}
			else if((error & RosterError.AllUnitsUsed) != 0)
			{
				Tutorial.DisplayError("unit.allused", true);
			}
		}

		if(_grid != null)
		{
			_grid.Refresh();
        }
    }
}
