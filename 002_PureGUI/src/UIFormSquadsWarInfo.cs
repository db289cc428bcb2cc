/*
 * Drives a squad war screen with three sheets: war events, our squad's members and the enemy
 * squad's members. Callers push a SquadInfo through UpdateSquadInfoData, which stores our squad
 * and its enemy_squad, then fills the info plate and the member or event scroll for the current
 * sheet. Switching sheets through CurrentSheet resets every tab button, group and scroll arrow,
 * raises only the active tab, and fires CurrentSheetChangedEvent. Clicks on member rows, the plate
 * menu and menu items share one selected widget and one ButtonsMenu. Each click ends in one of the
 * public UIAction events for the owner to handle.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;

public class UIFormSquadsWarInfo : UIForm
{
    /// <summary>
    /// Payload of VisitEvent, built in MenuItemClicked from the selected member's uid and squad_id.
    /// </summary>
    public class UIVisitData
    {
        public string uid;
        public int squad_id;
    }

    /// <summary>
    /// None is the default of _currentSheet before anything assigns the property;
    /// SetupSheetsButtons has no case for it, so only the reset to initial state applies.
    /// </summary>
    public enum SheetType
    {
        None = 0,
        WarEvents,
        MySquadInfo,
        EnemySquadInfo,
    }

    /// <summary>
    /// The handlers in this class only raise these events through InvokeUIAction; the actual work
    /// is left to whoever subscribes.
    /// </summary>
    public UIForm.UIAction OnCloseEvent = new UIForm.UIAction();
    public UIForm.UIAction CurrentSheetChangedEvent = new UIForm.UIAction();
    public UIForm.UIAction InfoPlateOptionalButtonClickedEvent = new UIForm.UIAction();
    public UIForm.UIAction VisitEvent = new UIForm.UIAction();
    public UIForm.UIAction ViewOnMapEvent = new UIForm.UIAction();
    public UIForm.UIAction OnSquadInfoEvent = new UIForm.UIAction();
    public UIForm.UIAction OnCommanderMessageEvent = new UIForm.UIAction();
    public UIForm.UIAction ReplayEvent = new UIForm.UIAction();
    
    public GameObject WarEventsButtonBack;

    public FX_Btn WarEventsButton;
    public FX_Btn MySquadInfoButton;
    public FX_Btn EnemySquadInfoButton;

    public FX_Btn InfoButton;
    public FX_Btn MenuButton;
    
    public string WarEventsSheetId;
    public string MySquadInfoSheetId;
    public string EnemySquadInfoSheetId;

    public UIScrollList WarEventsScroll;
    public UIScrollList MySquadInfoScroll;
    public UIScrollList EnemySquadInfoScroll;
    
    public ScrollButtonsController ScrollButtonsWarEvents;
    public ScrollButtonsController ScrollButtonsMySquadInfo;
    public ScrollButtonsController ScrollButtonsEnemySquadInfo;
    
    public Image TopBorderTwoButtons;
    public GameObject SquadInfoPlate;
    public UIBadgeWidget Badge;
    public FxText SquadLevelCircleCounter;
    public FxText SquadLevelSpriteCounter;
    public FxText SquadNameCounter;
    public FxText MembersCounter;
    public FxText RequiredFameCounter;
    public FxText FameCounter;
    public FxText TypeCounter;

    public FxText SquadLevelSpriteLabel;
    public FxText MembersSpriteLabel;
    public FxText RequiredFameSpriteLabel;
    public FxText TypeSpriteLabel;
    
    /// <summary>
    /// Added to the active tab's Y position, always on top of the remembered baseline, so the
    /// active tab sits offset from the other two.
    /// </summary>
    public int SheetsActiveButtonsYOffset;

    public FxText LoadingText;
    public FxText NoEventsText;
    
    public UIButtonsMenu ButtonsMenu;
    /// <summary>
    /// Right padding for ButtonsMenu when it opens from the plate's menu button; the next field is
    /// used when it opens from a member row.
    /// </summary>
    public int MenuButtonButtonsMenuPaddingRight;
    public int SquadMemberButtonsMenuPaddingRight;
    
    public string SquadLevelGroupId;

    private SheetType _currentSheet;
    /// <summary>
    /// Null until the first sheet setup, then fixed to WarEventsButton's Y; all three tab buttons
    /// are reset to this single baseline.
    /// </summary>
    private float? _sheetsButtonsInitialY;
    
    /// <summary>
    /// Our squad as last passed to UpdateSquadInfoData; its squad_war and squad_war_enemy arrays
    /// feed both member scrolls.
    /// </summary>
    private SyncData.SquadInfo _squadMySquadData;
    /// <summary>
    /// Taken from _squadMySquadData.enemy_squad; used only for the info plate and event payloads,
    /// not for the enemy member list.
    /// </summary>
    private SyncData.SquadInfo _squadEnemySquadData;

    /// <summary>
    /// These flags keep each scroll's handlers from being added twice when refreshes repeat; the
    /// unsubscribe methods clear them.
    /// </summary>
    private bool _subscribedToMySquadInfoScrollList;
    private bool _subscribedToEnemySquadInfoScrollList;
    private bool _subscribedToWarEventsScrollList;

    /// <summary>
    /// Holds the result of CommanderSquadMessageAvailable from the last time the plate menu was
    /// built, and is passed on with OnCommanderMessageEvent.
    /// </summary>
    private bool _commander_message_cooldown = false;
    
    /// <summary>
    /// The one highlighted member row; ClearSelectedData unhighlights it and sets it to null.
    /// </summary>
    private UISquadWarMemberInfoWidget _selectedSquadMemberWidget;
    
    protected override void OnEnable()
    {
        base.OnEnable();
        LocalizeLocalizableSpritesTexts();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Drops the selection and hides the menu so that a re-enabled form does not show a stale
        // highlighted row.
        ClearSelectedDataHideButtonsMenu();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the handlers from all three scrolls whether or not they were ever added;
        // removing a delegate that is not attached has no effect.
        UnsubscribeFromMySquadInfoScrollList();
        UnsubscribeFromEnemySquadInfoScrollList();
        UnsubscribeFromWarEventsScrollList();
    }

    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();
        // All three scroll objects are activated on open, regardless of the current sheet.
        WarEventsScroll.gameObject.SetActive(true);
        MySquadInfoScroll.gameObject.SetActive(true);
        EnemySquadInfoScroll.gameObject.SetActive(true);
    }
    
    void ControlSquadLevelGroupVisibility()
    {
        // The squad level group is shown only when the config value is exactly 1; any other value
        // hides it.
        if (ConfigConstants.show_squads_level == 1)
        {
            EnableLogicalGroup(SquadLevelGroupId);
        }
        else
        {
            DisableLogicalGroup(SquadLevelGroupId);
        }
    }

    public SheetType CurrentSheet 
    { 
        get { return _currentSheet; }
        set
        {
            _currentSheet = value;
            // If war events are hidden, a request for that sheet falls through to MySquadInfo; for
            // example, setting WarEvents while WarEventsIsVisible is false leaves MySquadInfo
            // current.
            if (!WarEventsIsVisible && _currentSheet == SheetType.WarEvents)
            {
                _currentSheet = SheetType.MySquadInfo;
            }
            // Runs on every assignment, even of the same value, so the sheet handlers below check
            // for an unchanged sheet before assigning.
            SetupSheetsButtonsGenerateChangedEvent();
        }
    }

    private void LocalizeLocalizableSpritesTexts()
    {
        SquadLevelSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadLevelLable;
        MembersSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesMembers;
        RequiredFameSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadMinFameLable;
        TypeSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesType;
        
        LoadingText.text = GlobalConstants.FormTopConstants.LoadingText;
        NoEventsText.text = GlobalConstants.FormSquadControlConstants.NoWarEventsText;

        WarEventsButton.FxTextProp.text = GlobalConstants.FormSquadsWarInfoConstants.WarEventsButtonText;
        MySquadInfoButton.FxTextProp.text = GlobalConstants.FormSquadsWarInfoConstants.OurSquadInfoButtonText;
        EnemySquadInfoButton.FxTextProp.text = GlobalConstants.FormSquadsWarInfoConstants.EnemySquadInfoButtonText;
    }

    private void SetupSheetsButtonsGenerateChangedEvent()
    {
        SetupSheetsButtons();
        OnSheetChanged();
    }
    
    private void OnSheetChanged()
    {
        InvokeUIAction(CurrentSheetChangedEvent, null, anyState: true);
    }

// Updates

    private void RememberSquadsSheetInitialY()
    {
        // Records the baseline only once; later calls would otherwise capture an already offset
        // position.
        if (_sheetsButtonsInitialY == null)
        {
            _sheetsButtonsInitialY = WarEventsButton.rectTransform.anchoredPosition.y;
        }
    }
    
    private void ResetSheetButtonsOffset()
    {
        RememberSquadsSheetInitialY();        
        // All three buttons return to the baseline before SetupSheetsButtons adds the offset to
        // one of them. For example, with a baseline of 10 and an offset of 5 the active tab sits
        // at 15, and a second switch resets to 10 first instead of climbing to 20.
        SetButtonY(WarEventsButton, _sheetsButtonsInitialY.Value);
        SetButtonY(MySquadInfoButton, _sheetsButtonsInitialY.Value);
        SetButtonY(EnemySquadInfoButton, _sheetsButtonsInitialY.Value);
    }

    private void SetButtonY(FX_Btn target, float y)
    {
        target.rectTransform.anchoredPosition = new Vector2(target.rectTransform.anchoredPosition.x, y);
    }
    
    private void OptionalStepClicked(object sender)
    {
        // The sender is a control inside an event row, so the row widget is found by walking up
        // from it; clicks outside a row are ignored.
        UISquadWarEventsItemWidget widget = FormUtility.FindParentObject<UISquadWarEventsItemWidget>(sender as UIBehaviour);
        if (widget == null)
            return;

        SyncData.SquadWarAttack warAttackData =
            widget.ScrollItemData as SyncData.SquadWarAttack;
        
        // A replay is requested only for an attack with a non-empty ident.
        if (warAttackData == null || string.IsNullOrEmpty(warAttackData.ident))
        {
            return;
        }
        
        InvokeUIAction(ReplayEvent, new UIEventArgsWithObj(this, warAttackData.ident), anyState: false);
    }

    public void UpdateSquadInfoData(SyncData.SquadInfo ourSquadData)
    {
        // ourSquad is true only on the MySquadInfo sheet; on the WarEvents sheet it is also false,
        // so the plate is filled from enemy data.
        bool ourSquad = CurrentSheet == SheetType.MySquadInfo;

        // On our own sheet, data without an enemy squad is rejected completely, and the previously
        // stored squads stay in place.
        if (ourSquadData == null || (ourSquad && ourSquadData.enemy_squad == null))
        {
            return;
        }
        
        _squadMySquadData = ourSquadData;
        _squadEnemySquadData = ourSquadData.enemy_squad;

        RefreshInfoPlateAndScroll(ourSquad);

        // Events are rebuilt only while their sheet is showing; a null attack list leaves the
        // previous rows as they are.
        if (CurrentSheet == SheetType.WarEvents)
        {
            List<SyncData.SquadWarAttack> sortAttacks = ourSquadData.GetAttacks();
            if (sortAttacks != null)
            {
                UpdateWarEventsScroll(sortAttacks.ToArray());
            }
        }
    }

    private void UpdateInfoPlate(SyncData.SquadInfo data)
    {
        string levelToStr = data.lvl.ToString();

        SquadLevelCircleCounter.text = levelToStr;
        SquadLevelSpriteCounter.text = levelToStr;
        SquadNameCounter.text = data.name;
        // Shows the current member count over the configured maximum, with both numbers formatted
        // by TextHelper and joined by a slash.
        MembersCounter.text =
            $"{TextHelper.ToDigitNumber(data.members_count)}/{TextHelper.ToDigitNumber(ConfigConstants.squad_max_members)}";
        FameCounter.text = TextHelper.ToDigitNumber(data.total_fame);
        RequiredFameCounter.text = TextHelper.ToDigitNumber(data.min_fame);
        TypeCounter.text = L10N.GetLocalizedEnumTypeValueSquadType((SquadType) data.type);

        Badge.InitWithBadge(data.badge);

        // The plate is filled in on every sheet but is visible only on the two squad sheets.
        SquadInfoPlate.SetActive(CurrentSheet != SheetType.WarEvents);
    }

    public void RefreshInfoPlateAndScroll(bool ourSquad)
    {
        // ourSquad picks which stored squad fills the plate.
        SyncData.SquadInfo squadInfo = (ourSquad) ? _squadMySquadData : _squadEnemySquadData;
        
        // Both buttons are hidden first, so missing data leaves neither of them showing.
        MenuButton.gameObject.SetActive(false);
        InfoButton.gameObject.SetActive(false);
        
        if (squadInfo == null)
            return;

        UpdateInfoPlate(squadInfo);
        RefreshScrollSquadInfo(ourSquad);

        // The menu button appears only on our sheet when our basic info exists and its role equals
        // 0; in every other case the info button is shown instead.
        bool haveRights = ourSquad && ClassSingleton<LibModel>.get.OurSquadBasicInfo != null && ClassSingleton<LibModel>.get.OurSquadBasicInfo.role == 0;
        MenuButton.gameObject.SetActive(haveRights);
        InfoButton.gameObject.SetActive(!haveRights);
    }
    
    public void RefreshScrollSquadInfo(bool ourSquad)
    {
        if (_squadMySquadData == null)
            return;
        
        // Both member arrays come from our squad object: squad_war for our members and
        // squad_war_enemy for the enemy's.
        SyncData.SquadWarMember[] warMembers = (ourSquad) ? _squadMySquadData.squad_war : _squadMySquadData.squad_war_enemy;

        if (warMembers == null)
            return;

        // Both scrolls are subscribed whichever one is being refreshed; the flags make repeat
        // calls do nothing.
        SubscribeToMySquadInfoScrollList();
        SubscribeToEnemySquadInfoScrollList();

        // The loading text stays visible until the scroll's ScrollPopulated event reaches
        // ScrollPopulated, which hides it.
        LoadingText.gameObject.SetActive(true);
        UIScrollList scroll = (ourSquad) ? MySquadInfoScroll : EnemySquadInfoScroll;
        scroll.Refresh(warMembers.Cast<IScrollItemData>().ToList());
    }

    public void UpdateWarEventsScroll(SyncData.SquadWarAttack[] data)
    {
        // For a null or empty list the scroll is cleared and the "no events" text is shown.
        // ScrollPopulated is called directly because no Refresh runs to raise it, and without that
        // call the loading text would stay up.
        if (data == null || data.Length == 0)
        {
            WarEventsScroll.Clear();
            NoEventsText.gameObject.SetActive(true);
            ScrollPopulated(WarEventsScroll);
            return;
        }
        NoEventsText.gameObject.SetActive(false);

        List<IScrollItemData> list = data.Cast<IScrollItemData>().ToList();

        SubscribeToWarEventsScrollList();

        LoadingText.gameObject.SetActive(true);
        WarEventsScroll.Refresh(list);
    }

// Buttons handlers

    public void WarEventsSheetButtonClickedHandler()
    {
        if (CurrentSheet == SheetType.WarEvents)
            return;
        
        CurrentSheet = SheetType.WarEvents;
    }

    public void MySquadInfoSheetButtonClickedHandler()
    {
        if (CurrentSheet == SheetType.MySquadInfo)
            return;

        CurrentSheet = SheetType.MySquadInfo;
    }

    public void EnemySquadSheetButtonClickedHandler()
    {
        if (CurrentSheet == SheetType.EnemySquadInfo)
            return;

        CurrentSheet = SheetType.EnemySquadInfo;
    }

    public void CloseButtonClickedHandler()
    {
        InvokeUIAction(OnCloseEvent);
    }

    public void InfoPlateOptionalButtonClickedHandler()
    {
        // The payload is our squad only on our sheet; the war events sheet sends the enemy squad,
        // the same as the enemy sheet.
        InvokeUIAction(InfoPlateOptionalButtonClickedEvent, new UIEventArgsWithObj(this, (CurrentSheet != SheetType.MySquadInfo) ? _squadEnemySquadData : _squadMySquadData));
    }
    
    private void InfoPlateClicked(object sender)
    {
        ClearSelectedDataHideButtonsMenu();
    }

// Scroll Subscription
    private void SubscribeToMySquadInfoScrollList()
    {
        // Handlers are added once per scroll so that events do not fire twice.
        if (_subscribedToMySquadInfoScrollList)
            return;

        MySquadInfoScroll.ScrollMoved += ScrollMovedHandler;
        MySquadInfoScroll.MouseWheelHappend += MouseWheelHappendHandler;
        MySquadInfoScroll.ScrollPopulated += ScrollPopulated;
        _subscribedToMySquadInfoScrollList = true;
    }
    
    private void UnsubscribeFromMySquadInfoScrollList()
    {
        // Unconditional removal also resets the flag, so a later subscribe call attaches the
        // handlers again.
        MySquadInfoScroll.ScrollMoved -= ScrollMovedHandler;
        MySquadInfoScroll.MouseWheelHappend -= MouseWheelHappendHandler;
        MySquadInfoScroll.ScrollPopulated -= ScrollPopulated;
        _subscribedToMySquadInfoScrollList = false;
    }
    
    private void SubscribeToEnemySquadInfoScrollList()
    {
        if (_subscribedToEnemySquadInfoScrollList)
            return;

        EnemySquadInfoScroll.ScrollMoved += ScrollMovedHandler;
        EnemySquadInfoScroll.MouseWheelHappend += MouseWheelHappendHandler;
        EnemySquadInfoScroll.ScrollPopulated += ScrollPopulated;
        _subscribedToEnemySquadInfoScrollList = true;
    }
    
    private void UnsubscribeFromEnemySquadInfoScrollList()
    {
        EnemySquadInfoScroll.ScrollMoved -= ScrollMovedHandler;
        EnemySquadInfoScroll.MouseWheelHappend -= MouseWheelHappendHandler;
        EnemySquadInfoScroll.ScrollPopulated -= ScrollPopulated;
        _subscribedToEnemySquadInfoScrollList = false;
    }
    
    private void SubscribeToWarEventsScrollList()
    {
        if (_subscribedToWarEventsScrollList)
            return;

        WarEventsScroll.ScrollMoved += ScrollMovedHandler;
        WarEventsScroll.MouseWheelHappend += MouseWheelHappendHandler;
        WarEventsScroll.ScrollPopulated += ScrollPopulated;
        _subscribedToWarEventsScrollList = true;
    }
    
    private void UnsubscribeFromWarEventsScrollList()
    {
        WarEventsScroll.ScrollMoved -= ScrollMovedHandler;
        WarEventsScroll.MouseWheelHappend -= MouseWheelHappendHandler;
        WarEventsScroll.ScrollPopulated -= ScrollPopulated;
        _subscribedToWarEventsScrollList = false;
    }

    private void ScrollMovedHandler(UIScrollList obj)
    {
        // Only a user drag clears the selection; other scroll movement leaves the menu open.
        if (obj.Dragging)
        {
            ClearSelectedDataHideButtonsMenu();
        }
    }

    private void MouseWheelHappendHandler(UIScrollList obj)
    {
        ClearSelectedDataHideButtonsMenu();
    }

    private void ScrollPopulated(UIScrollList sender)
    {
        LoadingText.gameObject.SetActive(false);
        // Every scroll's populated event lands here. This line toggles only the war events arrows,
        // which show when that scroll's content is larger than its viewport.
        ScrollButtonsWarEvents.SetActive(!WarEventsScroll.ContentSizeLessThenScrollSize);
    }

// Buttons menu control

    private void ClearSelectedDataHideButtonsMenu()
    {
        ClearSelectedData();
        HideButtonsMenu();
    }

    private void ClearSelectedData()
    {
        if (_selectedSquadMemberWidget != null)
        {
            _selectedSquadMemberWidget.Selected = false;
            _selectedSquadMemberWidget = null;
        }
    }

    private void HideButtonsMenu(bool animation = true)
    {
        // Pass false to hide at once, before the menu is rebuilt or an action is dispatched.
        ButtonsMenu.Hide(animation);
    }

    private void SquadInfoPlateMenuButtonClicked(object sender)
    {
        HideButtonsMenu();

        FX_Btn fxButton = sender as FX_Btn;
        if (fxButton == null)
            return;

        List<string> actions = null;
        Dictionary<string, UIButtonsMenu.ButtonSetupInfo> setups = null;

        // Without our basic info no menu is built, though the menu was already hidden above.
        if (ClassSingleton<LibModel>.get.OurSquadBasicInfo == null)
            return;

        if (CurrentSheet == SheetType.MySquadInfo)
        {
            GetActionsForMySquadInfo(out actions, out setups);
        }
        else
        {
            GetActionsForEnemySquadInfo(out actions, out setups);
        }
        
        // The padding is set before setup, and the menu is re-parented to the form so that it
        // positions against the plate button rather than a scroll row.
        ButtonsMenu.padding.right = MenuButtonButtonsMenuPaddingRight;
        ButtonsMenu.SetupButtonsWithoutAutoAlignment(fxButton.rectTransform, setups, actions.ToArray());
        ButtonsMenu.GetComponent<RectTransform>().SetParent(rectTransform);

        ButtonsMenu.Show();
    }
    
    private void SquadInfoButtonClicked(object sender)
    {
        HideButtonsMenu();
        InvokeUIAction(OnSquadInfoEvent, new UIEventArgsWithObj(this, (CurrentSheet != SheetType.MySquadInfo) ? _squadEnemySquadData : _squadMySquadData));
    }

    private void GetActionsForMySquadInfo(out List<string> actions, 
        out Dictionary<string, UIButtonsMenu.ButtonSetupInfo> setups)
    {
        actions = new List<string>();
        actions.Add(GlobalConstants.FormSquadControlConstants.SquadInfoViewInfo);

        // Only role 0 gets the commander message entry and its button setup.
        bool canWritePublicMessage = ClassSingleton<LibModel>.get.OurSquadBasicInfo.role == 0;

        if (canWritePublicMessage)
            actions.Add(GlobalConstants.FormSquadControlConstants.CommanderMessage);

        _commander_message_cooldown = ClassSingleton<LibModel>.get.CommanderSquadMessageAvailable();

        setups = new Dictionary<string, UIButtonsMenu.ButtonSetupInfo>();

        if (canWritePublicMessage)
        {
            // The availability flag goes into the button setup, along with an empty string and
            // true.
            var buttonSetup = new UIButtonsMenu.ButtonSetupInfo(_commander_message_cooldown, string.Empty, true);
            setups.Add(GlobalConstants.FormSquadControlConstants.CommanderMessage, buttonSetup);
        }
    }

    private void GetActionsForEnemySquadInfo(out List<string> actions, 
        out Dictionary<string, UIButtonsMenu.ButtonSetupInfo> setups)
    {
        actions = new List<string>();
        actions.Add(GlobalConstants.FormSquadControlConstants.SquadInfoViewInfo);

        // The enemy menu has a single entry and passes no setups.
        setups = null;
    }
    
    private void SquadWarMemberInfoWidgetClicked(object sender)
    {
        UISquadWarMemberInfoWidget widget = FormUtility.FindParentObject<UISquadWarMemberInfoWidget>(sender as UIBehaviour);
        if (widget == null)
        {
            ClearSelectedDataHideButtonsMenu();
            return;
        }

        SyncData.SquadWarMember warMember = widget.ScrollItemData as SyncData.SquadWarMember;
        if (warMember == null)
        {
            ClearSelectedDataHideButtonsMenu();
            return;
        }

        // Clicks on the player's own row are ignored and the current selection is kept.
        if (warMember.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier)
        {
            return;
        }

        // Clicking the already selected member acts as a toggle that clears the selection and
        // closes the menu.
        if (_selectedSquadMemberWidget != null && warMember == _selectedSquadMemberWidget.ScrollItemData)
        {
            ClearSelectedDataHideButtonsMenu();
            return;
        }

        // Any previous row is unhighlighted before the new one is highlighted, so at most one row
        // is selected.
        ClearSelectedData();
        widget.Selected = true;
        _selectedSquadMemberWidget = widget;

        // Hidden without animation so that it can be rebuilt and shown again straight away at the
        // new row.
        HideButtonsMenu(false);
        
        if ((widget.ScrollItemData as SyncData.SquadWarMember).uid != MonoSingleton<UserInfo>.get.uniqueIdentifier)
        {
            List<string> actions = new List<string>();
            actions.Add(GlobalConstants.SelectedItemMenuConstants.Scout);
            actions.Add(GlobalConstants.SelectedItemMenuConstants.ViewOnMap);
            
            ButtonsMenu.padding.right = SquadMemberButtonsMenuPaddingRight;
            // Auto alignment receives the row and the scroll that contains it, found by walking up
            // from the sender.
            ButtonsMenu.SetupButtonsWithAutoAlignment(widget.rectTransform, FormUtility.FindParentObject<UIScrollList>(sender as UIBehaviour), true, actions.ToArray());
            ButtonsMenu.Show();
        }
    }

    private void MenuItemClicked(object sender)
    {
        if (sender == null)
            return;

        HideButtonsMenu(false);

        FX_Btn fxButton = sender as FX_Btn;
        // The button's ContentString is the action key matched against the menu constants below.
        if (fxButton == null || string.IsNullOrEmpty(fxButton.ContentString))
        {
            return;
        }

        string action = fxButton.ContentString;

        // Scout needs a selected member; without one the method returns before the final clear.
        if (action == GlobalConstants.SelectedItemMenuConstants.Scout)
        {
            SyncData.SquadWarMember member = GetSelectedItemData();
            if (member == null)
                return;

            UIVisitData visitData = new UIVisitData();
            visitData.uid = GetSelectedItemUid();
            visitData.squad_id = member.squad_id;
            InvokeUIAction(VisitEvent, new UIEventArgsWithObj(this, visitData));
        }
        else if (action == GlobalConstants.SelectedItemMenuConstants.ViewOnMap)
        {
            // The selected member, which may be null, is sent as is.
            InvokeUIAction(ViewOnMapEvent, new UIEventArgsWithObj(this, GetSelectedItemData()));
        }
        else if (action == GlobalConstants.FormSquadControlConstants.SquadInfoViewInfo)
        {
            InvokeUIAction(OnSquadInfoEvent, new UIEventArgsWithObj(this, (CurrentSheet != SheetType.MySquadInfo) ? _squadEnemySquadData : _squadMySquadData));
        }
        else if (action == GlobalConstants.FormSquadControlConstants.CommanderMessage)
        {
            // Sends the availability flag that was computed when the plate menu was last built.
            InvokeUIAction(OnCommanderMessageEvent, new UIEventArgsWithObj(this, _commander_message_cooldown));
        }

        // Every dispatched action ends by dropping the selection and the menu.
        ClearSelectedDataHideButtonsMenu();
    }
    
    private string GetSelectedItemUid()
    {
        SyncData.SquadWarMember member = GetSelectedItemData();
        // Returns an empty string when nothing is selected.
        return (member == null) ? string.Empty : member.uid;
    }
    
    private SyncData.SquadWarMember GetSelectedItemData()
    {
        if (_selectedSquadMemberWidget == null)
        {
            return null;
        }
        return _selectedSquadMemberWidget.ScrollItemData as SyncData.SquadWarMember;
    }

    private void SetupSheetsButtons()
    {
        RememberSquadsSheetInitialY();
        // Everything is reset before the active sheet is applied, so the Y offset and the enabled
        // groups never pile up across switches.
        ResetContentToInitial();

        switch (CurrentSheet)
        {
            case SheetType.WarEvents:
                // The offset is added to the just reset baseline, and the active tab is made
                // non-interactable so it cannot be pressed again.
                SetButtonY(WarEventsButton, WarEventsButton.rectTransform.anchoredPosition.y + SheetsActiveButtonsYOffset);
                WarEventsButton.interactable = false;

                EnableLogicalGroup(WarEventsSheetId);
                
                ScrollButtonsWarEvents.SetActive(true);
                
                break;
            case SheetType.MySquadInfo:
                SetButtonY(MySquadInfoButton, MySquadInfoButton.rectTransform.anchoredPosition.y + SheetsActiveButtonsYOffset);
                MySquadInfoButton.interactable = false;

                EnableLogicalGroup(MySquadInfoSheetId);
                
                ScrollButtonsMySquadInfo.SetActive(true);

                ControlSquadLevelGroupVisibility();
                
                break;
            case SheetType.EnemySquadInfo:
                SetButtonY(EnemySquadInfoButton, EnemySquadInfoButton.rectTransform.anchoredPosition.y + SheetsActiveButtonsYOffset);
                EnemySquadInfoButton.interactable = false;
                
                EnableLogicalGroup(EnemySquadInfoSheetId);
                
                ScrollButtonsEnemySquadInfo.SetActive(true);
                
                ControlSquadLevelGroupVisibility();
                
                break;
        }
        // Any selection belongs to the previous sheet, so it is dropped on every switch.
        ClearSelectedDataHideButtonsMenu();
    }

    private void ResetContentToInitial()
    {
        WarEventsButton.interactable = true;
        MySquadInfoButton.interactable = true;
        EnemySquadInfoButton.interactable = true;

        // Every logical group is turned off, so exactly one sheet's group is re-enabled
        // afterwards.
        DisableAllLogicalGroups();

        ScrollButtonsWarEvents.SetActive(false);
        ScrollButtonsMySquadInfo.SetActive(false);
        ScrollButtonsEnemySquadInfo.SetActive(false);
        
        ResetSheetButtonsOffset();
    }
    
    private bool _warEventsIsVisible = true;
    public bool WarEventsIsVisible
    {
        get { return _warEventsIsVisible; }
        set
        {
            _warEventsIsVisible = value;
            // The back plate and the two-button border are opposites: one is shown when war events
            // are visible, the other when they are hidden.
            WarEventsButtonBack.SetActive(_warEventsIsVisible);
            TopBorderTwoButtons.gameObject.SetActive(!_warEventsIsVisible);
            // Hiding war events while they are showing moves to MySquadInfo. Showing them does not
            // switch the sheet back.
            if (CurrentSheet == SheetType.WarEvents)
            {
                CurrentSheet = SheetType.MySquadInfo;
            }
        }
    }
}
