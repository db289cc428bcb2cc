/*
 * Wraps a single UIFormMessageBox in a tool and hands its button clicks to optional caller
 * callbacks. AddForm adds the proxy, runs SetupFormMessageBox through SetupUIFormAndSetModal with
 * the stored modal flag, and shows the form. The setup hooks the yes, no and close events and then
 * runs the caller's setup callback. A no or close click always destroys the tool after its
 * callback. A yes click destroys it only when destroyOnYes is set.
 */
using System;

public class MessageBoxTool : ToolBase
{
	#region fields
	private Action<UIFormProxy, UIEventArgs> _setupCallback;
	private UIEventArgs _setupCallbackArgs;
	private Action<UIEventArgs> _yesCallback = null;
	private Action<UIEventArgs> _noCallback = null;
	private Action<UIEventArgs> _closeCallback = null;
	private bool _modal;
	private bool _destroyOnYes;
	#endregion

	#region Initialize

	public MessageBoxTool(MapView view, bool modal, Action<UIFormProxy, UIEventArgs> setupCallback, UIEventArgs setupCallbackArgs, 
		Action<UIEventArgs> yesCallback = null, Action<UIEventArgs> noCallback = null, Action<UIEventArgs> closeCallback = null, bool destroyOnYes = true) : base(view)
	{
		_setupCallback = setupCallback;
		_setupCallbackArgs = setupCallbackArgs;
		_yesCallback = yesCallback;
		_noCallback = noCallback;
		_closeCallback = closeCallback;
		_modal = modal;
		_destroyOnYes = destroyOnYes;
	}

	protected override void Initialize()
	{
	}

	protected override void UnsubscribeToEvents()
	{
	}

	public override void AddForm(string type)
	{
		if (type == typeof(UIFormMessageBox).Name)
		{
			var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormMessageBox));
			AddFormProxy(proxy);
			SetupUIFormAndSetModal<UIFormMessageBox>(SetupFormMessageBox, null, _modal);
			proxy.ShowOrHide(true, "");
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormMessageBox).Name);
	}

	public override void RemoveAllForms()
	{
		CloseFormProxy(GetFormProxy<UIFormMessageBox>());
	}
	#endregion Initialize

	private void SetupFormMessageBox(UIFormProxy proxy, UIEventArgs args)
	{
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if (form == null)
		{
			return;
		}

		Subscribe(form.YesClickEvent, YesClicked);
		Subscribe(form.NoClickEvent, NoClicked);
		Subscribe(form.CloseClickEvent, CloseClicked);
		if (_setupCallback != null)
		{
			// The caller's setup runs last, after the button events are hooked, and receives the
			// args given to the constructor, so it can fill the form's texts and buttons.
			_setupCallback(proxy, _setupCallbackArgs);
		}
	}

	private void YesClicked(UIEventArgs args)
	{
		InvokeCallbackMsgBoxTool(_yesCallback, args);
		// With destroyOnYes false, the box stays open after yes and the tool is still subscribed
		// to its buttons.
		if (_destroyOnYes)
		{
			Destroy();
		}
	}

	private void NoClicked(UIEventArgs args)
	{
		InvokeCallbackMsgBoxTool(_noCallback, args);
		Destroy();
	}

	private void CloseClicked(UIEventArgs args)
	{
		InvokeCallbackMsgBoxTool(_closeCallback, args);
		Destroy();
	}

	private void InvokeCallbackMsgBoxTool(Action<UIEventArgs> cb, UIEventArgs args)
	{
		if (cb != null)
		{
			cb(args);
		}
	}

	// ---------------------------------------------
	// Interface
	// ---------------------------------------------
	public override void Destroy(bool stopAllJobs = false)
	{
		// When _isDestroying is already set, callbacks are not cleared again and base teardown is
		// not repeated.
		if (_isDestroying)
		{
			return;
		}

		// Callbacks are released before base teardown so that the tool no longer holds the
		// caller's delegates and arguments.
		_setupCallback = null;
		_setupCallbackArgs = null;
		_yesCallback = null;
		_noCallback = null;
		_closeCallback = null;

		base.Destroy(stopAllJobs);
	}

	internal UIFormProxy GetFormMessageBoxProxy()
	{
		return GetFormProxy<UIFormMessageBox>();
	}
}
