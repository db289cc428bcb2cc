/*
 * Shows a localized loading message, and Show and Hide switch the form's whole widget on or off.
 */
using UnityEngine;
using PureGUI;

public class FormLoading : PureForm 
{
	public  PureLORLEBEXLabelWidget	LoadingMessage;

	protected override void OnEnable()
	{
		base.OnEnable();
		LoadingMessage.Text = GlobalConstants.DialogStrings.Loading;
	}
	
	public void Show()
	{
		Widget.Active = true;
	}
	
	public void Hide()
	{
		Widget.Active = false;
	}
}
