/*
 * Runs a chat panel that switches between squad and global chat and between hidden, normal and
 * full-screen layouts, using four scroll lists: a normal and a full-screen one for each chat.
 * Setting Mode goes through ApplyChangeFormMode, which moves or resizes the form with curve
 * animations or a width-animation job, then calls ControlActivityByFromMode to enable the matching
 * scroll, scroll buttons and lost-request pointer. Messages arrive through
 * UpdateActiveChatScrollList, which caches them per scroll, hides the content behind a loading
 * label and refreshes the scroll. The scroll's ScrollPopulated event sets flags that LateUpdate
 * consumes over the next frames to reveal content, start one queued fadeout and run any pending
 * slide-in. User actions are not handled here; they are raised as UIAction events for other code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFormChat : UIForm
{
    /// <summary>
    /// None is the starting value of _mode and, like Hidden, counts as hidden for ChatFormIsHidden
    /// and turns Root off in ControlActivityByFromMode.
    /// </summary>
    public enum FormMode
    {
        Hidden = 0,
        Normal = 1,
        FullScreen = 2,
        None = 3
    }

    /// <summary>
    /// None is the starting value of _chatMode; while it holds, UpdateActiveChatScrollList
    /// populates nothing and ControlActivityByFromMode turns Root off.
    /// </summary>
    public enum ChatScrollMode
    {
        SquadChat = 0,
        GlobalChat = 1,
        None = 2
    }

    /// <summary>
    /// Raised by CloseClicked after the form is switched to centred, non-stretching anchors.
    /// </summary>
    public UIForm.UIAction CloseEvent = new UIForm.UIAction();

    public UIForm.UIAction ChatModeChangedEvent = new UIForm.UIAction();

    public UIForm.UIAction FormModeChangedEvent = new UIForm.UIAction();

    public UIForm.UIAction FullScreenButtonClickedEvent = new UIForm.UIAction();

    /// <summary>
    /// Carries the typed text in a UIEventArgsWithObj; raised only for text that is neither empty
    /// nor whitespace-only.
    /// </summary>
    public UIForm.UIAction OnSendMessageEvent = new UIForm.UIAction();

    /// <summary>
    /// Carries the clicked widget's ScrollItemData cast to SyncData.ChatMessage, which is null when
    /// the cast fails.
    /// </summary>
    public UIForm.UIAction OnDonateChatMessageEvent = new UIForm.UIAction();

    public UIForm.UIAction ReplayClickedEvent = new UIForm.UIAction();

    /// <summary>
    /// Carries the message whose fadeout finished, or whose widget could not be found.
    /// </summary>
    public UIForm.UIAction FadeoutCompletedEvent = new UIForm.UIAction();

    public UIForm.UIAction OnVisitEvent = new UIForm.UIAction();

    /// <summary>
    /// Mute and Report both carry the sender uid, sender name and message text of
    /// _selectedMessageData as an object array.
    /// </summary>
    public UIForm.UIAction OnMuteEvent = new UIForm.UIAction();

    public UIForm.UIAction OnReportEvent = new UIForm.UIAction();

    public UIForm.UIAction OnViewSquadEvent = new UIForm.UIAction();

    public UIForm.UIAction JumpToChatStartEvent = new UIForm.UIAction();

    public UIForm.UIAction JoinSquadEvent = new UIForm.UIAction();

    public UIForm.UIAction ShowHideFormButtonClickedEvent = new UIForm.UIAction();

    /// <summary>
    /// Raised when a chat message widget reports its spinner enabled.
    /// </summary>
    public UIForm.UIAction LoadNextMessagesEvent = new UIForm.UIAction();

    /// <summary>
    /// HideContentShowLoadingMessage shifts the scroll container by this distance to the left, and
    /// ControlScrollVisibility returns it to x = 0.
    /// </summary>
    public const int HideScrollXOffset = 10000;

    /// <summary>
    /// Gap in real seconds between handling a populated scroll in LateUpdate and running
    /// _afterScrollPopulatedAction.
    /// </summary>
    private const float TargetCheckAfterScrollPopulatedAnimationActionDelay = 0.01f;

    /// <summary>
    /// Real-time wait that RefreshActiveScrollWithDelay adds before rebuilding the active scroll
    /// after a screen size change.
    /// </summary>
    private const float DelaySeconds = 0.1f;

    /// <summary>
    /// One-shot action run by CheckAfterScrollPopulatedAnimationAction once the next scroll
    /// population has been handled, then cleared. ApplyChangeFormMode resets it on every mode
    /// change, so a slide-in queued by an earlier change cannot run late.
    /// </summary>
    private Action _afterScrollPopulatedAction;

    private bool _isModal;

    /// <summary>
    /// Cached in Awake; methods that may run from animation callbacks compare it with null, which
    /// under Unity's overloaded equality is also true once the object is destroyed.
    /// </summary>
    private GameObject _gameObject;

    /// <summary>
    /// Together with the target time below, delays the after-populate action until
    /// realtimeSinceStartup passes that time.
    /// </summary>
    private bool _checkAfterScrollPopulatedAnimationAction;

    private float _targetCheckAfterScrollPopulatedAnimationActionTime;

    /// <summary>
    /// Set in AfterFormOpened. Until then, ControlAnchorAndFormPosByFormMode only calls its
    /// callback, ApplyChangeFormMode passes no callback, and ControlActivityByFromMode keeps every
    /// scroll, pointer and scroll-button object off.
    /// </summary>
    private bool _formWasOpened;

    private bool _subscribedToOnScreenDimensionChange;

    /// <summary>
    /// Set on a screen size change while the form is visible; LateUpdate turns it into a delayed
    /// RefreshActiveScroll.
    /// </summary>
    private bool _refreshActiveScroll;

    /// <summary>
    /// Null means the 0.1 s wait has not started yet; it is set on the first LateUpdate after the
    /// flag is raised.
    /// </summary>
    private float? _targetRefreshTime;

    private bool _subscribedToInputEvents;

    /// <summary>
    /// Runs FullScreenWidthAnimation; it is killed before every layout change and on disable, so
    /// two width animations never run at once.
    /// </summary>
    private Job _fullScreenJob;

    private bool _subscribedToChatScroll;

    /// <summary>
    /// Set when a Refresh is issued on the active scroll and cleared when any scroll reports itself
    /// populated.
    /// </summary>
    private bool _isRefreshing;

    public GameObject Root;

    /// <summary>
    /// UpdateFormElementsActivity enables exactly one of these two logical groups.
    /// </summary>
    public string MainContentGroupId;

    public string NotInSquadGroupId;

    public FX_Btn SquadChatSwitchButton;

    public FX_Btn GlobalChatSwitchButton;

    public FX_Btn ShowHideFormButton;

    public FX_Btn FullScreenButton;

    public FX_Btn CloseButton;

    public FxText JoinOrCreateSquadSprite;

    public FxText JoinSquadProfitSprite;

    public FxText LoadingSprite;

    public FxText ChatBannedTextSprite;

    public UIButtonsMenu ButtonsMenu;

    public ScrollButtonsController ScrollButtonsSquadChatScroll;

    public ScrollButtonsController ScrollButtonsSquadChatScrollFS;

    public ScrollButtonsController ScrollButtonsGlobalChatScroll;

    public ScrollButtonsController ScrollButtonsGlobalChatScrollFS;

    public UILostRequestsPointer SquadLostRequestsPointer;

    public UILostRequestsPointer SquadLostRequestsPointerFS;

    /// <summary>
    /// OnEnable wires this attribute up by calling InputFieldFilter.InitializeFilter.
    /// </summary>
    [InputFieldFilter("filter_chat_message")]
    public FxTextInput MessageTextInput;

    public RectTransform ChatScrollContainer;

    public AnimationCurves NormalModeAnimation;

    public AnimationCurves HiddenModeAnimation;

    /// <summary>
    /// The four lists are selected by ActiveChatScroll: the FS variants serve FullScreen mode and
    /// the others serve every other mode.
    /// </summary>
    public UIScrollList ChatScrollListSquadChat;

    public UIScrollList ChatScrollListGlobalChat;

    public UIScrollList ChatScrollListSquadChatFS;

    public UIScrollList ChatScrollListGlobalChatFS;

    public UIScrollUpDownController ScrollUpDownButtonsController;

    public FX_Btn JoinSquadButton;

    private UIFormChat.FormMode _mode = UIFormChat.FormMode.None;

    private UIFormChat.ChatScrollMode _chatMode = UIFormChat.ChatScrollMode.None;

    /// <summary>
    /// Normal layout with these defaults: anchored to the left edge, stretched over the full
    /// height, pivot at the bottom-left, with width set separately from NotFullScreenModeFormWidth.
    /// </summary>
    public Vector2 NotFullScreenModeFormAnchorPresetMin = new Vector2(0f, 0f);

    public Vector2 NotFullScreenModeFormAnchorPresetMax = new Vector2(0f, 1f);

    public Vector2 NotFullScreenModeFormPivot = new Vector2(0f, 0f);

    public float NotFullScreenModeFormWidth = 351f;

    /// <summary>
    /// Full-screen defaults stretch the form over its whole parent with a centred pivot.
    /// </summary>
    public Vector2 FullScreenModeFormAnchorPresetMin = new Vector2(0f, 0f);

    public Vector2 FullScreenModeFormAnchorPresetMax = new Vector2(1f, 1f);

    public Vector2 FullScreenModeFormPivot = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Centred, non-stretching anchors used by SetAnchorsNoStretch, where the size comes from
    /// sizeDelta.
    /// </summary>
    public Vector2 NoStretchCenterAnchorPresetMin = new Vector2(0.5f, 0.5f);

    public Vector2 NoStretchCenterAnchorPresetMax = new Vector2(0.5f, 0.5f);

    public Vector2 NoStretchCenterFormPivot = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Width changes per frame by _widthStep * deltaTime * ExpandCollapseFullScreenSpeed, e.g. 1 *
    /// (1/60) * 5000 ≈ 83 units at 60 fps.
    /// </summary>
    private float _widthStep = 1f;

    public float ExpandCollapseFullScreenSpeed = 5000f;

    /// <summary>
    /// Per-scroll stale flag. Read through NeedToRefreshScroll, where a missing key counts as
    /// false; set by the Mark methods and cleared when a list is pushed to that scroll.
    /// </summary>
    private Dictionary<UIScrollList, bool> _needToRefreshScroll = new Dictionary<UIScrollList, bool>();

    /// <summary>
    /// Last message list given to each scroll. RefreshActiveScroll uses it to rebuild the scroll
    /// after a resize without new data.
    /// </summary>
    private Dictionary<UIScrollList, List<SyncData.ChatMessage>> _scrollItemsData = new Dictionary<UIScrollList, List<SyncData.ChatMessage>>();

    /// <summary>
    /// Messages waiting to fade out. FadeoutChatMessage keeps duplicates out, and one entry is
    /// taken per handled scroll population.
    /// </summary>
    private Queue<SyncData.ChatMessage> _fadeoutMessages = new Queue<SyncData.ChatMessage>();

    /// <summary>
    /// Message whose context menu was opened last; MenuItemClicked builds its events from it.
    /// </summary>
    private SyncData.ChatMessage _selectedMessageData;

    /// <summary>
    /// Set by ControlScrollVisibility and consumed on the next LateUpdate, which hides the loading
    /// label.
    /// </summary>
    private bool _hideLoadingMessage;

    /// <summary>
    /// Set by ChatScrollPopulated; starts the LateUpdate sequence of fadeout followed by the
    /// after-populate action.
    /// </summary>
    private bool _checkActionsAfterScrollPopulated;

    public FXBtnStyle ChatSwitchButtonOnStyle;

    public FXBtnStyle ChatSwitchButtonOffStyle;

    /// <summary>
    /// FullScreen selects an FS list, and any chat mode other than SquadChat, including None,
    /// selects a global list. For example, Hidden with SquadChat gives ChatScrollListSquadChat.
    /// </summary>
    public UIScrollList ActiveChatScroll
    {
        get
        {
            return (this.Mode != UIFormChat.FormMode.FullScreen) ? ((this.ChatMode != UIFormChat.ChatScrollMode.SquadChat) ? this.ChatScrollListGlobalChat : this.ChatScrollListSquadChat) : ((this.ChatMode != UIFormChat.ChatScrollMode.SquadChat) ? this.ChatScrollListGlobalChatFS : this.ChatScrollListSquadChatFS);
        }
    }

    /// <summary>
    /// Null in global chat or with no chat selected, so callers check for null before use.
    /// </summary>
    public UILostRequestsPointer LostRequestsPointer
    {
        get
        {
            return (this.ChatMode != UIFormChat.ChatScrollMode.SquadChat) ? null : ((this.Mode != UIFormChat.FormMode.FullScreen) ? this.SquadLostRequestsPointer : this.SquadLostRequestsPointerFS);
        }
    }

    public UIScrollList SquadChatScroll
    {
        get
        {
            return (this.Mode != UIFormChat.FormMode.FullScreen) ? this.ChatScrollListSquadChat : this.ChatScrollListSquadChatFS;
        }
    }

    public UIScrollList GlobalChatScroll
    {
        get
        {
            return (this.Mode != UIFormChat.FormMode.FullScreen) ? this.ChatScrollListGlobalChat : this.ChatScrollListGlobalChatFS;
        }
    }

    /// <summary>
    /// Assigning the current value does nothing, so layout and content are not re-applied.
    /// </summary>
    public UIFormChat.FormMode Mode
    {
        get
        {
            return this._mode;
        }
        set
        {
            if (this._mode == value)
            {
                return;
            }
            this.ApplyChangeFormMode(value);
        }
    }

    /// <summary>
    /// Applies a mode change: in non-modal use it moves the form, and it updates which content is
    /// active either after the move ends or at once.
    /// </summary>
    private void ApplyChangeFormMode(UIFormChat.FormMode value)
    {
        bool flag = this.ChatFormIsHidden();
        UIFormChat.FormMode mode = this._mode;
        this._mode = value;
        this._afterScrollPopulatedAction = null;
        bool flag2 = this.ChatFormIsHidden();
        // Closes the message menu without animation and ends text input before the layout changes.
        this.HideButtonsBreakInput(true);
        if (!this.IsModal)
        {
            // Content is switched only after the layout change completes, so the new scroll is
            // activated at its final size.
            Action callback = delegate()
            {
                this.ApplyFormModeForContent();
            };
            if (!this._formWasOpened)
            {
                callback = null;
            }
            // Squad chat outside a squad has no message list to wait for, so Root and the
            // not-in-squad group are shown right away.
            if (this.ChatMode == UIFormChat.ChatScrollMode.SquadChat && !ClassSingleton<LibModel>.get.IsInSquad)
            {
                this.Root.SetActive(true);
                this.UpdateFormElementsActivity();
            }
            // Opening from Hidden or None with content to show: the scroll is activated and
            // populated first, and the slide-in waits for population. The empty-list path in
            // UpdateActiveChatScrollList runs the slide-in at once.
            if (this._mode == UIFormChat.FormMode.Normal)
            {
                if (mode == UIFormChat.FormMode.Hidden || mode == UIFormChat.FormMode.None)
                {
                    if (this.ChatMode != UIFormChat.ChatScrollMode.SquadChat || ClassSingleton<LibModel>.get.IsInSquad)
                    {
                        this._afterScrollPopulatedAction = delegate()
                        {
                            // prevMode Hidden leads ControlAnchorAndFormPosByFormMode to the final
                            // branch, which plays NormalModeAnimation.
                            this.ControlAnchorAndFormPosByFormMode(UIFormChat.FormMode.Normal, UIFormChat.FormMode.Hidden, false, null);
                        };
                        this.ApplyFormModeForContent();
                        return;
                    }
                }
            }
            // Snaps without animation when leaving FullScreen or when both states are hidden. For
            // example, Hidden to None gives flag = flag2 = true, and FullScreen to Hidden snaps
            // straight to the hidden position.
            this.ControlAnchorAndFormPosByFormMode(this._mode, mode, mode == UIFormChat.FormMode.FullScreen || (flag && flag2), callback);
            // The callback is null only before the form has opened, and then content must be
            // applied here.
            if (callback == null)
            {
                this.ApplyFormModeForContent();
            }
        }
        else
        {
            // A modal form keeps its layout; only the visible content follows the new mode.
            this.ApplyFormModeForContent();
        }
    }

    /// <summary>
    /// Syncs the active objects, banned label and input with the current mode, stops scroll motion
    /// and raises FormModeChangedEvent. It returns early before Awake or after destruction.
    /// </summary>
    private void ApplyFormModeForContent()
    {
        if ((UnityEngine.Object)this._gameObject == (UnityEngine.Object)null)
        {
            return;
        }
        this.ControlActivityByFromMode(this._mode, this.ChatMode);
        this.ControlBannedText();
        this.ActiveChatScroll.StopScroll();
        this.InvokeUIAction(this.FormModeChangedEvent, null, false);
    }

    /// <summary>
    /// Unlike Mode, a chat switch changes no layout and plays no animation; objects, button styles,
    /// banned label and input are updated at once.
    /// </summary>
    public UIFormChat.ChatScrollMode ChatMode
    {
        get
        {
            return this._chatMode;
        }
        set
        {
            if (this._chatMode == value)
            {
                return;
            }
            this._chatMode = value;
            this.ControlActivityByFromMode(this.Mode, this._chatMode);
            this.ControlChatNavigationButtonsByChatMode(this._chatMode);
            this.ControlBannedText();
            this.HideButtonsBreakInput(true);
            this.ActiveChatScroll.StopScroll();
            this.InvokeUIAction(this.ChatModeChangedEvent, null, false);
        }
    }

    /// <summary>
    /// A modal form shows only the close button, while a non-modal one shows the show/hide and
    /// full-screen buttons. The flag also skips layout changes in ApplyChangeFormMode and raises
    /// the character limit in full screen.
    /// </summary>
    public bool IsModal
    {
        get
        {
            return this._isModal;
        }
        set
        {
            this._isModal = value;
            this.ShowHideFormButton.gameObject.SetActive(!this._isModal);
            this.FullScreenButton.gameObject.SetActive(!this._isModal);
            this.CloseButton.gameObject.SetActive(this._isModal);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this._gameObject = base.gameObject;
    }

    /// <summary>
    /// Each Subscribe call is guarded by its own flag, so repeated enables do not add handlers
    /// twice. The up/down scroll controller is shown only where
    /// ScrollButtonsController.isAvailablePlatform is false.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        this.LocalizeLocalizableSpritesTexts();
        this.SubscribeToChatScroll();
        this.SubscribeToInputEvents();
        this.SubscribeToOnScreenDimensionChange();
        this.HideButtonsMenu(true);
        this.ControlBannedText();
        InputFieldFilter.InitializeFilter(typeof(UIFormChat), this);
        this.ScrollUpDownButtonsController.gameObject.SetActive(!ScrollButtonsController.isAvailablePlatform);
    }

    /// <summary>
    /// Clears every subscription flag so the next OnEnable subscribes again, and stops both curve
    /// animations and the width job.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        this.UnsubscribeFromChatScroll();
        this.UnsubscribeFormInputEvents();
        this.UnsubscribeFromOnScreenDimensionChange();
        this.HideButtonsBreakInput(true);
        this.StopAnimations();
        JobHelper.kill_job(this._fullScreenJob, false);
    }

    /// <summary>
    /// Runs a staged sequence. In the LateUpdate after a population, one queued fadeout starts and
    /// the action time is set 0.01 s ahead. A later LateUpdate runs the pending action, the loading
    /// label is hidden, and any delayed refresh is advanced.
    /// </summary>
    private void LateUpdate()
    {
        if (this._checkActionsAfterScrollPopulated)
        {
            this._checkActionsAfterScrollPopulated = false;
            this.CheckMessagesToFadeout();
            this._checkAfterScrollPopulatedAnimationAction = true;
            this._targetCheckAfterScrollPopulatedAnimationActionTime = Time.realtimeSinceStartup + 0.01f;
        }
        if (this._checkAfterScrollPopulatedAnimationAction && Time.realtimeSinceStartup > this._targetCheckAfterScrollPopulatedAnimationActionTime)
        {
            this._checkAfterScrollPopulatedAnimationAction = false;
            this.CheckAfterScrollPopulatedAnimationAction();
        }
        if (this._hideLoadingMessage)
        {
            this.HideLoadingMessage();
            this._hideLoadingMessage = false;
        }
        this.RefreshActiveScrollWithDelay();
    }

    /// <summary>
    /// Lays the form out for its current mode without animation, with None as the previous mode,
    /// now that layout changes are allowed.
    /// </summary>
    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();
        this._formWasOpened = true;
        this.ControlActivityByFromMode(this.Mode, this.ChatMode);
        this.ControlAnchorAndFormPosByFormMode(this.Mode, UIFormChat.FormMode.None, true, null);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        this._needToRefreshScroll.Clear();
    }

    private void SubscribeToOnScreenDimensionChange()
    {
        if (this._subscribedToOnScreenDimensionChange)
        {
            return;
        }
        MonoSingleton<UICamera>.get.OnScreenDimensionChangeCallback += new Action(this.OnScreenDimensionChangeHandler);
        this._subscribedToOnScreenDimensionChange = true;
    }

    /// <summary>
    /// Checks that the UICamera singleton exists before unsubscribing, and clears the flag either
    /// way.
    /// </summary>
    private void UnsubscribeFromOnScreenDimensionChange()
    {
        if (MonoSingleton<UICamera>.isInstantinated)
        {
            MonoSingleton<UICamera>.get.OnScreenDimensionChangeCallback -= new Action(this.OnScreenDimensionChangeHandler);
        }
        this._subscribedToOnScreenDimensionChange = false;
    }

    /// <summary>
    /// Restarts the delay on each call, so a burst of resize events leads to a single rebuild 0.1 s
    /// after the last one is seen. While hidden, every scroll is only marked stale.
    /// </summary>
    private void OnScreenDimensionChangeHandler()
    {
        this._targetRefreshTime = null;
        if (!this.ChatFormIsHidden())
        {
            this._refreshActiveScroll = true;
            // Cached item sizes depend on the old width, so they are dropped together with the
            // items.
            this.ClearActiveScrollAndCashedItemsSizesByData();
            this.ShowRefreshMessagesChatScroll();
        }
        else
        {
            this.MarkAllScrollsNeedToRefresh();
        }
    }

    private void ClearActiveScrollAndCashedItemsSizesByData()
    {
        this.ActiveChatScroll.Clear();
        this.ActiveChatScroll.ClearCashedItemsSizesByData();
    }

    /// <summary>
    /// Delays the refresh in two steps. Example: a resize at t = 5.00 s sets the target to 5.10 s
    /// on the next LateUpdate, and the refresh runs on the first LateUpdate where t ≥ 5.10.
    /// </summary>
    private void RefreshActiveScrollWithDelay()
    {
        if (!this._refreshActiveScroll)
        {
            return;
        }
        if (this._targetRefreshTime == null)
        {
            this._targetRefreshTime = new float?(Time.realtimeSinceStartup + 0.1f);
            return;
        }
        if (Time.realtimeSinceStartup < this._targetRefreshTime.Value)
        {
            return;
        }
        this._refreshActiveScroll = false;
        this._targetRefreshTime = null;
        this.RefreshActiveScroll();
    }

    /// <summary>
    /// Rebuilds the active scroll from its cached messages. With nothing cached, it marks all
    /// scrolls stale and hides the loading label instead.
    /// </summary>
    private void RefreshActiveScroll()
    {
        if (this.ChatFormIsHidden())
        {
            return;
        }
        this.ClearActiveScrollAndCashedItemsSizesByData();
        if (!this._scrollItemsData.ContainsKey(this.ActiveChatScroll))
        {
            this.MarkAllScrollsNeedToRefresh();
            this.HideLoadingMessage();
            return;
        }
        // A copy is needed because RememberScrollItemsData clears the cached list before
        // re-adding; passing the cached list itself would leave it empty.
        List<SyncData.ChatMessage> list = new List<SyncData.ChatMessage>();
        list.AddRange(this._scrollItemsData[this.ActiveChatScroll]);
        this.UpdateActiveChatScrollList(list);
    }

    /// <summary>
    /// The banned label appears only in global chat for a banned user, and the input field follows
    /// GetInputEnable.
    /// </summary>
    private void ControlBannedText()
    {
        this.ChatBannedTextSprite.gameObject.SetActive(MonoSingleton<UserInfo>.get.global_chat_banned && this.ChatMode == UIFormChat.ChatScrollMode.GlobalChat);
        this.MessageTextInput.gameObject.SetActive(this.GetInputEnable());
    }

    /// <summary>
    /// True in squad chat, in global chat only when the user is not banned, and false when no chat
    /// is selected.
    /// </summary>
    public bool GetInputEnable()
    {
        return (!MonoSingleton<UserInfo>.get.global_chat_banned && this.ChatMode == UIFormChat.ChatScrollMode.GlobalChat) || this.ChatMode == UIFormChat.ChatScrollMode.SquadChat;
    }

    /// <summary>
    /// Closes the message menu first; when input is disabled it returns before the input or the
    /// sound is touched.
    /// </summary>
    private void OnIputFieldClicked(object sender)
    {
        this.HideButtonsMenu(true);
        if (!this.GetInputEnable())
        {
            return;
        }
        if (this.MessageTextInput.GetInputState() == FxTextInputState.NotActive)
        {
            this.MessageTextInput.BreakInput(true);
        }
        else
        {
            this.MessageTextInput.BeginInput();
        }
        MapView.PlaySound2D("gui", "text_output");
    }

    private void SubscribeToInputEvents()
    {
        if (this._subscribedToInputEvents)
        {
            return;
        }
        this.MessageTextInput.InputCompletedByEnterKeyEvent += new Action<FxTextInput, string, bool>(this.OnMessageCompleteByEnter);
        this.MessageTextInput.InputOwnerTextControlEvent += new InputOwnerTextControl(this.ControlChatMessageMaxSymbolsCount);
        this._subscribedToInputEvents = true;
    }

    private void UnsubscribeFormInputEvents()
    {
        this.MessageTextInput.InputCompletedByEnterKeyEvent -= new Action<FxTextInput, string, bool>(this.OnMessageCompleteByEnter);
        this.MessageTextInput.InputOwnerTextControlEvent -= new InputOwnerTextControl(this.ControlChatMessageMaxSymbolsCount);
        this._subscribedToInputEvents = false;
    }

    /// <summary>
    /// Collapses every run of two or more whitespace characters into one space, then cuts to the
    /// limit. Example: "hi   there" becomes "hi there". The larger full-screen limit applies only
    /// when the form is both FullScreen and modal.
    /// </summary>
    private string ControlChatMessageMaxSymbolsCount(FxTextInput sender, string val)
    {
        val = Regex.Replace(val, "\\s{2,}", " ");
        int num = (this.Mode == UIFormChat.FormMode.FullScreen && this.IsModal) ? ConfigConstants.full_screen_chat_message_max_chars : ConfigConstants.chat_message_max_chars;
        if (val.Length > num)
        {
            val = val.Substring(0, num);
        }
        return val;
    }

    public void BreakInput()
    {
        this.MessageTextInput.BreakInput(true);
    }

    /// <summary>
    /// The text is emptied before input ends, so the field does not keep the old text.
    /// </summary>
    public void ClearTextAndBreakInput()
    {
        this.MessageTextInput.Message = string.Empty;
        this.BreakInput();
    }

    public void SendButtonClicked()
    {
        this.HideButtonsMenu(true);
        if (!this.GetInputEnable())
        {
            return;
        }
        // While input is active, a simulated Enter sends through the input's own completion
        // event.
        if (this.MessageTextInput.GetInputState() == FxTextInputState.NotActive)
        {
            this.MessageTextInput.SimulateEnterKeyPressed();
        }
        else if (!string.IsNullOrEmpty(this.MessageTextInput.Message))
        {
            string message = this.MessageTextInput.Message;
            this.ClearTextAndBreakInput();
            this.OnMessageCompleteByEnter(this.MessageTextInput, message, true);
        }
    }

    /// <summary>
    /// The pattern ^\s*$ rejects whitespace-only text; accepted text is passed on untrimmed.
    /// </summary>
    private void OnMessageCompleteByEnter(FxTextInput sender, string message, bool enterKeyPressedEmulation)
    {
        if (!string.IsNullOrEmpty(message) && !Regex.IsMatch(message, "^\\s*$"))
        {
            this.InvokeUIAction(this.OnSendMessageEvent, new UIEventArgsWithObj(this, message), false);
        }
    }

    /// <summary>
    /// Puts the given text back into the field and leaves input mode.
    /// </summary>
    public void RestoreMessage(string message)
    {
        this.MessageTextInput.Message = message;
        this.BreakInput();
    }

    /// <summary>
    /// Goes through the ChatMode setter, so clicking the already active chat does nothing.
    /// </summary>
    public void SquadChatSwitchButtonClickedHandler()
    {
        this.ChatMode = UIFormChat.ChatScrollMode.SquadChat;
    }

    public void GlobalChatSwitchButtonClickedHandler()
    {
        this.ChatMode = UIFormChat.ChatScrollMode.GlobalChat;
    }

    public void JumpToChatStartHandler()
    {
        this.InvokeUIAction(this.JumpToChatStartEvent, null, false);
    }

    /// <summary>
    /// Only Normal and FullScreen toggle into each other; in Hidden or None the mode stays as it
    /// is, but the event is still raised.
    /// </summary>
    public void FullScreenButtonClickedHandler()
    {
        this.HideButtonsBreakInput(false);
        switch (this.Mode)
        {
            case UIFormChat.FormMode.Normal:
                this.Mode = UIFormChat.FormMode.FullScreen;
                break;

            case UIFormChat.FormMode.FullScreen:
                this.Mode = UIFormChat.FormMode.Normal;
                break;
        }
        this.InvokeUIAction(this.FullScreenButtonClickedEvent, null, false);
    }

    public void ShowHideFormButtonClickedHandler()
    {
        this.InvokeUIAction(this.ShowHideFormButtonClickedEvent, null, false);
    }

    /// <summary>
    /// Stops both curve animations and the width job first, so only one change drives the rect.
    /// Branches: full screen (snap if modal, width job otherwise); Hidden/None (normal anchors,
    /// then off to the left); leaving full screen (collapse job); otherwise normal anchors and
    /// slide to x = 0. Immediate paths call cb synchronously, and animated paths call it when the
    /// animation ends.
    /// </summary>
    private void ControlAnchorAndFormPosByFormMode(UIFormChat.FormMode mode, UIFormChat.FormMode prevMode, bool immediately = false, Action cb = null)
    {
        this.StopAnimations();
        JobHelper.kill_job(this._fullScreenJob, false);
        if (!this._formWasOpened)
        {
            this.CallCompletedCallback(cb);
        }
        else if (mode == UIFormChat.FormMode.FullScreen)
        {
            if (this.IsModal)
            {
                this.SetFullScreenModeAnchors();
                this.CallCompletedCallback(cb);
            }
            else
            {
                this._fullScreenJob = Job.make(this.FullScreenWidthAnimation(true, cb), true, false);
            }
        }
        else if (mode == UIFormChat.FormMode.Hidden || mode == UIFormChat.FormMode.None)
        {
            this.SetNormalModeAnchores();
            // Zeroed offsets on equal x anchors leave the width at 0, so the width is restored
            // right after setting anchors.
            this.rectTransform.sizeDelta = new Vector2(this.NotFullScreenModeFormWidth, this.rectTransform.sizeDelta.y);
            if (immediately)
            {
                this.SetFormPositionToHiddenMode();
                this.CallCompletedCallback(cb);
            }
            else
            {
                this.HiddenModeAnimation.StartAnimation(base.gameObject, delegate
                {
                    this.SetFormPositionToHiddenMode();
                    this.CallCompletedCallback(cb);
                });
            }
        }
        else if (prevMode == UIFormChat.FormMode.FullScreen)
        {
            this._fullScreenJob = Job.make(this.FullScreenWidthAnimation(false, cb), true, false);
        }
        else
        {
            this.SetNormalModeAnchores();
            this.rectTransform.sizeDelta = new Vector2(this.NotFullScreenModeFormWidth, this.rectTransform.sizeDelta.y);
            if (immediately)
            {
                this.SetFormPositionToNormalMode();
                this.CallCompletedCallback(cb);
            }
            else
            {
                this.NormalModeAnimation.StartAnimation(base.gameObject, delegate
                {
                    this.SetFormPositionToNormalMode();
                    this.CallCompletedCallback(cb);
                });
            }
        }
    }

    /// <summary>
    /// Hides the content behind the loading label while resizing. When expanding, the target is the
    /// screen width re-read every frame, so a resize during the animation is followed. Example: 351
    /// to 1920 at 5000 units/s takes about 0.31 s, roughly 19 frames at 60 fps. Stretch anchors are
    /// applied one frame after the exact width is set.
    /// </summary>
    private IEnumerator FullScreenWidthAnimation(bool fullScreen, Action cb = null)
    {
        this.HideContentShowLoadingMessage();
        Vector2 screenSize = FormUtility.GetNormalizedScreenSize();
        if (fullScreen)
        {
            float targetWidth = screenSize.x;
            float nextWidth = this.rectTransform.sizeDelta.x;
            while (nextWidth < targetWidth)
            {
                this.rectTransform.sizeDelta = new Vector2(nextWidth, this.rectTransform.sizeDelta.y);
                yield return null;
                targetWidth = FormUtility.GetNormalizedScreenSize().x;
                nextWidth = this.rectTransform.sizeDelta.x + this._widthStep * Time.deltaTime * this.ExpandCollapseFullScreenSpeed;
            }
            this.rectTransform.sizeDelta = new Vector2(targetWidth, this.rectTransform.sizeDelta.y);
            yield return null;
            this.SetFullScreenModeAnchors();
            this.CallCompletedCallback(cb);
        }
        else
        {
            // When collapsing, the form first switches to left-side anchors at full screen width
            // so it looks unchanged, then shrinks toward NotFullScreenModeFormWidth.
            this.SetNormalModeAnchores();
            this.rectTransform.sizeDelta = new Vector2(screenSize.x, this.rectTransform.sizeDelta.y);
            float nextWidth = this.rectTransform.sizeDelta.x;
            while (nextWidth > this.NotFullScreenModeFormWidth)
            {
                this.rectTransform.sizeDelta = new Vector2(nextWidth, this.rectTransform.sizeDelta.y);
                yield return null;
                nextWidth = this.rectTransform.sizeDelta.x - this._widthStep * Time.deltaTime * this.ExpandCollapseFullScreenSpeed;
            }
            this.rectTransform.sizeDelta = new Vector2(this.NotFullScreenModeFormWidth, this.rectTransform.sizeDelta.y);
            yield return null;
            this.CallCompletedCallback(cb);
        }
        yield break;
    }

    /// <summary>
    /// The pivot is set before the offsets are zeroed; callers then set sizeDelta.x, because zeroed
    /// offsets on equal x anchors mean zero width.
    /// </summary>
    private void SetNormalModeAnchores()
    {
        this.rectTransform.anchorMin = this.NotFullScreenModeFormAnchorPresetMin;
        this.rectTransform.anchorMax = this.NotFullScreenModeFormAnchorPresetMax;
        this.rectTransform.pivot = this.NotFullScreenModeFormPivot;
        this.rectTransform.offsetMin = Vector2.zero;
        this.rectTransform.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// With the default stretch presets, zeroed offsets and position make the form fill its parent
    /// exactly.
    /// </summary>
    private void SetFullScreenModeAnchors()
    {
        this.rectTransform.anchorMin = this.FullScreenModeFormAnchorPresetMin;
        this.rectTransform.anchorMax = this.FullScreenModeFormAnchorPresetMax;
        this.rectTransform.offsetMin = Vector2.zero;
        this.rectTransform.offsetMax = Vector2.zero;
        this.rectTransform.pivot = this.FullScreenModeFormPivot;
        this.rectTransform.anchoredPosition = Vector2.zero;
    }

    private void CallCompletedCallback(Action cb)
    {
        if (cb != null)
        {
            cb();
        }
    }

    /// <summary>
    /// Guarded because it runs from animation completion callbacks that can fire after the object
    /// is gone.
    /// </summary>
    private void SetFormPositionToNormalMode()
    {
        if ((UnityEngine.Object)this._gameObject == (UnityEngine.Object)null || (UnityEngine.Object)this.rectTransform == (UnityEngine.Object)null)
        {
            return;
        }
        this.rectTransform.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Moves the form left by its own width; with the default pivot at x = 0, the right edge lands
    /// on the parent's left edge, e.g. at x = -351.
    /// </summary>
    private void SetFormPositionToHiddenMode()
    {
        if ((UnityEngine.Object)this._gameObject == (UnityEngine.Object)null || (UnityEngine.Object)this.rectTransform == (UnityEngine.Object)null)
        {
            return;
        }
        this.rectTransform.anchoredPosition = new Vector2(-this.NotFullScreenModeFormWidth, this.rectTransform.anchoredPosition.y);
    }

    private void StopAnimations()
    {
        this.NormalModeAnimation.StopAnimation();
        this.HiddenModeAnimation.StopAnimation();
    }

    /// <summary>
    /// Centres the form without stretching, with size taken only from w and h. CloseClicked passes
    /// the current rect size so the size stays the same.
    /// </summary>
    public void SetAnchorsNoStretch(float w, float h)
    {
        this.rectTransform.anchorMin = this.NoStretchCenterAnchorPresetMin;
        this.rectTransform.anchorMax = this.NoStretchCenterAnchorPresetMax;
        this.rectTransform.offsetMin = Vector2.zero;
        this.rectTransform.offsetMax = Vector2.zero;
        this.rectTransform.pivot = this.NoStretchCenterFormPivot;
        this.rectTransform.anchoredPosition = Vector2.zero;
        this.rectTransform.sizeDelta = new Vector2(w, h);
    }

    /// <summary>
    /// In squad chat outside a squad, the not-in-squad group replaces the main content; otherwise
    /// the main content is shown.
    /// </summary>
    public void UpdateFormElementsActivity()
    {
        if (this.ChatMode == UIFormChat.ChatScrollMode.SquadChat && !ClassSingleton<LibModel>.get.IsInSquad)
        {
            this.DisableLogicalGroup(this.MainContentGroupId);
            this.EnableLogicalGroup(this.NotInSquadGroupId);
        }
        else
        {
            this.DisableLogicalGroup(this.NotInSquadGroupId);
            this.EnableLogicalGroup(this.MainContentGroupId);
        }
    }

    /// <summary>
    /// Hides everything, and for a hidden mode or no chat turns Root off. Otherwise, once the form
    /// has opened, it enables only the objects matching the pair. Example: FullScreen with
    /// GlobalChat enables only ChatScrollListGlobalChatFS and ScrollButtonsGlobalChatScrollFS, and
    /// no pointer. The up/down controller is then pointed at the active scroll.
    /// </summary>
    private void ControlActivityByFromMode(UIFormChat.FormMode formMode, UIFormChat.ChatScrollMode chatMode)
    {
        this.HideAllScrolls();
        if (formMode == UIFormChat.FormMode.None || formMode == UIFormChat.FormMode.Hidden || this.ChatMode == UIFormChat.ChatScrollMode.None)
        {
            this.HideAllScrolls();
            this.Root.gameObject.SetActive(false);
            return;
        }
        this.Root.gameObject.SetActive(true);
        this.UpdateFormElementsActivity();
        this.SquadLostRequestsPointer.gameObject.SetActive(this._formWasOpened && formMode != UIFormChat.FormMode.FullScreen && chatMode == UIFormChat.ChatScrollMode.SquadChat);
        this.SquadLostRequestsPointerFS.gameObject.SetActive(this._formWasOpened && formMode == UIFormChat.FormMode.FullScreen && chatMode == UIFormChat.ChatScrollMode.SquadChat);
        this.ChatScrollListSquadChat.gameObject.SetActive(this._formWasOpened && formMode != UIFormChat.FormMode.FullScreen && chatMode == UIFormChat.ChatScrollMode.SquadChat);
        this.ChatScrollListSquadChatFS.gameObject.SetActive(this._formWasOpened && formMode == UIFormChat.FormMode.FullScreen && chatMode == UIFormChat.ChatScrollMode.SquadChat);
        this.ChatScrollListGlobalChat.gameObject.SetActive(this._formWasOpened && formMode != UIFormChat.FormMode.FullScreen && chatMode == UIFormChat.ChatScrollMode.GlobalChat);
        this.ChatScrollListGlobalChatFS.gameObject.SetActive(this._formWasOpened && formMode == UIFormChat.FormMode.FullScreen && chatMode == UIFormChat.ChatScrollMode.GlobalChat);
        this.ScrollButtonsSquadChatScroll.gameObject.SetActive(this._formWasOpened && formMode != UIFormChat.FormMode.FullScreen && chatMode == UIFormChat.ChatScrollMode.SquadChat);
        this.ScrollButtonsSquadChatScrollFS.gameObject.SetActive(this._formWasOpened && formMode == UIFormChat.FormMode.FullScreen && chatMode == UIFormChat.ChatScrollMode.SquadChat);
        this.ScrollButtonsGlobalChatScroll.gameObject.SetActive(this._formWasOpened && formMode != UIFormChat.FormMode.FullScreen && chatMode == UIFormChat.ChatScrollMode.GlobalChat);
        this.ScrollButtonsGlobalChatScrollFS.gameObject.SetActive(this._formWasOpened && formMode == UIFormChat.FormMode.FullScreen && chatMode == UIFormChat.ChatScrollMode.GlobalChat);
        this.ScrollUpDownButtonsController.ResetupScroll(this.ActiveChatScroll);
    }

    /// <summary>
    /// All four lists share the same three handlers, which act on ActiveChatScroll rather than on
    /// the sender.
    /// </summary>
    private void SubscribeToChatScroll()
    {
        if (this._subscribedToChatScroll)
        {
            return;
        }
        this.ChatScrollListSquadChat.ScrollPopulated += new Action<UIScrollList>(this.ChatScrollPopulated);
        this.ChatScrollListSquadChat.ScrollMoved += new Action<UIScrollList>(this.ScrollMovedHandler);
        this.ChatScrollListSquadChat.MouseWheelHappend += new Action<UIScrollList>(this.MouseWheelHappendHandler);
        this.ChatScrollListSquadChatFS.ScrollPopulated += new Action<UIScrollList>(this.ChatScrollPopulated);
        this.ChatScrollListSquadChatFS.ScrollMoved += new Action<UIScrollList>(this.ScrollMovedHandler);
        this.ChatScrollListSquadChatFS.MouseWheelHappend += new Action<UIScrollList>(this.MouseWheelHappendHandler);
        this.ChatScrollListGlobalChat.ScrollPopulated += new Action<UIScrollList>(this.ChatScrollPopulated);
        this.ChatScrollListGlobalChat.ScrollMoved += new Action<UIScrollList>(this.ScrollMovedHandler);
        this.ChatScrollListGlobalChat.MouseWheelHappend += new Action<UIScrollList>(this.MouseWheelHappendHandler);
        this.ChatScrollListGlobalChatFS.ScrollPopulated += new Action<UIScrollList>(this.ChatScrollPopulated);
        this.ChatScrollListGlobalChatFS.ScrollMoved += new Action<UIScrollList>(this.ScrollMovedHandler);
        this.ChatScrollListGlobalChatFS.MouseWheelHappend += new Action<UIScrollList>(this.MouseWheelHappendHandler);
        this._subscribedToChatScroll = true;
    }

    private void UnsubscribeFromChatScroll()
    {
        this.ChatScrollListSquadChat.ScrollPopulated -= new Action<UIScrollList>(this.ChatScrollPopulated);
        this.ChatScrollListSquadChat.ScrollMoved -= new Action<UIScrollList>(this.ScrollMovedHandler);
        this.ChatScrollListSquadChat.MouseWheelHappend -= new Action<UIScrollList>(this.MouseWheelHappendHandler);
        this.ChatScrollListSquadChatFS.ScrollPopulated -= new Action<UIScrollList>(this.ChatScrollPopulated);
        this.ChatScrollListSquadChatFS.ScrollMoved -= new Action<UIScrollList>(this.ScrollMovedHandler);
        this.ChatScrollListSquadChatFS.MouseWheelHappend -= new Action<UIScrollList>(this.MouseWheelHappendHandler);
        this.ChatScrollListGlobalChat.ScrollPopulated -= new Action<UIScrollList>(this.ChatScrollPopulated);
        this.ChatScrollListGlobalChat.ScrollMoved -= new Action<UIScrollList>(this.ScrollMovedHandler);
        this.ChatScrollListGlobalChat.MouseWheelHappend -= new Action<UIScrollList>(this.MouseWheelHappendHandler);
        this.ChatScrollListGlobalChatFS.ScrollPopulated -= new Action<UIScrollList>(this.ChatScrollPopulated);
        this.ChatScrollListGlobalChatFS.ScrollMoved -= new Action<UIScrollList>(this.ScrollMovedHandler);
        this.ChatScrollListGlobalChatFS.MouseWheelHappend -= new Action<UIScrollList>(this.MouseWheelHappendHandler);
        this._subscribedToChatScroll = false;
    }

    /// <summary>
    /// Runs on each enable, so the loading label goes back to the history-loading text until
    /// ShowRefreshMessagesChatScroll replaces it.
    /// </summary>
    private void LocalizeLocalizableSpritesTexts()
    {
        if (this.MessageTextInput.PromptText != null)
        {
            this.MessageTextInput.PromptText.text = GlobalConstants.FormSquadControlConstants.ClickToTypeMessage;
        }
        this.LoadingSprite.text = GlobalConstants.FormSquadControlConstants.LoadingMessagesHistory;
        this.SquadChatSwitchButton.FxTextProp.text = GlobalConstants.FormChatConstants.SquadChat;
        this.GlobalChatSwitchButton.FxTextProp.text = GlobalConstants.FormChatConstants.GlobalChat;
        this.JoinOrCreateSquadSprite.text = GlobalConstants.FormChatConstants.JoinOrCreateSquad;
        this.JoinSquadProfitSprite.text = GlobalConstants.FormChatConstants.JoinSquadProfit;
        this.ChatBannedTextSprite.text = GlobalConstants.FormInboxConstants.BannedLabelText;
        this.JoinSquadButton.FxTextProp.text = GlobalConstants.FormSquadControlConstants.SquadInfoJoinButton;
    }

    /// <summary>
    /// Fires for whichever scroll finished populating. The container is moved back into view now,
    /// and the remaining steps wait for LateUpdate.
    /// </summary>
    private void ChatScrollPopulated(UIScrollList obj)
    {
        this._checkActionsAfterScrollPopulated = true;
        this._isRefreshing = false;
        this.ControlScrollVisibility();
    }

    /// <summary>
    /// The action is cleared after it runs, so an action assigned during the call would be
    /// discarded.
    /// </summary>
    public void CheckAfterScrollPopulatedAnimationAction()
    {
        if (this._afterScrollPopulatedAction != null)
        {
            this._afterScrollPopulatedAction();
            this._afterScrollPopulatedAction = null;
        }
    }

    /// <summary>
    /// The loading label is hidden one LateUpdate later instead of here.
    /// </summary>
    private void ControlScrollVisibility()
    {
        this._hideLoadingMessage = true;
        this.ChatScrollContainer.anchoredPosition = new Vector2(0f, this.ChatScrollContainer.anchoredPosition.y);
    }

    /// <summary>
    /// Entry point for new messages. The data is cached and the scroll's stale flag cleared before
    /// anything else. A non-empty list hides the content and starts Refresh, whose result arrives
    /// through ChatScrollPopulated. An empty or null list clears the scroll and runs any pending
    /// slide-in directly, since no population event will follow.
    /// </summary>
    public void UpdateActiveChatScrollList(List<SyncData.ChatMessage> messages)
    {
        // With no chat selected, nothing is cached and every scroll is marked stale so it is
        // rebuilt once a chat is chosen.
        if (this.ChatMode == UIFormChat.ChatScrollMode.None)
        {
            this.MarkAllScrollsNeedToRefresh();
            this.HideChatLoadingMessage();
            this.CheckAfterScrollPopulatedAnimationAction();
            return;
        }
        this.RememberScrollItemsData(messages);
        this.SetActiveScrollButtons(false);
        this._needToRefreshScroll[this.ActiveChatScroll] = false;
        if (messages != null && messages.Count > 0)
        {
            this.ControlSpinner(messages);
            this.SubscribeToChatScroll();
            this.SetActiveScrollButtons(true);
            this.HideContentShowLoadingMessage();
            this._isRefreshing = true;
            this.ActiveChatScroll.StopScroll();
            this.ActiveChatScroll.Refresh(messages.Cast<IScrollItemData>().ToList<IScrollItemData>());
        }
        else
        {
            this.ClearChatScroll();
            this.HideChatLoadingMessage();
            this.CheckAfterScrollPopulatedAnimationAction();
        }
    }

    /// <summary>
    /// Acts only when the SmartFoxManager singleton exists and reports messages still to download
    /// for the current room, the squad room unless global chat is active. The list is then handed
    /// to ControlSpinnerMessage before the scroll is refreshed.
    /// </summary>
    private void ControlSpinner(List<SyncData.ChatMessage> messages)
    {
        if (!MonoSingleton<SmartFoxManager>.isInstantinated || !SmartFoxManager.AreThereMessagesToDownload((this._chatMode != UIFormChat.ChatScrollMode.GlobalChat) ? MonoSingleton<SmartFoxManager>.get.CurrentSquadRoomName : MonoSingleton<SmartFoxManager>.get.CurrentGlobalChatRoomName))
        {
            return;
        }
        SyncData.ChatMessage.ControlSpinnerMessage(messages);
    }

    /// <summary>
    /// Keeps y and moves the container 10000 units to the left, out of view, while the loading
    /// label is shown.
    /// </summary>
    private void HideContentShowLoadingMessage()
    {
        this.ChatScrollContainer.anchoredPosition = new Vector2(-10000f, this.ChatScrollContainer.anchoredPosition.y);
        this.ShowRefreshMessagesChatScroll();
    }

    /// <summary>
    /// A null list is stored as an empty one, so the key still exists for RefreshActiveScroll.
    /// </summary>
    private void RememberScrollItemsData(List<SyncData.ChatMessage> messages)
    {
        if (!this._scrollItemsData.ContainsKey(this.ActiveChatScroll))
        {
            this._scrollItemsData[this.ActiveChatScroll] = new List<SyncData.ChatMessage>();
        }
        this._scrollItemsData[this.ActiveChatScroll].Clear();
        if (messages != null)
        {
            this._scrollItemsData[this.ActiveChatScroll].AddRange(messages);
        }
    }

    /// <summary>
    /// Scroll-button objects are left alone here; SetActiveScrollButtons and
    /// ControlActivityByFromMode manage those.
    /// </summary>
    public void HideAllScrolls()
    {
        this.ChatScrollListSquadChat.gameObject.SetActive(false);
        this.ChatScrollListSquadChatFS.gameObject.SetActive(false);
        this.ChatScrollListGlobalChat.gameObject.SetActive(false);
        this.ChatScrollListGlobalChatFS.gameObject.SetActive(false);
        this.SquadLostRequestsPointer.gameObject.SetActive(false);
        this.SquadLostRequestsPointerFS.gameObject.SetActive(false);
    }

    public bool NeedToRefreshScroll(UIScrollList scroll)
    {
        return this._needToRefreshScroll.ContainsKey(scroll) && this._needToRefreshScroll[scroll];
    }

    public void MarkAllScrollsNeedToRefresh()
    {
        this._needToRefreshScroll[this.ChatScrollListSquadChat] = true;
        this._needToRefreshScroll[this.ChatScrollListSquadChatFS] = true;
        this._needToRefreshScroll[this.ChatScrollListGlobalChat] = true;
        this._needToRefreshScroll[this.ChatScrollListGlobalChatFS] = true;
    }

    public void MarkSquadChatScrollsNeedToRefresh()
    {
        this._needToRefreshScroll[this.ChatScrollListSquadChat] = true;
        this._needToRefreshScroll[this.ChatScrollListSquadChatFS] = true;
    }

    public void MarkGlobalChatScrollsNeedToRefresh()
    {
        this._needToRefreshScroll[this.ChatScrollListGlobalChat] = true;
        this._needToRefreshScroll[this.ChatScrollListGlobalChatFS] = true;
    }

    /// <summary>
    /// Turns all four off, then sets only the one matching the current mode pair, so val = false
    /// leaves all of them off.
    /// </summary>
    private void SetActiveScrollButtons(bool val)
    {
        this.ScrollButtonsSquadChatScroll.gameObject.SetActive(false);
        this.ScrollButtonsSquadChatScrollFS.gameObject.SetActive(false);
        this.ScrollButtonsGlobalChatScroll.gameObject.SetActive(false);
        this.ScrollButtonsGlobalChatScrollFS.gameObject.SetActive(false);
        ScrollButtonsController scrollButtonsController = (this.Mode != UIFormChat.FormMode.FullScreen) ? ((this.ChatMode != UIFormChat.ChatScrollMode.SquadChat) ? this.ScrollButtonsGlobalChatScroll : this.ScrollButtonsSquadChatScroll) : ((this.ChatMode != UIFormChat.ChatScrollMode.SquadChat) ? this.ScrollButtonsGlobalChatScrollFS : this.ScrollButtonsSquadChatScrollFS);
        scrollButtonsController.gameObject.SetActive(val);
    }

    /// <summary>
    /// Queued fadeouts are dropped along with the items they refer to.
    /// </summary>
    public void ClearChatScroll()
    {
        this.ActiveChatScroll.Clear();
        this._fadeoutMessages.Clear();
    }

    /// <summary>
    /// Closes the menu and input only while the active scroll reports Dragging.
    /// </summary>
    private void ScrollMovedHandler(UIScrollList sender)
    {
        if (this.ActiveChatScroll.Dragging)
        {
            this.HideButtonsMenuBreakInput();
        }
    }

    private void HideButtonsMenuBreakInput()
    {
        this.HideButtonsMenu(true);
        this.BreakInput();
    }

    private void MouseWheelHappendHandler(UIScrollList sender)
    {
        this.HideButtonsMenuBreakInput();
    }

    private void HideButtonsMenu(bool animation = true)
    {
        this.ButtonsMenu.Hide(animation);
    }

    private void ChatMessageWidgetClicked(object sender)
    {
        this.HideButtonsMenu(true);
    }

    private void HideButtonsBreakInput(bool animation = true)
    {
        this.HideButtonsMenu(animation);
        this.BreakInput();
    }

    /// <summary>
    /// No menu opens for the user's own messages, but _selectedMessageData is still updated. Items
    /// are added in the order Visit, View Squad (only when squad_id is non-zero), Report, Mute, and
    /// the menu is aligned to the widget inside the active scroll.
    /// </summary>
    public void ChatMessageWidgetMenuButtonClicked(object sender)
    {
        this.HideButtonsBreakInput(false);
        UnityEngine.Behaviour component = sender as UnityEngine.Behaviour;
        UIChatMessageWidget uichatMessageWidget = FormUtility.FindParentObject<UIChatMessageWidget>(component);
        if (uichatMessageWidget == null)
        {
            return;
        }
        this._selectedMessageData = (uichatMessageWidget.ScrollItemData as SyncData.ChatMessage);
        if (this._selectedMessageData.sender_uid == MonoSingleton<UserInfo>.get.uniqueIdentifier)
        {
            return;
        }
        List<string> list = new List<string>();
        list.Add(GlobalConstants.SelectedItemMenuConstants.Visit);
        if (this._selectedMessageData.squad_id != 0)
        {
            list.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);
        }
        list.Add(GlobalConstants.SelectedItemMenuConstants.Report);
        list.Add(GlobalConstants.SelectedItemMenuConstants.Mute);
        this.ButtonsMenu.SetupButtonsWithAutoAlignment(uichatMessageWidget.rectTransform, this.ActiveChatScroll, true, list.ToArray());
        this.ButtonsMenu.Show();
    }

    /// <summary>
    /// Dispatches on the button's ContentString, compared with the same constants used to build the
    /// menu, and reads the message stored when the menu opened.
    /// </summary>
    private void MenuItemClicked(object sender)
    {
        this.HideButtonsMenu(false);
        FX_Btn fx_Btn = sender as FX_Btn;
        if (fx_Btn == null)
        {
            return;
        }
        string contentString = fx_Btn.ContentString;
        if (contentString == GlobalConstants.SelectedItemMenuConstants.Visit)
        {
            this.InvokeUIAction(this.OnVisitEvent, new UIEventArgsWithObj(this, this._selectedMessageData.sender_uid), false);
        }
        else if (contentString == GlobalConstants.SelectedItemMenuConstants.ViewSquad)
        {
            this.InvokeUIAction(this.OnViewSquadEvent, new UIEventArgsWithObj(this, this._selectedMessageData.squad_id), false);
        }
        else if (contentString == GlobalConstants.SelectedItemMenuConstants.Mute)
        {
            this.InvokeUIAction(this.OnMuteEvent, new UIEventArgsWithObjects(this, new object[]
            {
            this._selectedMessageData.sender_uid,
            this._selectedMessageData.sender_name,
            this._selectedMessageData.message
            }), false);
        }
        else if (contentString == GlobalConstants.SelectedItemMenuConstants.Report)
        {
            this.InvokeUIAction(this.OnReportEvent, new UIEventArgsWithObjects(this, new object[]
            {
            this._selectedMessageData.sender_uid,
            this._selectedMessageData.sender_name,
            this._selectedMessageData.message
            }), false);
        }
    }

    /// <summary>
    /// These three methods all hide the same loading label.
    /// </summary>
    public void HideSquadMembersLoadingMessageAndShowContent()
    {
        this.LoadingSprite.gameObject.SetActive(false);
    }

    private void HideChatLoadingMessage()
    {
        this.LoadingSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Replaces the label text with the generic loading string. In squad chat outside a squad the
    /// label stays hidden, because the not-in-squad group is shown instead.
    /// </summary>
    public void ShowRefreshMessagesChatScroll()
    {
        this.LoadingSprite.text = GlobalConstants.DialogStrings.Loading;
        bool active = this.ChatMode != UIFormChat.ChatScrollMode.SquadChat || ClassSingleton<LibModel>.get.IsInSquad;
        this.LoadingSprite.gameObject.SetActive(active);
    }

    public void HideLoadingMessage()
    {
        this.LoadingSprite.gameObject.SetActive(false);
    }

    public InputType GetInputType()
    {
        return this.MessageTextInput.GetInputType();
    }

    private void YesButtonClicked(object sender)
    {
        this.HideButtonsMenu(true);
        UIBehaviour uibehaviour = sender as UIBehaviour;
        if (uibehaviour == null)
        {
            return;
        }
        UIChatMessageWidget uichatMessageWidget = FormUtility.FindParentObject<UIChatMessageWidget>(uibehaviour);
        if (uichatMessageWidget == null)
        {
            return;
        }
        SyncData.ChatMessage chatMessage = uichatMessageWidget.ScrollItemData as SyncData.ChatMessage;
        if (chatMessage == null)
        {
            return;
        }
    }

    /// <summary>
    /// Both None and Hidden count as hidden.
    /// </summary>
    private bool ChatFormIsHidden()
    {
        return this.Mode == UIFormChat.FormMode.None || this.Mode == UIFormChat.FormMode.Hidden;
    }

    private void NoButtonClicked(object sender)
    {
        this.HideButtonsMenu(true);
        UIBehaviour uibehaviour = sender as UIBehaviour;
        if (uibehaviour == null)
        {
            return;
        }
        UIChatMessageWidget uichatMessageWidget = FormUtility.FindParentObject<UIChatMessageWidget>(uibehaviour);
        if (uichatMessageWidget == null)
        {
            return;
        }
        SyncData.ChatMessage chatMessage = uichatMessageWidget.ScrollItemData as SyncData.ChatMessage;
        if (chatMessage == null)
        {
            return;
        }
    }

    /// <summary>
    /// Sends the item data of the nearest parent chat message widget of the clicked control.
    /// </summary>
    private void ChatMessageWidgetDonateClicked(object sender)
    {
        this.HideButtonsMenu(true);
        UIBehaviour uibehaviour = sender as UIBehaviour;
        if (uibehaviour == null)
        {
            return;
        }
        UIChatMessageWidget uichatMessageWidget = FormUtility.FindParentObject<UIChatMessageWidget>(uibehaviour);
        if (uichatMessageWidget == null)
        {
            return;
        }
        this.InvokeUIAction(this.OnDonateChatMessageEvent, new UIEventArgsWithObj(this, uichatMessageWidget.ScrollItemData as SyncData.ChatMessage), false);
    }

    /// <summary>
    /// Unlike the donate handler, this sends the widget's ChatMessage property and leaves the menu
    /// as it is.
    /// </summary>
    private void ChatMessageWidgetReplayClicked(object sender)
    {
        UIBehaviour uibehaviour = sender as UIBehaviour;
        if (uibehaviour == null)
        {
            return;
        }
        UIChatMessageWidget uichatMessageWidget = FormUtility.FindParentObject<UIChatMessageWidget>(uibehaviour);
        if (uichatMessageWidget != null)
        {
            this.InvokeUIAction(this.ReplayClickedEvent, new UIEventArgsWithObj(this, uichatMessageWidget.ChatMessage), false);
        }
    }

    public void JoinSquadButtonClicked()
    {
        this.InvokeUIAction(this.JoinSquadEvent, null, false);
    }

    /// <summary>
    /// Switches to centred anchors at the current size before raising CloseEvent.
    /// </summary>
    public void CloseClicked()
    {
        this.SetAnchorsNoStretch(this.rectTransform.rect.width, this.rectTransform.rect.height);
        this.InvokeUIAction(this.CloseEvent, null, false);
    }

    public void SetJoinSquadButtonGrayscale(bool gray)
    {
        this.JoinSquadButton.SetGrayScale(gray);
    }

    /// <summary>
    /// Unlocks both pointer variants even when hidden, but starts the check only on a visible form
    /// in squad chat with an unlocked pointer.
    /// </summary>
    public void UnlockLostRequestPointerAndStart()
    {
        this.SquadLostRequestsPointer.Locked = false;
        this.SquadLostRequestsPointerFS.Locked = false;
        if (this.ChatFormIsHidden() || this.LostRequestsPointer == null || this.LostRequestsPointer.Locked)
        {
            return;
        }
        this.LostRequestsPointer.gameObject.SetActive(true);
        this.LostRequestsPointer.CheckInvisibleRequests();
    }

    /// <summary>
    /// Starts the same check as UnlockLostRequestPointerAndStart under the same conditions, without
    /// unlocking.
    /// </summary>
    public void CheckInvisibleDonateRequests()
    {
        if (this.ChatFormIsHidden() || this.LostRequestsPointer == null || this.LostRequestsPointer.Locked)
        {
            return;
        }
        this.LostRequestsPointer.gameObject.SetActive(true);
        this.LostRequestsPointer.CheckInvisibleRequests();
    }

    private void OnSpinnerEnabled(UIChatMessageWidget sender)
    {
        this.InvokeUIAction(this.LoadNextMessagesEvent, null, false);
    }

    /// <summary>
    /// Duplicates are skipped by the queue's Contains; queued messages are processed one per
    /// handled scroll population.
    /// </summary>
    public void FadeoutChatMessage(SyncData.ChatMessage msg)
    {
        if (this._fadeoutMessages.Contains(msg))
        {
            return;
        }
        this._fadeoutMessages.Enqueue(msg);
    }

    /// <summary>
    /// Starts at most one fadeout per call, so the rest wait for later populations.
    /// </summary>
    private void CheckMessagesToFadeout()
    {
        if (this._fadeoutMessages.Count == 0)
        {
            return;
        }
        this.MessageFadeout(this._fadeoutMessages.Dequeue());
    }

    /// <summary>
    /// Looks for the first active-scroll item whose IsItSameRequest(msg.sender_uid, false, 0) is
    /// true and plays its widget's fadeout. Missing item data, no match or no widget each raise
    /// completion at once. A null message returns without raising anything.
    /// </summary>
    private void MessageFadeout(SyncData.ChatMessage msg)
    {
        if (msg == null)
        {
            return;
        }
        if (this.ActiveChatScroll.ItemsData == null)
        {
            this.OnFadeoutCompleted(msg);
            return;
        }
        IScrollItemData scrollItemData = this.ActiveChatScroll.ItemsData.Find((IScrollItemData el) => (el as SyncData.ChatMessage).IsItSameRequest(msg.sender_uid, false, 0));
        if (scrollItemData == null)
        {
            this.OnFadeoutCompleted(msg);
            return;
        }
        UIChatMessageWidget uichatMessageWidget = this.ActiveChatScroll.GetWidgetAccordingData(scrollItemData) as UIChatMessageWidget;
        if (uichatMessageWidget == null)
        {
            this.OnFadeoutCompleted(msg);
            return;
        }
        uichatMessageWidget.PlayFadeoutAnimation(msg, delegate(SyncData.ChatMessage m)
        {
            this.OnFadeoutCompleted(m);
        });
    }

    private void OnFadeoutCompleted(SyncData.ChatMessage msg)
    {
        this.InvokeUIAction(this.FadeoutCompletedEvent, new UIEventArgsWithObj(this, msg), false);
    }

    /// <summary>
    /// Exactly one switch button gets the on style, or neither when no chat is selected.
    /// </summary>
    private void ControlChatNavigationButtonsByChatMode(UIFormChat.ChatScrollMode mode)
    {
        this.SquadChatSwitchButton.Style = ((mode != UIFormChat.ChatScrollMode.SquadChat) ? this.ChatSwitchButtonOffStyle : this.ChatSwitchButtonOnStyle);
        this.GlobalChatSwitchButton.Style = ((mode != UIFormChat.ChatScrollMode.GlobalChat) ? this.ChatSwitchButtonOffStyle : this.ChatSwitchButtonOnStyle);
    }
}
