/*
 * Fills a carousel with every unit whose hero flag matches m_hero and whose availability is not
 * No. Existing cells are reused in order, and a new cell is added for each unit left over. A cell
 * with no UnitDataDisplay holding a unit is removed, and so is any cell once the units run out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CarouselDataSourceUnit : CarouselDataSource
{
	public bool m_hero = false;
	
	public override void UpdateCarouselData(Carousel p_carousel)
	{
		List<UnitData> units = new List<UnitData>();
        units.AddRange(Session.AllUnits.FindAll(c => c.m_isHero == m_hero && c.m_availability != Availability.No).ToList());

        // Units are taken from the front of the list, so the cells keep list order. With 5 units
        // and 3 usable cells, the 3 cells are updated and 2 cells are added.
        for (int i = 0; i < p_carousel.m_list.childCount; ++i)
		{
			GameObject cell = p_carousel.m_list.GetChild(i).gameObject;
			if (cell != null)
			{
				UnitDataDisplay display = cell.GetComponent<UnitDataDisplay>();
				if (display != null && display.m_unit != null && units.Count > 0)
				{
					UpdateCellDisplay(cell, units[0]);
					units.RemoveAt(0);
				}
				else
				{
					p_carousel.RemoveCell(cell);
				}
			}
		}

		for (int i = 0; i < units.Count; ++i)
		{
			UnitData unit = units[i];

			GameObject cell = p_carousel.AddCell();
			UpdateCellDisplay(cell, unit);
		}
	}

	private void UpdateCellDisplay(GameObject p_cell, UnitData p_unit)
	{
		UnitDataDisplay display = p_cell.GetComponent<UnitDataDisplay>();
		if (display != null)
		{
			// The price element is shown only when the cell gets a unit.
			if (p_unit != null)
			{
				if (display.m_price != null)
				{
					display.m_price.gameObject.SetActive(true);
				}
			}
			else
			{
				if (display.m_price != null)
				{
					display.m_price.gameObject.SetActive(false);
				}
			}

			display.SetUnitData(p_unit, true, false);
		}

		BuyHeroCell buyHeroCell = p_cell.GetComponent<BuyHeroCell>();
		if (buyHeroCell != null && p_unit != null)
		{
			buyHeroCell.SetUnitData(p_unit);
		}
	}
}
