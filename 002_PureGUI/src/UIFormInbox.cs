using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
#region

using IEnumerator = System.Collections.IEnumerator;
using Object = System.Object;
using StringBuilder = System.Text.StringBuilder;
#endregion

/// <summary>
/// Screen for the player inbox and the global chat. It shows a loading hint until each scroll list
/// reports it has populated, and it raises UIActions for the controller to handle instead of acting
/// directly.
/// </summary>
public class UIFormInbox : UIForm {
    #region public references

    public FxText FormTitleTextSprite;

    public string ChatPanelId;
    public FxText ChatBannedTextSprite;

    public FxText GlobalChatLabelTextSprite;

    public FxText LoadingInboxMessagesTextSprite;
    public FxText LoadingMessagesHistoryTextSprite;

    public UIButtonsMenu ButtonsMenu;

    public UIScrollList ChatScrollList;
    public UIScrollList InboxMessagesScrollList;

    public ScrollButtonsController ScrollButtonsInboxScroll;
    public ScrollButtonsController ScrollButtonsChatScroll;

    #endregion

    #region private fields

    /// <summary>
    /// Guards keep ScrollPopulated from being subscribed twice across repeated refreshes. The
    /// handler unsubscribes itself after the first populate, which clears the guard.
    /// </summary>
    private bool _chatScrollListSubscribedToPopulated;

    private bool _inboxMessagesScrollListSubscribedToPopulated;

    /// <summary>
    /// Set when the menu opens on another player's chat message and read by MenuItemClicked. It is
    /// never cleared, so it keeps the last selection.
    /// </summary>
    private SyncData.ChatMessage _selectedMessageData;

    #endregion

    #region events

    public UIAction OnCloseEvent = new UIAction();

    public UIAction OnSendMessageEvent = new UIAction();

    public UIAction OnVisitEvent = new UIAction();
    public UIAction OnMuteEvent = new UIAction();
    public UIAction OnReportEvent = new UIAction();
    public UIAction OnViewSquadEvent = new UIAction();

    public UIAction InboxMessageButtonClickedEvent = new UIAction();

    public UIAction ChatFullScreenEvent = new UIAction();

    public UIAction LoadNextMessagesEvent = new UIAction();

    #endregion

    protected override void OnEnable() {
        base.OnEnable();

        InboxMessagesScrollList.ScrollMoved += ScrollMovedHandler;
        InboxMessagesScrollList.MouseWheelHappend += MouseWheelHappendHandler;

        ChatScrollList.ScrollMoved += OnChatScrollMovedHandler;
        ChatScrollList.MouseWheelHappend += MouseWheelHappendHandler;

        LocalizeLocalizableSpritesTexts();

        // Handlers are attached here and detached in OnDisable, so re-enabling the form never
        // stacks them.
        MessageInputField.ControlPromptText(false);

        ControlBannedText();

        SubscribeToMessageInputEvents();

        HideButtonsMenu(true);

        InputFieldFilter.InitializeFilter(typeof(UIFormInbox), this);
    }

    protected override void OnDisable() {
        base.OnDisable();

        InboxMessagesScrollList.ScrollMoved -= ScrollMovedHandler;
        InboxMessagesScrollList.MouseWheelHappend -= MouseWheelHappendHandler;

        ChatScrollList.ScrollMoved -= OnChatScrollMovedHandler;
        ChatScrollList.MouseWheelHappend -= MouseWheelHappendHandler;

        UnsubscribeInboxMessagesScrollListPopulated();
        UnsubscribeChatScrollListPopulated();

        UnsubscribeFromMessageInputEvents();
    }

    protected override void AfterFormOpened() {
        base.AfterFormOpened();

        ChatScrollList.gameObject.SetActive(true);
        InboxMessagesScrollList.gameObject.SetActive(true);
    }

    #region chat

