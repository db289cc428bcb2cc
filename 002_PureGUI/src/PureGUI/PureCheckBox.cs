/*
 * A switch widget that supports toggling and exposes the toggle as IsChecked. Content setup adds
 * checked normal and checked active states, and each click forwards ClickedMessage to the root
 * transform's game object.
 */
using System;
using UnityEngine;
using PureGUI;

namespace PureGUI
{
[System.Serializable]
[AddComponentMenu("PureGUI/CheckBox")]
public class PureCheckBox : PureSwitchWidget	
{
	public static string WidgetName				= "CheckBox";
	
	// Widget init
	protected override void Start()
	{
		base.Start();	
		
		// Subscribed in Start, so clicks that happen before Start are not forwarded.
		Clicked += OnClicked;
	}
	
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
		
		SetupState( ref onNormalState, "_OnNormalState" );
		SetupState( ref onActiveState, "_OnActiveState" );

		SoundTag			= SoundTags.CheckBox;
	}	
	
	protected override bool IsWidgetSupportTogle ()
	{
		return true;
	}
	
	
	public bool IsChecked
	{
		get { return isToggled; }
		// Content is rebuilt only when the value actually changes, so assigning the same value
		// again does no work.
		set {
			if( isToggled != value )
            {
				isToggled = value;
				InitContent();
			}
		}
	}
	
	void OnClicked(object obj)
	{
		PureTransform root = PureTransformHelper.GetRoot( Transform );
		if(root != null)
		{
			root.gameObject.SendMessage( ClickedMessage, this, SendMessageOptions.DontRequireReceiver );
		}
	}
}
}
