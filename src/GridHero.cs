/*
 * Builds a grid of hero cells when enabled and destroys them when disabled. The heroes come from
 * Session.OrderedHeroes, optionally limited to those with roster stock. Refresh binds each child
 * cell to the hero at the same index and passes it to whichever of UnitDataDisplay,
 * UnitStockDisplay, HeroChoice and HeroUpgrade the cell carries. HeroChoice calls back into
 * Refresh after a choice.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GridHero : MonoBehaviour
{
	//use this template and add component HeroChoice to be able to place a hero in the squad using this grid
	public GameObject m_cellHero;
	public Transform m_grid;
	public Image m_selectedHero;
	
	public bool m_hideHeroesNotOwned = false;
	
	private List<UnitData> _heroes;
	
	private void OnEnable()
	{
		if (m_selectedHero != null)
		{
			if(EditSquadSystem.SquadEdited != null && EditSquadSystem.SquadEdited.m_hero != null)
			{
				m_selectedHero.enabled = true;
				m_selectedHero.sprite = EditSquadSystem.SquadEdited.m_hero.m_imageFull;
			}
			else
			{
				m_selectedHero.enabled = false;
			}
		}
		
		_heroes = Session.OrderedHeroes;
		// With m_hideHeroesNotOwned false every hero is kept; otherwise only heroes whose roster
		// stock is non-null.
		_heroes = _heroes.FindAll(u => !m_hideHeroesNotOwned || Roster.GetStock(u) != null);
		
		for (int i = 0; i < _heroes.Count; i++)
		{
			GameObject cell = Instantiate(m_cellHero) as GameObject;
			cell.transform.SetParent(m_grid, false);
		}
		
		Refresh();
	}
	
	private void OnDisable()
	{
		// Destroy is deferred to the end of the frame, so childCount stays constant while this
		// loop runs.
		for (int i = 0 ; i < m_grid.childCount; ++i)
		{
			Transform t = m_grid.transform.GetChild(i);
			Destroy(t.gameObject);
		}
	}
	
	public void OpenBuyHero()
	{
		BuySystem.OpenBuyHero();
	}
	
	public void Refresh()
	{
		if (m_grid != null && m_cellHero != null)
		{
			for (int i = 0; i < m_grid.childCount; ++i)
			{
				Transform child = m_grid.GetChild(i);
				if (child != null)
				{
					UnitData unit = null;
					// Cells past the end of the hero list are bound to null.
					if (i < _heroes.Count)
						unit = _heroes[i];

					UpdateCellDisplay(child.gameObject, unit);
				}
			}
		}
	}
	
	private void UpdateCellDisplay(GameObject p_cell, UnitData p_unit)
	{
		var unitDataDisplay = p_cell.GetComponent<UnitDataDisplay>();
		if (unitDataDisplay != null)
		{
			unitDataDisplay.SetUnitData(p_unit, true, false);
		}

		UnitStockDisplay unitStockDisplay = p_cell.GetComponent<UnitStockDisplay>();
		if(unitStockDisplay != null)
		{
			// The stock display gets true in passive editing or outside edit mode.
			unitStockDisplay.SetUnitData(p_unit, Session.State == UserState.EditingPassive || !EditSquadSystem.EditMode);
		}

		HeroChoice choice = p_cell.GetComponent<HeroChoice>();
		if (choice != null)
		{
			// Marked selected when this hero is the edited squad's current hero.
			choice.Init(p_unit, this, EditSquadSystem.SquadEdited != null && EditSquadSystem.SquadEdited.m_hero == p_unit);
		}

		HeroUpgrade upgrade = p_cell.GetComponent<HeroUpgrade>();
		if (upgrade != null)
		{
			upgrade.Init(p_unit);
		}
	}
}
