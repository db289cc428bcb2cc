/*
 * Shield button form. It shows a localized label and the remaining shield time from ShieldSeconds,
 * which owner code sets. A tap on the icon sends popup data through OnIconShieldClicked, and the
 * open-shield message goes to OpenShieldCallback. The subscription to the icon's Clicked event
 * lasts only while the form is enabled.
 */
using PureGUI;
using System.Collections.Generic;
using UnityEngine;
public class FormShield : PureForm
{
	public PureSprite IconShieldSprite;
	public PureLORLEBEXLabelWidget LabelSprite;
	public Callback OpenShieldCallback;
	public OnClickedForPopup OnIconShieldClicked;

    [HideInInspector]
    public int ShieldSeconds;

	public PureLORLEBEXLabelWidget CounterShield;

    protected override void OnEnable()
	{
        base.OnEnable();
        LabelSprite.Text = GlobalConstants.GuiButtons.ShieldText;
		IconShieldSprite.Clicked += IconShieldSpriteClicked;
		UpdateWidgets();
	}

    protected override void OnDisable()
	{
        base.OnDisable();
	    IconShieldSprite.Clicked -= IconShieldSpriteClicked;
	}

    void OpenShield_PureMessage(object sender)
	{
		if (OpenShieldCallback != null)
			OpenShieldCallback();
	}

    public override void UpdateWidgets()
	{
		// Zero seconds shows the "none" text. Any other value is formatted by FormUtility. The
		// text changes only when UpdateWidgets runs, so a new ShieldSeconds needs a call to it.
		CounterShield.Text = ShieldSeconds == 0 ? GlobalConstants.GuiButtons.ShieldNoneText : FormUtility.FormatSecondsForShield(ShieldSeconds);
	}

	void IconShieldSpriteClicked(object obj)
	{
		if (OnIconShieldClicked != null)
		{
			// The popup receives a title, a hint message code and a button caption under these
			// exact keys.
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("title", GlobalConstants.GuiButtons.ShieldText);
			data.Add("message_code", GlobalConstants.GuiHintsButtons.HintShield);
			data.Add("buttonText", GlobalConstants.DialogStrings.Ok);
            OnIconShieldClicked(data);
		}
	}
}
