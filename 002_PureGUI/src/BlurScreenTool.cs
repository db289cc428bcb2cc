/*
 * Wraps the UIFormBlurScreen overlay. While the tool exists, App.IsBlurScreenOrPreloaderNotActive
 * is false, and Destroy sets it back to true. AddForm registers the proxy as non-modal and
 * subscribes to the Home button. The public helpers each pass SetupUIForm a callback that changes
 * the form instance when one exists. Pressing Home hides the button, shows returning-home text,
 * stops the sync queue and asks App for the world again.
 */
using UnityEngine;

public class BlurScreenTool : ToolBase
{
    public BlurScreenTool(MapView view = null)
        : base(view)
    {
        // The flag is cleared on construction and set back only in Destroy, so it returns to true
        // only after an instance is destroyed.
        App.IsBlurScreenOrPreloaderNotActive = false;
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
        if (type == GetUIFormName<UIFormBlurScreen>())
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormBlurScreen));
            AddFormProxy(proxy);
            // The proxy is set up as non-modal before SetupForm registers the Home handler.
            proxy.SetupForm(modal: false);
            SetupForm();
        }
    }

    private void SetupForm()
    {
        SetupUIForm<UIFormBlurScreen>((p, a) =>
        {
           var form = p.GetFormInstance<UIFormBlurScreen>();

            if (form != null)
            {
                Subscribe(form.HomeEvent, HomeHandler, true);
            }
        });
    }

    public void ShowBlurScreen()
    {
        UIFormProxy proxy = GetFormProxy<UIFormBlurScreen>();
        if (proxy != null)
        {
            // Shows the form on the TopCanvas layer. Does nothing when AddForm has not registered
            // the proxy.
            proxy.ShowOrHide(true, "TopCanvas");
        }
    }
 
    public override void AddAllForms()
    {
        AddForm(GetUIFormName<UIFormBlurScreen>());
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormBlurScreen>();
    }

    protected override void SubscribeToAllowEvents()
    {
    }

    public void HideButton()
    {
        // This helper and the ones below go through SetupUIForm instead of touching the form
        // directly. Each one quietly skips the change when the proxy has no form instance.
        SetupUIForm<UIFormBlurScreen>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormBlurScreen>();

            if (form != null)
            {
                form.HideButton();
            }
        });
    }

    public void ShowButton()
    {
        SetupUIForm<UIFormBlurScreen>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormBlurScreen>();

            if (form != null)
            {
                form.ShowButton();
            }
        });
    }

    public void SetText(string text)
    {
        SetupUIForm<UIFormBlurScreen>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormBlurScreen>();

            if (form != null)
            {
                form.SetText(text);
            }
        });
    }

    public void HideText()
    {
        SetupUIForm<UIFormBlurScreen>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormBlurScreen>();

            if (form != null)
            {
                form.HideText();
            }
        });
    }

    public void Hide3DModel()
    {
        SetupUIForm<UIFormBlurScreen>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormBlurScreen>();

            if (form != null)
            {
                form.Hide3DModel();
            }
        });
    }

    public void Disable3DRenderer()
    {
        SetupUIForm<UIFormBlurScreen>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormBlurScreen>();

            if (form != null)
            {
                form.Disable3dRenderer();
            }
        });
    }

    #region UI Events

    private void HomeHandler(UIEventArgs args)
    {
        HideButton();
        SetText(GlobalConstants.LoadingTextStrings.ReturningHome);

        // The sync queue is stopped only if its singleton already exists. The world request
        // likewise needs an existing App instance.
        if (MonoSingleton<SyncQueue>.isInstantinated)
        {
            MonoSingleton<SyncQueue>.Get().StopAll();
        }
        
        if (MonoSingleton<App>.isInstantinated)
        {
            // Unlike the battle exit path, this request loads actions from disc and reports saved
            // commands.
            MonoSingleton<App>.Get().SendNeedWorldRequest(loadActionsFromDisc: true, tellAboutSavedCommands: true);
        }
    }

    #endregion

    public override void Destroy(bool stopAllJobs = false)
    {
        // Base teardown runs first, and the flag is restored after it.
        base.Destroy(stopAllJobs);
        App.IsBlurScreenOrPreloaderNotActive = true;
    }
}
