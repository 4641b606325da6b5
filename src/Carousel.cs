/*
 * Lays out a scrolling list of cells in one row or one column. Refresh asks the data source to
 * rebuild the cells, which it does through AddCell and RemoveCell, then sizes the content rect to
 * hold them and places each cell in list order. Cell presses and closing are passed on to the
 * delegate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Carousel : MonoBehaviour
{
	public RectTransform m_list;

	public Vector2 m_cellSize;

	public float m_cellMargin;

	public CarouselType m_type;

	public float m_paddingLeft;

	public float m_paddingRight;

	public float m_paddingTop;

	public float m_paddingBottom;

	public ScrollRect m_scroll;

	public CarouselDataSource m_dataSource;

	public CarouselDelegate m_delegate;

	private List<GameObject> _cellActive = new List<GameObject>();

	public void RemoveCell(GameObject p_cell)
	{
		_cellActive.Remove(p_cell);
		Object.Destroy(p_cell);
	}

	public GameObject AddCell()
	{
		// Each cell is a copy of the data source's prefab; it gets a CarouselCell if none exists,
		// so presses can reach this carousel.
		GameObject cell = Object.Instantiate(m_dataSource.m_cell, Vector3.zero, Quaternion.identity);
		CarouselCell carouselCell = cell.GetComponentInChildren<CarouselCell>();
		if (carouselCell == null)
		{
			carouselCell = cell.AddComponent<CarouselCell>();
		}
		if (carouselCell != null)
		{
			carouselCell.m_carousel = this;
		}
		cell.transform.localScale = new Vector3(1f, 1f, 1f);
		// Passing false keeps the local scale and position set just above instead of converting
		// them to world space.
		cell.transform.SetParent(m_list, false);
		cell.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		_cellActive.Add(cell);
		return cell;
	}

	private void OnEnable()
	{
		Refresh();
	}

	private void RefreshContentSize()
	{
		Vector2 marginsSize = Vector2.zero;
		Vector2 cellsSize = m_cellSize;
		if (m_type == CarouselType.Horizontal)
		{
			// Margins sit only between cells; e.g. 3 cells 100 wide with margin 10 and padding 5
			// on each side give a width of 5 + 5 + 20 + 300 = 330.
			marginsSize.x = m_cellMargin * (_cellActive.Count - 1);
			cellsSize.x = m_cellSize.x * _cellActive.Count;
		}
		else
		{
			marginsSize.y = m_cellMargin * (_cellActive.Count - 1);
			cellsSize.y = m_cellSize.y * _cellActive.Count;
		}
		m_list.sizeDelta = new Vector2(m_paddingLeft + m_paddingRight + marginsSize.x + cellsSize.x, m_paddingTop + m_paddingBottom + marginsSize.y + cellsSize.y);
	}

	public void Refresh()
	{
		m_dataSource.UpdateCarouselData(this);
		RefreshContentSize();
		RefreshItemPositions();
	}

	private void RefreshItemPositions()
	{
		for (int i = 0; i < _cellActive.Count; i++)
		{
			RectTransform rectTransform = _cellActive[i].GetComponent<RectTransform>();
			if (rectTransform != null)
			{
				// In a row, cell i's center x is paddingLeft + width/2 + i × (width + margin);
				// e.g. width 100, margin 10, padding 5, i = 2 gives 275, with y at paddingBottom +
				// height/2.
				Vector3 position = new Vector3(m_paddingLeft + m_cellSize.x * 0.5f, m_paddingBottom, 0f);
				if (m_type == CarouselType.Horizontal)
				{
					position.x += m_cellSize.x * i;
					position.x += m_cellMargin * i;
					position.y += m_cellSize.y * 0.5f;
				}
				else
				{
					// Vertical cells stack downward from the top padding, each one a cell plus
					// margin lower.
					position.y = 0f - m_paddingTop;
					position.y -= m_cellSize.y * i;
					position.y -= m_cellMargin * i;
					position.y -= m_cellSize.y * 0.5f;
				}
				rectTransform.anchoredPosition = position;
			}
		}
	}

	public void CellPressed(GameObject p_cell)
	{
		if (m_delegate != null)
		{
			m_delegate.CellPressed(this, p_cell);
		}
	}

	public void Switch()
	{
		base.gameObject.SetActive(!base.gameObject.activeSelf);
	}

	public void Display()
	{
		base.gameObject.SetActive(true);
	}

	/// <summary>
	/// The delegate is told before the object is deactivated.
	/// </summary>
	public void Close()
	{
		if (m_delegate != null)
		{
			m_delegate.OnClose(this);
		}
		base.gameObject.SetActive(false);
	}
}
