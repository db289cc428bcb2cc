/*
 * Runs the inbox window, which holds two lists in one UIFormInbox: the inbox actions kept by
 * LibModel and a global chat feed from SmartFoxManager. Initialize hooks up chat, login, history,
 * friend-list, timer and inbox-added events, and UnsubscribeToEvents detaches them. Chat messages
 * are kept newest-first in _messagesQueue, and a history reload rebuilds that list inside a Job
 * coroutine that is killed before a new one starts. Mute, report and reconnect prompts use a
 * message box whose Yes and No handlers choose what to do by the action string, using the uid and
 * text stored when the box was built.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static SyncData;

public class InboxTool : ToolBase
{
    /// <summary>
    /// Chat messages shown in the chat scroll, newest first; GetChatHistory rebuilds the list and
    /// NewMessageHandler inserts at its head.
    /// </summary>
    private List<SyncData.ChatMessage> _messagesQueue = new List<SyncData.ChatMessage>();
    /// <summary>
    /// Set when a mute or report box is built and read by the Yes handler, so the target is always
    /// the one from the most recently built box.
    /// </summary>
    private string _uidToMuteOrReport = string.Empty;
    private string _muteOrReportMessage = string.Empty;
    /// <summary>
    /// Raised when the reconnect prompt is built; RecconnectToGlobalChat acts only while it is true
    /// and then clears it, so each prompt reconnects at most once.
    /// </summary>
    private bool _reconnect;
    /// <summary>
    /// Handle to the running chat-refresh coroutine, kept so that a newer refresh or Destroy can
    /// kill it.
    /// </summary>
    private Job _updateScrollJob;
    #region Implementation

    public InboxTool(MapView view)
        : base(view)
    {
    }

    protected override void Initialize()
    {
        SmartFoxManager.onNewGlobalChatPublicMessage += NewMessageHandler;
        SmartFoxManager.onHistoryLoaded += HistoryloadedHandler;
        SmartFoxManager.onLoggedIn += OnSFLoginHandler;
        FxText.TimeBecameInThePast += TimeBecameInThePastEvent;

        // The friends event is hooked only if SocialAPI already exists at this point; otherwise a
        // later friend list does not refresh the inbox from here.
        if (SocialAPI.isInstantinated) {
            SocialAPI.fbFriendsGotEvent += RebindFriendsAndRefreshInboxMessagesScroll;
        }

        ClassSingleton<LibModel>.get.InboxMessageAdded += InboxMessageAddedHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        // Each static source is checked before detaching, so teardown does not create or touch a
        // singleton that is not there.
        if (SmartFoxManager.isInstantinated) {
            SmartFoxManager.onNewGlobalChatPublicMessage -= NewMessageHandler;
            SmartFoxManager.onHistoryLoaded -= HistoryloadedHandler;
            SmartFoxManager.onLoggedIn -= OnSFLoginHandler;
        }
        FxText.TimeBecameInThePast -= TimeBecameInThePastEvent;

        if (SocialAPI.isInstantinated) {
            SocialAPI.fbFriendsGotEvent -= RebindFriendsAndRefreshInboxMessagesScroll;
        }

        if (ClassSingleton<LibModel>.isInstantinated) {
            ClassSingleton<LibModel>.get.InboxMessageAdded -= InboxMessageAddedHandler;
        }
    }

    private void InboxMessageAddedHandler()
    {
        // On a new inbox action the list is scrolled back, shown as loading and filled with the
        // current actions; the friend rebind then fills it again once binding finishes.
        SetupUIForm<UIFormInbox>((UIFormProxy p, UIEventArgs a) => {
            var uIFormInbox = p.GetFormInstance<UIFormInbox>();
            if (uIFormInbox != null) {
                uIFormInbox.ResetInboxScrollPositions();
                uIFormInbox.ShowLoadingMessageAndHideInboxMessagesScroll();
                uIFormInbox.UpdateInboxMessagesScrollList(GetInboxMessages());
                RebindFriendsAndRefreshInboxMessagesScroll();
            }
        }, null, false);
    }

    public override void AddForm(string type)
    {
        // Only the UIFormInbox name is handled; other names do nothing. The form is registered,
        // set up as modal through SetupFormInbox, then shown.
        if (type == typeof(UIFormInbox).Name) {
            var formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormInbox));
            AddFormProxy(formProxy);
            SetupUIFormAndSetModal<UIFormInbox>(SetupFormInbox, null, true);
            formProxy.ShowOrHide(true);
        }
    }

    public SyncData.InboxMessage[] GetInboxMessages()
    {
        // Users whose social user has_gc get every action. Others get a filtered copy without
        // google_quest entries, e.g. [A, B(google_quest), C] gives [A, C]. Both branches return a
        // new array.
        if (MonoSingleton<SocialAPI>.get.SocialUser.has_gc()) {
            return ClassSingleton<LibModel>.get.InboxActions.ToArray();
        } else {
            var retList = new List<SyncData.InboxMessage>();
            foreach (var entry in ClassSingleton<LibModel>.get.InboxActions) {
                if (entry.google_quest) continue;
                retList.Add(entry);
            }
            return retList.ToArray();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormInbox).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy(GetFormProxy(typeof(UIFormInbox)));
    }

    protected override void OnBeforeChildRemoved(ToolBase childTool)
    {
        base.OnBeforeChildRemoved(childTool);

        // Only a closing full-screen chat matters: its unsent text is copied back into the inbox
        // input so it is not lost. Null or empty text leaves the inbox field as it was.
        var fullScreenChatTool = childTool as FullScreenChatTool;
        if (fullScreenChatTool == null) {
            return;
        }

        var fullScreenMessage = fullScreenChatTool.GetInputMessage();

        if (string.IsNullOrEmpty(fullScreenMessage)) {
            return;
        }

        SetupUIForm<UIFormInbox>((UIFormProxy p, UIEventArgs a) => {
            var uIFormInbox = p.GetFormInstance<UIFormInbox>();
            if (uIFormInbox != null) {
                uIFormInbox.MessageInputField.Message = fullScreenMessage;
            }
        }, null, false);
    }

    private void SetupFormInbox(UIFormProxy proxy, UIEventArgs param)
    {
        var form = proxy.GetFormInstance<UIFormInbox>();
        if (form == null) {
            return;
        }

        // The four handlers subscribed with the extra true flag are the send, inbox-button,
        // full-screen and load-next events.
        Subscribe(form.OnCloseEvent, CloseSquadHandler);
        Subscribe(form.OnVisitEvent, VisitHandler);
        Subscribe(form.OnViewSquadEvent, ViewSquadHandler);
        Subscribe(form.OnMuteEvent, MuteHandler);
        Subscribe(form.OnReportEvent, ReportHandler);
        Subscribe(form.OnSendMessageEvent, SendMessageHanlder, true);
        Subscribe(form.InboxMessageButtonClickedEvent, InboxButtonClickedHandler, true);
        Subscribe(form.ChatFullScreenEvent, ChatFullScreenEventHandler, true);
        Subscribe(form.LoadNextMessagesEvent, LoadNextMessagesEventHandler, true);

        // Both scrolls are reset and shown as loading before any data arrives. The inbox list is
        // then filled at once, while the chat list waits for history.
        form.ResetScrollsPositions();
        form.ShowLoadingMessageAndHideInboxMessagesScroll();
        form.ShowLoadingMessagesHistoryAndHideChatGroup();
        form.ClearChatScrollList();
        form.UpdateInboxMessagesScrollList(GetInboxMessages());
        RebindFriendsAndRefreshInboxMessagesScroll();

        // If global chat is not available yet, a connection or join is started, and the list is
        // filled later when onHistoryLoaded fires; otherwise history is loaded now.
        if (!SmartFoxManager.get.isGlobalChatAvailable()) {
            SmartFoxManager.get.ConnectToSFOrJoinGlobalChat();
        } else {
            HistoryloadedHandler();
        }
    }

    private void LoadNextMessagesEventHandler(UIEventArgs args)
    {
        // Does nothing when the SmartFox manager does not exist; otherwise asks for more history
        // of the current global room.
        if (!SmartFoxManager.isInstantinated) {
            return;
        }

        SmartFoxManager.get.LoadNextPos(SmartFoxManager.get.CurrentGlobalChatRoomName);
    }

    private void ChatFullScreenEventHandler(UIEventArgs args)
    {
        SetupUIForm<UIFormInbox>((UIFormProxy p, UIEventArgs a) => {
            var uIFormInbox = p.GetFormInstance<UIFormInbox>();
            if (uIFormInbox != null) {
                // The child chat starts with the inbox's current input text. OnBeforeChildRemoved
                // copies any text back when the child closes.
                var fullScreenChatTool = new FullScreenChatTool(View, 
                    "BlankCanvas",
                    UIFormChat.FormMode.FullScreen, 
                    UIFormChat.ChatScrollMode.GlobalChat,
                    true, uIFormInbox.MessageInputField.Message);
                fullScreenChatTool.SetupTool();
                AddChildTool(fullScreenChatTool);
            }
        }, null, false);
    }

    #region MessageButtonHanlder

    private void InboxButtonClickedHandler(UIEventArgs args)
    {
        SyncData.InboxMessage message;
        if (!UIEventArgsWithObj.GetParamT(args, out message)) {
            return;
        }

        // A non-empty error string aborts with a critical message, so no sound plays, no actions
        // are sent and the list is not redrawn.
        string error = ClassSingleton<LibModel>.get.ExecuteInboxMessage(message);
        if (!string.IsNullOrEmpty(error)) {
            ShowMessage(error, MessageDetailsType.Critical);
            return;
        }

        if (!string.IsNullOrEmpty(message.sound_id)) {
            MapView.PlaySound2D(message.sound_id);
        }
        // Sends the actions queued by ExecuteInboxMessage.
        View.SendActions();

        var subscriptionId = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "subscriptions", "active");
        // A zero id skips the subscription step; any other id is passed on to be added back to the
        // inbox.
        if (subscriptionId != 0) {
            ClassSingleton<LibModel>.get.CheckAndAddSubscriptionToInbox(subscriptionId);
        }

        var form = GetForm<UIFormInbox>();
        if (form != null) {
            // Redraws the list, since executing the action may have changed InboxActions.
            form.UpdateInboxMessagesScrollList(GetInboxMessages());
        }
    }

    #endregion

    #region ChatMessageHandler

    private void RecconnectToGlobalChat()
    {
        // Reconnects only after a reconnect prompt was built and while chat is still down. The
        // chat is shown as loading until history arrives. The flag is cleared either way.
        if (_reconnect && !SmartFoxManager.get.isGlobalChatAvailable()) {
            SetupUIForm<UIFormInbox>((UIFormProxy p, UIEventArgs a) => {
                var uIFormInbox = p.GetFormInstance<UIFormInbox>();
                if (uIFormInbox != null) {
                    uIFormInbox.ShowLoadingMessagesHistoryAndHideChatGroup();
                }
            }, null, false);
            SmartFoxManager.get.ConnectToSFOrJoinGlobalChat();
        }
        _reconnect = false;
    }

    private void SendMessageHanlder(UIEventArgs args)
    {
        string message;
        if (!UIEventArgsWithObj.GetParamString(args, out message)) {
            return;
        }
        // When chat is down the typed text is put back into the input through RestoreMessage, and
        // a reconnect prompt opens. Both its Yes and No handlers call RecconnectToGlobalChat for
        // the reconnect action.
        if (!SmartFoxManager.get.isGlobalChatAvailable()) {
            var form = GetForm<UIFormInbox>();
            if (form != null) {
                form.RestoreMessage(message);
            }
            AddMessageBoxTool(true, SetupReconnectMessage, null, MessageBoxYesNoHandlerYes, MessageBoxYesNoHandlerNo);
        } else {
            SmartFoxManager.get.SendChatMessageToGlobalChat(message);
        }
    }

    private void SetupReconnectMessage(UIFormProxy proxy, UIEventArgs args)
    {
        // The flag is raised only when the box is actually built, which is what enables
        // RecconnectToGlobalChat.
        _reconnect = true;

        var form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null) {
            form.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose, GlobalConstants.DialogStrings.Error, GlobalConstants.FormSquadControlConstants.ChatConnectionError, 
                GlobalConstants.FormInboxConstants.RecconnectAction, GlobalConstants.FormInboxConstants.RecconnectAction);
            form.SetupYesButtonText(GlobalConstants.DialogStrings.Reconnect);
        }
    }

    private void CloseSquadHandler(UIEventArgs args)
    {
        Destroy();
    }

    private void NewMessageHandler(SyncData.ChatMessage msg)
    {
        // Messages from muted senders are dropped before they reach the list.
        if (ChatMuteHelper.IsMuted(msg.sender_uid)) {
            return;
        }

        SetupUIForm<UIFormInbox>((UIFormProxy p, UIEventArgs a) => {
            var uIFormInbox = p.GetFormInstance<UIFormInbox>();
            if (uIFormInbox != null) {
                // Inserting at index 0 keeps the list newest-first. The insert happens inside the
                // form callback, so it only occurs when an inbox form instance exists.
                _messagesQueue.Insert(0, msg);
                uIFormInbox.UpdateChatScrollList(_messagesQueue);
                // For the user's own message the list jumps and scrolls to the top; for others it
                // only steps up one row.
                if (msg.sender_uid == MonoSingleton<UserInfo>.get.uniqueIdentifier) {
                    uIFormInbox.ChatScrollList.JumpTo(1);
                    uIFormInbox.ChatScrollList.ScrollTo(0);
                } else {
                    uIFormInbox.ChatScrollList.StepUp();
                }
            }
        }, null, false);
    }

    private void OnSFLoginHandler()
    {
        SmartFoxManager.get.ConnectToGlobalChat();
    }

    private void HistoryloadedHandler()
    {
        // A finished history load triggers the deferred rebuild through the coroutine, not an
        // immediate one.
        UpdateChatScroll();
    }


    private void GetChatHistory()
    {
        if (!SmartFoxManager.isInstantinated) {
            return;
        }

        // When chat is unavailable the existing queue is left unchanged.
        if (!SmartFoxManager.get.isGlobalChatAvailable()) {
            return;
        }

        _messagesQueue.Clear();
        List<SyncData.ChatMessage> messages = SmartFoxManager.get.GlobalChatMessages();
        // Walks the manager's list from last to first, so the queue holds it reversed, skipping
        // muted senders and stopping once global_chat_max_messages are kept. Example: m0..m4 with
        // m3 muted and a max of 3 gives [m4, m2, m1].
        for (int i = messages.Count - 1; i >= 0; i--) {
            if (ChatMuteHelper.IsMuted(messages[i].sender_uid)) {
                continue;
            }

            _messagesQueue.Add(messages[i]);
            if (_messagesQueue.Count >= ConfigConstants.global_chat_max_messages) {
                break;
            }
        }
    }

    #endregion

    private void VisitHandler(UIEventArgs args)
    {
        string userId;
        if (!UIEventArgsWithObj.GetParamString(args, out userId)) {
            return;
        }

        Visit(userId);
    }

    private void MuteHandler(UIEventArgs args)
    {
        // The click args are passed on so SetupMuteMessage can read the id, name and message.
        AddMessageBoxTool(true, SetupMuteMessage, args, MessageBoxYesNoHandlerYes, MessageBoxYesNoHandlerNo);
    }

    private void SetupMuteMessage(UIFormProxy proxy, UIEventArgs args)
    {
        string id;
        string name;
        string message;
        // Needs exactly three parameters (id, name, message); otherwise the box is left
        // unconfigured and nothing is stored.
        if (!GetStringArguments(args, out id, out name, out message)) {
            return;
        }

        var form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null) {
            _uidToMuteOrReport = id;
            _muteOrReportMessage = message;
            // The dialog text depends on Feature.SaveToPrefMutedPlayersInChat: when it is false,
            // the this-session wording is used. The name fills the format slot.
            form.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo,
                GlobalConstants.DialogStrings.MutePlayerDialogTitle,
                string.Format(!Feature.SaveToPrefMutedPlayersInChat() ? GlobalConstants.DialogStrings.MutePlayerThisSessionDialogMessage : GlobalConstants.DialogStrings.MutePlayerDialogMessage, name),
                GlobalConstants.FormInboxConstants.MuteAction);
        }
    }

    private bool GetStringArguments(UIEventArgs args, out string p1, out string p2, out string p3)
    {
        p1 = string.Empty;
        p2 = string.Empty;
        p3 = string.Empty;
        UIEventArgsWithObjects contentArgs = args as UIEventArgsWithObjects;
        // Succeeds only for UIEventArgsWithObjects with exactly three parameters; on failure all
        // three outputs stay string.Empty.
        if (contentArgs != null && contentArgs.parameters != null && contentArgs.parameters.Length == 3) {
            p1 = contentArgs.parameters[0].ToString();
            p2 = contentArgs.parameters[1].ToString();
            p3 = contentArgs.parameters[2].ToString();
            return true;
        }

        return false;
    }

    private void ReportHandler(UIEventArgs args)
    {
        AddMessageBoxTool(true, SetupReportMessage, args, MessageBoxYesNoHandlerYes, MessageBoxYesNoHandlerNo);
    }

    private void SetupReportMessage(UIFormProxy proxy, UIEventArgs args)
    {
        string id;
        string name;
        string message;
        if (!GetStringArguments(args, out id, out name, out message)) {
            return;
        }

        var form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null) {
            // The reported message text is kept alongside the uid, since Report sends both.
            _uidToMuteOrReport = id;
            _muteOrReportMessage = message;
            form.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo,
                GlobalConstants.DialogStrings.ReportPlayerDialogTitle,
                string.Format(GlobalConstants.DialogStrings.ReportPlayerDialogMessage, name),
                GlobalConstants.FormInboxConstants.ReportAction);
        }
    }

    private void ViewSquadHandler(UIEventArgs args)
    {
        int squardId;
        if (!UIEventArgsWithObj.GetParamInt(args, out squardId)) {
            return;
        }

        // A zero id, or args without an int, opens nothing.
        if (squardId == 0) {
            return;
        }

        // Any current child tool is removed first. Squad info opens only when the active tool is a
        // MainBuilderTool whose OpenLoginCheck passes.
        RemoveChildTool();
        if (View.ActiveTool != null && View.ActiveTool is MainBuilderTool && (View.ActiveTool as MainBuilderTool).OpenLoginCheck())
        {
            var squadInfo = new SquadInfoTool(View, null, squardId, UIFormSquadInfo.Mode.View, UIFormSquadInfo.ContentType.Members);
            squadInfo.SetupTool();
            AddChildTool(squadInfo);
        }
    }

    private void MessageBoxYesNoHandlerYes(UIEventArgs args)
    {
        string message;
        if (!UIEventArgsWithObj.GetParamString(args, out message)) {
            return;
        }

        // Dispatches on the action string stored in the box. Mute shows chat as loading and
        // rebuilds history, so the muted sender's messages disappear.
        if (message == GlobalConstants.FormInboxConstants.MuteAction) {
            ChatMuteHelper.Mute(_uidToMuteOrReport);
            var form = GetForm<UIFormInbox>();
            if (form != null) {
                form.ShowLoadingMessagesHistoryAndHideChatGroup();
            }
            UpdateChatScroll();
        } else if (message == GlobalConstants.FormInboxConstants.ReportAction) {
            // Report sends the uid and message stored when the report box was built.
            ChatMuteHelper.Report(_uidToMuteOrReport, _muteOrReportMessage);
        } else if (message == GlobalConstants.FormInboxConstants.RecconnectAction) {
            RecconnectToGlobalChat();
        }
    }

    private void UpdateChatScroll()
    {
        // Killing the running refresh first means that, under rapid triggers, only the latest
        // rebuild writes to the form.
        KillUpdateScrollJobJob();
        _updateScrollJob = new Job(UpdateChatScrollRoutine());
    }

    private IEnumerator UpdateChatScrollRoutine()
    {
        // The form is captured before the waits. A frame passes before history is read and another
        // before the list is pushed.
        var form = GetForm<UIFormInbox>();
        if (form == null) {
            yield break;
        }

        yield return null;

        GetChatHistory();
        yield return null;

        form.UpdateChatScrollList(_messagesQueue);
    }

    private void KillUpdateScrollJobJob()
    {
        if (_updateScrollJob != null) {
            _updateScrollJob.kill();
        }
    }

    private void MessageBoxYesNoHandlerNo(UIEventArgs args)
    {
        string message;
        if (!UIEventArgsWithObj.GetParamString(args, out message)) {
            return;
        }

        if (message == GlobalConstants.FormInboxConstants.RecconnectAction) {
            RecconnectToGlobalChat();
        }
    }

    private void RebindFriendsAndRefreshInboxMessagesScroll()
    {
        SocialAPI.get.bindFriends(() => {
            UpdateInboxMessages();
        });
    }

    private void UpdateInboxMessages()
    {
        SetupUIForm<UIFormInbox>((UIFormProxy p, UIEventArgs a) => {
            var uIFormInbox = p.GetFormInstance<UIFormInbox>();
            if (uIFormInbox != null) {
                uIFormInbox.UpdateInboxMessagesScrollList(GetInboxMessages());
            }
        }, null, false);
    }

    #region TimeEvent
    /// <summary>
    /// Removes the inbox message of the widget whose time became the past and refreshes the inbox scroll
    /// </summary>
    /// <param name="sender"></param>
    private void TimeBecameInThePastEvent(FxText sender)
    {
        if (sender == null) {
            return;
        }

        // Only timers that sit inside a UIInboxItemWidget whose item data is an InboxMessage are
        // handled; others are ignored.
        var uiInboxItemWidget = sender.GetComponentInParent<UIInboxItemWidget>();
        if (uiInboxItemWidget == null) {
            return;
        }

        var inboxMessage = uiInboxItemWidget.ScrollItemData as SyncData.InboxMessage;
        if (inboxMessage == null) {
            return;
        }

        // Removes the action only if the message itself confirms its time has passed, then redraws
        // the inbox list.
        if (inboxMessage.HasTimeParameterAndInThePast()) {
            ClassSingleton<LibModel>.get.InboxActions.Remove(inboxMessage);
            UpdateInboxMessages();
        }
    }
    #endregion

    #endregion

    public override void Destroy(bool stopAllJobs = false)
    {
        // A repeated call during teardown returns at once.
        if (_isDestroying) {
            return;
        }

        // Stops the refresh coroutine so it cannot push data to the form after teardown.
        KillUpdateScrollJobJob();

        //inbox logic
        var mainBuilderTool = View.ActiveTool as MainBuilderTool;
        // The inbox counter is reset only when the main builder tool is active and the map view is
        // not itself being destroyed.
        if (mainBuilderTool != null && !(View as BuilderMapView).Destroying) {
            mainBuilderTool.ResetInboxCounterAndSave();
        }

        if (SmartFoxManager.isInstantinated) {
            SmartFoxManager.get.LeaveGlobalChat();
        }

        base.Destroy(stopAllJobs);
    }
}
