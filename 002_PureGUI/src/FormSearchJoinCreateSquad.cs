/*
 * Drives a three-tab squad window (search, join, create) that shares a single on-screen keyboard
 * among four text labels. Setting CurrentSheet repositions and enables the tab buttons, shows one
 * sheet and redraws that sheet's cached squad list. Typed search text is handed out through
 * SearchSheetSearchSquadButtonClickedCallback, and results return through UpdateSearchResults or
 * UpdateFindToJoinResults, which stamp display types on each squad, cache it and refresh a scroll
 * list. The create sheet keeps a squad type, a minimum fame and a badge, and fires
 * CreateSquadClicked after copying the typed name and description into public fields. OnEnable and
 * OnDisable must stay paired, because OnEnable subscribes keyboard, scroll and trigger handlers
 * that OnDisable removes.
 */
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

/// <summary>
/// This class represents the squad search, join and create window form.
/// </summary>
[System.Serializable]
public class FormSearchJoinCreateSquad : PureForm
{
    /// <summary>
    /// Amount one click adds to or removes from NewSquadMinFame; with MAX_FAME at 4000 the
    /// reachable values from 0 are the 41 multiples of 100 up to 4000.
    /// </summary>
    private const int INCREMENT_STEP = 100;
    /// <summary>
    /// Upper bound for NewSquadMinFame; ChangeMinFame wraps from this value to 0, and from 0 back
    /// to this value.
    /// </summary>
    private const int MAX_FAME = 4000;

    #region background sheets
    /// <summary>
    /// Tabs of the window; CurrentSheet holds the one shown, and SetupSheetsButtons makes exactly
    /// one of the three sheet widgets active.
    /// </summary>
    public enum SheetType
    {
        SearchSquad, JoinSquad, CreateSquad
    }

    /// <summary>
    /// Layout of the search sheet: NoResultsYet shows the first-search group and the messages
    /// panel, ContainsSearchResults shows the results group and hides the panel.
    /// </summary>
    public enum SearchSquadSheetMode
    {
        NoResultsYet,
        ContainsSearchResults
    }

    /// <summary>
    /// Outgoing notifications; each is null-checked before it is raised, so any of them may be left
    /// unassigned.
    /// </summary>
    public Callback OnCloseCallback;
    public Callback CreateSquadSheetButtonClickedCallback;
    public Callback JoinSquadSheetButtonClickedCallback;
    public Callback SearchSquadSheetButtonClickedCallback;
    public Callback OnNotEnglishSymbolsEntered;

    /// <summary>
    /// Receives the completed search text from OnTextComplete, but only while the search sheet is
    /// current.
    /// </summary>
    public CallbackS SearchSheetSearchSquadButtonClickedCallback;
    /// <summary>
    /// Receives the SquadInfo of the squad item whose view button was clicked.
    /// </summary>
    public CallbackSquad ViewSquadClickedCallback;

    public PureWidget SearchSquadSheet;
    public PureWidget JoinSquadSheet;
    public PureWidget CreateSquadSheet;

    public PureWidget JoinSquadSheetSearchSquadContainsResultsGroup;
    /// <summary>
    /// Loading indicator of the join sheet; DisableScrolls and UpdateJoinSquadsSheetSquads turn it
    /// on, and the join list's initialized callback or an empty result turns it off.
    /// </summary>
    public PureLORLEBEXLabelWidget JoinSquadSheetLoadingSprite;

    /// <summary>
    /// These two groups are toggled against each other by SetupSearchSquadContent, so only one is
    /// active at a time.
    /// </summary>
    public PureWidget SearchSquadNoResultsYetGroup;
    public PureWidget SearchSquadContainsResultsGroup;
    
    public PureWidget SearchSquadButtonWidget;
    public PureWidget JoinSquadButtonWidget;
    public PureWidget CreateSquadButtonWidget;

    public PureLORLEBEXLabelWidget CreateSquadButtonHintText; // This text is used for Shop Price

    /// <summary>
    /// Written by UpdateCreateSquadButton, which sets both its digits and its font style.
    /// </summary>
    public PureLORLEBEXLabelWidget CreateSquadButtonCost;

    /// <summary>
    /// Chosen by UpdateCreateSquadButton: the unavailable style only when a minerals cost exceeds
    /// the user's minerals.
    /// </summary>
    public exSpriteFontStyle CreateCostAvailableStyle;
    public exSpriteFontStyle CreateCostUnavailableStyle;

    public PureButton SearchSquadButton;
    public PureButton JoinSquadButton;
    public PureButton CreateSquadButton;

    public PureLORLEBEXLabelWidget SearchSquadButtonText;
    public PureLORLEBEXLabelWidget JoinSquadButtonText;
    public PureLORLEBEXLabelWidget CreateSquadButtonText;

    public PureButton MessagePanelSearchSquadButton;
    public PureLORLEBEXLabelWidget MessagePanelAcceptText;
    public PureLORLEBEXLabelWidget MessagePanelSearchSquadText;
    public PureLORLEBEXLabelWidget SearchSheetSearchButtonText;
    public PureLORLEBEXLabelWidget SearchSheetContainsResultsSearchButtonText;

    /// <summary>
    /// Both view-squad groups are hidden by HideMenuButtonsAndUnselectLastSelectedSquadItem on
    /// every sheet switch, scroll move and view click.
    /// </summary>
    public PureWidget SearchSquadSheetViewSquadGroup;
    public PureLORLEBEXLabelWidget SearchSquadSheetViewSquadButtonText;

    public PureWidget JoinSquadSheetViewSquadGroup;
    public PureLORLEBEXLabelWidget JoinSquadSheetViewSquadButtonText;

    public PureWidget MessagesPanel;

    /// <summary>
    /// Single keyboard shared by the name, description and two search labels; ResetTarget moves it
    /// between them and ResetTarget(null, true) detaches it.
    /// </summary>
    public Keyboard SquadKeyboard;

    public PureScrollList SearchSquadsSheetScrollList;
    public PureScrollList JoinSquadsSheetScrollList;

    /// <summary>
    /// Subtracted from the Y of the active tab button after all three buttons are put back to their
    /// common base Y.
    /// </summary>
    public int SheetsActiveButtonsYOffset;

    public int KeyboardMaxTextWidthNoResultsYet = 386;
    public int KeyboardMaxTextWidthContainsSearchResults;

    // some colors
    public exSpriteFontStyle WhiteFontStyle; 
    public exSpriteFontStyle BlueFontStyle;

    /// <summary>
    /// Starts on the join sheet; only assigning through CurrentSheet applies the layout, writing
    /// this field alone changes nothing on screen.
    /// </summary>
    private SheetType _currentSheet = SheetType.JoinSquad;
    #endregion

