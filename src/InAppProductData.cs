/*
 * Per-product store record tying store ids to a name, premium amount and image.
 */
using UnityEngine;

[System.Serializable]
public class InAppProductData 
{
	public string m_name;
	public string m_appleProduct;
	public string m_appleId;
	public string m_androidId;
	public Price m_amount;
	public Sprite m_image;
}
