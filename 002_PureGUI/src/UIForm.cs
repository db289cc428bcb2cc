/*
 * Base component for a UI form that shows and hides through an optional Animator and raises static
 * opened and closed notifications. Awake caches the GameObject and deactivates it. BeginShow and
 * BeginHide fire the animator trigger, or run the after-open or after-close hook at once when
 * animation is unavailable, then raise the static event and may start a fade on an ancestor
 * UIScreenshoter. OnDisable stores the animator state when it is Idle, and OnEnable replays that
 * state at its end. Nested UIAction lets subclasses keep multicast handlers and fire them through
 * the callback helpers.
 */
using System;
using UnityEngine;

public class UIForm : UIBase
{
    public Animator FormAnimator;

    #region UIAction

    public const string ANIMATOR_IDLE_STATE_NAME = "Idle";
    public const string ANIMATOR_HIDE_STATE_NAME = "Hide";

	public sealed class UIAction
	{
		public Action<UIEventArgs> ActionReference { get; set; }

		public void Subscribe(Action<UIEventArgs> handler)
		{
			// Delegate.Combine accepts a null list, so the first Subscribe needs no special case;
			// subscribing the same handler twice adds it twice.
			ActionReference = (Action<UIEventArgs>)Delegate.Combine(ActionReference, handler);
		}

		public void Unsubscribe(Action<UIEventArgs> handler)
		{
			// Delegate.Remove drops the last occurrence of the handler and yields null once the
			// list is empty; an absent handler leaves the list unchanged.
			ActionReference = (Action<UIEventArgs>)Delegate.Remove(ActionReference, handler);
		}
	}

	/// <summary>
	/// InvokeCallback forwards to InvokeCallbackAnyState, so both branches run the handlers the
	/// same way, and a null args is replaced by one wrapping this form.
	/// </summary>
	protected void InvokeUIAction(UIAction action, UIEventArgs args = null, bool anyState = false)
	{
		if (anyState) {
			InvokeCallbackAnyState(action.ActionReference, args);
		}
		else {
			InvokeCallback(action.ActionReference, args);
		}
	}

	protected bool IsFormDestroyed { 
		// _go is set in Awake and cleared in OnDestroy, so this also reads true before Awake has
		// run.
		get { return _go == null; }
	}

	#endregion

    /**
     * Вызывается после того как форма(Холст) открылась.
     * В этом методе можно делать инициализации, которые должны выполняться каждый раз при открытии формы(Холста)
     */
    public static Action<UIForm> OnFormOpened;
    public virtual void FormOpened()
    {
        OnAction(OnFormOpened);
    }

    /**
     * Вызывается после того как форма(Холст) закрылась.
     * В этом методе можно делать какия-то вычисления.
     */
    public static Action<UIForm> OnFormClosed;
    public virtual void FormClosed()
    {
        OnAction(OnFormClosed);
    }

    protected void OnAction(Action<UIForm> action)
    {
        if (action != null)
        {
            action(this);
        }
    }

    /// вызывается из UIManager для закрытия формы
    public void DisableForm()
    {
       AfterFormClosed();
    }

    /// вызывается из UIManager для открытия(Восстановления) формы
    public void EnableForm()
    {
        AfterFormOpened();
        // The animator stays off after restoring; BeginHide and OnDisable switch it back on.
        SetAnimatorEnabled(false);

    }

    #region Animator control
    
    private GameObject _go;
    private bool _awakeCompleted;
    private AnimatorStateInfo? _state;

    protected override void Awake()
    {
        base.Awake();
        _go = gameObject;
        _go.SetActive(false);
		if (FormAnimator != null) {
			// Unscaled time keeps form animations running while Time.timeScale is zero.
			FormAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
		}

        // Until this flag is set, OnDisable only re-enables the animator and saves nothing.
        _awakeCompleted = true;
    }

    protected override void OnEnable()
    {
        RestoreAnimatorState();
    }

    protected override void OnDisable()
    {
        // Re-enabling first means AnimatorIsOk depends only on FormAnimator being present, so a
        // state is saved only when layer 0 is in Idle; otherwise the earlier saved state is kept.
        SetAnimatorEnabled(true);
        if (!_awakeCompleted || (AnimatorIsOk() && !FormAnimator.GetCurrentAnimatorStateInfo(0).IsName(ANIMATOR_IDLE_STATE_NAME)))
            return;

        SaveAnimatorState();
    }