    /// <summary>
    /// An empty or null list only hides the loading hint and leaves the current items in place.
    /// Loading is shown only before the list's first initialization. A later refresh keeps the chat
    /// visible.
    /// </summary>
    public void UpdateChatScrollList(List<SyncData.ChatMessage> messages) {
        if (messages != null && messages.Count > 0) {
            // This may change the list passed in before it is handed to the scroll list, so it has
            // to run before Refresh.
            ControlSpinner(messages);

            if (!ChatScrollList.Initialized) {
                ShowLoadingMessagesHistoryAndHideChatGroup();
            }

            SubscribeChatScrollListPopulated();

            // Stops any running inertia so that Refresh does not land on a stale scroll offset.
            ChatScrollList.StopScroll();

            ChatScrollList.Refresh(messages.Cast<IScrollItemData>().ToList());
        } else {
            HideLoadingMessagesHistoryAndShowChatGroup();
        }
    }

    private void ControlSpinner(List<SyncData.ChatMessage> messages) {
        // A spinner message is only managed while the server side reports more history for the
        // current global room. The check also needs the SmartFox manager to exist.
        if (!MonoSingleton<SmartFoxManager>.isInstantinated || !SmartFoxManager.AreThereMessagesToDownload(MonoSingleton<SmartFoxManager>.get.CurrentGlobalChatRoomName)) {
            return;
        }

        SyncData.ChatMessage.ControlSpinnerMessage(messages);
    }

    private void SubscribeChatScrollListPopulated() {
        if (_chatScrollListSubscribedToPopulated) {
            return;
        }

        ChatScrollList.ScrollPopulated += ChatScrollListPopulated;
        _chatScrollListSubscribedToPopulated = true;
    }

    private void UnsubscribeChatScrollListPopulated() {
        ChatScrollList.ScrollPopulated -= ChatScrollListPopulated;
        _chatScrollListSubscribedToPopulated = false;
    }

    private void ChatScrollListPopulated(UIScrollList scroll) {
        // This is a one-shot handler. Detaching first means later refreshes do not toggle the
        // group again unless the list is resubscribed.
        UnsubscribeChatScrollListPopulated();

        HideLoadingMessagesHistoryAndShowChatGroup();
    }

    public void ClearChatScrollList() {
        ChatScrollList.Clear();
    }

    private void OnChatScrollMovedHandler(UIScrollList sender) {
        // Only user drags close the menu. Programmatic moves such as Refresh or JumpTo leave it
        // open.
        if (ChatScrollList.Dragging) {
            HideButtonsBreakInput();
        }
    }

    private void MouseWheelHappendHandler(UIScrollList sender) {
        HideButtonsBreakInput();
    }

    private void ResetChatScrollPositions() {
        ChatScrollList.JumpTo(0);
    }

    #endregion

    #region inbox messages

    /// <summary>
    /// An empty or null inbox replaces the loading hint with the "no new messages" text, reusing
    /// the same sprite.
    /// </summary>
    public void UpdateInboxMessagesScrollList(SyncData.InboxMessage[] messages) {
        if (messages != null && messages.Length > 0) {
            if (!InboxMessagesScrollList.Initialized) {
                ShowLoadingMessageAndHideInboxMessagesScroll();
            }

            SubscribeInboxMessagesScrollListPopulated();

            InboxMessagesScrollList.Refresh(messages.Cast<IScrollItemData>().ToList());
        } else {
            ScrollButtonsInboxScroll.SetActive(false);

            InboxMessagesScrollList.Clear();

            LoadingInboxMessagesTextSprite.text = GlobalConstants.DialogStrings.NoNewMessagesText;
            LoadingInboxMessagesTextSprite.gameObject.SetActive(true);
        }
    }

    private void SubscribeInboxMessagesScrollListPopulated() {
        if (_inboxMessagesScrollListSubscribedToPopulated) {
            return;
        }

        InboxMessagesScrollList.ScrollPopulated += InboxMessagesScrollListPopulated;
        _inboxMessagesScrollListSubscribedToPopulated = true;
    }

