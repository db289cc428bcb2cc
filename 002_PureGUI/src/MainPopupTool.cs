using System;
using UnityEngine;

public class MainPopupTool : ToolBase
{
	private UIForm.UIAction _popupFinishedAction = new UIForm.UIAction();
	private PopupParameters _popupParameters;

	public MainPopupTool(MapView view, PopupParameters popupParameters) : base(view)
	{
		_popupParameters = popupParameters;
	}

	#region Initialize
	protected override void Initialize()
	{
	}

	protected override void UnsubscribeToEvents()
	{
	}

	public override void SetupTool()
	{
		base.SetupTool();

		Subscribe(_popupFinishedAction, PopupFinishedAction);

		InitializeAndShowPopup();
	}

	public override void AddForm(string type)
	{
		if (type == typeof(UIFormPopup).Name)
		{
			var member = UIFormManager.Instance.GetFormProxy(typeof(UIFormPopup));
			AddFormProxy(member);
		}
		else if (type == typeof(UIFormPopupWarning).Name)
		{
			var member = UIFormManager.Instance.GetFormProxy(typeof(UIFormPopupWarning));
			AddFormProxy(member);
		}
		else if (type == typeof(UIFormHouston).Name)
		{
			var member = UIFormManager.Instance.GetFormProxy(typeof(UIFormHouston));
			AddFormProxy(member);
		}
	}

	public void UpdateMessageTextFormPopup(string message)
	{
		SetupUIForm<UIFormPopup>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormPopup formInstance = p.GetFormInstance<UIFormPopup>();
			if (formInstance == null)
			{
				return;
			}

			_popupParameters.description = message;
			formInstance.UpdateMessageText(_popupParameters);
		});
	}
	#endregion Initialize

	private void SetupFormPopup(UIFormProxy proxy, UIEventArgs param)
	{
		var form = proxy.GetFormInstance<UIFormPopup>();
		if (form == null)
		{
			return;
		}

		form.InitializePopup(_popupParameters, _popupFinishedAction);
		IgnoreAndroidBackButton = form.IgnoreBackButton();
	}

	private void SetupFormPopupWarning(UIFormProxy proxy, UIEventArgs param)
	{
		var form = proxy.GetFormInstance<UIFormPopupWarning>();
		if (form == null)
		{
			return;
		}

		form.InitializePopup(_popupParameters, _popupFinishedAction);
		IgnoreAndroidBackButton = form.IgnoreBackButton();
	}

	private void SetupFormHouston(UIFormProxy proxy, UIEventArgs param)
	{
		var form = proxy.GetFormInstance<UIFormHouston>();
		if (form == null)
		{
			return;
		}

		Subscribe(form.ReportEvent, FormHoustonReportHandler);
		Subscribe(form.CloseEvent, FormHoustonCloseHandler);

		var errorsNotEmpty = _popupParameters.errors != null && _popupParameters.errors.Count > 0;
		var showErrors = errorsNotEmpty && _popupParameters.errors.Find(el => !el.notify_only) == null;
		if (showErrors)
		{
			form.InitErrors(_popupParameters.errors);
		}
		else
		{
			form.InitDefaultError();
		}

		IgnoreAndroidBackButton = true;
	}

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormPopup).Name);
		AddForm(typeof(UIFormPopupWarning).Name);
		AddForm(typeof(UIFormHouston).Name);
	}

	public override void RemoveAllForms()
	{
		CloseFormProxy(GetFormProxy(typeof(UIFormPopup)));
		CloseFormProxy(GetFormProxy(typeof(UIFormPopupWarning)));
		CloseFormProxy(GetFormProxy(typeof(UIFormHouston)));
	}

	private void InitializeAndShowPopup()
	{
		UIFormProxy proxy;

		var type = _popupParameters.popup_type;
		var model = type ?? "";
		switch (model) {
		case "warning":
			proxy = GetFormProxy<UIFormPopupWarning>();
			if (proxy == null) {
				Destroy();
				return;
			}

			SetupUIFormAndSetModal<UIFormPopupWarning>(SetupFormPopupWarning);
			proxy.ShowOrHide(true, "TopCanvas");
			break;

		case "houston":
			proxy = GetFormProxy<UIFormHouston>();
			if (proxy == null) {
				Destroy();
				return;
			}

			SetupUIFormAndSetModal<UIFormHouston>(SetupFormHouston);
			proxy.ShowOrHide(true, "TopCanvas");
			break;

		default:
			proxy = GetFormProxy<UIFormPopup>();
			if (proxy == null) {
				Destroy();
				return;
			}

			SetupUIFormAndSetModal<UIFormPopup>(SetupFormPopup);
			proxy.ShowOrHide(true, "TopCanvas");
			break;
		}
	}

	private void PopupFinishedAction(UIEventArgs args)
	{
		string p1, p2;
		bool p3;
		GetPopupFinishedActionArguments(args, out p1, out p2, out p3);
		RunPopupAction(p1, p2, p3);
		App.get.DestroyMainPopupTool ();
	}

	/// <summary>
	/// A popup button's action: restart, or open the url; p3 takes the preloader and blur away.
	/// </summary>
	public static void RunPopupAction(string p1, string p2, bool p3)
	{
		if (p3)
		{
			//Disable preloader and blur screen
			App.get.DisablePreloaderAndBlur();
		}

		if (!String.IsNullOrEmpty(p1))
		{
			if (p1.ToLower () == "restart")
			{
				zalleZo.Debug(typeof(MainPopupTool).Name, "Restarting application from popup");
				//Restart application
				if(!string.IsNullOrEmpty(App.get.customServerUrl) && App.get.customServerUrl.IndexOf(DebugTool.SimulateMaintenacePostFix) != -1)
				{
					App.get.customServerUrl = App.get.customServerUrl.Replace(DebugTool.SimulateMaintenacePostFix,string.Empty);
				}

				SyncQueue.get.ResetMissingDialog();
				SyncQueue.get.FlushActions();
				SyncQueue.get.StopAll(false);
				App.get.RestartApp(false);
			}
			else if (p1.ToLower () == "url" && !String.IsNullOrEmpty (p2))
			{
				zalleZo.Debug(typeof(MainPopupTool).Name, "Opening url: " + p2);
				//Open url
				#if UNITY_ANDROID && !UNITY_EDITOR
				Etcetera.showWebView(p2);
				#else
				Application.OpenURL (p2);
				#endif
			}
		}
	}

	public static bool GetPopupFinishedActionArguments(UIEventArgs args, out string p1, out string p2, out bool p3)
	{
		p1 = String.Empty;
		p2 = String.Empty;
		p3 = false;
		var array = args as UIEventArgsWithObjects;
		if (array == null || array.parameters == null || array.parameters.Length != 3)
		{
			return false;
		}

		p1 = array.parameters[0] != null ? array.parameters[0].ToString() : String.Empty;
		p2 = array.parameters[1] != null ? array.parameters[1].ToString() : String.Empty;
		if (array.parameters[2] != null)
		{
			bool.TryParse(array.parameters[2].ToString(), out p3);
		}

		return true;
	}

	private void FormHoustonReportHandler(UIEventArgs args)
	{
		//Restart application
		App.get.RestartApp (false);

		EmailManager.get.composeZenDeskSupportEmail ();

		App.get.DestroyMainPopupTool ();
	}

	private void FormHoustonCloseHandler(UIEventArgs args)
	{
		App.get.DestroyMainPopupTool ();
	}
}
