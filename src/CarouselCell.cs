/*
 * Forwards a pointer click on this cell to its carousel, passing the assigned base object or, when
 * none is set, this object itself; nothing happens without a carousel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CarouselCell : MonoBehaviour, IPointerClickHandler 
{
	[HideInInspector]
	public Carousel m_carousel;

	public GameObject m_baseGameObject;
	
	public void OnPointerClick(PointerEventData p_data)
	{
		CellPressed();
    }

    public void CellPressed()
    {
        if (m_carousel != null)
        {
            m_carousel.CellPressed(m_baseGameObject == null ? gameObject : m_baseGameObject);
        }
    }
}