    private void UnsubscribeInboxMessagesScrollListPopulated() {
        InboxMessagesScrollList.ScrollPopulated -= InboxMessagesScrollListPopulated;
        _inboxMessagesScrollListSubscribedToPopulated = false;
    }

    /// <summary>
    /// Also one-shot, mirroring the chat flow: the first populate after a refresh hides the loading
    /// text.
    /// </summary>
    private void InboxMessagesScrollListPopulated(UIScrollList sender) {
        UnsubscribeInboxMessagesScrollListPopulated();

        HideLoadingMessageAndShowContent();
    }

    private void ScrollMovedHandler(UIScrollList sender) {
        if (InboxMessagesScrollList.Dragging) {
            HideButtonsMenu();
            MessageInputField.BreakInput();
        }
    }

    public void ResetInboxScrollPositions() {
        InboxMessagesScrollList.JumpTo(0);
    }

    #endregion

    #region private methods

    private void HideButtonsMenu(bool animation = true) {
        if (ButtonsMenu.gameObject.activeSelf) {
            ButtonsMenu.Hide(animation);
        }
    }

    #endregion

    #region handlers

    #region common

    private void LocalizeLocalizableSpritesTexts() {
        FormTitleTextSprite.text = GlobalConstants.FormInboxConstants.TitleText;

        if (MessageInputField.PromptText != null) {
            MessageInputField.PromptText.text = GlobalConstants.FormSquadControlConstants.ClickToTypeMessage;
        }

        GlobalChatLabelTextSprite.text = GlobalConstants.FormInboxConstants.GlobalChatLabelText;

        LoadingMessagesHistoryTextSprite.text = GlobalConstants.FormSquadControlConstants.LoadingMessagesHistory;

        ChatBannedTextSprite.text = GlobalConstants.FormInboxConstants.BannedLabelText;
    }

    /// <summary>
    /// A banned player sees the banned label in place of the input field. This is evaluated only on
    /// enable, so a ban change takes effect the next time the form opens.
    /// </summary>
    private void ControlBannedText() {
        ChatBannedTextSprite.gameObject.SetActive(MonoSingleton<UserInfo>.get.global_chat_banned);
        MessageInputField.gameObject.SetActive(!MonoSingleton<UserInfo>.get.global_chat_banned);
    }

    public void ChatMessageWidgetClicked(Object sender) {
        HideButtonsBreakInput();
    }

    #endregion

    #region on close button clicked

    public void CloseButtonClicked() {
        HideButtonsBreakInput();

        InvokeUIAction(OnCloseEvent);
    }

    #endregion

    #region inbox messages show loading / hide loading and show content

    public void ShowLoadingMessageAndHideInboxMessagesScroll() {
        InboxMessagesScrollList.Clear();

        ScrollButtonsInboxScroll.SetActive(false);

        LoadingInboxMessagesTextSprite.text = GlobalConstants.DialogStrings.Loading;
        LoadingInboxMessagesTextSprite.gameObject.SetActive(true);
    }

    public void HideLoadingMessageAndShowContent() {
        FormTitleTextSprite.text = GlobalConstants.FormInboxConstants.TitleText;

        LoadingInboxMessagesTextSprite.gameObject.SetActive(false);

        ScrollButtonsInboxScroll.SetActive(true);
    }

    #endregion

    #region chat messages show loading / hide loading and show content

    public void ShowLoadingMessagesHistoryAndHideChatGroup() {
        LoadingMessagesHistoryTextSprite.text = GlobalConstants.FormSquadControlConstants.LoadingMessagesHistory;
        LoadingMessagesHistoryTextSprite.gameObject.SetActive(true);

        // The chat group stays disabled until the scroll list populates, which stops any
        // interaction with half-built items.
        DisableLogicalGroup(ChatPanelId);

        ChatScrollList.Clear();

        ScrollButtonsChatScroll.SetActive(false);
    }

