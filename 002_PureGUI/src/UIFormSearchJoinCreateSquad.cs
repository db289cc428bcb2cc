/*
 * A Unity form with three tabbed sheets: searching squads by name, a join list of squads to pick
 * from, and creating a new squad. Tab buttons assign CurrentSheet, whose setter runs
 * SetupSheetsButtons to reset every group, raise the active tab and re-apply cached scroll data.
 * Outside code pushes results in through UpdateFindToJoinResults and UpdateSearchResults, which
 * tag each SquadInfo with widget types, cache the list and refresh the scroll list; the loading
 * label is hidden when that list raises ScrollPopulated. User actions leave the form only as
 * UIAction events. Scroll and input handlers are attached in OnEnable and detached in OnDisable,
 * with flags that stop a handler being added twice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class UIFormSearchJoinCreateSquad : UIForm
{
    /// <summary>
    /// Step used by the fame arrow buttons; starting from 0, ChangeMinFame only produces multiples
    /// of it: 0, 100, ... 4000.
    /// </summary>
    private const int INCREMENT_STEP = 100;
    /// <summary>
    /// Upper bound for NewSquadMinFame; stepping past it while already there wraps to 0, see
    /// ChangeMinFame.
    /// </summary>
    private const int MAX_FAME = 4000;

    /// <summary>
    /// Outgoing events: the search event carries the typed text, the view event carries the chosen
    /// SquadInfo, and close and create carry null. Before CreateSquadEvent fires, NewSquadName and
    /// NewSquadDescription are filled from the inputs.
    /// </summary>
    public UIForm.UIAction OnCloseEvent = new UIForm.UIAction();
    public UIForm.UIAction SearchSheetSearchSquadButtonClickedEvent = new UIForm.UIAction();
    public UIForm.UIAction ViewSquadClickedEvent = new UIForm.UIAction();
    public UIForm.UIAction CreateSquadEvent = new UIForm.UIAction();
    
    /// <summary>
    /// Logical group ids passed to EnableLogicalGroup and DisableLogicalGroup: one per sheet, plus
    /// one for each of the search sheet's two modes.
    /// </summary>
    public string SearchSquadSheetId;
    public string JoinSquadSheetId;
    public string CreateSquadSheetId;
    public string SearchSquadNoResultsYetGroupId;
    public string SearchSquadContainsResultsGroupId;
    public FxText JoinSquadSheetLoadingSprite;
    public FxText CreateSquadButtonHintText;
    public UIIconValueCostCounter CreateSquadButtonCost;
    public FxFontStyle CreateCostAvailableStyle;
    public FxFontStyle CreateCostUnavailableStyle;
    public Image SearchSquadButtonWidget;
    public Image JoinSquadButtonWidget;
    public Image CreateSquadButtonWidget;
    public FX_Btn SearchSquadButton;
    public FX_Btn JoinSquadButton;
    public FX_Btn CreateSquadButton;
    public FX_Btn MessagePanelSearchSquadButton;
    public FX_Btn SearchSheetContainsResultsSearchButton;
    public FxText MessagePanelAcceptText;
    public FxText MessagePanelSearchSquadText;
    public GameObject MessagesPanel;
    public UIScrollList SearchSquadsSheetScrollList;
    public UIScrollList JoinSquadsSheetScrollList;
    public int KeyboardMaxTextWidthContainsSearchResults;
    public FxText CreateSquadSheetSquadNameLabelText;
    public FxText CreateSquadSheetDescriptionLabelText;
    public FxText CreateSquadSheetBadgeLabelText;
    public FxText CreateSquadSheetTypeLabelText;
    public FxText CreateSquadSheetFamePointLabelText;
    
    //Create Squad Sheet
    public FX_Btn CreateSquadSheetNextTypeButton;
    public FX_Btn CreateSquadSheetPreviousTypeButton;
    public FX_Btn CreateSquadSheetNextFamePointButton;
    public FX_Btn CreateSquadSheetPreviousFamePointButton;
    public FX_Btn CreateSquadSheetCreateSquadButton;
    /// <summary>
    /// Y positions for the search loading label; OnEnable picks one from the input type of the
    /// new-name field.
    /// </summary>
    public float SquadSearchSheetLoadingMessageStandaloneOrWebY;
    public float SquadSearchSheetLoadingMessageMobileY;
    
    /// <summary>
    /// Squad taken from the clicked item widget in OptionalStepClicked and sent as the view event's
    /// payload.
    /// </summary>
    private SyncData.SquadInfo _searchSquadSheetSelectedSquad = null;
    /// <summary>
    /// Join is the default tab. Assign through CurrentSheet so that the sheets are rebuilt.
    /// </summary>
    private SheetType _currentSheet = SheetType.JoinSquad;
    private SearchSquadSheetMode _searchSheetMode;

    
    public int KeyboardMaxTextWidthNoResultsYet = 386;
    public int KeyboardMaxTextWidthNewSquadName = 348;
    public int KeyboardMaxTextWidthNewSquadDescription = 348;
    /// <summary>
    /// Amount the active tab's button is raised above the captured starting Y in
    /// SetupSheetsButtons.
    /// </summary>
    public int SheetsActiveButtonsYOffset = 10;

    /// <summary>
    /// int.MinValue marks "not captured yet". SetupSheetsButtons stores the search button's Y on
    /// its first run, and every reset of the tabs uses that value. -2^31 is exact as a float, so
    /// the equality test is exact.
    /// </summary>
    private float _sheetsButtonsInitialY = int.MinValue;
	
    public UITypedItemWidget.WidgetUsingType SquadInfoScrollWidgetUsingType;
    public UITypedItemWidget.WidgetVisualType SquadInfoScrollWidgetVisualType;
    public UITypedItemWidget.WidgetUsingType JoinSquadScrollWidgetUsingType;
    public UITypedItemWidget.WidgetVisualType JoinSquadScrollWidgetVisualType;

    /// <summary>
    /// The setter rebuilds the sheet on every assignment, even when the value is unchanged; writing
    /// _currentSheet directly would skip the rebuild.
    /// </summary>
    public SheetType CurrentSheet
    {
        get
        {
            return _currentSheet;
        }
        set
        {
            _currentSheet = value;
            SetupSheetsButtons();
        }
    }

    /// <summary>
    /// Read-only from outside; SetupSearchSquadContent is the only writer, and it writes only while
    /// the search sheet is current.
    /// </summary>
    public SearchSquadSheetMode SearchSheetMode
    {
        get
        {
            return _searchSheetMode;
        }
    }

    /// <summary>
    /// Last non-empty search result, kept so that returning to the search sheet can show it again;
    /// set to null when a search returns nothing.
    /// </summary>
    private List<IScrollItemData> _searchSquadsSheetSquadsScrollItemData;
    public List<IScrollItemData> SearchSquadsSheetSquadsScrollItemData
    {
        get
        {
            return _searchSquadsSheetSquadsScrollItemData;
        }
    }

    /// <summary>
    /// Last non-empty join list, re-applied by SetupSheetsButtons when the join tab is selected;
    /// null after an empty update.
    /// </summary>
    private List<IScrollItemData> _joinSquadsSheetSquadsScrollItemData;
    public List<IScrollItemData> JoinSquadsSheetSquadsScrollItemData
    {
        get
        {
            return _joinSquadsSheetSquadsScrollItemData;
        }
    }

    /// <summary>
    /// Set by the Subscribe methods and cleared by the Unsubscribe methods, so repeated OnEnable
    /// calls attach each handler only once.
    /// </summary>
    private bool _subscribeToJoinSquadsSheetScrollList = false;
    private bool _subscribeToSearchSquadsSheetScrollList = false;
	
    /// <summary>
    /// Settings for a new squad, changed by the arrow buttons on the create sheet and reset in
    /// InitialSheetsSetup.
    /// </summary>
    [HideInInspector]
    public SquadType NewSquadType;
    [HideInInspector]
    public int NewSquadMinFame;

    /// <summary>
    /// Written only in CreateSquadButtonClicked, as the trimmed text of NewSquadNameSprite.
    /// </summary>
    [HideInInspector]
    public string NewSquadName = string.Empty;
    /// <summary>
    /// Attribute processed by InputFieldFilter.InitializeFilter, which OnEnable calls with this
    /// type and instance.
    /// </summary>
    [InputFieldFilter("filter_squad_name")]
    public FxTextInput NewSquadNameSprite;
    [HideInInspector]
    public string NewSquadDescription = string.Empty;
    [InputFieldFilter("filter_squad_description")]
    public FxTextInput NewSquadDescriptionSprite;
    public FxText NewSquadTypeSprite;
    public FxText NewSquadMinFameSprite;
    
    [HideInInspector]
    public string SearchSquadNameNoResultsYet = string.Empty;
    [InputFieldFilter("filter_squad_name")]
    public FxTextInput SearchSquadNameNoResultsYetSprite;
    [HideInInspector]
    public string SearchSquadNameContainsResults = string.Empty;
    [InputFieldFilter("filter_squad_name")]
    public FxTextInput SearchSquadNameContainsResultsSprite;

    public FxText NewSquadNameInEnglishWarningSprite;
	public FxText SearchSquadLoadingTextSprite;
	
	/// <summary>
	/// Highlighted item widget; RemoveLastSelectedSquadItemSelection deselects it and forgets it.
	/// </summary>
	private UITypedItemWidget _selectedSquadItemWidget;

    public UIBadgeWidget Badge;

    /// <summary>
    /// Order matters: the texts are localized before ControlPromptText refreshes the prompts, and
    /// the filters are set up last.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        LocalizeLocalizableSpritesTexts();
        SubscribeToSearchSquadsSheetScrollList();
        SubscribeToJoinSquadsSheetScrollList();
        SubscribeToInputEvents();
        // Standalone and web input types use one Y for the loading label; every other input type
        // uses the mobile Y.
        SearchSquadLoadingTextSprite.rectTransform.anchoredPosition =
          new Vector2(SearchSquadLoadingTextSprite.rectTransform.anchoredPosition.x,
                      NewSquadNameSprite.GetInputType() == InputType.STANDALONE
                        || NewSquadNameSprite.GetInputType() == InputType.WEB
                        ? SquadSearchSheetLoadingMessageStandaloneOrWebY
                        : SquadSearchSheetLoadingMessageMobileY);
        ControlPromptText();
        InputFieldFilter.InitializeFilter(typeof(UIFormSearchJoinCreateSquad), this);
    }

    /// <summary>
    /// Detaches every handler so a disabled form ignores list and input events; the cleared flags
    /// let the next OnEnable attach them again.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        UnsubscribeFromSearchSquadsSheetScrollList();
        UnsubscribeFromJoinSquadsSheetScrollList();
        UnsubscribeFromInputEvents();
    }

    /// <summary>
    /// Sets the create-sheet defaults: open type, fame 0 and the generator's next badge. The reset
    /// to NoResultsYet only takes effect when the search sheet is current, because
    /// SetupSearchSquadContent returns early otherwise.
    /// </summary>
    public void InitialSheetsSetup()
    {
        SetupSearchSquadContent(SearchSquadSheetMode.NoResultsYet);
        //Set Create squad default value
        NewSquadType = SquadType.open;
        NewSquadTypeSprite.text = L10N.GetLocalizedEnumTypeValueSquadType(NewSquadType);
        NewSquadMinFame = 0;
        NewSquadMinFameSprite.text = NewSquadMinFame.ToString();
        Badge.InitWithBadge (BadgeGenerator.Instance ().GetNextBadge ());
        NewSquadMinFameSprite.text = NewSquadMinFame.ToString();
    }

    /// <summary>
    /// Both lists share ScrollMovedHandler; the early return avoids a second += and so a double
    /// call per event.
    /// </summary>
    private void SubscribeToJoinSquadsSheetScrollList()
    {
        if (_subscribeToJoinSquadsSheetScrollList)
        {
            return;
        }
        JoinSquadsSheetScrollList.ScrollMoved += ScrollMovedHandler;
        JoinSquadsSheetScrollList.ScrollPopulated += JoinSquadsSheetScrollPopulated;
        _subscribeToJoinSquadsSheetScrollList = true;
    }

    /// <summary>
    /// Unconditional removal, followed by clearing the flag so that
    /// SubscribeToJoinSquadsSheetScrollList attaches again.
    /// </summary>
    private void UnsubscribeFromJoinSquadsSheetScrollList()
    {
        JoinSquadsSheetScrollList.ScrollMoved -= ScrollMovedHandler;
        JoinSquadsSheetScrollList.ScrollPopulated -= JoinSquadsSheetScrollPopulated;
        _subscribeToJoinSquadsSheetScrollList = false;
    }

    private void SubscribeToSearchSquadsSheetScrollList()
    {
        if (_subscribeToSearchSquadsSheetScrollList)
        {
            return;
        }
        SearchSquadsSheetScrollList.ScrollMoved += ScrollMovedHandler;
        SearchSquadsSheetScrollList.ScrollPopulated += SearchSquadsSheetScrollPopulated;
        _subscribeToSearchSquadsSheetScrollList = true;
    }

    private void UnsubscribeFromSearchSquadsSheetScrollList()
    {
        SearchSquadsSheetScrollList.ScrollMoved -= ScrollMovedHandler;
        SearchSquadsSheetScrollList.ScrollPopulated -= SearchSquadsSheetScrollPopulated;
        _subscribeToSearchSquadsSheetScrollList = false;
    }

    /// <summary>
    /// Hides the label once the list has built its items; UpdateSearchSquadsSheetSquads shows it
    /// just before Refresh.
    /// </summary>
    private void SearchSquadsSheetScrollPopulated(object obj)
    {
        SearchSquadLoadingTextSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Counterpart for the join list; UpdateJoinSquadsSheetSquads shows this label before Refresh.
    /// </summary>
    private void JoinSquadsSheetScrollPopulated(object obj)
    {
        JoinSquadSheetLoadingSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets every fixed caption from GlobalConstants on each enable.
    /// </summary>
    private void LocalizeLocalizableSpritesTexts()
    {
        SearchSquadButton.FxTextProp.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadButtonText;
        JoinSquadButton.FxTextProp.text = GlobalConstants.FormSearchJoinCreateSquadConstants.JoinSquadButtonText;
        CreateSquadButton.FxTextProp.text = GlobalConstants.FormSearchJoinCreateSquadConstants.CreateSquadButtonText;
        MessagePanelAcceptText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelAcceptText;
        MessagePanelSearchSquadText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelSearchSquadText;
        MessagePanelSearchSquadButton.FxTextProp.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetSearchButtonText;
        SearchSheetContainsResultsSearchButton.FxTextProp.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetSearchButtonText;
        CreateSquadSheetSquadNameLabelText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadNameLable;
        CreateSquadSheetDescriptionLabelText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadDescriptionLable;
        CreateSquadSheetBadgeLabelText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.BadgeLable;
        CreateSquadSheetTypeLabelText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadTypeLable;
        CreateSquadSheetFamePointLabelText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadMinFameLable;
        JoinSquadSheetLoadingSprite.text = GlobalConstants.DialogStrings.Loading;

        // Some inputs have no prompt text object, so each prompt is set only when present.
        if (NewSquadNameSprite.PromptText != null)
            NewSquadNameSprite.PromptText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.ClickToTypeName;

        if (NewSquadDescriptionSprite.PromptText != null)
            NewSquadDescriptionSprite.PromptText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.ClickToTypeDescription;

        if (SearchSquadNameContainsResultsSprite.PromptText != null)
            SearchSquadNameContainsResultsSprite.PromptText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.ClickToTypeSquadNameToSearch;

        if (SearchSquadNameNoResultsYetSprite.PromptText != null)
            SearchSquadNameNoResultsYetSprite.PromptText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.ClickToTypeSquadNameToSearch;

        NewSquadNameInEnglishWarningSprite.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadNameInEnglishPlease;
        // Derived from the current NewSquadType so that the label still matches after the form is
        // disabled and enabled again.
        NewSquadTypeSprite.text = L10N.GetLocalizedEnumTypeValueSquadType(NewSquadType);
    }

    /// <summary>
    /// Shows the creation cost on the create button. A null cost leaves the previous display. Only
    /// mineral costs are compared with the user's minerals; for example, a cost of 500 with 300
    /// minerals gets the unavailable style. Any other resource type always gets the available
    /// style.
    /// </summary>
    public void UpdateCreateSquadButton(CostValueType cost)
    {
        if (cost == null) return;

        var style = CreateCostAvailableStyle;
        if (cost.Type == ResourceType.minerals && cost.Value > MonoSingleton<UserInfo>.get.minerals)
        {
            style = CreateCostUnavailableStyle;
        }
        CreateSquadButtonCost.SetupCost(
            cost,
            style,
            true,
            TextAnchor.MiddleCenter);
    }

    /// <summary>
    /// Changes only the vertical anchored position and keeps x.
    /// </summary>
    private void SetButtonY(FX_Btn target, float y)
    {
        target.rectTransform.anchoredPosition = new Vector2(target.rectTransform.anchoredPosition.x, y);
    }

    /// <summary>
    /// Called only through ResetContentToInitial, after SetupSheetsButtons has captured the
    /// starting Y.
    /// </summary>
    private void ResetSheetButtonsOffset()
    {
        SetButtonY(SearchSquadButton, _sheetsButtonsInitialY);
        SetButtonY(CreateSquadButton, _sheetsButtonsInitialY);
        SetButtonY(JoinSquadButton, _sheetsButtonsInitialY);
    }

    /// <summary>
    /// Does nothing unless the search sheet is current. Hides both mode groups and the message
    /// panel, then enables the group for the given mode. NoResultsYet also shows the message panel.
    /// The mode is stored last.
    /// </summary>
    private void SetupSearchSquadContent(SearchSquadSheetMode mode)
    {
        if (CurrentSheet != SheetType.SearchSquad)
        {
            return;
        }
        DisableLogicalGroup(SearchSquadNoResultsYetGroupId);
        DisableLogicalGroup(SearchSquadContainsResultsGroupId);
	    MessagesPanel.gameObject.SetActive(false);
        switch (mode)
        {
            case SearchSquadSheetMode.NoResultsYet:
                EnableLogicalGroup(SearchSquadNoResultsYetGroupId);
                // Restores the accept text, which OnTextComplete replaces with the searching text.
                MessagePanelAcceptText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelAcceptText;
                MessagesPanel.gameObject.SetActive(true);
                break;
			case SearchSquadSheetMode.ContainsSearchResults:
				EnableLogicalGroup(SearchSquadContainsResultsGroupId);
				break;
        }
        _searchSheetMode = mode;
    }

    /// <summary>
    /// Copies the trimmed inputs into the public fields before raising the event, because the event
    /// itself carries no data, then stops any active editing.
    /// </summary>
    public void CreateSquadButtonClicked()
    {
        NewSquadName = NewSquadNameSprite.Message.Trim();
        NewSquadDescription = NewSquadDescriptionSprite.Message.Trim();
        InvokeUIAction(CreateSquadEvent, null);
        BreakInput();
    }

    /// <summary>
    /// Each tab button only assigns CurrentSheet; the setter does the rebuild.
    /// </summary>
    public void CreateSheetButtonClicked()
    {
        CurrentSheet = SheetType.CreateSquad;
    }

    public void JoinSheetButtonClicked()
    {
        CurrentSheet = SheetType.JoinSquad;
    }

    public void SearchSheetButtonClicked()
    {
        CurrentSheet = SheetType.SearchSquad;
    }

    /// <summary>
    /// Reads the input that belongs to the current mode. Empty text stops editing and restores the
    /// prompts. If the input is still being edited, it finishes through its own Enter path;
    /// otherwise OnTextComplete is called directly with the emulation flag.
    /// </summary>
    public void SearchSquadClicked()
    {
        FxTextInput target = SearchSheetMode == SearchSquadSheetMode.NoResultsYet
                           ? SearchSquadNameNoResultsYetSprite : SearchSquadNameContainsResultsSprite;
        string squadNameToSearch = target.Message;
        if (string.IsNullOrEmpty(squadNameToSearch))
        {
            BreakInputAndControlPromptText();
            return;
        }
        if (target.GetInputState() == InputState.READ_NOW)
        {
            target.SimulateEnterKeyPressed();
        }
        else
        {
            OnTextComplete(target, squadNameToSearch, true);
        }
    }

    /// <summary>
    /// Tags each item with the join widget types and clears old info messages. A non-empty array
    /// gets the info message on its first item, is cached and is refreshed. A null or empty array
    /// clears the cache, empties the list and hides the loading label.
    /// </summary>
    public void UpdateFindToJoinResults(SyncData.SquadInfo[] data)
    {
        SetTypesForSquadRandomScrollWidget(data);
        if (data != null && data.Length > 0)
        {
            SetInfoMessage(data);
            // The list holds the same SquadInfo objects, which SetupSheetsButtons casts back to an
            // array later.
            _joinSquadsSheetSquadsScrollItemData = data.Cast<IScrollItemData>().ToList();
            UpdateJoinSquadsSheetSquads();
        }
        else
        {
            _joinSquadsSheetSquadsScrollItemData = null;
            JoinSquadsSheetScrollList.Clear();
            JoinSquadSheetLoadingSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Switches the search sheet to results mode first, which only works on the search sheet. The
    /// given text goes into the loading label. If there are no results, that label is shown instead
    /// of the list, but only when the mode is ContainsSearchResults.
    /// </summary>
    public void UpdateSearchResults(SyncData.SquadInfo[] data, string text)
    {
        SetupSearchSquadContent(SearchSquadSheetMode.ContainsSearchResults);
        SearchSquadLoadingTextSprite.text = text;
        SetTypesForSquadInfoScrollWidget(data);
        if (data != null && data.Length > 0)
        {
            _searchSquadsSheetSquadsScrollItemData = data.Cast<IScrollItemData>().ToList();
            UpdateSearchSquadsSheetSquads();
        }
        else
        {
            _searchSquadsSheetSquadsScrollItemData = null;
            SearchSquadsSheetScrollList.Clear();
			if (SearchSheetMode == SearchSquadSheetMode.ContainsSearchResults)
			{
				SearchSquadLoadingTextSprite.gameObject.SetActive(true);
			}
        }
    }

    /// <summary>
    /// No payload; the listeners of OnCloseEvent decide what closing means.
    /// </summary>
    public void CloseButtonClicked()
    {
        InvokeUIAction(OnCloseEvent, null);
    }

    /// <summary>
    /// Steps to the generator's next badge, then stops any editing, like the other create-sheet
    /// arrows.
    /// </summary>
    public void NextBadgeClicked()
    {
        Badge.InitWithBadge (BadgeGenerator.Instance ().GetNextBadge ());
        BreakInput();
    }

    /// <summary>
    /// Mirror of NextBadgeClicked, using the generator's previous badge.
    /// </summary>
    public void PreviousBadgeClicked()
    {
        Badge.InitWithBadge (BadgeGenerator.Instance ().GetPreviousBadge ());
        BreakInput();
    }

    /// <summary>
    /// Changes the caller's SquadInfo objects in place, storing the inspector enum values as ints.
    /// </summary>
    private void SetTypesForSquadInfoScrollWidget(SyncData.SquadInfo[] data)
    {
        if (data == null)
        {
            return;
        }
        foreach (SyncData.SquadInfo squadInfo in data)
        {
            squadInfo.widget_using_type = (int) SquadInfoScrollWidgetUsingType;
            squadInfo.widget_visual_type = (int) SquadInfoScrollWidgetVisualType;
        }
    }

    /// <summary>
    /// Clearing info_message here means that after SetInfoMessage only the first item carries a
    /// message. This still holds when cached objects come through again.
    /// </summary>
    private void SetTypesForSquadRandomScrollWidget(SyncData.SquadInfo[] data)
    {
        if (data == null)
        {
            return;
        }
        foreach (SyncData.SquadInfo squadInfo in data)
        {
            squadInfo.info_message = null;
            squadInfo.widget_using_type = (int)JoinSquadScrollWidgetUsingType;
            squadInfo.widget_visual_type = (int)JoinSquadScrollWidgetVisualType;
        }
    }

    /// <summary>
    /// Subscribing here is harmless when already subscribed, thanks to the flag. The label stays
    /// visible until SearchSquadsSheetScrollPopulated hides it.
    /// </summary>
    private void  UpdateSearchSquadsSheetSquads()
    {
        SubscribeToSearchSquadsSheetScrollList();
        SearchSquadLoadingTextSprite.gameObject.SetActive(true);
        SearchSquadsSheetScrollList.Refresh(_searchSquadsSheetSquadsScrollItemData);
    }

    /// <summary>
    /// The loading label appears only while the join sheet is current, so a refresh made from
    /// another sheet does not show it.
    /// </summary>
    private void UpdateJoinSquadsSheetSquads()
    {
        SubscribeToJoinSquadsSheetScrollList();
        JoinSquadSheetLoadingSprite.gameObject.SetActive(CurrentSheet == SheetType.JoinSquad);
        JoinSquadsSheetScrollList.Refresh(_joinSquadsSheetSquadsScrollItemData);
    }

    /// <summary>
    /// Turns the join list object on once the base class has finished opening the form.
    /// </summary>
    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();
        JoinSquadsSheetScrollList.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unhighlights the stored widget and clears the reference so that it is not unselected twice.
    /// </summary>
    private void RemoveLastSelectedSquadItemSelection()
    {
        if (_selectedSquadItemWidget != null)
        {
            _selectedSquadItemWidget.Selected = false;
            _selectedSquadItemWidget = null;
        }
    }

    private void TypedItemClicked(object sender)
    {
        RemoveLastSelectedSquadItemSelection();
    }

    /// <summary>
    /// Scrolling either list drops the current selection.
    /// </summary>
    private void ScrollMovedHandler(object obj)
    {
        HideMenuButtonsAndUnselectLastSelectedSquadItem();
    }

    private void HideMenuButtonsAndUnselectLastSelectedSquadItem()
    {
        RemoveLastSelectedSquadItemSelection();
    }

    /// <summary>
    /// Walks up from the clicked UI element to its UITypedItemWidget. Clicks outside such a widget,
    /// or a sender that is not a UIBehaviour, are ignored.
    /// </summary>
    private void OptionalStepClicked(object sender)
    {
       UITypedItemWidget widget = FormUtility.FindParentObject<UITypedItemWidget>(sender as UnityEngine.EventSystems.UIBehaviour);

        if (widget == null)
        {
            return;
        }
        _searchSquadSheetSelectedSquad = widget.SquadInfo;
        InvokeUIAction(ViewSquadClickedEvent, new UIEventArgsWithObj(this, _searchSquadSheetSelectedSquad));
    }

    public void NextSquadTypeClicked()
    {
        ChangeType(1);
        BreakInput();
    }

    public void PreviousSquadTypeClicked()
    {
        ChangeType(-1);
        BreakInput();
    }

    /// <summary>
    /// Finds the current value by comparing enum names and then steps by direction with
    /// wrap-around. With 3 names: index 0 with -1 gives 2, and index 2 with +1 gives 3 % 3 = 0.
    /// Going back only wraps at index 0, so only steps of ±1 stay in range. If no name matches,
    /// nothing changes.
    /// </summary>
    private void ChangeType(int direction)
    {
        string[] squadTypeNames = Enum.GetNames(typeof(SquadType));
        for (int i = 0; i < squadTypeNames.Length; i++)
        {
            if (NewSquadType.ToString() == squadTypeNames[i])
            {
                int newSquadTypeIndex = direction <= 0 && i <= 0 ? squadTypeNames.Length - 1 : (i + direction) % squadTypeNames.Length;
                NewSquadType = (SquadType)Enum.Parse(typeof(SquadType), squadTypeNames[newSquadTypeIndex]);
                NewSquadTypeSprite.text = L10N.GetLocalizedEnumTypeValueSquadType(NewSquadType);
                break;
            }
        }
    }

    public void NextFamePointsClicked()
    {
        ChangeMinFame(INCREMENT_STEP);
        BreakInput();
    }

    public void PreviousFamePointsClicked()
    {
        ChangeMinFame(-INCREMENT_STEP);
        BreakInput();
    }

    /// <summary>
    /// Clamps to 0..4000 but wraps when the value already sits at an end. 4000 +100 clamps to 4000
    /// and was at the maximum, so it becomes 0. 0 -100 becomes 4000. 3950 +100 only clamps to 4000.
    /// </summary>
    private void ChangeMinFame(int change)
    {
        bool overMax = NewSquadMinFame == MAX_FAME;
        bool overMin = NewSquadMinFame == 0;
        NewSquadMinFame = Mathf.Clamp(NewSquadMinFame + change, 0, MAX_FAME);
        if (NewSquadMinFame == MAX_FAME && overMax)
        {
            NewSquadMinFame = 0;
        }
        else if (NewSquadMinFame == 0)
        {
            if (overMin)
            {
                NewSquadMinFame = MAX_FAME;
            }
        }
        // Formatted with TextHelper.ToDigitNumber, while InitialSheetsSetup writes plain ToString.
        NewSquadMinFameSprite.text = TextHelper.ToDigitNumber(NewSquadMinFame);
    }

    private void UpdateBadge(SyncData.Badge badge)
    {
        Badge.InitWithBadge(badge);
    }

    /// <summary>
    /// Empties both lists but keeps the cached data fields, so SetupSheetsButtons can refill them
    /// later.
    /// </summary>
    public void ResetScrollsPositions()
    {
        SearchSquadsSheetScrollList.Clear();
        JoinSquadsSheetScrollList.Clear();
    }

    #region InputControl

    private bool _subscribeToInputEvents;

    /// <summary>
    /// All four inputs share the same three handlers; the flag stops a second subscription.
    /// </summary>
    private void SubscribeToInputEvents()
    {
        if (_subscribeToInputEvents)
            return;
        SubscribeToInputEventsForTarget(NewSquadNameSprite);
        SubscribeToInputEventsForTarget(NewSquadDescriptionSprite);
        SubscribeToInputEventsForTarget(SearchSquadNameNoResultsYetSprite);
        SubscribeToInputEventsForTarget(SearchSquadNameContainsResultsSprite);

        _subscribeToInputEvents = true;
    }

    private void UnsubscribeFromInputEvents()
    {
        UnsubscribeFromInputEventsForTarget(NewSquadNameSprite);
        UnsubscribeFromInputEventsForTarget(NewSquadDescriptionSprite);
        UnsubscribeFromInputEventsForTarget(SearchSquadNameNoResultsYetSprite);
        UnsubscribeFromInputEventsForTarget(SearchSquadNameContainsResultsSprite);

        _subscribeToInputEvents = false;
    }

    /// <summary>
    /// Enter completion goes to OnTextComplete, non-English input goes to its handler, and the
    /// text-control hook returns the adjusted text to the input.
    /// </summary>
    private void SubscribeToInputEventsForTarget(FxTextInput Target)
    {
        Target.InputCompletedByEnterKeyEvent += OnTextComplete;
        Target.OnNotEnglishSymbolsEnteredEvent += NotEnglishSymbolsEnteredHandler;
        Target.InputOwnerTextControlEvent += ControlChatMessageMaxSymbolsCount;
    }

    private void UnsubscribeFromInputEventsForTarget(FxTextInput Target)
    {
        Target.InputCompletedByEnterKeyEvent -= OnTextComplete;
        Target.OnNotEnglishSymbolsEnteredEvent -= NotEnglishSymbolsEnteredHandler;
        Target.InputOwnerTextControlEvent -= ControlChatMessageMaxSymbolsCount;
    }

    /// <summary>
    /// Ignores empty text. Only the search sheet reacts, so pressing Enter in the create-sheet
    /// fields raises nothing here. In NoResultsYet mode the panel text changes to the searching
    /// text, and the query is copied into the results-mode input so it is still shown after the
    /// mode switch.
    /// </summary>
    private void OnTextComplete(FxTextInput sender, string text, bool enterKeyPressedEmulation = false)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        if (CurrentSheet == SheetType.SearchSquad)
        {
            if (SearchSheetMode == SearchSquadSheetMode.NoResultsYet)
            {
                MessagePanelAcceptText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelSearching;
                SearchSquadNameContainsResultsSprite.Message = text;
            }
            InvokeUIAction(SearchSheetSearchSquadButtonClickedEvent, new UIEventArgsWithObj(this, text));
        }
    }

    private void NotEnglishSymbolsEnteredHandler(FxTextInput sender)
    {
    }

    /// <summary>
    /// Collapses every run of two or more whitespace characters into one space, then cuts the text
    /// to the field's limit: the name limit for the three name inputs and the description limit for
    /// the description. For example, "Red   Wolves Pack" with a limit of 10 becomes "Red Wolves".
    /// </summary>
    private string ControlChatMessageMaxSymbolsCount(FxTextInput sender, string val)
    {
        val = System.Text.RegularExpressions.Regex.Replace(val, "\\s{2,}", " ");

        if (sender == NewSquadNameSprite || sender == SearchSquadNameNoResultsYetSprite || sender == SearchSquadNameContainsResultsSprite)
        {
            if (val.Length > ConfigConstants.squad_name_max_chars)
            {
                val = val.Substring(0, ConfigConstants.squad_name_max_chars);
            }
        }
        else if (sender == NewSquadDescriptionSprite)
        {
            if (val.Length > ConfigConstants.squad_description_max_chars)
            {
                val = val.Substring(0, ConfigConstants.squad_description_max_chars);
            }
        }
        return val;
    }

    /// <summary>
    /// Stops editing on each of the four inputs that is currently reading, except the one passed
    /// in. Null stops all of them. hideKeyboard is passed through to each input.
    /// </summary>
    public void BreakInput(FxTextInput exeption = null, bool hideKeyboard = true)
    {
        if (exeption != NewSquadNameSprite && NewSquadNameSprite.GetInputState() == InputState.READ_NOW)
        {
            NewSquadNameSprite.BreakInput(hideKeyboard);
        }
        if (exeption != NewSquadDescriptionSprite && NewSquadDescriptionSprite.GetInputState() == InputState.READ_NOW)
        {
            NewSquadDescriptionSprite.BreakInput(hideKeyboard);
        }
        if (exeption != SearchSquadNameNoResultsYetSprite && SearchSquadNameNoResultsYetSprite.GetInputState() == InputState.READ_NOW)
        {
            SearchSquadNameNoResultsYetSprite.BreakInput(hideKeyboard);
        }
        if (exeption != SearchSquadNameContainsResultsSprite && SearchSquadNameContainsResultsSprite.GetInputState() == InputState.READ_NOW)
        {
            SearchSquadNameContainsResultsSprite.BreakInput(hideKeyboard);
        }
    }

    /// <summary>
    /// Lets each input refresh its own prompt display.
    /// </summary>
    private void ControlPromptText()
    {
        NewSquadNameSprite.ControlPromptText();
        NewSquadDescriptionSprite.ControlPromptText();
        SearchSquadNameNoResultsYetSprite.ControlPromptText();
        SearchSquadNameContainsResultsSprite.ControlPromptText();
    }

    /// <summary>
    /// Used after an empty search and at the end of every sheet rebuild.
    /// </summary>
    private void BreakInputAndControlPromptText()
    {
        BreakInput();
        ControlPromptText();
    }

    /// <summary>
    /// Each trigger handler plays the same sound and then moves editing to the clicked input.
    /// </summary>
    private void OnNewSquadNameTriggerClicked(object sender)
    {
        MapView.PlaySound2D("gui", "text_output");
        StopOtherInputsAndStartThisInput(sender);
    }

    private void OnNewSquadDescriptionTriggerClicked(object sender)
    {
        MapView.PlaySound2D("gui", "text_output");
        StopOtherInputsAndStartThisInput(sender);
    }

    private void OnSearchSquadNameTriggerNoResultsYetClicked(object sender)
    {
        MapView.PlaySound2D("gui", "text_output");
        StopOtherInputsAndStartThisInput(sender);
    }

    private void OnSearchSquadNameTriggerContainsResultsClicked(object sender)
    {
        MapView.PlaySound2D("gui", "text_output");
        StopOtherInputsAndStartThisInput(sender);
    }

    /// <summary>
    /// Passes false so the keyboard is not told to hide while editing moves from one input to the
    /// target.
    /// </summary>
    private void StopOtherInputsAndStartThisInput(object sender)
    {
        FxTextInput target = sender as FxTextInput;
        BreakInput(target, false);
        target.BeginInput();
    }

    #endregion

    #region Sheets Setup, buttons, etc.

    /// <summary>
    /// Captures the starting Y on the first call, resets all tabs and groups, and then sets up the
    /// active tab: raised by the offset, not clickable, its group enabled and its cached data
    /// re-applied. Starting from Y 20 with offset 10, the active tab sits at 30 and the others at
    /// 20. Because the raise starts from the just-reset Y, repeated calls do not add up.
    /// </summary>
    public void SetupSheetsButtons()
    {
        if (_sheetsButtonsInitialY == int.MinValue)
        {
            _sheetsButtonsInitialY = SearchSquadButton.rectTransform.anchoredPosition.y;
        }
        ResetContentToInitial();
        switch (CurrentSheet)
        {
            case SheetType.JoinSquad:
                SetButtonY(JoinSquadButton, JoinSquadButton.rectTransform.anchoredPosition.y + SheetsActiveButtonsYOffset);
                JoinSquadButton.interactable = false;
                EnableLogicalGroup(JoinSquadSheetId);
                if (_joinSquadsSheetSquadsScrollItemData != null)
                {
                    // Rebuilds from the cache; since the join sheet is current, the loading label
                    // shows until the list populates.
                    UpdateFindToJoinResults(_joinSquadsSheetSquadsScrollItemData.Cast<SyncData.SquadInfo>().ToArray());
                }
                break;
            case SheetType.CreateSquad:
                SetButtonY(CreateSquadButton, CreateSquadButton.rectTransform.anchoredPosition.y + SheetsActiveButtonsYOffset);
                CreateSquadButton.interactable = false;
                EnableLogicalGroup(CreateSquadSheetId);
                break;
            case SheetType.SearchSquad:
                SetButtonY(SearchSquadButton, SearchSquadButton.rectTransform.anchoredPosition.y + SheetsActiveButtonsYOffset);
                SearchSquadButton.interactable = false;
                EnableLogicalGroup(SearchSquadSheetId);
                // Re-enables the group for the stored mode, because DisableAllLogicalGroups has
                // just cleared it.
                SetupSearchSquadContent(SearchSheetMode);
                if (SearchSheetMode == SearchSquadSheetMode.ContainsSearchResults && _searchSquadsSheetSquadsScrollItemData != null)
                {
                    // Shows the cached results again, reusing the label's current text.
                    UpdateSearchResults(_searchSquadsSheetSquadsScrollItemData.Cast<SyncData.SquadInfo>().ToArray(), SearchSquadLoadingTextSprite.text);
                }
                break;
        }
        HideMenuButtonsAndUnselectLastSelectedSquadItem();
        BreakInputAndControlPromptText();
    }

    /// <summary>
    /// Clears the state shared by all sheets before SetupSheetsButtons sets up the active one.
    /// </summary>
    private void ResetContentToInitial()
    {
        JoinSquadSheetLoadingSprite.gameObject.SetActive(false);
        ResetSheetButtonsOffset();
        SearchSquadButton.interactable = true;
        CreateSquadButton.interactable = true;
        JoinSquadButton.interactable = true;
        DisableAllLogicalGroups();
    }

    /// <summary>
    /// Only the first item gets the info message; UpdateFindToJoinResults has already cleared it on
    /// the others.
    /// </summary>
    private void SetInfoMessage(SyncData.SquadInfo[] data)
    {
        if (data != null && data.Length > 0)
        {
            data[0].info_message = GlobalConstants.FormSearchJoinCreateSquadConstants.SquadsWarInfoMessage;
        }
    }
    
    /// <summary>
    /// Tabs of the form; SetupSheetsButtons has one case for each.
    /// </summary>
    public enum SheetType
    {
        SearchSquad = 0,
        JoinSquad,
        CreateSquad
    }
    
    /// <summary>
    /// Sub-states of the search sheet: before any search, when the message panel is shown, and
    /// after results have arrived.
    /// </summary>
    public enum SearchSquadSheetMode
    {
        NoResultsYet = 0,
        ContainsSearchResults
    }

    #endregion
}
