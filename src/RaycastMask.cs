/*
 * Filters UI raycasts on an Image so that only points over opaque enough sprite pixels count as
 * hits. IsRaycastLocationValid maps the screen point into the rect and then to a pixel of the
 * sprite's texture. Sliced images are mapped by their borders, and all other types by proportional
 * scaling. A hit is accepted when alpha is above 0.3. If the texture is not readable, the
 * component logs an error, removes itself and rejects the hit.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Image))]
public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter 
{
	Image _image;
	Sprite _sprite;

	void Start()
	{
		_image = GetComponent<Image>();
	}

	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
	{
		_sprite = _image.sprite;
		var rt = (RectTransform)transform;

		// Convert to local point
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, sp, eventCamera, out localPoint);
		// Shifts the point from pivot-relative to bottom-left-relative. Example: width 200 with
		// pivot 0.5 turns local x -100 into 0.
		var localPointWithPivotSet = new Vector2 (localPoint.x + rt.pivot.x * rt.rect.width, localPoint.y + rt.pivot.y * rt.rect.height);
		var spriteRect = _sprite.textureRect;
		var buttonRect = rt.rect;

		// Convert to sprite local pixel position
		int x = 0, y = 0;
		switch (_image.type) 
		{
			case Image.Type.Sliced:
				var border = _sprite.border;
				// Inside the left or bottom border, pixels map one to one from the sprite's near
				// edge. Inside the right or top border, they map one to one from the far edge.
				// Between the borders, the stretched centre is scaled back to the sprite's centre
				// span.
				if (localPointWithPivotSet.x < border.x) 
				{
					x = Mathf.FloorToInt (spriteRect.x + localPointWithPivotSet.x);
				} 
				else 
				{
					if (localPointWithPivotSet.x > buttonRect.width - border.z) 
					{
						x = Mathf.FloorToInt (spriteRect.x + spriteRect.width - (buttonRect.width - localPointWithPivotSet.x));
					} 
					else 
					{
						// Example: rect width 300, borders 10 and 10, sprite width 50, and x 155
						// give 10 + 145 / 280 * 30, about 25.5, which floors to 25 past
						// spriteRect.x.
						x = Mathf.FloorToInt (spriteRect.x + border.x + (localPointWithPivotSet.x - border.x) / (buttonRect.width - border.x - border.z) * (spriteRect.width - border.x - border.z));
					}
				}
				if (localPointWithPivotSet.y < border.y) 
				{
					y = Mathf.FloorToInt (spriteRect.y + localPointWithPivotSet.y);
				} 
				else 
				{
					if (localPointWithPivotSet.y > buttonRect.height - border.w) 
					{
						y = Mathf.FloorToInt (spriteRect.y + spriteRect.height - (buttonRect.height - localPointWithPivotSet.y));
					} 
					else 
					{
						y = Mathf.FloorToInt (spriteRect.y + border.y + (localPointWithPivotSet.y - border.y) / (buttonRect.height - border.y - border.w) * (spriteRect.height - border.y - border.w));
					}
				}
				break;
			case Image.Type.Filled: case Image.Type.Simple:
			default:
				// Scales proportionally. Example: sprite width 64, rect width 128 and x 32 give
				// pixel 16 past spriteRect.x.
				x = Mathf.FloorToInt (spriteRect.x + spriteRect.width * localPointWithPivotSet.x / buttonRect.width);
				y = Mathf.FloorToInt (spriteRect.y + spriteRect.height * localPointWithPivotSet.y / buttonRect.height);
				break;
		}

		// Check pixel color alpha value
		try
		{
			// GetPixel throws UnityException on a texture that is not readable; the catch below
			// handles that.
			var color = _sprite.texture.GetPixel(x,y);
			return color.a > .3f;
            
		}
		catch (UnityException)
		{
			Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
			Destroy(this);
			return false;
		}
	}
}