    public void HideLoadingMessagesHistoryAndShowChatGroup() {
        LoadingMessagesHistoryTextSprite.gameObject.SetActive(false);

        EnableLogicalGroup(ChatPanelId);

        ScrollButtonsChatScroll.SetActive(true);
    }

    #endregion

    #region private/protected methods

    private void TitleClicked(Object sender) {
        HideButtonsBreakInput();
    }

    private void HideButtonsBreakInput(bool animation = true) {
        HideButtonsMenu(animation);
        MessageInputField.BreakInput();
    }

    #endregion

    #region inbox messages scroll button handlers

    public void InboxItemWidgetClicked(Object sender) {
        HideButtonsBreakInput();
    }

    private void InboxButtonClicked(Object sender) {
        HideButtonsBreakInput();

        var button = sender as FX_Btn;

        var widget = button.FindParentObject<UIInboxItemWidget>();

        if (widget == null) {
            return;
        }

        InvokeUIAction(InboxMessageButtonClickedEvent, new UIEventArgsWithObj(this, widget.ScrollItemData));
    }

    public void ChatMessageWidgetMenuButtonClicked(Object sender) {
        // The menu is hidden without animation so it can be repositioned and shown again at once
        // for the new widget.
        HideButtonsBreakInput(false);

        var button = sender as Behaviour;

        var widget = button.FindParentObject<UIChatMessageWidget>();

        if (widget == null) {
            return;
        }

        _selectedMessageData = widget.ScrollItemData as SyncData.ChatMessage;

        // Own messages get no menu, and the previous selection is still overwritten.
        if (_selectedMessageData.sender_uid == MonoSingleton<UserInfo>.get.uniqueIdentifier) {
            return;
        }

        List<string> menuItems = new List<string>();

        menuItems.Add(GlobalConstants.SelectedItemMenuConstants.Visit);

        // A squad_id of 0 means no squad, so the View Squad entry is left out.
        if (_selectedMessageData.squad_id != 0) {
            menuItems.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);
        }

        menuItems.Add(GlobalConstants.SelectedItemMenuConstants.Report);
        menuItems.Add(GlobalConstants.SelectedItemMenuConstants.Mute);

        // The menu is anchored to the clicked widget and aligned within the chat scroll's bounds.
        ButtonsMenu.SetupButtonsWithAutoAlignment(widget.rectTransform, ChatScrollList, true, menuItems.ToArray());

