/*
 * Shows one two-button dialog for social login, invite, permission and error prompts. Setup first
 * turns off every logical group, then a single Setup helper fills the title, message and button
 * texts and turns on one group, which decides what is shown. Button presses are only logged and
 * forwarded as RightButtonClickEvent or LeftButtonClickEvent, so each button's meaning is up to
 * the listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFormSocialConnect : UIForm
{
	/// <summary>
	/// These are logical group names, and each Setup helper enables exactly one of them.
	/// </summary>
	private const string DEFAULT_GROUP_NAME = "default";
	private const string GP_GROUP_NAME = "gp";
	private const string GP_FAILED_GROUP_NAME = "gp_failed";
	private const string GC_FAILED_GROUP_NAME = "gc_failed";
	private const string FB_FAILED_GROUP_NAME = "fb_failed";
	private const string ERROR_GROUP_NAME = "error";

	public Text Title;
	public Text Message;

	public Text LeftButtonText;
	public Text RightButtonText;

	public FX_Btn NoButton;

	public UIAction RightButtonClickEvent = new UIAction();
	public UIAction LeftButtonClickEvent = new UIAction();

	protected override void Awake()
	{
		base.Awake();
		// The no button is drawn grayscale from the moment the form wakes.
		NoButton.SetGrayScale(true);
	}

	public void Setup(SocialConnectTool.FormType type)
	{
		// Clearing first leaves only the group chosen below visible. A type with no case leaves
		// every group off and all texts unchanged.
		DisableAllLogicalGroups();
		switch (type)
		{
			case SocialConnectTool.FormType.FBLogin:
				SetupFbLogin();
				break;

			case SocialConnectTool.FormType.FBFailed:
				SetupFBError();
				break;

			case SocialConnectTool.FormType.FBInvite:
				SetupFbInvite();
				break;

			case SocialConnectTool.FormType.GPLogin:
				SetupGPLogin();
				break;

			case SocialConnectTool.FormType.GPFailed:
				SetupGPError();
				break;

			case SocialConnectTool.FormType.GPInvite:
				SetupGPInvite();
				break;
			// GameCircle reuses the connection-error strings of the GP failure case but enables
			// the error group.
			case SocialConnectTool.FormType.GameCircle:
				SetupAmazonError();
				break;

			case SocialConnectTool.FormType.GameCenter:
				SetupGCError();
				break;

			case SocialConnectTool.FormType.IosFBErrorCode2:
				SetupGCErrorCode2();
				break;
            case SocialConnectTool.FormType.GCFailed:
                SetupGCFailed();
				break;
            case SocialConnectTool.FormType.FBPermissions:
                SetupFBPermissions();
				break;
		}
	}

	/// <summary>
	/// The FB login and FB invite prompts differ only in their message text; both enable the
	/// default group.
	/// </summary>
	private void SetupFbLogin()
	{
		Title.text = GlobalConstants.DialogStrings.ConnectToFBTitle;
		Message.text = GlobalConstants.DialogStrings.FBConnectionNeeded;
		LeftButtonText.text = GlobalConstants.DialogStrings.Later;
		RightButtonText.text = GlobalConstants.DialogStrings.Connect;
		EnableLogicalGroup(DEFAULT_GROUP_NAME);
	}

	private void SetupFBError()
	{
		Title.text = GlobalConstants.DialogStrings.ConnectToFBTitle;
		Message.text = GlobalConstants.DialogStrings.ErrorConnectingToFacebook;
		LeftButtonText.text = GlobalConstants.DialogStrings.Later;
		RightButtonText.text = GlobalConstants.DialogStrings.TryAgain;
		EnableLogicalGroup(FB_FAILED_GROUP_NAME);
	}

	private void SetupFbInvite()
	{
		Title.text = GlobalConstants.DialogStrings.ConnectToFBTitle;
		Message.text = GlobalConstants.DialogStrings.FBConnectInvite;
		LeftButtonText.text = GlobalConstants.DialogStrings.Later;
		RightButtonText.text = GlobalConstants.DialogStrings.Connect;
		EnableLogicalGroup(DEFAULT_GROUP_NAME);
	}

	/// <summary>
	/// GP login and GP invite both enable the gp group but take their title and message from
	/// different constants.
	/// </summary>
	private void SetupGPLogin()
	{
		Title.text = GlobalConstants.DialogStrings.ConnectToGCTitle();
		Message.text = GlobalConstants.DialogStrings.GCConnectionNeeded();
		LeftButtonText.text = GlobalConstants.DialogStrings.Later;
		RightButtonText.text = GlobalConstants.DialogStrings.Connect;
		EnableLogicalGroup(GP_GROUP_NAME);
	}

	private void SetupGPError()
	{
		Title.text = GlobalConstants.DialogStrings.ConnectToGCTitle();
		Message.text = GlobalConstants.DialogStrings.ErrorConnectingToGC();
		LeftButtonText.text = GlobalConstants.DialogStrings.Later;
		RightButtonText.text = GlobalConstants.DialogStrings.TryAgain;
		EnableLogicalGroup(GP_FAILED_GROUP_NAME);
	}

	/// <summary>
	/// This uses the same texts as SetupGPError but enables gc_failed instead of gp_failed.
	/// </summary>
	private void SetupGCFailed()
	{
		Title.text = GlobalConstants.DialogStrings.ConnectToGCTitle();
		Message.text = GlobalConstants.DialogStrings.ErrorConnectingToGC();
        LeftButtonText.text = GlobalConstants.DialogStrings.Later;
		RightButtonText.text = GlobalConstants.DialogStrings.TryAgain;
        EnableLogicalGroup(GC_FAILED_GROUP_NAME);
	}

	private void SetupGPInvite()
	{
		Title.text = GlobalConstants.FormGPConnectConstants.Title;
		Message.text = GlobalConstants.FormGPConnectConstants.Message;
		LeftButtonText.text = GlobalConstants.DialogStrings.Later;
		RightButtonText.text = GlobalConstants.DialogStrings.Connect;
		EnableLogicalGroup(GP_GROUP_NAME);
	}

	/// <summary>
	/// The error helpers set only the right button text, so LeftButtonText keeps whatever an
	/// earlier Setup wrote.
	/// </summary>
	private void SetupAmazonError()
	{
		Title.text = GlobalConstants.DialogStrings.ConnectToGCTitle();
		Message.text = GlobalConstants.DialogStrings.ErrorConnectingToGC();
		RightButtonText.text = GlobalConstants.DialogStrings.Ok;
		EnableLogicalGroup(ERROR_GROUP_NAME);
	}

	private void SetupGCError()
	{
		Title.text = GlobalConstants.DialogStrings.NotLoggedToGCTitle;
		Message.text = GlobalConstants.DialogStrings.NotLoggedToGCMessage;
		RightButtonText.text = GlobalConstants.DialogStrings.NotLoggedToGCButtonText;
		EnableLogicalGroup(ERROR_GROUP_NAME);
	}

	private void SetupGCErrorCode2()
	{
		Title.text = GlobalConstants.FormConnectMessageStrings.Title;
		Message.text = GlobalConstants.FormConnectMessageStrings.Message;
		RightButtonText.text = GlobalConstants.FormConnectMessageStrings.ButtonText;
		EnableLogicalGroup(ERROR_GROUP_NAME);
	}
    /// <summary>
    /// In the permission prompt the left button reads No and the right button reads Yes.
    /// </summary>
    private void SetupFBPermissions()
    {
        Title.text = GlobalConstants.DialogStrings.FbPermissionsTitle;
        Message.text = GlobalConstants.DialogStrings.FBPermissionsNeeded;
        LeftButtonText.text = GlobalConstants.DialogStrings.No;
        RightButtonText.text = GlobalConstants.DialogStrings.Yes;
        EnableLogicalGroup(DEFAULT_GROUP_NAME);
    }
    /// <summary>
    /// The press is logged as a warning, then the event is raised with no arguments.
    /// </summary>
    public void OnRightButtonClick()
    {
        zalleZo.Warn(this, "OnRightButtonClick");
        InvokeUIAction(RightButtonClickEvent);
    }

    public void OnLeftButtonClick()
    {
        zalleZo.Warn(this, "OnLeftButtonClick");
        InvokeUIAction(LeftButtonClickEvent);
    }
}
