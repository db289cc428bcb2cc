/*
 * Stands in for one form of a given type and drives its life cycle through the form manager:
 * creation or attachment, showing, hiding, closing and destruction, with ProxyStatus recording the
 * stage. Setup callbacks can be queued before or after the form exists. Once an instance is known,
 * same-frame callbacks run at once and skip-frame ones run one per frame. Hiding runs as a Job
 * that waits for the form's hide state. A disabling hide only deactivates the form, while Close
 * removes it through the manager and raises HideFormCompleted. After Close, late form arrivals and
 * pending setup steps are ignored, and a second Close does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;


public class UIFormProxy
{
    #region Types

    public enum ProxyStatus
    {
        proxyNew,
        proxyCreated,
        waitingForForm,
        formFilled,
        formHidden,
        waitingForHide,
        waitingForClose,
        formDestroyed
    }

    #endregion

    #region Data

    /// <summary>
    /// Shared counter giving each proxy a distinct id. The id keys the manager's attach routine so
    /// Close can kill it.
    /// </summary>
    private static int proxy_counter;
    private int proxy_id;

    private Type _formType;

    private UIFormManager.UIFormManagerInternalLogic _formManager;

    private UIForm _formInstance;

	private ProxyStatus _statusState = ProxyStatus.proxyNew;

	public ProxyStatus StatusState
	{
		get { return _statusState; }
		private set
		{
			_statusState = value;
		}
	}

    private bool _modal;

    private Canvas _canvas;
    private bool _closed;

    private Job _hidingFormJob;

	/// <summary>
	/// Skip-frame events wait one frame each before running; same-frame events all run in the first
	/// step of the setup routine.
	/// </summary>
	private Queue<UISetupEvent> _setupQueueSkipframe = new Queue<UISetupEvent>();
	private Queue<UISetupEvent> _setupQueueSameframe = new Queue<UISetupEvent>();
    private Job _setupEventsJob;

	public System.Action<UIFormProxy> HideFormCompleted;

	/// <summary>
	/// The canvas reference is dropped before listeners run, so a later show obtains a new canvas.
	/// </summary>
	private void OnHideFormCompleted()
	{
		_canvas = null;
		if (HideFormCompleted != null)
		{
			HideFormCompleted(this);
		}
	}

    #region Properies and getters

    public Type FormType
    {
        get { return _formType; }
    }

    public UIForm FormInstance
    {
        get { return _formInstance; }
    }

    /// <summary>
    /// Returns null when no instance exists or it is not a T.
    /// </summary>
    public T GetFormInstance<T>() where T : UIForm
    {
        var fully = _formInstance as T;

        return fully;
    }

    #endregion

    #endregion

    #region Constructors

    public UIFormProxy(Type formType, UIFormManager.UIFormManagerInternalLogic formManager)
    {
        this._formType = formType;
        this._formManager = formManager;
        proxy_id = ++proxy_counter;
    }

    #endregion

    #region Logic

    /// <summary>
    ///     Create form instance without attaching it to any corner
    /// </summary>
    public void CreateFormInstant(bool modal)
    {
        // An existing instance just reruns the setup queue, and the modal flag is left unchanged.
        // Otherwise the flag is recorded and the form is created through the manager.
        StatusState = ProxyStatus.proxyCreated;
        if (this._formInstance != null)
        {
            FormCreationCompleted(_formInstance);
            return;
        }

        _modal = modal;
        FormCreationCompleted(_formManager.CreateForm(_formType).GetComponent<UIForm>());
    }

	/// <summary>
	/// Setups existing instance and controll modal state. Important! Instance must be set before.
	/// </summary>
	public void SetupForm(bool modal = false)
	{
		// Without an instance, only the modal flag is stored. Queued setup runs later, when
		// FormCreationCompleted receives a form.
		StatusState = ProxyStatus.proxyCreated;
		if (this._formInstance != null)
		{
			FormCreationCompleted(_formInstance);
			return;
		}

		_modal = modal;
	}

    public void ResetFormParent()
    {
        if (_formInstance == null)
        {
            return;
        }
        _formInstance.transform.SetParent(null);
    }

    public void ShowOrHide(bool show = true, string canvasName = "", Action beforeFormCreatedCallback = null, Action<UIForm> afterFormCreatedCallback = null)
    {
        // Modal forms cannot be hidden, only closed; the request is logged and ignored.
        if (!show && _modal)
        {
            zalleZo.Error(this, "Attempting to hide modal form " + _formType);
            return;
        }

        if (show)
        {
            // A repeated show while waiting or already shown is ignored. Showing again from
            // formHidden is allowed.
            if (StatusState == ProxyStatus.formFilled || StatusState == ProxyStatus.waitingForForm)
            {
                return;
            }
            StatusState = ProxyStatus.waitingForForm;
            _canvas = _formManager.AttachFormOrCreate(
                _formInstance, _formType, proxy_id,
                form =>
                {
                    // The form is ignored if the proxy was closed while waiting or the manager
                    // produced none.
                    if (_closed || form == null)
                    {
                        return;
                    }
                    if (afterFormCreatedCallback != null)
                    {
                        afterFormCreatedCallback(form);
                    }

                    // Activated before BeginShow because a previously hidden form is reused in its
                    // deactivated state.
                    form.gameObject.SetActive(true);
                    form.BeginShow(_modal);
                    FormCreationCompleted(form);

                    StatusState = ProxyStatus.formFilled;

                    if (StatUtils.isInstantinated && _modal)
                    {
                        StatUtils.get.sendFormOpened(FormType);
                    }
                },
                _modal,
                canvasName,
                beforeFormCreatedCallback);

        }
        else
        {
            // Hiding keeps the instance and only deactivates it.
            BeginHidingForm(true);
        }
    }

    public void Close(bool immediately = false)
    {
        if (_closed)
        {
            return;
        }
        _closed = true;
        // The flag is set first, so any pending attach callback or setup step sees the proxy as
        // closed.
        StatusState = ProxyStatus.waitingForClose;

        KillSetupEventsJob();
		_setupQueueSameframe.Clear();
		_setupQueueSkipframe.Clear();

        if (_formInstance != null)
        {
            if (immediately)
            {
                DestroyFormAndClear();
            }
            else
            {
                // If a hide is already running, for example from ShowOrHide(false), destruction is
                // chained to it instead of restarting the animation.
                if (JobHelper.is_running(_hidingFormJob) == false)
                {
                    BeginHidingForm(false);
                }
                else
                {
                    _hidingFormJob.jobComplete += HidingFormCompleted;
                }
            }
        }
        else
        {
            // With no instance yet, a modal request still waiting is cancelled and its canvas
            // removed, then completion runs as if hiding had finished.
            if (_modal)
            {
                _formManager.KillAttachFormRoutine(proxy_id);
                if (_canvas != null)
                {
                    _formManager.RemoveCanvas(_canvas);
                }
            }
            HidingFormCompleted(true);
        }
    }

    private void BeginHidingForm(bool disableForm = false)
    {
        StatusState = ProxyStatus.waitingForHide;
        ClearHidingFormJob();
        _hidingFormJob = new Job(HidingFormRoutine(disableForm), false);
        // Only a non-disabling hide, the one from Close, destroys the form when done. A disabling
        // hide signals completion inside the routine.
        if (disableForm == false)
        {
            _hidingFormJob.jobComplete += HidingFormCompleted;
        }
        _hidingFormJob.start();
    }

    private void HidingFormCompleted(bool killed)
    {
        // A form-closed statistic is sent only for modal forms still active at this point.
        if (StatUtils.isInstantinated && _modal && _formInstance != null && _formInstance.IsActive())
        {
            StatUtils.get.sendFormClosed(FormType);
        }
        DestroyFormAndClear();
    }

    private void DestroyFormAndClear()
    {
        DestroyFormInstance();
        ClearHidingFormJob();
        OnHideFormCompleted();
    }

    private void ClearHidingFormJob()
    {
        JobHelper.kill_job(_hidingFormJob);
        if (_hidingFormJob != null)
        {
            // Unsubscribing means the discarded job can no longer trigger destruction.
            _hidingFormJob.jobComplete -= HidingFormCompleted;
        }

        _hidingFormJob = null;
    }

    IEnumerator HidingFormRoutine(bool disableForm)
    {
        if (_formInstance != null)
        {
            _formInstance.BeginHide(_modal);
            // Waiting ends when the form reaches its hide state, gets deactivated, or the app is
            // quitting.
            while (!_formInstance.IsHideState() &&
                   _formInstance.gameObject.activeInHierarchy &&
                   !App.get.isQuit)
            {
                yield return null;
            }

            // If Close happened during the wait, the close path finishes instead, so the form is
            // not just deactivated.
            if (disableForm && !_closed)
            {
                StatusState = ProxyStatus.formHidden;
                if (_formInstance != null)
                {
                    _formInstance.gameObject.SetActive(false);
                }
                OnHideFormCompleted();
            }
        }
    }

    private void DestroyFormInstance()
    {
        // The manager receives the modal flag along with the instance when removing it.
        _formManager.RemoveForm(_formInstance, _modal);
        _formInstance = null;

        StatusState = ProxyStatus.formDestroyed;
    }

    /// <summary>
    /// Always enqueued. If the form already exists, it runs now; otherwise it waits until an
    /// instance arrives.
    /// </summary>
    public void Setup(Action<UIFormProxy, UIEventArgs> setupCallback, UIEventArgs callbackParams = null, bool skipFrameOnExecution = false)
    {
	    var setupEvent = new UISetupEvent(setupCallback, callbackParams, skipFrameOnExecution);
	    if (skipFrameOnExecution)
	    {
		    _setupQueueSkipframe.Enqueue(setupEvent);
	    }
	    else
	    {
		    _setupQueueSameframe.Enqueue(setupEvent);
	    }

	    if (_formInstance != null)
        {
            FormCreationCompleted(_formInstance);
        }
    }

    public void SetupWithNullParam(Action<UIFormProxy, UIEventArgs> setupCallback, bool skipFrameOnExecution = false)
    {
        Setup(setupCallback, null, skipFrameOnExecution);
    }

    private void FormCreationCompleted(UIForm form, bool runSetup = true)
    {
        if (_closed)
        {
            return;
        }
        // The instance is stored before setup runs, so callbacks can read it through FormInstance.
        this._formInstance = form;
        if (runSetup)
        {
            RunSetupEventsJob();
        }
    }

    /// <summary>
    /// Run setup event each other frame, so that it's safe to to show/hide form in other system
    /// </summary>
    private void RunSetupEventsJob()
    {
        KillSetupEventsJob();

        // The routine restarts from the current queues, so items not yet dequeued are kept and run
        // in order.
        _setupEventsJob = new Job(SetupEventsRoutine());
    }

    private void KillSetupEventsJob()
    {
        JobHelper.kill_job(_setupEventsJob);
        _setupEventsJob = null;
    }

    IEnumerator SetupEventsRoutine()
    {
	    while(_setupQueueSameframe.Count > 0)
	    {
		    var se = _setupQueueSameframe.Dequeue();
		    se.Call(this);
	    }

	    while (_setupQueueSkipframe.Count > 0)
	    {
		    // Peeked before the yield and dequeued after it. If the job is killed during the wait,
		    // the item stays queued for the next run, and a close during the wait drops it.
		    var se = _setupQueueSkipframe.Peek();
		    yield return null;
		    if (_closed)
		    {
			    yield break;
		    }
		    _setupQueueSkipframe.Dequeue();
		    se.Call(this);
	    }
    }

	#endregion


}
