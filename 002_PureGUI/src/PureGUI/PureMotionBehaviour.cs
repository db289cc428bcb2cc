using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
/**
		Script that describe moition of PureGUI Widget
	*/
[System.Serializable]
[AddComponentMenu("PureGUI/Motion/Motion Behaviour")]
[RequireComponent(typeof(PureWidget))]
public class PureMotionBehaviour : PureComponent
{
	public PureMotion   Motion;
	
	public PureWidget[] MotionWidgets ;
	
	// Note that we assume that all the widgets have all motions enabled. Don't try to mix up motions, manually canceled and motions that completed itself.
	int m_motionsCount = 0;
	
	
	bool captured = false;	
	private static List< PureWidget > ClosingWidgets = new List< PureWidget >();
	
	// Widget form of this motion was closed event
	public PureCallback WidgetClosed;
	
	//=================================================================================================================
	internal void _StartMotion( MOTION_TYPE_ENUM in_motionType )
	{		
		// Restarting a motion cancels the running one, so an ENABLE during a closing motion stops
		// the pending deactivation and WidgetClosed never fires for that close.
		StopAllCoroutines();
		switch( in_motionType )
		{
			case MOTION_TYPE_ENUM.ENABLE:
			{
				// Widgets still closing from earlier motions are hidden at once and their
				// screenshots released, so an opening form never shares the snapshot layer with
				// one half-closed.
				ClearClosingWidgets();
				
				if( captured )
				{
					captured = false;
					PureCamera.SnapshotLayer.ClearScreenShot(false);
				}
				
				// Set the offset to zero
				ResetAnimationPositionForAllWidgets();	
				
				// Hide the widgets if the screenshoots are taken
				foreach( var w in MotionWidgets )
				{
					// With a screenshot pending the widgets stay hidden until the coroutine has
					// captured the screen, so the capture does not include them.
					bool isToHide = Motion.TakeScreenshoot && PureCamera.SnapshotLayer.AlowScreenshot;
					
					w.gameObject.SetActive( !isToHide );
					
				}
				
				gameObject.SetActive( true );
			}
			break;
			case MOTION_TYPE_ENUM.DISABLE:
			{
				// Shared across all instances; removed again only when the closing motion runs to
				// its end.
				ClosingWidgets.Add(Widget);
			}
			break;
		}
		
		StartCoroutine( DoMotionRoutine( in_motionType ) );
	}
	
	//=================================================================================================================
	private IEnumerator DoMotionRoutine( MOTION_TYPE_ENUM in_motionType )	
	{
		// Read once at the start, so the same answer governs both the capture or clear step and
		// the later wait on the snapshot camera.
		bool canTakeScreenshoot = (Motion.TakeScreenshoot && PureCamera.IsSnapshotLayerInstantiated && PureCamera.SnapshotLayer.AlowScreenshot);

		switch( in_motionType )
		{
			case MOTION_TYPE_ENUM.ENABLE:
			{
				if( canTakeScreenshoot )
				{
					PureCamera.SnapshotLayer.CaptureScreen ( true );
					PureCamera.SnapshotLayer.NotifySnapshotOnOpenedForm(Form);
					captured = true;										
					
					foreach( var w in MotionWidgets ) {
						w.gameObject.SetActive( true );
					}
				}

				// Actual payload, do not use yield, because motion trigger from other motion status is prohibit.
				StartCoroutine( CustomMotionRoutine( Motion.Position, MOTION_DIRECTION_ENUM.FORWARD ) );
			}
			break;
			case MOTION_TYPE_ENUM.DISABLE:
			{
				// Actual payload, do not use yield, because motion trigger from other motion status is prohibit.
				StartCoroutine( CustomMotionRoutine( Motion.Position, MOTION_DIRECTION_ENUM.BACK ) );
				
				if( canTakeScreenshoot )
				{
					// Important! wait until all other stuff is rendered
					yield return new WaitForEndOfFrame();
					if( PureCamera.IsSnapshotLayerInstantiated )
					{
						captured = false;
						PureCamera.SnapshotLayer.ClearScreenShot(true);
					}
					
				}
				
				// The counter is reset by CustomMotionRoutine, held raised while it launches the
				// widgets and raised by each widget routine as it starts.
				while( m_motionsCount > 0 )
				{
					yield return null;
				}
				
				if( canTakeScreenshoot )
				{
					// Important! WaitWhile frame where all snapshot layer is cleared in used!
					if( PureCamera.SnapshotLayer.Counter == 0 )
					{
						while( PureCamera.IsSnapshotLayerInstantiated && PureCamera.SnapshotLayer.camera.enabled )
						{
							yield return null;
						}
					}
				}
				
				gameObject.SetActive( false );
				ClosingWidgets.Remove( Widget );
				if(WidgetClosed != null)
				{
					WidgetClosed( Widget );
				}
			}
			break;
		}
	}

