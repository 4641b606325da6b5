/*
 * Static helpers that each build a new ARGB32 texture with mipmaps from a source texture, apply
 * one colour filter and leave the source unchanged. The source must be readable for GetPixels and
 * GetPixel to succeed.
 */
using UnityEngine;

public static class ImageProcess
{
	//SEPIA LOOK
	public static Texture2D SetSepia(Texture2D t)
	{
		Texture2D copy = new Texture2D(t.width, t.height,TextureFormat.ARGB32,true);
		Color[] pixels = t.GetPixels();
		
		for (int p = 0; p < pixels.Length; ++p)
		{
			var a = pixels[p].a;
			
			// Luma-weighted grey. Example: pure red (1,0,0) gives 0.299, which the tint below
			// turns into about (0.299, 0.284, 0.245).
			float g = pixels[p].r * .299f + pixels[p].g * .587f + pixels[p].b * .114f;
			
			Color sepia = new Color( g, g, g );
			
			pixels[p] = new Color(sepia.r * 1f,sepia.g * 0.95f,sepia.b * 0.82f,a);
		}
		
		copy.SetPixels( pixels );
		copy.Apply();
		
		return copy;
	}
	
	//GRAYSCALE LOOK
	public static Texture2D SetGrayscale(Texture2D t)
	{
		Texture2D copy = new Texture2D(t.width, t.height,TextureFormat.ARGB32,true);
		Color[] pixels = t.GetPixels();
		
		for (int p = 0; p < pixels.Length; ++p)
		{
			// Takes the plain mean of the three channels. The three-argument Color constructor
			// sets alpha to 1, so the result is opaque.
			pixels[p] = new Color((pixels[p].r + pixels[p].g + pixels[p].b)/3, (pixels[p].r + pixels[p].g + pixels[p].b)/3, (pixels[p].r + pixels[p].g + pixels[p].b)/3 );
		}
		
		copy.SetPixels( pixels );
		copy.Apply();;
		
		return copy;
	}
	
	//PIXELATE LOOK
	public static Texture2D SetPixelate(Texture2D t, int size)
	{
		Texture2D copy = new Texture2D(t.width, t.height,TextureFormat.ARGB32,true);
		Rect r = new Rect(0, 0, t.width, t.height);
		
		// Walks size-by-size blocks from the bottom-left corner and fills each block with the
		// colour of its centre pixel. A size of zero or less never advances the loops.
		for (int w = (int)r.x; w < r.x + r.width && w < t.width; w+=size)
		{
			for (int h = (int)r.y; h < r.y + r.height && h < t.height; h+=size)
			{
				int middleX = size / 2;
				int middleY = size / 2;
				
				// Pulls the sample point back inside the texture for partial blocks at the right
				// or top edge. Example: width 10 and size 4 give a block at w 8 with middleX 2; 8
				// + 2 = 10 is outside, so middleX drops to 1 and x 9 is sampled.
				while (w + middleX >= t.width)
				{
					--middleX;
				}
				while (h + middleY >= t.height)
				{
					--middleY;
				}
				
				Color c = t.GetPixel(w + middleX,h + middleY);
				
				for (int n = w; (n < w + size) && (n < t.width); ++n)
				{
					for (int m = h; (m < h + size) && (m < t.height); ++m)
					{
						copy.SetPixel (n,m,c);
					}
				}
			}
		}
		copy.Apply();
		
		return copy;
	}

	//NEGATIVE LOOK
	public static Texture2D SetNegative(Texture2D t)
	{
		Texture2D copy = new Texture2D(t.width, t.height,TextureFormat.ARGB32,true);

		Color[] pixels = t.GetPixels();
		

		for (int n = 0; n < pixels.Length; ++n)
		{
			Color c = pixels[n];
			// Inverts each colour channel; as in grayscale, alpha becomes 1.
			pixels[n] = new Color(1f - c.r,1f - c.g,1f - c.b);
		}
		
		copy.SetPixels( pixels );
		
		copy.Apply();
		
		return copy;
	}
}
