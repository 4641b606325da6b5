/*
 * Base component whose empty virtual hook subclasses override to fill a carousel.
 */
using UnityEngine;

public class CarouselDataSource : MonoBehaviour {

	public GameObject m_cell;
	
	public virtual void UpdateCarouselData(Carousel p_carousel)
	{
		
	}
}
