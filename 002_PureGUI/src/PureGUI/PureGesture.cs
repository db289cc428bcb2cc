/*
 * Detects swipes by polling the primary mouse button once per frame in a coroutine and reports
 * each swipe's direction through OnSwipe. The constructor subscribes the instance to static
 * PureWidget events. Release must be called to unsubscribe, because static events keep the
 * subscribed instance referenced.
 */
using System;
using System.Collections;
using UnityEngine;

namespace PureGUI
{
	public class PureGesture
	{
		public GestureSwipeCallback OnSwipe;
		
		/// <summary>
		/// Swipe thresholds: the pointer must travel more than 100 screen pixels within 0.3 seconds
		/// of real time after the press.
		/// </summary>
		private float minSwipeDist = 100;
		private float maxSwipeTime = 0.3f;
		
		public PureGesture()
		{
			PureWidget.OnWidgetClicked += OnWidgetClicked;
			PureWidget.OnWidgetActived += OnWidgetActived;
			PureWidget.OnWidgetReleased += OnWidgetReleased;
			PureWidget.OnWidgetHover += OnWidgetHover;
			PureWidget.OnWidgetOut += OnWidgetOut;
		}
		
		public void Release()
		{
			PureWidget.OnWidgetClicked -= OnWidgetClicked;
			PureWidget.OnWidgetActived -= OnWidgetActived;
			PureWidget.OnWidgetReleased -= OnWidgetReleased;
			PureWidget.OnWidgetHover -= OnWidgetHover;
			PureWidget.OnWidgetOut -= OnWidgetOut;
		}
		
		public void OnWidgetClicked(System.Object sender)
		{
		}
		
		public void OnWidgetActived(System.Object sender)
		{
		}
		
		public void OnWidgetReleased(System.Object sender)
		{
		}
		
		public void OnWidgetHover(System.Object sender)
		{
		}
		
		public void OnWidgetOut(System.Object sender)
		{
		}
		
		/// <summary>
		/// Must be started as a coroutine and never ends on its own, yielding once per frame, so
		/// the caller has to stop it.
		/// </summary>
		public IEnumerator UpdateGestures()
		{
			bool isSwipe = false;
			float swipeStartTime = 0;
			Vector3 swipeStartPos = Vector2.zero;
			
			while(true)
			{
				if( Input.GetMouseButtonDown( 0 ) )
				{
					isSwipe = true;
					
					swipeStartTime = Time.realtimeSinceStartup;
					swipeStartPos = Input.mousePosition;
				}
				
				if( isSwipe && Input.GetMouseButton( 0 ) )
				{
					float gestureTime = Time.realtimeSinceStartup - swipeStartTime;
					float gestureDist = (Input.mousePosition - swipeStartPos).magnitude;
					
					// Example: a press at (100,200) that reaches (260,230) after 0.2 s travels
					// about 162.8 px in under 0.3 s. Since |160| > |30|, SWIPE_RIGHT fires, and
					// isSwipe is reset so the same drag cannot fire again.
					if( gestureTime < maxSwipeTime && gestureDist > minSwipeDist )
					{
						Vector2 direction = Input.mousePosition - swipeStartPos;
						
						if( Mathf.Abs( direction.x ) > Mathf.Abs( direction.y ) )
						{
							if( OnSwipe != null ) OnSwipe( Mathf.Sign(direction.x) == 1 ? SwipeType.SWIPE_RIGHT : SwipeType.SWIPE_LEFT );
						}
						else
						{
							if( OnSwipe != null ) OnSwipe( Mathf.Sign(direction.y) == 1 ? SwipeType.SWIPE_UP : SwipeType.SWIPE_DOWN );
						}
						
						isSwipe = false;
					}
				}
				else
				{
					// Releasing the button ends tracking. A drag that runs past 0.3 s without
					// covering enough distance stays tracked until release but can no longer fire.
					isSwipe = false;
				}
				
				yield return null;
			}
		}
	}
}
