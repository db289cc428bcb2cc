/*
 * Computes 2D offsets for anchoring widgets. RecalculateAlign turns a screen alignment into an
 * offset from the screen centre, using half of the DPI-scaled screen width or height.
 * NormalStateOffset turns the anchor of a widget's normal-state sprite into the offset that moves
 * from that anchor point to the sprite's centre. Both methods return a zero vector for null input
 * and for any case they do not list.
 */
using UnityEngine;
namespace PureGUI 
{
public static class PureAnchor
	{
	public static Vector2 RecalculateAlign(PureAnchorAlign in_align)
		{
		Vector2 offset = new Vector2();
		float ScrWidth = 0;
		float ScrHeight = 0;
		// When the camera is not instantiated during play, width and height stay 0, so every
		// alignment yields zero. In edit mode the camera instance is read regardless. Example:
		// ScreenWidth 800 and AspectDPI 1 give ScrWidth 800, so Left returns x = -400.
		if (PureCamera.IsInstantiated || !Application.isPlaying)
			{
			ScrWidth = PureCamera.Instance.ScreenWidth*PureCamera.Instance.AspectDPI;
			ScrHeight = PureCamera.Instance.ScreenHeight*PureCamera.Instance.AspectDPI;
			}
		// Top subtracts from y and Bottom adds to it, so y grows downward in this offset. Any
		// alignment value not listed here leaves the offset at zero.
		switch (in_align)
			{
			case PureAnchorAlign.Left:
				{
				offset.x -= ScrWidth /2;
				break;
				}
			case PureAnchorAlign.Right:
				{
				offset.x += ScrWidth /2;
				break;
				}
			case PureAnchorAlign.Top:
				{
				offset.y -= ScrHeight/2;
				break;
				}
			case PureAnchorAlign.Bottom:
				{
				offset.y += ScrHeight/2;
				break;
				}
			case PureAnchorAlign.TopLeft:
				{
				offset.x -= ScrWidth /2;
				offset.y -= ScrHeight/2;
				break;
				}
			case PureAnchorAlign.TopRight:
				{
				offset.x += ScrWidth /2;
				offset.y -= ScrHeight/2;
				break;
				}
			case PureAnchorAlign.BottomLeft:
				{
				offset.x -= ScrWidth /2;
				offset.y += ScrHeight/2;
				break;
				}
			case PureAnchorAlign.BottomRight:
				{
				offset.x += ScrWidth /2;
				offset.y += ScrHeight/2;
				break;
				}
			}
		return offset;
		}

	public static Vector2 NormalStateOffset(PureTransform in_transform)
		{
		if (in_transform == null || in_transform.Widget == null )
			{
			return Vector2.zero;
			}
		PureState NormalState = in_transform.Widget.NormalState;
		if (NormalState == null)
			{
			return Vector2.zero;
			}
		Vector2 offset = new Vector2();
		// The offset points from the anchor to the sprite centre. Example: a TopLeft anchor with
		// size 100x40 gives (50, -20). MidCenter, like any anchor not listed, gives zero.
		switch(NormalState.SpriteBase.anchor)
			{
			case exPlane.Anchor.TopLeft:
				{
				offset.x = NormalState.SpriteBase.Size.x/2;
				offset.y = -NormalState.SpriteBase.Size.y/2;
				break;
				}
			case exPlane.Anchor.TopCenter:
				{
				offset.y = -NormalState.SpriteBase.Size.y/2;
				break;
				}
			case exPlane.Anchor.TopRight:
				{
				offset.x = -NormalState.SpriteBase.Size.x/2;
				offset.y = -NormalState.SpriteBase.Size.y/2;
				break;
				}
			case exPlane.Anchor.MidLeft:
				{
				offset.x = NormalState.SpriteBase.Size.x/2;
				break;
				}
			case exPlane.Anchor.MidRight:
				{
				offset.x = -NormalState.SpriteBase.Size.x/2;
				break;
				}
			case exPlane.Anchor.BotLeft:
				{
				offset.x = NormalState.SpriteBase.Size.x/2;
				offset.y = NormalState.SpriteBase.Size.y/2;
				break;
				}
			case exPlane.Anchor.BotCenter:
				{
				offset.y = NormalState.SpriteBase.Size.y/2;
				break;
				}
			case exPlane.Anchor.BotRight:
				{
				offset.x = -NormalState.SpriteBase.Size.x/2;
				offset.y = NormalState.SpriteBase.Size.y/2;
				break;
				}
			}
		return offset;
		}
	}
}
