/*
 * Shows one squad as a form: an info plate with counters and a badge, a scrolling member list, a
 * popup action menu and a chat with an on-screen keyboard. The form does not act on squad data
 * itself; it reports user choices through its public callback fields. UpdateSquadInfoData drives
 * the squad view: it stores the squad, fills the plate, turns members into scroll items (inserting
 * a header before the first member of type 3), stamps widget types on them and refreshes the list.
 * A member-row click records that member's uid and name in shared fields, which the menu button
 * handler later passes to callbacks. Chat messages can be faded out by a chain of jobs that swap a
 * message widget for a screenshot sprite, then animate and release that sprite.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;   
using PureGUI;
using static SyncData;

/// <summary>
/// Clicks reach the rest of the game through the public callback fields; each handler checks its
/// field for null first, so an unset field turns that action into a no-op.
/// </summary>
public class FormSquadControl : PureForm
{


     /// <summary>
     /// Accept and reject receive the uid and name stored by the most recent member-row click, not
     /// values read from the menu itself.
     /// </summary>
     public CallbackSS OnAcceptMenuCallback;
     public CallbackSS OnRejectMenuCallback;
     public Callback   OnCloseCallback;
     public CallbackS  OnVisitCallback;

     /// <summary>
     /// Role-change and kick callbacks also get the uid and name from _selectedSquadMemberUid and
     /// _selectedSquadMemberName.
     /// </summary>
     public CallbackSS OnPromoteToCommanderCallback;
     public CallbackSS OnPromoteToSergeantCallback;
     public CallbackSS OnDemoteToRecruitCallback;
     public CallbackSS OnKickCallback;

     /// <summary>
     /// Called with the typed text from the send button or from Enter; both paths skip the call
     /// when the text is empty.
     /// </summary>
     public CallbackS  OnSendMessageCallback;
     public Callback   OnAcceptAllClicked;
     public Callback   OnRejectAllClicked;
     
     /// <summary>
     /// These get the ChatMessage of the widget that encloses the clicked button; the value comes
     /// from an 'as' cast, so it is null when that widget's item is not a ChatMessage.
     /// </summary>
     public CallbackCM OnAcceptChatMessageClicked;
     public CallbackCM OnRejectChatMessageClicked;
     public CallbackCM OnDonateChatMessageClicked;
     /// <summary>
     /// Squad callbacks receive _squadInfoData, whatever the last UpdateSquadInfoData call stored,
     /// which may be null.
     /// </summary>
     public CallbackSquad OnSquadInfoCallback;
     public CallbackSquad OnLeaveSquadCallback;
     public CallbackSquad OnSquadRequestCallback;

     [SerializeField]
     public PureGUI.PureWidget SquadInfoWidget;
     [SerializeField]
     public PureGUI.PureWidget SquadInfoPlate;	
     [SerializeField]
     public PureGUI.PureLORLEBEXLabelWidget FormTitleSprite;
     [SerializeField]
     public PureGUI.PureLORLEBEXLabelWidget SquadInfoTitlesMembersSprite;
     [SerializeField]
     public PureGUI.PureLORLEBEXLabelWidget SquadInfoTitlesRequiredFameSprite;
     [SerializeField]
     public PureGUI.PureLORLEBEXLabelWidget SquadInfoTitlesTypeSprite;
     [SerializeField]
     public PureGUI.PureLORLEBEXLabelWidget SquadInfoCountersMembersSprite;
     [SerializeField]
     public PureGUI.PureLORLEBEXLabelWidget SquadInfoCountersRequiredFameSprite;
     [SerializeField]
     public PureGUI.PureLORLEBEXLabelWidget SquadInfoCountersFameSprite;
     [SerializeField]
     public PureGUI.PureLORLEBEXLabelWidget SquadInfoCountersTypeSprite;

    [SerializeField]
    public PureGUI.PureWidget SquadInfoRequestButtonGroup;
    [SerializeField]
    public PureGUI.PureButton SquadInfoRequestButton;
    [SerializeField]
    public PureGUI.PureLORLEBEXLabelWidget SquadInfoRequestButtonSprite;
    [SerializeField]
    public PureGUI.PureLORLEBEXLabelWidget SquadInfoReinforcementLabelSprite;
    /// <summary>
    /// Written on every member-row click, including a click on the user's own row, where no menu
    /// opens; they keep the last clicked member until the next click.
    /// </summary>
    private string _selectedSquadMemberUid = string.Empty;
    private string _selectedSquadMemberName = string.Empty;
    [SerializeField]
    public PureGUI.PureButton ApplicantsCounterButton;
    [SerializeField]
    public PureGUI.PureLORLEBEXLabelWidget ApplicantsCounterButtonText;

    
    [SerializeField]
    public PureGUI.PureLORLEBEXLabelWidget ChatPromptTextSprite;
    [SerializeField]
    public PureGUI.PureWidget ChatGroup;
    [SerializeField]
    public PureGUI.PureLORLEBEXLabelWidget LoadingSprite;
    [SerializeField]
    public PureGUI.PureLORLEBEXLabelWidget LoadingMessagesHistorySprite;
    [SerializeField]
    public PureGUI.PureWidget InputTriggerSprite;


    [SerializeField]
    public SquadItemWidgetMenu SquadItemMenu;
    [SerializeField]
    public Keyboard ChatKeyboard;
        
    [SerializeField]
    public IconValueCostCounter ButtonIconValueCostCounter;
    [SerializeField]
    public PureLORLEBEXLabelWidget ReinforcementTimeCounterText;


    
    /// <summary>
    /// Marked for Filter.InitializeFilter, which OnEnable calls with this form instance.
    /// </summary>
    [Filter("filter_chat_message")]
    [SerializeField]
    public PureGUI.PureLORLEBEXLabelWidget MessageTextSprite;


	/// <summary>
	/// Member scroll items plus an optional header item. It is null after
	/// ShowLoadingMessageAndHideContent or when null members were passed, and
	/// UpdateScrollSquadMembers then leaves the list hidden.
	/// </summary>
	private List <PureGUI.IScrollItemData> _squadMembersScrollItemData;
    public List <PureGUI.IScrollItemData> SquadMembersScrollItemData{get{return _squadMembersScrollItemData;}}
    /// <summary>
    /// Written into every member by SetTypesForSquadInfoScrollWidget before each refresh; the
    /// visual type is also given to the inserted header item.
    /// </summary>
    public SquadItemWidget.WidgetUsingType SquadInfoScrollWidgetUsingType;
    public SquadItemWidget.WidgetVisualType SquadInfoScrollWidgetVisualType;
    [SerializeField]
    public PureGUI.PureScrollList SquadMembersScrollList;
    public exSpriteFontStyle GreenButtonFontStyle;    
    public exSpriteFontStyle LightGrayButtonFontStyle;    
    /// <summary>
    /// Gap added after each title's text width when placing its counter.
    /// </summary>
    public float OffsetBetweenInfoPlateLabelsAndCounters;
    private SyncData.SquadInfo _squadInfoData;

    /// <summary>
    /// Guard flags so that each one-shot scroll-initialized handler is attached at most once until
    /// it fires or is removed.
    /// </summary>
    private bool _subscribedToSquadMembersScroll;
    private bool _subscribedToChatScroll;
    public PureGUI.PureScrollList ChatScrollList; 
    public BadgeWidget Badge;
    public CallbackObject ReplayClicked;
    public PureSprite ChatMessageWidgetPrefab;
    
    /// <summary>
    /// Screenshot settings for the chat fade-out. The scale factor is passed to the render, and the
    /// sprite is resized by its inverse. The shader and _Alpha value are applied to the screenshot
    /// material. The layer name and depth are used when the screenshot is placed over a widget.
    /// </summary>
    public float ScreenshotScaleFactor;
    public Shader ScreenshotShader;
    public float ScreenshotShaderAlphaValue;   
    public string ScreenshotLayerName;
    public int ScreenshotDepth;

    /// <summary>
    /// A single screenshot sprite is reused for every fade. It is created from
    /// ChatMessageWidgetPrefab on first use and is later unparented and deactivated, not destroyed.
    /// </summary>
    private PureSprite _screenshot;
    /// <summary>
    /// The current fade-out job; while it runs, later fade requests are added to it as child jobs
    /// instead of starting a second job.
    /// </summary>
    private Job _fadeoutJob;
    public CallbackChatMsg FadeoutCompleted;
    private ChatMessageFadeout _fadeoutAnimationComponent;
    /// <summary>
    /// Kept so the handler can be removed from RestoreAfterLostDevice later.
    /// </summary>
    private Action _lostDeviceHandler;

    /// <summary>
    /// Returns before base.OnEnable when the GUIBehaviour singleton is missing or not initialized,
    /// so in that case no subscriptions, localization or filter setup happen on this enable.
    /// </summary>
    protected override void OnEnable()
    {
        if (!MonoSingleton<GUIBehaviour>.isInstantinated)
            return;
        if (!MonoSingleton<GUIBehaviour>.get.Initialized)
            return;
        base.OnEnable();
        InputTriggerSprite.Clicked += OnIputFieldClicked;
        SquadMembersScrollList.OnOffsetChanged += ScrollMovedHandler; 
        
        // Localization must come first: ControlInfoPlateCountersPositions, called at its end,
        // measures the newly set title widths.
        LocalizeLocalizableSpritesTexts();
        // Ends any keyboard input left over from before and shows the prompt only if the message
        // label is empty.
        StopChatKeyboardInputAndControlPromptText();
        SubscribeToChatKeyboardCallbacks();
        if (SquadItemMenu != null)
            SquadItemMenu.Hide();
        Filter.InitializeFilter(typeof(FormSquadControl), this);
    }

    /// <summary>
    /// Removes everything OnEnable attached, plus any one-shot scroll handlers a refresh left
    /// pending, and breaks keyboard input so it does not continue while the form is disabled.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        InputTriggerSprite.Clicked -= OnIputFieldClicked;
        SquadMembersScrollList.OnOffsetChanged -= ScrollMovedHandler; 
        UnsubscribeFromSquadMembersScroll();        
        UnsubscribeFromChatScroll();
        StopChatKeyboardInputAndControlPromptText();
        UnsubscribeFormChatKeyboardCallbacks();
    }

    /// <summary>
    /// The flag stops the same handler from being added twice; removing it (in MembersInitialized)
    /// detaches a single instance.
    /// </summary>
    private void SubscribeToSquadMembersScroll()
    {
        if (_subscribedToSquadMembersScroll)
            return;      
        SquadMembersScrollList.ScrollInitializedCallback += MembersInitialized;        
        _subscribedToSquadMembersScroll = true;        
    }

    /// <summary>
    /// The flag is reset in every case; removing a C# event handler that is not attached has no
    /// effect, so this can run at any time.
    /// </summary>
    private void UnsubscribeFromSquadMembersScroll()
    {
        SquadMembersScrollList.ScrollInitializedCallback -= MembersInitialized;
        _subscribedToSquadMembersScroll = false;
    }

    /// <summary>
    /// Same one-shot guard pattern as the member scroll, for the chat list.
    /// </summary>
    private void SubscribeToChatScroll()
    {
        if (_subscribedToChatScroll)
            return;        
        ChatScrollList.ScrollInitializedCallback += ChatScrollListInitialized;
        _subscribedToChatScroll = true;
    }

    private void UnsubscribeFromChatScroll()
    {
        ChatScrollList.ScrollInitializedCallback -= ChatScrollListInitialized;
        _subscribedToChatScroll = false;
    }

     
    /// <summary>
    /// A null value returns before anything changes. Empty buttonText falls back to the default
    /// request label, and the font style follows buttonEnable (green or light gray). showIcon
    /// chooses between the plain label and the cost counter: the counter is cleared and hidden when
    /// unused and the label is hidden when the counter shows, so the two are never visible
    /// together.
    /// </summary>
    public void SetupRequestCostValue(CostValueType value, bool showIcon, string buttonText = "", bool buttonEnable = true, float iconSizeMultiplicationCoef = 1f)
    {   
        if (value == null)
            return;
        SquadInfoRequestButton.Enabled = buttonEnable;
        SquadInfoRequestButtonSprite.Text = string.IsNullOrEmpty(buttonText)?GlobalConstants.FormSquadControlConstants.SquadRequestButton:buttonText;
        SquadInfoRequestButtonSprite.FontStyle = buttonEnable? GreenButtonFontStyle:LightGrayButtonFontStyle;
        if (!showIcon)
        {
            ButtonIconValueCostCounter.Clear();
            ButtonIconValueCostCounter.Hide();
            SquadInfoRequestButtonSprite.Active = true;
        }  
        else        
        {
            SquadInfoRequestButtonSprite.Active = false;               
            ButtonIconValueCostCounter.Setup(value, null, iconSizeMultiplicationCoef);
            ButtonIconValueCostCounter.Show();
        }      
    }

    /// <summary>
    /// Enter sends the message. Normal completion and break or cancel both go to OnMessageComplete,
    /// which only ends input without sending. KeyboardOwnerTextControl lets the form cap the text
    /// length.
    /// </summary>
    private void SubscribeToChatKeyboardCallbacks()
    {
        ChatKeyboard.OnInputStart += OnInputStart;
        ChatKeyboard.OnInputStop  += OnInputStop;
        ChatKeyboard.InputCompletedByEnterKey += OnMessageCompleteByEnter;
        ChatKeyboard.InputCompleted += OnMessageComplete;
        ChatKeyboard.InputCompletedByBreakOrWasCanceled += OnMessageComplete;
        ChatKeyboard.KeyboardOwnerTextControl += ControlChatMessageMaxSymbolsCount;
    }
    /// <summary>
    /// Must mirror SubscribeToChatKeyboardCallbacks exactly, or handlers would stay attached to the
    /// shared keyboard.
    /// </summary>
    private void UnsubscribeFormChatKeyboardCallbacks()
    {
        ChatKeyboard.OnInputStart -= OnInputStart;
        ChatKeyboard.OnInputStop  -= OnInputStop;
        ChatKeyboard.InputCompletedByEnterKey -= OnMessageCompleteByEnter;
        ChatKeyboard.InputCompleted -= OnMessageComplete;
        ChatKeyboard.InputCompletedByBreakOrWasCanceled -= OnMessageComplete;
        ChatKeyboard.KeyboardOwnerTextControl -= ControlChatMessageMaxSymbolsCount;
    }
     
    /// <summary>
    /// Detaches the keyboard from the message label by passing a null target, then shows the prompt
    /// only if no text remains.
    /// </summary>
    public void ChatKeyboardLeaveTarget()
    {
        ChatKeyboard.ResetTarget(null, true);
        ChatPromptTextSprite.Active = string.IsNullOrEmpty(MessageTextSprite.Text);
    }
    private void LocalizeLocalizableSpritesTexts()
    {
        SquadInfoTitlesMembersSprite.Text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesMembers;
        SquadInfoTitlesRequiredFameSprite.Text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesRequiredFame;
        SquadInfoTitlesTypeSprite.Text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesType;
        SquadInfoRequestButtonSprite.Text = GlobalConstants.FormSquadControlConstants.SquadRequestButton;
        SquadInfoReinforcementLabelSprite.Text = GlobalConstants.FormSquadControlConstants.Reinforcement;

        ApplicantsCounterButtonText.Text = GlobalConstants.FormSquadControlConstants.NewApplicantsCounterButtonText;
        ChatPromptTextSprite.Text = GlobalConstants.FormSquadControlConstants.ClickToTypeMessage;
        LoadingSprite.Text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;        
        ControlInfoPlateCountersPositions();
    }
    /// <summary>
    /// Each counter is placed right after its title: X = title X + title text width + offset. For
    /// example, a title at X 10 with text width 80 and an offset of 6 puts its counter at 96.
    /// UpdateTransform applies each new X.
    /// </summary>
    private void ControlInfoPlateCountersPositions()
    {
        SquadInfoCountersMembersSprite.Transform.X = SquadInfoTitlesMembersSprite.Transform.X + SquadInfoTitlesMembersSprite.GetTextWidth() + OffsetBetweenInfoPlateLabelsAndCounters;
        SquadInfoCountersMembersSprite.Transform.UpdateTransform();
        SquadInfoCountersRequiredFameSprite.Transform.X = SquadInfoTitlesRequiredFameSprite.Transform.X + SquadInfoTitlesRequiredFameSprite.GetTextWidth() + OffsetBetweenInfoPlateLabelsAndCounters;
        SquadInfoCountersRequiredFameSprite.Transform.UpdateTransform();
        SquadInfoCountersTypeSprite.Transform.X = SquadInfoTitlesTypeSprite.Transform.X + SquadInfoTitlesTypeSprite.GetTextWidth() + OffsetBetweenInfoPlateLabelsAndCounters;
        SquadInfoCountersTypeSprite.Transform.UpdateTransform();
    }

    /// <summary>
    /// One-shot: the first initialization after a refresh reveals the info plate and removes the
    /// subscription, so later re-initializations do not change the loading state.
    /// </summary>
    private void MembersInitialized(object obj)
    {
        HideLoadingMessageAndShowContent();
        UnsubscribeFromSquadMembersScroll();        
    }

    /// <summary>
    /// One-shot counterpart for the chat: the first initialization after a refresh shows the chat
    /// group.
    /// </summary>
    private void ChatScrollListInitialized(object obj)
    {
        HideLoadingMessagesHistoryAndShowChatScroll();
        UnsubscribeFromChatScroll();
    }
    
    private void ControlPromptText()
    {
        ChatPromptTextSprite.Active = (string.IsNullOrEmpty(MessageTextSprite.Text) && ChatKeyboard.GetInputState() == State.dontwork);
    }

    /// <summary>
    /// Runs as the keyboard's text control and cuts text to ConfigConstants.chat_message_max_chars.
    /// With a limit of 5, "abcdefg" becomes "abcde"; shorter text passes through unchanged.
    /// textTarget is not read.
    /// </summary>
    private string ControlChatMessageMaxSymbolsCount(string val, PureGUI.PureLORLEBEXLabelWidget textTarget)
    {        
        if (val.Length>ConfigConstants.chat_message_max_chars)
        {
            val = val.Substring(0, ConfigConstants.chat_message_max_chars);
        }
        return val;
    }
    
    
    /// <summary>
    /// Acts as a toggle. If input is running, the click breaks it and brings the prompt back for
    /// empty text. Otherwise it binds the keyboard to the message label if unbound, starts input
    /// and hides the prompt.
    /// </summary>
    private void OnIputFieldClicked(object sender)
    {
        SquadItemMenu.Hide();

        if (ChatKeyboard.GetInputState()==State.work)
        {
            ChatKeyboard.BreakInput(false);
            if (string.IsNullOrEmpty(MessageTextSprite.Text))
                ChatPromptTextSprite.Active = true;
            return;
        }
        ControlKeyboardTarget();
        ChatKeyboard.BeginInput();
        ChatPromptTextSprite.Active = false;
    }

    /// <summary>
    /// Binds the keyboard to MessageTextSprite only when it has no label, so an existing target is
    /// kept.
    /// </summary>
    private void ControlKeyboardTarget()
    {
        if (ChatKeyboard.MessageLbl == null)
        {
            ChatKeyboard.ResetTarget(MessageTextSprite, true);
        }
    }
    
    
    /// <summary>
    /// The list is deactivated first, so null or empty messages leave it hidden. Otherwise the
    /// one-shot init handler is attached before Refresh, so the chat group appears once the scroll
    /// finishes initializing.
    /// </summary>
    public void UpdateChatScrollList(List <SyncData.ChatMessage> messages)
    {
        ChatScrollList.Active = false;
        if (messages == null || messages.Count == 0)
            return;
        SubscribeToChatScroll();
        ChatScrollList.Active = true;        
        ChatScrollList.Refresh(messages.Cast<PureGUI.IScrollItemData>().ToList());
    }
    
    /// <summary>
    /// Stamps widget types on _squadInfoData.members before refreshing. The scroll items are the
    /// same member objects, because Linq Cast on reference types does not copy them, so the stamps
    /// reach the list; the inserted header already carries its own types.
    /// </summary>
    public void UpdateScrollSquadMembers()
    {
        SquadMembersScrollList.Active = false;
        if (SquadMembersScrollItemData == null || SquadMembersScrollItemData.Count == 0)
            return;
        SetTypesForSquadInfoScrollWidget(_squadInfoData);
        SubscribeToSquadMembersScroll();
        SquadMembersScrollList.Active = true;        
        SquadMembersScrollList.Refresh(SquadMembersScrollItemData);
    }

    /// <summary>
    /// Any scroll of the member list hides the popup menu, whose position was computed from a row's
    /// position.
    /// </summary>
    private void ScrollMovedHandler(object obj)
    {
        SquadItemMenu.Hide();
    }

    /// <summary>
    /// Order: store the data, fill the plate and title, rebuild items, stop input, refresh the
    /// list. Null data skips the rebuild, so _squadMembersScrollItemData keeps whatever it held
    /// before.
    /// </summary>
    public void UpdateSquadInfoData(SyncData.SquadInfo data)
    {   
        _squadInfoData = data;        
        SetupSquadInfoPlateDataAndFormTitle(data);
        if (data != null)
            UpdateScrollMembersData(data.members);
        StopChatKeyboardInputAndControlPromptText();        
        UpdateScrollSquadMembers();
    }	

    /// <summary>
    /// Null members clear the items. Otherwise the members become scroll items, and an applications
    /// header may be inserted.
    /// </summary>
    public void UpdateScrollMembersData(SyncData.SquadMember[] members)
    {
        if (members==null)
        {
            _squadMembersScrollItemData = null;
            return;
        }
        _squadMembersScrollItemData = members.Cast<PureGUI.IScrollItemData>().ToList();  
        ControlApplicantsMembers(members); 
    }

    /// <summary>
    /// With null data, the title shows the generic squad-information text and every counter is
    /// blanked. Otherwise members show as count/max; for example 12 members and a maximum of 30
    /// give "12/30" after ToDigitNumber formatting. The badge is updated only when data is present.
    /// </summary>
    private void SetupSquadInfoPlateDataAndFormTitle(SyncData.SquadInfo data)
    {
        bool notData = (data == null);
        FormTitleSprite.Text = notData?GlobalConstants.FormSearchJoinCreateSquadConstants.SquadInformation:data.name;
        SquadInfoCountersMembersSprite.Text = notData ?"":string.Format ("{0}/{1}", PureTextHelper.ToDigitNumber (data.members_count), PureTextHelper.ToDigitNumber (ConfigConstants.squad_max_members));
        SquadInfoCountersFameSprite.Text = notData?"":PureTextHelper.ToDigitNumber(data.total_fame);
        SquadInfoCountersRequiredFameSprite.Text = notData? "":PureTextHelper.ToDigitNumber(data.min_fame);
        SquadInfoCountersTypeSprite.Text = notData?"":L10N.GetLocalizedEnumTypeValueSquadType((SquadType)data.type);
        if (!notData)
            UpdateBadge(data.badge);
    }

    /// <summary>
    /// The applicants counter button is hidden on every call. For a non-empty list, the first item
    /// whose member type equals 3 gets a HEADER item inserted before it with the applications
    /// header text; with no such member, no header is added. Casting every item to SquadMember
    /// holds here because the list was just built from members alone.
    /// </summary>
    private void ControlApplicantsMembers(SyncData.SquadMember[] members)
    {   
        ApplicantsCounterButton.Active =  false;
        if (members.Length <= 0)
            return;
        int index = _squadMembersScrollItemData.FindIndex(m => (m as SyncData.SquadMember).type == 3);
        if (index!=-1)
        {
            _squadMembersScrollItemData.Insert(index, new SyncData.SquadMember() {
                widget_using_type = (int)SquadItemWidget.WidgetUsingType.HEADER,
                widget_visual_type =  (int)SquadInfoScrollWidgetVisualType,
                separator_text = GlobalConstants.FormSquadControlConstants.ApplicationsHeader});
        }
    }

    /// <summary>
    /// Used on enable, on disable and on each squad data update; the prompt reappears only when the
    /// message label is empty.
    /// </summary>
    private void StopChatKeyboardInputAndControlPromptText()
    {
        ChatKeyboard.BreakInput(true);
        ChatPromptTextSprite.Active = string.IsNullOrEmpty(MessageTextSprite.Text);
    }

    /// <summary>
    /// Links each member to its squad, applies the form's using and visual widget types, and marks
    /// the current user's own row as selected by comparing uids.
    /// </summary>
    private void SetTypesForSquadInfoScrollWidget(SyncData.SquadInfo data)
    {
        if (data == null)
            return;
        if (data.members == null)
            return;
        foreach (SyncData.SquadMember member in data.members)
        {
            member.squad = data;
            member.widget_using_type = (int)SquadInfoScrollWidgetUsingType;
            member.widget_visual_type = (int)SquadInfoScrollWidgetVisualType;
            member.selected = (member.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier);
        }
    }

    private void InfoPlateClicked_PureMessage(object sender)
    {
        SquadItemMenu.Hide();
    }


    /// <summary>
    /// Returns early when there is no squad basic info. centerItemIndex is the middle visible slot:
    /// 5 visible rows give 2 and 4 give 1. If the first type-3 member's index is greater than that,
    /// the list scrolls to index-1, which is the header inserted just before it. Otherwise,
    /// including when no such member exists and index is -1, it scrolls to the top.
    /// </summary>
    private void ApplicantsButtonClicked_PureMessage(object sender)
    {
        SquadItemMenu.Hide();
        if (ClassSingleton<LibModel>.get.OurSquadBasicInfo==null)
            return;
        int centerItemIndex = SquadMembersScrollList.VisibleItems%2!=0?SquadMembersScrollList.VisibleItems/2:SquadMembersScrollList.VisibleItems/2-1;
        int index = _squadMembersScrollItemData.FindIndex(m => (m as SyncData.SquadMember).type == 3);

        if (index>centerItemIndex)
            SquadMembersScrollList.ScrollTo(index-1, true);
        else
            SquadMembersScrollList.ScrollTo(0, true);
    }
    

    
    /// <summary>
    /// Records the clicked member first, then opens the action menu beside the row, unless the
    /// click did not come from a member row or the row is the user's own.
    /// </summary>
    private void SquadItemClicked_PureMessage (object sender)
    {
        SquadItemMenu.Hide();
        SquadItemWidget squadMemberWidget = (sender as PureWidget).FindParentWidgetItem<SquadItemWidget>();
        if (squadMemberWidget!=null)
        {
            _selectedSquadMemberUid = squadMemberWidget.SquadMemberInfo.uid;
            _selectedSquadMemberName = squadMemberWidget.SquadMemberInfo.name;                      
        }
        // squadMemberWidget is not null only when the click came from a member row; otherwise no
        // menu is shown.
        if (squadMemberWidget!=null && SquadItemMenu!=null && _selectedSquadMemberUid!=MonoSingleton<UserInfo>.get.uniqueIdentifier)
        {
            // The menu takes the row's layer. Its X is the row's right edge minus half the menu
            // width; its Y is the negated world Y of the row, the same conversion the plate menu
            // uses.
            SquadItemWidgetMenu.SetLayer(squadMemberWidget.gameObject.layer, SquadItemMenu.gameObject);
            SquadItemMenu.Transform.X = squadMemberWidget.GetRightEdgeWithoutBorderGlobalX() - SquadItemMenu.Transform.Width / 2 ;
            SquadItemMenu.Transform.Y = -squadMemberWidget.transform.position.y;
            SquadItemMenu.Transform.UpdateTransform();
            
            // Buttons depend on the viewer's role. SUPER gets accept/reject for waiting members;
            // for other members it gets promote-to-commander, then demote for commanders or
            // promote-to-sergeant for sergeants, then kick. COMMANDER gets promote-to-sergeant and
            // kick for sergeants, and accept/reject for waiting members. Other combinations add
            // nothing here.
            List <string> buttons = new List<string>();
            if (ClassSingleton<LibModel>.get.OurSquadBasicInfo!=null)
            {
                if (ClassSingleton<LibModel>.get.OurSquadBasicInfo.role==(int)SquadRole.SUPER)
                {
                   if (squadMemberWidget.SquadMemberInfo.type==(int)SquadMemberType.WAIT)
                    {
                        buttons.Add(GlobalConstants.FormSquadControlConstants.AcceptMenu);
                        buttons.Add(GlobalConstants.FormSquadControlConstants.RejectMenu);
                    }
                    else
                    {
                        buttons.Add(GlobalConstants.FormSquadControlConstants.PromoteToCommander);
                        if (squadMemberWidget.SquadMemberInfo.type==(int)SquadMemberType.COMMANDER)
                            buttons.Add(GlobalConstants.FormSquadControlConstants.DemoteToRecruit);
                        else 
                        if (squadMemberWidget.SquadMemberInfo.type == (int)SquadMemberType.SERGEANT)
                            buttons.Add(GlobalConstants.FormSquadControlConstants.PromoteToSergeant);
                        buttons.Add(GlobalConstants.FormSquadControlConstants.KickFromSquad);                     
                    }                   
                } else        
                if (ClassSingleton<LibModel>.get.OurSquadBasicInfo.role==(int)SquadRole.COMMANDER)
                {
                   if (squadMemberWidget.SquadMemberInfo.type==(int)SquadMemberType.SERGEANT)
                    {
                        buttons.Add(GlobalConstants.FormSquadControlConstants.PromoteToSergeant);
                        buttons.Add(GlobalConstants.FormSquadControlConstants.KickFromSquad);
                    }
                    else
                    if (squadMemberWidget.SquadMemberInfo.type==(int)SquadMemberType.WAIT)
                    {
                       buttons.Add(GlobalConstants.FormSquadControlConstants.AcceptMenu);
                       buttons.Add(GlobalConstants.FormSquadControlConstants.RejectMenu);
                    }                    
                }
            }     
            // Visit is added for any viewer role, even when there is no squad basic info.
            buttons.Add(GlobalConstants.FormSquadControlConstants.Visit);
            SquadItemMenu.SetupButtonsWithAutoAlignment(squadMemberWidget, SquadMembersScrollList, buttons.ToArray());
            SquadItemMenu.Show();
        }
    }

    public void ChatMessageWidgetClicked_PureMessage(object sender)
    {
        SquadItemMenu.Hide();
    }

    /// <summary>
    /// Dispatches by comparing the button's content text with the label constants, so those labels
    /// must stay distinct and match the ones used to build the menus; if two were equal, the first
    /// matching branch would win. Member actions pass the uid and name from the last row click, and
    /// squad actions pass _squadInfoData.
    /// </summary>
    public void SquadItemMenuButtonClicked_PureMessage(object sender)
    {
        SquadItemMenu.Hide();
        PureButton button = sender as PureButton;
        if (button == null)
            return;
        string buttonContent = button.Content.ContentString;
        if (buttonContent == GlobalConstants.FormSquadControlConstants.Visit)
        {
            if (OnVisitCallback != null)
                OnVisitCallback(_selectedSquadMemberUid);
        }
        else if (buttonContent == GlobalConstants.FormSquadControlConstants.AcceptMenu)
        {
            if (OnAcceptMenuCallback != null)
                OnAcceptMenuCallback(_selectedSquadMemberUid, _selectedSquadMemberName);
        }
        else if (buttonContent == GlobalConstants.FormSquadControlConstants.RejectMenu)
        {
            if (OnRejectMenuCallback != null)
                OnRejectMenuCallback(_selectedSquadMemberUid, _selectedSquadMemberName);
        }              
        else if (buttonContent == GlobalConstants.FormSquadControlConstants.PromoteToCommander)
        {
            if (OnPromoteToCommanderCallback != null)
                OnPromoteToCommanderCallback(_selectedSquadMemberUid, _selectedSquadMemberName);
        }
        else if (buttonContent == GlobalConstants.FormSquadControlConstants.PromoteToSergeant)
        {
            if (OnPromoteToSergeantCallback != null)
                OnPromoteToSergeantCallback(_selectedSquadMemberUid, _selectedSquadMemberName);
        }
        else if (buttonContent == GlobalConstants.FormSquadControlConstants.DemoteToRecruit)
        {
            if (OnDemoteToRecruitCallback != null)
                OnDemoteToRecruitCallback(_selectedSquadMemberUid, _selectedSquadMemberName);
        }
        else if (buttonContent == GlobalConstants.FormSquadControlConstants.KickFromSquad)
        {
            if (OnKickCallback != null)
                OnKickCallback(_selectedSquadMemberUid, _selectedSquadMemberName);
        }  
        else if (buttonContent == GlobalConstants.FormSquadControlConstants.SquadInfoViewInfo)
        {
            if (OnSquadInfoCallback != null)
                OnSquadInfoCallback(_squadInfoData);
        }
        else if (buttonContent == GlobalConstants.FormSquadControlConstants.SquadInfoLeaveButton)
        {
            // Leaving breaks keyboard input before the callback runs.
            ChatKeyboard.BreakInput(true);    
            if (OnLeaveSquadCallback != null)
                OnLeaveSquadCallback(_squadInfoData);
        }
    }

    public void CloseButtonClicked_PureMessage (object sender)
    {
        SquadItemMenu.Hide();
        if (OnCloseCallback!=null)
            OnCloseCallback();
    }

    /// <summary>
    /// Opens the same popup menu at the plate button's position, without auto alignment. Without
    /// squad basic info the button list is empty, but the menu is still shown.
    /// </summary>
    public void SquadInfoPlateMenuButtonClicked_PureMessage (object sender)
    {
        SquadItemMenu.Hide();
        PureButton button = sender as PureButton;
        if (button==null)
            return;
        SquadItemWidgetMenu.SetLayer(button.gameObject.layer, SquadItemMenu.gameObject);		
        SquadItemMenu.Transform.X = button.transform.position.x;
        SquadItemMenu.Transform.Y = -button.transform.position.y;
        SquadItemMenu.Transform.UpdateTransform();
        List<string> buttons = new List<string>();
        if(ClassSingleton<LibModel>.get.OurSquadBasicInfo!=null)
        {   
            buttons.Add(GlobalConstants.FormSquadControlConstants.SquadInfoViewInfo);            
            buttons.Add(GlobalConstants.FormSquadControlConstants.SquadInfoLeaveButton);                          
        }                
        SquadItemMenu.SetupButtonsWithoutAutoAlignment(button, buttons.ToArray());
        SquadItemMenu.Show();
    }

    public void RequestButtonClicked_PureMessage (object sender)
    {
        SquadItemMenu.Hide();
        if (OnSquadRequestCallback!=null)
            OnSquadRequestCallback(_squadInfoData);
    }
    /// <summary>
    /// Clears the keyboard text, shows the prompt and breaks input; the send button uses it after
    /// taking a copy of the text.
    /// </summary>
    public void ClearTextAndShowPrompt()
    {
        ChatKeyboard.Message = string.Empty;
        ChatPromptTextSprite.Active = true;
        ChatKeyboard.BreakInput(true);
    }

    /// <summary>
    /// While input is running, the button simulates Enter, so the send happens in
    /// OnMessageCompleteByEnter. Otherwise the text is copied before ClearTextAndShowPrompt erases
    /// it, then passed to the send callback.
    /// </summary>
    public void SendButtonClicked_PureMessage (object sender)
    {
        SquadItemMenu.Hide();

        if (ChatKeyboard.GetInputState()==State.work)
        {
			ChatKeyboard.SimulateEnterKeyPressed();
			return;
        }
        ControlKeyboardTarget();
        
        if (!string.IsNullOrEmpty(ChatKeyboard.Message))
        {
			string chatMessage = ChatKeyboard.Message;
            ClearTextAndShowPrompt();
            if (OnSendMessageCallback != null && !string.IsNullOrEmpty(chatMessage))
                OnSendMessageCallback(chatMessage);
        }
	}

    /// <summary>
    /// Ends input and always shows the prompt; the message is sent only when it is non-empty.
    /// enterKeyPressedEmulation is not read.
    /// </summary>
    private void OnMessageCompleteByEnter(string message, bool enterKeyPressedEmulation)
    {
        ChatKeyboard.BreakInput(true);
		ChatPromptTextSprite.Active = true;
            if (OnSendMessageCallback != null && !string.IsNullOrEmpty(message))
                OnSendMessageCallback(message);
	}

    private void OnInputStart()
    {
        ChatPromptTextSprite.Active = false;
    }

    private void OnInputStop()
    {

    }

    /// <summary>
    /// Reached on normal completion and on break or cancel: input ends without sending, and the
    /// prompt shows only if the keyboard text is empty.
    /// </summary>
    private void OnMessageComplete(string message)
    {
        ChatKeyboard.BreakInput(true);
        ChatPromptTextSprite.Active = string.IsNullOrEmpty(ChatKeyboard.Message);   
    }    

    /// <summary>
    /// Unity pause message: pausing ends keyboard input, and resuming re-checks the prompt against
    /// the label text.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
		if (pause) 
        {
            ChatKeyboard.BreakInput(true);
        }
        else
        {
            ChatPromptTextSprite.Active = string.IsNullOrEmpty(MessageTextSprite.Text);   
        }		
    }

	/// <summary>
	/// Shows the loading placeholder, hides the plate and the member list, and nulls the item data
	/// so UpdateScrollSquadMembers keeps the list hidden until new members arrive.
	/// </summary>
	public void ShowLoadingMessageAndHideContent()
    {
        FormTitleSprite.Text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;
        LoadingSprite.Text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;
        LoadingSprite.Active = true;
        SquadInfoPlate.Active = false;
        SquadMembersScrollList.Active = false;
        _squadMembersScrollItemData = null;
    } 

    /// <summary>
    /// Called by MembersInitialized once the member scroll is ready; it can also be called
    /// directly.
    /// </summary>
    public void HideLoadingMessageAndShowContent()
    {
        LoadingSprite.Active = false;
        SquadInfoPlate.Active = true;  
    }

    /// <summary>
    /// Hides the chat group behind a loading label until ChatScrollListInitialized or a direct call
    /// reveals it.
    /// </summary>
    public void ShowLoadingMessagesHistoryAndHideChatScroll()
    {
        LoadingMessagesHistorySprite.Text = GlobalConstants.FormSquadControlConstants.LoadingMessagesHistory;
        LoadingMessagesHistorySprite.Active = true;
        ChatGroup.Active = false;
    }

    public void HideLoadingMessagesHistoryAndShowChatScroll()
    {
        LoadingMessagesHistorySprite.Active = false;
        ChatGroup.Active = true;
    }

    public InputString.InputType GetInputType()
    {
        return ChatKeyboard.GetInputType();
    }

    public void AcceptAllClicked_PureMessage(object sender)
    {
        SquadItemMenu.Hide();
        if (OnAcceptAllClicked!=null)
            OnAcceptAllClicked();
    }
    public void RejectAllClicked_PureMessage(object sender)
    {
        SquadItemMenu.Hide();
        if (OnRejectAllClicked != null)
            OnRejectAllClicked();
    }

    /// <summary>
    /// Each chat-message button finds its enclosing ChatMessageWidget and passes that widget's item
    /// data; a sender that is not a widget, or one outside a chat message, is ignored.
    /// </summary>
    public void AcceptChatMessageClicked_PureMessage(object sender)
    {
        SquadItemMenu.Hide();
        PureWidget menuButton = sender as PureWidget;
        if (menuButton == null)
            return;        
        ChatMessageWidget chatWidget = menuButton.FindParentWidgetItem<ChatMessageWidget>();
        if (chatWidget == null)
            return;
        if (OnAcceptChatMessageClicked != null)
            OnAcceptChatMessageClicked(chatWidget.ScrollItemData as SyncData.ChatMessage);
    }

    public void RejectChatMessageClicked_PureMessage(object sender)
    {
        SquadItemMenu.Hide();
        PureWidget menuButton = sender as PureWidget;
        if (menuButton == null)
            return;
        ChatMessageWidget chatWidget = menuButton.FindParentWidgetItem<ChatMessageWidget>();
        if (chatWidget == null)
            return;
        if (OnRejectChatMessageClicked != null)
            OnRejectChatMessageClicked(chatWidget.ScrollItemData as SyncData.ChatMessage);
    }
    public void DonateChatMessageClicked_PureMessage(object sender)
    {
        SquadItemMenu.Hide();
        PureWidget menuButton = sender as PureWidget;
        if (menuButton == null)
            return;
        ChatMessageWidget chatWidget = menuButton.FindParentWidgetItem<ChatMessageWidget>();
        if (chatWidget == null)
            return;
        if (OnDonateChatMessageClicked != null)
            OnDonateChatMessageClicked(chatWidget.ScrollItemData as SyncData.ChatMessage);
    }
    


    
    public void UpdateBadge(SyncData.Badge badge)
    {
        Badge.InitWithBadge(badge);
    }

	/// <summary>
	/// Puts text back into the keyboard, hides the prompt and stops input without sending.
	/// </summary>
	public void RestoreMessage(string message)
    {
        ChatKeyboard.Message = message;
        ChatPromptTextSprite.Active = false;
        ChatKeyboard.BreakInput(true);
    }

    public void DisableRequestsButton()
    {
        SquadInfoRequestButton.Enabled = false;
        SquadInfoRequestButtonSprite.FontStyle = LightGrayButtonFontStyle;
    }

    /// <summary>
    /// Unlike the other handlers, this does not hide the popup menu, and it passes
    /// chatWidget.ChatMessage rather than the widget's scroll item data.
    /// </summary>
    private void ReplayInSquadChatButtonClicked_PureMessage(object sender)
    {
        PureWidget menuButton = sender as PureWidget;
        if (menuButton == null)
            return;
        ChatMessageWidget chatWidget = menuButton.FindParentWidgetItem<ChatMessageWidget>();
        if (chatWidget != null && ReplayClicked!=null)
             ReplayClicked(chatWidget.ChatMessage);
    }
    /// <summary>
    /// The int.MinValue default means no time: the counter is shown with empty text. Any other
    /// value is formatted as seconds by FormUtility.
    /// </summary>
    public void ShowRequestReinforcementTimer(int value = int.MinValue)
    {
        ReinforcementTimeCounterText.Active = true;
        ReinforcementTimeCounterText.Text = value==int.MinValue?string.Empty: FormUtility.FormatSecondsTwoMaxNoZeros(value, false, true);
    }
    public void HideRequestReinforcementTimer()
    {
        ReinforcementTimeCounterText.Active = false;
        ReinforcementTimeCounterText.Text = string.Empty;
    }

    /// <summary>
    /// Resets both lists to their start position and base item.
    /// </summary>
    public void ResetScrollsPositions()
    {
        SquadMembersScrollList.ResetScrollPosAndBaseItem();
        ChatScrollList.ResetScrollPosAndBaseItem();
    }

    /// <summary>
    /// With no running job, a new job waits fadeoutDelayInSeconds and then fades the message; only
    /// this new job gets the completion handler. While a job runs, the message is added as a child
    /// job with zero delay.
    /// </summary>
    public void FadeoutChatMessage(SyncData.ChatMessage msg, float fadeoutDelayInSeconds)
    {
        if (_fadeoutJob == null || !_fadeoutJob.running)
        {
            _fadeoutJob = new Job(DelayMakeScreenshotAndFadeoutIt(fadeoutDelayInSeconds, msg));
            _fadeoutJob.jobComplete += OnFadeoutJobCompleted;
        }
        else
           _fadeoutJob.createAndAddChildJob(DelayMakeScreenshotAndFadeoutIt(0, msg));               
    }

    private void OnFadeoutCompleted(SyncData.ChatMessage msg)
    {
        if (FadeoutCompleted != null)
            FadeoutCompleted(msg);
    }

    /// <summary>
    /// Runs whether the job finished or was killed; either way the shared fade state is released.
    /// </summary>
    private void OnFadeoutJobCompleted(bool killed)
    {
        ReleaseFadeoutJob();
    }

    /// <summary>
    /// Resets the screenshot, drops the lost-device handler and stops the animation even when no
    /// job exists, then kills the job and detaches its completion handler.
    /// </summary>
    private void ReleaseFadeoutJob()
    {
        ResetScreeenshot();
        UnsubscribeFromLostDevice();
        KillScreenshotFadeoutAnimation();

        if (_fadeoutJob == null)
            return;
        _fadeoutJob.kill();
        _fadeoutJob.jobComplete -= OnFadeoutJobCompleted;
    }

    /// <summary>
    /// The wait uses Time.realtimeSinceStartup, polled every frame, so it is not affected by time
    /// scale. If the message no longer has a widget in use in the chat scroll, the fade completes
    /// at once with no screenshot.
    /// </summary>
    private IEnumerator DelayMakeScreenshotAndFadeoutIt(float seconds, SyncData.ChatMessage msg)
    {
        float startTime = Time.realtimeSinceStartup;

        while (Time.realtimeSinceStartup - startTime < seconds)
            yield return null;

        bool fadeoutCompleted = false;
        ChatMessageWidget chatWidget = ChatScrollList.GetUsedElementItem(msg) as ChatMessageWidget;
        if (chatWidget == null)
        {
            ResetScreeenshot();
            OnFadeoutCompleted(msg);
            yield break;
        }
        // A device restore ends the wait through the same flag and kills the animation.
        SubscribeToLostDevice(() => SetFadeoutCompletedAndKillFadeoutAnimation(ref fadeoutCompleted));
        
        Bounds bounds = chatWidget.Background.NormalState.renderer.bounds;
        // Size comes from the background widget, rounded to whole units while keeping depth; for
        // example 120.6 x 40.2 becomes 121 x 40. The centre stays at the renderer's bounds centre.
        bounds.size = new Vector3((int)(chatWidget.Background.Transform.Width + 0.5f), (int)(chatWidget.Background.Transform.Height + 0.5f), bounds.size.z);

        if (MakeTargetScreenShot(chatWidget.gameObject, bounds, ScreenshotShader, ScreenshotShaderAlphaValue))
        {
            // The screenshot covers the widget, and the real widget is hidden while the copy
            // fades.
            SetupScreenshotPosition(chatWidget);
            chatWidget.RootWidget.Active = false;           
            FadeoutScreenshot(delegate ()
            {
                // Fetched again on every animation frame because the scroll may reuse rows. If the
                // message has no widget any more, the fade ends. If a different widget now shows
                // it, that widget is hidden and the screenshot moves onto it.
                ChatMessageWidget updatedChatWidget = ChatScrollList.GetUsedElementItem(msg) as ChatMessageWidget;
                if (updatedChatWidget == null)//yes, sure this is not leak. if returns null then inner if not execute
                    SetFadeoutCompletedAndKillFadeoutAnimation(ref fadeoutCompleted);
                else if (updatedChatWidget != chatWidget)
                {
                    chatWidget = updatedChatWidget;
                    chatWidget.RootWidget.Active = false;
                    SetupScreenshotPosition(chatWidget);                    
                }
            },
            delegate()
            {
                SetFadeoutCompletedAndKillFadeoutAnimation(ref fadeoutCompleted);
            });                        
        }
        else
        {
            SetFadeoutCompletedAndKillFadeoutAnimation(ref fadeoutCompleted);
        }

        // Polled each frame until an animation callback, the lost-device handler or a failed
        // capture sets the flag; then the screenshot is reset and FadeoutCompleted is raised.
        while (!fadeoutCompleted)
        {
            yield return null;
        }
        ResetScreeenshot();
        OnFadeoutCompleted(msg);
    }

    /// <summary>
    /// Shared by every way a fade can end; the ref parameter lets the lambdas set the coroutine's
    /// local flag.
    /// </summary>
    private void SetFadeoutCompletedAndKillFadeoutAnimation(ref bool fadeoutCompleted)
    {
        fadeoutCompleted = true;
        KillScreenshotFadeoutAnimation();
    }

    /// <summary>
    /// Does nothing before any screenshot exists; otherwise it caches the ChatMessageFadeout
    /// component of the reused screenshot on the first call.
    /// </summary>
    private void KillScreenshotFadeoutAnimation()
    {
        if (_screenshot == null)
            return;
        if (_fadeoutAnimationComponent == null)
            _fadeoutAnimationComponent = _screenshot.GetComponent<ChatMessageFadeout>();
        _fadeoutAnimationComponent.KillAnimation();
    }

    private void ReleaseIfLostDevice()
    {
        KillScreenshotFadeoutAnimation(); 
        ReleaseFadeoutJob();      
    }

    /// <summary>
    /// Removes any previous handler first, so at most one handler is attached to
    /// RestoreAfterLostDevice at a time.
    /// </summary>
    private void SubscribeToLostDevice(Action lostDeviceHandler)
    {
        UnsubscribeFromLostDevice();
        _lostDeviceHandler = lostDeviceHandler;
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.RestoreAfterLostDevice += _lostDeviceHandler;
    }

    private void UnsubscribeFromLostDevice()
    {
        if (_lostDeviceHandler != null)
        {
            SubsystemMgrBase<LostDeviceCheckerMgr>.instance.RestoreAfterLostDevice -= _lostDeviceHandler;
            _lostDeviceHandler = null;
        }
    }

    /// <summary>
    /// Unparents the screenshot from the widget it covered and hides it, keeping the object for the
    /// next fade.
    /// </summary>
    private void ResetScreeenshot()
    {
        if (_screenshot != null)
        {
            _screenshot.Transform.Parent = null;
            _screenshot.Active = false;
        }
    }

    /// <summary>
    /// Creates the screenshot sprite on first use and renders the target within bounds to a texture
    /// at ScreenshotScaleFactor. The texture goes onto the sprite resized by 1/scale; a scale of 2
    /// gives a resize factor of 0.5. A given shader replaces the material's shader, and an alpha
    /// other than -1 is clamped to 0..1 and written to _Alpha. Returns false when the instantiated
    /// prefab has no PureSprite.
    /// </summary>
    private bool MakeTargetScreenShot(GameObject target, Bounds bounds, Shader screenshotShader = null, float alpha = -1, Dictionary<Renderer, KeyValuePair<Shader, float>> shadersReplacements = null)
    {
        
        if (_screenshot == null)
        {
            GameObject screenshotGO = (GameObject)Instantiate(ChatMessageWidgetPrefab.gameObject);
            _screenshot = screenshotGO.GetComponent<PureSprite>();
        }

        if (_screenshot == null)
            return false;

        _screenshot.Active = true;
        RenderedToTextureObject r = new RenderedToTextureObject();
        
        RenderTexture rt = r.GameObjectToTexturePotNone(target, bounds, ScreenshotScaleFactor, null);
        BadgeWidgetHelper.SetCustomTextureToSpriteResize(_screenshot.NormalState, rt, 1f / ScreenshotScaleFactor);
        if (screenshotShader != null)
        {
            Material sm = _screenshot.NormalState.renderer.material;
            sm.shader = screenshotShader;
            if (alpha != -1)
                sm.SetFloat("_Alpha", Mathf.Clamp01(alpha));
        }


        // Takes the target's layer for now; SetupScreenshotPosition later moves the screenshot to
        // ScreenshotLayerName.
        FormUtility.SetLayer(target.layer, _screenshot.gameObject);
        return true;
    }

    /// <summary>
    /// The first callback runs on each animation frame and the second when the animation completes.
    /// </summary>
    private void FadeoutScreenshot(Action animationFrameCallback, Action completedCallback)
    {
        _screenshot.gameObject.GetComponent<ChatMessageFadeout>().StartAnimation(animationFrameCallback, completedCallback);
    }

    /// <summary>
    /// Parents the screenshot to the widget on the screenshot layer and places it at half the
    /// background's width and height (200 x 60 gives 100, 30), at ScreenshotDepth.
    /// </summary>
    private void SetupScreenshotPosition(ChatMessageWidget chMW)
    {
        FormUtility.SetLayer(LayerMask.NameToLayer(ScreenshotLayerName), _screenshot.gameObject);
        _screenshot.Transform.Parent = chMW.Transform;
        _screenshot.Transform.X = chMW.Background.Transform.Width/2;
        _screenshot.Transform.Y = chMW.Background.Transform.Height/2;
        _screenshot.Transform.Depth = ScreenshotDepth;
        _screenshot.Transform.UpdateTransform();
    }
    
}
