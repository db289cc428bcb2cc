/*
 * Runs one shop category and, when an item is picked, either takes an upgrade or highlight path or
 * starts a placement preview that the player moves on the map grid and confirms or cancels.
 * SetupTool subscribes ItemClickHandler to the shop form. A click runs a checked build action, and
 * its callback, BuildCheckCallback, either redirects to an existing object or calls
 * BeginPreviewObject. While _preview is true, the touch-down, drag and raycast-hit callbacks move
 * the preview using shared drag state, and each move re-validates bounds and overlaps. The accept
 * button executes the BuildAction, and EndPreviewObject tears down every preview visual it
 * created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopBuildingTool : ToolBase
{
    /// <summary>
    /// True from the end of BeginPreviewObject until EndPreviewObject; the camera handlers and the
    /// button handler do nothing while it is false.
    /// </summary>
    bool _preview;
    /// <summary>
    /// Item code of the last clicked shop item; it feeds every BuildAction, config lookup and
    /// preview created by this tool.
    /// </summary>
    int _objCode;
    /// <summary>
    /// Grid highlight under the preview. It is created in BeginPreviewObject, recolored by
    /// UpdateObjectPlaneSelection and released in DestroySelection.
    /// </summary>
    SelectionData _objectSelectionPlane;
    /// <summary>
    /// Pooled radius visual, present only when the preview object reports ShowRadius;
    /// EndPreviewObject nulls it together with _radiusPrefabCode.
    /// </summary>
    GameObject _radiusPrefab;
    string _radiusPrefabCode;
    /// <summary>
    /// Set on touch-down when the touched cell lies inside the preview footprint; only then does a
    /// drag move the object instead of the camera.
    /// </summary>
    bool _firstHitInsideObject;
    /// <summary>
    /// Reset on every touch-down and set by OnDragHandler, so OnRaycastHit can tell a plain tap
    /// from the end of a drag.
    /// </summary>
    bool _dragHappened;
    ShopCategory _category;
    /// <summary>
    /// Preview cell minus touched cell, kept for the whole drag so the object keeps its offset to
    /// the finger instead of jumping under it; e.g. preview at (10,10) touched at (11,12) gives
    /// (-1,0,-2).
    /// </summary>
    private Vector3 _distanceToCenterOfObject = Vector3.zero;
    /// <summary>
    /// -1 means no class to scroll to.
    /// </summary>
    private int _scrollToRecomendedObjClassId = -1;
    /// <summary>
    /// Position of the previous multibuy placement, used to continue wall lines in
    /// GetNextWallPosition.
    /// </summary>
    private Int2 _lastBuildPos = new Int2();
    private UIFormProxy _proxy;
    /// <summary>
    /// Scale animation of the radius visual, handed back to SetupRadiusScaleDeselect when the
    /// preview ends.
    /// </summary>
    private Job _animateScaleJob;

    /// <summary>
    /// An explicit scroll class id wins; otherwise a positive View.HighlightClassId is used;
    /// otherwise the field stays -1.
    /// </summary>
    public ShopBuildingTool(MapView view, ShopCategory category, Dictionary<ShopCategory, List<ShopItemDetails>> shopItems, UIFormProxy proxy, int scrollToRecomendedObjClassId = -1)
        : base(view)
    {
        CameraCallbacksHere = true;
        this.shopItems = shopItems;
        _category = category;
        _proxy = proxy;
        if (scrollToRecomendedObjClassId != -1)
            _scrollToRecomendedObjClassId = scrollToRecomendedObjClassId;
        else if (View.HighlightClassId > 0)
            _scrollToRecomendedObjClassId = View.HighlightClassId;
        
    }

    /// <summary>
    /// Looks the accept button up by name and only changes it when it exists, so the call is
    /// harmless before the selected-object form is set up.
    /// </summary>
    private void UpdateAcceptButton(bool enable)
    {
        SelectedObjectData accept = GetSelectedObjectButtonData("accept");
        if (accept != null)
        {
            accept.disabled = !enable;
            RefreshSelectObjectButton("accept", accept);
        }
    }

    /// <summary>
    /// Marks the recommended item in the category list, registers the shop proxy, subscribes clicks
    /// and refreshes the form, then scrolls to the recommended class.
    /// </summary>
    public override void SetupTool()
    {
        base.SetupTool();

        bool tutorialComplete = ClassSingleton<LibModel>.get.TutorialCompleted();

        var itemsList = DictionaryUtils.GetValueOrDefault(shopItems, _category, null);
        // A positive stored id wins, otherwise the view's highlight class; e.g. stored -1 and
        // HighlightClassId 7 gives 7.
        var classId = (_scrollToRecomendedObjClassId <= 0) ? View.HighlightClassId : _scrollToRecomendedObjClassId;

        if (itemsList != null)
        {
            for (var i = 0; i < itemsList.Count; i++)
            {
                // Every item's flag is rewritten, so an earlier highlight is cleared when the
                // tutorial is incomplete or no class matches.
                itemsList[i].Highlight = tutorialComplete && classId > 0 && (itemsList[i].ItemClass == classId);
            }
        }

        AddFormProxy(_proxy);
        UIFormProxy proxy = GetFormProxy<UIFormShop>();
        if (proxy != null)
        {
            proxy.SetupWithNullParam((p, a) =>
            {
                var form = p.GetFormInstance<UIFormShop>();
                if (form != null)
                {
                    Subscribe(form.ItemClickEvent,
                        ItemClickHandler);

                    form.Refresh(_category, shopItems);
                }
            }, false);
        }

        // Does nothing until the tutorial is completed; see ScrollToRecommendedObj.
        ScrollToRecommendedObj(classId);
    }

    /// <summary>
    /// Guarded by _isDestroying so a second call returns at once. It runs the tutorial or limit
    /// bookkeeping only while the map itself is not being destroyed, then ends any preview before
    /// the base teardown.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying)
            return;

        bool mapDestroing = (View as BuilderMapView).Destroying;

        bool tutorialComplete = ClassSingleton<LibModel>.get.TutorialCompleted();

        // With the tutorial still running, the camera target set for the preview is always
        // cleared.
        if (!mapDestroing && !tutorialComplete)
        {
            if (MonoSingleton<TargetWatcher>.isInstantinated)
                MonoSingleton<TargetWatcher>.get.ResetTarget();
        }

        if (tutorialComplete && !mapDestroing)
        {
            int limitSeen = ClassSingleton<LibModel>.get.Get("user", "upgrades", 40100.ToString());
            int limitSeenForCenter = ClassSingleton<LibModel>.get.Get("user", "limit_seen_for_cc", _category.ToString());

            // The two stored counters are compared only for equality; any difference sends
            // SetLimitSeenForCCAction for this category.
            if (limitSeen != limitSeenForCenter)
            {
                var setLimit = new SetLimitSeenForCCAction(_category.ToString());
                setLimit.Execute(false, true, true, true);
            }
        }

        EndPreviewObject(stopAllJobs);

        base.Destroy();
    }

    /// <summary>
    /// Returns true when the footprint at pos overlaps no map object, or when there is no preview
    /// at all. It also moves the grid plane just above position, sets its valid or invalid color
    /// and enables accept to match. Only the start and end cells from CheckBounds are used; its
    /// boolean result is ignored here.
    /// </summary>
    private bool UpdateObjectPlaneSelection(Vector3 position, Int2 pos)
    {
        if (View.PreviewObject == null)
            return true;
        
        Int2 start, end;
        CheckBounds(pos, View.PreviewObject.Width, View.PreviewObject.Height, out start, out end);

        var mapObjectsInRect = View.FindObjectsForRect(start, end);
        var wrongPosition = mapObjectsInRect.Count != 0;

        if (_objectSelectionPlane != null && View.PreviewObject != null)
        {
            _objectSelectionPlane.MoveImmediate(position + new Vector3(0f, 0.01f, 0f));
            MapObjectSelectionHelper.Instance.SetupColorForSelectionGridPrefab(_objectSelectionPlane, wrongPosition);
            UpdateAcceptButton(!wrongPosition);
        }
        return !wrongPosition;
    }

    /// <summary>
    /// Keeps the radius visual at the same small height offset above the preview as the grid plane.
    /// </summary>
    private void UpdateRadiusSelection(Vector3 position)
    {
        if (_radiusPrefab != null)
            _radiusPrefab.transform.position = position + new Vector3(0f, 0.01f, 0f);
    }

    /// <summary>
    /// Only the selected-object form type is handled; any other type name is ignored.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type == typeof(UIFormSelectedObject).Name)
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSelectedObject));
            AddFormProxy(proxy);
            SetupUIFormAndSetModal<UIFormSelectedObject>(SetupFormSelectedObject, null, false, false);
        }
    }

    /// <summary>
    /// Routes the accept and refuse buttons of the selected-object form to
    /// OnSelectedObjectButtonClicked.
    /// </summary>
    private void SetupFormSelectedObject(UIFormProxy proxy, UIEventArgs args)
    {
        var form = proxy.GetFormInstance<UIFormSelectedObject>();
        if (form != null)
        {
            Subscribe(form.ButtonClickEvent, OnSelectedObjectButtonClicked);
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormSelectedObject).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormSelectedObject>();
    }

    /// <summary>
    /// The three camera callbacks drive preview movement; UnsubscribeToEvents removes exactly these
    /// four subscriptions.
    /// </summary>
    protected override void Initialize()
    {
        MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitCallback += OnRaycastHit;
        MonoSingleton<GameCamera>.get.raycastControl.OnDragCallback += OnDragHandler;
        MonoSingleton<GameCamera>.get.raycastControl.OnTouchDownCallback += OnTouchDownHandler;
        View.ResourcesChanged += ResourcesChangedHandlerInternal;
    }

    protected override void UnsubscribeToEvents()
    {
        // The camera singleton may no longer exist during teardown, so its callbacks are detached
        // only when it is instantiated.
        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
            MonoSingleton<GameCamera>.get.raycastControl.OnDragCallback -= OnDragHandler;
            MonoSingleton<GameCamera>.get.raycastControl.OnTouchDownCallback -= OnTouchDownHandler;
        }

        View.ResourcesChanged -= ResourcesChangedHandlerInternal;
    }

    /// <summary>
    /// Re-renders the shop list and resource display whenever the view reports changed resources.
    /// </summary>
    private void ResourcesChangedHandlerInternal()
    {
        SetupUIForm<UIFormShop>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormShop>();
            if (form != null)
            {
                form.Refresh(_category, shopItems);
                form.UpdateResources();
            }
        });
    }

    /// <summary>
    /// Starts a gesture. It records whether the touch landed on the preview footprint and, if so,
    /// the offset from touch to object, and it clears _dragHappened for the following drag and hit
    /// callbacks.
    /// </summary>
    private void OnTouchDownHandler(Vector3 hit)
    {
        if (!(_preview && View.PreviewObject != null && View.PreviewObject.GameObject != null))
            return;

        if (HasTutorialBuildPosition())
            return;

        var hitCoords = Int2.CreateFromFloat(hit.x, hit.z);

        var previousPos = View.PreviewObject.DestinationXZ;
        var previousCoords = Int2.CreateFromFloat(previousPos.x, View.PreviewObject.DestinationXZ.z);

        _dragHappened = false;

        if (MapObject.CoordIsInsideObject(previousCoords, hitCoords, View.PreviewObject.Width, View.PreviewObject.Height, false))
        {
            _firstHitInsideObject = true;
            // Example: object at (10,10) with the touch at (11,12) stores (-1,0,-2); adding it to
            // later touch cells recovers the object's cell.
            _distanceToCenterOfObject = previousCoords.ToVector3_XZ() - hitCoords.ToVector3_XZ();
            
        }
        else
        {
            _firstHitInsideObject = false;
            _distanceToCenterOfObject = Vector3.zero;
        }
    }

    /// <summary>
    /// Accept validates the current preview cell against the map bounds and other objects, then
    /// dry-runs a checked BuildAction. On success it builds for real, and with MultiBuy it
    /// immediately prepares the next preview; on failure it takes a resource prompt or error path.
    /// Refuse simply closes the child tool.
    /// </summary>
    private void OnSelectedObjectButtonClicked(UIEventArgs args)
    {
        if (!(_preview && View.PreviewObject != null && View.PreviewObject.GameObject != null))
            return;

        var buttonName = ((UIEventArgsWithObj)args).param.ToString();
        if (buttonName == "accept")
        {
            // put down object
            Int2 start, end;
            var curPos = View.PreviewObject.DestinationXZ;
            Int2 pos2Int = Int2.CreateFromFloat(curPos.x, View.PreviewObject.DestinationXZ.z);

            if (!CheckBounds(pos2Int, View.PreviewObject.Width, View.PreviewObject.Height, out start, out end))
            {
                ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
                return;
            }

            var mapObjectsInRect = View.FindObjectsForRect(start, end);
            // check for intersections with other objects
            if (mapObjectsInRect.Count != 0)
            {
                ShowMessage(GlobalConstants.ObjectsManipulationStrings.CanNotBuildHere, MessageDetailsType.Normal);
                return;
            }

            // The new object takes id LastObjectId + 1, and the same value is passed again as the
            // fifth argument.
            var action = new BuildAction(_objCode, View.LastObjectId + 1, pos2Int.x, pos2Int.y, View.LastObjectId + 1, 0);
            action.AddCheckCmd();
            // Only the returned error string is examined; a null or empty one means the checked
            // run passed.
            var error = action.Execute(true);
            
            if(string.IsNullOrEmpty(error))
            {
                var configs = LibProcessor.GetConfigItemByCode(_objCode);
                // MultiBuy defaults to false when the config has no such key.
                var multibuy = (bool)DictionaryUtils.GetValueOrDefault(configs, "MultiBuy", (object)false);

                // With MultiBuy the overlays are left visible (hideChess false), because a new
                // preview of the same object follows.
                EndPreviewObject(false, !multibuy);
                // The id counter is advanced before the second Execute, matching the id already
                // given to this action.
                View.LastObjectId++;
                action.Execute(false, true);

                if (multibuy)
                {
                    // Pending actions are sent first, then a probe action for the next id reveals
                    // whether another copy can still be built.
                    View.SendActions();
                    //special action  for multibuy to check resources(in action executor too)
                    action = new BuildAction(_objCode, View.LastObjectId + 1, pos2Int.x, pos2Int.y, View.LastObjectId + 1, 0);
                    action.Execute();
                    if (action.ErrorCode(action.GetFirstError()) == "limit has been reached")
                    {
                        SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().HideChess();
                        SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.Hide();
                        SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.Hide();
                        ShowMessage(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.
                            GetValueOrDefault("limit_has_been_reached_no_format", "limit has been reached"), MessageDetailsType.Normal);
                        // Reaching the limit ends the whole child tool, so no new preview is
                        // started.
                        View.ActiveTool.RemoveChildTool();
                        return;
                    }
                    // Passing false skips showing the form and setting the camera target, which
                    // are already in place from the first preview.
                    BeginPreviewObject(false);
                    var neighbourPosition = pos2Int;
                    // Walls continue the line from the previous placement; when no next wall cell
                    // is found (not Inited), the first free building position is used as for other
                    // types.
                    if (View.PreviewObject.GetObjectType() == MapObjectType.Wall)
                    {
                        neighbourPosition = View.GetNextWallPosition(pos2Int, _lastBuildPos);
                        if (!neighbourPosition.Inited)
                        {
                            neighbourPosition = View.GetBuildingPosition(pos2Int, View.PreviewObject.Width, View.PreviewObject.Height, false);
                        }
                    }
                    else
                    {
                        neighbourPosition = View.GetBuildingPosition(pos2Int, View.PreviewObject.Width, View.PreviewObject.Height, false);
                    }
                    _lastBuildPos = pos2Int;
                    // An out-of-bounds suggestion falls back to the just-built cell, which is
                    // occupied, so the grid plane shows as invalid there.
                    if (!CheckBounds(neighbourPosition, View.PreviewObject.Width, View.PreviewObject.Height, out start, out end))
                    {
                        neighbourPosition = pos2Int;
                    }
                    var newPos = MapObject.GetFixedPosition(neighbourPosition, View.PreviewObject.Width, View.PreviewObject.Height);
                    if (View.PreviewObject != null && View.PreviewObject.GameObject != null)
                    {
                        View.PreviewObject.GameObject.transform.position = newPos;
                        // The preview model is raised by 2 units and the same shift is stored in
                        // DestinationY.
                        var shift = new Vector3(0, 2, 0);
                        if (View.PreviewObject.ObjectTransform != null)
                            View.PreviewObject.ObjectTransform.position += shift;
                        View.PreviewObject.Position = neighbourPosition;
                        View.PreviewObject.DestinationY = shift;
                    }
                    // UpdateObjectPlaneSelection returns true for a free footprint, so the denied
                    // sound plays only when the suggested spot is occupied.
                    var wrong = UpdateObjectPlaneSelection(newPos, Int2.CreateFromFloat(newPos.x, newPos.z));
                    if (!wrong)
                    {
                        MapView.PlaySound2D("buildings", "placed_denied");
                    }
                    UpdateRadiusSelection(newPos);
                }
                else
                {
                    // Without MultiBuy the tool closes and the queued actions are sent through the
                    // active tool's view.
                    var tool = View.ActiveTool;
                    tool.RemoveChildTool();
                    tool.GetToolView().SendActions();
                }
            }
            else if (action.ErrorCode(action.GetFirstError()) == "insufficient_resource")
            {
                if (View.ActiveTool is MainBuilderTool)
                {
                    action = new BuildAction(_objCode, View.LastObjectId + 1, pos2Int.x, pos2Int.y, View.LastObjectId + 1, 0);
                    action.AddCheckCmd();
                    ExecuteActionWithChecksAndPrompts(action, BuildAdditionalOperations, pos2Int);
                }
            }
            else
            {
                // Any other error is shown as text and the cause is highlighted through
                // HighlightWithDialog.
                ShowMessage(error, MessageDetailsType.Normal);
                HighlightWithDialog(action);
            }
        }
        else if (buttonName == "refuse")
        {
            View.ActiveTool.RemoveChildTool();
        }
    }

    /// <summary>
    /// Completion callback of the resource-prompt build: ends the preview with overlays hidden,
    /// advances the id counter for the built object and closes the child tool.
    /// </summary>
    private void BuildAdditionalOperations(object pos2Int)
    {
        EndPreviewObject(false, true);
        View.LastObjectId++;
        View.ActiveTool.RemoveChildTool();
    }

    /// <summary>
    /// Completion callback of the class 50100 branch of BuildCheckCallback; it advances
    /// LastObjectId by three before closing the child tool.
    /// </summary>
    private void OnFactoryBuilt(object obj)
    {
        View.LastObjectId++;
        View.LastObjectId++;
        View.LastObjectId++;
        View.ActiveTool.RemoveChildTool();
    }

    /// <summary>
    /// Moves the preview while a drag that started on it continues. The object's cell (touch plus
    /// offset) is clamped so the whole footprint stays inside the map borders, then the offset is
    /// removed again. Example: Width 3 gives halfWidth 1 and rest 1, so the object x stays within
    /// [LeftOuterBorder+MapOffset+1, MapSize-RightOuterBorder+MapOffset-2]; an even width 4 gives 2
    /// on both sides.
    /// </summary>
    private void OnDragHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck())
            return;

        if (HasTutorialBuildPosition())
            return;

        if (_preview && _firstHitInsideObject && View.PreviewObject != null && View.PreviewObject.GameObject != null)
        {
            _dragHappened = true;
          
            var halfWidth = View.PreviewObject.Width / 2;
            var halfWidthRest = View.PreviewObject.Width % 2;
            var halfHeight = View.PreviewObject.Height / 2;
            var halfHeightRest = View.PreviewObject.Height % 2;
            
            hit.x = Mathf.Clamp(hit.x + _distanceToCenterOfObject.x,
                                MapView.LeftOuterBorder + MapView.MapOffset + halfWidth,
                                MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfWidth - halfWidthRest) - _distanceToCenterOfObject.x;
            hit.z = Mathf.Clamp(hit.z + _distanceToCenterOfObject.z,
                                MapView.LeftOuterBorder + MapView.MapOffset + halfHeight,
                                MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfHeight - halfHeightRest) - _distanceToCenterOfObject.z;
 
            var fixedHitCorrds = Int2.CreateFromFloat(hit.x, hit.z);
            
            // The offset is re-added to the grid cell to get the object's own cell, which is then
            // snapped by GetFixedPosition.
            var fixedPos = fixedHitCorrds.ToVector3_XZ() + _distanceToCenterOfObject;
            var fixedHitVectors = Int2.CreateFromFloat(fixedPos.x, fixedPos.z);

            Int2 start, end;
            if (CheckBounds(fixedHitVectors, View.PreviewObject.Width, View.PreviewObject.Height, out start, out end))
            {
                var newPos = MapObject.GetFixedPosition(fixedHitVectors, View.PreviewObject.Width, View.PreviewObject.Height);
                View.PreviewObject.SetDestinationXZ(newPos);
                UpdateObjectPlaneSelection(newPos, fixedHitVectors);
                UpdateRadiusSelection(newPos);
            }
        }

        // Camera panning is turned off only while the preview itself is being dragged;
        // EndPreviewObject turns it back on.
        if (MonoSingleton<GameCamera>.isInstantinated)
            MonoSingleton<GameCamera>.get.dragControl.CameraDrag = (!(_preview && _firstHitInsideObject && View.PreviewObject != null && View.PreviewObject.GameObject != null));
    }

    /// <summary>
    /// True while the tutorial is running and LibModel supplies an initialized build position; the
    /// touch-down, drag and hit handlers then ignore input.
    /// </summary>
    private static bool HasTutorialBuildPosition()
    {
        return ClassSingleton<LibModel>.isInstantinated && !ClassSingleton<LibModel>.get.TutorialCompleted() &&
        ClassSingleton<LibModel>.get.GetBuildPosition().Inited;
    }

    /// <summary>
    /// setupPreviewObject false is the multibuy path, which reuses the already shown form and
    /// camera target. Without the selected-object form proxy the tool destroys itself. It creates
    /// the radius visual and grid plane, validates the start cell, updates wave centers for special
    /// objects and finally enables _preview.
    /// </summary>
    private void BeginPreviewObject(bool setupPreviewObject = true)
    {
        View.ResetHighlightClassAndAction();

        // Returns without touching any state when the view refuses to create the preview.
        if (!PreviewObject(_objCode, setupPreviewObject))
            return;

        if (setupPreviewObject)
        {
            var proxy = GetFormProxy<UIFormSelectedObject>();
            if (proxy == null)
            {
                Destroy();
                return;
            }
            proxy.ShowOrHide(true, "MainCanvas", null);
        }

        Vector3 shift = new Vector3(0f, 0.01f, 0f);

        MapObject mapObject = View.PreviewObject;
        if (mapObject.ShowRadius())
        {
            // The radius sits 0.012 above the grid plane, which itself sits 0.01 above the ground.
            var radiusPosition = View.PreviewObject.DestinationXZ + shift + new Vector3(0f, 0.012f, 0f);
            _radiusPrefabCode = mapObject.GetRadiusPrefabCode();
            float maxDiameter = mapObject.GetMaxDiameter();
            float minDiameter = mapObject.GetMinDiameter();

            _radiusPrefab = ObjectsPool.instance.request_obj_instance(_radiusPrefabCode, "1", radiusPosition, Quaternion.identity, ObjectPrefabType.Bubble);
            _animateScaleJob = SelectObjectTool.SetupRadiusSelect(
                _radiusPrefabCode,
                _radiusPrefab, 
                maxDiameter, 
                minDiameter, 
                mapObject.IsDroneBay(), 
                mapObject.GetForwardAngle()
            );
        }

        _objectSelectionPlane = MapObjectSelectionHelper.Instance.CreateSelection(
                mapObject.DestinationXZ + shift,
                null,
                mapObject.Width,
                mapObject.Height,
                mapObject.ObjectId,
                mapObject.ClassId);

        // Sets the initial plane color and accept button state for the starting cell.
        UpdateObjectPlaneSelection(View.PreviewObject.DestinationXZ, View.PreviewObject.Position);

        if (View.PreviewObject.IsDroneBay())
        {
            SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UpdateWaveCenterPos(View.PreviewObject.DestinationXZ);
        }

        if (View.PreviewObject.IsCrius())
        {
            SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.UpdateWaveCenterPos(View.PreviewObject.DestinationXZ);
        }

        // Set last, so the camera handlers stay inactive until every preview visual exists.
        _preview = true;

        if (View.PreviewObject != null && View.PreviewObject.GameObject != null)
        {
            if (setupPreviewObject)
            {
                bool hideIndicatorForTutorial = !ClassSingleton<LibModel>.get.TutorialCompleted();
                MonoSingleton<TargetWatcher>.get.SetTarget(View.PreviewObject.GameObject.transform, true, hideIndicatorForTutorial, 0.75f);
            }
        }
    }

    /// <summary>
    /// Undoes BeginPreviewObject and can run when no preview is active. hideChess false keeps the
    /// overlays for the multibuy follow-up.
    /// </summary>
    public void EndPreviewObject(bool stopAllJobs = false, bool hideChess = true)
    {
        if (hideChess)
        {
            SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().HideChess();
            SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.Hide();
            SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.Hide();
        }
        if(MonoSingleton<TargetWatcher>.isInstantinated)
        {
            // During the tutorial the target is always reset; afterwards only when it still points
            // at the preview object.
            if (!ClassSingleton<LibModel>.get.TutorialCompleted() ||
                View.PreviewObject != null &&
                View.PreviewObject.GameObject != null &&
                View.PreviewObject.GameObject.transform == MonoSingleton<TargetWatcher>.get.Target)
            {
                MonoSingleton<TargetWatcher>.get.ResetTarget();
            }
        }

        DestroySelection();

        // The radius fields are cleared even when the config lookup fails; only the deselect
        // animation depends on objData.
        if (_radiusPrefab != null && ClassSingleton<LibProcessor>.isInstantinated && MonoSingleton<Config>.isInstantinated)
        {
            var objData = LibProcessor.GetConfigItemByCode(_objCode);
            if (objData != null)
            {
                SelectObjectTool.SetupRadiusScaleDeselect(_animateScaleJob, _radiusPrefabCode, _radiusPrefab, stopAllJobs);
            }
            _radiusPrefab = null;
            _radiusPrefabCode = null;
            // Sets a static flag on SelectObjectTool instead of stopping jobs here.
            if (stopAllJobs)
                SelectObjectTool.StopOtherJobs = true;
        }

        View.EndPreview();
        _preview = false;

        if (MonoSingleton<GameCamera>.isInstantinated)
            MonoSingleton<GameCamera>.get.dragControl.CameraDrag = true;
    }

    private void DestroySelection()
    {
        MapObjectSelectionHelper.Instance.FreeSelection(_objectSelectionPlane);
        _objectSelectionPlane = null;
    }

    /// <summary>
    /// Class ids 50100, 50200 and 90300 skip the build check and go straight to BuildCheckCallback.
    /// Every other item gets a checked BuildAction at the first free position for its configured
    /// size, and the prompt flow calls BuildCheckCallback with the item code on success.
    /// </summary>
    private void ItemClickHandler(UIEventArgs args)
    {
        ShopItemDetails item;
        if (UIEventArgsWithObj.GetParamT(args, out item))
        {
            _objCode = item.ItemCode;

            var configs = LibProcessor.GetConfigItemByCode(_objCode);
            var classId = (int)DictionaryUtils.GetValueOrDefault(configs, "class_id", (object)0);

            switch (classId)
            {
                case 50100:
                case 50200:
                case 90300:
                    BuildCheckCallback(_objCode);
                    break;
                default:
                    // Missing Width defaults to 1 and missing Height to 0 in this search.
                    Int2 pos = View.GetBuildingPosition(new Int2(0, 0), (int)DictionaryUtils.GetValueOrDefault(configs, "Width", (object)1), (int)DictionaryUtils.GetValueOrDefault(configs, "Height", (object)0), false);
                    var action = new BuildAction(_objCode, View.LastObjectId + 1, pos.x, pos.y, View.LastObjectId + 1, 0, true);
                    ExecuteActionWithChecksAndPrompts(action, BuildCheckCallback, _objCode);
                    break;
            }
        }
    }

    /// <summary>
    /// The parameter arrives as an item code object and is parsed through ToString, so a
    /// non-numeric value throws. Class 50100 builds on an existing object found by the view; 50200
    /// and 90300 highlight an existing object for upgrade or move the camera to it; any other class
    /// closes the shop and starts the placement preview.
    /// </summary>
    private void BuildCheckCallback(object obj)
    {
        _objCode = int.Parse(obj.ToString());
        var configs = LibProcessor.GetConfigItemByCode(_objCode);
        var classId = (int)DictionaryUtils.GetValueOrDefault(configs, "class_id", (object)0);
        if (classId == 50100) // Training center
        {
            var factory = View.FindResearchCenterWithMinX();

            if (factory == null)
            {
                ShowMessage("can't get more than limit", MessageDetailsType.Normal);
            }
            else
            {
                // Built with the found object's own code, id and position, while the new id is
                // LastObjectId + 1; OnFactoryBuilt runs on success.
                var action = new BuildAction(factory.Code, factory.ObjectId, factory.Position.x, factory.Position.y, View.LastObjectId + 1, 0);
                action.AddCheckCmd();
                ExecuteActionWithChecksAndPrompts(action, OnFactoryBuilt, factory.Position);
            }
        }
        else if (classId == 50200)
        {
            var factory = View.FindFactoryWithMinXWithoutUnitsLab();
            if (factory == null)
            {
                ShowMessage("You have no factories without data center", MessageDetailsType.Normal);
                return;
            }

            // Only a FactoryBuilderMapObject with a UnitsLab is highlighted; otherwise the camera
            // moves to the found object and the child tool closes.
            var unitslabFactory = factory as FactoryBuilderMapObject;
            if (unitslabFactory != null && unitslabFactory.UnitsLab != null)
            {
                HighlightObject(classId, "upgrade", unitslabFactory.UnitsLab.GameObject, unitslabFactory.UnitsLab);
            }
            else
            {
                View.ActiveTool.RemoveChildTool();
                View.MoveCameraToObj(factory);
            }
        }
        else if (classId == 90300)
        {
            if (View.Aurora != null)
            {
                HighlightObject(classId, "upgrade", View.Aurora.GameObject, View.Aurora);
            }
            else
            {
                View.ActiveTool.RemoveChildTool();
                View.MoveCameraToObj(View.Aurora);
            }
        }
        else
        {
            // The shop form is closed before the preview starts so the map is free for placement.
            UIFormProxy proxy = GetFormProxy<UIFormShop>();
            if (proxy != null) proxy.Close();
            BeginPreviewObject();
        }
    }

    /// <summary>
    /// Ends a tap or a drag. A tap (no drag) snaps the preview to the tapped cell after
    /// CheckAroundPositions and marks that as the previous cell, so the later block leaves it
    /// alone. After a drag the release cell plus the stored offset becomes the new position when it
    /// differs from the current one. Out-of-bounds cells show a message and play the denied sound.
    /// </summary>
    private void OnRaycastHit(Vector3 hit)
    {
        if (!CameraCallbacksCheck())
            return;

        if (!(_preview && View.PreviewObject != null && View.PreviewObject.GameObject != null))
            return;

        if (HasTutorialBuildPosition())
            return;

        var fixedHitCorrds = Int2.CreateFromFloat(hit.x, hit.z);
        var previousPos = View.PreviewObject.DestinationXZ;
        var previousCoords = Int2.CreateFromFloat(previousPos.x, View.PreviewObject.DestinationXZ.z);

        if (!_dragHappened)
        {
            Int2 start, end;
            if (CheckBounds(fixedHitCorrds, View.PreviewObject.Width, View.PreviewObject.Height, out start, out end))
            {
                fixedHitCorrds = CheckAroundPositions(fixedHitCorrds, View.PreviewObject);

                var newPos = MapObject.GetFixedPosition(fixedHitCorrds, View.PreviewObject.Width, View.PreviewObject.Height);
                View.PreviewObject.SetDestinationXZ(newPos);
                UpdateObjectPlaneSelection(newPos, fixedHitCorrds);
                UpdateRadiusSelection(newPos);
            }

            // With previous equal to the hit cell, the comparison below is false and the tap is
            // not applied twice.
            previousCoords = fixedHitCorrds;
        }

        Int2 start2, end2;
        if (!CheckBounds(fixedHitCorrds, View.PreviewObject.Width, View.PreviewObject.Height, out start2, out end2))
        {
            ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
            MapView.PlaySound2D("buildings", "placed_denied");
            return;
        }

        if (!previousCoords.Equals(fixedHitCorrds))
        {
            var fixedHitPosition = fixedHitCorrds.ToVector3_XZ();

            // After a drag the offset is added back; e.g. a release at (12,12) with offset
            // (-1,0,-2) places the object at (11,10).
            if (_dragHappened)
                fixedHitPosition = fixedHitCorrds.ToVector3_XZ() + _distanceToCenterOfObject;
            var fixedHitCoords = Int2.CreateFromFloat(fixedHitPosition.x, fixedHitPosition.z);
            if (!CheckBounds(fixedHitCoords, View.PreviewObject.Width, View.PreviewObject.Height, out start2, out end2))
            {
                ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
                MapView.PlaySound2D("buildings", "placed_denied");
                return;
            }

            var newPos = MapObject.GetFixedPosition(fixedHitCoords, View.PreviewObject.Width, View.PreviewObject.Height);
            View.PreviewObject.SetDestinationXZ(newPos);
            UpdateObjectPlaneSelection(newPos, fixedHitCoords);
            UpdateRadiusSelection(newPos);
        }
    }

    /// <summary>
    /// Runs only after the tutorial; the class id travels to SetupScrollTo in the event args.
    /// </summary>
    public void ScrollToRecommendedObj(int scrollToRecomendedObjClassId)
    {
        if (!ClassSingleton<LibModel>.get.TutorialCompleted())
            return;

        SetupUIForm<UIFormShop>(SetupScrollTo, new UIEventArgsWithObj(null, scrollToRecomendedObjClassId));
    }

    /// <summary>
    /// Scrolls to the first item of the class; without a match it falls back to the first unlocked
    /// item after the tutorial, and with no candidate it leaves the scroll unchanged.
    /// </summary>
    private void SetupScrollTo(UIFormProxy proxy, UIEventArgs args)
    {
        var form = proxy.GetFormInstance<UIFormShop>();
        if (form != null)
        {
            int classId;
            if (UIEventArgsWithObj.GetParamInt(args, out classId))
            {
                var itemsList = DictionaryUtils.GetValueOrDefault(shopItems, _category, null);
                if (itemsList == null)
                    return;

                var indexToScroll = itemsList.FindIndex(el => el.ItemClass == classId);
                if (indexToScroll == -1)
                {
                    if (ClassSingleton<LibModel>.get.TutorialCompleted())
                        indexToScroll = itemsList.FindIndex(el => !el.IsLocked());
                    if (indexToScroll == -1)
                        return;             
                }

                form.scroll.ScrollTo(indexToScroll, false);
            }
        }
    }
}
