/*
 * Connection message dialog whose title, message and button labels are filled from global constant
 * strings each time the form is enabled. Show and Hide only toggle the form's widget.
 */
using PureGUI;
using UnityEngine;

public class FormConnectMessage : PureForm
{
    [HideInInspector]
    public string Title        = string.Empty;

    [HideInInspector]
    public string Message      = string.Empty;

    [HideInInspector]
    public string ButtonText   = string.Empty;

	public PureLORLEBEXLabelWidget TitleSprite;
	public PureLORLEBEXLabelWidget MessageSprite;
	public PureLORLEBEXLabelWidget ButtonTextSprite;
    
    public Callback OnOk;

    /// <summary>
    /// Ignores the sender and does nothing while OnOk is unassigned.
    /// </summary>
    private void Ok_PureMessage(object sender)
    {
        if(OnOk != null)
        {
            OnOk();
        }
    }

	protected override void OnEnable()
	{
		base.OnEnable();
		TitleSprite.Text = GlobalConstants.FormConnectMessageStrings.Title;
		MessageSprite.Text = GlobalConstants.FormConnectMessageStrings.Message;
		ButtonTextSprite.Text = GlobalConstants.FormConnectMessageStrings.ButtonText;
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