        ButtonsMenu.Show();
    }

    private void MenuItemClicked(Object sender) {
        HideButtonsMenu(false);

        FX_Btn btn = sender as FX_Btn;

        if (btn == null) {
            return;
        }

        string content = btn.ContentString;

        // The action is matched by the button's displayed text, so these labels must stay
        // identical to the ones passed to SetupButtonsWithAutoAlignment.
        if (content == GlobalConstants.SelectedItemMenuConstants.Visit) {
            InvokeUIAction(OnVisitEvent, new UIEventArgsWithObj(this, _selectedMessageData.sender_uid));
        } else if (content == GlobalConstants.SelectedItemMenuConstants.ViewSquad) {
            InvokeUIAction(OnViewSquadEvent, new UIEventArgsWithObj(this, _selectedMessageData.squad_id));
        } else if (content == GlobalConstants.SelectedItemMenuConstants.Mute) {
            InvokeUIAction(OnMuteEvent, new UIEventArgsWithObjects(this, _selectedMessageData.sender_uid, _selectedMessageData.sender_name, _selectedMessageData.message));
        } else if (content == GlobalConstants.SelectedItemMenuConstants.Report) {
            InvokeUIAction(OnReportEvent, new UIEventArgsWithObjects(this, _selectedMessageData.sender_uid, _selectedMessageData.sender_name, _selectedMessageData.message));
        }
    }

    #endregion

    public void ResetScrollsPositions() {
        ResetInboxScrollPositions();
        ResetChatScrollPositions();
    }

    public void RestoreMessage(string message) {
        MessageInputField.Message = message;
    }

    #endregion

    #region message input field

    #region chat button clicked

    public void SendButtonClicked(Object sender) {
        ButtonsMenu.Hide();

        if (MonoSingleton<UserInfo>.get.global_chat_banned) {
            return;
        }

        // While editing, a press is the same as pressing Enter; otherwise it sends a non-empty
        // message.
        if (MessageInputField.GetInputState() == FxTextInputState.None) {
            MessageInputField.SimulateEnterKeyPressed();
        } else if (!string.IsNullOrEmpty(MessageInputField.Message)) {
            // The text is captured before ClearTextAndBreakInput empties the field.
            var message = MessageInputField.Message;

            ClearTextAndBreakInput();

            this.OnInputCompletedByEnterKey(MessageInputField, message, true);
        }
    }

    public void ClearTextAndBreakInput() {
        MessageInputField.Message = string.Empty;

        MessageInputField.BreakInput();
    }

    #endregion

    [InputFieldFilter("filter_chat_message")] public FxTextInput MessageInputField;

    private bool _subscribeToMessageInputEvents;

    /// <summary>
    /// Banned users never subscribe, so Enter and length filtering stay inactive for them until the
    /// next enable.
    /// </summary>
    private void SubscribeToMessageInputEvents() {
        if (MonoSingleton<UserInfo>.get.global_chat_banned) {
            return;
        }

        if (_subscribeToMessageInputEvents) {
            return;
        }

        MessageInputField.InputCompletedByEnterKeyEvent += OnInputCompletedByEnterKey;
        MessageInputField.InputOwnerTextControlEvent += ControlChatMessageMaxSymbolsCount;

        _subscribeToMessageInputEvents = true;
    }

    private void UnsubscribeFromMessageInputEvents() {
        MessageInputField.InputCompletedByEnterKeyEvent -= OnInputCompletedByEnterKey;
        MessageInputField.InputOwnerTextControlEvent -= ControlChatMessageMaxSymbolsCount;

        _subscribeToMessageInputEvents = false;
    }

    /// <summary>
    /// Applied to every text change. Runs of whitespace collapse to one space first, then the text
    /// is cut to the limit. For example, "a␠␠␠b" becomes "a b", and with a limit of 3 "abcd"
    /// becomes "abc".
    /// </summary>
    private string ControlChatMessageMaxSymbolsCount(FxTextInput sender, string val) {
        val = Regex.Replace(val, "\\s{2,}", " ");

        if (val.Length > ConfigConstants.chat_message_max_chars) {
            val = val.Substring(0, ConfigConstants.chat_message_max_chars);
        }

        return val;
    }

    public void OnInputCompletedByEnterKey(FxTextInput sender, string text, bool enterKeyPressedEmulation) {
        MessageInputField.Message = string.Empty;

        // Whitespace-only text is dropped without raising a send event. The field is still cleared
        // either way.
        if (!string.IsNullOrEmpty(text) && !Regex.IsMatch(text, "^\\s*$")) {
            InvokeUIAction(OnSendMessageEvent, new UIEventArgsWithObj(this, text));
        }
    }

    private void OnInputFieldClicked(Object sender) {
        ButtonsMenu.Hide();

        if (MonoSingleton<UserInfo>.get.global_chat_banned) {
            return;
        }

        // A tap toggles the field: if it is editing, it breaks input, otherwise it begins
        // input.
        if (MessageInputField.GetInputState() == FxTextInputState.None) {
            MessageInputField.BreakInput();
        } else {
            MessageInputField.BeginInput();
        }

        MapView.PlaySound2D("gui", "text_output");
    }

    public void ChatFullScreenClicked() {
        InvokeUIAction(ChatFullScreenEvent);
    }

    #endregion

    /// <summary>
    /// A spinner widget becoming enabled means the user scrolled to the end of the history, so the
    /// next page is requested.
    /// </summary>
    private void OnSpinnerEnabled(UIChatMessageWidget sender) {
        InvokeUIAction(LoadNextMessagesEvent);
    }
}
