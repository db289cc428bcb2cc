/*
 * Turns a switch widget into a repeating button. Once it is activated, it waits AutoClickDelay
 * seconds, then fires every AutoClickRepeat seconds for as long as it stays active and enabled.
 * OnEnable and OnDisable attach and detach the Actived handler and, optionally, the Out handler.
 * OnActived starts the coroutine, and OnOut or disabling stops it. Each repetition sends a message
 * to the root, then calls the instance callback and then the shared static one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

namespace PureGUI
{
[System.Serializable]
[AddComponentMenu("PureGUI/AutoButton")]
public class PureAutoButton : PureSwitchWidget
{
	// Old-style event. Use PureWidget.Clicked instead.
	public PureCallback AutoClick;

	/// <summary>
	/// Shared by every auto button and invoked on each repetition after the instance AutoClick
	/// callback.
	/// </summary>
	public static OnPureWidgetClicked OnAutoClick;	
	
	
	[SerializeField]
	public string	AutoClickedMessage;
	/// <summary>
	/// Seconds the button must stay active before the first automatic click.
	/// </summary>
	public float	AutoClickDelay  = 1.0f;
	/// <summary>
	/// Seconds between automatic clicks after the first one.
	/// </summary>
	public float	AutoClickRepeat = 0.3f;
	/// <summary>
	/// Read in both OnEnable and OnDisable; when true, the Out event stops the repeating coroutine.
	/// </summary>
	public bool		DisableOnOut	= true;
	
	public static string	WidgetName		= "AutoButton";
	
	// Widget  enable 
	protected override void OnEnable()
	{
		base.OnEnable();
		Actived += OnActived;
		
		if(DisableOnOut)
		{
			Out += OnOut;
		}
		
		isActived = false;
	}
	
	// Widget disable 
	protected override void OnDisable()
	{
		base.OnDisable();
		// The coroutine was started by name, and a coroutine started by name can only be stopped
		// by that name.
		StopCoroutine( "AutoClickRoutine" );
		Actived -= OnActived;
		
		if(DisableOnOut)
		{
			Out -= OnOut;
		}
	}
	
	//=================================================================================================================
	// event handler for Actived event
	void OnActived( object sender )
	{		
		// Cleared on each activation and raised again only once the delay has elapsed and
		// automatic clicks begin.
		BlockClickedMessage = false;
		StartCoroutine( "AutoClickRoutine" );
	}

	// event handler for Out event
	void OnOut( object sender )
	{
		StopCoroutine( "AutoClickRoutine" );
	}
	
	private IEnumerator AutoClickRoutine()
	{
		if( enabled ) {
			yield return StartCoroutine( PureTimer.Wait( AutoClickDelay ) );
		}
		
		// Raised before the first repetition, once the delay has passed.
		BlockClickedMessage = true;
		
		while( isActived && isEnabled && gameObject.activeInHierarchy )
		{
			if( !string.IsNullOrEmpty(AutoClickedMessage))
			{
				PureTransform root = PureTransformHelper.GetRoot( Transform );
				// The message name is AutoClickedMessage plus a suffix, so "Fire" becomes
				// "Fire_PureMessage"; a root with no receiver does not raise an error.
				root.gameObject.SendMessage( AutoClickedMessage + "_PureMessage", this, SendMessageOptions.DontRequireReceiver );
			}
			
			if( AutoClick != null ) {
				AutoClick( this );
			}
			
			if(OnAutoClick != null)
			{
				OnAutoClick(this);
			}
			
			// When the component is disabled or inactive, the wait is skipped and the loop
			// condition is checked again at once.
			if( enabled && gameObject.activeInHierarchy ) {
				yield return StartCoroutine( PureTimer.Wait( AutoClickRepeat ) );
			}
		}
	}

	//=================================================================================================================
	protected override void Reset()
	{
		base.Reset();		
		
		Transform.SizeMode = TransformSizeMode.Manual;
		
		IsTriggerEnable = true;
		
		InitContent();
	}	
	
	protected override void InitContentImpl ()
	{
		base.InitContentImpl ();
		
		SoundTag			= SoundTags.AutoButton;
	}
}
}
