/*
 * Shows a modal text-input yes/no form for a squad donate request. The caller fills the form
 * through a setup callback and may pass apply and cancel callbacks. Apply sends the request from
 * the squad building with the typed text, shows the result message, runs the apply callback and
 * closes. While open, the tool listens for online updates of the current user and closes once the
 * squad building is full; Destroy drops all caller callbacks.
 */
using System;
using UnityEngine;

public class SquadRequestTool : ToolBase
{
    private Action<UIFormProxy, UIEventArgs> _setupCallback;
    private UIEventArgs _setupCallbackArgs;
    private Action<UIEventArgs> _applyCallback;
    private Action<UIEventArgs> _cancelCallback;

    /// <summary>
    /// Passed to SendDonateRequest with the typed text.
    /// </summary>
    private bool _squadWar;

    public SquadRequestTool(MapView view, bool squadWar, Action<UIFormProxy, UIEventArgs> setupCallback,
        UIEventArgs setupCallbackArgs, Action<UIEventArgs> applyCallback = null, Action<UIEventArgs> cancelCallback = null)
        : base(view)
    {
        _squadWar = squadWar;
        _setupCallback = setupCallback;
        _setupCallbackArgs = setupCallbackArgs;
        _applyCallback = applyCallback;
        _cancelCallback = cancelCallback;
    }

    protected override void Initialize()
    {
        var mapview = View as BuilderMapView;
        if (mapview != null)
        {
            mapview.OnlineUpdatedForUid += OnlineUpdatedHandler;
        }
    }

    protected override void UnsubscribeToEvents()
    {
        var mapview = View as BuilderMapView;
        if (mapview != null)
        {
            mapview.OnlineUpdatedForUid -= OnlineUpdatedHandler;
        }
    }

    private void MessageInputCancelHandler(UIEventArgs args)
    {
        Destroy();
    }

    /// <summary>
    /// Only updates for the current user matter; the tool closes when the built squad building
    /// reports Full.
    /// </summary>
    private void OnlineUpdatedHandler(string uid)
    {
        if (MonoSingleton<UserInfo>.get.uniqueIdentifier != uid)
        {
            return;
        }
        var sqmo = View.FindSquad() as SquadBuilderMapObject;
        if (SquadBuilderMapObject.AtLeastSquadLevelOneBuilt() && sqmo != null && sqmo.Full())
        {
            Destroy();
        }
    }

    public override void AddForm(string type)
    {
        if (type == typeof(UIFormMessageInputYesNo).Name)
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormMessageInputYesNo));
            AddFormProxy(proxy);
            SetupUIFormAndSetModal<UIFormMessageInputYesNo>(SetupFormMessageBox);
            proxy.ShowOrHide();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormMessageInputYesNo).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy(GetFormProxy<UIFormMessageInputYesNo>());
    }

    private void SetupFormMessageBox(UIFormProxy proxy, UIEventArgs args)
    {    
        var form = proxy.GetFormInstance<UIFormMessageInputYesNo>();
        if (form == null)
        {
            return;
        }
        Subscribe(form.OnApplyCallback, ApplyClicked);
        Subscribe(form.OnCancelCallback, CancelClicked);
        if (_setupCallback != null)
        {
            // The caller's setup runs after the buttons are wired, with the args given to the
            // constructor.
            _setupCallback(proxy, _setupCallbackArgs);
        }
    }

    private void CancelClicked(UIEventArgs args)
    {
        InvokeCallbackTool(_cancelCallback, args);
        Destroy();
    }

    private void ApplyClicked(UIEventArgs args)
    {
        string text;
        // If no text can be read the form stays open; otherwise the apply callback and Destroy run
        // even when no squad building is found.
        if (!UIEventArgsWithObj.GetParamString(args, out text))
        {
            return;
        }
        var sqmo = View.FindSquad() as SquadBuilderMapObject;
        if (sqmo != null && SquadBuilderMapObject.AtLeastSquadLevelOneBuilt())
        {
            var message = sqmo.SendDonateRequest(text, _squadWar);
            ShowMessage(message, MessageDetailsType.Normal);
        }
        InvokeCallbackTool(_applyCallback, args);
        Destroy();
    }

    private void InvokeCallbackTool(Action<UIEventArgs> cb, UIEventArgs args)
    {
        if (cb != null)
        {
            cb(args);
        }
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying)
        {
            return;
        }
        // Callbacks are cleared so the destroyed tool no longer holds the caller's delegates; the
        // guard above keeps this to one pass.
        _setupCallback = null;
        _setupCallbackArgs = null;
        _applyCallback = null;
        _cancelCallback = null;
        base.Destroy(stopAllJobs);
    }
}
