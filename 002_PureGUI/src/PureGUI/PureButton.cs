/*
 * A plain switch button: an editor reset gives it manual sizing and a trigger, and content setup
 * adds a disabled state and the button sound tag.
 */
using System;
using UnityEngine;
using PureGUI;

namespace PureGUI
{
[System.Serializable]
[AddComponentMenu("PureGUI/Button")]
public class PureButton : PureSwitchWidget
{
		public static string WidgetName				= "Button";
	
	protected override void Reset()
	{
		base.Reset();
		
		Transform.SizeMode = TransformSizeMode.Manual;

        this.IsTriggerEnable = true;
        
        InitContent();
	}	
	
	protected override void InitContentImpl ()
	{
		base.InitContentImpl ();
		
		SetupState( ref disabledState, "_DisabledState" );


		SoundTag			= SoundTags.Button;
	}
}
}
