/*
 * Starts a purchase when a store cell is pressed: CellPressed records the cell's product and calls
 * Buy, which passes that cell's product id to InAppStoreSystem.BuyProduct.
 */
using UnityEngine;

using Unity.EVDENIX;

public class CarouselDelegateInAppStore : CarouselDelegate
{
	private InAppProduct _productSelected;
	
	public override void CellPressed(Carousel p_carousel, GameObject p_cell) 
	{
		InAppProductDisplay item = p_cell.GetComponent<InAppProductDisplay>();
		if (item != null)
		{
			_productSelected = item.m_product;
			Buy(p_cell);
		}
	}
	
	public void Buy(GameObject p_cell)
	{
		if (_productSelected != null)
		{
			InAppStoreSystem.BuyProduct(p_cell.GetComponent<InAppProductDisplay>().m_product.ProductId);
		}
	}
}
