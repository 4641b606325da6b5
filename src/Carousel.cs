using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scroll list that lays out cells in one row or column and sizes the content to fit.
/// </summary>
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
		// Removal takes effect in layout only after the next Refresh.
		Object.Destroy(p_cell);
	}

	public GameObject AddCell()
	{
		// Cells lacking a CarouselCell get one so presses can reach this carousel.
		GameObject gameObject = Object.Instantiate(m_dataSource.m_cell, Vector3.zero, Quaternion.identity) as GameObject;
		CarouselCell carouselCell = gameObject.GetComponentInChildren<CarouselCell>();
		if (carouselCell == null)
		{
			carouselCell = gameObject.AddComponent<CarouselCell>();
		}
		if (carouselCell != null)
		{
			carouselCell.m_carousel = this;
		}
		gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
		// Passing false keeps the local layout instead of preserving world position.
		gameObject.transform.SetParent(m_list, false);
		gameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		_cellActive.Add(gameObject);
		return gameObject;
	}

	private void OnEnable()
	{
		Refresh();
	}

	private void RefreshContentSize()
	{
		Vector2 zero = Vector2.zero;
		Vector2 cellSize = m_cellSize;
		if (m_type == CarouselType.Horizontal)
		{
			// Margins go only between cells, e.g. 3 cells with margin 10 add 20; with none the
			// result is negative.
			zero.x = m_cellMargin * (float)(_cellActive.Count - 1);
			cellSize.x = m_cellSize.x * (float)_cellActive.Count;
		}
		else
		{
			zero.y = m_cellMargin * (float)(_cellActive.Count - 1);
			cellSize.y = m_cellSize.y * (float)_cellActive.Count;
		}
		m_list.sizeDelta = new Vector2(m_paddingLeft + m_paddingRight + zero.x + cellSize.x, m_paddingTop + m_paddingBottom + zero.y + cellSize.y);
	}

	public void Refresh()
	{
		// The data source adds or removes cells before size and positions are recomputed.
		m_dataSource.UpdateCarouselData(this);
		RefreshContentSize();
		RefreshItemPositions();
	}

	private void RefreshItemPositions()
	{
		for (int i = 0; i < _cellActive.Count; i++)
		{
			GameObject gameObject = _cellActive[i];
			RectTransform component = gameObject.GetComponent<RectTransform>();
			if (component != null)
			{
				// Horizontal x centres start at left padding plus half a cell, e.g. cell 100,
				// margin 10, padding 5 puts cell 2 at 275.
				Vector3 zero = new Vector3(m_paddingLeft + m_cellSize.x * 0.5f, m_paddingBottom, 0f);
				if (m_type == CarouselType.Horizontal)
				{
					zero.x += m_cellSize.x * (float)i;
					zero.x += m_cellMargin * (float)i;
					zero.y += m_cellSize.y * 0.5f;
				}
				else
				{
					// Vertical cells stack downward from the top padding, each one a cell plus
					// margin lower.
					zero.y = 0f - m_paddingTop;
					zero.y -= m_cellSize.y * (float)i;
					zero.y -= m_cellMargin * (float)i;
					zero.y -= m_cellSize.y * 0.5f;
				}
				component.anchoredPosition = zero;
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

	public void Close()
	{
		if (m_delegate != null)
		{
			// Delegate is told before the object is hidden.
			m_delegate.OnClose(this);
		}
		base.gameObject.SetActive(false);
	}
}
