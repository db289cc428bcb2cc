/*
 * A shield status widget shows a label and the remaining shield time. Callers set ShieldSeconds
 * and then call UpdateWidgets to refresh the counter. Clicks raise either the open-shield event or
 * an info event carrying popup parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFormShield : UIForm {

    public FxText LabelSprite;
	public FxText CounterShield;
	public Image IconShieldSprite;
	
	/// <summary>
	/// Set by callers rather than in the inspector; zero means no shield is active.
	/// </summary>
	[HideInInspector]
	public int ShieldSeconds = 0;
	
	public UIAction OpenShieldEvent = new UIAction();
	public UIAction OnShieldInfoEvent = new UIAction();
	
    protected override void OnEnable()
	{
		base.OnEnable();
        LabelSprite.text = GlobalConstants.GuiButtons.ShieldText;

		UpdateWidgets();
	}

    public void OpenShieldClicked()
    {
        InvokeUIAction(OpenShieldEvent);
    }

	public void UpdateWidgets()
	{
		// Zero shows the "none" text; any other value, including a negative one, goes to the
		// formatter.
		CounterShield.text = (ShieldSeconds != 0) ? FormUtility.FormatSecondsForShield(ShieldSeconds) : GlobalConstants.GuiButtons.ShieldNoneText;
	}
    private void IconShieldSpriteClicked(object obj)
	{
        InvokeUIAction(OnShieldInfoEvent, new UIEventArgsWithObj(this, GetShieldInfoPopupParams()));
	}

    /// <summary>
    /// Static, so the info popup parameters can be built without a form instance.
    /// </summary>
    public static Dictionary<string, object> GetShieldInfoPopupParams ()
    {
        var param = new Dictionary<string, object>();
        param.Add("title", GlobalConstants.GuiButtons.ShieldText);
        param.Add("message_code", GlobalConstants.GuiHintsButtons.HintShield);
        param.Add("buttonText", GlobalConstants.DialogStrings.Ok);
        return param;
    }
}
