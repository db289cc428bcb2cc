/*
 * Draws a raw image into the single rectangle held in ForcedPositionAndSize and samples its
 * texture through UVRect. Both setters redraw only when the value actually changes.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class OverlayImage : CustomRectRawImage
{
	[SerializeField]
	private Rect _UVRect = new Rect(0f, 0f, 1f, 1f);
	private Vector4 _forcedPositionAndSize = Vector4.zero;

	public Rect UVRect
	{
		get
		{
			return this._UVRect;
		}
		set
		{
			if (this._UVRect != value)
			{
				this._UVRect = value;
				this.SetVerticesDirty();
			}
		}
	}

	public Vector4 ForcedPositionAndSize
	{
		get
		{
			return this._forcedPositionAndSize;
		}
		// Like UVRect, setting this marks the vertices dirty, so the new rectangle shows
		// on the next redraw.
		set
		{
			if (this._forcedPositionAndSize != value)
			{
				this._forcedPositionAndSize = value;
				this.SetVerticesDirty();
			}
		}
	}

	protected override void SetupRects(List<Rect> inout_posRecArray, List<Rect> inout_uvRecArray)
	{
		Vector4 forcedRect = this._forcedPositionAndSize;
		// The Vector4 is read as min and max corners (x, y, z, w), not as position and size: (0,
		// 0, 100, 50) gives a 100 by 50 rect at the origin.
		Rect posRect = Rect.MinMaxRect(forcedRect.x, forcedRect.y, forcedRect.z, forcedRect.w);
		inout_posRecArray.Add(posRect);
		inout_uvRecArray.Add(this._UVRect);
	}
}
