/*
 * Turns a horizontal drag step larger than swipeTreshold pixels into a SwipeHandler message sent
 * to this object and its parents, with -1 for a rightward step and 1 for a leftward one. The
 * threshold applies to one drag event's movement, not the total.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

public class SwipeController : MonoBehaviour
{
	public int swipeTreshold = 50;

	// Methods
	public void OnDrag(BaseEventData eventData)
	{
		PointerEventData e = eventData as PointerEventData;
		if (Mathf.Abs(e.delta.x) > this.swipeTreshold)
		{
			base.SendMessageUpwards("SwipeHandler", Mathf.Sign(-e.delta.x));
		}
	}

	public void SwipeInTheMiddle()
	{
		base.SendMessageUpwards("SwipeInTheMiddleHandler");
	}

	public void SwipeEnd()
	{
		base.SendMessageUpwards("SwipeEndHandler");
	}
}