    #region create squad sheet

    public PureLORLEBEXLabelWidget CreateSquadSheetSquadNameLableText;
    public PureLORLEBEXLabelWidget CreateSquadSheetDescriptionLableText;
    public PureLORLEBEXLabelWidget CreateSquadSheetBadgeLableText;
    public PureLORLEBEXLabelWidget CreateSquadSheetTypeLableText;
    public PureLORLEBEXLabelWidget CreateSquadSheetFamePointLableText;

    public PureLORLEBEXLabelWidget CreateSquadSheetNamePromptText;
    public PureLORLEBEXLabelWidget CreateSquadSheetDescriptionPromptText;
    public PureLORLEBEXLabelWidget SearchSquadSheetSearchPromptTextNoResultYet;
    public PureLORLEBEXLabelWidget SearchSquadSheetSearchPromptTextContainsResult;

    public PureAutoButton CreateSquadSheetNextTypeButton;
    public PureAutoButton CreateSquadSheetPreviousTypeButton;
    public PureAutoButton CreateSquadSheetNextFamePointButton;
    public PureAutoButton CreateSquadSheetPreviousFamePointButton;
    public PureButton CreateSquadSheetCreateSquadButton;
    public PureSprite CreateSquadSheetFamePointsText;
    public PureSprite CreateSquadSheetSquadTypeText;
    #endregion

    #region search sheet (when results)
    public float SquadSearchSheetViewButtonX;
    public float SquadJoinSheetViewButtonX;
    /// <summary>
    /// OnEnable picks one of these two Y values for the search loading text, depending on whether
    /// the keyboard reports mobile input.
    /// </summary>
    public float SquadSearchSheetLoadingMessageStandaloneOrWebY;
    public float SquadSearchSheetLoadingMessageMobileY;
    #endregion

    /// <summary>
    /// Set from the clicked squad item in ViewSquadButtonSquadItemWidgetClicked and passed again by
    /// ViewSquadButtonClicked; it stays null until an item has been clicked.
    /// </summary>
    private SyncData.SquadInfo _searchSquadSheetSelectedSquad;

    /// <summary>
    /// Clickable areas over the text labels; their Clicked events, subscribed in OnEnable, point
    /// the keyboard at the matching label.
    /// </summary>
    public PureWidget NewSquadNameTrigger;
    public PureWidget NewSquadDescriptionTrigger;

    public PureWidget SearchSquadNameTriggerNoResultsYet;
    public PureWidget SearchSquadNameTriggerContainsResults;

    public PureWidget CreateSquadButtonCounterGroup;

    // squad search sheet
    private SearchSquadSheetMode _searchSheetMode;
    /// <summary>
    /// Read-only view; the mode changes only inside SetupSearchSquadContent, which stores it after
    /// updating the widgets.
    /// </summary>
    public SearchSquadSheetMode SearchSheetMode { get { return _searchSheetMode; } }

    /// <summary>
    /// Cast to int and written onto every SquadInfo of a search result by
    /// SetTypesForSquadInfoScrollWidget before the list is refreshed.
    /// </summary>
    public SquadItemWidget.WidgetUsingType SquadInfoScrollWidgetUsingType;
    public SquadItemWidget.WidgetVisualType SquadInfoScrollWidgetVisualType;

    /// <summary>
    /// Same stamping for join-sheet squads, done by SetTypesForSquadRandomScrollWidget.
    /// </summary>
    public SquadItemWidget.WidgetUsingType JoinSquadScrollWidgetUsingType;
    public SquadItemWidget.WidgetVisualType JoinSquadScrollWidgetVisualType;

    /// <summary>
    /// List of squads from the server's response
    /// </summary>
    private List<IScrollItemData> _searchSquadsSheetSquadsScrollItemData;
    private List<IScrollItemData> _joinSquadsSheetSquadsScrollItemData;

    /// <summary>
    /// Cached search results; null before any search and after a search that returned nothing.
    /// </summary>
    public List<IScrollItemData> SearchSquadsSheetSquadsScrollItemData
    {
        get { return _searchSquadsSheetSquadsScrollItemData; }
    }

    /// <summary>
    /// Cached join-sheet squads; null until UpdateFindToJoinResults receives a non-empty array.
    /// </summary>
    public List<IScrollItemData> JoinSquadsSheetSquadsScrollItemData
    {
        get { return _joinSquadsSheetSquadsScrollItemData; }
    }

    // create squad sheet 
    public string NewSquadName;
    /// <summary>
    /// Filled from the description label only at the moment the create button is clicked.
    /// </summary>
    public string NewSquadDescription;
    /// <summary>
    /// Moved through the enum by ChangeType; Start sets it to open.
    /// </summary>
    public SquadType NewSquadType;
    /// <summary>
    /// Changed in steps of INCREMENT_STEP between 0 and MAX_FAME by ChangeMinFame.
    /// </summary>
    public int NewSquadMinFame;

    /// <summary>
    /// Raised after NewSquadName and NewSquadDescription are copied from their labels, so a
    /// listener can read all create-sheet values at once.
    /// </summary>
    public Callback CreateSquadClicked;

    #region filtering text

    public string SearchSquadNameNoResultsYet;

    // when we have a squad list and we want to find one more...
    public string SearchSquadNameContainsResults;

    #endregion
    
    // text filtering
    [Filter("filter_squad_name")]
    public PureLORLEBEXLabelWidget NewSquadNameSprite;
    
    /// <summary>
    /// Marked for Filter.InitializeFilter, which OnEnable calls with this form's type and instance.
    /// </summary>
    [Filter("filter_squad_description")]
    public PureLORLEBEXLabelWidget NewSquadDescriptionSprite;
    
    public PureLORLEBEXLabelWidget NewSquadTypeSprite;
    public PureLORLEBEXLabelWidget NewSquadMinFameSprite;
    
    [Filter("filter_squad_name")]
    public PureLORLEBEXLabelWidget SearchSquadNameNoResultsYetSprite;
    
    [Filter("filter_squad_name")]
    public PureLORLEBEXLabelWidget SearchSquadNameContainsResultsSprite;

    public PureLORLEBEXLabelWidget NewSquadNameInEnglishWarningSprite; // This text is used to warn player that squad name input should be in english
    /// <summary>
    /// Besides acting as a loading indicator, its text holds the message passed to
    /// UpdateSearchResults, and SetupSheetsButtons passes that text back in when the search sheet
    /// is shown again.
    /// </summary>
    public PureLORLEBEXLabelWidget SearchSquadLoadingTextSprite;

    public CallbackSquad SquadItemClickedCallback;

