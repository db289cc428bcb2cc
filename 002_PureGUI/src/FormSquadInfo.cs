/*
 * Shows one squad in a form with three panels: the member list, a read-only description and a
 * description editor. Mode limits which panel may be shown. UpdateSquadInfoData fills every label
 * from a SyncData.SquadInfo, tags each member and refreshes the member scroll list. The loading
 * sprite stays up until the list reports that it has initialized. Clicks arrive as the
 * *_PureMessage handlers and are passed outward through the public callback fields. The edit
 * handlers change the local SquadType, SquadMinFame and editor badge, and the save handler writes
 * these into the held squad info before handing it on. Keyboard and scroll handlers are attached
 * in OnEnable and detached in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Object = System.Object;
using PureGUI;
using UnityEngine;

public class FormSquadInfo : PureGUI.PureForm
{
    /// <summary>
    /// Which of the three panels is visible. Only the CurrentContentType setter changes it, and
    /// that setter checks it against the current Mode.
    /// </summary>
    public enum ContentType
    {
        Members,
        Description,
        DescriptionEdit
    }

    /// <summary>
    /// Which panels the form allows. View allows Members and Description, ViewDescription allows
    /// only Description, and EditDescription allows only DescriptionEdit.
    /// </summary>
    public enum Mode
    {
        View,
        ViewDescription,
        EditDescription
    }

    /// <summary>
    /// Step applied by every minimum-fame arrow handler. MAX_FAME is the upper bound at which
    /// ChangeMinFame wraps around.
    /// </summary>
    private const int INCREMENT_STEP = 100;
    private const int MAX_FAME = 4000;

    //BadgeWidget
    public BadgeWidget BadgeView;
    public BadgeWidget BadgeDescriptionView;
    public BadgeWidget BadgeEdit;

    //CallBacks
    public Callback OnCloseCallback;
    /// <summary>
    /// Receives the uid of the member picked in the list when the Visit menu button is pressed.
    /// Every callback field here is checked for null before it is invoked, so an unset callback
    /// simply does nothing.
    /// </summary>
    public CallbackS OnVisitCallback;
    public Callback OnBackCallback;
    public CallbackSquad OnSquadInfoCallback;
    /// <summary>
    /// Both squad callbacks receive the form's held SquadInfo object itself. The save callback gets
    /// it after the edited fields have been written into it.
    /// </summary>
    public CallbackSquad OnJoinSquadCallback;
    public CallbackSquad OnSaveSquadEditChangesCallback;
    public Callback OnNotEnglishSymbolsEntered;

    //Widgets
    public PureWidget SquadInfoGroup;
    public PureWidget SquadDescriptionGroup;
    public PureWidget SquadDescriptionEditGroup;
    public PureWidget SquadInfoPlate;

    public PureLORLEBEXLabelWidget FormTitleSprite;
    public PureLORLEBEXLabelWidget MembersSpriteLable;
    public PureLORLEBEXLabelWidget RequiredFameSpriteLable;
    public PureLORLEBEXLabelWidget TypeSpriteLable;
    public PureLORLEBEXLabelWidget DescriptionSquadTypeSpriteLable;
    public PureLORLEBEXLabelWidget DescriptionRequiredFameSpriteLable;
    public PureLORLEBEXLabelWidget DescriptionSquadTypeCounter;
    public PureLORLEBEXLabelWidget DescriptionRequiredFameCounter;
    public PureLORLEBEXLabelWidget SquadDescriptionLbl;
    public PureLORLEBEXLabelWidget SquadNameSpriteCounter;
    public PureLORLEBEXLabelWidget MembersSpriteCounter;
    public PureLORLEBEXLabelWidget RequiredFameSpriteCounter;
    public PureLORLEBEXLabelWidget FameSpriteCounter;
    public PureLORLEBEXLabelWidget TypeSpriteCounter;

    public PureWidget JoinButtonGroup;
    public PureButton JoinButton;
    public PureLORLEBEXLabelWidget JoinButtonTextSprite;
    public PureButton BackButton;
    public PureLORLEBEXLabelWidget BackButtonTextSprite;
    public PureLORLEBEXLabelWidget LoadingSprite;
    public PureLORLEBEXLabelWidget EditSquadNameTextSprite;
    public PureLORLEBEXLabelWidget EditSquadNameLableTextSprite;
    /// <summary>
    /// Tagged with a filter key. OnEnable calls Filter.InitializeFilter on this form type and
    /// instance.
    /// </summary>
    [Filter("filter_squad_description")]
    public PureLORLEBEXLabelWidget EditSquadDescriptionTextWidget;
    public PureLORLEBEXLabelWidget EditSquadDescriptionLableTextSprite;
    public PureLORLEBEXLabelWidget EditSquadDescriptionPromptTextSprite;
    public PureLORLEBEXLabelWidget EditSquadBadgeLableTextSprite;
    public PureLORLEBEXLabelWidget EditSquadTypeLableTextSprite;
    public PureLORLEBEXLabelWidget EditSquadMinFameLableTextSprite;

    public exSpriteFontStyle EnabledJoinButtonStyle;
    public exSpriteFontStyle DisabledJoinButtonStyle;

    /// <summary>
    /// Gap added after each label's measured text width when ControlInfoPlateCountersPositions
    /// places the counter that follows it.
    /// </summary>
    public float OffsetBetweenInfoPlateLabelsAndCounters;
    public PureLORLEBEXLabelWidget SaveChangesButtonTextSprite;

    public PureWidget SquadDescriptionTrigger;

    public int KeyboardMaxTextWidthSquadDescription = 348;
    public Keyboard SquadKeyboard;

    /// <summary>
    /// Written only by the CurrentContentType setter, after the mode filter passes and SetupContent
    /// has run.
    /// </summary>
    private ContentType _currentContentType;
    private Mode _currentMode;

    public SquadItemWidget.WidgetUsingType SquadInfoScrollWidgetUsingType;
    public SquadItemWidget.WidgetVisualType SquadInfoScrollWidgetVisualType;

    /// <summary>
    /// Set on every member click, including a click on the current user's own entry. Read by
    /// SquadItemMenuButtonClicked_PureMessage.
    /// </summary>
    private string _selectedSquadMemberUid = String.Empty;
    List<IScrollItemData> _squadMembersScrollItemData;
    public PureScrollList SquadMembersScrollList;

    /// <summary>
    /// The last non-null data passed to UpdateSquadInfoData. The title, join, save and badge code
    /// read it, and it stays null until the first update.
    /// </summary>
    SyncData.SquadInfo _squadInfoData;

    public SquadItemWidgetMenu SquadItemMenu;
    public SquadItemWidget _selectedSquadItemWidget;

    /// <summary>
    /// Offset of the editor badge from the squad's stored badge. At 0 the stored badge is shown.
    /// UpdateSquadInfoData resets it to 0.
    /// </summary>
    private int _badgeIndex = 0;

    /// <summary>
    /// SquadType and SquadMinFame are edit buffers. They are loaded from the data, changed by the
    /// arrow handlers, and written back only on save.
    /// </summary>
    public SquadType SquadType;
    public PureLORLEBEXLabelWidget SquadTypeSprite;
    public int SquadMinFame;
    public PureLORLEBEXLabelWidget SquadMinFameSprite;

    /// <summary>
    /// The editor badge is updated only while the form is both in EditDescription mode and showing
    /// DescriptionEdit. In every other state both view badges are updated instead.
    /// </summary>
    public void UpdateBadge( SyncData.Badge badge )
    {
        if ( CurrentMode == Mode.EditDescription  &&  CurrentContentType == ContentType.DescriptionEdit )
        {
            BadgeEdit.InitWithBadge( badge );
        }
        
        else
        {
            BadgeView.InitWithBadge( badge );
            BadgeDescriptionView.InitWithBadge( badge );
        }
    }
    
    public string GetSquadName()
    {
        return EditSquadNameTextSprite.Text;
    }
    
    public string GetSquadDescription()
    {
        return EditSquadDescriptionTextWidget.Text;
    }
    
    /// <summary>
    /// The setter silently drops a value the current mode does not allow. SetupContent runs before
    /// the field is stored, so CurrentContentType still reads the old value inside it. Assigning
    /// the current value again re-runs SetupContent.
    /// </summary>
    public ContentType CurrentContentType
    {
        get
        {
            return _currentContentType;
        }

        set
        {
            if (CanChangeContentByModeFilter(value) == false)
            {
                return;
            }

            SetupContent(value);

            _currentContentType = value;
        }
    }
    
    public Mode CurrentMode
    {
        get
        {
            return _currentMode;
        }

        // The mode is stored first because the content correction below goes through
        // CanChangeContentByModeFilter, which reads CurrentMode. Example: switching to
        // ViewDescription while Members is shown stores the mode and then moves the content to
        // Description.
        set
        {
            _currentMode = value;
            CheckContentTypeByCurrentMode(_currentMode);
        }
    }
    
    /// <summary>
    /// Allow table: Members only in View, Description in View or ViewDescription, DescriptionEdit
    /// only in EditDescription. Any other combination returns false.
    /// </summary>
    bool CanChangeContentByModeFilter(ContentType newValue)
    {
        switch (newValue)
        {
            case ContentType.Members:           if (CurrentMode == Mode.View)                                   return true;    break;
            case ContentType.Description:       if (CurrentMode == Mode.View || CurrentMode == Mode.ViewDescription) return true;break;
            case ContentType.DescriptionEdit:   if (CurrentMode == Mode.EditDescription)                        return true;break;
        }

        return false;
    }

    /// <summary>
    /// Brings the shown panel in line with a newly set mode. In View only DescriptionEdit is
    /// replaced, by Members, so Members or Description stays as it was. The other two modes force
    /// their single allowed panel.
    /// </summary>
    void CheckContentTypeByCurrentMode(Mode mode)
    {
        switch (mode)
        {
            case Mode.View:
                {
                    if (CurrentContentType == ContentType.DescriptionEdit)
                    {
                        CurrentContentType = ContentType.Members;
                    }
                }
                break;
            case Mode.ViewDescription:
                {
                    if (CurrentContentType != ContentType.Description)
                    {
                        CurrentContentType = ContentType.Description;
                    }
                }
                break;
            case Mode.EditDescription:
                {
                    if (CurrentContentType != ContentType.DescriptionEdit)
                    {
                        CurrentContentType = ContentType.DescriptionEdit;
                    }
                }
                break;
        }
    }

    public List<IScrollItemData> SquadMembersScrollItemData
    {
        get
        {
            return _squadMembersScrollItemData;
        }
    }

    /// <summary>
    /// If the GUIBehaviour singleton does not exist or is not initialized yet, the method returns
    /// before base.OnEnable, and no handlers are attached. OnDisable still detaches them, which is
    /// harmless because removing an absent delegate does nothing.
    /// </summary>
    protected override void OnEnable()
    {
        if (MonoSingleton<GUIBehaviour>.isInstantinated == false)
        {
            return;
        }
        
        if (MonoSingleton<GUIBehaviour>.get.Initialized == false)
        {
            return;
        }
        
        base.OnEnable();
        
        // Localizes the labels before anything else. The counter positions computed at the end of
        // that call depend on the localized text widths.
        LocalizeLocalizableSpritesTexts();

        ControlPromptText();
        
        if (SquadItemMenu != null)
        {
            SquadItemMenu.Hide();
        }

        SquadDescriptionTrigger.Clicked += OnSquadDescriptionTriggerClicked;
        
        SquadKeyboard.BreakInput(true);
        
        SubscribeToSquadKeyboardCallbacks();
        
        SquadMembersScrollList.OnOffsetChanged += ScrollMovedHandler;
        SquadMembersScrollList.ScrollInitializedCallback += MembersInitialized;
        
        Filter.InitializeFilter(typeof(FormSquadInfo), this);
    }

    protected override void OnDisable()
    {
        // DisableScroll turns the loading sprite on, but it is turned off again at the end. The
        // net result is that the list, the info plate and the loading sprite are all hidden.
        DisableScroll();
        base.OnDisable();

        SquadDescriptionTrigger.Clicked -= OnSquadDescriptionTriggerClicked;
        
        SquadKeyboard.BreakInput(true);
        
        UnsubscribeFromSquadKeyboardCallbacks();
        
        SquadMembersScrollList.OnOffsetChanged -= ScrollMovedHandler;
        SquadMembersScrollList.ScrollInitializedCallback -= MembersInitialized;
        
        SquadInfoPlate.Active = false;
        LoadingSprite.Active = false;
    }

    /// <summary>
    /// Places each counter right after its label. For example, a label at X 10 with text width 80
    /// and an offset of 6 puts the counter at 96. UpdateTransform applies the new X.
    /// </summary>
    private void ControlInfoPlateCountersPositions()
    {
        MembersSpriteCounter.Transform.X = MembersSpriteLable.Transform.X + MembersSpriteLable.GetTextWidth() + OffsetBetweenInfoPlateLabelsAndCounters;
        MembersSpriteCounter.Transform.UpdateTransform();
        
        RequiredFameSpriteCounter.Transform.X = RequiredFameSpriteLable.Transform.X + RequiredFameSpriteLable.GetTextWidth() + OffsetBetweenInfoPlateLabelsAndCounters;
        RequiredFameSpriteCounter.Transform.UpdateTransform();

        TypeSpriteCounter.Transform.X = TypeSpriteLable.Transform.X + TypeSpriteLable.GetTextWidth() + OffsetBetweenInfoPlateLabelsAndCounters;
        TypeSpriteCounter.Transform.UpdateTransform();
    }
    
    /// <summary>
    /// Must stay the exact mirror of UnsubscribeFromSquadKeyboardCallbacks. Otherwise a handler
    /// would stay attached after the form is disabled.
    /// </summary>
    private void SubscribeToSquadKeyboardCallbacks()
    {
        SquadKeyboard.OnInputStart += OnInputStart;
        SquadKeyboard.OnInputStop += OnInputStop;
        SquadKeyboard.InputCompletedByEnterKey += OnTextCompleteByEnterKey;
        SquadKeyboard.OnNotEnglishSymbolsEntered += NotEnglishSymbolsEnteredHandler;
        SquadKeyboard.InputCompletedByBreakOrWasCanceled += OnMessageCompleteByBreakOrWasCanceled;
        SquadKeyboard.NewTargetTextWidgetWasSet += OnNewTextSpriteKeyboardTargetWasSet;
        SquadKeyboard.KeyboardOwnerTextControl += ControlChatMessageMaxSymbolsCount;
    }
    
    private void UnsubscribeFromSquadKeyboardCallbacks()
    {
        SquadKeyboard.OnInputStart -= OnInputStart;
        SquadKeyboard.OnInputStop -= OnInputStop;
        SquadKeyboard.InputCompletedByEnterKey -= OnTextCompleteByEnterKey;
        SquadKeyboard.OnNotEnglishSymbolsEntered -= NotEnglishSymbolsEnteredHandler;
        SquadKeyboard.InputCompletedByBreakOrWasCanceled -= OnMessageCompleteByBreakOrWasCanceled;
        SquadKeyboard.NewTargetTextWidgetWasSet -= OnNewTextSpriteKeyboardTargetWasSet;
        SquadKeyboard.KeyboardOwnerTextControl -= ControlChatMessageMaxSymbolsCount;
    }
   
    /// <summary>
    /// Fills the static captions, and the edit type label from the current SquadType. It ends by
    /// repositioning the counters, because their X depends on these widths.
    /// </summary>
    private void LocalizeLocalizableSpritesTexts()
    {
        MembersSpriteLable.Text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesMembers;
        RequiredFameSpriteLable.Text = GlobalConstants.FormSquadControlConstants.SquadMinFameLable;
        TypeSpriteLable.Text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesType;
        JoinButtonTextSprite.Text = GlobalConstants.FormSquadControlConstants.SquadInfoJoinButton;
        BackButtonTextSprite.Text = GlobalConstants.FormSquadControlConstants.SquadInfoBackButton;

        DescriptionSquadTypeSpriteLable.Text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesType;
        DescriptionRequiredFameSpriteLable.Text = GlobalConstants.FormSquadControlConstants.SquadMinFameLable;

        EditSquadNameLableTextSprite.Text = GlobalConstants.FormSquadControlConstants.SquadNameLable;
        EditSquadDescriptionLableTextSprite.Text = GlobalConstants.FormSquadControlConstants.SquadDescriptionLable;
        EditSquadBadgeLableTextSprite.Text = GlobalConstants.FormSquadControlConstants.BadgeLable;
        EditSquadTypeLableTextSprite.Text = GlobalConstants.FormSquadControlConstants.SquadTypeLable;
        EditSquadMinFameLableTextSprite.Text = GlobalConstants.FormSquadControlConstants.SquadMinFameLable;
        SaveChangesButtonTextSprite.Text = GlobalConstants.FormSquadControlConstants.SaveChangesButtonText;
        
        EditSquadDescriptionPromptTextSprite.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.ClickToTypeDescription;

        LoadingSprite.Text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;

        SquadTypeSprite.Text = L10N.GetLocalizedEnumTypeValueSquadType( SquadType );

        ControlInfoPlateCountersPositions();
    }
    
    /// <summary>
    /// Called when the scroll list finishes initializing. It reverses what UpdateScrollSquadMembers
    /// showed: the plate appears and the loading sprite hides. The list stays visible only if
    /// member data has ever been set.
    /// </summary>
    void MembersInitialized( System.Object obj )
    {
        SquadInfoPlate.Active = true;
        LoadingSprite.Active = false;
        SquadMembersScrollList.Active = SquadMembersScrollItemData != null;
    }
    
    /// <summary>
    /// Keyboard text filter. Only text aimed at the description editor is cut to the configured
    /// maximum. For example, with a limit of 200, a 250-character value keeps its first 200
    /// characters. Text for any other target is returned unchanged.
    /// </summary>
    private string ControlChatMessageMaxSymbolsCount(string val, PureLORLEBEXLabelWidget textTarget)
    {
        if (textTarget == EditSquadDescriptionTextWidget &&
            val.Length > ConfigConstants.squad_description_max_chars)
        {
            val = val.Substring(0, ConfigConstants.squad_description_max_chars);
        }
        
        return val;
    }
    
    /// <summary>
    /// Exactly one group is active after each case. The title is the squad name, or the default
    /// view title when no data has arrived or the name is empty.
    /// </summary>
    private void SetupContent(ContentType type)
    {
        switch (type)
        {
            case ContentType.Members:
            {
                SquadInfoGroup.Active = true;
                SquadDescriptionGroup.Active = false;
                SquadDescriptionEditGroup.Active = false;
                FormTitleSprite.Text = _squadInfoData == null || String.IsNullOrEmpty(_squadInfoData.name) ? GlobalConstants.FormSquadControlConstants.ViewSquadTitle : _squadInfoData.name;
            }
            break;
            case ContentType.Description:
            {
                SquadInfoGroup.Active = false;
                SquadDescriptionGroup.Active = true;
                SquadDescriptionEditGroup.Active = false;
                FormTitleSprite.Text = _squadInfoData == null || String.IsNullOrEmpty(_squadInfoData.name) ? GlobalConstants.FormSquadControlConstants.ViewSquadTitle : _squadInfoData.name;
            }
            break;
            case ContentType.DescriptionEdit:
            {
                SquadInfoGroup.Active = false;
                SquadDescriptionGroup.Active = false;
                SquadDescriptionEditGroup.Active = true;
                FormTitleSprite.Text = _squadInfoData == null || String.IsNullOrEmpty(_squadInfoData.name) ? GlobalConstants.FormSquadControlConstants.ViewSquadTitle : _squadInfoData.name;
            }
            break;
        }
        
        // The member menu and the highlight belong to the list, so they are cleared whenever the
        // panel changes.
        HideMenuAndUnselectLastSelectedSquadItem();
    }
    
    /// <summary>
    /// The menu is positioned from the clicked item's current position, so any scroll closes it
    /// rather than leave it floating over a different row.
    /// </summary>
    private void ScrollMovedHandler(Object obj)
    {
        HideMenuAndUnselectLastSelectedSquadItem();
    }
    
    private void HideMenuAndUnselectLastSelectedSquadItem()
    {
        SquadItemMenu.Hide();

        RemoveLastSelectedSquadItemSelection();
    }
    
    private void NotEnglishSymbolsEnteredHandler()
    {
        if (OnNotEnglishSymbolsEntered != null)
        {
            OnNotEnglishSymbolsEntered();
        }
    }
    
    private void HideAllContentTypeGroups()
    {
        SquadDescriptionEditGroup.Active = false;
        SquadDescriptionGroup.Active = false;
        SquadInfoGroup.Active = false;
    }
    
    /// <summary>
    /// Null input hides all three panels and returns, leaving the previously held data, badge index
    /// and labels untouched.
    /// </summary>
    public void UpdateSquadInfoData(SyncData.SquadInfo data)
    {
        if (data == null)
        {
            HideAllContentTypeGroups();
            return;
        }
        
        // Loading is shown only when the member panel is visible, because only then does
        // UpdateScrollSquadMembers refresh the list.
        LoadingSprite.Active = CurrentContentType == ContentType.Members;
        
        _badgeIndex = 0;
        
        _squadInfoData = data;
        
        FormTitleSprite.Text = data.name;
        
        SquadNameSpriteCounter.Text = data.name;
        EditSquadNameTextSprite.Text = data.name;
        
        // Shows members over the configured capacity. For example, 7 members with a maximum of 20
        // reads "7/20", each part formatted by ToDigitNumber.
        MembersSpriteCounter.Text = string.Format("{0}/{1}", PureTextHelper.ToDigitNumber(data.members_count), PureTextHelper.ToDigitNumber(ConfigConstants.squad_max_members));
        FameSpriteCounter.Text = PureTextHelper.ToDigitNumber(data.total_fame);
        RequiredFameSpriteCounter.Text = PureTextHelper.ToDigitNumber(data.min_fame);

        // The type arrives as an int and is cast directly to the enum. That value becomes the
        // starting point for ChangeType.
        SquadType = (SquadType)data.type;
        
        TypeSpriteCounter.Text = L10N.GetLocalizedEnumTypeValueSquadType(SquadType);
        SquadTypeSprite.Text = TypeSpriteCounter.Text;

        UpdateBadge( data.badge );

        // The description panel's counters copy the already formatted member-panel texts, so the
        // two panels show the same strings.
        DescriptionRequiredFameCounter.Text = RequiredFameSpriteCounter.Text;
        DescriptionSquadTypeCounter.Text = TypeSpriteCounter.Text;

        EditSquadDescriptionTextWidget.Text = data.description;

        SquadMinFame = data.min_fame;
        SquadMinFameSprite.Text = RequiredFameSpriteCounter.Text;

        // The description is pushed to the keyboard buffer, the view label and (above) the editor
        // widget, so all three start from the same text.
        SquadKeyboard.Message = data.description;
        SquadDescriptionLbl.Text = data.description;

        // Members are tagged before they are wrapped as scroll items, so the list sees the tags on
        // its first refresh.
        SetTypesForSquadInfoScrollWidget(data);
        
        ControlPromptText();

        // When members is null the list is hidden, and the previous _squadMembersScrollItemData is
        // kept rather than cleared.
        SquadMembersScrollList.Active = data.members != null;
        
        if (data.members != null)
        {
            // Builds a new list on each update, so the scroll list never shares the data's own
            // collection.
            _squadMembersScrollItemData = data.members.Cast<IScrollItemData>().ToList();
            UpdateScrollSquadMembers();
        }
    }

    /// <summary>
    /// Does nothing unless the member panel is shown. Otherwise it hides the plate and shows
    /// loading until MembersInitialized reverses both.
    /// </summary>
    private void UpdateScrollSquadMembers()
    {
        if (CurrentContentType != ContentType.Members)
        {
            return;
        }
        SquadInfoPlate.Active = false;
        LoadingSprite.Active = true;
        SquadMembersScrollList.Refresh(SquadMembersScrollItemData);
    }
    
    /// <summary>
    /// The "click to type" prompt is visible only while the editor text is null or empty.
    /// </summary>
    void ControlPromptText()
    {
        EditSquadDescriptionPromptTextSprite.Active = String.IsNullOrEmpty(EditSquadDescriptionTextWidget.Text);
    }
    
    /// <summary>
    /// Marks as selected only the entry whose uid matches the current user's identifier. It also
    /// gives each member a back-reference to the squad and the widget types chosen in the inspector
    /// for this form.
    /// </summary>
    private void SetTypesForSquadInfoScrollWidget(SyncData.SquadInfo data)
    {
        if (data.members == null) return;
        foreach (SyncData.SquadMember m in data.members)
        {
            m.selected = m.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier;
            m.squad = data;
            m.widget_using_type = (int) SquadInfoScrollWidgetUsingType;
            m.widget_visual_type = (int) SquadInfoScrollWidgetVisualType;
        }
    }
    
    private void RemoveLastSelectedSquadItemSelection()
    {
        if (_selectedSquadItemWidget != null)
        {
            _selectedSquadItemWidget.Selected = false;
            _selectedSquadItemWidget = null;
        }
    }
    
    /// <summary>
    /// Climbs from the clicked widget to its SquadItemWidget. Clicks outside an item, or on an item
    /// without member info, only clear the old selection.
    /// </summary>
    private void SquadItemClicked_PureMessage(object sender)
    {
        RemoveLastSelectedSquadItemSelection();

        PureTransform parT = FindParentPlayerItem(sender as PureWidget);

        if (parT == null)
        {
            return;
        }
        
        SquadItemWidget parW = parT.Widget as SquadItemWidget;
        
        if (parW == null || parW.SquadMemberInfo == null)
        {
            return;
        }
        
        _selectedSquadMemberUid = parW.SquadMemberInfo.uid;
        // The current user's own entry records its uid but gets no highlight or menu.
        if( _selectedSquadMemberUid == MonoSingleton<UserInfo>.get.uniqueIdentifier )
        {
            return;
        }
        _selectedSquadItemWidget = parW;
        _selectedSquadItemWidget.Selected = true;

        if( SquadItemMenu != null )
        {
            // The menu is centered horizontally on the item's right edge (half the menu width is
            // subtracted). Y is taken from the item's Unity transform position, negated.
            SquadItemMenu.Transform.X = parW.GetRightEdgeWithoutBorderGlobalX() - SquadItemMenu.Transform.Width/2;
            SquadItemMenu.Transform.Y = -parW.transform.position.y;
            SquadItemMenu.Transform.UpdateTransform();
            SquadItemMenu.SetupButtonsWithAutoAlignment( parW, SquadMembersScrollList, new[] {GlobalConstants.FormSquadControlConstants.Visit});
            SquadItemMenu.Show();
        }
    }
    
    /// <summary>
    /// The uid is read after the selection is cleared. Clearing resets only the widget reference,
    /// so the uid from the last member click survives.
    /// </summary>
    public void SquadItemMenuButtonClicked_PureMessage(object sender)
    {
        HideMenuAndUnselectLastSelectedSquadItem();

        if (OnVisitCallback != null)
        {
            OnVisitCallback(_selectedSquadMemberUid);
        }
    }
    
    /// <summary>
    /// Returns the nearest transform, starting with the sender's own, whose widget is a
    /// SquadItemWidget. If none is found it returns the root transform, so callers must still check
    /// the widget type.
    /// </summary>
    private static PureTransform FindParentPlayerItem(PureWidget senderAsWidget)
    {
        PureTransform retVal = senderAsWidget.Transform;
        
        if (retVal == null)
        {
            return retVal;
        }

        while (retVal.Parent != null && retVal.Widget as SquadItemWidget == null)
        {
            retVal = retVal.Parent;
        }

        return retVal;
    }
    
    public void CloseButtonClicked_PureMessage(object sender)
    {
        if (OnCloseCallback != null)
        {
            OnCloseCallback();
        }
    }
    
    /// <summary>
    /// Takes effect only in View or ViewDescription mode. In EditDescription the filter drops it.
    /// </summary>
    public void InfoButtonClicked_PureMessage(object sender)
    {
        CurrentContentType = ContentType.Description;
    }
    
    public void JoinButtonClicked_PureMessage(object sender)
    {
        if (OnJoinSquadCallback != null)
        {
            OnJoinSquadCallback(_squadInfoData);
        }
    }
    
    /// <summary>
    /// Edits are written into the held object in place before the callback. The name is not copied
    /// here, and GetSquadName exposes it separately.
    /// </summary>
    public void SaveSquadEditChangesClicked_PureMessage(object sender)
    {
        _squadInfoData.description = EditSquadDescriptionTextWidget.Text;
        _squadInfoData.type = (int)SquadType;
        _squadInfoData.min_fame = SquadMinFame;
        
        if (OnSaveSquadEditChangesCallback != null)
        {
            OnSaveSquadEditChangesCallback(_squadInfoData);
        }
    }
    
    /// <summary>
    /// In either description mode, Back always leaves through the callback. In View mode it first
    /// steps from Description back to Members, and only from Members does it call the callback.
    /// </summary>
    public void BackButtonClicked_PureMessage(object sender)
    {
        if(CurrentMode == Mode.EditDescription || CurrentMode == Mode.ViewDescription)
        {
            if (OnBackCallback != null)
            {
                OnBackCallback();
            }
            return;
        }
        
        if (CurrentContentType == ContentType.Description)
        {
            CurrentContentType = ContentType.Members;
        }
        else
        {
            if (OnBackCallback != null)
            {
                OnBackCallback();
            }
        }
    }
    
    /// <summary>
    /// Both keyboard completion paths end the same way: the prompt is re-evaluated against the
    /// final text, then input is broken off.
    /// </summary>
    private void OnTextCompleteByEnterKey(string text, bool enterKeyPressedEmulation)
    {
        ControlPromptText();
        
        SquadKeyboard.BreakInput(true);
        
    }
    
    private void OnMessageCompleteByBreakOrWasCanceled(string message)
    {
        ControlPromptText();
        
        SquadKeyboard.BreakInput(true);
    }
    
    /// <summary>
    /// Unity calls this on application pause and resume. Pausing breaks input, and resuming
    /// re-evaluates the prompt.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            SquadKeyboard.BreakInput(true);
        }
        else
        {
            ControlPromptText();
        }
    }
    
    private void OnInputStart()
    {
        EditSquadDescriptionPromptTextSprite.Active = false;
    }
    
    private void OnInputStop()
    {
    }
    
    /// <summary>
    /// A second click on the active editor with the keyboard in the free state closes input instead
    /// of reopening it. Otherwise the keyboard is pointed at the editor, and input begins only if
    /// the keyboard is not already in the work state.
    /// </summary>
    private void OnSquadDescriptionTriggerClicked(object sender)
    {
        if (ControlMobileKeyboardVisibility(EditSquadDescriptionTextWidget))
        {
            return;
        }

        SetupKeyboardToNewTextWidget(EditSquadDescriptionTextWidget, KeyboardMaxTextWidthSquadDescription, SquadKeyboard.GetInputState() != State.work);
    }
    
    /// <summary>
    /// Returns true only when it handled the click by breaking input and restoring the prompt.
    /// </summary>
    private bool ControlMobileKeyboardVisibility(PureLORLEBEXLabelWidget in_lbl)
    {
        if (in_lbl == SquadKeyboard.MessageLbl && SquadKeyboard.GetInputState() == State.free)
        {
            SquadKeyboard.BreakInput(true);
            
            ControlPromptText();
            
            return true;
        }
        
        return false; 
    }
    
    private void OnNewTextSpriteKeyboardTargetWasSet(PureLORLEBEXLabelWidget in_target)
    {
        EditSquadDescriptionPromptTextSprite.Active = false;
    }
    
    /// <summary>
    /// The target is set only while the keyboard has none. If a target already exists it is kept,
    /// and input just begins when beginInput is true.
    /// </summary>
    private void SetupKeyboardToNewTextWidget(PureLORLEBEXLabelWidget in_label, int MaxTextWidth, bool beginInput = true)
    {
        EditSquadDescriptionPromptTextSprite.Active = false;
        
        if (SquadKeyboard.MessageLbl == null)
        {
            SquadKeyboard.ResetTarget(in_label, beginInput);
        }
        else
        {
            if (beginInput)
            {
                SquadKeyboard.BeginInput();
            }
        }
    }
    
    /// <summary>
    /// Moves the editor badge one step forward. Landing back on index 0 (coming from -1) advances
    /// the generator seed and shows the squad's stored badge. Any other index shows GetNextBadge.
    /// Example: from 0, this goes to 1 and asks for the next badge.
    /// </summary>
    public void NextBadgeClicked_PureMessage(object sender)
    {
        _badgeIndex++;
        if (_badgeIndex == 0)
        {
            BadgeGenerator.Instance().IncrementSeed();
            BadgeEdit.InitWithBadge(_squadInfoData.badge);
        }
        else
        {
            BadgeEdit.InitWithBadge(BadgeGenerator.Instance().GetNextBadge());
        }
    }
    
    /// <summary>
    /// Same steps as NextBadgeClicked_PureMessage, reached through the auto variant of the message.
    /// </summary>
    public void NextBadgeClickedAuto_PureMessage(object sender)
    {
        _badgeIndex++;
        if (_badgeIndex == 0)
        {
            BadgeGenerator.Instance().IncrementSeed();
            BadgeEdit.InitWithBadge(_squadInfoData.badge);
        }
        else
        {
            BadgeEdit.InitWithBadge(BadgeGenerator.Instance().GetNextBadge());
        }
    
    }
    
    /// <summary>
    /// Mirror of the next handler. Returning to 0 from 1 decrements the seed and restores the
    /// stored badge. Otherwise it shows GetPreviousBadge.
    /// </summary>
    public void PreviousBadgeClicked_PureMessage(object sender)
    {
        _badgeIndex--;
        if (_badgeIndex == 0)
        {
            BadgeGenerator.Instance().DecrementSeed();
            BadgeEdit.InitWithBadge(_squadInfoData.badge);
        }
        else
        {
            BadgeEdit.InitWithBadge(BadgeGenerator.Instance().GetPreviousBadge());
        }
    }
    
    /// <summary>
    /// Same steps as PreviousBadgeClicked_PureMessage, reached through the auto variant of the
    /// message.
    /// </summary>
    public void PreviousBadgeClickedAuto_PureMessage(object sender)
    {
        _badgeIndex--;
        if (_badgeIndex == 0)
        {
            BadgeGenerator.Instance().DecrementSeed();
            BadgeEdit.InitWithBadge(_squadInfoData.badge);
        }
        else
        {
            BadgeEdit.InitWithBadge(BadgeGenerator.Instance().GetPreviousBadge());
        }
    }

    void NextSquadTypeClicked_PureMessage()
    {
        ChangeType(1);
    }

    void PreviousSquadTypeClicked_PureMessage()
    {
        ChangeType(-1);
    }
    
    /// <summary>
    /// Steps through the enum names with wraparound. With three names: index 2 +1 gives 0, index 0
    /// -1 gives the last index 2, and index 1 -1 gives 0. If the current value has no matching
    /// name, nothing changes. Only the edit label is updated.
    /// </summary>
    void ChangeType(int direction)
    {
        string[] names = Enum.GetNames(typeof(SquadType));
        
        for (int i = 0; i < names.Length; i++)
        {
            if (SquadType.ToString() == names[i])
            {
                i = direction > 0 || i > 0 ? (i + direction) % names.Length : names.Length - 1;
                SquadType = (SquadType)Enum.Parse(typeof(SquadType), names[i]);
                SquadTypeSprite.Text = L10N.GetLocalizedEnumTypeValueSquadType(SquadType);
                break;
            }
        }
    }
    
    void NextFamePointsClicked_PureMessage()
    {
        ChangeMinFame(INCREMENT_STEP);
    }
    
    void PreviousFamePointsClicked_PureMessage()
    {
        ChangeMinFame(-INCREMENT_STEP);
    }
    
    void NextFamePointsClickedAuto_PureMessage()
    {
        ChangeMinFame(INCREMENT_STEP);
    }
    
    void PreviousFamePointsClickedAuto_PureMessage()
    {
        ChangeMinFame(-INCREMENT_STEP);
    }
    
    /// <summary>
    /// Clamps first, and wraps only when the value was already at a bound. Examples: 3950 +100
    /// gives 4000, then another +100 gives 0. 0 -100 gives 4000. 50 -100 gives 0. Only the edit
    /// label shows the new value.
    /// </summary>
    void ChangeMinFame(int change)
    {
        bool wasMax = SquadMinFame == MAX_FAME;
        bool wasMin = SquadMinFame == 0;

        SquadMinFame = Mathf.Clamp(SquadMinFame + change, 0, MAX_FAME);

        if (SquadMinFame == MAX_FAME && wasMax)
        {
            SquadMinFame = 0;
        }
        else if (SquadMinFame == 0 && wasMin)
        {
            SquadMinFame = MAX_FAME;
        }

        SquadMinFameSprite.Text = PureTextHelper.ToDigitNumber(SquadMinFame);
    }

    /// <summary>
    /// Changes the button's enabled state and its font style together, so the caption matches the
    /// state.
    /// </summary>
    public void SetJoinButtonEnabled(bool enabled)
    {
        JoinButton.Enabled = enabled;
        JoinButtonTextSprite.FontStyle = enabled ? EnabledJoinButtonStyle : DisabledJoinButtonStyle;
    }

    /// <summary>
    /// Hides the list and shows loading. MembersInitialized reverses this once the list reports it
    /// has initialized.
    /// </summary>
    public void DisableScroll()
    {
        LoadingSprite.Active = true;
        SquadMembersScrollList.Active = false;
    }
}
