/*
 * Keeps one on-screen arrow marker pointed at a UI widget, a map object or a world position. Check
 * starts a coroutine job unless one is already running. After a short delay the job rebuilds
 * _highlightData every frame: from the user's "highlight" entries or the battle deploy data while
 * the tutorial is incomplete, otherwise from the map view's recommended or help arrows. It shows
 * the first usable entry only when the same data type won on two passes in a row and no tutorial
 * dialog is open, and hides the marker when the data runs out. Clicking the arrow replays a touch
 * or widget press on the target.
 */
using Pathfinding.Serialization.JsonFx;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CursorMarkerTool : ToolBase
{
    /// <summary>
    /// Created on first access to Instance and kept for the rest of the run.
    /// </summary>
    private static CursorMarkerTool _instance;
    private Job _checkArrowJob;
    /// <summary>
    /// Sorted by ArrowDataType, so GetActiveData checks the types in enum order and the first type
    /// that yields a target wins.
    /// </summary>
    private SortedDictionary<ArrowDataType, List<ArrowData>> _highlightData = new SortedDictionary<ArrowDataType, List<ArrowData>>();
    /// <summary>
    /// Added to parsed world positions, and used as the lift above a game object that has no
    /// ObjectPropertiesCommon.
    /// </summary>
    private Vector3 _defaultHeight = new Vector3(0, 3, 0);
    private Vector3 _additionalHeight = new Vector3(0, 1, 0);
    /// <summary>
    /// Seconds of real time, so the delay ignores Time.timeScale.
    /// </summary>
    private const float SHOW_DELAY = 0.2f;
    /// <summary>
    /// Reused buffer for RectTransform.GetWorldCorners, which fills exactly four entries.
    /// </summary>
    private Vector3[] _corners = new Vector3[4];
    /// <summary>
    /// The type picked on the previous pass. A change hides the marker and restarts the delay.
    /// </summary>
    private ArrowDataType _lastArrowDataType = ArrowDataType.NONE;
    private const string OBJ_FLAG = "obj";
    private const string POSITION_FLAG = "position";
    private const int ID_INDEX = 1;
    /// <summary>
    /// X_INDEX to Z_INDEX index the parts of a "position.x.y.z" highlight key.
    /// </summary>
    private const int X_INDEX = 1;
    private const int Y_INDEX = 2;
    private const int Z_INDEX = 3;
    private const int FORM_NAME_INDEX = 1;
    private const int WIDGET_INDEX = 2;
    /// <summary>
    /// Set by the last object, position or deploy entry filled in. CheckWatcher keeps TargetWatcher
    /// aimed at it during the tutorial.
    /// </summary>
    private Vector3? _persistentTargetWatcherPosition = null;

    /// <summary>
    /// Private, so the only instance comes from Instance. It has no map view.
    /// </summary>
    private CursorMarkerTool() : base(null)
    {
    }

    public static CursorMarkerTool Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CursorMarkerTool();
                // SetupTool runs once, right after the instance is created.
                _instance.SetupTool();
            }

            return _instance;
        }
    }

    public void Check()
    {
        // Only one routine runs at a time, so repeated calls while it is alive do nothing.
        if (JobHelper.is_running(_checkArrowJob))
            return;

        _checkArrowJob = new Job(CheckArrowRoutine());
    }

    private IEnumerator CheckArrowRoutine()
    {
        float targetTime = Time.realtimeSinceStartup + SHOW_DELAY;

        while (targetTime > Time.realtimeSinceStartup)
            yield return null;

        // Waits one extra frame after the delay before reading any data.
        yield return null;

        FillHighglightData();

        // The loop ends once a fill produces no entries, for example when the user data has no
        // "highlight" map.
        while (_highlightData.Count > 0)
        {
            // This wait only blocks after a hide has pushed targetTime forward. Otherwise it has
            // already passed.
            while (targetTime > Time.realtimeSinceStartup)
                yield return null;

            ArrowData activeData = GetActiveData();
            ArrowDataType currentDataType = (activeData == null ? ArrowDataType.NONE : activeData.Type);

            // Example: the type goes from NONE to FORMS_DATA_KEY, so the marker is hidden and
            // targetTime moves 0.2 s ahead. The next pass waits out that delay, picks
            // FORMS_DATA_KEY again and now shows the arrow.
            if (currentDataType == _lastArrowDataType && !DialogsAreActive() && activeData != null)
                DirectData(activeData);
            else
            {
                Hide();
                targetTime = Time.realtimeSinceStartup + SHOW_DELAY;
            }

            _lastArrowDataType = currentDataType;

            // Runs whether the arrow was shown or hidden on this pass.
            CheckWatcher(activeData);

            yield return null;
            // Refilled each frame so that widget lookups and positions follow the current screen.
            FillHighglightData();
        }

        Hide();
    }

    private bool DialogsAreActive()
    {
        // A dialog counts as active when the active tool's hierarchy contains a
        // TutorialDialogsTool.
        MapView view = App.get.GetCurrentMapView();
        return view != null && view.ActiveTool != null && view.ActiveTool.FindToolInHierarchy<TutorialDialogsTool>() != null;
    }

    private ArrowData GetActiveData()
    {
        ArrowData activeData = null;

        // Types other than the forms, objects and position keys are skipped.
        foreach(KeyValuePair<ArrowDataType, List<ArrowData>> keyValue in _highlightData)
        {
            if(keyValue.Key == ArrowDataType.FORMS_DATA_KEY)
            {
                if(GetActiveDataForForms(keyValue.Value, out activeData))
                    return activeData;
            }
            else if(keyValue.Key == ArrowDataType.OBJECTS_DATA_KEY || keyValue.Key == ArrowDataType.POSITION_DATA_KEY)
            {
                if(GetActiveDataForPosition(keyValue.Value, out activeData))
                    return activeData;
            }
        }

        // Null when no type matched, because each helper resets its out value to null on failure.
        return activeData;
    }

    private void CheckWatcher(ArrowData activeData)
    {
        // Only during the tutorial, and only when the chosen entry is an object or a position.
        if (LibModel.isInstantinated && !LibModel.get.TutorialCompleted()
            && _persistentTargetWatcherPosition != null
            && activeData != null && activeData.PositionOrObject())
        {
            TargetWatcher.get.SetTarget((Vector3)_persistentTargetWatcherPosition, true, true, 0.75f);
        }
    }

    private bool GetActiveDataForPosition(List<ArrowData> dataList, out ArrowData activeData)
    {
        activeData = null;

        // Position and object arrows are suppressed while UIScreenshoter.ScreenshotCounter is
        // above zero.
        if(UIScreenshoter.ScreenshotCounter > 0)
            return false;

        if(dataList.Count == 0)
            return false;

        // Only the first entry of the list is ever used.
        activeData = dataList[0];

        return true;
    }

    private bool GetActiveDataForForms(List<ArrowData> dataList, out ArrowData activeData)
    {
        activeData = null;

        if(dataList == null)
            return false;

        if(!App.isInstantinated)
            return false;

        MapView view = App.get.GetCurrentMapView();

        if(view == null || view.ActiveTool == null)
            return false;

        ToolBase lastSubTool = view.ActiveTool.GetLatestChildOrOurself();

        if(lastSubTool == null)
            return false;

        // Compared with ArrowData.ToolName, using the runtime class name of the innermost active
        // tool.
        string toolName = lastSubTool.GetType().Name;

        // If any entry names the current tool, only those entries qualify. Otherwise every entry
        // does, and the first one whose widget is active wins in list order.
        bool dataHasName = dataList.Find(d => d.ToolName == toolName) != null;

        for(int i = 0; i < dataList.Count; i++)
        {
            if(!dataHasName || toolName == dataList[i].ToolName)
            {
                // The widget must have been resolved and must be active in the hierarchy.
                if(dataList[i].UITarget != null && dataList[i].UITarget.gameObject.activeInHierarchy)
                {
                    activeData = dataList[i];
                    return true;
                }
            }
        }

        return false;
    }

    private void FillHighglightData()
    {
        _highlightData.Clear();

        // Before the tutorial is done, builder or visit views read the user's highlight map and
        // other views use the battle deploy arrow. Afterwards the recommended arrows take
        // precedence over the single help arrow.
        if(!LibModel.get.TutorialCompleted())
        {
            if(App.get.BuilderOrVisit())
                FillTutorialData();
            else
                AddBattleViewArrowData();
        }
        else
        {
            MapView view = App.get.GetCurrentMapView();

            if(view != null)
            {
                if(view.RecommendedArrowData != null && view.RecommendedArrowData.Count > 0)
                    CopyToHighlightData(view.RecommendedArrowData);
                else if(view.HelpArrowData != null)
                    _highlightData[view.HelpArrowData.Type] = new List<ArrowData>() { view.HelpArrowData };
            }
        }
    }
    
    private void CopyToHighlightData(SortedDictionary<ArrowDataType, List<ArrowData>> originalData)
    {
        foreach(KeyValuePair<ArrowDataType, List<ArrowData>> keyValue in originalData)
        {
            // Only the list is copied. The ArrowData objects stay shared, so the UITarget written
            // below also changes the view's own data.
            _highlightData[keyValue.Key] = new List<ArrowData>(keyValue.Value);

            // UITarget is looked up again on every fill because the widget may appear or disappear
            // on the active canvas.
            for(int i = 0; i < _highlightData[keyValue.Key].Count; i++)
                _highlightData[keyValue.Key][i].UITarget = UIFormManager.Instance.GetTransformByNameInActiveCanvas(_highlightData[keyValue.Key][i].FormName, _highlightData[keyValue.Key][i].WidgetName);
        }
    }

    private void AddBattleViewArrowData()
    {
        // Reset first so that no stale position survives when there is no deploy data.
        _persistentTargetWatcherPosition = null;

        BattleMapView view = App.get.GetCurrentMapView() as BattleMapView;

        if(view == null || view.DeployArrowData == null)
            return;

        // Add cannot collide here, because FillHighglightData cleared the dictionary just before.
        _highlightData.Add(view.DeployArrowData.Type, new List<ArrowData>() {view.DeployArrowData});

        _persistentTargetWatcherPosition = view.DeployArrowData.Position;
    }

    public void Clear()
    {
        // Stops the routine. A later Check starts a new one.
        JobHelper.kill_job(_checkArrowJob);
        _highlightData.Clear();
        Hide();
    }

    // * - * Formato highlight: "toolName.formName.widgetName":"North/South/East/West"
    protected void FillTutorialData()
    {
        // Cleared so that only positions from the current highlight map are watched.
        _persistentTargetWatcherPosition = null;

        Dictionary<string, object> usr = LibModel.get.our_world["user"] as Dictionary<string, object>;
        var obj = DictionaryUtils.GetValueOrDefault<string, object>(usr, "highlight", null);

        if(obj == null)
            return;

        var dic = obj as Dictionary<string, object>;

        if (dic == null)
            return;
        
        MapView view = App.get.GetCurrentMapView();

        if (view == null)
            return;

        foreach (KeyValuePair<string, object> keyValue in dic)
        {
            // Enum.Parse throws if the value is not the name of a CursorMarkerDirection.
            CursorMarkerDirection direction = (CursorMarkerDirection)System.Enum.Parse(typeof(CursorMarkerDirection), keyValue.Value.ToString());
            // Examples: "obj.42" gives two parts, "position.10.0.5" gives four, and
            // "SomeTool.SomeForm.SomeWidget" gives three.
            string[] values = keyValue.Key.Split('.');

            if (values.Length == 0)
                continue;

            ArrowData data = new ArrowData();
            data.Direction = direction;

            string startString = values[0];

            if(startString == OBJ_FLAG)
            {
                MapObject target = null;

                // The object id is looked up according to the camera mode. Other modes leave
                // target null, and the entry is skipped.
                if (GameCamera.get.GameCameraMode == GameCamera.CameraMode.Battle2d25)
                    target = DictionaryUtils.GetValueOrDefault<int, MapObject>(view.MapObjectsGeneral, int.Parse(values[1]), null);
                else if (GameCamera.get.GameCameraMode == GameCamera.CameraMode.Asteroids)
                    target = view.Asteroids.Find(a => a.ObjectId.ToString() == values[1]);

                if(target == null)
                    continue;

                data.Type = ArrowDataType.OBJECTS_DATA_KEY;
                data.Target = target.GameObject;

                // North places the point one unit below the object and every other direction one
                // unit above. Example: (5,2,5) with North gives (5,1,5).
                if(direction == CursorMarkerDirection.North)
                    data.Position = target.GetFixedPosition() - _additionalHeight;
                else
                    data.Position = target.GetFixedPosition() + _additionalHeight;

                // When there are several object or position entries, the last one processed wins.
                _persistentTargetWatcherPosition = data.Position;

                if (!_highlightData.ContainsKey(ArrowDataType.OBJECTS_DATA_KEY))
                    _highlightData[ArrowDataType.OBJECTS_DATA_KEY] = new List<ArrowData>();

                _highlightData[ArrowDataType.OBJECTS_DATA_KEY].Add(data);
            }
            else if(startString == POSITION_FLAG)
            {
                // Example: "position.10.0.5" gives (10,3,5). int.Parse throws if a part is missing
                // or is not an integer.
                data.Position = new Vector3(int.Parse(values[X_INDEX]), int.Parse(values[Y_INDEX]), int.Parse(values[Z_INDEX])) + _defaultHeight;
                data.Type = ArrowDataType.POSITION_DATA_KEY;

                _persistentTargetWatcherPosition = data.Position;

                if (!_highlightData.ContainsKey(ArrowDataType.POSITION_DATA_KEY))
                    _highlightData[ArrowDataType.POSITION_DATA_KEY] = new List<ArrowData>();

                _highlightData[ArrowDataType.POSITION_DATA_KEY].Add(data);
            }
            else
            {
                // Any other first part is taken as a tool name, and the key must then have at
                // least three parts.
                data.ToolName = startString;
                data.FormName = values[1];
                data.WidgetName = values[2];
                // May be null if the widget is not on the active canvas. GetActiveDataForForms
                // then passes this entry over.
                data.UITarget = UIFormManager.Instance.GetTransformByNameInActiveCanvas(data.FormName, data.WidgetName);
                data.Type = ArrowDataType.FORMS_DATA_KEY;

                if(!_highlightData.ContainsKey(ArrowDataType.FORMS_DATA_KEY))
                    _highlightData[ArrowDataType.FORMS_DATA_KEY] = new List<ArrowData>();

                _highlightData[ArrowDataType.FORMS_DATA_KEY].Add(data);
            }
        }
    }

    private void DirectMarkerWithTargetWatcher(CursorMarkerDirection direction, Vector3 fixedPosition)
    {
        // Points at the position, and also aims TargetWatcher at it until the tutorial is
        // completed.
        DirectWorldPosition(fixedPosition, direction);

        if (!LibModel.get.TutorialCompleted())
            TargetWatcher.get.SetTarget(fixedPosition, true, true, 0.75f);
    }

    /// <summary>
    /// An object entry with a live Target follows the GameObject's current position. Without one it
    /// falls back to the stored Position.
    /// </summary>
    private void DirectData(ArrowData data)
    {
        if(data.Type == ArrowDataType.FORMS_DATA_KEY)
            DirectUI(data.UITarget, data.Direction);
        else if(data.Type == ArrowDataType.OBJECTS_DATA_KEY)
        {
            if (data.Target == null)
                DirectWorldPosition(data.Position, data.Direction);
            else
                DirectGameObject(data.Target, data.Direction);
        }
        else if(data.Type == ArrowDataType.POSITION_DATA_KEY)
            DirectWorldPosition(data.Position, data.Direction);
    }

    internal void DirectWorldPosition(Vector3 position, CursorMarkerDirection direction)
    {
        DirectInternal(position, direction, false);
    }

    public void DirectUI(RectTransform target, CursorMarkerDirection direction)
    {
        // Nothing is done without a target or without TopCamera.
        if (target == null || !TopCamera.isInstantinated)
            return;

        if(!LibModel.get.TutorialCompleted())
        {
            // During the tutorial, an enclosing scroll list is locked so the widget stays under
            // the arrow.
            UIScrollList slotsScrollList = target.GetComponentInParent<UIScrollList>();

            if(slotsScrollList != null)
                slotsScrollList.Lock();
        }

        // In Unity's corner order, index 0 is bottom-left and index 2 is top-right, so their
        // midpoint is the rect's centre. Example: (0,0,0) and (100,50,0) give (50,25,0).
        target.GetWorldCorners(_corners);
        Vector3 d1 = _corners[0];
        Vector3 d2 = _corners[2];
        Vector3 position = new Vector3(d1.x + (d2.x - d1.x) / 2,
                                        d1.y + (d2.y - d1.y) / 2,
                                        d1.z + (d2.z - d1.z) / 2);

        DirectInternal(position + GetOffsetOfRectAndDirection(target.rect, direction), direction, true);
    }

    private Vector3 GetOffsetOfRectAndDirection(Rect rect, CursorMarkerDirection direction)
    {
        // Rect sizes are in local canvas units, so they are scaled by the top canvas scale.
        // Example: East with width 200 and scale 0.01 gives x = -1.
        Vector3 scale = UIFormManager.Instance.GetTopCanvas().transform.localScale;
        Vector3 offset = Vector3.zero;

        // Moves the point from the centre to the edge named by the direction: East to the left
        // edge, West to the right, South to the top and North to the bottom.
        if(direction == CursorMarkerDirection.East)
            offset.x = -rect.width / 2.0f * scale.x;

        if (direction == CursorMarkerDirection.West)
            offset.x = rect.width / 2.0f * scale.x;

        if (direction == CursorMarkerDirection.South)
            offset.y = rect.height / 2.0f * scale.y;

        if (direction == CursorMarkerDirection.North)
            offset.y = -rect.height / 2.0f * scale.y;

        return offset;

    }

    public void DirectGameObject(GameObject targetObj, CursorMarkerDirection direction)
    {
        if (targetObj == null)
            return;

        Vector3 offset = Vector3.zero;
        ObjectPropertiesCommon targetProps = targetObj.GetComponent<ObjectPropertiesCommon>();

        if (targetProps != null)
            offset = targetProps.BubbleOffset;
        else
            offset = _defaultHeight;

        // North flips the offset so the arrow sits below the object instead of above it.
        if (direction == CursorMarkerDirection.North)
            offset = -offset;

        DirectInternal(targetObj.transform.position + offset, direction, false);
    }

    private void DirectInternal(Vector3 position, CursorMarkerDirection direction, bool directUI)
    {
        // The callback passes the position to the form instance and does nothing if there is no
        // form. Show then displays the form on TopCanvas.
        SetupUIForm<UIFormCursorMarker>(delegate (UIFormProxy p, UIEventArgs a)
        {
            UIFormCursorMarker form = p.GetFormInstance<UIFormCursorMarker>();

            if (form == null)
                return;

            form.SetTargetWorldPosition(position, direction, directUI);
        });

        Show();
    }

    public void Hide()
    {
        CloseUIForm<UIFormCursorMarker>();
    }

    private void Show()
    {
        // Does nothing when no proxy has been registered.
        UIFormProxy proxy = GetFormProxy<UIFormCursorMarker>();

        if(proxy != null)
            proxy.ShowOrHide(true, "TopCanvas");
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
        if (type == typeof(UIFormCursorMarker).Name)
        {
            // The proxy is registered and given InitialSetup, which subscribes to arrow clicks,
            // before the form is set up.
            UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormCursorMarker));
            AddFormProxy(proxy);

            SetupUIForm<UIFormCursorMarker>(InitialSetup);

            proxy.SetupForm();
        }
    }

    private void InitialSetup(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormCursorMarker form = proxy.GetFormInstance<UIFormCursorMarker>();

        if(form == null)
            return;

        Subscribe(form.ArrowClickedEvent, ArrowClickedHandler);
    }

    private void ArrowClickedHandler(UIEventArgs args)
    {
        // The target is chosen again at click time, not taken from the last frame.
        ArrowData activeData = GetActiveData();

        if(activeData == null)
            return;

        if(activeData.PositionOrObject())
        {
            MainBuilderTool tool = App.isInstantinated && App.get.CityMapView != null ? App.get.CityMapView.ActiveTool as MainBuilderTool : null;
            // After the tutorial, a city builder tool with a target map object selects that
            // object. Otherwise a touch at the stored Position is simulated through the camera's
            // drag and raycast controls.
            if (LibModel.get.TutorialCompleted() && tool != null && App.get.CityMapView.TargetMapObj != null)
                tool.AddSelectedTool(App.get.CityMapView.TargetMapObj);
            else
            {
                GameCamera.get.dragControl.TouchWithRay(activeData.Position);
                GameCamera.get.raycastControl.OnTouch(activeData.Position);
            }

        }
        else if(activeData.UITarget != null)
            ClickWidget(activeData.UITarget);
        else
            PushFormWidget(activeData.FormName, activeData.WidgetName);
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormCursorMarker).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormCursorMarker>();
    }
}

/// <summary>
/// One arrow target. Its Type decides which fields are read: forms use ToolName, FormName,
/// WidgetName and UITarget, objects use Target and Position, and positions use Position only.
/// </summary>
public class ArrowData
{
    public string FormName;
    public string WidgetName;
    public string ToolName;
    public CursorMarkerDirection Direction;
    public Vector3 Position;
    public GameObject Target;
    public RectTransform UITarget;

    public ArrowDataType Type;

    internal bool PositionOrObject() { return Type == ArrowDataType.OBJECTS_DATA_KEY || Type == ArrowDataType.POSITION_DATA_KEY; }
}