    /// <summary>
    /// Deselected and set to null by RemoveLastSelectedSquadItemSelection.
    /// </summary>
    public SquadItemWidget _selectedSquadItemWidget;
    /// <summary>
    /// Badge shown on the create sheet; the next and previous badge handlers and Start refill it
    /// from BadgeGenerator.
    /// </summary>
    public BadgeWidget Badge;

    #region Max input features text

    public int KeyboardMaxTextWidthNewSquadName = 348;
    public int KeyboardMaxTextWidthNewSquadDescription = 348;

    #endregion

    /// <summary>
    /// Current displayed/active sheet
    /// </summary>
    public SheetType CurrentSheet
    {
        get { return _currentSheet; }
        // The setter reapplies the whole layout even when the value is unchanged, so assigning the
        // current sheet again redraws its list and ends any keyboard input.
        set
        {
            _currentSheet = value;
            SetupSheetsButtons();
        }
    }

    /// <summary>
    /// Sentinel meaning the base Y has not been captured yet; the first SetupSheetsButtons call
    /// replaces it with the search tab button's Y, which then serves as the base for all three
    /// buttons.
    /// </summary>
    private float _sheetsButtonsInitialY = int.MinValue;

	public FormSearchJoinCreateSquad ()
	{
	}

    /// <summary>
    /// Unity calls Start after the first OnEnable, so the localized type text set in OnEnable is
    /// overwritten here once NewSquadType becomes open.
    /// </summary>
    private void Start()
    {
        // Puts the search sheet in its first-search layout with the messages panel visible.
        SetupSearchSquadContent(SearchSquadSheetMode.NoResultsYet);
        NewSquadType = SquadType.open;
        NewSquadTypeSprite.Text = L10N.GetLocalizedEnumTypeValueSquadType(NewSquadType);
        NewSquadMinFame = 0;
        NewSquadMinFameSprite.Text = NewSquadMinFame.ToString();
        // The create sheet opens with the badge generator's next badge already shown.
        Badge.InitWithBadge(BadgeGenerator.Instance().GetNextBadge());
        NewSquadMinFameSprite.Text = NewSquadMinFame.ToString();
    }

    protected override void OnEnable()
    {
        // Until the GUI singleton exists and is initialized, nothing is set up, not even
        // base.OnEnable; the form then stays without handlers until it is enabled again.
        if (!MonoSingleton<GUIBehaviour>.isInstantinated)
        {
            return;
        }

        if (!MonoSingleton<GUIBehaviour>.get.Initialized)
        {
            return;
        }

        base.OnEnable();

        // Texts are reloaded on every enable, so a language switch shows up the next time the
        // window opens.
        LocalizeLocalizableSpritesTexts();
        // Moving either list hides the view-squad menus; a list finishing initialization hides its
        // loading indicator.
        SearchSquadsSheetScrollList.OnOffsetChanged += ScrollMovedHandler;
        SearchSquadsSheetScrollList.ScrollInitializedCallback += SearchSquadsSheetScrollListInitialized;
        JoinSquadsSheetScrollList.OnOffsetChanged += ScrollMovedHandler;
        JoinSquadsSheetScrollList.ScrollInitializedCallback += JoinSquadsSheetScrollListInitialized;

        // Detaches the keyboard from any label left over from an earlier session.
        SquadKeyboard.ResetTarget(null, true);
        HideAllInputSelectionBoxes();
        SubscribeToSquadKeyboardCallbacks();

        // Workaround. On Web Mobile and Native Mobile(iOS, Android) different panels positions are necessary because system keyboard overlaps game.
        var deviceType = SquadKeyboard.GetInputType();
        // Mobile keyboards cover part of the screen, so the loading text is placed at a different
        // Y there.
        SearchSquadLoadingTextSprite.Transform.Y = deviceType == eKeyboardType.Mobile
            ? SquadSearchSheetLoadingMessageMobileY
            : SquadSearchSheetLoadingMessageStandaloneOrWebY;

        // Needed so that the new Y takes effect on screen.
        SearchSquadLoadingTextSprite.Transform.UpdateTransform();
        // Prompts are shown only over labels that are empty at this point.
        ControlPromptText();

        NewSquadNameTrigger.Clicked += OnNewSquadNameTriggerClicked;
        NewSquadDescriptionTrigger.Clicked += OnNewSquadDescriptionTriggerClicked;
        SearchSquadNameTriggerNoResultsYet.Clicked += OnSearchSquadNameTriggerNoResultsYetClicked;
        SearchSquadNameTriggerContainsResults.Clicked += OnSearchSquadNameTriggerContainsResultsClicked;

        Filter.InitializeFilter(typeof(FormSearchJoinCreateSquad), this);
    }

