/*
 * Creates m_maxCells troop cells once in Awake and rebinds them on every enable or Refresh.
 * Refresh first shows the edited squad's hero in the hero displays. It then lists the non-hero
 * units whose availability is not No, in Session.AllUnits order, and binds them to cells by index,
 * hiding cells with no unit. Each cell receives its unit through optional display, popup, stock,
 * choice and squad-size components.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class GridTroop : MonoBehaviour
{
	public int m_maxCells = 10;
	public bool m_editSquad = true;
	public GameObject m_cellTroop;
	public Transform m_grid;
	public UnitDataDisplay m_heroDisplay;
	public UnitStockDisplay m_heroStockDisplay;

	private void Awake()
	{
		for (int i = 0 ; i < m_maxCells; ++i)
		{
			GameObject cell = Instantiate(m_cellTroop) as GameObject;
			cell.transform.SetParent(m_grid, false);
		}
	}

	private void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		//refresh hero
		if (m_editSquad && m_heroDisplay != null)
		{
			if (EditSquadSystem.SquadEdited != null && EditSquadSystem.SquadEdited.m_hero != null)
			{
				m_heroDisplay.SetUnitData(EditSquadSystem.SquadEdited.m_hero);
				// m_heroStockDisplay is used without a null check, so it must be assigned whenever
				// m_heroDisplay is.
				m_heroStockDisplay.SetUnitData(EditSquadSystem.SquadEdited.m_hero, true);
			}
			else
			{
				m_heroDisplay.SetUnitData(null);
				m_heroStockDisplay.SetUnitData(null, true);
			}
		}
		
		//refresh troops
		if (m_grid != null && m_cellTroop != null && (!m_editSquad || EditSquadSystem.SquadEdited != null))
		{
			
			List<UnitData> units = new List<UnitData>();
			
			units.AddRange(Session.AllUnits.FindAll(c => !c.m_isHero && !(c.m_availability == Availability.No)).ToList());
			
			for (int i = 0; i < m_maxCells; ++i)
			{
				// Relies on the grid holding at least m_maxCells children, which Awake creates.
				Transform child = m_grid.GetChild(i);
				if (child != null)
				{
					UnitData unit = null;
					if (i < units.Count)
						unit = units[i];
					
					// With 10 cells and 6 listed units, cells 6 to 9 are hidden and bound to null.
					child.gameObject.SetActive(unit != null);
					UpdateCellDisplay(child.gameObject, unit);
				}
			}
		}
	}

	private void UpdateCellDisplay(GameObject p_cell, UnitData p_unit)
	{
		UnitDataDisplay unitDataDisplay = p_cell.GetComponent<UnitDataDisplay>();
		if (unitDataDisplay != null)
		{
			unitDataDisplay.SetUnitData(p_unit);
		}

		UnitPopup unitPopup = p_cell.GetComponent<UnitPopup>();
		if (unitPopup != null && unitPopup.m_button != null)
		{
			unitPopup.m_button.SetActive(p_unit != null);
		}

		UnitStockDisplay unitStockDisplay = p_cell.GetComponent<UnitStockDisplay>();
		if(unitStockDisplay != null)
		{
			unitStockDisplay.SetUnitData(p_unit, true);
		}

		TroopChoice choice = p_cell.GetComponent<TroopChoice>();
		if (choice != null)
		{
			// Selected when the unit is the edited squad's troop type.
			choice.Init(p_unit, this, EditSquadSystem.SquadEdited != null && EditSquadSystem.SquadEdited.UnitType == p_unit);
		}

		TroopSquadSizeDisplay squadSizeDisplay = p_cell.GetComponent<TroopSquadSizeDisplay>();
		if (squadSizeDisplay != null && m_heroDisplay != null)
		{
			// Squad size is computed against the hero currently shown in m_heroDisplay.
			squadSizeDisplay.SetUnitForHero(m_heroDisplay.m_unit, p_unit);
		}
	}
}
