/*
 * Base component with empty virtual callbacks for carousel cell presses and closing.
 */
using UnityEngine;

public class CarouselDelegate : MonoBehaviour {
	
	public virtual void CellPressed(Carousel p_carousel, GameObject p_cell)
	{
		
	}

	public virtual void OnClose(Carousel p_carousel)
	{
		
	}
}