	//=================================================================================================================
	private IEnumerator CustomMotionRoutine( PureMotion.Motion in_customMotion, MOTION_DIRECTION_ENUM in_motionDirection )
	{	
		// Zeroed at each start; per the note on the field, mixing cancelled and self-completed
		// motions leaves this count inaccurate.
		m_motionsCount = 0;
		++m_motionsCount;
		
		if( in_customMotion.Use  )
		{	
			int motionCounter = 0;
			foreach( var w in MotionWidgets )
			{
				++motionCounter;
				
				// Check if delayed
				if( in_customMotion.Delayed > 0 && enabled ) {
					yield return StartCoroutine( PureTimer.Wait(in_customMotion.Delayed) );
				}
							
				StartCoroutine( WidgetPositionMotionRoutine( w, in_customMotion, in_motionDirection ) );													
			}
		}		
		--m_motionsCount;
	}

	//=================================================================================================================
	private IEnumerator WidgetPositionMotionRoutine( PureWidget widget, PureMotion.Motion in_customMotion, MOTION_DIRECTION_ENUM in_motionDirection )
	{
		++m_motionsCount;
		
		AnimationCurve curve_x = in_customMotion.X;
		AnimationCurve curve_y = in_customMotion.Y;
		
		float time_x = 0;
		// Needs at least one key on each curve; an empty curve throws on this index.
		float length_x = curve_x[curve_x.length - 1].time;
		
		float time_y = 0;
		float length_y = curve_y[curve_y.length - 1].time;
		
		widget.Active = true;
		// Time is clamped to the curve end, so each axis stops exactly at its last key and the
		// loop ends when both have reached it.
		while( Mathf.Abs(time_x - length_x) > float.Epsilon || Mathf.Abs(time_y - length_y) > float.Epsilon )
		{
			time_x = Mathf.Clamp( time_x + PureTimer.SmoothDeltaTime, 0, length_x );
			time_y = Mathf.Clamp( time_y + PureTimer.SmoothDeltaTime, 0, length_y );
			
			if( in_motionDirection == MOTION_DIRECTION_ENUM.FORWARD )
			{
				UpdateWidgetAnimationPosition( in_customMotion, widget, time_x, time_y );								
			}
			else
			{					
				// BACK plays the same curve from its end to its start, so closing mirrors opening.
				UpdateWidgetAnimationPosition( in_customMotion, widget, length_x - time_x, length_y - time_y );
			}

			yield return null;
		}
		
		--m_motionsCount;
	}

	//=================================================================================================================
	private void SetAnimationPositionForAllWidgets( PureMotion.Motion customMotion, float time_x, float time_y )
	{
		foreach( var widget in MotionWidgets ) {
			UpdateWidgetAnimationPosition( customMotion, widget, time_x, time_y );				
		}
	}
	
	//=================================================================================================================
	private void UpdateWidgetAnimationPosition( PureMotion.Motion customMotion, PureWidget w, float time_x, float time_y )
	{
		Vector2 pos = w.Transform.PositionXY;
				
		// A curve with a single key leaves that axis at its current position.
		if( customMotion.X.length > 1 ) {
			pos.x = customMotion.X.Evaluate( time_x  ) ;
		}
		
		if( customMotion.Y.length > 1 ) {
			pos.y = customMotion.Y.Evaluate( time_y  ) ;
		}
		
		w.Transform.PositionXY	= pos;
	}
	
	//=================================================================================================================
	private void ResetAnimationPositionForAllWidgets()
	{
		SetAnimationPositionForAllWidgets( Motion.Position , 0, 0);
	}
	
	
	//=================================================================================================================
	private void ClearClosingWidgets()
	{
		if( PureCamera.IsSnapshotLayerInstantiated )
		{
			foreach(var w in ClosingWidgets)
			{
				if( w.MotionBehaviour.captured )
				{
					w.MotionBehaviour.captured = false;
					PureCamera.SnapshotLayer.ClearScreenShot(false);
				}
				
				w.gameObject.SetActive(false);
				// Deactivating stopped another widget's closing routine, so its close is reported
				// here; this widget's own close was cancelled by the reopening.
				if(w != Widget && w.MotionBehaviour.WidgetClosed != null)
				{
					w.MotionBehaviour.WidgetClosed(w);
				}
			}
			ClosingWidgets.Clear();
		}
	}	
}
}
