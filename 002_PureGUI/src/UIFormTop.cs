public class UIFormTop : UIForm
{
	/// <summary>
	/// Type of the sheet in top form.
	/// </summary>
	public enum SheetType
	{
		TopPlayers,
		TopSquads,
		TopFriends
	}

	/// <summary>
	/// Logical group ID of the squads ladder sheet.
	/// </summary>
	public string TopSquadsSheetId;
	/// <summary>
	/// Logical group ID of the top players sheet.
	/// </summary>
	public string TopPlayersSheetId;
	/// <summary>
	/// Logical group ID of the friends sheet.
	/// </summary>
	public string TopFriendsSheetId;
	/// <summary>
	/// A link to the top squad button in the ladder sheet.
	/// </summary>
	public UnityEngine.UI.FX_Btn TopSquadsButton;
	/// <summary>
	/// A link to the top players button in the ladder sheet.
	/// </summary>
	public UnityEngine.UI.FX_Btn TopPlayersButton;
	/// <summary>
	/// A link to the friends button in the ladder sheet.
	/// </summary>
	public UnityEngine.UI.FX_Btn TopFriendsButton;
	/// <summary>
	/// A link to the FindMe button.
	/// </summary>
	public UnityEngine.UI.FX_Btn FindButton;

	public string CompetitionGroupId;
	public FxText[] PlacesPrizeTextsTop5Squads;
	public UnityEngine.GameObject NextChallengeTimerGroup;
	public FxFontStyle WhiteFontStyle;
	public FxFontStyle BlueFontStyle;
	/// <summary>
	/// This is a bool controling whether attack button shows on the selected item window.
	/// </summary>
	public static bool ShowAttackButton;
	/// <summary>
	/// The selected squad buttons menu.
	/// </summary>
	public UIButtonsMenu SelectedItemWidgetMenu;
	/// <summary>
	/// Squad competition title text link.
	/// </summary>
	public FxText SquadCompetitionTitleText;
	/// <summary>
	/// Squad competition "ends in" text link.
	/// </summary>
	public FxText SquadCompetitionEndsInText;
	/// <summary>
	/// Squad competition label text link.
	/// </summary>
	public FxText SquadCompetitionLabelText;
	/// <summary>
	/// Top players pane scroll buttons link.
	/// </summary>
	public ScrollButtonsController ScrollButtonsTopPlayers;
	/// <summary>
	/// Top squads pane scroll buttons link.
	/// </summary>
	public ScrollButtonsController ScrollButtonsTopSquads;
	/// <summary>
	/// Top friends pane scroll buttons link.
	/// </summary>
	public ScrollButtonsController ScrollButtonsTopFriends;
	
	/// <summary>
	/// This event will be fired when the form close button clicked.
	/// </summary>
	public UIForm.UIAction OnCloseEvent = new UIForm.UIAction();
	/// <summary>
	/// This event will be fired when the form squads ladder sheet button clicked.
	/// </summary>
	public UIForm.UIAction TopSquadsButtonClickedCallback = new UIForm.UIAction();
	/// <summary>
	/// This event will be fired when the form top players sheet button clicked.
	/// </summary>
	public UIForm.UIAction TopPlayersButtonClickedCallback = new UIForm.UIAction();
	/// <summary>
	/// This event will be fired when the form friends sheet button clicked.
	/// </summary>
	public UIForm.UIAction TopFriendsButtonClickedCallback = new UIForm.UIAction();
	/// <summary>
	/// This event fires when any "Invite to squad" button clicked in the form.
	/// </summary>
	public UIForm.UIAction InviteToSquadEvent = new UIForm.UIAction();
	/// <summary>
	/// This event fires when current ladder sheet changed.
	/// </summary>
	public UIForm.UIAction CurrentSheetChangedEvent = new UIForm.UIAction();
	/// <summary>
	/// This event fires when the "Visit" menu item clicked.
	/// </summary>
	public UIForm.UIAction OnVisitEvent = new UIForm.UIAction();
	/// <summary>
	/// This event fires when the "Attack" menu item clicked.
	/// </summary>
	public UIForm.UIAction OnAttackEvent = new UIForm.UIAction();
	/// <summary>
	/// This event fires when the "View squad" menu item clicked.
	/// </summary>
	public UIForm.UIAction OnViewSquadEvent = new UIForm.UIAction();
	/// <summary>
	/// This event fires when a leaderboard button clicked.
	/// </summary>
	public UIForm.UIAction LeaderBoardEvent = new UIForm.UIAction();

	/// <summary>
	/// True when subscribed to the scrolls moved and mouse wheel events.
	/// </summary>
	private bool _subscribedToScrollMoved;
	/// <summary>
	/// True when subscribed to top players scroll populated.
	/// </summary>
	private bool _topPlayersScrollPopulatedSubscribed;
	/// <summary>
	/// True when subscribed to top friends scroll populated.
	/// </summary>
	private bool _topFriendsScrollPopulatedSubscribed;
	/// <summary>
	/// True when subscribed to top squads scroll populated.
	/// </summary>
	private bool _topSquadsScrollInitializedSubscribed;
	/// <summary>
	/// Player top ladder scroll link.
	/// </summary>
	public UIScrollList TopPlayersScroll;
	/// <summary>
	/// Widget using type mode of the widget object in top players and top friends ladder scroll.
	/// </summary>
	public UITypedItemWidget.WidgetUsingType TopPlayersAndTopFriendsScrollWidgetUsingType;
	/// <summary>
	/// Widget visual skin mode for a widget object in top players and top friends ladder scroll.
	/// </summary>
	public UITypedItemWidget.WidgetVisualType TopPlayersAndTopFriendsScrollWidgetVisualType;
	/// <summary>
	/// Player top ladder scroll loading text link.
	/// </summary>
	public FxText TopPlayersLoadingText;
	/// <summary>
	/// A link to the Google plus leader board button.
	/// It used to hide/show it at proper time.
	/// </summary>
	public UnityEngine.UI.FX_Btn GPlusLeaderBoardButton;
	/// <summary>
	/// A link to the game center leader board button.
	/// It used to hide/show it at proper time.
	/// </summary>
	public UnityEngine.UI.FX_Btn GCLeaderBoardButton;
	/// <summary>
	/// A link to the amazon leader board button.
	/// It used to hide/show it at proper time.
	/// </summary>
	public UnityEngine.UI.FX_Btn AmazonLeaderBoardButton;
	/// <summary>
	/// A link to the Steam leader board button.
	/// It used to hide/show it at proper time.
	/// </summary>
	public UnityEngine.UI.FX_Btn SteamLeaderBoardButton;
	/// <summary>
	/// This value caches the name of the selected player.
	/// </summary>
	private string _playerName;
	/// <summary>
	/// This value caches the squad Id of the selected player.
	/// </summary>
	private int _playerSquadId;
	/// <summary>
	/// This field stores the index of the current player in the top players list.
	/// </summary>
	[UnityEngine.HideInInspector]
	public int MyIndex = -1;
	/// <summary>
	/// Friends ladder scroll link.
	/// </summary>
	public UIScrollList TopFriendsScroll;
	private System.Collections.Generic.List<IScrollItemData> _topPlayersScrollItemData = new System.Collections.Generic.List<IScrollItemData>();
	private System.Collections.Generic.List<IScrollItemData> _topFriendsScrollItemData = new System.Collections.Generic.List<IScrollItemData>();
	/// <summary>
	/// Ladder friends scroll loading text link.
	/// </summary>
	public FxText TopFriendsLoadingText;
	/// <summary>
	/// Ladder squads scroll link.
	/// </summary>
	public UIScrollList TopSquadsScroll;
	/// <summary>
	/// Widget using type mode of the widget object in top squads ladder scroll.
	/// </summary>
	public UITypedItemWidget.WidgetUsingType TopSquadsScrollWidgetUsingType;
	/// <summary>
	/// Widget visual skin mode for a widget object in top squads ladder scroll.
	/// </summary>
	public UITypedItemWidget.WidgetVisualType TopSquadsScrollWidgetVisualType;
	private System.Collections.Generic.List<IScrollItemData> _topSquadsScrollItemData = new System.Collections.Generic.List<IScrollItemData>();
	/// <summary>
	/// Ladder squads scroll loading text link.
	/// </summary>
	public FxText TopSquadsLoadingText;
	/// <summary>
	/// This event fires when the message "not in squad" should be shown.
	/// This happens when we click on find myself button in squads ladder.
	/// </summary>
	public UIForm.UIAction NotInSquadMessageEvent = new UIForm.UIAction();
	/// <summary>
	/// This event fires when the message "not in squad ladder" should be shown.
	/// This happens when we click on find myself button in squads ladder.
	/// </summary>
	public UIForm.UIAction NotInTopSquadsMessageEvent = new UIForm.UIAction();
	
	/// <summary>
	/// Starts on the squads sheet. LocalizeLocalizableSpritesTexts relies on this to pick the "find
	/// my squad" caption before any sheet is set.
	/// </summary>
	private UIFormTop.SheetType _currentSheet = UIFormTop.SheetType.TopSquads;
	
	/// <summary>
	/// This value caches the selected squad information.
	/// </summary>
	private SyncData.SquadInfo _selectedSquadInfo;
	/// <summary>
	/// This links the last selected typed item widget.
	/// We use it to append selected status to it and remove selected status from last selected item.
	/// </summary>
	private UITypedItemWidget _lastSelectedPlayerTopWidget;
	/// <summary>
	/// This links the last selected squads top typed item widget.
	/// We use it to append selected status to it and remove selected status from last selected item.
	/// </summary>
	private UITypedItemWidget _lastSelectedSquadsTopWidget;
	/// <summary>
	/// Time period text link. This text shows remaining time by default.
	/// </summary>
	public FxText TimeTextSprite;
	/// <summary>
	/// Ladder windows top border image. Since windows have different sizes we should fix its size.
	/// </summary>
	public UnityEngine.UI.Image WindowsTopBorder;
	/// <summary>
	/// Friends and top players top border width.
	/// </summary>
	public float TopPlayersAndFriendsWindowsTopBorderWidth;
	/// <summary>
	/// Squad ladder top border width.
	/// </summary>
	public float TopSquadsAndFriendsWindowsTopBorderWidth;

	private string timeText = string.Empty;
	public UIProgressTileMotionHelper ProgressForSquadTourney;
	/// <summary>
	/// This field stores the Y offset applied to the active sheet button.
	/// </summary>
	public int SheetsActiveButtonsYOffset = 10;
	/// <summary>
	/// Squad tourney ladder window sheet button Y anchored position.
	/// This value is used to offset buttons in CurrentSheet setter.
	/// </summary>
	private float _sheetsButtonsInitialY = -2147483648f;
	
	/// <summary>
	/// Assigning the sheet always rebuilds the tab layout and fires CurrentSheetChangedEvent, even
	/// when the value is unchanged. Callers that must skip a no-op check first, as the sheet button
	/// handlers do.
	/// </summary>
	public UIFormTop.SheetType CurrentSheet
	{
		get
		{
			return this._currentSheet;
		}
		set
		{
			this._currentSheet = value;
			this.SetupSheetsButtonsGenerateChangedEvent();
		}
	}

	/// <summary>
	/// Sets the sheets buttons up based on the current sheet and fires the changed event.
	/// This function is called in the CurrentSheet setter.
	/// </summary>
	private void SetupSheetsButtonsGenerateChangedEvent()
	{
		this.SetupSheetsButtons();
		this.OnSheetChanged();
	}

	/// <summary>
	/// Generates the CurrentSheetChangedEvent event.
	/// </summary>
	private void OnSheetChanged()
	{
		this.InvokeUIAction(this.CurrentSheetChangedEvent, null, true);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		this.LocalizeLocalizableSpritesTexts();
		this.SubscribeScrollsScrollMoved();
	}

	protected override void OnDisable()
	{
		// The selection is cleared before the base disable and the unsubscriptions. A reopened
		// form therefore never offers "View squad" for a stale squad.
		this._selectedSquadInfo = null;
		base.OnDisable();
		this.UnsubscribeScrollFromScrollMoved();
		// The populated subscriptions are dropped on disable. This keeps a refresh that is still
		// pending from hiding loading texts while the form is closed; the next Update call
		// subscribes again.
		this.UnsubscribeFromTopPlayersScrollPopulated();
		this.UnsubscribeFromTopFriendsScrollPopulated();
		this.UnsubscribeFromTopSquadsScrollPopulated();
		this.SetProgressImageValue(0f);
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		// The squads scroll is re-activated after opening because DisableAllScrolls and other
		// sheet changes may have left scroll objects inactive. The squads list is the default
		// sheet.
		this.TopSquadsScroll.gameObject.SetActive(true);
	}

	private void SubscribeScrollsScrollMoved()
	{
		// Guards against adding the handlers twice across repeated OnEnable calls. A double
		// subscription would run each handler twice per event.
		if (this._subscribedToScrollMoved)
		{
			return;
		}
		this.TopPlayersScroll.ScrollMoved += new System.Action<UIScrollList>(this.ScrollMovedHandler);
		this.TopFriendsScroll.ScrollMoved += new System.Action<UIScrollList>(this.ScrollMovedHandler);
		this.TopSquadsScroll.ScrollMoved += new System.Action<UIScrollList>(this.ScrollMovedHandler);
		this.TopPlayersScroll.MouseWheelHappend += new System.Action<UIScrollList>(this.MouseWheelHappendHandler);
		this.TopFriendsScroll.MouseWheelHappend += new System.Action<UIScrollList>(this.MouseWheelHappendHandler);
		this.TopSquadsScroll.MouseWheelHappend += new System.Action<UIScrollList>(this.MouseWheelHappendHandler);
		this._subscribedToScrollMoved = true;
	}

	private void UnsubscribeScrollFromScrollMoved()
	{
		// Removing a delegate that was never added is harmless for C# events, so this runs without
		// checking the flag.
		this.TopPlayersScroll.ScrollMoved -= new System.Action<UIScrollList>(this.ScrollMovedHandler);
		this.TopFriendsScroll.ScrollMoved -= new System.Action<UIScrollList>(this.ScrollMovedHandler);
		this.TopSquadsScroll.ScrollMoved -= new System.Action<UIScrollList>(this.ScrollMovedHandler);
		this.TopPlayersScroll.MouseWheelHappend -= new System.Action<UIScrollList>(this.MouseWheelHappendHandler);
		this.TopFriendsScroll.MouseWheelHappend -= new System.Action<UIScrollList>(this.MouseWheelHappendHandler);
		this.TopSquadsScroll.MouseWheelHappend -= new System.Action<UIScrollList>(this.MouseWheelHappendHandler);
		this._subscribedToScrollMoved = false;
	}

	private void SubscribeToTopPlayersScrollPopulated()
	{
		// A single subscription per refresh cycle; the handler unsubscribes itself after the first
		// populate.
		if (this._topPlayersScrollPopulatedSubscribed)
		{
			return;
		}
		this.TopPlayersScroll.ScrollPopulated += new System.Action<UIScrollList>(this.TopPlayersScrollPopulated);
		this._topPlayersScrollPopulatedSubscribed = true;
	}

	private void UnsubscribeFromTopPlayersScrollPopulated()
	{
		this.TopPlayersScroll.ScrollPopulated -= new System.Action<UIScrollList>(this.TopPlayersScrollPopulated);
		this._topPlayersScrollPopulatedSubscribed = false;
	}

	private void SubscribeToTopFriendsScrollPopulated()
	{
		if (this._topFriendsScrollPopulatedSubscribed)
		{
			return;
		}
		this.TopFriendsScroll.ScrollPopulated += new System.Action<UIScrollList>(this.TopFriendsScrollPopulated);
		this._topFriendsScrollPopulatedSubscribed = true;
	}

	private void UnsubscribeFromTopFriendsScrollPopulated()
	{
		this.TopFriendsScroll.ScrollPopulated -= new System.Action<UIScrollList>(this.TopFriendsScrollPopulated);
		this._topFriendsScrollPopulatedSubscribed = false;
	}

	private void SubscribeToTopSquadsScrollPopulated()
	{
		if (this._topSquadsScrollInitializedSubscribed)
		{
			return;
		}
		this.TopSquadsScroll.ScrollPopulated += new System.Action<UIScrollList>(this.TopSquadsScrollPopulated);
		this._topSquadsScrollInitializedSubscribed = true;
	}

	private void UnsubscribeFromTopSquadsScrollPopulated()
	{
		this.TopSquadsScroll.ScrollPopulated -= new System.Action<UIScrollList>(this.TopSquadsScrollPopulated);
		this._topSquadsScrollInitializedSubscribed = false;
	}

	/// <summary>
	/// Localizes the localizable sprites labels.
	/// </summary>
	private void LocalizeLocalizableSpritesTexts()
	{
		this.TopSquadsButton.FxTextProp.text = GlobalConstants.FormTopConstants.ButtonTopSquadsText;
		this.TopPlayersButton.FxTextProp.text = GlobalConstants.FormTopConstants.ButtonTopPlayersText;
		this.TopFriendsButton.FxTextProp.text = GlobalConstants.FormTopConstants.ButtonTopFriendsText;
		this.FindButton.FxTextProp.text = ((this.CurrentSheet != UIFormTop.SheetType.TopSquads) ? GlobalConstants.FormTopConstants.FindMeButtonText : GlobalConstants.FormTopConstants.FindMySquadButtonText);
		this.TopPlayersLoadingText.text = GlobalConstants.FormTopConstants.LoadingText;
		this.TopFriendsLoadingText.text = GlobalConstants.FormTopConstants.LoadingText;
		this.TopSquadsLoadingText.text = GlobalConstants.FormTopConstants.LoadingText;
		this.SquadCompetitionTitleText.text = GlobalConstants.FormTopConstants.SquadCompetitionTitle;
		this.SquadCompetitionEndsInText.text = GlobalConstants.FormTopConstants.EndsIn;
		this.SquadCompetitionLabelText.text = GlobalConstants.FormTopConstants.SquadCompetitionLabel;
	}

	/// <summary>
	/// One-shot handler. It hides the loading text when the list finishes filling, then detaches so
	/// later repopulations, such as scrolling, leave the text alone.
	/// </summary>
	private void TopSquadsScrollPopulated(object obj)
	{
		this.TopSquadsLoadingText.gameObject.SetActive(false);
		this.UnsubscribeFromTopSquadsScrollPopulated();
	}

	private void TopFriendsScrollPopulated(object obj)
	{
		this.TopFriendsLoadingText.gameObject.SetActive(false);
		this.UnsubscribeFromTopFriendsScrollPopulated();
	}

	private void TopPlayersScrollPopulated(object obj)
	{
		this.TopPlayersLoadingText.gameObject.SetActive(false);
		this.UnsubscribeFromTopPlayersScrollPopulated();
	}

	/// <summary>
	/// Hides the buttons menu.
	/// </summary>
	/// <param name="animation">If set to <c>true</c> plays hide animation.</param>
	private void HideButtonsMenu(bool animation = true)
	{
		this.SelectedItemWidgetMenu.Hide(animation);
	}

	private void TopSquadsSheetButtonClicked(object sender)
	{
		if (this.CurrentSheet == UIFormTop.SheetType.TopSquads)
		{
			return;
		}
		this.CurrentSheet = UIFormTop.SheetType.TopSquads;
		this.InvokeUIAction(this.TopSquadsButtonClickedCallback, null, false);
	}

	private void TopPlayersSheetButtonClicked(object sender)
	{
		if (this.CurrentSheet == UIFormTop.SheetType.TopPlayers)
		{
			return;
		}
		this.CurrentSheet = UIFormTop.SheetType.TopPlayers;
		this.InvokeUIAction(this.TopPlayersButtonClickedCallback, null, false);
	}

	private void TopFriendsSheetButtonClicked(object sender)
	{
		if (this.CurrentSheet == UIFormTop.SheetType.TopFriends)
		{
			return;
		}
		this.CurrentSheet = UIFormTop.SheetType.TopFriends;
		this.InvokeUIAction(this.TopFriendsButtonClickedCallback, null, false);
	}

	/// <summary>
	/// Closes form when its close button is clicked.
	/// </summary>
	public void CloseButtonClicked()
	{
		this.HideButtonsMenu(true);
		this.InvokeUIAction(this.OnCloseEvent, null, false);
	}

	/// <summary>
	/// Gets the player squad identifier.
	/// </summary>
	/// <value>The player squad ID.</value>
	public int PlayerSquadId
	{
		get
		{
			return this._playerSquadId;
		}
	}

	/// <summary>
	/// Updates the top players data.
	/// </summary>
	/// <param name="data">Data.</param>
	public void UpdateTopPlayersData(System.Collections.Generic.List<TopPlayersItem> data)
	{
		this.SetTypesForTopPlayersScrollWidgetsAndFillTopPlayersScrollItemData(data);
		this.UpdateTopPlayersScroll();
	}

	/// <summary>
	/// Sets the types for the top players scroll widgets.
	/// </summary>
	/// <param name="data">Data.</param>
	private void SetTypesForTopPlayersScrollWidgetsAndFillTopPlayersScrollItemData(System.Collections.Generic.List<TopPlayersItem> data)
	{
		// The list is cleared even for null input, so null data results in an empty scroll and the
		// "data not received" text.
		this._topPlayersScrollItemData.Clear();
		if (data == null)
		{
			return;
		}
		for (int i = 0; i < data.Count; i++)
		{
			TopPlayersItem topPlayersItem = data[i];
			this._topPlayersScrollItemData.Add(topPlayersItem);
			// Items are stored by reference, so the widget types are written onto the caller's
			// TopPlayersItem objects themselves.
			topPlayersItem.widget_using_type = (int)this.TopPlayersAndTopFriendsScrollWidgetUsingType;
			topPlayersItem.widget_visual_type = (int)this.TopPlayersAndTopFriendsScrollWidgetVisualType;
		}
	}

	public void UpdateWidgets()
	{
		// Every platform button takes its label from the same has_gc check, choosing a sign-in or
		// leaderboard caption.
		this.GPlusLeaderBoardButton.FxTextProp.text = ((!MonoSingleton<SocialAPI>.get.SocialUser.has_gc()) ? GlobalConstants.FormTopConstants.SingInButtonText : GlobalConstants.FormTopConstants.LeaderboardButtonText);
		this.GCLeaderBoardButton.FxTextProp.text = ((!MonoSingleton<SocialAPI>.get.SocialUser.has_gc()) ? GlobalConstants.FormTopConstants.SingInGCButtonText : GlobalConstants.FormTopConstants.GCLeaderboardButtonText);
		this.AmazonLeaderBoardButton.FxTextProp.text = ((!MonoSingleton<SocialAPI>.get.SocialUser.has_gc()) ? GlobalConstants.FormTopConstants.SingInButtonText : GlobalConstants.FormTopConstants.LeaderboardButtonText);
		if (this.SteamLeaderBoardButton != null)
		{
			this.SteamLeaderBoardButton.FxTextProp.text = ((!MonoSingleton<SocialAPI>.get.SocialUser.has_gc()) ? GlobalConstants.FormTopConstants.SingInButtonText : GlobalConstants.FormTopConstants.LeaderboardButtonText);
		}
		// Re-running the sheet setup re-applies platform button visibility and fires the
		// sheet-changed event.
		this.SetupSheetsButtonsGenerateChangedEvent();
	}

	/// <summary>
	/// Fires the leaderboard event.
	/// </summary>
	private void LeaderBoardClicked(object sender)
	{
		this.InvokeUIAction(this.LeaderBoardEvent, null, false);
	}

	/// <summary>
	/// A handler for the scrolls that indicates that the scroll is moved.
	/// The action is to hide the menu and to deselect the selected squad.
	/// </summary>
	/// <param name="sender">Sender.</param>
	private void ScrollMovedHandler(UIScrollList sender)
	{
		// Only user drags clear the selection. Programmatic scrolls such as ScrollTo move the list
		// without closing the menu.
		if (!sender.Dragging)
		{
			return;
		}
		this.HideSelectedSquadHideButtonsMenu();
		this.ClearSelectedInfo();
	}

	private void MouseWheelHappendHandler(UIScrollList sender)
	{
		this.HideSelectedSquadHideButtonsMenu();
		this.ClearSelectedInfo();
	}

	private void ClearSelectedInfo()
	{
		this._lastSelectedPlayerTopWidget = null;
		this._lastSelectedSquadsTopWidget = null;
	}

	private void HideSelectedSquadHideButtonsMenu()
	{
		this.HideSelectedSquad(false);
		this.HideButtonsMenu(true);
	}

	/// <summary>
	/// Finds me in top players ladder list.
	/// </summary>
	public void FindMeInTopPlayers()
	{
		this.HideSelectedSquadHideButtonsMenu();
		// MyIndex stays -1 until someone outside sets it, and the value is passed straight to
		// ScrollTo.
		this.TopPlayersScroll.ScrollTo(this.MyIndex, false);
	}

	/// <summary>
	/// Updates the top players scroll by the cached item data.
	/// </summary>
	private void UpdateTopPlayersScroll()
	{
		this.TopPlayersLoadingText.gameObject.SetActive(true);
		this.TopPlayersLoadingText.text = GlobalConstants.FormTopConstants.LoadingText;
		// The scroll is hidden first and only re-shown when there is data. An empty result
		// therefore leaves just the loading text, now set to the not-received message.
		this.TopPlayersScroll.gameObject.SetActive(false);
		if (this._topPlayersScrollItemData != null && this._topPlayersScrollItemData.Count > 0)
		{
			// Subscribe before Refresh so that a populate raised during Refresh is not missed.
			this.SubscribeToTopPlayersScrollPopulated();
			this.TopPlayersScroll.gameObject.SetActive(true);
			this.TopPlayersScroll.Refresh(this._topPlayersScrollItemData);
		}
		else
		{
			this.TopPlayersLoadingText.text = GlobalConstants.FormTopConstants.DataNotReceivedLoadingText;
		}
	}

	/// <summary>
	/// Set widget using and widget visual types in top friends scroll and fill scroll item data list with it.
	/// </summary>
	/// <param name="data">Data.</param>
	private void SetTypesForTopFriendsScrollWidgetsAndFillTopPlayersScrollItemData(System.Collections.Generic.List<TopPlayersItem> data)
	{
		this._topFriendsScrollItemData.Clear();
		if (data == null)
		{
			return;
		}
		for (int i = 0; i < data.Count; i++)
		{
			TopPlayersItem topPlayersItem = data[i];
			topPlayersItem.widget_using_type = (int)this.TopPlayersAndTopFriendsScrollWidgetUsingType;
			topPlayersItem.widget_visual_type = (int)this.TopPlayersAndTopFriendsScrollWidgetVisualType;
			this._topFriendsScrollItemData.Add(topPlayersItem);
		}
	}

	public void UpdateTopFriendsScrollData(System.Collections.Generic.List<TopPlayersItem> friends)
	{
		this.SetTypesForTopFriendsScrollWidgetsAndFillTopPlayersScrollItemData(friends);
		this.TopFriendsLoadingText.gameObject.SetActive(true);
		this.TopFriendsScroll.gameObject.SetActive(false);
		// With no friends, both the scroll and the loading text end up hidden, unlike top players,
		// which shows a "not received" message.
		if (this._topFriendsScrollItemData != null && this._topFriendsScrollItemData.Count > 0)
		{
			this.SubscribeToTopFriendsScrollPopulated();
			this.TopFriendsScroll.gameObject.SetActive(true);
			this.TopFriendsScroll.Refresh(this._topFriendsScrollItemData);
		}
		else
		{
			this.TopFriendsLoadingText.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Finds me in top friends list.
	/// </summary>
	public void FindMeInTopFriends()
	{
		if (this.TopFriendsScroll.ItemsData == null || this.TopFriendsScroll.ItemsData.Count == 0)
		{
			return;
		}
		this.HideSelectedSquadHideButtonsMenu();
		// The match is by display name against the current user's name, so a friend with the same
		// name could match first. A result of -1 is passed to ScrollTo unchecked.
		int index = this.TopFriendsScroll.ItemsData.FindIndex((IScrollItemData f) => (f as TopPlayersItem).PlayerName == MonoSingleton<UserInfo>.get.userName);
		this.TopFriendsScroll.ScrollTo(index, false);
	}

	public System.Collections.Generic.List<IScrollItemData> TopSquadsScrollItemData
	{
		get
		{
			return this._topSquadsScrollItemData;
		}
	}

	/// <summary>
	/// Updates the squad info data.
	/// </summary>
	/// <param name="data">Data.</param>
	public void UpdateSquadInfoData(SyncData.SquadInfo[] data)
	{
		this.UpdateTop5SquadsPrizesValues();
		this.SetTypesForSquadRandomScrollWidgetsAndFillTopSquadsScrollItemData(data);
		this.UpdateTopSquadsScrollList();
	}

	private void UpdateTop5SquadsPrizesValues()
	{
		// The prize array is read from config at the path top_challenges/squads_biweekly/prizes.
		// Missing or empty prizes hide the whole competition group.
		int[] array = MonoSingleton<Config>.get.Value<int[]>(new string[]
		{
			"top_challenges",
			"squads_biweekly",
			"prizes"
		});
		if (array == null || array.Length == 0)
		{
			this.DisableLogicalGroup(this.CompetitionGroupId);
			return;
		}
		for (int i = 0; i < array.Length; i++)
		{
			// Extra prizes beyond the available text slots are ignored. Slots beyond the prize
			// count keep their old text.
			if (i < this.PlacesPrizeTextsTop5Squads.Length)
			{
				this.PlacesPrizeTextsTop5Squads[i].text = TextHelper.ToDigitNumber(array[i]);
			}
		}
		this.EnableLogicalGroup(this.CompetitionGroupId);
	}

	private void UpdateTopSquadsScrollList()
	{
		this.TopSquadsLoadingText.gameObject.SetActive(true);
		this.TopSquadsLoadingText.text = GlobalConstants.FormTopConstants.LoadingText;
		if (this._topSquadsScrollItemData != null && this._topSquadsScrollItemData.Count > 0)
		{
			this.SubscribeToTopSquadsScrollPopulated();
			this.TopSquadsScroll.Refresh(this._topSquadsScrollItemData);
		}
		else
		{
			// Clearing is needed here because, unlike the other two lists, the squads scroll stays
			// active. Otherwise old rows would remain visible.
			this.TopSquadsScroll.Clear();
			this.TopSquadsLoadingText.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sets the types for the squad random scroll widgets in top squads and fills the scroll item data list with it.
	/// </summary>
	/// <param name="data">Data.</param>
	private void SetTypesForSquadRandomScrollWidgetsAndFillTopSquadsScrollItemData(SyncData.SquadInfo[] data)
	{
		this._topSquadsScrollItemData.Clear();
		if (data == null)
		{
			return;
		}
		for (int i = 0; i < data.Length; i++)
		{
			SyncData.SquadInfo squadInfo = data[i];
			this._topSquadsScrollItemData.Add(squadInfo);
			squadInfo.widget_using_type = (int)this.TopSquadsScrollWidgetUsingType;
			squadInfo.widget_visual_type = (int)this.TopSquadsScrollWidgetVisualType;
		}
	}

	/// <summary>
	/// Finds the player squad in squad ladder list. It is called when we need to
	/// scroll to my squad position in ladder list.
	/// </summary>
	public void FindMeInTopSquads()
	{
		// The selection is hidden before the null check, so the menu closes even when no list data
		// exists yet.
		this.HideSelectedSquadHideButtonsMenu();
		if (this.TopSquadsScroll.ItemsData == null)
		{
			return;
		}
		// A player with no squad gets a message instead of a scroll. A squad not found in the list
		// (index -1) gets the "not in top squads" message.
		if (ClassSingleton<LibModel>.get.OurSquadBasicInfo == null)
		{
			this.InvokeUIAction(this.NotInSquadMessageEvent, null, false);
		}
		else
		{
			int index = this.TopSquadsScroll.ItemsData.FindIndex((IScrollItemData el) => (el as SyncData.SquadInfo).id == ClassSingleton<LibModel>.get.OurSquadBasicInfo.id);
			if (index == -1)
			{
				this.InvokeUIAction(this.NotInTopSquadsMessageEvent, null, false);
			}
			else
			{
				this.TopSquadsScroll.ScrollTo(index, false);
			}
		}
	}

	private void HideSelectedSquad(bool resetSelectedWidgets = false)
	{
		if (this._selectedSquadInfo != null)
		{
			this._selectedSquadInfo.selected = false;
		}
		this.ResetSelectedInfo(resetSelectedWidgets);
	}

	private void TypedItemClicked(object sender)
	{
		UITypedItemWidget uITypedItemWidget = FormUtility.FindParentObject<UITypedItemWidget>(sender as UnityEngine.Behaviour);
		if (uITypedItemWidget == null)
		{
			return;
		}
		UITypedItemWidget.WidgetType type = uITypedItemWidget.Type;
		if (type == UITypedItemWidget.WidgetType.Squad)
		{
			this.WorkWithSquadInfoTopWidgetClickedEvent(uITypedItemWidget);
			return;
		}
		// Only squad and player-top widgets react; clicks on any other widget type are ignored.
		if (type != UITypedItemWidget.WidgetType.PlayersTop)
		{
			return;
		}
		this.WorkWithPlayersOrFriendsTopWidgetClickedEvent(uITypedItemWidget);
	}

	private void WorkWithPlayersOrFriendsTopWidgetClickedEvent(UITypedItemWidget playerTopWidget)
	{
		// Resetting first clears _playerName, so the comparison just below still sees the previous
		// widget reference for the toggle.
		this.ResetSelectedInfo(false);
		if (playerTopWidget == null)
		{
			return;
		}
		// A second tap on the same row toggles the selection off and closes the menu. The row was
		// already deselected by ResetSelectedInfo, unless it is the user's own row.
		if (this._lastSelectedPlayerTopWidget == playerTopWidget)
		{
			this._lastSelectedPlayerTopWidget = null;
			this.HideButtonsMenu(true);
			return;
		}
		this._lastSelectedPlayerTopWidget = playerTopWidget;
		this._playerName = playerTopWidget.TopPlayerInfo.PlayerName;
		this._playerSquadId = playerTopWidget.TopPlayerInfo.SquadId;
		playerTopWidget.Selected = true;
		if (this.SelectedItemWidgetMenu == null)
		{
			return;
		}
		this.HideButtonsMenu(false);
		// Tapping your own row selects it but opens no menu.
		if (MonoSingleton<UserInfo>.get.userName != this._playerName)
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			list.Add(GlobalConstants.FormSquadControlConstants.Visit);
			// A squad id of 0 means no squad, so "View squad" is offered only when the id is
			// non-zero.
			if (this._playerSquadId != 0)
			{
				list.Add(GlobalConstants.FormSquadControlConstants.ViewSquadTitle);
			}
			if (UIFormTop.ShowAttackButton && this._playerName != MonoSingleton<UserInfo>.get.userName)
			{
				list.Add(GlobalConstants.SelectedItemMenuConstants.Attack);
			}
			// Invite is offered only on the friends sheet and only while the local player is in a
			// squad.
			if (ClassSingleton<LibModel>.get.IsInSquad && this.CurrentSheet == UIFormTop.SheetType.TopFriends)
			{
				list.Add(GlobalConstants.SelectedItemMenuConstants.InviteToSquad);
			}
			// The invite button's first setup flag comes from whether this name is already
			// invited.
			UIButtonsMenu.ButtonSetupInfo inviteToSquadButton = new UIButtonsMenu.ButtonSetupInfo(InviteToSquadHelper.IsInvited(this._playerName), string.Empty, true);
			UnityEngine.RectTransform rectTransform = playerTopWidget.rectTransform;
			// Any sheet other than TopPlayers anchors the menu to the friends scroll. This handler
			// only runs for player rows, so here that means the friends sheet.
			UIScrollList targetObject = (this.CurrentSheet != UIFormTop.SheetType.TopPlayers) ? this.TopFriendsScroll : this.TopPlayersScroll;
			System.Collections.Generic.Dictionary<string, UIButtonsMenu.ButtonSetupInfo> customButtons = new System.Collections.Generic.Dictionary<string, UIButtonsMenu.ButtonSetupInfo>();
			customButtons.Add(GlobalConstants.SelectedItemMenuConstants.InviteToSquad, inviteToSquadButton);
			this.SelectedItemWidgetMenu.SetupButtonsWithAutoAlignmentCustomButtonsSetup(rectTransform, targetObject, customButtons, true, list.ToArray());
			this.SelectedItemWidgetMenu.Show();
		}
	}

	private void ResetSelectedInfo(bool resetSelectedWidgets = false)
	{
		// The user's own row and own squad row keep their selected highlight, so they stay marked
		// after other selections change.
		if (this._lastSelectedPlayerTopWidget != null && this._playerName != MonoSingleton<UserInfo>.get.userName)
		{
			this._lastSelectedPlayerTopWidget.Selected = false;
		}
		if (this._lastSelectedSquadsTopWidget != null && this._selectedSquadInfo != null && ClassSingleton<LibModel>.get.squadId != this._selectedSquadInfo.id)
		{
			this._lastSelectedSquadsTopWidget.Selected = false;
		}
		this._playerName = string.Empty;
		this._playerSquadId = 0;
		this._selectedSquadInfo = null;
		// Widget references are kept by default so the next click can detect a second tap on the
		// same row. They are only dropped when the selection must not toggle.
		if (resetSelectedWidgets)
		{
			this._lastSelectedSquadsTopWidget = null;
			this._lastSelectedPlayerTopWidget = null;
		}
	}

	private void WorkWithSquadInfoTopWidgetClickedEvent(UITypedItemWidget squadsTopWidget)
	{
		this.ResetSelectedInfo(false);
		// A null widget skips selection, but the code below still dereferences squadsTopWidget
		// when the menu exists.
		if (squadsTopWidget != null)
		{
			if (this._lastSelectedSquadsTopWidget == squadsTopWidget)
			{
				this._lastSelectedSquadsTopWidget = null;
				this.HideButtonsMenu(true);
				return;
			}
			this._lastSelectedSquadsTopWidget = squadsTopWidget;
			this._lastSelectedSquadsTopWidget.Selected = true;
			this._selectedSquadInfo = squadsTopWidget.SquadInfo;
		}
		this.HideButtonsMenu(false);
		if (this.SelectedItemWidgetMenu != null)
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			list.Add(GlobalConstants.FormSquadControlConstants.ViewSquadTitle);
			this.SelectedItemWidgetMenu.SetupButtonsWithAutoAlignment(squadsTopWidget.rectTransform, this.TopSquadsScroll, true, list.ToArray());
			this.SelectedItemWidgetMenu.Show();
		}
	}

	[UnityEngine.HideInInspector]
	public string TimeText
	{
		get
		{
			return this.timeText;
		}
		set
		{
			this.timeText = value;
			this.TimeTextSprite.text = this.timeText;
		}
	}

	/// <summary>
	/// Sets the progress.
	/// </summary>
	/// <param name="seconds">Seconds.</param>
	/// <param name="percent">Percent.</param>
	public void SetProgress(float seconds, float percent)
	{
		// A non-positive remaining time shows the processing text instead of a countdown. Seconds
		// are truncated to whole seconds before formatting, so 59.9 shows as 59.
		if (seconds > 0f)
		{
			this.SetProgressText(seconds);
		}
		else
		{
			this.SetProcessingText();
		}
		this.SetProgressImageValue(percent);
	}

	/// <summary>
	/// Sets the processing text.
	/// </summary>
	private void SetProcessingText()
	{
		this.TimeText = GlobalConstants.FormTopConstants.ProcessingTimeText;
	}

	public void ShowNextChallangeTimerProgress()
	{
		this.NextChallengeTimerGroup.SetActive(true);
	}

	public void HideNextChallangeTimerProgress()
	{
		this.NextChallengeTimerGroup.SetActive(false);
	}

	private void SetProgressText(float seconds)
	{
		if (seconds < 0f)
		{
			return;
		}
		this.TimeText = FormUtility.FormatSeconds((int)seconds, false, true);
	}

	/// <summary>
	/// Depending on the current sheet calls FindMe in top players sheet method, find my squad method or find me in friend sheet methods.
	/// </summary>
	public void FindButtonClicked(object sender)
	{
		switch (this.CurrentSheet)
		{
		case UIFormTop.SheetType.TopPlayers:
			this.FindMeInTopPlayers();
			return;
		case UIFormTop.SheetType.TopSquads:
			this.FindMeInTopSquads();
			return;
		case UIFormTop.SheetType.TopFriends:
			this.FindMeInTopFriends();
			return;
		default:
			return;
		}
	}

	public void MenuItemClicked(object sender)
	{
		// The menu is hidden before the action fires, and the selection is cleared after every
		// click, even on unknown content.
		this.HideButtonsMenu(false);
		UnityEngine.UI.FX_Btn fX_Btn = sender as UnityEngine.UI.FX_Btn;
		if (fX_Btn == null)
		{
			return;
		}
		string contentString = fX_Btn.ContentString;
		if (contentString == GlobalConstants.FormSquadControlConstants.Visit)
		{
			this.InvokeUIAction(this.OnVisitEvent, new UIEventArgsWithObj(this, this._playerName), false);
		}
		else if (contentString == GlobalConstants.FormSquadControlConstants.ViewSquadTitle)
		{
			// The squad passed here is only set by a squad row tap; after a player row it is null.
			this.InvokeUIAction(this.OnViewSquadEvent, new UIEventArgsWithObj(this, this._selectedSquadInfo), false);
		}
		else if (contentString == GlobalConstants.SelectedItemMenuConstants.Attack)
		{
			this.InvokeUIAction(this.OnAttackEvent, new UIEventArgsWithObj(this, this._playerName), false);
		}
		else if (contentString == GlobalConstants.SelectedItemMenuConstants.InviteToSquad)
		{
			this.InvokeUIAction(this.InviteToSquadEvent, new UIEventArgsWithObj(this, this._playerName), false);
		}
		// Passing true also drops the widget references, so the next tap on the same row opens the
		// menu again instead of toggling it off.
		this.HideSelectedSquad(true);
	}

	/// <summary>
	/// Hides the top players and friends scrolls and shows all loading texts.
	/// </summary>
	private void DisableAllScrolls()
	{
		this.TopPlayersScroll.gameObject.SetActive(false);
		this.TopFriendsScroll.gameObject.SetActive(false);
		this.TopPlayersLoadingText.text = GlobalConstants.FormTopConstants.LoadingText;
		this.TopSquadsLoadingText.text = GlobalConstants.FormTopConstants.LoadingText;
		this.TopFriendsLoadingText.text = GlobalConstants.FormTopConstants.LoadingText;
		this.TopPlayersLoadingText.gameObject.SetActive(true);
		this.TopSquadsLoadingText.gameObject.SetActive(true);
		this.TopFriendsLoadingText.gameObject.SetActive(true);
	}

	/// <summary>
	/// Sets the sheets buttons and content up based on the current sheet.
	/// This function is called in the CurrentSheet setter.
	/// </summary>
	private void SetupSheetsButtons()
	{
		// The sentinel is float.MinValue for int (-2147483648), so the first call captures the
		// squads button's resting Y. All three sheet buttons are assumed to share this Y, because
		// ResetSheetButtonsOffset puts every button back to it.
		if (this._sheetsButtonsInitialY == -2147483648f)
		{
			this._sheetsButtonsInitialY = this.TopSquadsButton.rectTransform.anchoredPosition.y;
		}
		// The reset must come first. It puts every button back to the shared initial Y, so adding
		// SheetsActiveButtonsYOffset below lifts only the active button once. Without it, each
		// repeated call would add the offset again (10, 20, 30, ...).
		this.ResetContentToInitial();
		switch (this.CurrentSheet)
		{
		case UIFormTop.SheetType.TopSquads:
			// The base value is read after the reset, so it equals _sheetsButtonsInitialY. For
			// example, an initial Y of -40 with an offset of 10 puts the active button at -30.
			this.SetButtonY(this.TopSquadsButton, this.TopSquadsButton.rectTransform.anchoredPosition.y + (float)this.SheetsActiveButtonsYOffset);
			// The active sheet's button is made non-interactable, so clicking the current tab
			// again does nothing. The sheet click handlers also return early when their sheet is
			// already current.
			this.TopSquadsButton.interactable = false;
			this.EnableLogicalGroup(this.TopSquadsSheetId);
			this.ScrollButtonsTopSquads.SetActive(true);
			this.WindowsTopBorder.rectTransform.sizeDelta = new UnityEngine.Vector2(this.TopSquadsAndFriendsWindowsTopBorderWidth, this.WindowsTopBorder.rectTransform.sizeDelta.y);
			this.FindButton.FxTextProp.text = GlobalConstants.FormTopConstants.FindMySquadButtonText;
			break;
		case UIFormTop.SheetType.TopPlayers:
			this.SetButtonY(this.TopPlayersButton, this.TopPlayersButton.rectTransform.anchoredPosition.y + (float)this.SheetsActiveButtonsYOffset);
			this.TopPlayersButton.interactable = false;
			this.EnableLogicalGroup(this.TopPlayersSheetId);
			this.ScrollButtonsTopPlayers.SetActive(true);
			this.WindowsTopBorder.rectTransform.sizeDelta = new UnityEngine.Vector2(this.TopPlayersAndFriendsWindowsTopBorderWidth, this.WindowsTopBorder.rectTransform.sizeDelta.y);
			// Only the button matching the running store's platform is shown. The reset above has
			// hidden all four.
			this.GPlusLeaderBoardButton.gameObject.SetActive(PlatformHelper.currentPlatform() == Platforms.android);
			this.GCLeaderBoardButton.gameObject.SetActive(PlatformHelper.currentPlatform() == Platforms.iphone);
			this.AmazonLeaderBoardButton.gameObject.SetActive(PlatformHelper.currentPlatform() == Platforms.amazon);
			this.SteamLeaderBoardButton.gameObject.SetActive(PlatformHelper.currentPlatform() == Platforms.steam);
			// The squad tourney progress bar is zeroed on non-squad sheets.
			this.SetProgressImageValue(0f);
			this.FindButton.FxTextProp.text = GlobalConstants.FormTopConstants.FindMeButtonText;
			break;
		case UIFormTop.SheetType.TopFriends:
			this.SetButtonY(this.TopFriendsButton, this.TopFriendsButton.rectTransform.anchoredPosition.y + (float)this.SheetsActiveButtonsYOffset);
			this.TopFriendsButton.interactable = false;
			this.EnableLogicalGroup(this.TopFriendsSheetId);
			this.ScrollButtonsTopFriends.SetActive(true);
			this.WindowsTopBorder.rectTransform.sizeDelta = new UnityEngine.Vector2(this.TopPlayersAndFriendsWindowsTopBorderWidth, this.WindowsTopBorder.rectTransform.sizeDelta.y);
			this.WindowsTopBorder.rectTransform.sizeDelta = new UnityEngine.Vector2(this.TopPlayersAndFriendsWindowsTopBorderWidth, this.WindowsTopBorder.rectTransform.sizeDelta.y);
			this.GPlusLeaderBoardButton.gameObject.SetActive(PlatformHelper.currentPlatform() == Platforms.android);
			this.GCLeaderBoardButton.gameObject.SetActive(PlatformHelper.currentPlatform() == Platforms.iphone);
			this.AmazonLeaderBoardButton.gameObject.SetActive(PlatformHelper.currentPlatform() == Platforms.amazon);
			this.SteamLeaderBoardButton.gameObject.SetActive(PlatformHelper.currentPlatform() == Platforms.steam);
			this.SetProgressImageValue(0f);
			this.FindButton.FxTextProp.text = GlobalConstants.FormTopConstants.FindMeButtonText;
			break;
		}
		// Every sheet switch, including the one from UpdateWidgets, drops any selection and the
		// action menu. This happens because the widgets it pointed to belong to the previous
		// sheet.
		this.HideSelectedSquadHideButtonsMenu();
	}

	/// <summary>
	/// Reset visual components to initial state.
	/// </summary>
	private void ResetContentToInitial()
	{
		this.TopSquadsButton.interactable = true;
		this.TopPlayersButton.interactable = true;
		this.TopFriendsButton.interactable = true;
		this.DisableAllLogicalGroups();
		this.ScrollButtonsTopPlayers.SetActive(false);
		this.ScrollButtonsTopSquads.SetActive(false);
		this.ScrollButtonsTopFriends.SetActive(false);
		this.ResetSheetButtonsOffset();
		this.GPlusLeaderBoardButton.gameObject.SetActive(false);
		this.GCLeaderBoardButton.gameObject.SetActive(false);
		this.AmazonLeaderBoardButton.gameObject.SetActive(false);
		this.SteamLeaderBoardButton.gameObject.SetActive(false);
		// Squads loading text is shown here as well, but the squads scroll itself is not
		// deactivated. Its loading text is only hidden again by TopSquadsScrollPopulated or by an
		// empty refresh.
		this.DisableAllScrolls();
	}

	private void ResetSheetButtonsOffset()
	{
		this.SetButtonY(this.TopSquadsButton, this._sheetsButtonsInitialY);
		this.SetButtonY(this.TopPlayersButton, this._sheetsButtonsInitialY);
		this.SetButtonY(this.TopFriendsButton, this._sheetsButtonsInitialY);
	}

	/// <summary>
	/// Set rect transform's Y value with preserving X value.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="y">Y.</param>
	private void SetButtonY(UnityEngine.UI.FX_Btn target, float y)
	{
		target.rectTransform.anchoredPosition = new UnityEngine.Vector2(target.rectTransform.anchoredPosition.x, y);
	}

	/// <summary>
	/// Sets the progress image value (0f - 1f).
	/// </summary>
	/// <param name="percent">Percent.</param>
	private void SetProgressImageValue(float percent)
	{
		this.ProgressForSquadTourney.Value = percent;
	}
}