    /// <summary>
    /// Undoes each subscription made in OnEnable, and ends any input in progress so the keyboard is
    /// not left typing into a hidden form.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        UnsubscribeFromSquadKeyboardCallbacks();
        SquadKeyboard.BreakInput(true);
        HideAllInputSelectionBoxes();
        SearchSquadsSheetScrollList.OnOffsetChanged -= ScrollMovedHandler;
        SearchSquadsSheetScrollList.ScrollInitializedCallback -= SearchSquadsSheetScrollListInitialized;
        JoinSquadsSheetScrollList.OnOffsetChanged -= ScrollMovedHandler;
        JoinSquadsSheetScrollList.ScrollInitializedCallback -= JoinSquadsSheetScrollListInitialized;
        NewSquadNameTrigger.Clicked -= OnNewSquadNameTriggerClicked;
        NewSquadDescriptionTrigger.Clicked -= OnNewSquadDescriptionTriggerClicked;
        SearchSquadNameTriggerNoResultsYet.Clicked -= OnSearchSquadNameTriggerNoResultsYetClicked;
        SearchSquadNameTriggerContainsResults.Clicked -= OnSearchSquadNameTriggerContainsResultsClicked;
    }

    /// <summary>
    /// Hides the search loading text once the search list reports that it has been initialized.
    /// </summary>
    private void SearchSquadsSheetScrollListInitialized(object obj)
    {
        SearchSquadLoadingTextSprite.Active = false;
    }

    /// <summary>
    /// Hides the join loading indicator once the join list reports that it has been initialized.
    /// </summary>
    private void JoinSquadsSheetScrollListInitialized(object obj)
    {
        JoinSquadSheetLoadingSprite.Active = false;
    }

    /// <summary>
    /// Each keyboard event handled by this form; UnsubscribeFromSquadKeyboardCallbacks must remove
    /// exactly the same set.
    /// </summary>
    private void SubscribeToSquadKeyboardCallbacks()
    {
        SquadKeyboard.InputCompletedByEnterKey += OnTextComplete;
        SquadKeyboard.OnInputStop += OnInputStop;
        SquadKeyboard.TargetTextWidgetLeaved += OnTextSpriteFocusLost;
        SquadKeyboard.NewTargetTextWidgetWasSet += OnNewTextSpriteKeyboardTargetWasSet;
        SquadKeyboard.OnNotEnglishSymbolsEntered += NotEnglishSymbolsEnteredHandler;
        SquadKeyboard.InputCompletedByBreakOrWasCanceled += OnMessageCompleteByBreakOrWasCanceled;

        // This handler returns the text the keyboard should keep, which is how the length limits
        // reach the input.
        SquadKeyboard.KeyboardOwnerTextControl += ControlChatMessageMaxSymbolsCount;
    }

    private void UnsubscribeFromSquadKeyboardCallbacks()
    {
        SquadKeyboard.InputCompletedByEnterKey -= OnTextComplete;
        SquadKeyboard.OnInputStop -= OnInputStop;
        SquadKeyboard.TargetTextWidgetLeaved -= OnTextSpriteFocusLost;
        SquadKeyboard.NewTargetTextWidgetWasSet -= OnNewTextSpriteKeyboardTargetWasSet;
        SquadKeyboard.OnNotEnglishSymbolsEntered -= NotEnglishSymbolsEnteredHandler;
        SquadKeyboard.InputCompletedByBreakOrWasCanceled -= OnMessageCompleteByBreakOrWasCanceled;

        SquadKeyboard.KeyboardOwnerTextControl -= ControlChatMessageMaxSymbolsCount;
    }

    /// <summary>
    /// When system localization language was switched we need to control proper value enum display text.
    /// </summary>
    private void LocalizeLocalizableSpritesTexts()
    {
        SearchSquadButtonText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadButtonText;
        JoinSquadButtonText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.JoinSquadButtonText;
        CreateSquadButtonText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.CreateSquadButtonText;

        MessagePanelAcceptText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelAcceptText;
        MessagePanelSearchSquadText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelSearchSquadText;
        SearchSheetSearchButtonText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetSearchButtonText;
        SearchSheetContainsResultsSearchButtonText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetSearchButtonText;

        CreateSquadSheetSquadNameLableText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadNameLable;
        CreateSquadSheetDescriptionLableText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadDescriptionLable;
        CreateSquadSheetBadgeLableText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.BadgeLable;
        CreateSquadSheetTypeLableText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadTypeLable;
        CreateSquadSheetFamePointLableText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadMinFameLable;

        CreateSquadSheetNamePromptText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.ClickToTypeName;
        CreateSquadSheetDescriptionPromptText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.ClickToTypeDescription;
        SearchSquadSheetSearchPromptTextContainsResult.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.ClickToTypeSquadNameToSearch;
        SearchSquadSheetSearchPromptTextNoResultYet.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.ClickToTypeSquadNameToSearch;

        NewSquadNameInEnglishWarningSprite.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadNameInEnglishPlease;

        // The type label is built from the enum value, so it is re-localized along with the fixed
        // texts.
        NewSquadTypeSprite.Text = L10N.GetLocalizedEnumTypeValueSquadType(NewSquadType);
    }

    /// <summary>
    /// Cuts text to a maximum length chosen by its label: the squad name limit for the name and
    /// both search labels, the description limit for the description label. With a limit of 16, a
    /// 20-character input is cut to its first 16 characters; input for any other label is returned
    /// unchanged.
    /// </summary>
    private string ControlChatMessageMaxSymbolsCount(string val, PureLORLEBEXLabelWidget textTarget)
    {
        bool squadNameTextTargetEquality = (textTarget == NewSquadNameSprite) || (textTarget == SearchSquadNameNoResultsYetSprite) || (textTarget == SearchSquadNameContainsResultsSprite);
        if(squadNameTextTargetEquality)
        {
            val = val.Length > ConfigConstants.squad_name_max_chars ? val.Substring(0, ConfigConstants.squad_name_max_chars) : val;
        }
        else if(textTarget == NewSquadDescriptionSprite)
        {
            val = val.Length > ConfigConstants.squad_description_max_chars ? val.Substring(0, ConfigConstants.squad_description_max_chars) : val;
        }

        return val;
    }

    /// <summary>
    /// A cancelled or broken input still ends the keyboard session, and prompts return over any
    /// label left empty.
    /// </summary>
    private void OnMessageCompleteByBreakOrWasCanceled(string message)
    {
        SquadKeyboard.BreakInput(true);
        ControlPromptText();
    }

    /// <summary>
    /// A prompt is active only while its label's text is null or empty, so typing hides it and
    /// clearing the text shows it again.
    /// </summary>
    private void ControlPromptText()
    {
        CreateSquadSheetNamePromptText.Active = string.IsNullOrEmpty(NewSquadNameSprite.GetLORLEBEXText().Text);
        CreateSquadSheetDescriptionPromptText.Active = string.IsNullOrEmpty(NewSquadDescriptionSprite.GetLORLEBEXText().Text);
        SearchSquadSheetSearchPromptTextNoResultYet.Active = string.IsNullOrEmpty(SearchSquadNameNoResultsYetSprite.GetLORLEBEXText().Text);
        SearchSquadSheetSearchPromptTextContainsResult.Active = string.IsNullOrEmpty(SearchSquadNameContainsResultsSprite.GetLORLEBEXText().Text);
    }

    private void OnTextSpriteFocusLost(PureLORLEBEXLabelWidget in_target)
    {
        ControlPromptText();
    }

    private void NotEnglishSymbolsEnteredHandler()
    {
        if (OnNotEnglishSymbolsEntered != null)
        {
            OnNotEnglishSymbolsEntered();
        }
    }

    /// <summary>
    /// When the keyboard moves to one of the four labels, that label's prompt is hidden so the
    /// prompt and the typed text never overlap.
    /// </summary>
    private void OnNewTextSpriteKeyboardTargetWasSet(PureLORLEBEXLabelWidget in_target)
    {
        var textPrompt = default(PureLORLEBEXLabelWidget);
        HideAllInputSelectionBoxes();

        if (in_target == NewSquadNameSprite)
        {
            textPrompt = CreateSquadSheetNamePromptText;
        }
        else if (in_target == NewSquadDescriptionSprite)
        {
            textPrompt = CreateSquadSheetDescriptionPromptText;
        }
        else if (in_target == SearchSquadNameNoResultsYetSprite)
        {
            textPrompt = SearchSquadSheetSearchPromptTextNoResultYet;
        }
        else if (in_target == SearchSquadNameContainsResultsSprite)
        {
            textPrompt = SearchSquadSheetSearchPromptTextContainsResult;
        }
        textPrompt.Active = false;
    }

    /// <summary>
    /// Returns true, after detaching the keyboard, when the clicked label is already the keyboard's
    /// target and input is idle (nowork); callers then skip retargeting, so a second click on an
    /// idle label releases the keyboard.
    /// </summary>
    private bool ControlMobileKeyboardVisibility(PureLORLEBEXLabelWidget sender)
    {
        if (sender == SquadKeyboard.MessageLbl && SquadKeyboard.GetInputState() == State.nowork)
        {
            SquadKeyboard.ResetTarget(null, true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Input is started only when the keyboard is not already working, so clicking from one label
    /// to another while typing retargets without restarting input.
    /// </summary>
    private void OnNewSquadNameTriggerClicked(object sender)
    {
        if (ControlMobileKeyboardVisibility(NewSquadNameSprite))
        {
            return;
        }
        SetupKeyboardToNewTextLbl(NewSquadNameSprite, KeyboardMaxTextWidthNewSquadName, SquadKeyboard.GetInputState() != State.work);
    }

    /// <summary>
    /// Same flow as the name trigger, aimed at the description label with its own width value.
    /// </summary>
    private void OnNewSquadDescriptionTriggerClicked(object sender)
    {
        if (ControlMobileKeyboardVisibility(NewSquadDescriptionSprite))
        {
            return;
        }
        SetupKeyboardToNewTextLbl(NewSquadDescriptionSprite, KeyboardMaxTextWidthNewSquadDescription, SquadKeyboard.GetInputState() != State.work);
    }

    /// <summary>
    /// Points the keyboard at the first-search label shown before any results exist.
    /// </summary>
    private void OnSearchSquadNameTriggerNoResultsYetClicked(object sender)
    {
        if (ControlMobileKeyboardVisibility(SearchSquadNameNoResultsYetSprite))
        {
            return;
        }
        SetupKeyboardToNewTextLbl(SearchSquadNameNoResultsYetSprite, KeyboardMaxTextWidthNoResultsYet, SquadKeyboard.GetInputState() != State.work);
    }

    /// <summary>
    /// Points the keyboard at the search label of the results layout.
    /// </summary>
    private void OnSearchSquadNameTriggerContainsResultsClicked(object sender)
    {
        if (ControlMobileKeyboardVisibility(SearchSquadNameContainsResultsSprite))
        {
            return;
        }
        SetupKeyboardToNewTextLbl(SearchSquadNameContainsResultsSprite, KeyboardMaxTextWidthContainsSearchResults, SquadKeyboard.GetInputState() != State.work);
    }

    /// <summary>
    /// Setup keyboard to new text label
    /// </summary>
    /// <param name="in_message">text label to setup</param>
    private void SetupKeyboardToNewTextLbl(PureLORLEBEXLabelWidget in_message, int MaxTextWidth, bool beginInput = true)
    {
        // Retargets the shared keyboard; beginInput decides whether input starts at once.
        SquadKeyboard.ResetTarget(in_message, beginInput);
    }

    /// <summary>
    /// A null cost leaves the button as it is. The available style is applied first and replaced
    /// only for a minerals cost above the user's minerals: a cost of 500 with 300 minerals owned
    /// shows the unavailable style, while a cost of any other resource type always shows the
    /// available one.
    /// </summary>
    public void UpdateCreateSquadButton(CostValueType cost)
    {
        if (cost == null) return;

        CreateSquadButtonCost.FontStyle = CreateCostAvailableStyle;
        if (cost.Type == ResourceType.minerals && cost.Value > MonoSingleton<UserInfo>.get.minerals)
            CreateSquadButtonCost.FontStyle = CreateCostUnavailableStyle;

        CreateSquadButtonCost.Text = PureTextHelper.ToDigitNumber(cost.Value);
        // Shifts the counter group by half the width of the rendered cost text, so it follows the
        // length of the number.
        CreateSquadButtonCounterGroup.Transform.X = PureTextHelper.GetTextWidth(CreateSquadButtonCost) / 2f;
    }

    /// <summary>
    /// Applies CurrentSheet: the active tab button is raised by SheetsActiveButtonsYOffset,
    /// disabled and drawn white, the other two are enabled and blue, and only the matching sheet is
    /// active. Afterwards the view-squad menus are hidden, keyboard input ends and prompts are
    /// refreshed.
    /// </summary>
    private void SetupSheetsButtons()
    {
        if (_sheetsButtonsInitialY == int.MinValue) _sheetsButtonsInitialY = SearchSquadButtonWidget.Transform.Y;
        // Both lists are hidden and both loading indicators shown first; the join and search cases
        // turn their own list back on only when cached data exists.
        DisableScrolls();

        switch (CurrentSheet)
        {
            case SheetType.JoinSquad:
                {
                    ResetSheetButtonsOffset();
                    JoinSquadButtonWidget.Transform.Y -= SheetsActiveButtonsYOffset;

                    SearchSquadButtonWidget.Transform.UpdateTransform();
                    CreateSquadButtonWidget.Transform.UpdateTransform();
                    JoinSquadButtonWidget.Transform.UpdateTransform();

                    SearchSquadButton.Enabled = true;
                    CreateSquadButton.Enabled = true;
                    JoinSquadButton.Enabled = false;

                    SearchSquadButtonText.FontStyle = BlueFontStyle;
                    CreateSquadButtonText.FontStyle = BlueFontStyle;
                    JoinSquadButtonText.FontStyle = WhiteFontStyle;

                    SearchSquadButton.Transform.UpdateTransform();
                    CreateSquadButton.Transform.UpdateTransform();
                    JoinSquadButton.Transform.UpdateTransform();

                    JoinSquadSheet.Active = true;
                    CreateSquadSheet.Active = false;
                    SearchSquadSheet.Active = false;

                    // The cache holds only SquadInfo objects, so the cast back succeeds;
                    // UpdateFindToJoinResults stamps the join display types again before
                    // refreshing.
                    if (_joinSquadsSheetSquadsScrollItemData != null)
                    {
                        UpdateFindToJoinResults(_joinSquadsSheetSquadsScrollItemData.Cast<SyncData.SquadInfo>().ToArray());
                    }
                    else
                    {
                        // With nothing cached, the loading indicator that DisableScrolls just
                        // turned on is hidden again.
                        JoinSquadSheetLoadingSprite.Active = false;
                    }
                    break;
                }
            case SheetType.CreateSquad:
                {
                    ResetSheetButtonsOffset();
                    CreateSquadButtonWidget.Transform.Y -= SheetsActiveButtonsYOffset;

                    SearchSquadButtonWidget.Transform.UpdateTransform();
                    CreateSquadButtonWidget.Transform.UpdateTransform();
                    JoinSquadButtonWidget.Transform.UpdateTransform();

                    SearchSquadButton.Enabled = true;
                    CreateSquadButton.Enabled = false;
                    JoinSquadButton.Enabled = true;

                    SearchSquadButtonText.FontStyle = BlueFontStyle;
                    CreateSquadButtonText.FontStyle = WhiteFontStyle;
                    JoinSquadButtonText.FontStyle = BlueFontStyle;

                    SearchSquadButton.Transform.UpdateTransform();
                    CreateSquadButton.Transform.UpdateTransform();
                    JoinSquadButton.Transform.UpdateTransform();

                    JoinSquadSheet.Active = false;
                    CreateSquadSheet.Active = true;
                    SearchSquadSheet.Active = false;

                    break;
                }
            case SheetType.SearchSquad:
                {
                    ResetSheetButtonsOffset();
                    SearchSquadButtonWidget.Transform.Y -= SheetsActiveButtonsYOffset;

                    SearchSquadButtonWidget.Transform.UpdateTransform();
                    CreateSquadButtonWidget.Transform.UpdateTransform();
                    JoinSquadButtonWidget.Transform.UpdateTransform();

                    SearchSquadButton.Enabled = false;
                    CreateSquadButton.Enabled = true;
                    JoinSquadButton.Enabled = true;

                    SearchSquadButtonText.FontStyle = WhiteFontStyle;
                    CreateSquadButtonText.FontStyle = BlueFontStyle;
                    JoinSquadButtonText.FontStyle = BlueFontStyle;

                    SearchSquadButton.Transform.UpdateTransform();
                    CreateSquadButton.Transform.UpdateTransform();
                    JoinSquadButton.Transform.UpdateTransform();

                    JoinSquadSheet.Active = false;
                    CreateSquadSheet.Active = false;
                    SearchSquadSheet.Active = true;

                    // Reapplies the stored mode, so leaving and returning to the tab keeps
                    // whichever layout the search sheet had.
                    SetupSearchSquadContent(SearchSheetMode);
                    // Redraws cached results with the loading sprite's current text, so the last
                    // results message is kept; in NoResultsYet mode the list stays hidden.
                    if ((SearchSheetMode == SearchSquadSheetMode.ContainsSearchResults) && _searchSquadsSheetSquadsScrollItemData != null)
                        UpdateSearchResults(_searchSquadsSheetSquadsScrollItemData.Cast<SyncData.SquadInfo>().ToArray(), SearchSquadLoadingTextSprite.Text);
                    break;
                }   
            default:
                break;
        }

        HideMenuButtonsAndUnselectLastSelectedSquadItem();

        // Switching tabs always ends typing, even when the previous target label is on a sheet
        // that stays visible.
        SquadKeyboard.BreakInput(true);
        ControlPromptText();
    }

    /// <summary>
    /// Puts all three tab buttons back at the captured base Y, so at most one button carries the
    /// active offset at any time.
    /// </summary>
    private void ResetSheetButtonsOffset()
    {
        SearchSquadButtonWidget.Transform.Y = _sheetsButtonsInitialY;
        CreateSquadButtonWidget.Transform.Y = _sheetsButtonsInitialY;
        JoinSquadButtonWidget.Transform.Y = _sheetsButtonsInitialY;
    }

    /// <summary>
    /// Switches the search sheet's layout and records the mode last. The NoResultsYet case also
    /// resets the panel text that OnTextComplete changes to the searching message.
    /// </summary>
    private void SetupSearchSquadContent(SearchSquadSheetMode mode)
    {
        // The keyboard's own widget, whose transform is updated after the groups are toggled.
        var root = SquadKeyboard.GetComponent<PureWidget>();

        switch (mode)
        {
            case SearchSquadSheetMode.NoResultsYet:
                {
                    SearchSquadNoResultsYetGroup.Active = true;
                    SearchSquadContainsResultsGroup.Active = false;
                    MessagePanelAcceptText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelAcceptText;
                    MessagesPanel.Active = true;

                    break;
                }
            case SearchSquadSheetMode.ContainsSearchResults:
                {
                    SearchSquadNoResultsYetGroup.Active = false;
                    SearchSquadContainsResultsGroup.Active = true;
                    MessagesPanel.Active = false;
                    break;
                }
            default:
                break;
        }

        root.Transform.UpdateTransform();

        _searchSheetMode = mode;
    }

    /// <summary>
    /// Copies the label texts into public fields before firing CreateSquadClicked; the type,
    /// minimum fame and badge are already current, because their buttons update them at once.
    /// </summary>
    private void CreateSquadButtonClicked_PureMessage()
    {
        NewSquadName = NewSquadNameSprite.GetLORLEBEXText().Text;
        NewSquadDescription = NewSquadDescriptionSprite.GetLORLEBEXText().Text;
        if (CreateSquadClicked != null)
        {
            CreateSquadClicked();
        }
    }

    /// <summary>
    /// The sheet is switched before the listener runs, so the listener sees the new layout.
    /// </summary>
    private void CreateSheetButtonClicked_PureMessage(object sender)
    {
        CurrentSheet = SheetType.CreateSquad;
        if(CreateSquadSheetButtonClickedCallback != null)
        {
            CreateSquadSheetButtonClickedCallback();
        }
    }

    private void JoinSheetButtonClicked_PureMessage(object sender)
    {
        CurrentSheet = SheetType.JoinSquad; 
        if(JoinSquadSheetButtonClickedCallback != null)
        {
            JoinSquadSheetButtonClickedCallback();
        }
    }

    private void SearchSheetButtonClicked_PureMessage(object sender)
    {
        CurrentSheet = SheetType.SearchSquad;
        if(SearchSquadSheetButtonClickedCallback != null)
        {
            SearchSquadSheetButtonClickedCallback();
        }
    }

    /// <summary>
    /// Reads the label belonging to the current search mode. Empty text only ends input and
    /// restores prompts. When the keyboard is idle it is told to simulate Enter; otherwise the text
    /// goes straight to OnTextComplete.
    /// </summary>
    private void SearchSquad_PureMessage(object sender)
    {
        var text = SearchSheetMode == SearchSquadSheetMode.NoResultsYet ? SearchSquadNameNoResultsYetSprite.GetLORLEBEXText().Text : SearchSquadNameContainsResultsSprite.GetLORLEBEXText().Text;
        
        if (string.IsNullOrEmpty(text))
        {
            SquadKeyboard.BreakInput(true);
            ControlPromptText();
            return;
        }

        State kState = SquadKeyboard.GetInputState();
        if(kState == State.nowork)
        {
            SquadKeyboard.SimulateEnterKeyPressed();
        }
        else
        {
            OnTextComplete(text, true);
        }
    }

    /// <summary>
    /// Empty text ends input without a search. On the first search the panel shows the searching
    /// text and the query is copied into the results-layout label, so it is already filled when the
    /// layout switches.
    /// </summary>
    private void OnTextComplete(string text, bool enterKeyPressedEmulation)
    {
        if (string.IsNullOrEmpty(text))
        {
            SquadKeyboard.BreakInput(true);
            ControlPromptText();
            return;
        }

        if ((CurrentSheet == SheetType.SearchSquad) && (SearchSheetMode == SearchSquadSheetMode.NoResultsYet))
        {
            MessagePanelAcceptText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelSearching;
            SearchSquadNameContainsResultsSprite.GetLORLEBEXText().Text = text;
            SquadKeyboard.BreakInput(true);
        }

        // The keyboard is detached on every sheet, so pressing Enter on the create sheet just ends
        // editing.
        SquadKeyboard.ResetTarget(null, true);
        ControlPromptText();

        // if we have search squad sheet active
        if (CurrentSheet == SheetType.SearchSquad && SearchSheetSearchSquadButtonClickedCallback != null)
        {
            SearchSheetSearchSquadButtonClickedCallback(text);
        }
    }

    private void OnInputStop()
    {
        HideAllInputSelectionBoxes();
    }

    private void HideAllInputSelectionBoxes()
    {
    }

    /// <summary>
    /// Update sheet with new squads
    /// </summary>
    /// <param name="data">squads</param>
    public void UpdateFindToJoinResults(SyncData.SquadInfo[] data)
    {
        // Display types are stamped before the data is cached; a null array skips the stamping.
        SetTypesForSquadRandomScrollWidget(data);

        // An empty array is handled the same way as null: the cache is cleared and both the list
        // and its loading indicator are hidden.
        if (data != null && data.Length > 0)
        {
            _joinSquadsSheetSquadsScrollItemData = data.Cast<IScrollItemData>().ToList();
            UpdateJoinSquadsSheetSquads();
        }
        else
        {
            _joinSquadsSheetSquadsScrollItemData = null;
            JoinSquadSheetLoadingSprite.Active = false;
            JoinSquadsSheetScrollList.Active = false;
        }
    }
    

    public void UpdateSearchResults(SyncData.SquadInfo[] data, string text)
    {
        // The results layout is chosen before anything else, so even an empty result leaves the
        // first-search layout.
        SetupSearchSquadContent(SearchSquadSheetMode.ContainsSearchResults);
        SearchSquadLoadingTextSprite.Text = text;
        SetTypesForSquadInfoScrollWidget(data);

        if (data != null && data.Length > 0)
        {
            // The cached list holds these same SquadInfo objects, so a later redraw from
            // SetupSheetsButtons shows them again.
            _searchSquadsSheetSquadsScrollItemData = data.Cast<IScrollItemData>().ToList();
            UpdateSearchSquadsSheetSquads();
        }
        else
        {
            // With no squads the list is hidden and the loading sprite is shown, now carrying the
            // text passed in.
            _searchSquadsSheetSquadsScrollItemData = null;
            SearchSquadsSheetScrollList.Active = false;
            if (SearchSheetMode == SearchSquadSheetMode.ContainsSearchResults)
            {
                SearchSquadLoadingTextSprite.Active = true;
            }
        }
    }

    /// <summary>
    /// The window is hidden before OnCloseCallback runs.
    /// </summary>
    public void CloseButtonClicked_PureMessage(object sender)
    {
        Widget.Active = false;
        if(OnCloseCallback != null)
        {
            OnCloseCallback();
        }
    }

    /// <summary>
    /// Each badge click advances the generator and shows the badge it returns; the Auto variants
    /// make the same calls as the plain ones.
    /// </summary>
    public void NextBadgeClicked_PureMessage(object sender)
    {
        Badge.InitWithBadge(BadgeGenerator.Instance().GetNextBadge());
    }

    public void NextBadgeClickedAuto_PureMessage(object sender)
    {
        Badge.InitWithBadge(BadgeGenerator.Instance().GetNextBadge());
    }

    public void PreviousBadgeClicked_PureMessage(object sender)
    {
        Badge.InitWithBadge(BadgeGenerator.Instance().GetPreviousBadge());
    }

    public void PreviousBadgeClickedAuto_PureMessage(object sender)
    {
        Badge.InitWithBadge(BadgeGenerator.Instance().GetPreviousBadge());
    }

    /// <summary>
    /// Unity calls this on pause and resume: pausing ends keyboard input, resuming re-evaluates
    /// which prompts show.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            SquadKeyboard.BreakInput(true);
            HideAllInputSelectionBoxes();
            return;
        }

        ControlPromptText();
    }

    /// <summary>
    /// Writes the search sheet's display types into each SquadInfo in place, so the caller's
    /// objects change; when the same objects reach both sheets, the last stamp wins.
    /// </summary>
    private void SetTypesForSquadInfoScrollWidget(SyncData.SquadInfo[] data)
    {
        if (data == null)
        {
            return;
        }
        foreach (SyncData.SquadInfo squad in data)
        {
            squad.widget_using_type = (int) SquadInfoScrollWidgetUsingType;
            squad.widget_visual_type = (int) SquadInfoScrollWidgetVisualType;
        }
    }

    /// <summary>
    /// Same in-place stamping with the join sheet's display types.
    /// </summary>
    private void SetTypesForSquadRandomScrollWidget(SyncData.SquadInfo[] data)
    {
        if (data == null)
        {
            return;
        }
        foreach (SyncData.SquadInfo squad in data)
        {
            squad.widget_using_type = (int) JoinSquadScrollWidgetUsingType;
            squad.widget_visual_type = (int) JoinSquadScrollWidgetVisualType;
        }
    }

    /// <summary>
    /// Updates content of the search sheet squad list.
    /// </summary>
    private void UpdateSearchSquadsSheetSquads()
    {
        // The loading text is turned on before the refresh; SearchSquadsSheetScrollListInitialized
        // turns it off when the list reports initialization.
        SearchSquadLoadingTextSprite.Active = true;
        SearchSquadsSheetScrollList.Active = true;
        SearchSquadsSheetScrollList.Refresh(_searchSquadsSheetSquadsScrollItemData);
    }

    /// <summary>
    /// Updates content of the join sheet squad list.
    /// </summary>
    private void UpdateJoinSquadsSheetSquads()
    {
        // The join indicator is shown until JoinSquadsSheetScrollListInitialized hides it.
        JoinSquadSheetLoadingSprite.Active = true;
        JoinSquadsSheetScrollList.Active = true;
        JoinSquadsSheetScrollList.Refresh(_joinSquadsSheetSquadsScrollItemData);
    }

    /// <summary>
    /// Hides both lists and shows both loading indicators; SetupSheetsButtons calls this on every
    /// sheet change.
    /// </summary>
    public void DisableScrolls()
    {
        JoinSquadsSheetScrollList.Active = false;
        SearchSquadsSheetScrollList.Active = false;
        SearchSquadLoadingTextSprite.Active = true;
        JoinSquadSheetLoadingSprite.Active = true;
    }

    /// <summary>
    /// Clears the visual selection of the remembered item and forgets it; with no item remembered
    /// it does nothing.
    /// </summary>
    private void RemoveLastSelectedSquadItemSelection()
    {
        if (_selectedSquadItemWidget != null)
        {
            _selectedSquadItemWidget.Selected = false;
            _selectedSquadItemWidget = null;
        }
    }

    /// <summary>
    /// Clicking a squad item only drops the previous selection.
    /// </summary>
    private void SquadItemClicked_PureMessage(object sender)
    {
        RemoveLastSelectedSquadItemSelection();
    }

    /// <summary>
    /// Finds parent squad list item iteratively.
    /// </summary>
    /// <returns>The parent squad list item.</returns>
    /// <param name="senderAsWidget">Child squad list item sender.</param>
    private static PureTransform FindParentPlayerItem(PureWidget senderAsWidget) 
    {
        // Walks up the transform chain and returns the first transform whose widget is a
        // SquadItemWidget; when none is found, the topmost transform is returned, so callers still
        // have to check the widget type.
        var parent = senderAsWidget.Transform;
        if (parent == null)
        {
            return parent;
        }
		while ((parent.Parent != null) && !(parent.Widget is SquadItemWidget))
        {
            parent = parent.Parent;
        }
        return parent;
    }

    /// <summary>
    /// Sends the squad stored by the last item view click, which is null if no item has been
    /// clicked yet.
    /// </summary>
    private void ViewSquadButtonClicked_PureMessage(object sender)
    {
        HideMenuButtonsAndUnselectLastSelectedSquadItem();
        if(ViewSquadClickedCallback != null)
        {
            ViewSquadClickedCallback(_searchSquadSheetSelectedSquad);
        }
    }
    
    /// <summary>
    /// Any scroll movement closes the view-squad menus and clears the selection.
    /// </summary>
    private void ScrollMovedHandler(object obj)
    {
        HideMenuButtonsAndUnselectLastSelectedSquadItem();
    }

    /// <summary>
    /// Updates visibility of "view squad" menu.
    /// </summary>
    private void HideMenuButtonsAndUnselectLastSelectedSquadItem()
    {
        SearchSquadSheetViewSquadGroup.Active = false;
        JoinSquadSheetViewSquadGroup.Active = false;
        RemoveLastSelectedSquadItemSelection();
    }

    /// <summary>
    /// The sender is a child of a list item. The click is ignored when no SquadItemWidget ancestor
    /// is found; otherwise the item's squad is stored and reported.
    /// </summary>
    private void ViewSquadButtonSquadItemWidgetClicked_PureMessage(object sender)
    {
        // find item clicked
		var senderAsTransform = FindParentPlayerItem(sender as PureWidget);
        if (senderAsTransform == null)
        {
            return;
        }
        // get squad item
        var senderAsSquadItem = senderAsTransform.Widget as SquadItemWidget;
        if (senderAsSquadItem == null)
        {
            return;
        }

        _searchSquadSheetSelectedSquad = senderAsSquadItem.SquadInfo;
        if (ViewSquadClickedCallback != null)
        {
            ViewSquadClickedCallback(_searchSquadSheetSelectedSquad);
        }        
    }

    /// <summary>
    /// Fired when squad type button is clicked
    /// </summary>
    private void NextSquadTypeClicked_PureMessage()
    {
        ChangeType(1);
    }

    private void PreviousSquadTypeClicked_PureMessage()
    {
        ChangeType(-1);
    }

    /// <summary>
    /// Finds the current type's position among the enum names, which GetNames returns in value
    /// order, and steps one place with wrap-around. With three names, moving forward from index 2
    /// gives (2+1)%3 = 0, and moving back from index 0 gives index 2. The name is then parsed back
    /// to the enum and the label is re-localized.
    /// </summary>
    private void ChangeType(int direction)
    {
        var typesList = System.Enum.GetNames(typeof(SquadType));
        for (var i = 0; i < typesList.Length; i++)
        {
            if (NewSquadType.ToString() == typesList[i])
            {
                // Moving back from any index above 0 gives i-1 through the modulo, for example
                // (1-1)%3 = 0; index 0 with a negative direction is the only case that jumps to
                // the last name.
                var index = (direction > 0 || i > 0) ? (i + direction) % typesList.Length : typesList.Length - 1;
                NewSquadType = (SquadType)System.Enum.Parse(typeof(SquadType), typesList[index]);
                NewSquadTypeSprite.Text = L10N.GetLocalizedEnumTypeValueSquadType(NewSquadType);
                break; 
            }
        }
    }

    /// <summary>
    /// Fired when fame points add button is clicked
    /// </summary>
    private void NextFamePointsClicked_PureMessage()
    {
        ChangeMinFame(INCREMENT_STEP);
    }

    private void PreviousFamePointsClicked_PureMessage()
    {
        ChangeMinFame(-(INCREMENT_STEP));
    }

    /// <summary>
    /// Fired when auto fame points upgrade next button is clicked
    /// </summary>
    private void NextFamePointsClickedAuto_PureMessage()
    {
        ChangeMinFame(INCREMENT_STEP);
    }

    private void PreviousFamePointsClickedAuto_PureMessage()
    {
        ChangeMinFame(-(INCREMENT_STEP));
    }

    /// <summary>
    /// Changes squad min fame value
    /// </summary>
    /// <param name="change"></param>
    private void ChangeMinFame(int change)
    {
        bool isMaxValueReached = NewSquadMinFame == MAX_FAME;
        bool isMinValueReached = NewSquadMinFame == 0;

        NewSquadMinFame = Mathf.Clamp(NewSquadMinFame + change, 0, MAX_FAME);

        if (NewSquadMinFame == MAX_FAME && isMaxValueReached)
        {
            NewSquadMinFame = 0;
        } 
        else if(NewSquadMinFame == 0 && isMinValueReached)
        {
            NewSquadMinFame = MAX_FAME;
        }

        // Uses the digit formatter, while Start writes the same value with ToString.
        NewSquadMinFameSprite.Text = PureTextHelper.ToDigitNumber(NewSquadMinFame);
    }

    private void UpdateBadge(SyncData.Badge badge)
    {
        Badge.InitWithBadge(badge);
    }

    /// <summary>
    /// Returns both lists to their start position and first item.
    /// </summary>
    public void ResetScrollsPositions()
    {
        SearchSquadsSheetScrollList.ResetScrollPosAndBaseItem();
        JoinSquadsSheetScrollList.ResetScrollPosAndBaseItem();
    }
}
