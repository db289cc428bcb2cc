/*
 * Renders one chat entry in a scroll list and switches its layout among several message kinds.
 * Refresh casts the item data to a chat message and assigns MessageMode, whose setter runs
 * SetupContent: ResetContent blanks every label and hides every logical group, then the one group
 * for the mode is enabled. Only after that does a per-mode RefreshMessage method fill the fields,
 * so anything written before the mode is set is wiped. Spinner rows rotate from Update. A fade-out
 * animation pins the row's size with a LayoutElement, and RestoreAfterFadeout removes it when the
 * fade ends, is stopped, or the row is disabled or scrolled out of view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIChatMessageWidget : UIScrollItem
{
    /// <summary>
    /// Method name sent up the hierarchy once per binding, when a spinner row first becomes visible
    /// inside its scroll list; see ControlSpinnerMessage.
    /// </summary>
    private const string SpinnerEnabledMessage = "OnSpinnerEnabled";

    /// <summary>
    /// Identifiers of the logical groups SetupContent enables; one of them is turned on per mode
    /// after all groups are disabled, and the Message group is the fallback for unlisted modes.
    /// </summary>
    public string MessageLogicalGroupId;
    public string DonateLogicalGroupId;
    public string ShareReplayLogicalGroupId;
    public string GlobalChatLogicalGroupId;
    public string YesNoLogicalGroupId;
    public string SpinnerLogicalGroupId;
    public string MessageToRoomLogicalGroupId;

    public Image Background;

    public FX_Btn DonateButton;
    public FX_Btn ShareReplayButton;
    public FX_Btn MenuButton;
    public FX_Btn YesButton;
    public FX_Btn NoButton;

    public FxText PlayerLevelTextSprite;
    public FxText PlayerNameTextSprite;
    public FxText PlayerRoleTextSprite;
    public FxText DonateProgressTextSprite;
    public FxText DonateMessageThankTextSprite;
    public FxText MessageTextSprite;
    public FxText TimeTextSprite;
    public FxText ShareReplayDamageTextSprite;
    public FxText SquadTextSprite;
    public FxText ShareReplayPlayersNameTextSprite;
    public FxText YesNoButtonsTextSprite;

    public UIBadgeWidget Badge;
    public UIBadgeWidget ShareReplayPlayersBadge;

    public FxFontStyle CommanderRoleFontStyle;
    public FxFontStyle SergeantRoleFontStyle;

    public UIMaskableGraphicAnimator StarsAnimator;

    public Image ScaleSprite;

    /// <summary>
    /// Rotation is stepped rather than smooth: every SpinnerChangeAngleintervalSec seconds of real
    /// time the spinner turns by SpinnerRotationAngle degrees, so 0.5 s and 45 degrees gives eight
    /// steps, one full turn, every four seconds.
    /// </summary>
    public float SpinnerChangeAngleintervalSec = 0.5f;
    public float SpinnerRotationAngle;
    public Image Spinner;
    /// <summary>
    /// Real-time stamp of the last spinner step; Refresh seeds it for spinner rows so the first
    /// step comes one interval after the row is bound.
    /// </summary>
    private float _lastSpinnerUpdateTime;

    public CounterSpriteAnimation FadeoutAnimation;

    /// <summary>
    /// Alignment used for the message text under a right-to-left locale; the prefab's own alignment
    /// is captured on first refresh and used otherwise.
    /// </summary>
    public TextAnchor MessageTextAlignmentForRtl = TextAnchor.MiddleRight;

    // Parameters
    private ChatMessageMode _messageMode;
    private string _message = string.Empty;
    private string _donateMessageThankYou = string.Empty;
    /// <summary>
    /// Set once the spinner notification has gone out; ResetContent clears it, so each new binding
    /// of a spinner row sends it again.
    /// </summary>
    private bool _spinerMessageSent;
    /// <summary>
    /// Cache for GetParentScroll, also cleared by ResetContent so the ancestor lookup is redone
    /// after every mode change.
    /// </summary>
    private UIScrollList _parentScroll;

    /// <summary>
    /// Last message passed to FillShareReplayModeWidgetWithData; only share-replay rows assign it,
    /// and ResetContent does not clear it.
    /// </summary>
    public SyncData.ChatMessage ChatMessage;

    public ChatMessageMode MessageMode
    {
        get { return _messageMode; }
        // Assigning the mode always rebuilds the layout, even when the value is unchanged, so
        // every label filled earlier is blanked.
        set
        {
            _messageMode = value;
            SetupContent(_messageMode);
        }
    }

    public string Message
    {
        get { return _message; }
        set
        {
            // The setter writes through to the label; ResetContent blanks the label directly and
            // leaves this field as it was.
            _message = value;
            MessageTextSprite.text = _message;
        }
    }

    public string DonateMessageThankYou
    {
        get { return _donateMessageThankYou; }
        set
        {
            _donateMessageThankYou = value;
            DonateMessageThankTextSprite.text = _donateMessageThankYou;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The button caption is rewritten each time the widget is enabled, as well as in
        // ResetContent.
        DonateButton.FxTextProp.text = GlobalConstants.FormSquadControlConstants.ChatDonateButtonText;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // A row disabled mid-fade is stopped and restored, so it comes back without the temporary
        // LayoutElement.
        StopFadeoutAnimationAndRestore();
    }

    void Update()
    {
        if (MessageMode == ChatMessageMode.Spinner)
        {
            // Runs every frame, before the throttle below, so the visibility check for the one-off
            // notification is not limited to the rotation interval.
            ControlSpinnerMessage();
            // Uses realtimeSinceStartup, so the spinner keeps turning when Time.timeScale is zero.
            if (Time.realtimeSinceStartup - _lastSpinnerUpdateTime < SpinnerChangeAngleintervalSec) return;
            _lastSpinnerUpdateTime = Time.realtimeSinceStartup;
            Spinner.rectTransform.Rotate(new Vector3(0, 0, SpinnerRotationAngle));
        }
    }

    public override void OnWidgetBecomeInvisible()
    {
        base.OnWidgetBecomeInvisible();
        // Rows scrolled out of view drop any running fade, so a recycled row does not carry it
        // into its next message.
        StopFadeoutAnimationAndRestore();
    }

    public void SetupContent(ChatMessageMode mode)
    {
        // Always starts from a blank state; the switch then enables only the group that belongs to
        // the mode.
        ResetContent();
        switch (mode)
        {
            case ChatMessageMode.MessageToRoom:
                EnableLogicalGroup(MessageToRoomLogicalGroupId);
                break;

            case ChatMessageMode.GlobalChatMessage:
                EnableLogicalGroup(GlobalChatLogicalGroupId);
                break;

            case ChatMessageMode.ShareReplayMessage:
                EnableLogicalGroup(ShareReplayLogicalGroupId);
                break;

            case ChatMessageMode.DonateMessage:
                EnableLogicalGroup(DonateLogicalGroupId);
                break;

            case ChatMessageMode.YesNoMessage:
                EnableLogicalGroup(YesNoLogicalGroupId);
                break;

            case ChatMessageMode.Spinner:
                EnableLogicalGroup(SpinnerLogicalGroupId);
                break;

            case ChatMessageMode.Message:
            // Message and any unlisted mode share the plain message group.
            default:
                EnableLogicalGroup(MessageLogicalGroupId);
                break;
        }
    }

    protected virtual void ResetContent()
    {
        DisableAllLogicalGroups();

        // Role label and badges are hidden here; only the per-mode refresh methods turn them back
        // on when the data calls for it.
        PlayerRoleTextSprite.gameObject.SetActive(false);
        ShareReplayPlayersBadge.gameObject.SetActive(false);
        Badge.gameObject.SetActive(false);
        DonateMessageThankTextSprite.gameObject.SetActive(false);

        // Progress bar, button captions and every text label go back to defaults, so a recycled
        // row shows nothing from its previous message.
        ScaleSprite.fillAmount = 0;
        DonateButton.FxTextProp.text = GlobalConstants.FormSquadControlConstants.ChatDonateButtonText;
        ShareReplayButton.FxTextProp.text = GlobalConstants.FormScanAndHistoryConstants.ReplayButtonText;
        YesButton.FxTextProp.text = string.Empty;
        NoButton.FxTextProp.text = string.Empty;

        PlayerLevelTextSprite.text = string.Empty;
        PlayerNameTextSprite.text = string.Empty;
        PlayerRoleTextSprite.text = string.Empty;
        DonateProgressTextSprite.text = string.Empty;
        DonateMessageThankTextSprite.text = string.Empty;
        MessageTextSprite.text = string.Empty;
        TimeTextSprite.text = string.Empty;
        ShareReplayDamageTextSprite.text = string.Empty;
        SquadTextSprite.text = string.Empty;
        ShareReplayPlayersNameTextSprite.text = string.Empty;
        YesNoButtonsTextSprite.text = string.Empty;

        _spinerMessageSent = false;
        _parentScroll = null;
    }

    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);

        // Alignment and fade state are settled before the mode is set; the mode setter itself
        // touches neither.
        ControlTextAlignmentForRtl(MonoSingleton<Config>.get.IsRtlLocale);
        ControlBackgroundStyle();

        StopFadeoutAnimationAndRestore();

        // Any data that is not a chat message, null included, leaves the row as an empty plain
        // message.
        var msgData = data as SyncData.ChatMessage;
        if (msgData == null)
        {
            MessageMode = ChatMessageMode.Message;
            return;
        }

        // Setting the mode resets the layout first, so the switch below fills fields on a blank
        // row.
        MessageMode = msgData.type;
        switch (MessageMode)
        {
            case ChatMessageMode.DonateMessage:
                RefreshMessage_DonateMessage(msgData);
                break;

            case ChatMessageMode.ShareReplayMessage:
                RefreshMessage_ShareReplayMessage(msgData);
                break;

            case ChatMessageMode.GlobalChatMessage:
                RefreshMessage_GlobalChatMessage(msgData);
                break;

            case ChatMessageMode.MessageToRoom:
                RefreshMessage_MessageToRoom(msgData);
                break;

            case ChatMessageMode.YesNoMessage:
                RefreshMessage_YesNoMessage(msgData);
                break;

            case ChatMessageMode.Spinner:
                // Spinner rows carry no text; only the rotation timer is started, and Update does
                // the rest.
                _lastSpinnerUpdateTime = Time.realtimeSinceStartup;
                break;

            case ChatMessageMode.Message:
            default:
                RefreshMessage_Message(msgData);
                break;
        }
    }

    #region RefreshContent

    private void RefreshMessage_Message(SyncData.ChatMessage message)
    {
        // Each RefreshMessage method checks the mode first and leaves the row untouched if it does
        // not match; Refresh calls only the one that does.
        if (MessageMode != ChatMessageMode.Message) return;
        ControlSenderLevelAndName(message);
        ControlSenderSquadRole(message);
        ControlMessageTime(message);

        Message = message.message;
    }

    private void RefreshMessage_MessageToRoom(SyncData.ChatMessage message)
    {
        if (MessageMode != ChatMessageMode.MessageToRoom) return;

        // Shows our squad's name and badge when the library model holds squad info, otherwise the
        // sender's name with no badge.
        SquadTextSprite.text = (ClassSingleton<LibModel>.get.OurSquadBasicInfo == null) ? message.sender_name : ClassSingleton<LibModel>.get.OurSquadBasicInfo.name;
        Badge.gameObject.SetActive(ClassSingleton<LibModel>.get.OurSquadBasicInfo != null);
        if (ClassSingleton<LibModel>.get.OurSquadBasicInfo != null)
        {
            Badge.InitWithBadge(ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge);
            Badge.SetScale(ConfigConstants.badge_scroll_scale);
        }

        ControlMessageTime(message);
        // This mode takes the localized text from the message rather than its raw message field.
        Message = message.GetLocalizedMessage();
    }

    private void RefreshMessage_GlobalChatMessage(SyncData.ChatMessage message)
    {
        if (MessageMode != ChatMessageMode.GlobalChatMessage) return;
        ControlSenderLevelAndName(message);
        // In global chat the role label is reused for the sender's squad name.
        ControlSenderSquadName(message);
        ControlMessageTime(message);

        Message = message.message;
        // The menu button is shown only on messages whose sender_uid differs from the local user's
        // identifier.
        MenuButton.gameObject.SetActive(message.sender_uid != MonoSingleton<UserInfo>.get.uniqueIdentifier);
    }

    protected virtual void RefreshMessage_ShareReplayMessage(SyncData.ChatMessage message)
    {
        // The base widget puts the attack summary in the main message label; UIChatMessageWidgetFS
        // sends it to its own label instead.
        Message = RefreshMessage_ShareReplayMessageAndGetAttackInfoText(message);
    }

    /// <summary>
    /// Fills the share-replay fields and returns a one-line summary. Squad war replays give the
    /// active label in parentheses followed by the action, with no fame. Otherwise trophy_count
    /// picks the format: 12 and 0 both use the win format, and -7 uses the loss format. Returns an
    /// empty string when the row is not in share-replay mode.
    /// </summary>
    protected string RefreshMessage_ShareReplayMessageAndGetAttackInfoText(SyncData.ChatMessage message)
    {
        if (MessageMode != ChatMessageMode.ShareReplayMessage) return string.Empty;
        ControlSenderSquadRole(message);
        ControlSenderLevelAndName(message);
        FillShareReplayModeWidgetWithData(message);
        ControlMessageTime(message);

        string action = (!message.is_attack) ? GlobalConstants.ShareStrings.ReplayDefenceAgainst : GlobalConstants.ShareStrings.ReplayAttackAgainst;
        if (message.is_squad_war_replay)
        {
            return string.Format("({0}) {1}", GlobalConstants.FormSquadWarMainConstants.ActiveLabelText, action);
        }

        string fame = message.trophy_count >= 0 ? string.Format(GlobalConstants.FormSquadControlConstants.ShareReplayFameCounterWinFormat, message.trophy_count) : string.Format(GlobalConstants.FormSquadControlConstants.ShareReplayFameCounterLossFormat, message.trophy_count);
        return string.Format("{0} {1}", action, fame);
    }

    private void RefreshMessage_DonateMessage(SyncData.ChatMessage message)
    {
        if (MessageMode != ChatMessageMode.DonateMessage) return;
        ControlSenderLevelAndName(message);
        ControlSenderSquadRole(message);
        // The donate button and progress bar depend on whether the request's online data has
        // loaded.
        SetProgressAndDonateButtonVisibility(message);
        ControlMessageTime(message);
        ControlThankYouWithExperienceMessage(message);

        Message = message.message;
    }

    private void RefreshMessage_YesNoMessage(SyncData.ChatMessage message)
    {
        if (MessageMode != ChatMessageMode.YesNoMessage) return;
        ControlSenderLevelAndName(message);
        ControlMessageTime(message);

        // Default button captions and message text fill in for missing fields. The question label
        // is shown only when the message brings its own label, so the default question text is
        // written but stays hidden.
        var yesNoLabelIsEmpty = string.IsNullOrEmpty(message.yes_no_buttons_label);
        YesNoButtonsTextSprite.text = !yesNoLabelIsEmpty ? message.yes_no_buttons_label : GlobalConstants.FormSquadControlConstants.AcceptToJoinYourSquadQuestionText;
        YesNoButtonsTextSprite.gameObject.SetActive(!yesNoLabelIsEmpty);
        YesButton.FxTextProp.text = !string.IsNullOrEmpty(message.yes_button_text) ? message.yes_button_text : GlobalConstants.FormSquadControlConstants.AcceptButtonText;
        NoButton.FxTextProp.text = !string.IsNullOrEmpty(message.no_button_text) ? message.no_button_text : GlobalConstants.FormSquadControlConstants.ChatNoButtonText;

        Message = !string.IsNullOrEmpty(message.message) ? message.message : GlobalConstants.FormSquadControlConstants.WantToJoinYourSquadText;
    }

    /// <summary>
    /// Notifies ancestors once the spinner is on screen inside its parent scroll list, passing this
    /// widget; DontRequireReceiver means no error when nothing handles it, and the flag keeps it to
    /// one send per binding.
    /// </summary>
    private void ControlSpinnerMessage()
    {
        if (!_spinerMessageSent && ItemIsVisible() && MessageMode == ChatMessageMode.Spinner)
        {
            gameObject.SendMessageUpwards(SpinnerEnabledMessage, this, SendMessageOptions.DontRequireReceiver);
            _spinerMessageSent = true;
        }
    }

    /// <summary>
    /// Looks up the nearest UIScrollList ancestor once and caches it until the next ResetContent.
    /// </summary>
    private UIScrollList GetParentScroll()
    {
        if (_parentScroll == null)
        {
            _parentScroll = GetComponentInParent<UIScrollList>();
        }

        return _parentScroll;
    }

    private bool ItemIsVisible()
    {
        var scroll = GetParentScroll();
        // A widget not under a scroll list is treated as never visible, so its spinner
        // notification is never sent.
        return scroll != null ? scroll.ChildRectVisible(Spinner.rectTransform) : false;
    }

    #endregion

    #region ContentControllers

    protected void ControlSenderLevelAndName(SyncData.ChatMessage message)
    {
        PlayerNameTextSprite.text = message.sender_name;
        PlayerLevelTextSprite.text = message.sender_level.ToString();
    }

    protected void ControlSenderSquadRole(SyncData.ChatMessage message)
    {
        // The raw role number is cast to SquadMemberRole; the localized name is set for every
        // role, but ControlPlayerRoleStyleParameters decides visibility.
        var role = (SquadMemberRole)message.sender_squad_role;
        PlayerRoleTextSprite.text = L10N.GetLocalizedEnumTypeValueSquadMemberRole(role);
        ControlPlayerRoleStyleParameters(role);
    }

    protected void ControlMessageTime(SyncData.ChatMessage message)
    {
        // Age is server time minus the message timestamp. An empty formatted string shows the
        // just-now text; otherwise the label is the formatted age, a space and the ago constant.
        var seconds = FormUtility.FormatSecondsTwoMaxNoZeros(MonoSingleton<SyncQueue>.get.serverTimeSec - message.timestamp);
        if (string.IsNullOrEmpty(seconds))
        {
            TimeTextSprite.text = GlobalConstants.FormSquadControlConstants.JustNow;
        }
        else
        {
            TimeTextSprite.text = string.Format(string.Concat("{0} ", GlobalConstants.FormUtilityConstants.ago), seconds);
        }
    }

    /// <summary>
    /// Same squad name and badge logic as the room-message refresh, without setting the time or
    /// message text.
    /// </summary>
    protected void ControlMessageToRoomMessageModeBadgeAndMessage(SyncData.ChatMessage message)
    {
        SquadTextSprite.text = (ClassSingleton<LibModel>.get.OurSquadBasicInfo == null)
            ? message.sender_name
            : ClassSingleton<LibModel>.get.OurSquadBasicInfo.name;
        Badge.gameObject.SetActive(ClassSingleton<LibModel>.get.OurSquadBasicInfo != null);
        if (ClassSingleton<LibModel>.get.OurSquadBasicInfo != null)
        {
            Badge.InitWithBadge(ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge);
            Badge.SetScale(ConfigConstants.badge_scroll_scale);
        }
    }

    protected void FillShareReplayModeWidgetWithData(SyncData.ChatMessage message)
    {
        ChatMessage = message;

        ShareReplayPlayersBadge.gameObject.SetActive(false);
        // The badge is hidden first and shown only when the attacker has a squad badge.
        if (message.attacker_squad_badge != null)
        {
            ShareReplayPlayersBadge.gameObject.SetActive(true);
            ShareReplayPlayersBadge.InitWithBadge(message.attacker_squad_badge);
            ShareReplayPlayersBadge.SetScale(ConfigConstants.badge_scroll_scale);
        }

        StarsAnimator.ShowObjectsWithoutAnimations(message.stars);
        // Names the other side: the defender when the sender attacked, the attacker when the
        // sender defended.
        ShareReplayPlayersNameTextSprite.text = !message.is_attack ? message.attacker_name : message.defender_name;
        ShareReplayButton.FxTextProp.text = GlobalConstants.FormScanAndHistoryConstants.ReplayButtonText;

        ShareReplayButton.SetGrayScale(message.ai_version < 17);

        ControlShareReplayDamagePercentsData(message);
    }

    protected void ControlShareReplayDamagePercentsData(SyncData.ChatMessage message)
    {
        // Damage is clamped to 0..100 before formatting, so 130 shows as 100 and -5 as 0.
        ShareReplayDamageTextSprite.text = string.Format(GlobalConstants.FormResourcesInBattleConstants.DamageFormatText, Mathf.Clamp(message.damage_percent, 0, 100));
    }

    /// <summary>
    /// The button shows only when the request can be donated to, is not ours and its online data
    /// has loaded. Until loading ends, the text reads the loading string and any positive progress
    /// fills the bar completely. After loading, 3 of 5 gives "3/5" and a 0.6 fill. Nothing donated
    /// leaves the bar empty.
    /// </summary>
    protected void SetProgressAndDonateButtonVisibility(SyncData.ChatMessage message)
    {
        var data_exists = message.OnlineLoaded();
        DonateButton.gameObject.SetActive(!message.CanDonate() || message.IsItOurs() ? false : data_exists);
        var limit_donated = message.limit_donated;
        var limit = message.limit;

        DonateProgressTextSprite.text = !data_exists ? GlobalConstants.DialogStrings.Loading :
            string.Format("{0}/{1}", limit_donated, limit);        

        if (limit_donated > 0)
        {
            ScaleSprite.fillAmount = !data_exists ? 1.0f : (float)limit_donated / (float)limit;
        }
        else
        {
            ScaleSprite.fillAmount = 0;
        }       
    }

    /// <summary>
    /// Only commanders and sergeants get a visible role label, each with its own font style.
    /// Recruits and apprentices are hidden, and any other value keeps the visibility left by
    /// ResetContent.
    /// </summary>
    private void ControlPlayerRoleStyleParameters(SquadMemberRole role)
    {
        switch (role)
        {
            case SquadMemberRole.commander:
                PlayerRoleTextSprite.FxFontStyle = CommanderRoleFontStyle;
                PlayerRoleTextSprite.gameObject.SetActive(true);
                break;

            case SquadMemberRole.sergeant:
                PlayerRoleTextSprite.FxFontStyle = SergeantRoleFontStyle;
                PlayerRoleTextSprite.gameObject.SetActive(true);
                break;

            case SquadMemberRole.recruit:
                PlayerRoleTextSprite.FxFontStyle = SergeantRoleFontStyle;
                PlayerRoleTextSprite.gameObject.SetActive(false);
                break;

            case SquadMemberRole.apprentice:
                PlayerRoleTextSprite.FxFontStyle = SergeantRoleFontStyle;
                PlayerRoleTextSprite.gameObject.SetActive(false);
                break;
        }
    }

    private void ControlSenderSquadName(SyncData.ChatMessage message)
    {
        // An empty or missing squad name hides the label.
        var nameIsEmpty = string.IsNullOrEmpty(message.sender_squad_name);
        PlayerRoleTextSprite.text = nameIsEmpty ? string.Empty : message.sender_squad_name;
        PlayerRoleTextSprite.gameObject.SetActive(!nameIsEmpty);
    }

    /// <summary>
    /// Thanks are shown only on a request that can no longer be donated to, was not sent by us and
    /// received at least one donation; returns whether the thanks are visible.
    /// </summary>
    protected virtual bool ControlThankYouWithExperienceMessage(SyncData.ChatMessage message)
    {
        if (message.CanDonate() || message.IsItOurs() || !message.DonatedAtLeastOne())
        {
            DonateMessageThankTextSprite.gameObject.SetActive(false);
            DonateMessageThankYou = string.Empty;
            return false;           
        }
        DonateMessageThankTextSprite.gameObject.SetActive(true);
        DonateMessageThankYou = GlobalConstants.FormSquadControlConstants.DonateThankYou;
        return true;
    }

    #endregion

    private void StopFadeoutAnimationAndRestore()
    {
        // Rows without a fade animation have nothing to stop or restore.
        if (FadeoutAnimation == null) return;

        if (FadeoutAnimation.Running)
        {
            FadeoutAnimation.StopAnimation();
        }

        // Restore runs even when the animation has already finished; _needRestore makes a second
        // call a no-op.
        RestoreAfterFadeout();
    }

    /// <summary>
    /// Ignored while a fade is already running. A LayoutElement pinned to the row's current width
    /// and height is added to the animated object before the fade starts, and _needRestore marks
    /// that it must be removed. On completion the callback gets the message back from
    /// UserTokenObject, or null if the sender is null, and then the row is restored.
    /// </summary>
    public void PlayFadeoutAnimation(SyncData.ChatMessage msg, Action<SyncData.ChatMessage> cb)
    {
        if (FadeoutAnimation.Running) return;

        var element = FormUtility.AddComponent<LayoutElement>(FadeoutAnimation.gameObject);
        element.preferredWidth = rectTransform.rect.width;
        element.preferredHeight = rectTransform.rect.height;

        _needRestore = true;
        FadeoutAnimation.UserTokenObject = msg;
        FadeoutAnimation.StartAnimation((sender, res) =>
        {
            if (cb != null)
            {
                cb(sender == null ? null : sender.UserTokenObject as SyncData.ChatMessage);
            }

            RestoreAfterFadeout();
        });
    }

    private static void RemoveLayoutElementComponent(CounterSpriteAnimation item)
    {
        if (item == null) return;

        var component = item.gameObject.GetComponent<LayoutElement>();
        if (component != null)
        {
            // Object.Destroy removes the component at the end of the frame, not immediately.
            Destroy(component);
        }
    }

    /// <summary>
    /// True between starting a fade and the first restore; it guards RestoreAfterFadeout so the
    /// restore runs once per fade.
    /// </summary>
    private bool _needRestore;

    private void ControlTextAlignmentForRtl(bool rtl)
    {
        // Captures the prefab alignment on first use, so switching back from right-to-left
        // restores it.
        if(_initMessageTextAlignment == null)
        {
            _initMessageTextAlignment = MessageTextSprite.alignment;
        }

        MessageTextSprite.alignment = !rtl ? _initMessageTextAlignment.Value : MessageTextAlignmentForRtl;
    }

    private TextAnchor? _initMessageTextAlignment;

    private void ControlBackgroundStyle()
    {
    }

    #region Explicit animation controlling

    /// <summary>
    /// Clears the flag before the null check, so a missing animation still ends the pending
    /// restore. Then drops the message token, removes the pinned LayoutElement and calls the
    /// animation's Restore.
    /// </summary>
    public void RestoreAfterFadeout()
    {
        if (!_needRestore) return;
        _needRestore = false;
        if (FadeoutAnimation == null) return;
        FadeoutAnimation.UserTokenObject = null;
        RemoveLayoutElementComponent(FadeoutAnimation);
        FadeoutAnimation.Restore();
    }

    #endregion
}
