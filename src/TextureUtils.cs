/*
 * Builds a resized copy of a texture: bilinear samples when enlarging, averaged blocks of bilinear
 * samples when shrinking, and a same-size copy when the scale is within 0.001 of 1.
 */
using UnityEngine;
 

public class TextureUtils
{
	public TextureUtils ()
	{
	}
	
	public static Texture2D CreateScaledCopy (Texture2D __source, float __scale)
	{
		Color[] originalColors = __source.GetPixels();
		
		int originalW = __source.width;
		int originalH = __source.height;
		
		int scaledW = Mathf.FloorToInt(originalW * __scale);
		int scaledH = Mathf.FloorToInt(originalH * __scale);
		
		// A floored size of zero or less (width 3 at scale 0.2 gives 0) logs errors and returns an
		// unscaled copy instead.
		if(scaledW <= 0 || scaledH <= 0)
		{
			if(scaledW <= 0)
			{
				Debug.LogError("Invalid width after scale: " + __scale + " tex: " + __source.name);
			}
			
			if(scaledH <= 0)
			{
				Debug.LogError("Invalid height after scale: " + __scale + " tex: " + __source.name);
			}
			
			Texture2D texture = new Texture2D(originalW, originalH);
			texture.SetPixels(originalColors);
			texture.Apply();
			return texture;
		}
		
		float wIncrement = (float) originalW / (float) scaledW;
		float hIncrement = (float) originalH / (float) scaledH;
		
		// Normalized UV step per output pixel: width 64 at scale 2 gives wIncrement 0.5 and u =
		// 0.5/64, half a source pixel.
		float u = wIncrement / originalW;
		float v = hIncrement / originalH;
		
		Color[] scaledColors = new Color[scaledW * scaledH];
		
		if(__scale > 1.001f)
		{
			float hIter = 0;
			for(int y = 0 ; y < scaledH ; y ++)
			{
				float wIter = 0;
				for(int x = 0 ; x < scaledW ; x ++)
				{
					scaledColors[x + y * scaledW] = __source.GetPixelBilinear(wIter, hIter);
					wIter += u;
				}
				
				hIter += v;
			}
		}
		else if(__scale < 0.999f)
		{
			//downsample
			int wPixelChunk = Mathf.CeilToInt(wIncrement);
			// Box size in source pixels; at scale 0.5 each output pixel averages 2x2 = 4 samples
			// spaced one source pixel apart.
			int hPixelChunk = Mathf.CeilToInt(hIncrement);
			
			float samplesTotal = wPixelChunk * hPixelChunk;
			
			float wPixDelta = 1f / originalW;
			float hPixDelta = 1f / originalH;
			
			float hIter = 0;
			for(int y = 0 ; y < scaledH ; y ++)
			{
				float wIter = 0;
				for(int x = 0 ; x < scaledW ; x ++)
				{
					for(int v0 = 0; v0 < hPixelChunk; v0 ++)
					{
						for(int u0 = 0; u0 < wPixelChunk; u0 ++)
						{
							scaledColors[x + y * scaledW] += __source.GetPixelBilinear(wIter + (u0 * wPixDelta), hIter + (v0 * hPixDelta));
						}
					}
					
					// The new array starts at all-zero colors, so dividing the sum by the sample
					// count gives the mean.
					scaledColors[x + y * scaledW] /= samplesTotal;
					
					wIter += u;
				}
				
				hIter += v;
			}
		}
		else
		{
			scaledColors = originalColors;
			scaledW = originalW;
			scaledH = originalH;
		}
		
		Texture2D scaledTexture = new Texture2D(scaledW, scaledH);
		
		scaledTexture.SetPixels(scaledColors);
		scaledTexture.Apply();
		
		
		
		return scaledTexture;
	}
}
