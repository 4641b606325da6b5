/*
 * Shows a price as currency badges, one per container, up to the number of containers.
 * AddDisplayTo instantiates the prefab under a parent and positions it vertically. SetPrice hides
 * every badge, then fills them in order with the nonzero amounts, premium first. When stretching
 * is on, it lets exactly two visible badges share the width.
 */
using EVDENIX.Unity;
using UnityEngine;
using System.Collections.Generic;

public class MultiResourcesDisplay : MonoBehaviour 
{
	public List<PriceContainer> m_priceContainers;
	public bool m_stretchContainers = true;

	public Price m_price;

    public static MultiResourcesDisplay AddDisplayTo(RectTransform p_parent, string p_resourceName = "MultiResourcesDisplay")
	{
        MultiResourcesDisplay resource = Resources.Load<MultiResourcesDisplay>(p_resourceName);
		MultiResourcesDisplay instance = Instantiate<MultiResourcesDisplay>(resource);
        RectTransform instanceT = instance.GetComponent<RectTransform>();
        instanceT.SetParent(p_parent, false);

        float height = p_parent.sizeDelta.y;
		UnityEngine.UI.LayoutElement layoutElement  = p_parent.GetComponent<UnityEngine.UI.LayoutElement>();
		if (layoutElement != null && layoutElement.minHeight > 0)
		{
			height = layoutElement.minHeight;
		}
		// Offsets by the part of the parent's height above the pivot; for example, height 100 with
		// pivot y 0.5 gives 50. A positive LayoutElement min height replaces the sizeDelta height.
		instanceT.anchoredPosition = new Vector2(0, height * (1f-instanceT.pivot.y));

		return instance;
	}

    public void SetLocalizationKey(string p_localizationKey, string p_localizationReplaceKey = null)
    {
        for (int i = 0; i < m_priceContainers.Count; i++)
        {
            m_priceContainers[i].SetLocalizationKey(p_localizationKey, p_localizationReplaceKey);
        }
    }

	public void SetPrice(Price p_price, bool p_displayState = true, bool p_hideBackground = false)
	{
		m_price = p_price;
		HideAll();

		if (p_price != null)
		{
			int displayedCount = 0;
            // A new list, so moving premium to the front leaves the price's own list in its order.
            List<Money> displayedCurrencies = new List<Money>(p_price.m_values);
            Money premium = p_price.m_values.Find(m => m.m_currency == CurrencyType.Premium);
            if (premium != null)
            {
                // Move it first
                displayedCurrencies.Remove(premium);
                displayedCurrencies.Insert(0, premium);
            }

            for (int i = 0; i < displayedCurrencies.Count; i++)
			{
                Money currency = displayedCurrencies[i];
				if (currency.m_value != 0)
				{
                    // Nonzero amounts beyond the container count are counted but not shown.
                    if (displayedCount < m_priceContainers.Count)
                    {
                        m_priceContainers[displayedCount].gameObject.SetActive(true);
                        m_priceContainers[displayedCount].UpdateWith(currency, p_displayState, p_hideBackground);
                    }

					displayedCount++;
				}
			}
		}

		if (m_stretchContainers)
		{
			int activeCount = 0;
            for (int i = 0; i < m_priceContainers.Count; i++)
			{
                PriceContainer priceContainer = m_priceContainers[i];
				if (priceContainer.gameObject.activeSelf)
				{
					activeCount ++;
				}
			}

			for (int i = 0; i < m_priceContainers.Count; i++)
			{
                UnityEngine.UI.LayoutElement layoutElement = m_priceContainers[i].GetComponent<UnityEngine.UI.LayoutElement>();
				if (layoutElement != null)
				{
					// Flexible width is 1 only when exactly two containers are active. With one,
					// or with three or more, all stay at 0.
					layoutElement.flexibleWidth = activeCount == 2 ? 1 : 0;
				}
			}
		}
	}

	public void HideAll()
	{
		for (int i = 0; i < m_priceContainers.Count; i++)
		{
			PriceContainer priceContainer = m_priceContainers[i];
			priceContainer.gameObject.SetActive(false);
		}
	}
}
