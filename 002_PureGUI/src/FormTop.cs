/*
 * Drives a three-tab leaderboard window for squads, players and friends. Setting CurrentSheet
 * first resets all three tab buttons, sheets and scrolls to an idle state. It then lifts and
 * disables the chosen tab's button, shows its sheet, sizes the shared top border and raises
 * CurrentSheetChanged. Outside code pushes rows through UpdateTopPlayersData,
 * UpdateTopFriendsScrollData and UpdateSquadInfoData; each refills a private list, stamps widget
 * types on the items and refreshes the matching scroll, while a loading label stays up until that
 * scroll's initialized callback hides it. Row clicks record the selected player or squad and place
 * SelectedItemWidgetMenu beside the row, and the chosen menu button is later routed to the public
 * callbacks with that stored selection.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// class for top form
/// </summary>
public class FormTop : PureGUI.PureForm
{
    /// <summary>
    /// callbacks declarations
    /// </summary>
    public Callback OnCloseCallback;
    public Callback TopSquadsButtonClickedCallback;
    public Callback TopPlayersButtonClickedCallback;
    public Callback TopFriendsButtonClickedCallback;
    /// <summary>
    /// Invoked from SquadItemMenuButtonClicked_PureMessage with the uid of the currently selected
    /// player when the invite entry is chosen.
    /// </summary>
    public CallbackS InviteToSquadCallback;

    /// <summary>
    /// sprites declarations
    /// </summary>
    public PureGUI.PureWidget TopSquadsSheet;
    /// <summary>
    /// Only one of the three sheets is active at a time; ResetContentToInitial deactivates all of
    /// them and SetupSheetsButtons reactivates the one matching CurrentSheet.
    /// </summary>
    public PureGUI.PureWidget TopPlayersSheet;
    public PureGUI.PureWidget TopFriendsSheet;
    public PureGUI.PureButton TopSquadsButton;
    public PureGUI.PureButton TopPlayersButton;
    public PureGUI.PureButton TopFriendsButton;
    public PureGUI.PureLORLEBEXLabelWidget TopSquadsButtonText;
    public PureGUI.PureLORLEBEXLabelWidget TopPlayersButtonText;
    public PureGUI.PureLORLEBEXLabelWidget TopFriendsButtonText;
    public PureGUI.PureWidget CompetitionGroupWidget;
    /// <summary>
    /// Filled in order by UpdateTop5SquadsPrizesValues; prizes beyond this array's length are
    /// skipped, and labels beyond the prize count keep whatever text they had before.
    /// </summary>
    public PureGUI.PureLORLEBEXLabelWidget[] PlacesPrizeTextTop5Squads_;
    /// <summary>
    /// Toggled only by ShowNextChallangeTimerProgress and HideNextChallangeTimerProgress;
    /// SetProgress updates its contents without changing its visibility.
    /// </summary>
    public PureGUI.PureWidget NextChallengeTimerGroup;
    /// <summary>
    /// width of windows border
    /// </summary>
    public float TopPlayersAndFriendsWindowsTopBorderWidth;
    /// <summary>
    /// Only the squads sheet uses this width; the players and friends sheets both use
    /// TopPlayersAndFriendsWindowsTopBorderWidth.
    /// </summary>
    public float TopSquadsAndFriendsWindowsTopBorderWidth;

    /// <summary>
    /// Shared by all three sheets; its width is reassigned on every sheet setup and then pushed
    /// with UpdateTransform.
    /// </summary>
    public PureGUI.PureWidget WindowsTopBorder;
    /// <summary>
    /// styles declarations
    /// </summary>
    public exSpriteFontStyle WhiteFontStyle;
    /// <summary>
    /// BlueFontStyle is applied to every tab label on reset, and WhiteFontStyle then marks only the
    /// active tab's label.
    /// </summary>
    public exSpriteFontStyle BlueFontStyle;

    /// <summary>
    /// squad info widget menu - for clicked squad info widget
    /// </summary>
    public SquadItemWidgetMenu SelectedItemWidgetMenu;
    /// <summary>
    /// squad has competition title text
    /// </summary>
    public PureGUI.PureLORLEBEXLabelWidget SquadCompetitionTitleText;
    /// <summary>
    /// These three labels are set from constants in LocalizeLocalizableSpritesTexts on every
    /// enable.
    /// </summary>
    public PureGUI.PureLORLEBEXLabelWidget SquadCompetitionEndsInText;
    public PureGUI.PureLORLEBEXLabelWidget SquadCompetitionLabelText;

    /// <summary>
    /// for "view squad" button on selected top players or friends
    /// </summary>
    public bool ShowAttackButton;
	
	/// <summary>
    /// y offset for all three buttons when it is active
    /// </summary>
	public int SheetsActiveButtonsYOffset;

    /// <summary>
    /// current sheet changed callback
    /// </summary>
    public Callback CurrentSheetChanged;

    #region Properties
    /// <summary>
    /// index of the current player in the top players scroll
    /// </summary>
    [HideInInspector]
    public int MyIndex = -1; 
    /// <summary>
    /// current sheet field
    /// </summary>
    private SheetType _currentSheet = SheetType.TopSquads;

    /// <summary>
    /// lists for storing scroll items data
    /// </summary>
    private List<PureGUI.IScrollItemData> _topPlayersScrollItemData = new List<PureGUI.IScrollItemData>();
    /// <summary>
    /// Each of these lists is cleared and refilled on every data update, and the same list instance
    /// is handed to the scroll's Refresh.
    /// </summary>
    private List<PureGUI.IScrollItemData> _topFriendsScrollItemData = new List<PureGUI.IScrollItemData>();
    private List<PureGUI.IScrollItemData> _topSquadsScrollItemData = new List<PureGUI.IScrollItemData>();

    /// <summary>
    /// buttons initial vertical position
    /// </summary>
    private float _sheetsButtonsInitialY = int.MinValue;

    /// <summary>
    /// variables for keeping collected state of scrolls
    /// </summary>
    private bool _topPlayersScrollInitializedSubscribed = false;
    /// <summary>
    /// Guards against attaching the same initialized handler twice when data is refreshed again
    /// before the scroll reports that it is initialized.
    /// </summary>
    private bool _topFriendsScrollInitializedSubscribed = false;
    private bool _topSquadsScrollInitializedSubscribed = false;
    #endregion

    #region MainProperties
    /// <summary>
    /// The setter reruns the full sheet layout and raises CurrentSheetChanged on every assignment,
    /// even when the value is unchanged.
    /// </summary>
    public SheetType CurrentSheet
    {
        get {return _currentSheet;}
        set
        {
            _currentSheet = value;
            // The field is stored first because SetupSheetsButtons switches on CurrentSheet.
            SetupSheetsButtonsGenerateChangedEvent();
        }
    }

    /// <summary>
    /// helper method
    /// </summary>
    private void SetupSheetsButtonsGenerateChangedEvent()
    {
        // Layout runs before the event, so CurrentSheetChanged listeners see the final buttons,
        // sheets and border.
        SetupSheetsButtons();
        OnSheetChanged();
    }

    /// <summary>
    /// event helper method
    /// </summary>
    private void OnSheetChanged()
    {
        // No listener may be attached, so the delegate is checked before it is invoked.
        if(CurrentSheetChanged != null)
        {
            CurrentSheetChanged();
        }
    }
    #endregion

    #region MonoBehaviourEvents
    /// <summary>
    /// On every enable the button texts are localized again and offset-change listeners are
    /// attached to all three scrolls.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        LocalizeLocalizableSpritesTexts();
        // Paired with UnsubscribeScrollFromOnOffsetChanged in OnDisable, so each enable and
        // disable cycle adds and removes the handler once.
        SubscribeScrollsOnOffsetChanged();
    }

    protected override void OnDisable()
    {
        // Dropping the squad reference means a later HideSelectedSquad returns early instead of
        // clearing that squad's selected flag.
        _selectedSquadInfo = null;
        base.OnDisable();
        UnsubscribeScrollFromOnOffsetChanged();
        // The initialized handlers are detached and their flags reset, so the next data update
        // after re-enabling subscribes again.
        UnsubscribeFromTopPlayersScrollInitialized();
        UnsubscribeFromTopFriendsScrollInitialized();
        UnsubscribeFromTopSquadsScrollInitialized();
    }
    #endregion

    #region ScrollVariablesProcessing

    /// <summary>
    /// subscribing and unsubscribing event families
    /// </summary>
    private void SubscribeScrollsOnOffsetChanged()
    {
        // All three scrolls share ScrollMovedHandler, so moving any of them clears the selection
        // and closes the item menu.
        TopPlayersScroll.OnOffsetChanged += ScrollMovedHandler;
        TopFriendsScroll.OnOffsetChanged += ScrollMovedHandler;
        TopSquadsScroll.OnOffsetChanged += ScrollMovedHandler;
    }

    private void UnsubscribeScrollFromOnOffsetChanged()
    {
        TopPlayersScroll.OnOffsetChanged -= ScrollMovedHandler;
        TopFriendsScroll.OnOffsetChanged -= ScrollMovedHandler;
        TopSquadsScroll.OnOffsetChanged -= ScrollMovedHandler;
    }

    /// <summary>
    /// subscribing and unsubscribing to scrolls initialized event
    /// </summary>
    private void SubscribeToTopPlayersScrollInitialized()
    {
        // The flag makes repeated calls add the handler only once until an unsubscribe resets it.
        if (_topPlayersScrollInitializedSubscribed) return;
        TopPlayersScroll.ScrollInitializedCallback += TopPlayersScrollInitizalized;
        _topPlayersScrollInitializedSubscribed = true;
    }

    private void UnsubscribeFromTopPlayersScrollInitialized()
    {
        // Detaches without checking the flag and always clears it, so it is also called from
        // OnDisable when nothing was attached.
        TopPlayersScroll.ScrollInitializedCallback -= TopPlayersScrollInitizalized;
        _topPlayersScrollInitializedSubscribed = false;
    }

    private void SubscribeToTopFriendsScrollInitialized()
    {
        if (_topFriendsScrollInitializedSubscribed) return;
        TopFriendsScroll.ScrollInitializedCallback += TopFriendsScrollInitizalized;
        _topFriendsScrollInitializedSubscribed = true;
    }
    private void UnsubscribeFromTopFriendsScrollInitialized()
    {
        TopFriendsScroll.ScrollInitializedCallback -= TopFriendsScrollInitizalized;
        _topFriendsScrollInitializedSubscribed = false;
    }

    private void SubscribeToTopSquadsScrollInitialized()
    {
        if (_topSquadsScrollInitializedSubscribed) return;
        TopSquadsScroll.ScrollInitializedCallback += TopSquadsScrollInitialized;
        _topSquadsScrollInitializedSubscribed = true;
    }
    private void UnsubscribeFromTopSquadsScrollInitialized()
    {
        TopSquadsScroll.ScrollInitializedCallback -= TopSquadsScrollInitialized;
        _topSquadsScrollInitializedSubscribed = false;
    }
    #endregion

    /// <summary>
    /// localization helper method
    /// </summary>
    private void LocalizeLocalizableSpritesTexts()
    {
        // The text comes from GlobalConstants on each OnEnable rather than from the values set in
        // the inspector.
        TopSquadsButtonText.Text = GlobalConstants.FormTopConstants.ButtonTopSquadsText;
        TopPlayersButtonText.Text = GlobalConstants.FormTopConstants.ButtonTopPlayersText;
        TopFriendsButtonText.Text = GlobalConstants.FormTopConstants.ButtonTopFriendsText;

        // Both find-me buttons for players and friends share one string; the squads sheet uses its
        // own find-my-squad text.
        TopFriendsFindMeButtonText.Text = GlobalConstants.FormTopConstants.FindMeButtonText;
        TopPlayersFindMeButtonText.Text = GlobalConstants.FormTopConstants.FindMeButtonText;
        TopSquadsFindMySquadButtonText.Text = GlobalConstants.FormTopConstants.FindMySquadButtonText;

        TopPlayersLoadingText.Text = GlobalConstants.FormTopConstants.LoadingText;
        TopFriendsLoadingText.Text = GlobalConstants.FormTopConstants.LoadingText;
        TopSquadsLoadingText.Text = GlobalConstants.FormTopConstants.LoadingText;

        SquadCompetitionTitleText.Text = GlobalConstants.FormTopConstants.SquadCompetitionTitle;
        SquadCompetitionEndsInText.Text = GlobalConstants.FormTopConstants.EndsIn;
        SquadCompetitionLabelText.TextWithColor = GlobalConstants.FormTopConstants.SquadCompetitionLabel;
    }

    /// <summary>
    /// scroll initialized callback methods
    /// </summary>
    private void TopSquadsScrollInitialized(object obj)
    {
        // The first initialized event after a refresh hides the loading label and detaches itself,
        // so only a new data update that resubscribes will hide the label again.
        TopSquadsLoadingText.Active = false;
        UnsubscribeFromTopSquadsScrollInitialized();
    }

    private void TopFriendsScrollInitizalized(object obj)
    {
        TopFriendsLoadingText.Active = false;
        UnsubscribeFromTopFriendsScrollInitialized();
    }

    private void TopPlayersScrollInitizalized(object obj)
    {
        TopPlayersLoadingText.Active = false;
        UnsubscribeFromTopPlayersScrollInitialized();
    }

    /// <summary>
    /// sheets buttons setup helper method
    /// </summary>
    private void SetupSheetsButtons()
    {
        // The int.MinValue sentinel marks the rest position as not yet captured; the first call
        // records TopSquadsButton's Y, and all three buttons are later reset to that single value.
        if (_sheetsButtonsInitialY == int.MinValue)
        {
            _sheetsButtonsInitialY = TopSquadsButton.Transform.Y;
        }

        // Every button returns to its rest Y before the active one is offset, so the lift never
        // accumulates: with rest Y 100 and offset 10 the active button lands at 90 on every call,
        // never 80.
        ResetContentToInitial();

        switch (CurrentSheet)
        {
            case SheetType.TopSquads:
                // Disabling the active tab's button means clicking the current tab sends no
                // further click.
                TopSquadsButton.Transform.Y -= SheetsActiveButtonsYOffset;
                TopSquadsButton.Enabled = false;
                TopSquadsButtonText.FontStyle = WhiteFontStyle;
                TopSquadsSheet.Active = true;
                // UpdateTransform is needed after changing the width for the border to take the
                // new size.
                WindowsTopBorder.Transform.Width = TopSquadsAndFriendsWindowsTopBorderWidth;
                WindowsTopBorder.Transform.UpdateTransform();
                break;
            case SheetType.TopPlayers:
                TopPlayersButton.Transform.Y -= SheetsActiveButtonsYOffset;
                TopPlayersButton.Enabled = false;
                TopPlayersButtonText.FontStyle = WhiteFontStyle;
                TopPlayersSheet.Active = true;
                WindowsTopBorder.Transform.Width = TopPlayersAndFriendsWindowsTopBorderWidth;

                // The platform check shows exactly one of the three leaderboard buttons on
                // android, iphone or amazon, and hides all three on any other platform.
                TopPlayersLeaderBoardButton.Active =
                    PlatformHelper.currentPlatform() == Platforms.android;
                TopPlayersGCLeaderBoardButton.Active =
                    PlatformHelper.currentPlatform() == Platforms.iphone;
                TopPlayersAmazonLeaderBoardButton.Active =
                    PlatformHelper.currentPlatform() == Platforms.amazon;
                WindowsTopBorder.Transform.UpdateTransform();
                break;
            case SheetType.TopFriends:
                TopFriendsButton.Transform.Y -= SheetsActiveButtonsYOffset;
                TopFriendsButton.Enabled = false;
                TopFriendsButtonText.FontStyle = WhiteFontStyle;
                TopFriendsSheet.Active = true;
                WindowsTopBorder.Transform.Width = TopPlayersAndFriendsWindowsTopBorderWidth;
                WindowsTopBorder.Transform.Width = TopPlayersAndFriendsWindowsTopBorderWidth;

                TopFriendsLeaderBoardButton.Active =
                    PlatformHelper.currentPlatform() == Platforms.android;
                TopFriendsGCLeaderBoardButton.Active =
                    PlatformHelper.currentPlatform() == Platforms.iphone;
                TopFriendsAmazonLeaderBoardButton.Active =
                    PlatformHelper.currentPlatform() == Platforms.amazon;

                WindowsTopBorder.Transform.UpdateTransform();
                break;
            default:
                break;
        }
        // The buttons' Y values were changed above, so their transforms are refreshed only after
        // the switch.
        UpdateButtonsGroupsTransforms();
        // Every sheet setup, including the one triggered from UpdateWidgets, closes the item menu
        // and clears any squad selection.
        SelectedItemWidgetMenu.Hide();
        HideSelectedSquad();
    }

    /// <summary>
    /// helper method for updating transforms of sheets buttons
    /// </summary>
    private void UpdateButtonsGroupsTransforms()
    {
        TopSquadsButton.Transform.UpdateTransform();
        TopPlayersButton.Transform.UpdateTransform();
        TopFriendsButton.Transform.UpdateTransform();
    }

    /// <summary>
    /// Resets content to initial state
    /// </summary>
    private void ResetContentToInitial()
    {
        // Every tab is enabled here, and SetupSheetsButtons then disables only the active one.
        TopSquadsButton.Enabled = true;
        TopPlayersButton.Enabled = true;
        TopFriendsButton.Enabled = true;

        TopSquadsButtonText.FontStyle = BlueFontStyle;
        TopPlayersButtonText.FontStyle = BlueFontStyle;
        TopFriendsButtonText.FontStyle = BlueFontStyle;

        TopPlayersSheet.Active = false;
        TopFriendsSheet.Active = false;
        TopSquadsSheet.Active = false;

        ResetSheetButtonsOffset();
        // All scrolls are hidden and loading labels shown, so after a sheet switch a scroll stays
        // hidden until its Update data method reactivates it.
        DisableAllScrolls();
    }

    /// <summary>
    /// helper methof for sheets buttons vertical offset resetting
    /// </summary>
    private void ResetSheetButtonsOffset()
    {
        TopSquadsButton.Transform.Y = _sheetsButtonsInitialY;
        TopPlayersButton.Transform.Y = _sheetsButtonsInitialY;
        TopFriendsButton.Transform.Y = _sheetsButtonsInitialY;
    }

    #region topSquadsPlayersFriendsScrollSectionMessages
    /// <summary>
    /// message methods for top squads, players and friends scroll control
    /// </summary>
    private void TopSquadsSheetButtonClicked_PureMessage(object sender)
    {
        // The sheet is switched before the outside callback runs, so that callback sees the new
        // layout and CurrentSheet value.
        CurrentSheet = SheetType.TopSquads;
        if (TopSquadsButtonClickedCallback != null)
        {
            TopSquadsButtonClickedCallback();
        }
    }

    private void TopPlayersSheetButtonClicked_PureMessage(object sender)
    {
        CurrentSheet = SheetType.TopPlayers;
        if (TopPlayersButtonClickedCallback != null)
        {
            TopPlayersButtonClickedCallback();
        }
    }

    private void TopFriendsSheetButtonClicked_PureMessage(object sender)
    {
        CurrentSheet = SheetType.TopFriends;
        if (TopFriendsButtonClickedCallback != null)
        {
            TopFriendsButtonClickedCallback();
        }
    }

    //close button clicked processing
    public void CloseButtonClicked_PureMessage(object sender)
    {
        // Selection is cleared and the menu hidden before OnCloseCallback, so the form never
        // closes with a row menu still open.
        HideSelectedSquad();
        SelectedItemWidgetMenu.Hide();
        if (OnCloseCallback != null)
        {
            OnCloseCallback();
        }
    }

    #endregion

    #region TopPlayersScroll
    /// <summary>
    /// info about selected top player
    /// </summary>
    private string _playerUid;
    /// <summary>
    /// Zero stands for no squad; ResetSelectedInfo writes 0, and the item menu offers View Squad
    /// only when this value is nonzero.
    /// </summary>
    private int _playerSquadId;

    /// <summary>
    /// Holds the squad id of the last clicked player row, or 0 after the selection is reset.
    /// </summary>
    public int PlayerSquadId
    {
        get { return _playerSquadId; }
    }
    /// <summary>
    /// callback methods
    /// </summary>
    public Callback LeaderBoardCallback;

    /// <summary>
    /// top players sheet references
    /// </summary>
    public PureGUI.PureLORLEBEXLabelWidget TopPlayersLoadingText;
    public CallbackS OnVisitCallback;
    public CallbackS OnAttackCallback;
    public CallbackSquad OnViewSquadCallback;

    public PureGUI.PureScrollList TopPlayersScroll;
    public PureGUI.PureButton TopPlayersFindMeButton;
    public PureGUI.PureLORLEBEXLabelWidget TopPlayersFindMeButtonText;

    public PureGUI.PureButton TopPlayersLeaderBoardButton;
    public PureGUI.PureLORLEBEXLabelWidget TopPlayersLeaderBoardText;

    public PureGUI.PureButton TopPlayersGCLeaderBoardButton;
    public PureGUI.PureLORLEBEXLabelWidget TopPlayersGCLeaderBoardText;

	public PureGUI.PureButton TopPlayersAmazonLeaderBoardButton;
	public PureGUI.PureLORLEBEXLabelWidget TopPlayersAmazonLeaderBoardText;

    /// <summary>
    /// The same using and visual types are stamped on both top players and top friends items.
    /// </summary>
    public SquadItemWidget.WidgetUsingType TopPlayersAndTopFriendsScrollWidgetUsingType;
    public SquadItemWidget.WidgetVisualType TopPlayersAndTopFriendsScrollWidgetVisualType;

    /// <summary>
    /// Fills the list first and then refreshes the scroll, which reads the list that was just
    /// filled.
    /// </summary>
    public void UpdateTopPlayersData(List<TopPlayersItem> data)
    {
        SetTypesForTopPlayersScrollWidgetsAndFillTopPlayersScrollItemData(data);
        UpdateTopPlayersScroll();
    }

    /// <summary>
    /// initialization methods for scroll widgets and data
    /// </summary>
    /// <param name="data"></param>
    private void SetTypesForTopPlayersScrollWidgetsAndFillTopPlayersScrollItemData(List<TopPlayersItem> data)
    {
        // The list is cleared before the null check, so null input leaves it empty and
        // UpdateTopPlayersScroll then shows the data-not-received text.
        _topPlayersScrollItemData.Clear();

        if (data == null) return;
        TopPlayersItem topPlayerItem;
        for (int i = 0; i < data.Count; i++)
        {
            topPlayerItem = data[i];
            _topPlayersScrollItemData.Add(topPlayerItem);
            // The enum values are stored on each item as ints after it is added to the list.
            topPlayerItem.widget_using_type = (int)TopPlayersAndTopFriendsScrollWidgetUsingType;
            topPlayerItem.widget_visual_type = (int)TopPlayersAndTopFriendsScrollWidgetVisualType;
        }
    }

    /// <summary>
    /// Leaderboard texts depend on SocialUser.has_gc(): when it is true they read as leaderboard
    /// labels, otherwise as sign-in labels. The method ends by rerunning the sheet layout, which
    /// also hides every scroll and shows all loading labels.
    /// </summary>
    public override void UpdateWidgets()
    {
        TopPlayersLeaderBoardText.Text =
            MonoSingleton<SocialAPI>.get.SocialUser.has_gc() ?
            GlobalConstants.FormTopConstants.LeaderboardButtonText :
            GlobalConstants.FormTopConstants.SingInButtonText;
        // The friends sheet copies the players labels, so both sheets always show the same
        // leaderboard text.
        TopFriendsLeaderBoardText.Text = TopPlayersLeaderBoardText.Text;

        TopPlayersGCLeaderBoardText.Text =
            MonoSingleton<SocialAPI>.get.SocialUser.has_gc()?
            GlobalConstants.FormTopConstants.GCLeaderboardButtonText:
            GlobalConstants.FormTopConstants.SingInGCButtonText;
        TopFriendsGCLeaderBoardText.Text = TopPlayersGCLeaderBoardText.Text;

        TopPlayersAmazonLeaderBoardText.Text =
            MonoSingleton<SocialAPI>.get.SocialUser.has_gc() ?
            GlobalConstants.FormTopConstants.LeaderboardButtonText :
            GlobalConstants.FormTopConstants.SingInButtonText;
        TopFriendsAmazonLeaderBoardText.Text = TopPlayersAmazonLeaderBoardText.Text;

        // Raises CurrentSheetChanged as well, even though the sheet itself did not change.
        SetupSheetsButtonsGenerateChangedEvent();
    }

    private void LeaderBoardClicked_PureMessage()
    {
        if (LeaderBoardCallback != null)
        {
            LeaderBoardCallback();
        }
    }
    #endregion

    #region scrollMethodsAticipeHelperMethods
    /// <summary>
    /// item scroll callback
    /// </summary>
    /// <param name="obj"></param>
    private void ScrollMovedHandler(object obj)
    {
        // Any offset change on any of the three scrolls clears the selection, because the menu was
        // placed for the row's old position.
        HideSelectedSquad();
        SelectedItemWidgetMenu.Hide();
    }
    /// <summary>
    /// on attack button clicked callback
    /// </summary>
    /// <param name="sender"></param>
    private void AttackButtonClicked_PureMessage(object sender)
    {
        // With a player selected, _selectedSquadInfo is null, so HideSelectedSquad returns early
        // and _playerUid still holds the uid passed below.
        HideSelectedSquad();
        SelectedItemWidgetMenu.Hide();
        if (OnAttackCallback != null)
        {
            OnAttackCallback(_playerUid);
        }
    }

    /// <summary>
    /// on visit button clicked callback
    /// </summary>
    /// <param name="sender"></param>
    private void VisitButtonClicked_PureMessage(object sender)
    {
        HideSelectedSquad();
        SelectedItemWidgetMenu.Hide();
        if (OnVisitCallback != null)
        {
            OnVisitCallback(_playerUid);
        }
    }

    /// <summary>
    /// find me button callback
    /// </summary>
    /// <param name="sender"></param>
    public void FindMeButtonClicked_PureMessage(object sender)
    {
        HideSelectedSquad();
        SelectedItemWidgetMenu.Hide();

        // This is the slot that places the user's row in the middle of the view: 7 visible rows
        // give 3, and 6 give 2.
        int middleIndex =
            TopPlayersScroll.VisibleItems % 2 != 0 ?
            TopPlayersScroll.VisibleItems / 2 :
            (TopPlayersScroll.VisibleItems / 2) - 1;

        // With 7 visible rows and MyIndex 20, scrolling to 17 shows rows 17 to 23 with row 20 in
        // the middle slot; an index at or above the top, including the default -1, scrolls to 0.
        if (MyIndex > middleIndex)
        {
            TopPlayersScroll.ScrollTo(MyIndex - middleIndex, true);
        }
        else
        {
            TopPlayersScroll.ScrollTo(0, true);
        }
    }

    /// <summary>
    /// method to update top players scroll
    /// </summary>
    private void UpdateTopPlayersScroll()
    {
        // The scroll is hidden and the loading text reset before every refresh, so stale rows are
        // not shown while new data loads.
        TopPlayersScroll.Active = false;
        TopPlayersLoadingText.Active = true;
        TopPlayersLoadingText.Text = GlobalConstants.FormTopConstants.LoadingText;

        if (_topPlayersScrollItemData != null && _topPlayersScrollItemData.Count > 0)
        {
            // The initialized handler is attached before Refresh, so it is in place whenever the
            // scroll raises the callback.
            SubscribeToTopPlayersScrollInitialized();
            TopPlayersScroll.Active = true;
            TopPlayersScroll.Refresh(_topPlayersScrollItemData);
        }
        else
        {
            // On null or empty data the loading label stays visible and shows the
            // data-not-received text instead of the loading text.
            TopPlayersLoadingText.Text = GlobalConstants.FormTopConstants.DataNotReceivedLoadingText;
        }
    }
    #endregion

    #region TopFriendsScroll
    public PureGUI.PureLORLEBEXLabelWidget TopFriendsLoadingText;
    public PureGUI.PureScrollList TopFriendsScroll;
    public PureGUI.PureButton TopFriendsFindMeButton;
    public PureGUI.PureLORLEBEXLabelWidget TopFriendsFindMeButtonText;

    public PureGUI.PureButton TopFriendsLeaderBoardButton;
    public PureGUI.PureLORLEBEXLabelWidget TopFriendsLeaderBoardText;

    public PureGUI.PureButton TopFriendsGCLeaderBoardButton;
    public PureGUI.PureLORLEBEXLabelWidget TopFriendsGCLeaderBoardText;

    public PureGUI.PureButton TopFriendsAmazonLeaderBoardButton;
    public PureGUI.PureLORLEBEXLabelWidget TopFriendsAmazonLeaderBoardText;

    /// <summary>
    /// Works like the players fill method, but targets the friends list with the same widget types.
    /// </summary>
    private void SetTypesForTopFriendsScrollWidgetsAndFillTopPlayersScrollItemData(List<TopPlayersItem> data)
    {
        _topFriendsScrollItemData.Clear();

        if (data == null) return;
        TopPlayersItem topPlayerItem;
        for (int i = 0; i < data.Count; i++)
        {
            topPlayerItem = data[i];
            _topFriendsScrollItemData.Add(topPlayerItem);
            topPlayerItem.widget_using_type = (int)TopPlayersAndTopFriendsScrollWidgetUsingType;
            topPlayerItem.widget_visual_type = (int)TopPlayersAndTopFriendsScrollWidgetVisualType;
        }
    }

    /// <summary>
    /// update top friends scroll with new data
    /// </summary>
    /// <param name="friends"></param>
    public void UpdateTopFriendsScrollData(List<TopPlayersItem> friends)
    {
        // Unlike the players path, empty friends data hides the loading label entirely instead of
        // showing a not-received message.
        SetTypesForTopFriendsScrollWidgetsAndFillTopPlayersScrollItemData(friends);

        TopFriendsLoadingText.Active = true;
        TopFriendsScroll.Active = false;

        if (_topFriendsScrollItemData != null && _topFriendsScrollItemData.Count > 0)
        {
            SubscribeToTopFriendsScrollInitialized();
            TopFriendsScroll.Active = true;
            TopFriendsScroll.Refresh(_topFriendsScrollItemData);
        }
        else
        {
            TopFriendsLoadingText.Active = false;
        }
    }
    
    #endregion

    #region TopFriendsScrollActions
    /// <summary>
    /// find me button callback
    /// </summary>
    /// <param name="sender"></param>
    public void FindMeButtonClickedTopFriends_PureMessage(object sender)
    {
        // Returns before touching the selection when the friends scroll has no rows.
        if (TopFriendsScroll.ItemsData == null || TopFriendsScroll.ItemsData.Count == 0) return;
        
        HideSelectedSquad();
        SelectedItemWidgetMenu.Hide();

        int middleIndex =
            TopFriendsScroll.VisibleItems % 2 != 0 ?
            TopFriendsScroll.VisibleItems / 2 :
            (TopFriendsScroll.VisibleItems / 2) - 1;

        // Finds the local user's row by comparing each item's Uid with UserInfo.uniqueIdentifier;
        // if no row matches, -1 is never above middleIndex, so the scroll goes to 0.
        int mindIndex =
            TopFriendsScroll.ItemsData.FindIndex(
            f => (f as TopPlayersItem).Uid == MonoSingleton<UserInfo>.get.uniqueIdentifier);

        // This uses the same middle-slot math as the players find-me button, except that the index
        // is searched for instead of read from MyIndex.
        if (mindIndex > middleIndex)
        {
            TopFriendsScroll.ScrollTo(mindIndex - middleIndex, true);
        }
        else
        {
            TopFriendsScroll.ScrollTo(0, true);
        }
    }
    #endregion

    #region topSquadsScroll
    /// <summary>
    /// loading information text sprite
    /// </summary>
    public PureGUI.PureLORLEBEXLabelWidget TopSquadsLoadingText;

    public PureGUI.PureScrollList TopSquadsScroll;

    /// <summary>
    /// Exposes the live internal list, so callers see its contents replaced on the next
    /// UpdateSquadInfoData.
    /// </summary>
    public List<PureGUI.IScrollItemData> TopSquadsScrollItemData { get { return _topSquadsScrollItemData; } }

    public SquadItemWidget.WidgetUsingType SquadInfoScrollWidgetUsingType;
    public SquadItemWidget.WidgetVisualType SquadInfoScrollWidgetVisualType;

    /// <summary>
    /// find my squad button references
    /// </summary>
    public PureGUI.PureButton TopSquadsFindMySquadButton;
    public PureGUI.PureLORLEBEXLabelWidget TopSquadsFindMySquadButtonText;
    /// <summary>
    /// Set when a squad row is clicked, cleared by ResetSelectedInfo and OnDisable, and passed to
    /// OnViewSquadCallback.
    /// </summary>
    private SyncData.SquadInfo _selectedSquadInfo;
    private SyncData.SquadInfo[] _topSquadsInfoData;

    /// <summary>
    /// squad info setup data
    /// </summary>
    /// <param name="data"></param>
    public void UpdateSquadInfoData(SyncData.SquadInfo[] data)
    {
        // Prize labels are updated before the rows, and each of the three steps runs on every
        // call, whatever data is passed in.
        UpdateTop5SquadsPrizesValues();
        SetTypesForSquadRandomScrollWidgetsAndFillTopSquadsScrollItemData(data);
        UpdateTopSquadsScrollList();
    }

    /// <summary>
    /// squad competition helper method for updating top squads prizes
    /// </summary>
    private void UpdateTop5SquadsPrizesValues()
    {
        // Reads the prize array from config under the nested keys top_challenges, squads_biweekly
        // and prizes each time squad data arrives.
        int[] prizes = MonoSingleton<Config>.get.Value<int[]>(
            new string[] { "top_challenges", "squads_biweekly", "prizes" });
        
        // A missing or empty prize list hides the whole competition group.
        if (prizes == null || prizes.Length == 0)
        {
            CompetitionGroupWidget.Active = false;
            return;
        }

        // With 3 prizes and 5 labels, labels 0 to 2 get formatted numbers and labels 3 and 4 keep
        // their previous text.
        for(int i = 0; i < prizes.Length; i++)
        {
            if(i < PlacesPrizeTextTop5Squads_.Length)
            {
                PlacesPrizeTextTop5Squads_[i].Text = PureGUI.PureTextHelper.ToDigitNumber(prizes[i]);
            }
        }
        CompetitionGroupWidget.Active = true;
    }

    /// <summary>
    /// helper method for updating top squads scroll data
    /// </summary>
    private void UpdateTopSquadsScrollList()
    {
        // Mirrors the players refresh: the scroll is hidden and the loading label shown before the
        // data is checked.
        TopSquadsLoadingText.Active = true;
        TopSquadsLoadingText.Text = GlobalConstants.FormTopConstants.LoadingText;
        TopSquadsScroll.Active = false;

        if (_topSquadsScrollItemData != null && _topSquadsScrollItemData.Count > 0)
        {
            SubscribeToTopSquadsScrollInitialized();
            TopSquadsScroll.Active = true;
            TopSquadsScroll.Refresh(_topSquadsScrollItemData);
        }
        else
        {
            // Empty squad data hides the loading label without any message.
            TopSquadsLoadingText.Active = false;
        }
    }

    /// <summary>
    /// squad info setup
    /// </summary>
    /// <param name="data"></param>
    private void SetTypesForSquadRandomScrollWidgetsAndFillTopSquadsScrollItemData(SyncData.SquadInfo[] data)
    {
        _topSquadsScrollItemData.Clear();

        // The array is stored before the null check, so null input also replaces any earlier array
        // with null.
        _topSquadsInfoData = data;

        if (data == null) return;
        SyncData.SquadInfo squadInfo;
        for (int i = 0; i < data.Length; i++)
        {
            squadInfo = data[i];
            _topSquadsScrollItemData.Add(squadInfo);
            squadInfo.widget_using_type = (int)SquadInfoScrollWidgetUsingType;
            squadInfo.widget_visual_type = (int)SquadInfoScrollWidgetVisualType;
        }
    }
    #endregion

    #region TopSquadsScrollActions
    /// <summary>
    /// find my squad button callback
    /// </summary>
    /// <param name="sender"></param>
    public void FindMySquadButtonClicked_PureMessage(object sender)
    {
        // The selection is cleared and the menu hidden even when the method then returns early.
        HideSelectedSquad();
        SelectedItemWidgetMenu.Hide();

        // When the user is not in a squad, NotInSquadMessageCallback is raised and no scrolling
        // happens.
        if (ClassSingleton<LibModel>.get.OurSquadBasicInfo == null)
        {
            if(NotInSquadMessageCallback != null)
            {
                NotInSquadMessageCallback();
            }
            return;
        }
        
        // Nothing scrolls until the squads scroll has item data.
        if (TopSquadsScroll.ItemsData == null) return;

        int mindIndex =
                TopSquadsScroll.ItemsData.FindIndex(
                el => (el as SyncData.SquadInfo).id == ClassSingleton<LibModel>.get.OurSquadBasicInfo.id);
       
        // Nothing scrolls when the user's own squad is not among the listed rows.
        if (mindIndex == -1)
        {
            return;
        }
        
        // This uses the same middle-slot math as the player find-me buttons: with 6 visible rows
        // and the squad at index 9, the scroll goes to 7.
        int middleIndex =
            TopSquadsScroll.VisibleItems % 2 != 0 ?
            TopSquadsScroll.VisibleItems / 2 :
            (TopSquadsScroll.VisibleItems / 2) - 1;

        if (mindIndex > middleIndex)
        {
            TopSquadsScroll.ScrollTo(mindIndex - middleIndex, true);
        }
        else
        {
            TopSquadsScroll.ScrollTo(0, true);
        }
    }
    #endregion

    /// <summary>
    /// Hides the selected squad.
    /// </summary>
    private void HideSelectedSquad()
    {
        // Acts only when a squad is selected: it clears that squad's selected flag on the data
        // item and then resets all selection state.
        if (_selectedSquadInfo == null) return;
        _selectedSquadInfo.selected = false;
        ResetSelectedInfo();
    }

    #region topSquadsScrollSelectedInfoControl
    /// <summary>
    /// not in squad message callback
    /// </summary>
    public Callback NotInSquadMessageCallback;
    /// <summary>
    /// squad item clicked event
    /// </summary>
    /// <param name="sender"></param>
    private void SquadItemClicked_PureMessage(object sender)
    {
        // A click can come from a child widget inside a row, so the handler walks up the parents
        // to the enclosing SquadItemWidget.
        PureGUI.PureTransform senderTransform = FindParentSquadItemWidgetItem(sender as PureGUI.PureWidget);
        if (senderTransform == null) return;

        SquadItemWidget senderWidget = senderTransform.Widget as SquadItemWidget;
        // Squad rows and player or friend rows share one message, and the widget's Type chooses
        // which selection path runs.
        switch (senderWidget.Type)
        {
            case SquadItemWidget.WidgetType.Squad:
                WorkWithSquadInfoTopWidgetClickedEvent(senderWidget);
                break;
            case SquadItemWidget.WidgetType.PlayersTop:
                WorkWithPlayersOrFriendsTopWidgetClickedEvent(senderWidget);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Kept so that the next ResetSelectedInfo can clear this row's highlight.
    /// </summary>
    private SquadItemWidget _lastSelectedPlayerTopWidget;
    /// <summary>
    /// top player info widgets processing
    /// </summary>
    /// <param name="playerTopWidget"></param>
    private void WorkWithPlayersOrFriendsTopWidgetClickedEvent(SquadItemWidget playerTopWidget)
    {
        // The previous selection must be reset before _playerUid is overwritten, because
        // ResetSelectedInfo checks the old uid.
        ResetSelectedInfo();
        if (playerTopWidget == null) return;

        _lastSelectedPlayerTopWidget = playerTopWidget;
        _playerUid = playerTopWidget.TopPlayerInfo.Uid;
        _playerSquadId = playerTopWidget.TopPlayerInfo.SquadId;

        playerTopWidget.Selected = true;

        if (SelectedItemWidgetMenu == null) return;
        SelectedItemWidgetMenu.Hide();

        // Clicking the local user's own row highlights it but opens no menu, and ResetSelectedInfo
        // later leaves that highlight in place because the uid matches.
        if (MonoSingleton<UserInfo>.get.uniqueIdentifier != _playerUid)
        {
            // Centers the menu on the row's right edge: with a right edge at 300 and a menu width
            // of 120, X becomes 240.
            SelectedItemWidgetMenu.Transform.X =
                playerTopWidget.GetRightEdgeWithoutBorderGlobalX() -
                SelectedItemWidgetMenu.Transform.Width / 2;

            // The menu's Y is the negated world y of the row's Unity transform.
            SelectedItemWidgetMenu.Transform.Y = -playerTopWidget.transform.position.y;
            SelectedItemWidgetMenu.Transform.UpdateTransform();

            List<string> customButtons = new List<string>();
            customButtons.Add(GlobalConstants.FormSquadControlConstants.Visit);
            // Button order is Visit, then View Squad for players in a squad, Attack, and Invite;
            // the menu is built from the texts in this order.
            if (_playerSquadId != 0)
            {
                customButtons.Add(GlobalConstants.FormSquadControlConstants.ViewSquadTitle);
            }
            // Attack is offered only when the inspector flag ShowAttackButton is set.
            if (ShowAttackButton && _playerUid != MonoSingleton<UserInfo>.get.uniqueIdentifier)
            {
                customButtons.Add(GlobalConstants.SelectedItemMenuConstants.Attack);
            }

            // Invite appears only on the friends sheet and only while the local user is in a
            // squad.
            if (ClassSingleton<LibModel>.get.IsInSquad && CurrentSheet == SheetType.TopFriends)
            {
                customButtons.Add(GlobalConstants.SelectedItemMenuConstants.InviteToSquad);
            }

            // This setup is passed keyed by the invite button's text, so it has no effect when
            // that button is not in the list.
            SquadItemWidgetMenu.ButtonSetupInfo inviteToSquadSetup =
                new SquadItemWidgetMenu.ButtonSetupInfo(
                InviteToSquadHelper.IsInvited(_playerUid),
                string.Empty,
                true);

            // Any sheet other than TopPlayers gets the friends scroll here; this path is reached
            // only from player-type rows.
            SelectedItemWidgetMenu.SetupButtonsWithAutoAlignmentCustomButtonsSetup(
                playerTopWidget,
                CurrentSheet == SheetType.TopPlayers ? TopPlayersScroll : TopFriendsScroll,
                new Dictionary<string, SquadItemWidgetMenu.ButtonSetupInfo> 
                { 
                    {GlobalConstants.SelectedItemMenuConstants.InviteToSquad, inviteToSquadSetup}
                },
                customButtons.ToArray());
            SelectedItemWidgetMenu.Show();
        }
    }

    /// <summary>
    /// Clears the previous selection's highlights and ids. The player row stays highlighted when it
    /// belongs to the local user, and the squad row stays highlighted when it is the user's own
    /// squad per LibModel.squadId.
    /// </summary>
    private void ResetSelectedInfo()
    {
        if (_lastSelectedPlayerTopWidget != null && _playerUid != MonoSingleton<UserInfo>.get.uniqueIdentifier)
        {
            _lastSelectedPlayerTopWidget.Selected = false;
        }

        // The squad highlight is cleared only while _selectedSquadInfo is still set, so this must
        // run before that field is nulled below.
        if (_lastSelectedSquadsTopWidget != null
            && _selectedSquadInfo != null
            && ClassSingleton<LibModel>.get.squadId != _selectedSquadInfo.id)
        {
            _lastSelectedSquadsTopWidget.Selected = false;
        }

        // Empty uid, squad id 0 and null squad info are the "nothing selected" values that later
        // checks rely on.
        _playerUid = string.Empty;
        _playerSquadId = 0;
        _selectedSquadInfo = null;
    }

    private SquadItemWidget _lastSelectedSquadsTopWidget;
    /// <summary>
    /// squad top widgets scroll logic processing
    /// </summary>
    /// <param name="squadsTopWidget"></param>
    private void WorkWithSquadInfoTopWidgetClickedEvent(SquadItemWidget squadsTopWidget)
    {
        // Resetting first clears any player or squad highlighted before this click.
        ResetSelectedInfo();

        if (squadsTopWidget != null)
        {
            _lastSelectedSquadsTopWidget = squadsTopWidget;
            _lastSelectedSquadsTopWidget.Selected = true;
            _selectedSquadInfo = squadsTopWidget.SquadInfo;
        }

        // Squad rows always get a menu, including the user's own squad, and its only custom button
        // is View Squad.
        if (SelectedItemWidgetMenu != null)
        {
            SelectedItemWidgetMenu.Transform.X =
                squadsTopWidget.GetRightEdgeWithoutBorderGlobalX() -
                SelectedItemWidgetMenu.Transform.Width / 2;

            SelectedItemWidgetMenu.Transform.Y = -squadsTopWidget.transform.position.y;
            SelectedItemWidgetMenu.Transform.UpdateTransform();

            List<string> customButtons = new List<string>();
            customButtons.Add(GlobalConstants.FormSquadControlConstants.ViewSquadTitle);

            // No per-button setup dictionary is passed, unlike the player menu, and the squads
            // scroll is always the alignment reference.
            SelectedItemWidgetMenu.SetupButtonsWithAutoAlignment(
                squadsTopWidget,
                TopSquadsScroll,
                customButtons.ToArray());
            SelectedItemWidgetMenu.Show();
        }
    }

    /// <summary>
    /// helper method for finding the parent squad item widget transform
    /// </summary>
    /// <param name="senderAsWidget"></param>
    /// <returns></returns>
    private static PureGUI.PureTransform FindParentSquadItemWidgetItem(PureGUI.PureWidget senderAsWidget)
    {
        // The sender's own transform is checked first, then its parents; if no transform up to the
        // root holds a SquadItemWidget, the root is returned.
        PureGUI.PureTransform senderTransform = senderAsWidget.Transform;
        if (senderTransform == null) return senderTransform;

        while (senderTransform.Parent != null && !(senderTransform.Widget is SquadItemWidget))
        {
            senderTransform = senderTransform.Parent;
        }
        return senderTransform;
    }
    #endregion

    #region FinalUIButtonsProcessing
    /// <summary>
    /// hiden data for timeText property
    /// </summary>
    private string timeText = string.Empty;

    /// <summary>
    /// The setter pushes each new value straight into TimeTextSprite.
    /// </summary>
    [HideInInspector]
    public string TimeText
    {
        get { return timeText; }
        set
        {
            timeText = value;
            TimeTextSprite.Text = timeText;
        }
    }
	
	/// <summary>
    /// next challenge time remaining
    /// </summary>
    private float _maxProgressScaleWidth = -1;
    /// <summary>
    /// ProgressScale's width is set from the percent, and ProgressBack supplies the base width for
    /// the full bar.
    /// </summary>
    public PureGUI.PureSprite ProgressScale;
    public PureGUI.PureSprite ProgressBack;
    public PureGUI.PureLORLEBEXLabelWidget TimeTextSprite;

	/// <summary>
	/// Percent is used as a fraction of the full width: with ProgressBack 100 wide, the maximum is
	/// 200, and 0.25 gives a bar 50 wide.
	/// </summary>
	public void SetProgress(float seconds, float percent)
    {
        // The -1 sentinel means the maximum width is captured from ProgressBack on the first call
        // only, and later size changes to the back are ignored.
        if (_maxProgressScaleWidth == -1)
        {
            _maxProgressScaleWidth = ProgressBack.Transform.Width * 2;
        }

        // A positive time shows the formatted countdown, while zero or negative seconds switch the
        // label to the processing text.
        if (seconds > 0f){SetProgressText(seconds);}
		else {SetProcessingText();}
        SetProgressScale(percent);
    }

    /// <summary>
    /// processing state
    /// </summary>
    private void SetProcessingText()
    {
        TimeText = GlobalConstants.FormTopConstants.ProcessingTimeText;
    }
    
    /// <summary>
    /// next challenge timer status
    /// </summary>
    public void ShowNextChallangeTimerProgress()
    {
        NextChallengeTimerGroup.Active = true;
    }
    public void HideNextChallangeTimerProgress()
    {
        NextChallengeTimerGroup.Active = false;
    }

    /// <summary>
    /// text for timer until challenge
    /// </summary>
    /// <param name="seconds"></param>
    private void SetProgressText(float seconds)
    {
        // Negative values leave the current text unchanged when this method is called directly.
        if (seconds < 0) { return; }
        // The cast truncates fractions, so 59.9 seconds is formatted as 59.
        TimeText = FormUtility.FormatSeconds((int)seconds, false, true);
    }

    /// <summary>
    /// scale helper method
    /// </summary>
    /// <param name="percent"></param>
    private void SetProgressScale(float percent)
    {
        // The width is recomputed from the cached maximum on each call and then applied with
        // UpdateTransform.
        ProgressScale.Transform.Width = percent * _maxProgressScaleWidth;
        ProgressScale.Transform.UpdateTransform();
    }

    /// <summary>
    /// selected item menu button callback
    /// </summary>
    public void SquadItemMenuButtonClicked_PureMessage(object sender)
    {
        // The menu is hidden before dispatch, whichever button was pressed.
        SelectedItemWidgetMenu.Hide();
        PureGUI.PureButton senderAsPureButton = sender as PureGUI.PureButton;
        if (senderAsPureButton == null) return;
        // The action is chosen by comparing the button's content string with the same constants
        // used to build the menu's button list.
        string buttonText = senderAsPureButton.Content.ContentString;
        if (buttonText == GlobalConstants.FormSquadControlConstants.Visit)
        {
            if (OnVisitCallback != null)
            {
                OnVisitCallback(_playerUid);
            }
        }
        else if (buttonText == GlobalConstants.FormSquadControlConstants.ViewSquadTitle)
        {
            if (OnViewSquadCallback != null)
            {
                OnViewSquadCallback(_selectedSquadInfo);
            }
        }
        else if (buttonText == GlobalConstants.SelectedItemMenuConstants.Attack)
        {
            if (OnAttackCallback != null)
            {
                OnAttackCallback(_playerUid);
            }
        }
        else if (buttonText == GlobalConstants.SelectedItemMenuConstants.InviteToSquad)
        {
            if (InviteToSquadCallback != null)
            {
                InviteToSquadCallback(_playerUid);
            }
        }

        // After dispatch only a squad selection is cleared; a player selection keeps its uid and
        // highlight, because HideSelectedSquad returns early when no squad is selected.
        HideSelectedSquad();
    }
    #endregion

    #region FullWidgetsInitialization
    /// <summary>
    /// Called on every sheet setup, so all three scrolls are hidden and show the loading text until
    /// new data reactivates one.
    /// </summary>
    private void DisableAllScrolls()
    {
        TopPlayersScroll.Active = false;
        TopSquadsScroll.Active = false;
        TopFriendsScroll.Active = false;

        TopPlayersLoadingText.Text = GlobalConstants.FormTopConstants.LoadingText;
        TopSquadsLoadingText.Text = GlobalConstants.FormTopConstants.LoadingText;
        TopFriendsLoadingText.Text = GlobalConstants.FormTopConstants.LoadingText;

        // Every loading label is shown here and is hidden later only by that scroll's initialized
        // callback or by an empty-data update.
        TopPlayersLoadingText.Active = true;
        TopSquadsLoadingText.Active = true;
        TopFriendsLoadingText.Active = true;
    }
    #endregion

    #region otherDeclarations
    /// <summary>
    /// The form starts on TopSquads through the _currentSheet field initializer.
    /// </summary>
    public enum SheetType
    {
        TopPlayers,
        TopSquads,
        TopFriends
    }
    #endregion
}
