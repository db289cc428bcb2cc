/*
 * Drives a tech lab building: a form lists statues to create, counts down a statue in progress
 * with its finish-now cost, and lets a finished statue be reclaimed or deployed. Deploying enters
 * a preview mode in which a ghost object and a coloured selection plane follow taps and drags,
 * clamped to the map borders. The accept button then re-validates the spot and sends a deploy
 * action. Initialize hooks lab state changes, the builder timer and three camera input callbacks,
 * and UnsubscribeToEvents removes them. The touch-down handler records _firstHitInsideObject,
 * _dragHappened and _distanceToCenterOfObject, which the drag and raycast handlers read
 * afterwards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TechLabTool : ToolBase
{
    #region Fields
    /// <summary>
    /// Set with an `as` cast, so it is null when the given object is of another type;
    /// UnsubscribeToEvents checks for that.
    /// </summary>
    private TechLabBuilderMapObject _techLab;

    /// <summary>
    /// Becomes true only at the end of InitForm's form callback; until then TimerHandler leaves the
    /// form untouched.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Created in BeginPreviewStatue and released and nulled by DestroySelection.
    /// </summary>
    private SelectionData _objectSelectionPlane; // Visualize object place by this plane while preview

    /// <summary>
    /// True when the current touch started inside the preview footprint; only then does a drag move
    /// the object instead of panning the camera.
    /// </summary>
    private bool _firstHitInsideObject;

    /// <summary>
    /// Cleared on every touch-down and set once a drag moves the preview; OnRaycastHit uses it to
    /// decide whether to apply the grab offset.
    /// </summary>
    private bool _dragHappened;

    /// <summary>
    /// True from BeginPreviewStatue until EndPreviewObject; every camera input handler and the
    /// accept/refuse handler return early while it is false.
    /// </summary>
    private bool _preview = false;

    /// <summary>
    /// Computed as object cell minus touched cell, so adding it to a later touch position yields an
    /// object position that keeps the grabbed point under the finger.
    /// </summary>
    private Vector3 _distanceToCenterOfObject = Vector3.zero;// Distance from center of object to clicked point on map (first touch point)

    /// <summary>
    /// A single cost instance whose Value is overwritten on every timer tick before it is passed to
    /// the form.
    /// </summary>
    private CostValueType _finishNowCost = new CostValueType(0, ResourceType.spice);
    #endregion

    #region Constructor
    public TechLabTool(MapView view, MapObject techLab)
        : base(view)
    {
        _techLab = techLab as TechLabBuilderMapObject;
    }
    #endregion

    #region MapTool implementation
    protected override void Initialize()
    {
        // Each subscription here has a matching removal in UnsubscribeToEvents.
        _techLab.StateChanged += StateChangedHandler;

        (View as BuilderMapView).BuilderTimer += TimerHandler;

        // These three camera callbacks are active for the tool's whole lifetime, but the handlers
        // do nothing unless a preview is running.
        MonoSingleton<GameCamera>.Instance.raycastControl.OnRaycastHitCallback += OnRaycastHit;
        MonoSingleton<GameCamera>.Instance.raycastControl.OnDragCallback += OnDragHandler;
        MonoSingleton<GameCamera>.Instance.raycastControl.OnTouchDownCallback += OnTouchDownHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        if (_techLab != null)
        {
            _techLab.StateChanged -= StateChangedHandler;
        }

        (View as BuilderMapView).BuilderTimer -= TimerHandler;

        // The camera callbacks are removed only when the GameCamera singleton has an instance, so
        // teardown does not touch a missing camera.
        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            MonoSingleton<GameCamera>.Instance.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
            MonoSingleton<GameCamera>.Instance.raycastControl.OnDragCallback -= OnDragHandler;
            MonoSingleton<GameCamera>.Instance.raycastControl.OnTouchDownCallback -= OnTouchDownHandler;
        }
    }

    //checked
    private bool UpdateObjectPlaneSelection(Vector3 position, Int2 pos)
    {
        // Returns whether the footprint at pos is free of other objects. CheckBounds supplies the
        // corner cells, and FindObjectsForRect returns the objects overlapping that rectangle. The
        // plane is then moved and coloured, and the accept button is enabled only for a free spot.
        // Without a preview object it returns false and changes nothing.
        if (View.PreviewObject == null)
        {
            return false;
        }

        Int2 lftBttm, rgthTop;
        // The bounds result is ignored here; only the corner cells are used for the occupancy
        // query.
        CheckBounds(pos, View.PreviewObject.Width, View.PreviewObject.Height, out lftBttm, out rgthTop);
        List<MapObject> clusters = View.FindObjectsForRect(lftBttm, rgthTop);
        bool isfreePlace = !(clusters.Count > 0);

        if (_objectSelectionPlane != null && _objectSelectionPlane.Selection != null && View.PreviewObject != null)
        {
            // The plane is lifted 0.01 on Y so it draws just above the ground.
            _objectSelectionPlane.MoveImmediate(position + new Vector3(0f, 0.01f, 0f));

            // The second argument is true when the spot is occupied, selecting the blocked colour.
            MapObjectSelectionHelper.Instance.SetupColorForSelectionGridPrefab(_objectSelectionPlane, !isfreePlace);
            UpdateAcceptButton(isfreePlace);
        }
        return isfreePlace;
    }

    //checked
    private void BeginPreviewStatue()
    {
        // Nothing happens when the lab holds no current statue.
        var statue = _techLab.GetCurrentStatue();

        if (statue == null)
        {
            return;
        }

        // The lab form is closed before the preview so it does not cover the map.
        var techLabForm = GetFormProxy<UIFormTechLab>();
        if (techLabForm != null)
        {
            techLabForm.Close();
        }

        // If the preview object cannot be created, the whole tool is destroyed.
        if (!PreviewObject(statue.ItemCode, true))
        {
            Destroy();
            return;
        }

        View.MoveCameraToObj(View.PreviewObject, false);

        // The selected-object form carries the accept and refuse buttons handled by
        // OnSelectedObjectButtonClicked.
        UIFormProxy formProxy = GetFormProxy<UIFormSelectedObject>();
        formProxy.ShowOrHide(true, "MainCanvas");

        CloseSelectObjectToolForms();

        Vector3 yOffset = new Vector3(0f, 0.01f, 0f);
        // The plane is sized to the preview footprint and placed at the preview's destination.
        _objectSelectionPlane = MapObjectSelectionHelper.Instance.CreateSelection(View.PreviewObject.DestinationXZ + yOffset,
                                                                                  null,
                                                                                  View.PreviewObject.Width,
                                                                                  View.PreviewObject.Height,
                                                                                  View.PreviewObject.Code,
                                                                                  View.PreviewObject.ClassId);
        // This sets the accept button from the current occupancy, and the next call then gives the
        // plane the free-spot colour.
        UpdateObjectPlaneSelection(View.PreviewObject.DestinationXZ, View.PreviewObject.Position);

        MapObjectSelectionHelper.Instance.SetupColorForSelectionGridPrefab(_objectSelectionPlane, false);

        // The flags are set last, after the plane exists, so input handlers find a complete
        // preview.
        _preview = true;
        CameraCallbacksHere = true;
    }

    private void CloseSelectObjectToolForms()
    {
        // If there is no active tool or no SelectObjectTool in its hierarchy, nothing is closed.
        if (View.ActiveTool == null)
        {
            return;
        }

        var selectTool = View.ActiveTool.FindToolInHierarchy<SelectObjectTool>();
        if (selectTool == null)
        {
            return;
        }

        selectTool.CloseUIForms();
    }

    public void EndPreviewObject(bool stopAllJobs = false, bool hideChess = true)
    {
        // With hideChess, the chess view and the repair and damage plates are hidden before the
        // preview is torn down.
        if (hideChess)
        {
            SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().HideChess(true);
            SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.Hide(true);
            SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.Hide(true);
        }

        DestroySelection();
        View.EndPreview();
        _preview = false;
        CameraCallbacksHere = false;

        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            // Camera panning is re-enabled because OnDragHandler may have turned it off while an
            // object was being dragged.
            MonoSingleton<GameCamera>.Instance.dragControl.CameraDrag = true;
        }
    }

    // Init and Free Methods
    private void DestroySelection()
    {
        MapObjectSelectionHelper.Instance.FreeSelection(_objectSelectionPlane);
        _objectSelectionPlane = null;
    }
    #endregion

    #region Callbacks
    //checked
    private void OnTouchDownHandler(Vector3 hit)
    {
        // Records where the touch started relative to the preview. For example, an object cell at
        // (10,10) and a touch at cell (11,9) inside the footprint give an offset of -1 in x and +1
        // in z.
        if (!_preview || View.PreviewObject == null || View.PreviewObject.GameObject == null)
        {
            return;
        }

        Int2 hitPos = Int2.CreateFromFloat(hit.x, hit.z);

        Int2 previewObjectPos = Int2.CreateFromFloat(View.PreviewObject.DestinationXZ.x, View.PreviewObject.DestinationXZ.z);
        // Every new touch starts as a non-drag until OnDragHandler moves the object.
        _dragHappened = false;

        if (MapObject.CoordIsInsideObject(previewObjectPos, hitPos, View.PreviewObject.Width, View.PreviewObject.Height))
        {
            _firstHitInsideObject = true;
            _distanceToCenterOfObject = previewObjectPos.ToVector3_XZ() - hitPos.ToVector3_XZ();
        }
        else
        {
            _firstHitInsideObject = false;
            // A touch outside the object leaves the offset at zero, and the drag branch below is
            // skipped.
            _distanceToCenterOfObject = Vector3.zero;
        }
    }

    //checked
    private void OnDragHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck())
        {
            return;
        }

        // Moves the preview only for a touch that began inside the object.
        if (_preview && _firstHitInsideObject && View.PreviewObject != null && View.PreviewObject.GameObject != null)
        {
            _dragHappened = true;

            // Integer half sizes and their remainders bound the footprint. With Width 3 the values
            // are 1 and 1, so the upper x limit is MapSize - RightOuterBorder + MapOffset - 2;
            // Width 4 gives 2 and 0, with the same limit.
            int halfWidth = View.PreviewObject.Width / 2;
            int halfLenghth = View.PreviewObject.Width % 2;
            int halfHeight = View.PreviewObject.Height / 2;
            int halfDepth = View.PreviewObject.Height % 2;

            // The clamp is applied to the object position (hit plus offset), and the offset is
            // then subtracted again, so the clamped touch still maps to an in-border object
            // position. The z axis reuses the left and right border constants.
            hit.x = Mathf.Clamp(hit.x + _distanceToCenterOfObject.x, MapView.LeftOuterBorder + MapView.MapOffset + halfWidth, MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfWidth - halfLenghth) - _distanceToCenterOfObject.x;
            hit.z = Mathf.Clamp(hit.z + _distanceToCenterOfObject.z, MapView.LeftOuterBorder + MapView.MapOffset + halfHeight, MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfHeight - halfDepth) - _distanceToCenterOfObject.z;

            Int2 hitPos = Int2.CreateFromFloat(hit.x, hit.z);

            // Adding the offset back gives the object cell; the move happens only when CheckBounds
            // accepts it, and GetFixedPosition snaps it to the footprint grid.
            Vector3 newPreviewObjectPos = hitPos.ToVector3_XZ() + _distanceToCenterOfObject;
            Int2 resultPos = Int2.CreateFromFloat(newPreviewObjectPos.x, newPreviewObjectPos.z);
            Int2 lftBttm, rgthTop;
            if (CheckBounds(resultPos, View.PreviewObject.Width, View.PreviewObject.Height, out lftBttm, out rgthTop))
            {
                Vector3 fixedPosition = MapObject.GetFixedPosition(resultPos, View.PreviewObject.Width, View.PreviewObject.Height);
                View.PreviewObject.SetDestinationXZ(fixedPosition);
                UpdateObjectPlaneSelection(fixedPosition, resultPos);
            }
        }

        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            // Panning is disabled while an object drag is in progress and enabled otherwise, so
            // the map does not scroll under a dragged object.
            MonoSingleton<GameCamera>.Instance.dragControl.CameraDrag = !(_preview && _firstHitInsideObject && View.PreviewObject != null && View.PreviewObject.GameObject != null);
        }
    }

    //checked
    private void OnRaycastHit(Vector3 hit)
    {
        // Moves the preview to a tapped cell. The raw hit must be in bounds, and a hit on the
        // object's current cell does nothing.
        if (!CameraCallbacksCheck() || !_preview || View.PreviewObject == null || View.PreviewObject.GameObject == null)
        {
            return;
        }

        Int2 hitPos = Int2.CreateFromFloat(hit.x, hit.z);
        Int2 previewObjectPos = Int2.CreateFromFloat(View.PreviewObject.DestinationXZ.x, View.PreviewObject.DestinationXZ.z);
        Int2 lftBttm, rgthTop;
        if (!CheckBounds(hitPos, View.PreviewObject.Width, View.PreviewObject.Height, out lftBttm, out rgthTop))
        {
            ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
            return;
        }

        if (previewObjectPos.Equals(hitPos))
        {
            return;
        }

        Vector3 newPreviewObjectPos = hitPos.ToVector3_XZ();
        // After a drag the grab offset is added, as in OnDragHandler; a plain tap puts the
        // object's position on the tapped cell.
        if (_dragHappened)
        {
            newPreviewObjectPos = hitPos.ToVector3_XZ() + _distanceToCenterOfObject;
        }

        Int2 resultPos = Int2.CreateFromFloat(newPreviewObjectPos.x, newPreviewObjectPos.z);
        // The offset position is bounds-checked separately, because the raw hit can be in bounds
        // while hit plus offset is not.
        if (!CheckBounds(resultPos, View.PreviewObject.Width, View.PreviewObject.Height, out lftBttm, out rgthTop))
        {
            ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
            return;
        }

        Vector3 fixedPosition = MapObject.GetFixedPosition(resultPos, View.PreviewObject.Width, View.PreviewObject.Height);

        View.PreviewObject.SetDestinationXZ(fixedPosition);

        UpdateObjectPlaneSelection(fixedPosition, resultPos);
    }

    //checked
    private void TimerHandler()
    {
        // Runs on every builder timer tick, but only after InitForm has completed, only while the
        // lab is in WorkingProcessState and only when the form instance exists.
        SetupUIForm<UIFormTechLab>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormTechLab>();

            if (!_initialized || !(_techLab.ObjState is WorkingProcessState) || form == null)
            {
                return;
            }

            // Remaining time is the finish time At minus server time, floored at zero. For
            // example, At 1000 and server time 1030 give -30, which is shown as 0.
            int secondsForProcess = _techLab.At - MonoSingleton<SyncQueue>.Instance.serverTimeSec;
            if (secondsForProcess < 0)
            {
                secondsForProcess = 0;
            }

            form.UpdateStatueBuildingTimeCounter(secondsForProcess);

            // A FinishNowAction is run to obtain SpiceNeeded, which becomes the cost shown on the
            // finish-now button.
            var finishAction = new FinishNowAction(_techLab.Code, _techLab.State, _techLab.ObjectId);
            finishAction.Execute(true, true, true, true);
            _finishNowCost.Value = finishAction.SpiceNeeded;
            form.UpdateFinishNowButton(_finishNowCost);
        });
    }

    //checked
    //Tool clean and update
    private void StateChangedHandler()
    {
        // On any lab state change the child tool is removed, the cached build flag and statue
        // lists are reset, and the form is rebuilt for the new state.
        RemoveChildTool();
        _techLab.ResetCanBuildValue();
        AllStatues.Reset();
        InitForm();
    }

    //checked
    private void InitForm()
    {
        // Fills the lab form according to lab state: in process, finished, or start, where a
        // category is chosen and its statues are listed.
        SetupUIForm<UIFormTechLab>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormTechLab>();

            if (form != null)
            {
                form.UpdateCrystallCounters();
                // Deploy is enabled first; only the finished branch may disable it.
                form.SetEnableToDeployButton(true);

                if (_techLab.ObjState is WorkingProcessState)
                {
                    form.SelectedStatueItem = _techLab.GetCurrentStatue();
                    form.FormState = UIFormTechLab.State.InProcess;
                    // The countdown is filled at once instead of waiting for the next timer tick.
                    TimerHandler();
                }
                else if (_techLab.ObjState is FullState)
                {
                    form.SelectedStatueItem = _techLab.GetCurrentStatue();
                    form.FormState = UIFormTechLab.State.Finished;
                    form.UpdateReclaimToReceiveBonusCounter(form.SelectedStatueItem.ReclaimCrystal);
                    form.UpdateDeployToGetBonusCounter(form.SelectedStatueItem.BuffText);

                    // Deploy stays enabled only when a dry deploy returns no error and the buff
                    // cap is not reached.
                    var dryDeployActionError = DryDeploy();
                    var capReached = CapReached();
                    bool disableDeploy = !string.IsNullOrEmpty(dryDeployActionError) || capReached;
                    form.SetEnableToDeployButton(!disableDeploy);
                }
                else
                {
                    form.FormState = UIFormTechLab.State.Start;

                    // algorithm for seclect category
                    // select the category with the lowest ClassId but not locked at all
                    var allStatues = AllStatues.GetAllStatues(_techLab);
                    // Finds the lowest ClassId among unlocked statues in all categories. For
                    // example, class 3 locked and classes 5 and 7 unlocked give 5.
                    int minClassId = int.MaxValue;
                    foreach (var varStatue in allStatues.Values)
                    {
                        for (int i = 0; i < varStatue.Count; i++)
                        {
                            if (varStatue[i].Locked)
                                continue;

                            if (varStatue[i].ClassId < minClassId)
                                minClassId = varStatue[i].ClassId;
                        }
                    }

                    StatueType type;
                    // If every statue is locked, or the id matches no StatueType, the form keeps
                    // its previously selected category.
                    if (minClassId != int.MaxValue && EnumUtils.TryParse(minClassId, out type))
                        form.SelectedContentType = type;

                    form.UpdateStatueScroll(AllStatues.GetAllStatuesByType(form.SelectedContentType, _techLab));
                }

                // Placed-statue counters are refreshed in every state branch.
                form.UpdateStatuePlacedCounters(TechLabBuilderMapObject.GetStatuesCount(), _techLab.GetMaxStatues());
            }

            // Set even when no form instance was found, which enables TimerHandler from then on.
            _initialized = true;
        });
    }
    #endregion

    #region Handlers

    //FORMS
    //checked
    public override void AddForm(string type)
    {
        // Forms are matched by type name string. The lab form is set up modal and shown; the
        // selected-object form is only set up here and is shown later by BeginPreviewStatue.
        if (type == typeof(UIFormTechLab).Name)
        {
            var techLabForm = UIFormManager.Instance.GetFormProxy(typeof(UIFormTechLab));
            AddFormProxy(techLabForm);
            SetupUIFormAndSetModal<UIFormTechLab>(SetupFormTechLab);
            techLabForm.ShowOrHide(true);
        }

        if (type == typeof(UIFormSelectedObject).Name && type == typeof(UIFormSelectedObject).Name)
        {
            var selForm = UIFormManager.Instance.GetFormProxy(typeof(UIFormSelectedObject));
            AddFormProxy(selForm);
            SetupUIFormAndSetModal<UIFormSelectedObject>(SetupFormSelectedObject, null, false);
        }
    }

    //checked
    private void SetupFormSelectedObject(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormSelectedObject selectForm = proxy.GetFormInstance<UIFormSelectedObject>();
        if (selectForm != null)
        {
            // Accept and refuse clicks from the selected-object form go to
            // OnSelectedObjectButtonClicked.
            Subscribe(selectForm.ButtonClickEvent, OnSelectedObjectButtonClicked);
        }
    }

    //checked
    public override void AddAllForms()
    {
        AddForm(typeof (UIFormTechLab).Name);
        AddForm(typeof (UIFormSelectedObject).Name);
    }

    //checked
    public override void RemoveAllForms()
    {
        // Closes both forms that AddAllForms adds.
        CloseFormProxy(GetFormProxy(typeof(UIFormTechLab)));
        var selObjFp = GetFormProxy(typeof(UIFormSelectedObject));
        CloseFormProxy(selObjFp);
    }

    //checked
    private void SetupFormTechLab(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormTechLab techLabForm = proxy.GetFormInstance<UIFormTechLab>();
        if (techLabForm == null)
        {
            return;
        }

        // All lab form buttons are wired up before InitForm fills in the contents.
        Subscribe(techLabForm.OnCloseEvent, CloseClickedHandler);
        Subscribe(techLabForm.OnStatueItemClickedEvent, StatueItemClickedHandler);
        Subscribe(techLabForm.OnStartStateContentTypeChangedEvent, ContentChangedHandler);
        Subscribe(techLabForm.CreateStatueButtonClickedEvent, CreateStatueHandler);
        Subscribe(techLabForm.FinishStatueButtonClickedEvent, FinishStatueHandler);
        Subscribe(techLabForm.DeployStatueButtonClickedEvent, DeployStatueHandler);
        Subscribe(techLabForm.ReclaimStatueButtonClickedEvent, ReclaimHandler);

        InitForm();
    }

    //checked
    private void FinishStatueHandler(UIEventArgs args)
    {
        // Sends queued actions right after the finish-now prompt call.
        ExecuteFinishNowWithPrompt(new FinishNowAction(_techLab.Code, _techLab.State, _techLab.ObjectId));
        View.SendActions();
    }

    //checked
    private void YesHandler(UIEventArgs args)
    {
        string paramString;
        if (!UIEventArgsWithObj.GetParamString(args, out paramString))
        {
            return;
        }

        // Reacts only to dialogs tagged "statue_reclaim", the tag SetupReclaimConfirmationDialog
        // gives its message box; actions are sent only when the reclaim executes successfully.
        if (paramString == "statue_reclaim")
        {
            ReclaimAction reclaimAction = new ReclaimAction(_techLab.Code, _techLab.State, _techLab.ObjectId);
            if (ExecuteAction(reclaimAction))
            {
                View.SendActions();
            }
        }
    }

    //checked
    private void ReclaimHandler(UIEventArgs args)
    {
        // The current statue is passed to the dialog setup as its event parameter; without a
        // statue no dialog opens.
        var stat = _techLab.GetCurrentStatue();
        if (stat == null)
        {
            return;
        }

        AddMessageBoxTool(true, SetupReclaimConfirmationDialog, new UIEventArgsWithObj(null, stat), YesHandler);
    }

    private void ShowReclaimConfirmationDialog()
    {
        // Opens the same reclaim confirmation as ReclaimHandler, without needing an event
        // argument.
        StatueItemData stat = _techLab.GetCurrentStatue();
        if (stat == null)
        {
            return;
        }

        AddMessageBoxTool(true, SetupReclaimConfirmationDialog, new UIEventArgsWithObj(null, stat), YesHandler);
    }

    //checked
    private void SetupReclaimConfirmationDialog(UIFormProxy proxy, UIEventArgs args)
    {
        StatueItemData stat;
        // Without a statue parameter the dialog is left unconfigured.
        if (!UIEventArgsWithObj.GetParamT(args, out stat))
        {
            return;
        }

        UIFormMessageBox messageBoxForm = proxy.GetFormInstance<UIFormMessageBox>();
        if (messageBoxForm != null)
        {
            messageBoxForm.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo,
                                      GlobalConstants.DialogStrings.ReclaimTitle,
                                      string.Format(GlobalConstants.DialogStrings.ReclaimMessageFormat, L10N.GetPluralOfCrystalTypeEnum(stat.ReclaimCrystal.Value, stat.ReclaimCrystal.Type)),
                                      "statue_reclaim");

            // The yes button shows the crystals the reclaim yields.
            messageBoxForm.SetupYesButtonCost(stat.ReclaimCrystal, true, TextAnchor.MiddleCenter, false);
        }
    }

    //checked
    private void DeployStatueHandler(UIEventArgs args)
    {
        // A deploy error takes priority over the cap check; only when both pass does the placement
        // preview start.
        string errorMessage = DryDeploy();
        if (string.IsNullOrEmpty(errorMessage))
        {

            if (!CapReached())
            {
                BeginPreviewStatue();
            }
            else
            {
                // The cap message is looked up by key, falling back to an empty code when the key
                // is missing.
                string capMessage = 
                    L10N.GetPluralized(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("Buff cap reached", string.Empty));
                ShowMessage(capMessage, MessageDetailsType.Critical);    
            }

        }
        else
        {
            ShowMessage(errorMessage, MessageDetailsType.Normal);
        }
    }

    //checked
    private bool CapReached()
    {
        // The lab's buff counts as capped when its value without boost or cap is greater than or
        // equal to the cap; equality already blocks deployment.
        bool capReached = Config.GetBuffValueNoBoostNoCap(_techLab.GetBuffCode().ToString()) >=
                 Config.GetBuffCap(_techLab.GetBuffCode().ToString());
        return capReached;
    }

    //checked
    private string DryDeploy()
    {
        // Validation at position (0,0) with the next object id; the real placement is checked
        // later, when accept is pressed. A null or empty result means deploying is allowed.
        DeployAction deployAction = new DeployAction(_techLab.Code, _techLab.State, _techLab.ObjectId, 0, 0, View.LastObjectId + 1);

        string actionError = deployAction.Execute();
        return actionError;
    }

    //checked
    private void OnSelectedObjectButtonClicked(UIEventArgs args)
    {
        if (!_preview || View.PreviewObject == null || View.PreviewObject.GameObject == null)
        {
            return;
        }

        // The button name comes from the event parameter; only "accept" and "refuse" are handled.
        string pressedButtonName = ((UIEventArgsWithObj)args).param.ToString();
        if (pressedButtonName == "accept")
        {
            Vector3 currObjPos = View.PreviewObject.DestinationXZ;
            Int2 currObjPosInt = Int2.CreateFromFloat(currObjPos.x, View.PreviewObject.DestinationXZ.z);

            Int2 newLeftBotton; 
            Int2 newRightTop;

            // Bounds and occupancy are checked again at accept time, because the plane colour
            // alone does not block the click.
            if (!CheckBounds(currObjPosInt, View.PreviewObject.Width, View.PreviewObject.Height, out newLeftBotton, out newRightTop))
            {
                ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
                return;
            }

            var objects = View.FindObjectsForRect(newLeftBotton, newRightTop);
            if (objects.Count != 0)
            {
                ShowMessage(GlobalConstants.ObjectsManipulationStrings.CanNotBuildHere, MessageDetailsType.Normal);
                return;
            }

            var deployAction = new DeployAction(_techLab.Code, _techLab.State, _techLab.ObjectId, currObjPosInt.x, currObjPosInt.y, View.LastObjectId + 1);

            // The first Execute(true) only validates and returns an error string. The call with false
            // after the id increment performs the deploy, so it must stay after View.LastObjectId
            // is advanced to match the id passed in.
            string errorMess = deployAction.Execute(true);
            if (string.IsNullOrEmpty(errorMess))
            {
                // The preview is ended before the real deploy runs.
                EndPreviewObject();
                View.LastObjectId += 1;
                deployAction.Execute(false);

                // After deploying, the active tool removes its child tool and sends the queued
                // actions through its own view.
                ToolBase childTool = View.ActiveTool;

                childTool.RemoveChildTool();
                childTool.GetToolView().SendActions();
            }
            else
            {
                ShowMessage(errorMess, MessageDetailsType.Normal);
            }
        }
        else if (pressedButtonName == "refuse")
        {
            View.ActiveTool.RemoveChildTool();
        }
    }

    //checked
    private void CreateStatueHandler(UIEventArgs args)
    {
        StatueItemData stat;
        if (!UIEventArgsWithObj.GetParamT(args, out stat))
        {
            return;
        }

        // Creates the chosen statue; actions are sent only when the create action executes
        // successfully.
        var createAction = new CreateAction(_techLab.Code, _techLab.State, _techLab.ObjectId, stat.ItemCode);

        if (ExecuteAction(createAction))
        {
            View.SendActions();
        }
    }

    //checked
    private void ContentChangedHandler(UIEventArgs args)
    {
        UIFormTechLab form = GetForm<UIFormTechLab>();
        if (form != null)
        {
            // Refills the statue list for the newly selected category.
            form.UpdateStatueScroll(AllStatues.GetAllStatuesByType(form.SelectedContentType, _techLab));
        }
    }    
    
    //checked
    private void StatueItemClickedHandler(UIEventArgs args)
    {
        StatueItemData stat;

        if (!UIEventArgsWithObj.GetParamT(args, out stat))
        {
            return;
        }

        UIFormTechLab form = GetForm<UIFormTechLab>();

        if (form != null)
        {
            // Shows the clicked statue's build time and cost; the create button state depends on
            // whether the statue is locked.
            form.UpdateStatueBuildingTimeCounter(stat.BuildTime);
            form.UpdateCreateFinishButton(stat.Cost, stat.Locked);
        }
    }
    #endregion


    #region Updaters
    //checked
    private void UpdateAcceptButton(bool enable)
    {
        // Does nothing when the accept button has no data; otherwise disabled is the inverse of
        // enable and the button is redrawn.
        SelectedObjectData data = GetSelectedObjectButtonData("accept");
        if (data != null)
        {
            data.disabled = !enable;

            RefreshSelectObjectButton("accept", data);
        }
    }
    #endregion

    #region Refuse
    //Refuse click
    //checked
    private void CloseClickedHandler(UIEventArgs args)
    {
        Destroy();
    }

    //checked
    public override void Destroy(bool stopAllJobs = false)
    {
        // The _isDestroying guard prevents re-entry; the preview is ended with chess hiding before
        // the base teardown runs.
        if (_isDestroying)
        {
            return;
        }

        EndPreviewObject(false);
        base.Destroy(stopAllJobs);
    }
    #endregion
}