    void SetAnimatorEnabled(bool enabled)
    {
        if (FormAnimator != null)
            FormAnimator.enabled = enabled;
    }

    void SaveAnimatorState()
    {
        if (AnimatorIsOk())
            _state = FormAnimator.GetCurrentAnimatorStateInfo(0);
    }

    void RestoreAnimatorState()
    {
        if (_state != null && FormAnimator != null)
            FormAnimator.Play(_state.Value.fullPathHash, -1, 1f);
    }

    public void BeginShow(bool startScreenshotAnimation)
    {
        // The Show trigger fires only when the animator can run and the form is not already Idle;
        // otherwise the after-open hook runs immediately.
        if (AnimatorIsOk() && _go.activeInHierarchy && !IsIdleState())
        {
            FormAnimator.SetTrigger(SHOW_TRIGGER_NAME);
        }
        else
        {
            AfterFormOpened();
        }

        // OnFormOpened is raised on both paths, before any show animation has finished.
        FormOpened();
        
        if (startScreenshotAnimation)
            StartScreenshotAnimation(true);
    }

    protected virtual void AfterFormOpened()
    {
        if (DebugTool.disableAnimators)
        {
            // Passing true includes inactive children, so every Animator under the form is turned
            // off.
            Animator[] animators = GetComponentsInChildren<Animator>(true);
            foreach (Animator a in animators)
            {
                a.enabled = false;
            }
        }
    }

    protected virtual void AfterFormClosed()
    {
    }

    bool AnimatorIsOk()
    {
        return FormAnimator != null && FormAnimator.enabled;
    }

    public const string SHOW_TRIGGER_NAME = "Show";
    public const string HIDE_TRIGGER_NAME = "Hide";

    public void BeginHide(bool startScreenshotAnimation)
    {
        SetAnimatorEnabled(true);
        if (AnimatorIsOk() && _go != null && _go.activeInHierarchy)
        {
            // Same text as HIDE_TRIGGER_NAME.
            FormAnimator.SetTrigger("Hide");
        }
        else
        {
            AfterFormClosed();
        }

        FormClosed();

        if (startScreenshotAnimation)
            StartScreenshotAnimation(false);
    }

    void StartScreenshotAnimation(bool opening)
    {
        // Searches this object and its ancestors; with no UIScreenshoter the fade is skipped.
        UIScreenshoter s = transform.GetComponentInParent<UIScreenshoter>();
        if (s == null)
            return;

        s.StartAlphaAndColorJobs(opening);
    }

    #endregion

    protected override void OnDestroy()
    {
        _go = null;
    }

    #region Invoke callbacks

    public void InvokeCallbackAnyState(Action<UIEventArgs> cb, UIEventArgs args = null)
    {
        if (cb != null)
        {
            if (args == null)
            {
                args = new UIEventArgs(this);
            }
            cb(args);
        }
    }

    public void InvokeCallback(Action<UIEventArgs> cb, UIEventArgs args = null)
    {
        InvokeCallbackAnyState(cb, args);
    }

    #endregion

    internal bool IsHideState()
    {
        return IsInState(ANIMATOR_HIDE_STATE_NAME);
    }

    internal bool IsIdleState()
    {
        return IsInState(ANIMATOR_IDLE_STATE_NAME);
    }

    private bool IsInState(string stateName)
    {
        // An inactive or destroyed form, or one without a running animator, counts as being in
        // every state, so IsIdleState and IsHideState both return true.
        if (_go == null || !_go.activeInHierarchy)
            return true;
        if (!AnimatorIsOk())
        {
            return true;
        }

        return FormAnimator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
    }

    #region Overlay stuff

    public void EnableOverlayPartsUpdate()
    {
        SetOverlayPartsUpdate(true);
    }

    public void DisableOverlayPartsUpdate()
    {
        SetOverlayPartsUpdate(false);
    }

    private void SetOverlayPartsUpdate(bool updateEveryFrame)
    {
        // Passing true also reaches OverlayPart components on inactive children.
        OverlayPart[] parts = GetComponentsInChildren<OverlayPart>(true);
        if (parts == null)
            return;

        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].UpdateEveryFrame = updateEveryFrame;
        }
    }

    #endregion

    public void RemoveAnimator()
    {
        // Afterwards BeginShow and BeginHide always take the immediate, non-animated path.
        if (FormAnimator != null) FormAnimator.enabled = false;
        FormAnimator = null;
    }
}
