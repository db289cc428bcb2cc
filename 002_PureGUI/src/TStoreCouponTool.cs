/*
 * Shows a one-field input dialog for a store coupon code, optionally filled from the clipboard,
 * and sends the entered code as a coupon check. The clipboard button only requests the clipboard.
 * The text comes back through the static NewClipboard event, which Initialize connects to
 * OnClipboard and UnsubscribeToEvents disconnects.
 */
using System;

public class TStoreCouponTool : ToolBase
{
	public TStoreCouponTool(MapView view) : base(view) {}

	public override void AddAllForms ()
	{
		AddForm ( typeof(UIFormMessageInputYesNo).Name);
	}

	public override void AddForm (string type)
	{
		if(type == typeof(UIFormMessageInputYesNo).Name)
		{
			UIFormProxy couponProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormMessageInputYesNo));
			this.AddFormProxy(couponProxy);
			this.SetupUIFormAndSetModal<UIFormMessageInputYesNo>(SetupCouponForm, null, true);
			
			couponProxy.ShowOrHide(true);
		}
	}

	private void SetupCouponForm(UIFormProxy proxy, UIEventArgs args)
	{
		var form = proxy.GetFormInstance<UIFormMessageInputYesNo>();
		if(form == null)
			return;

		form.SetupForm
		(
			GlobalConstants.FormSettingsConstants.TStoreFormCouponTitleText,
			GlobalConstants.FormSettingsConstants.TStoreOkText,
			String.Empty,
			String.Empty,
		    null,
			false,
			false,
			20,
			true,
			String.Empty,
			false, 0,
			false
		);
		
		// The clipboard button and its handler are added only when the feature flag is on.
		if(Feature.TStoreClipboardEnabled())
		{
			form.ShowOptionalButton(GlobalConstants.FormSettingsConstants.TStoreClipboardText);
			Subscribe(form.OnOptionalCallback, ClipboardHandler, true);
		}

		Subscribe(form.OnApplyCallback, OkHandler, true);
		Subscribe(form.OnCancelCallback, CloseHandler, true);
	}

	private void CloseHandler(UIEventArgs args)
	{
		Destroy();
	}

	private void OnClipboard(string clipboardText)
	{
		zalleZo.Warn(this, clipboardText);

		if(String.IsNullOrEmpty(clipboardText))
			return;

		// Longer text is cut to the first MAX_CLIPBOARD_SIMBOLS characters, so an 80-character
		// string keeps characters 0 to 49.
		if(clipboardText.Length > MAX_CLIPBOARD_SIMBOLS)
			clipboardText = clipboardText.Substring(0, MAX_CLIPBOARD_SIMBOLS);

		SetupUIForm<UIFormMessageInputYesNo>
		(
			(p, a) =>
			{
				var form = p.GetFormInstance<UIFormMessageInputYesNo>();
				if(form != null)
				{
					form.MessageTextInput.SetMessageAndUpdateManager(clipboardText);
				}
			}
		);
	}

	private void ClipboardHandler (UIEventArgs args)
	{
		MonoSingleton<ClipboardManager>.get.GetClipboard();
	}

	private void OkHandler(UIEventArgs args)
	{
		// The apply argument's param is taken as the code. The tool closes right after
		// Execute(false) returns.
		string code = (args as UIEventArgsWithObj).param.ToString();
		CheckCouponAction action = new CheckCouponAction(code);
		action.Execute(false);

		Destroy();
	}

	const int MAX_CLIPBOARD_SIMBOLS = 50;

	public override void RemoveAllForms ()
	{
		this.CloseFormProxy<UIFormMessageInputYesNo>();
	}

	protected override void Initialize ()
	{
		ClipboardManager.NewClipboard += OnClipboard;
	}

	protected override void UnsubscribeToEvents ()
	{
		ClipboardManager.NewClipboard -= OnClipboard;
	}
}
