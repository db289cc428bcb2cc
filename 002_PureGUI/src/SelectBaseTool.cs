/*
 * Runs the manage-base screen, where the player views, activates, copies and edits builder and
 * squad war base layouts. Setting up the form subscribes its events and shows a loading state;
 * opening the form asks for squad info, and when that load completes the layouts are read from
 * saved state, trimmed to one Active per set, their screenshots synced, and the form refreshed.
 * Set active and copy are confirmed in a message box, then run through a Job that waits one frame,
 * calls BaseEditorHelper, and reports, refreshes or reloads the world. The two layout dictionaries
 * and both last-id fields are shared by loading, copying and activating; the selected sheet is
 * static, so it carries over to later instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class SelectBaseTool : ToolBase
{
    /// <summary>
    /// PlayerPrefs key holding the server time in seconds at which a preparing war state was first
    /// seen here; it is only written while the war is preparing.
    /// </summary>
    public const string LAST_PREPARING_TIME_KEY = "last_preparing_time";

    /// <summary>
    /// 86400 seconds. Once more time than this has passed since the stored preparing time, the
    /// squad war screenshot is overwritten with the builder one and the time is stamped again.
    /// </summary>
    private const int MINIMUM_WAR_TIME_SEC = 60 * 60 * 24; // 1 day

    /// <summary>
    /// Holds one SaveData per BuilderLayoutKey value, filled by SetLayouts; the form reads it on
    /// every refresh.
    /// </summary>
    readonly Dictionary<BuilderLayoutKey, SaveData> _builderLayouts = new Dictionary<BuilderLayoutKey, SaveData>();
    /// <summary>
    /// Holds one SaveData per SquadWarLayoutKey value, filled the same way as the builder set.
    /// </summary>
    readonly Dictionary<SquadWarLayoutKey, SaveData> _squadWarLayouts = new Dictionary<SquadWarLayoutKey, SaveData>();
    
    readonly bool _squadWar;
    readonly bool _openedFromBuilder;
    /// <summary>
    /// Zero means not yet taken; InitLastIds then reads it from View.LastObjectId once, and later
    /// calls keep that value.
    /// </summary>
    int _lastId;
    /// <summary>
    /// Matches _lastId unless the war base can be edited during an active or preparing war, where
    /// it comes from LibModel; MakeActiveBaseLayoutScreenshot treats equal ids as one of its
    /// conditions for copying the screenshot.
    /// </summary>
    int _lastIdSquadWarId;
    SaveData _activeLayout;
    /// <summary>
    /// Static, so a sheet chosen in one instance is what RefreshForm asks for in the next;
    /// FormInitialSetup resets it when the form is set up.
    /// </summary>
    static UIFormManageBase.SheetType _sheetToOpen;

    /// <summary>
    /// Both are set together by CopyLayout and stay until the next copy attempt; _copyToItem is
    /// also the item RefreshForm reselects after an operation.
    /// </summary>
    UIManageBaseItem _copyFromItem;
    UIManageBaseItem _copyToItem;

    /// <summary>
    /// Holds at most one pending set-active or copy operation; ReleaseOperationJob detaches and
    /// kills it before it is replaced and on Destroy.
    /// </summary>
    Job _operationJob;

    public SelectBaseTool(MapView view, bool squadWar, bool openedFromBuilder) : base(view)
    {
        _squadWar = squadWar;
        _openedFromBuilder = openedFromBuilder;

        // if base opened from main builder we should not show trapizoid on top of summary screen
        // we should show it only when we will be enter from builder to squad war and back
        if (openedFromBuilder)
            BuilderMapView.LastMainBuilderBaseScreeenshot = string.Empty;
    }

    /// <summary>
    /// Paired with UnsubscribeToEvents; the war state callback is only hooked when the view is a
    /// BuilderMapView, while squad data completion is always hooked.
    /// </summary>
    protected override void Initialize()
    {
        var bv = View as BuilderMapView;
        if (bv != null)
            bv.SquadWarStateChangedCallback += SquadWarStateChangedHandler;

        var sdlh = SquadDataLoaderHelper.Instance;
        sdlh.SquadDataLoadingComplete += SquadInfoLoaded;
    }

    protected override void UnsubscribeToEvents()
    {
        var bv = View as BuilderMapView;
        if (bv != null)
            bv.SquadWarStateChangedCallback -= SquadWarStateChangedHandler;

        var sdlh = SquadDataLoaderHelper.Instance;
        sdlh.SquadDataLoadingComplete -= SquadInfoLoaded;
    }

    /// <summary>
    /// Any change in squad war state closes the whole tool rather than reloading the layouts.
    /// </summary>
    protected override void SquadWarStateChangedHandler()
    {
        base.SquadWarStateChangedHandler();
        Destroy(false);
    }

    /// <summary>
    /// Requests for any other form name are ignored; the proxy is shown only after FormInitialSetup
    /// is registered as its setup step.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type != typeof (UIFormManageBase).Name) return;

        var proxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormManageBase));
        AddFormProxy(proxy);
        SetupUIFormAndSetModal<UIFormManageBase>(FormInitialSetup, null, true, false);
        proxy.ShowOrHide(true, string.Empty, null, null);
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormManageBase).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormManageBase>();
    }

    /// <summary>
    /// Order matters: old data is converted first, the ids must be set before SetLayouts passes
    /// them to GetSavedLayoutState, and the screenshot step needs the active layouts that
    /// UpdateLayouts picks.
    /// </summary>
    void InitLayouts()
    {
        BaseEditorHelper.ConverOldData(BuilderLayoutKey.Builder2.ToString(), SquadWarLayoutKey.SquadWar2.ToString());

        InitLastIds();
        UpdateLayouts();

        MakeActiveBaseLayoutScreenshot();
    }

    /// <summary>
    /// If the military button cannot be active the form always lands on the normal sheet, whatever
    /// _sheetToOpen holds; setModeToNormal also reselects the copy target.
    /// </summary>
    void RefreshForm(bool setModeToNormal = false, bool skipFrame = false)
    {
        SetupUIForm<UIFormManageBase>(delegate(UIFormProxy p, UIEventArgs a)
        {
            var uiForm = p.GetFormInstance<UIFormManageBase>();
            if (uiForm == null) return;

            uiForm.CurrentSheet = uiForm.CanMilitaryBaseButtonBeActive()
                ? _sheetToOpen
                : UIFormManageBase.SheetType.NormalBase;

            if (setModeToNormal) uiForm.SetModeToNormalAndSelectImemCopiedLayoutIn(_copyToItem);
            uiForm.Refresh(_builderLayouts, _squadWarLayouts);
        }, null, skipFrame);
    }

    /// <summary>
    /// The delegate is built on first use and kept in a static field; it uses only its proxy
    /// argument, so every instance can reuse it.
    /// </summary>
    void SetFormManageBaseModeToNormal()
    {
        if (_formManageBaseSetModeToNormalAction == null) _formManageBaseSetModeToNormalAction = delegate(UIFormProxy p, UIEventArgs a)
        {
            var uiForm = p.GetFormInstance<UIFormManageBase>();
            if (uiForm == null) return;

            uiForm.SetModeToNormal();
        };
        SetupUIForm<UIFormManageBase>(_formManageBaseSetModeToNormalAction, null, true);
    }

    /// <summary>
    /// Runs on SquadDataLoadingComplete; the form sits in its loading state until this loads the
    /// layouts and refreshes it one frame later.
    /// </summary>
    void SquadInfoLoaded()
    {
        InitLayouts();
        RefreshForm(false, true);
    }

    /// <summary>
    /// Both ids are read only when still zero. Outside an editable active or preparing war the
    /// squad war id is forced equal to _lastId on every call, so both layout sets load against the
    /// same id.
    /// </summary>
    void InitLastIds()
    {
        if (_lastId == 0)
            _lastId = View.LastObjectId;

        var squadWarState = LibModel.GetWarState();

        // in squad war case object ID can be increased to own building, hard/middle bases id and territory rewards / reinforcements bunkers ...
        if (ClassSingleton<LibModel>.isInstantinated &&
            ClassSingleton<LibModel>.@get.CanEditWarBase() &&
            SyncData.WarStateIsActiveOrPreparing(squadWarState))
        {
            if (_lastIdSquadWarId == 0)
                _lastIdSquadWarId = ClassSingleton<LibModel>.@get.GetLastSquadWarId();
        }
        else
        {
            _lastIdSquadWarId = _lastId;
        }
    }

    /// <summary>
    /// Both sets are fully loaded before FixState runs on any layout.
    /// </summary>
    void UpdateLayouts()
    {
        SetLayouts(_builderLayouts, BuilderLayoutKey.Builder1);
        SetLayouts(_squadWarLayouts, SquadWarLayoutKey.SquadWar1, true);
        FixLayouts(_builderLayouts);
        FixLayouts(_squadWarLayouts, true);
    }    

    void FixLayouts<T>(Dictionary<T, SaveData> layouts, bool squadWar = false)
    {
        foreach (var layout in layouts)
            BaseEditorHelper.FixState(layout.Value, squadWar);
    }
    
    /// <summary>
    /// Loads each enum value's saved state and keeps the first Active one in enum order. With
    /// values A, B, C where B and C load as Active, B stays Active and C is demoted to
    /// NotFinishedOrOld and saved. If none is Active, the default key is marked Active and saved
    /// with no map, id 0 and the current builder screenshot, if any. Nothing happens when the
    /// IsEnumWsa check fails.
    /// </summary>
    void SetLayouts<T>(Dictionary<T, SaveData> layouts, T defaultActiveKey, bool squadWar = false)
    {
        if (!typeof(T).IsEnumWsa())
            return;

        var values = Enum.GetValues(typeof (T));
        var anyActive = false;
        foreach (T v in values)
        {
            layouts[v] = BaseEditorHelper.GetSavedLayoutState(v.ToString(), _lastId, _lastIdSquadWarId, squadWar);
            // anyActive is updated only after this check, so the first Active layout is never
            // demoted.
            if (anyActive && layouts[v].State == LayoutState.Active)
            {
                layouts[v].State = LayoutState.NotFinishedOrOld;
                layouts[v].IsActive = false;
                BaseEditorHelper.SaveStateBySaveData(layouts[v]);
            }

            anyActive = anyActive || layouts[v].State == LayoutState.Active;
        }

        if (anyActive == false)
        {
            // The default key always has an entry here, because the loop above filled every enum
            // value.
            layouts[defaultActiveKey].State = LayoutState.Active;
            BaseEditorHelper.SaveState(defaultActiveKey.ToString(), null, 0, true, false,
                _activeLayout == null ? null : _activeLayout.Screenshot);
        }
    }

    /// <summary>
    /// Closes the tool if either set has no Active layout. Opened from the builder, a fresh
    /// screenshot is taken and cached in the static field; opened from squad war, the cached one
    /// fills an empty builder screenshot. The builder screenshot is then copied into the active
    /// squad war layout and saved when it is not empty and the war base cannot be edited, or when
    /// the preparing checks call for it.
    /// </summary>
    public void MakeActiveBaseLayoutScreenshot()
    {
        _activeLayout = GetActiveBuilderLayout();
        if (_activeLayout == null)
        {
            Destroy(false);
            return;
        }

        if (_openedFromBuilder == false)
        {
            // if opened from squadwar we should cache screenshot from builder
            if (!string.IsNullOrEmpty(BuilderMapView.LastMainBuilderBaseScreeenshot) &&
                string.IsNullOrEmpty(_activeLayout.Screenshot))
                _activeLayout.Screenshot = BuilderMapView.LastMainBuilderBaseScreeenshot;
        }
        else
        {
            MakeScreenshotForActiveLayout();
            BuilderMapView.LastMainBuilderBaseScreeenshot = _activeLayout.Screenshot;
        }

        var activeSquadWarLayout = GetActiveSquadWarLayout();
        if (activeSquadWarLayout == null)
        {
            Destroy(false);
            return;
        }

        var canNotEditWarBase = LibModel.CanNotEditWarBaseAllChecks();

        bool needMakeScreenshotForSquadWarState = false;
        if (LibModel.GetWarState() == SyncData.SquadWarState.preparing)
        {
            // Needs an empty war screenshot and equal ids; the day check below can set the flag on
            // its own.
            needMakeScreenshotForSquadWarState = (LibModel.GetWarState() == SyncData.SquadWarState.preparing &&
                   string.IsNullOrEmpty(activeSquadWarLayout.Screenshot) && _lastId == _lastIdSquadWarId);

            // On the first visit the current time is stored, so the difference is 0 then. Example:
            // stored 1000, now 87401, difference 86401 > 86400, so the flag is set and 87401 is
            // stored.
            if (PlayerPrefsManager.HasKey(LAST_PREPARING_TIME_KEY) == false)
                PlayerPrefsManager.SetInt(LAST_PREPARING_TIME_KEY, MonoSingleton<SyncQueue>.@get.serverTimeSec);

            var lastPrepTime = PlayerPrefsManager.GetInt(LAST_PREPARING_TIME_KEY);
            var timeDif = MonoSingleton<SyncQueue>.@get.serverTimeSec - lastPrepTime;
            if (timeDif > MINIMUM_WAR_TIME_SEC)
            {
                needMakeScreenshotForSquadWarState = true;
                PlayerPrefsManager.SetInt(LAST_PREPARING_TIME_KEY, MonoSingleton<SyncQueue>.@get.serverTimeSec);
            }
        }
        else if (canNotEditWarBase)
        {
            // Outside preparing, a locked war base has its saved squad war state reset and its
            // screenshot cleared, so the copy below can refill it from the builder one.
            BaseEditorHelper.ResetSavedState(activeSquadWarLayout.Key);
            activeSquadWarLayout.Screenshot = string.Empty;
        }

        if (!string.IsNullOrEmpty(_activeLayout.Screenshot) &&
            (canNotEditWarBase || needMakeScreenshotForSquadWarState))
        {
            activeSquadWarLayout.Screenshot = _activeLayout.Screenshot;
            BaseEditorHelper.SaveState(activeSquadWarLayout.Key, activeSquadWarLayout.Map, activeSquadWarLayout.LastId,
                activeSquadWarLayout.IsActive, activeSquadWarLayout.HasRemovedItems, activeSquadWarLayout.Screenshot);
        }
    }

    /// <summary>
    /// The returned texture is not kept and is destroyed at once.
    /// </summary>
    void MakeScreenshotForActiveLayout()
    {
        var texture = BaseEditorHelper.MakeBaseScreenshot(_activeLayout, View);
        UnityEngine.Object.Destroy(texture);
    }

    SaveData GetActiveSquadWarLayout()
    {
        return GetActive(_squadWarLayouts);
    }

    SaveData GetActiveBuilderLayout()
    {
        return GetActive(_builderLayouts);
    }

    // ReSharper disable SuggestBaseTypeForParameter
    static SaveData GetActive<T>(Dictionary<T, SaveData> layouts)
    // ReSharper restore SuggestBaseTypeForParameter
    {
        // Returns the first Active layout in enumeration order, or null if there is none.
        SaveData activeLayout = null;
        foreach (var pair in layouts)
        {
            if (pair.Value.State != LayoutState.Active) continue;
            activeLayout = pair.Value;
            break;
        }
        return activeLayout;
    }

    /// <summary>
    /// The form stays in its loading state until SquadInfoLoaded refreshes it. It opens on the
    /// military sheet only when the tool was created for squad war and that button can be active.
    /// </summary>
    void FormInitialSetup(UIFormProxy proxy, UIEventArgs args)
    {
        var uiForm = proxy.GetFormInstance<UIFormManageBase>();
        if(uiForm == null) return;

        Subscribe(uiForm.CloseClickEvent, CloseClicked, true);
        Subscribe(uiForm.EditBaseClickEvent, EditLayout, true);
        Subscribe(uiForm.MakeBaseActiveClickEvent, SetAsActiveLayout, true);
        Subscribe(uiForm.CopyLayoutToEvent, CopyLayout, true);
        Subscribe(uiForm.EditBaseUnactiveButtonClickEvent, EditBaseUnactiveButtonClickHandler, true);
        Subscribe(uiForm.CopyLayoutToUnactiveButtonClickEvent, CopyLayoutToUnactiveButtonClickHandler, true);
        Subscribe(uiForm.MakeBaseActiveUnactiveButtonClickEvent, MakeBaseActiveUnactiveButtonClickHandler, true);
        Subscribe(uiForm.MilitaryBaseUnactiveButtonClickEvent, MilitaryBaseUnactiveButtonClickHandler, true);
        Subscribe(uiForm.CurrentSheetChangedEvent, OnCurrentSheetChangedEventHandler, true);
        Subscribe(uiForm.FormOpenedEvent, OnFormOpenedEventHandler, true);

        uiForm.SetFormToLoadingState();

        _sheetToOpen = _squadWar && uiForm.CanMilitaryBaseButtonBeActive()
            ? UIFormManageBase.SheetType.MilitaryBase
            : UIFormManageBase.SheetType.NormalBase;
    }

    /// <summary>
    /// Starts the squad info load whose completion event calls SquadInfoLoaded.
    /// </summary>
    void OnFormOpenedEventHandler(UIEventArgs args)
    {
        SquadDataLoaderHelper.Instance.GetSquadInfo(false);
    }

    void OnCurrentSheetChangedEventHandler(UIEventArgs args)
    {
        // Cached static delegate; it writes only the static _sheetToOpen, so any instance can
        // share it.
        if (_currentSheetChangedAction == null) _currentSheetChangedAction = delegate(UIFormProxy p, UIEventArgs a)
        {
            var uiForm = p.GetFormInstance<UIFormManageBase>();
            if(uiForm != null)
                _sheetToOpen = uiForm.CurrentSheet;
        };
        SetupUIForm<UIFormManageBase>(_currentSheetChangedAction, null, false);
    }

    void SetAsActiveLayout(UIEventArgs args)
    {
        // On Yes, SetActiveYesHandler takes over; this dialog has no No handler.
        AddMessageBoxTool(true, SetupMsgBoxForSetActiveDialog, null, SetActiveYesHandler, null, null, false);
    }

    void SetupMsgBoxForSetActiveDialog(UIFormProxy proxy, UIEventArgs args)
    {
        var frmMsgBox = proxy.GetFormInstance<UIFormMessageBox>();
        if (frmMsgBox == null) return;

        frmMsgBox.SetMessage(UIFormMessageBox.ButtonsSetup.YesNoClose, GlobalConstants.DialogStrings.SetActiveLayoutTitle,
            GlobalConstants.DialogStrings.SetActiveLayoutQuestion, null, null, UIFormMessageBox.WindowMode.Normal,
            ResourceType.none, null, false);
    }

    /// <summary>
    /// With squadWar true, the war layouts are searched first and the builder layouts are used if
    /// none is Active; with false, only the builder layouts are searched. Returns null if neither
    /// has an Active layout.
    /// </summary>
    SaveData GetActiveStateFrom(bool squadWar)
    {
        if (squadWar)
        {
            foreach (var pair in _squadWarLayouts)
            {
                if (pair.Value.State != LayoutState.Active) continue;
                return pair.Value;
            }
        }
        foreach (var pair in _builderLayouts)
        {
            if (pair.Value.State != LayoutState.Active) continue;
            return pair.Value;
        }
        return null;
    }

    void CopyLayout(UIEventArgs args)
    {
        // No dialog opens unless both items can be read from the event args.
        if (!args.GetTwoTArguments(out _copyFromItem, out _copyToItem)) return;
        AddMessageBoxTool(true, SetupMsgBoxForCopyLayoutDialog, null, CopyLayoutYesHandler, MessageBoxNoHandler, null, false);
    }

    void SetupMsgBoxForCopyLayoutDialog(UIFormProxy proxy, UIEventArgs args)
    {
        var frmMsgBox = proxy.GetFormInstance<UIFormMessageBox>();
        if (frmMsgBox == null) return;

        frmMsgBox.SetMessage(UIFormMessageBox.ButtonsSetup.YesNoClose, GlobalConstants.DialogStrings.CopyLayoutQuestion,
            GlobalConstants.DialogStrings.SubmitCopyLayoutQuestion, null, null, UIFormMessageBox.WindowMode.Normal,
            ResourceType.none, null, false);
    }

    /// <summary>
    /// The box switches to a buttonless Loading message, and CopyOperation runs one frame later;
    /// when the job completes, OperationJobCompleted removes the box. A missing sender or copy item
    /// closes the box at once.
    /// </summary>
    void CopyLayoutYesHandler(UIEventArgs args)
    {
        var frmMsgBox = args.SenderForm as UIFormMessageBox;
        if (frmMsgBox == null)
        {
            RemoveChildTool(false);
            return;
        }

        frmMsgBox.SetMessage(UIFormMessageBox.ButtonsSetup.NoButtons, GlobalConstants.DialogStrings.CopyLayoutQuestion,
            GlobalConstants.DialogStrings.Loading, null, null, UIFormMessageBox.WindowMode.Normal,
            ResourceType.none, null, false);

        if (_copyFromItem == null || _copyToItem == null)
        {
            RemoveChildTool(false);
            return;
        }

        // The earlier job is detached and killed first, so its completion cannot fire for the new
        // job.
        ReleaseOperationJob();
        _operationJob = new Job(OperationAfterOneFrameSkip(CopyOperation));
        _operationJob.jobComplete += OperationJobCompleted;
    }

    void OperationJobCompleted(bool res)
    {
        RemoveChildTool(false);
        ReleaseOperationJob();
    }

    void ReleaseOperationJob()
    {
        // Unsubscribing before the kill keeps OperationJobCompleted from running again for this
        // job.
        if (_operationJob != null) _operationJob.jobComplete -= OperationJobCompleted;
        JobHelper.kill_job(_operationJob);
        _operationJob = null;
    }

    /// <summary>
    /// The Loading text set just before is given one frame to show before the operation runs.
    /// </summary>
    IEnumerator OperationAfterOneFrameSkip(Action operation)
    {
        yield return null;
        operation();
    }

    void CopyOperation()
    {
        // The target is fetched once and handed on, so the activeness check afterwards sees the
        // state the copy wrote.
        var copyToState = GetStateFrom(_copyToItem);
        var res = BaseEditorHelper.CopyState(GetStateFrom(_copyFromItem), copyToState,
            _copyFromItem.MilitaryLayoutItem, _copyToItem.MilitaryLayoutItem, _lastId, _lastIdSquadWarId);
        ShowOperationResultAndRefresh(res, copyToState);
    }

    /// <summary>
    /// On success or nothingToChange the view's actions are sent. If the target is the Active
    /// layout, the world is requested again and the tool closes behind a blur; otherwise, and after
    /// any failure message, the form is refreshed in normal mode.
    /// </summary>
    void ShowOperationResultAndRefresh(StateCopyingResult res, SaveData copyToState)
    {
        if(ShowCopyingResultMessage(res))
        {
            View.SendActions(true);
            if (copyToState.State == LayoutState.Active)
            {
                MonoSingleton<App>.@get.SendNeedWorldRequest(false, false);
                MonoSingleton<App>.@get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false, false);
                Destroy(false);
            }
            else
            {
                RefreshForm(true);
            }
        }
        else
        {
            RefreshForm(true);
        }
    }

    void MessageBoxNoHandler(UIEventArgs args)
    {
        SetFormManageBaseModeToNormal();
    }

    /// <summary>
    /// LayoutIndex is cast to whichever enum MilitaryLayoutItem selects; returns null if that key
    /// has no entry.
    /// </summary>
    SaveData GetStateFrom(UIManageBaseItem item)
    {
        if (item.MilitaryLayoutItem == false)
        {
            var key = (BuilderLayoutKey) item.LayoutIndex;
            return _builderLayouts.GetValueOrDefault(key, null);
        }
        else
        {
            var key = (SquadWarLayoutKey) item.LayoutIndex;
            return _squadWarLayouts.GetValueOrDefault(key, null);
        }
    }

    /// <summary>
    /// The returned enum name is the same string SetLayouts uses as the saved-state key for that
    /// layout.
    /// </summary>
    public string GetPlayerPrefsKey(UIManageBaseItem item)
    {
        if (item.MilitaryLayoutItem == false)
        {
            var key = (BuilderLayoutKey)item.LayoutIndex;
            return key.ToString();
        }
        else
        {
            var key = (SquadWarLayoutKey)item.LayoutIndex;
            return key.ToString();
        }
    }
    
    /// <summary>
    /// Returns true only for success and nothingToChange; the four listed failures show their
    /// critical error text and return false.
    /// </summary>
    bool ShowCopyingResultMessage(StateCopyingResult res)
    {
        var message = string.Empty;

        switch (res)
        {
            case StateCopyingResult.toStateIsActiveFromStateIsNotValid:
                message = GlobalConstants.FormManageBaseConstants.ErrorCopyToStateIsActiveFromStateIsNotValid;
                break;
            case StateCopyingResult.toStateIsActiveForWarAndCantEdit:
                message = GlobalConstants.FormManageBaseConstants.ErrorCopyToStateIsActiveForWarAndCantEdit;
                break;
            case StateCopyingResult.toStateIsActiveForWarFromStateIsNotValid:
                message = GlobalConstants.FormManageBaseConstants.ErrorCopyToStateIsActiveForWarFromStateIsNotValid;
                break;
            case StateCopyingResult.FromStateIsEmpty:
                message = GlobalConstants.FormManageBaseConstants.ErrorCopyFromStateIsEmpty;
                break;

            case StateCopyingResult.success:
                return true;

            case StateCopyingResult.nothingToChange:
                return true;
        }

        ShowMessage(message, MessageDetailsType.Critical);
        return false;
    }

    void EditLayout(UIEventArgs args)
    {
        // Unlike the other dialogs, this one passes true as the last argument.
        AddMessageBoxTool(true, SetupMsgBoxForEditModeDialog, null, YesHandler, null, null, true);
    }

    void CloseClicked(UIEventArgs args)
    {
        Destroy(false);
    }

    void SetupMsgBoxForEditModeDialog(UIFormProxy proxy, UIEventArgs args)
    {
        var frmMsgBox = proxy.GetFormInstance<UIFormMessageBox>();
        if (frmMsgBox == null) return;

        var formManageBase = GetForm<UIFormManageBase>();
        // With no selected item the message is never set, so YesHandler gets no parameters.
        if (formManageBase == null || formManageBase.OpenedSheetSelectedItem == null) return;

        // The args carry the selected item and its military flag, which YesHandler reads back.
        frmMsgBox.SetMessage(UIFormMessageBox.ButtonsSetup.YesNoClose, GlobalConstants.DialogStrings.EnterEditQuestion,
            GlobalConstants.DialogStrings.EnterEditMessage,
            new UIEventArgsWithTwoObj(null, formManageBase.OpenedSheetSelectedItem,
                formManageBase.OpenedSheetSelectedItem.MilitaryLayoutItem), null,
            UIFormMessageBox.WindowMode.Normal, ResourceType.none, null, false);
    }

    /// <summary>
    /// param1 must be a UIManageBaseItem with a stored layout, and param2 is the military flag read
    /// back via its string form, as "True" or "False"; any missing piece ends the handler without
    /// entering edit mode.
    /// </summary>
    void YesHandler(UIEventArgs args)
    {
        UIEventArgsWithTwoObj parameters;

        if (!args.GetParamT(out parameters))
            return;

        if (parameters == null || parameters.param1 == null || parameters.param2 == null) return;

        var mapItem = parameters.param1 as UIManageBaseItem;
        if (mapItem == null) return;

        var save = GetStateFrom(mapItem);
        if (save == null) return;

        var squadWar = false;
        if (!bool.TryParse(parameters.param2.ToString(), out squadWar))
            return;

        ((BuilderMapView) View).EnterEditMode(squadWar, save);
    }

    void SetActiveYesHandler(UIEventArgs args)
    {
        // Same flow as CopyLayoutYesHandler, but it schedules ActivateOperation and never checks
        // the copy items.
        var frmMsgBox = args.SenderForm as UIFormMessageBox;
        if (frmMsgBox == null)
        {
            RemoveChildTool(false);
            return;
        }

        frmMsgBox.SetMessage(UIFormMessageBox.ButtonsSetup.NoButtons, GlobalConstants.DialogStrings.CopyLayoutQuestion,
            GlobalConstants.DialogStrings.Loading, null, null, UIFormMessageBox.WindowMode.Normal,
            ResourceType.none, null, false);

        ReleaseOperationJob();
        _operationJob = new Job(OperationAfterOneFrameSkip(ActivateOperation));
        _operationJob.jobComplete += OperationJobCompleted;
    }

    /// <summary>
    /// The current Active state comes from the selected item's kind, where a war lookup falls back
    /// to the builder set, and the target is the selected item; the same military flag is passed
    /// for both sides.
    /// </summary>
    public void ActivateOperation()
    {
        var frmManageBase = GetForm<UIFormManageBase>();
        if (frmManageBase == null) return;

        var item = frmManageBase.OpenedSheetSelectedItem;
        var activeState = GetActiveStateFrom(item.MilitaryLayoutItem);
        var copyToState = GetStateFrom(item);

        var res = BaseEditorHelper.SetActive(activeState, copyToState,
            item.MilitaryLayoutItem, item.MilitaryLayoutItem, _lastId, _lastIdSquadWarId);

        ShowOperationResultAndRefresh(res, copyToState);
    }

    /// <summary>
    /// Chooses a reason why activation is blocked; the checks run in order and the first match
    /// wins, with the war lock checked before the layout state.
    /// </summary>
    void MakeBaseActiveUnactiveButtonClickHandler(UIEventArgs args)
    {
        UIManageBaseItem item;

        if (!args.GetParamT(out item))
            return;

        var message = string.Empty;

        if (item.MilitaryLayoutItem && item.ItemLayoutState != LayoutState.Active &&
            ClassSingleton<LibModel>.@get.IsInSquad && LibModel.CanNotEditWarBaseAllChecks())
        {
            message = GlobalConstants.FormManageBaseConstants.ErrorCopyToStateIsActiveForWarAndCantEdit;
        }
        else if (item.ItemLayoutState == LayoutState.Empty)
        {
            message = GlobalConstants.DialogStrings.CannotActivateEmptyLayoutMessage;
        }
        else if (item.ItemLayoutState == LayoutState.Active)
        {
            message = GlobalConstants.DialogStrings.AllreadyUsingThisLayoutMessage;
        }
        else if (item.ItemLayoutState == LayoutState.NotFinishedOrOld)
        {
            message = GlobalConstants.DialogStrings.YouShouldCompleteThisLayoutMessage;
        }
        ShowMessage(message, MessageDetailsType.Critical);
    }

    /// <summary>
    /// Only an empty layout produces a message here; other states show nothing.
    /// </summary>
    void CopyLayoutToUnactiveButtonClickHandler(UIEventArgs args)
    {
        UIManageBaseItem item;

        if (!args.GetParamT(out item))
            return;

        var message = string.Empty;
        if (item.ItemLayoutState == LayoutState.Empty)
        {
            message = GlobalConstants.DialogStrings.CannotCopyEmptyLayoutMessage;
        }

        if (string.IsNullOrEmpty(message)) return;

        ShowMessage(message, MessageDetailsType.Critical);
    }

    /// <summary>
    /// A message appears only for a military layout while in a squad whose war base fails the edit
    /// checks.
    /// </summary>
    void EditBaseUnactiveButtonClickHandler(UIEventArgs args)
    {
        UIManageBaseItem item;

        if (!args.GetParamT(out item))
            return;

        var message = string.Empty;
        if (item.MilitaryLayoutItem && ClassSingleton<LibModel>.@get.IsInSquad && LibModel.CanNotEditWarBaseAllChecks())
            message = GlobalConstants.FormManageBaseConstants.ErrorCopyToStateIsActiveForWarAndCantEdit;

        if (string.IsNullOrEmpty(message)) return;

        ShowMessage(message, MessageDetailsType.Critical);
    }

    /// <summary>
    /// Always shows the lock reason, with no condition on the item.
    /// </summary>
    void MilitaryBaseUnactiveButtonClickHandler(UIEventArgs args)
    {
        ShowMessage(GlobalConstants.FormManageBaseConstants.MilitaryBaseButtonLockReasonText,
            MessageDetailsType.Critical);
    }

    /// <summary>
    /// The pending operation is released first, so no job or completion handler stays attached
    /// after the tool is gone.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
        ReleaseOperationJob();
        base.Destroy(stopAllJobs);
    }

    /// <summary>
    /// Static and created lazily, so one instance of each delegate is shared by every tool
    /// instance.
    /// </summary>
    static Action<UIFormProxy, UIEventArgs> _formManageBaseSetModeToNormalAction;
    static Action<UIFormProxy, UIEventArgs> _currentSheetChangedAction;
}
