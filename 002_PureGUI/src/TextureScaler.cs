/*
 * Shrinks or stretches a texture by nearest-neighbour sampling as a coroutine, spreading the copy
 * over frames and resizing the texture only at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TextureScaler
{
	public static
	IEnumerator Scale (Texture2D tex, int newWidth, int newHeight, bool makeNoReadable = true, int pixelsOnFrame = 1000)
	{
		if(tex == null)
		{
			yield break;
		}
		var texColors = tex.GetPixels();
		var newColors = new Color[newWidth * newHeight];

		var ratioX = (float)tex.width / newWidth;
		var ratioY = (float)tex.height / newHeight;
		var w = tex.width;
		var w2 = newWidth;
		int count = 0;
		for (var y = 0; y < newHeight; y++)
		{
			// Source row start; with a width going from 200 to 100, ratioX is 2 and x = 3 reads
			// source column 6.
			var thisY = (int)(ratioY * y) * w;
			var yw = y * w2;
			for (var x = 0; x < w2; x++) {
				count++;
				newColors[yw + x] = texColors[(int)(thisY + ratioX * x)];
				// pixelsOnFrame must be positive; 100x100 at 1000 yields 10 times.
				if (count%pixelsOnFrame==0)
				{
					yield return null;
				}
			}
		}
		tex.Resize(newWidth, newHeight);
		tex.SetPixels(newColors);
		tex.Apply(false, makeNoReadable);
	}
}
