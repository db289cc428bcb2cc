/*
 * Extends the standalone input module so that, before normal processing, it raycasts each current
 * touch into the UI and sets the static GuiEventHappened when any touch hits a UI object;
 * TouchControl reads this flag to keep scene input from reacting. The flag is reset at the start
 * of each Process, and the loop stops at the first hit.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	[AddComponentMenu("Event/fx Mobile Input Module")]
	public class fxMobileInputModule : StandaloneInputModule
	{
		public static bool GuiEventHappened = false;
		public override void Process()
		{
			GuiEventHappened = false;
			for (int i = 0; i < Input.touchCount; ++i)
			{
				var touch = Input.GetTouch(i);
				
				bool pressed, released;
				PointerEventData previousData;
				GetPointerData(touch.fingerId, out previousData, false);
				Vector2 previousPosition = previousData != null ? previousData.position : touch.position;
				var currentPointerData = GetTouchPointerEventData(touch, out pressed, out  released);
				
				bool useDragThreshold = true;
				pressed = pressed || (touch.phase == TouchPhase.Began);
				bool justPressed = pressed;
				Vector2 pointerPosition = touch.position;
				if (justPressed)
				{
					currentPointerData.position = pointerPosition;
				}
				if (pressed || !useDragThreshold )
				{
					currentPointerData.delta = Vector2.zero;
				}
				else
				{
					currentPointerData.delta = pointerPosition - currentPointerData.position;
				}
				
				currentPointerData.position = pointerPosition;
				
				currentPointerData.button = PointerEventData.InputButton.Left;
				
				List<RaycastResult> raycastResults = new List<RaycastResult>();
				eventSystem.RaycastAll(currentPointerData, raycastResults);
				RaycastResult firstResult = FindFirstRaycast(raycastResults);
				currentPointerData.pointerCurrentRaycast = firstResult;
				// Restores the earlier position, so base.Process, which derives its delta from the
				// stored position, does not treat this pass's move as already applied.
				currentPointerData.position = previousPosition;

				var go = currentPointerData.pointerCurrentRaycast.gameObject;
				GuiEventHappened |= go != null;
				if (GuiEventHappened)
				{
					break;
				}
			}
			base.Process();
		}
	}
}
