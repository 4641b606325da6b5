/*
 * Shows one unit's evolutions in a fixed grid of m_maxCells cells created in Awake. Refresh runs
 * on enable and on SetUnitData and binds the evolutions to child cells by index. It passes each
 * evolution to the cell's UnitEvolutionDisplay and configures its CellSelectionDisplay for
 * selection events. Subclasses can replace the cell creation, the evolution source and the
 * per-cell binding.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridUnitEvolution : MonoBehaviour
{
	public SortType m_sortType;
	public string m_cellIdentifier;
	public int m_maxCells;
	public GameObject m_cellUnitEvolution;
	public Transform m_grid;
	public bool m_showSelection = true;

	private UnitData _unitData;

	public void SetUnitData(UnitData p_unitData)
	{
		_unitData = p_unitData;
		Refresh();
	}

	private void Awake()
	{
		Initialize();
	}

	protected virtual void Initialize()
	{
		for (int i = 0; i < m_maxCells; ++i)
		{
			GameObject cell = Instantiate(m_cellUnitEvolution) as GameObject;
			cell.transform.SetParent(m_grid, false);
		}
	}

	private void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		if (m_grid != null && m_cellUnitEvolution != null)
		{
			List<UnitEvolution> evolutions = GetEvolutions();
			// Null while no unit is set, in which case cells keep whatever they showed before.
			if (evolutions != null)
			{
				for (int i = 0; i < m_maxCells; ++i)
				{
					// Relies on the grid holding at least m_maxCells children.
					Transform child = m_grid.GetChild(i);
					if (child != null)
					{
						UnitEvolution evolution = null;
						// Slots beyond the list are bound to null.
						if (i < evolutions.Count)
							evolution = evolutions[i];

						UpdateCellDisplay(child.gameObject, evolution);
					}
				}
			}
		}
	}

	protected virtual List<UnitEvolution> GetEvolutions()
	{
		List<UnitEvolution> evolutions = null;
		if (_unitData != null)
		{
			evolutions = UnitEvolutionsContainer.GetUnitEvolutions(_unitData, m_sortType, false);
		}
		return evolutions;
	}

	protected virtual void UpdateCellDisplay(GameObject p_cell, UnitEvolution p_unitEvolution)
	{
		UnitEvolutionDisplay unitEvolutionDisplay = p_cell.GetComponent<UnitEvolutionDisplay>();
		if (unitEvolutionDisplay != null)
		{
			unitEvolutionDisplay.SetUnitEvolution(p_unitEvolution);
		}

		CellSelectionDisplay cellSelectionDisplay = p_cell.GetComponent<CellSelectionDisplay>();
		if (cellSelectionDisplay != null)
		{
			cellSelectionDisplay.m_showSelection = m_showSelection;
			// The evolution becomes the cell's selection payload, tagged with this grid's
			// identifier.
			cellSelectionDisplay.m_object = p_unitEvolution;
			cellSelectionDisplay.m_cellIdentifier = m_cellIdentifier;
		}
	}
}
