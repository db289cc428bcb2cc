/// <summary>
/// Owns the preloader form and forwards state, loading text, pause, reset and reload calls to it.
/// Each call goes through SetupUIForm and does nothing when no form instance exists.
/// App.IsBlurScreenOrPreloaderNotActive is false from construction until Destroy has run.
/// </summary>
public class PreloaderTool : ToolBase
{

	public PreloaderTool (MapView view = null) : base(view)
	{
		App.IsBlurScreenOrPreloaderNotActive = false;
	}

	protected override void Initialize ()
	{
	}

	protected override void UnsubscribeToEvents ()
	{
	}

	public override void AddForm (string type)
	{
		if (type == typeof(UIFormPreloader).Name)
		{
			UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormPreloader));
			AddFormProxy(formProxy);
			// Set up without showing; ShowPreloader displays it later on the top canvas.
			formProxy.SetupForm(false);
		}
	}

	public void ShowPreloader ()
	{
		UIFormProxy proxy = GetFormProxy<UIFormPreloader>();

		// Does nothing if AddForm has not registered the proxy.
		if (proxy != null)
		{
			proxy.ShowOrHide(true, "TopCanvas");
		}
	}

	public void SetState (PreloaderState state)
	{
		SetupUIForm<UIFormPreloader>((p, a) => 
		{
			UIFormPreloader preloaderForm = p.GetFormInstance<UIFormPreloader>();

			if (preloaderForm != null)
			{
				preloaderForm.SetState(state);
			}
		});
	}

	public void Reset ()
	{
		SetupUIForm<UIFormPreloader>((p, a) =>
		{
			UIFormPreloader preloaderForm = p.GetFormInstance<UIFormPreloader>();

			if (preloaderForm != null)
			{
				preloaderForm.ResetPreloader();
			}
		});
	}

	public void ReloadData ()
	{
		SetupUIForm<UIFormPreloader>((p, a) =>
		{
			UIFormPreloader preloaderForm = p.GetFormInstance<UIFormPreloader>();

			if (preloaderForm != null)
			{
				preloaderForm.ReloadData();
			}
		});
	}

	public void SetLoadingText (string text)
	{
		SetupUIForm<UIFormPreloader>((p, a) =>
		{
			UIFormPreloader preloaderForm = p.GetFormInstance<UIFormPreloader>();

			if (preloaderForm != null)
			{
				preloaderForm.SetLoadingText(text);
			}
		});
	}

	public void SetPause (bool pause)
	{
		SetupUIForm<UIFormPreloader>((p, a) =>
		{
			UIFormPreloader preloaderForm = p.GetFormInstance<UIFormPreloader>();

			if (preloaderForm != null)
			{
				preloaderForm.PauseProgress = pause;
			}
		});
	}

	public override void AddAllForms ()
	{
		AddForm(typeof(UIFormPreloader).Name);
	}

	public override void RemoveAllForms ()
	{
		CloseFormProxy<UIFormPreloader>();
	}

	/// <summary>
	/// Overridden with an empty body, so nothing is subscribed here.
	/// </summary>
	protected override void SubscribeToAllowEvents ()
	{
	}

	public override void Destroy (bool stopAllJobs = false)
	{
		base.Destroy(stopAllJobs);
		// Reset after the base teardown, so the flag turns true only once the form is closed.
		App.IsBlurScreenOrPreloaderNotActive = true;
	}
}
