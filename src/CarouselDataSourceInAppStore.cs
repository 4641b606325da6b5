/*
 * Fills a store carousel with one cell per in-app product, cheapest first. Start subscribes this
 * object to notifications and refreshes the carousel once. HandleEvent refreshes it again on each
 * InAppStoreUpdateEvent. UpdateCarouselData then rebuilds every cell from
 * InAppManager.ProductList.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.EVDENIX;

public class CarouselDataSourceInAppStore : CarouselDataSource
{
	public Carousel m_carousel;
	private List<InAppProduct> _list = new List<InAppProduct>();

	private void Start()
	{
		NotificationSystem.Subscribe(this, false);
		if (m_carousel != null)
		{
			m_carousel.Refresh();
		}
	}
	
	public void HandleEvent(InAppStoreUpdateEvent p_event)
	{
		if (m_carousel != null)
		{
			m_carousel.Refresh();
		}
	}
	
	public override void UpdateCarouselData(Carousel p_carousel)
	{
		_list.Clear();
		_list.AddRange(InAppManager.ProductList);
		
		// Sorts by ascending RawPrice, so a pack priced 0.99 comes before one priced 4.99.
		_list.Sort(delegate(InAppProduct x, InAppProduct y)
		           {
			return x.RawPrice.CompareTo(y.RawPrice);
		});
		
		for (int i=0; i<p_carousel.m_list.childCount; ++i)
		{
			GameObject cell = p_carousel.m_list.GetChild(i).gameObject;
			if (cell != null)
			{
				p_carousel.RemoveCell(cell);
			}
		}
		
		for (int i=0; i<_list.Count; ++i)
		{
			InAppProduct product = _list[i];
			
			GameObject obj = p_carousel.AddCell();
			// Each added cell needs an InAppProductDisplay, or the next line throws.
			InAppProductDisplay display = obj.GetComponent<InAppProductDisplay>();
			display.SetInAppProduct(product);			
		}
	}
}
