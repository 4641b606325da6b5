/*
 * Shows one in-app product in a store cell. Name and price come from the product itself; image and
 * premium amount come from the matching entry in Session.Data.m_productData.
 */
using UnityEngine;
using UnityEngine.UI;

using Unity.EVDENIX;

public class InAppProductDisplay : MonoBehaviour 
{
	public InAppProduct m_product;
	
	public Text m_name;
	public Text m_amount;
	public Text m_price;
	public Image m_image;

	public void SetInAppProduct(InAppProduct p_bankPack)
	{
		if (p_bankPack != null)
		{
			m_product = p_bankPack;
			
			InAppProductData data = null;
			// Matches by Android id only; with no match, the image and amount keep their previous
			// values.
			data = Session.Data.m_productData.Find (delegate(InAppProductData p) 
			                                        {
				return p.m_androidId == m_product.ProductId;
			} );
			
			if (data != null)
			{		
				m_image.sprite = data.m_image;
				m_amount.text = data.m_amount.Value(CurrencyType.Premium).ToString();
			}
			
			m_name.text = m_product.Title;
			m_price.text = m_product.Price + " " + m_product.CurrencyCode;
		}
	}
}
