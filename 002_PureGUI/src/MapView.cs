/*
 * Holds the shared state of the map view: registries of map objects by id, by type and by grid
 * cell, the squad and unit collections, and the per-kind object lists used by later steps.
 * InitializeBase is a coroutine that runs object creation as a polled job and then builds the map,
 * drones, walls, defenders, units and the unavailable-cell mesh in a fixed order spread over
 * frames. Blocked cells are tracked as a map from each cell to the ids of the objects covering it,
 * padded by a deploy distance. Deploy positions are clamped to borders and then checked against
 * that map. OnViewInitialized ends loading by enabling the camera and sounds, marking the view
 * initialized and firing ViewInitialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Signature for handlers that receive squad-war battle data; SquadWarBattleCallback holds such a
/// handler.
/// </summary>
public delegate void CallbackSWBattleData(SmartFoxManager.OnSquadSquadWarBattleData data);

public partial class MapView : MonoBehaviour
{
	#region Final variables

	public const int MAX_LEVEL_CHECK_TO_CALL_JIM = 4;

	private const string ASTEROIDS_DATA_KEY = "player_asteroids";
    private const float HERO_APPEAR_DELAY = 1.0f;
    private const int MAX_STAGES = 10;
    private const long INTERVAL_FOR_OBJ = 7;
    private const float _period = 0.1f;
    private const int FREEZE_SKIP_FRAMES = 10;
    private const float HIGHLIGHT_INTERVAL = 60.0f;
    public const int MAX_LEVEL_BEGINNERS_HELP = 999;

    #endregion

    #region Common
    /// <summary>
    /// Keyed by the grid cell built from a world position's x and z, with the full world position
    /// as the value; it is static, so it is shared by every view and a later write to the same cell
    /// replaces the earlier one.
    /// </summary>
    public static Dictionary<Int2, Vector3> SpecialHeightCoords = new Dictionary<Int2, Vector3>();

    /// <summary>
    /// The grid is MapSize cells per side and starts at MapOffset, so with these defaults cell
    /// coordinates run from -43 to 20 inclusive; MapObjectsByPosition is sized from MapSize when
    /// the view is constructed.
    /// </summary>
    public static int MapSize = 64;
    public static int MapOffset = -43;

    public static int BorderForDeploy = 2;

    /// <summary>
    /// The buildable area is the walkable grid shrunk by LeftOuterBorder on the low side and
    /// RightOuterBorder on the high side of both axes.
    /// </summary>
    public static int LeftOuterBorder = ConfigConstants.left_outer_border;
    public static int RightOuterBorder = 2;

    /// <summary>
    /// Static, so AfterViewInited starts asset reloading once per process and not once per view.
    /// </summary>
    public static bool startedAssetsApplication = false;
    public static bool CheckGPConnection = false;

    /// <summary>
    /// Plays the sound only when MasterAudioConstants reports it as enabled and existing; otherwise
    /// it returns silently.
    /// </summary>
    public static void PlaySound2D(string soundName)
    {
        if (!MasterAudioConstants.SoundEnabledAndExists(soundName))
            return;

        MasterAudio.PlaySound(soundName);
    }

    /// <summary>
    /// Joins prefix and name with a dot, so ("ui", "click") plays "ui.click".
    /// </summary>
    public static void PlaySound2D(string pref, string name)
    {
        PlaySound2D(String.Format("{0}.{1}", pref, name));
    }

    /// <summary>
    /// A null transform falls back to 2D playback, which repeats the enabled-and-exists check
    /// before playing.
    /// </summary>
    public static void PlaySound3D(string soundName, Transform objectTransform)
    {
        if (!MasterAudioConstants.SoundEnabledAndExists(soundName))
            return;

        if (objectTransform == null)
        {
            PlaySound2D(soundName);
            return;
        }

        MasterAudio.PlaySound3DAtTransformAndForget(soundName, objectTransform);
    }

    public static void PlaySound3D(string pref, string name, Transform objectTransform)
    {
        PlaySound3D(String.Format("{0}.{1}", pref, name), objectTransform);
    }

    #endregion

    #region Object creation
    protected long _sceneLoadedTime;

    /// <summary>
    /// Last object id handed out; the LastObjectId setter writes it directly, while GetBuildingId
    /// can only raise it.
    /// </summary>
    private int _objectId;

    /// <summary>
    /// MapObjects keeps objects sorted by id, and MapObjectsGeneral indexes the same ids by hash;
    /// FillUnavailableCells walks MapObjectsGeneral.
    /// </summary>
    public SortedDictionary<int, MapObject> MapObjects = new SortedDictionary<int, MapObject>();
    public Dictionary<int, MapObject> MapObjectsGeneral = new Dictionary<int, MapObject>();
    public Dictionary<MapObjectType, List<MapObject>> MapObjectsByType = new Dictionary<MapObjectType, List<MapObject>>();

    /// <summary>
    /// Indexed by grid cell; objects whose coordinates fall outside the grid go into
    /// MapObjectsByCoordsOutsideMap.
    /// </summary>
    public MapObject[,] MapObjectsByPosition = new MapObject[MapSize, MapSize];
    public Dictionary<Int2, MapObject> MapObjectsByCoordsOutsideMap = new Dictionary<Int2, MapObject>();
    public long SceneLoadedTime
    {
        get
        {
            return _sceneLoadedTime;
        }
    }
    /// <summary>
    /// Reading this is not a plain field read, because it calls GetBuildingId, which may raise the
    /// stored id first.
    /// </summary>
    public int LastObjectId
    {
        get
        {
            return GetBuildingId();
        }
        set
        {
            _objectId = value;
        }
    }

    /// <summary>
    /// When the model's allowed action passes the "build" check, the stored id is raised to that
    /// action's object_id minus one, so it never goes down. With object_id 57 and _objectId 40 the
    /// result is 56; with _objectId 60 it stays 60. A missing object_id defaults to 0, which gives
    /// -1 and cannot raise a non-negative id.
    /// </summary>
    public int GetBuildingId()
    {
        var actionInfo = LibModel.get.GetAllowedAction();
        if (actionInfo != null && LibProcessor.get.CheckActionName("build"))
        {
            var currentId = (int)DictionaryUtils.GetValueOrDefault(actionInfo, "object_id", (object)0) - 1;
            if (_objectId < currentId)
            {
                _objectId = currentId;
            }
        }
        return _objectId;
    }
    #endregion

    #region Squads

    /// <summary>
    /// Each sorted collection in this region is paired with a plain Dictionary of the same type for
    /// lookups.
    /// </summary>
    public SortedDictionary<int, List<MapObject>> Units = new SortedDictionary<int, List<MapObject>>();
    public Dictionary<int, List<MapObject>> UnitsGeneral = new Dictionary<int, List<MapObject>>();

    public SortedDictionary<int, List<MapObject>> SquadUnits = new SortedDictionary<int, List<MapObject>>();
    public Dictionary<int, List<MapObject>> SquadUnitsGeneral = new Dictionary<int, List<MapObject>>();

    public SortedDictionary<int, List<MapObject>> DefendersSquadUnits = new SortedDictionary<int, List<MapObject>>();
    public Dictionary<int, List<MapObject>> DefendersSquadUnitsGeneral = new Dictionary<int, List<MapObject>>();

    [HideInInspector]
    public bool SquadDeployed = false;

    /// <summary>
    /// Only SquadUnitsGeneral is consulted; the sorted SquadUnits is not checked.
    /// </summary>
    public bool HasSquadArmy()
    {
        return SquadUnitsGeneral != null && SquadUnitsGeneral.Count > 0;
    }

    /// <summary>
    /// A squad can be deployed only while SquadDeployed is false and at least one squad entry
    /// exists.
    /// </summary>
    public bool CanDeploySquad()
    {
        return !SquadDeployed && HasSquadArmy();
    }
    #endregion

    protected AI ai;

    /// <summary>
    /// Holds object types per grid cell; InitializeBase reallocates it at MapSize by MapSize.
    /// </summary>
    protected MapObjectType[,] _map;

    public ToolBase ActiveTool { get; protected set; }

    public Callback ViewInitialized;

    [HideInInspector]
    public bool Initialized = false;

    protected List<MapObject> _destroyingObjects = new List<MapObject>();

    #region Signalling
    public Callback ResourcesChanged;
    public Callback StatsChanged;
    public Callback ResearchCompleted;
    
    /// <summary>
    /// Initialized is set before AfterViewInited and SendActions run, so both see an initialized
    /// view, and ViewInitialized subscribers run after them. TouchHandler is subscribed with +=, so
    /// running this twice would subscribe it twice.
    /// </summary>
    protected virtual void OnViewInitialized()
    {
        zalleZo.Debug(this,
            string.Format("View {0} initialized!", this));
        App.LOADING_COMPLETE_TIME = Time.realtimeSinceStartup;
        GameCamera.get.gameObject.SetActive(true);
        MasterAudioConstants.EnableSounds();
        GameCamera.get.UnlockCamera();
        App.get.DisablePreloaderAndBlur();
        Initialized = true;
        AfterViewInited();
        SendActions(true);

        if (ViewInitialized != null)
        {
            ViewInitialized();
        }
        GameCamera.get.dragControl.OnAnyTouchCallback += TouchHandler;
    }

    /// <summary>
    /// Resetting LastTouchTime makes touch idle timing count from the end of loading. Asset
    /// applying starts only once, guarded by the static flag, and the tutorial cursor check runs
    /// only while the tutorial is incomplete.
    /// </summary>
    protected virtual void AfterViewInited()
    {
        CheckShadows();
        if (TouchControl.isInstantinated)
            TouchControl.get.LastTouchTime = Time.realtimeSinceStartup;

        if (SyncQueue.isInstantinated)
            SyncQueue.get.ResetMissingDialog();

        if(!startedAssetsApplication)
        {
            SubsystemMgrBase<AssetsDownloadManagerSysManager>.instance.ReloadAndStartApplyingAssets();
            startedAssetsApplication = true;
        }

        if (!LibModel.get.TutorialCompleted())
        {
            CursorMarkerTool.Instance.Check();
        }
    }
    #endregion

    #region Alert methods
    private void OnResourcesChanged()
    {
        if (ResourcesChanged != null)
        {
            ResourcesChanged();
        }
    }

    private void OnStatsChanged()
    {
        if (StatsChanged != null)
        {
            StatsChanged();
        }
    }

    /// <summary>
    /// The laboratory hint is refreshed before ResearchCompleted subscribers run.
    /// </summary>
    private void OnResearchComplete(MapObject laboratory)
    {
        RefreshLaboratoryHint();
        if (ResearchCompleted != null)
        {
            ResearchCompleted();
        }
    }

    #endregion

    #region Tutorial
    /// <summary>
    /// Null means not computed yet. InReplayTutorial fills it on the first call and never
    /// recomputes it, so later changes to tutorial or app state are not seen by this view.
    /// </summary>
    private bool? _replayTutorial = null;

    protected bool InReplayTutorial()
    {
        if (_replayTutorial == null)
        {
            _replayTutorial = !LibModel.get.TutorialCompleted() && App.get.AppState == AppState.Replay;
        }

        return (bool)_replayTutorial;
    }

    #endregion

    #region Injecting actions from server

    /// <summary>
    /// Margin in cells added on every side of an object's footprint when cells are marked
    /// unavailable; with 3, a 2x2 object blocks an 8x8 square.
    /// </summary>
    private int _deployDistance = 3;
    /// <summary>
    /// Each cell maps to the ids of objects whose padded footprint covers it. A cell is blocked
    /// while its list is non-empty, and emptied lists can stay in the dictionary.
    /// </summary>
    protected Dictionary<Int2, List<int>> _unavailableCells = new Dictionary<Int2, List<int>>();
    private Dictionary<Int2, int> _meshCellIndices = new Dictionary<Int2, int>();

    /// <summary>
    /// Rebuilds the whole map from scratch. It skips deleted objects, the listed types and a fixed
    /// set of class ids, and passes updateMesh false so that the mesh is built once at the end
    /// instead of once per object.
    /// </summary>
    private void FillUnavailableCells()
    {
        _unavailableCells.Clear();

        foreach (MapObject obj in MapObjectsGeneral.Values)
        {
            if (obj.Deleted)
            {
                continue;
            }

            switch (obj.GetObjectType())
            {
                case MapObjectType.Bomb:
                case MapObjectType.Decor:
                case MapObjectType.Statue:
                case MapObjectType.Obstacle:
                case MapObjectType.MilitaryBase:
                    continue;
                default:
                    // These class ids are excluded on top of the types above;
                    // UpdateUnavalableCells filters only 10600 among them.
                    if (obj.ClassId == 50100 ||
                        obj.ClassId == 50200 ||
                        obj.ClassId == 90300 ||
                        obj.ClassId == 90100 ||
                        obj.ClassId == 90200 ||
                        obj.ClassId == 10600)
                    {
                        continue;
                    }
                    break;
            }

            FillUnavailableCellsForObject(obj.ObjectId, obj.Width, obj.Height, obj.Position, false, false);
        }

        BuildFullMeshForUnavailableCells();
    }

    //update available cells when user move object
    public void UpdateUnavalableCells(MapObject obj, int objId, int width, int height, Int2 currentPosition, Int2 previousPosition = default(Int2), bool remove = false, bool resetMeshTimer = true, MapObjectType type = MapObjectType.Any)
    {
        switch (type)
        {
            case MapObjectType.Bomb:
            case MapObjectType.Decor:
            case MapObjectType.Statue:
            case MapObjectType.Obstacle:
            case MapObjectType.MilitaryBase:
                return;
        }

        if (obj.ClassId == 10600)
        {
            return;
        }

        if (resetMeshTimer)
        {
            ResetMeshTimer();
        }
        // The previous footprint is cleared only when previousPosition reports Inited, so the
        // default value skips this step.
        if (previousPosition.Inited)
        {
            FillUnavailableCellsForObject(objId, width, height, previousPosition, true);
        }
        FillUnavailableCellsForObject(objId, width, height, currentPosition, remove);
    }

    #endregion

    #region Previewing object during creation and updating
    public MapObject PreviewObject
    {
        get { return _previewObject; }
    }

    private MapObject _previewObject;

    /// <summary>
    /// The handler acts only in Builder, BaseEditor or Visit state, or in any state on the samsung
    /// platform, and never while a social connection form is open. Closing a child tool takes
    /// priority but needs a completed tutorial, even on samsung. Otherwise the tool's own back
    /// handler runs, or an ExitTool is pushed as a child tool.
    /// </summary>
    private void AndroidBackButtonPressedHandler()
    {
        bool isSamsung = PlatformHelper.currentPlatform() == Platforms.samsung;
        if (App.get.AppState != AppState.Builder &&
            App.get.AppState != AppState.BaseEditor &&
            App.get.AppState != AppState.Visit &&
            !isSamsung)
        {
            return;
        }

        if (SocialConnectionHelper.get.FormIsActive())
        {
            return;
        }

        bool canHandle = ActiveTool != null && !ActiveTool.CheckIgnoreAndroidBackButton() &&
            (LibModel.get.TutorialCompleted() || isSamsung);
        bool closeChildTool = canHandle && ActiveTool.ChildTool != null && LibModel.get.TutorialCompleted();

        if (closeChildTool)
        {
            ActiveTool.RemoveChildTool(false);
        }
        else if (canHandle)
        {
            if (ActiveTool.SupportOwnBackHandler)
            {
                ActiveTool.BackHandler();
            }
            else
            {
                ExitTool exitTool = new ExitTool(this);
                exitTool.SetupTool();
                ActiveTool.AddChildTool(exitTool);
            }
        }
    }

    /// <summary>
    /// The preview building is created from the config with id 0, and a null result leaves no
    /// preview. Bombs are enabled explicitly, and the preview is then selected and frozen.
    /// </summary>
    public void BeginPreview(Dictionary<string, object> config)
    {
        _previewObject = MapObject.CreateBuilding(config, 0);

        if (_previewObject == null)
        {
            return;
        }

        _previewObject.SetPreview();
        _previewObject.InstantiateMapObject();

        if (_previewObject.GetObjectType() == MapObjectType.Bomb)
        {
            _previewObject.EnableObject();
        }

        _previewObject.Selected = true;
        _previewObject.SetState(new FreezeState(_previewObject));

    }

    public void EndPreview()
    {
        ClearObject(_previewObject);
    }

    /// <summary>
    /// When the object has a GameObject, the preview is moved to the object's position at ground
    /// level (y = 0), then cleared and released. _previewObject is set to null in every case,
    /// including a null argument.
    /// </summary>
    public void ClearObject(MapObject obj)
    {
        if (obj != null && obj.GameObject != null)
        {
            if (obj.ObjectTransform != null)
            {
                var previewPos = obj.ObjectTransform.position;
                previewPos.y = 0;
                _previewObject.ObjectTransform.position = previewPos;
            }
            _previewObject.Clear();
            _previewObject.ReleaseGameObject();
        }
        _previewObject = null;
    }
    #endregion

    /// <summary>
    /// The padded footprint is centred on position. An odd size extends equally both ways, while an
    /// even size reaches one cell further toward negative coordinates. Width 3 and height 2 at
    /// (0,0) with distance 3 cover x from -4 to 4 and y from -4 to 3, which is 72 cells before
    /// clipping to the buildable area. Only cells that become empty on remove, or that go from
    /// empty to used on add, are sent to the mesh.
    /// </summary>
    private void FillUnavailableCellsForObject(int objId, int width, int height, Int2 position,
        bool remove = false, bool updateMesh = true)
    {
        // The low bit gives the odd remainder, and the shift halves the size rounding down; width
        // 5 gives halfWidth 2 and remainder 1.
        int widthRemainder = width & 1;
        int heightRemainder = height & 1;
        int halfWidth = width >> 1;
        int halfHeight = height >> 1;

        Int2 key;

        List<Int2> cellsForRemove = null;
        List<Int2> cellsForAdd = null;
        for (int i = -halfWidth - _deployDistance; i < halfWidth + widthRemainder + _deployDistance; i++)
        {
            for (int j = -halfHeight - _deployDistance; j < halfHeight + heightRemainder + _deployDistance; j++)
            {
                int x = position.x + i;
                int y = position.y + j;

                key = new Int2(x, y);

                if (IsInBuildableArea(key))
                {
                    if (remove)
                    {
                        if (_unavailableCells.ContainsKey(key))
                        {
                            if (_unavailableCells[key].Contains(objId))
                            {
                                _unavailableCells[key].Remove(objId);
                            }
                            // The count is checked even if objId was not in the list, so a cell
                            // that was already empty is also reported for mesh removal.
                            if (_unavailableCells[key].Count == 0)
                            {
                                if (cellsForRemove == null)
                                {
                                    cellsForRemove = new List<Int2>();
                                }
                                cellsForRemove.Add(key);
                            }
                        }
                    }
                    else
                    {
                        if (!_unavailableCells.ContainsKey(key))
                        {
                            _unavailableCells.Add(key, new List<int>());
                        }
                        // The cell is recorded before objId is added, so a cell already blocked by
                        // another object is not added to the mesh twice.
                        if (_unavailableCells[key].Count == 0)
                        {
                            if (cellsForAdd == null)
                            {
                                cellsForAdd = new List<Int2>();
                            }
                            cellsForAdd.Add(key);
                        }
                        if (!_unavailableCells[key].Contains(objId))
                        {
                            _unavailableCells[key].Add(objId);
                        }
                    }
                }
            }
        }

        // Mesh vertices change only when updateMesh is set and this GameObject is active;
        // otherwise only the dictionary is updated.
        if (updateMesh && gameObject.activeSelf)
        {
            if (remove && (cellsForRemove != null))
            {
                RemoveVerticesFromMeshForUnavailableCells(cellsForRemove);
            }
            else if (!remove && cellsForAdd != null)
            {
                AddVerticesFromMeshForUnavailableCells(cellsForAdd);
            }
        }
    }

    public static bool IsInBuildableArea(Int2 pos)
    {
        return IsInBuildableArea(pos.x, pos.y);
    }

    /// <summary>
    /// The lower bound is inclusive and the upper bound exclusive. With the defaults the upper
    /// limit is 64 - 43 - 2 = 19, so x = 18 passes and x = 19 fails.
    /// </summary>
    public static bool IsInBuildableArea(int x, int y)
    {
        return (
            x >= MapOffset + LeftOuterBorder &&
            x < MapSize + MapOffset - RightOuterBorder &&
            y >= MapOffset + LeftOuterBorder &&
            y < MapSize + MapOffset - RightOuterBorder
            );
    }

    /// <summary>
    /// Covers the full grid without the outer borders; with the defaults that is -43 to 20
    /// inclusive on both axes.
    /// </summary>
    public static bool IsInWalkableArea(int x, int y)
    {
        return (
            x >= MapOffset &&
            x < MapSize + MapOffset &&
            y >= MapOffset &&
            y < MapSize + MapOffset
            );
    }

    /// <summary>
    /// Requests to load and start replay demo battle manually - call from script.
    /// </summary>
    public virtual void StartReplayManually()
    {
        // Do nothing by default
    }

    /// <summary>
    /// The position is clamped in place, so the caller sees the clamped cell. The result is false
    /// when any object still covers that cell, and the grid mesh timer is restarted then unless
    /// resetMesh is false or a replay tutorial is running.
    /// </summary>
    protected bool CheckPositionDeployAvailability(ref Int2 position, bool resetMesh = true)
    {
        SetPositionWithinDeployableBorders(ref position);

        if (_unavailableCells.ContainsKey(position) && _unavailableCells[position].Count > 0)
        {
            if (resetMesh && !InReplayTutorial())
            {
                ResetMeshTimer();
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// The deploy borders reach BorderForDeploy cells beyond the buildable area. With the defaults
    /// the high border is 64 - 43 - 2 + 2 = 21, so x is clamped to at most 20.
    /// </summary>
    public static bool SetPositionWithinDeployableBorders(ref Int2 position)
    {
        int lowBorder = MapOffset + LeftOuterBorder - BorderForDeploy;
        int highBorder = MapSize + MapOffset - RightOuterBorder + BorderForDeploy;

        return SetPositionWithinBorders(ref position, lowBorder, highBorder);
    }

    /// <summary>
    /// lowBorder is inclusive and highBorder exclusive; x = 25 with highBorder 21 becomes 20 and
    /// the method returns true. The result is false only when neither axis had to be moved.
    /// </summary>
    private static bool SetPositionWithinBorders(ref Int2 position, int lowBorder, int highBorder)
    {
        var isChanged = false;
        if (position.x < lowBorder)
        {
            position.x = lowBorder;
            isChanged = true;
        }
        if (position.x >= highBorder)
        {
            position.x = highBorder - 1;
            isChanged = true;
        }
        if (position.y < lowBorder)
        {
            position.y = lowBorder;
            isChanged = true;
        }
        if (position.y >= highBorder)
        {
            position.y = highBorder - 1;
            isChanged = true;
        }

        return isChanged;
    }

    private Job _objectCreationJob;

    public virtual void StopAllInitJobs()
    {
        JobHelper.kill_job(_objectCreationJob);
    }

    /// <summary>
    /// MessagesTool is created at the end of InitializeBase, so messages sent before that are
    /// dropped.
    /// </summary>
    public void ShowMessage(string msg, MessageDetailsType type = MessageDetailsType.Normal)
    {
        if (MessagesTool == null)
        {
            return;
        }
        MessagesTool.AddMessage(msg, type);
    }

    public void ClearAllMessages()
    {
        if (MessagesTool == null)
        {
            return;
        }
        MessagesTool.ClearMessages();
    }

    public FullScreenChatTool ChatTool;
    public MessagesTool MessagesTool;

    /// <summary>
    /// Object creation runs as a Job polled once per frame, and its duration is stored in
    /// App.INSTANTIATE_VIEW_OBJECTS_TIME. The yields between later steps spread the work over
    /// frames. Units are created before the unavailable mesh is filled, and storage and collector
    /// prefabs are updated only in Builder or Visit state.
    /// </summary>
    protected IEnumerator InitializeBase(
        Dictionary<string, object> mapObjectsWorld,
        Dictionary<string, object> unitsWorld)
    {
        GlobalMapEnvViewController level = SubsystemMgrBase<SceneRenderMgr>.instance.GetGlobalMapEnvViewController();
        
        if (level != null)
            level.DisableAllLadders();

        LibProcessor.get.UpdateFilterAction();
        PerformanceMonitor.get.LoadLastPerformanceStatus();

        _map = new MapObjectType[MapSize, MapSize];

        AllUnits.UpdateAllUnits();

        float started_at = Time.realtimeSinceStartup;
        _objectCreationJob = new Job(CreateMapObjects(mapObjectsWorld));
        while (_objectCreationJob.running)
        {
            yield return null;
        }
        App.INSTANTIATE_VIEW_OBJECTS_TIME = Time.realtimeSinceStartup - started_at;

        SetResearchCenterAndMilitaryBaseToFactories();

        UpdateFactoriesLights();

        InitLastMapId();

        yield return null;

        BuildFullMap();

        SetupDrones(mapObjectsWorld);

        yield return null;

        AdjustRowOfWalls(Walls);

        yield return null;

        CreateDefendersUnits(mapObjectsWorld);
        // Model, unit, modifier and quest callbacks are subscribed only in Builder state; the
        // back-button handler below is subscribed in every state.
        if (App.get.AppState == AppState.Builder)
        {
            LibModel.get.ModelChangedCallback += GetChangesFromModelAndApply;
            App.get.AllUnitsCallback += ShowAllUnits;
            LibModifiers.get.Callback += OnModifiersCallback;

            LibProcessor.get.QuestStartedCallback += OnQuestStarted;
        }

        App.get.AndroidBackButtonPressed += AndroidBackButtonPressedHandler;

        yield return null;

        CreateUnits(unitsWorld);
        if ( !App.get.BattleOrReplay() )
        {
            UpdateMilitaryBasesVisibility();
        }

        yield return null;

        FillUnavailableMesh();

        yield return null;
        if (App.get.BuilderOrVisit()) { 
            UpdateStoragesPrefabs();
            yield return null;
            UpdateCollectorsPrefabs();
        }
        yield return null;

        UpdateBoostableBuildings();
        RefreshDroneBaysBuffs();
        RefreshCriusAura(CriusHeroplace);
        PerformanceMonitor.get.StatusChanged += PerformanceStatusChangedHandler;
        // MessagesTool is created last, so ShowMessage and ClearAllMessages do nothing until this
        // coroutine finishes.
        MessagesTool = new MessagesTool(this);
        MessagesTool.SetupTool();
    }

    /// <summary>
    /// Entries are added without clearing first, so coordinates from objects in the same cell
    /// overwrite each other and the last one wins.
    /// </summary>
    protected void FillSpecialHeightCoords()
    {
        foreach (KeyValuePair<int, MapObject> kvp in MapObjectsGeneral)
        {
            AddToSpecialHeightCoords(kvp.Value);
        }
    }

    private void AddToSpecialHeightCoords(MapObject obj)
    {
        List<Vector3> coords = obj.GetHeightSpecialCoords();
        if (coords != null && coords.Count > 0)
        {
            for (int i = 0; i < coords.Count; ++i)
            {
                // The key uses only x and z; y is kept only in the stored value.
                SpecialHeightCoords[Int2.CreateFromFloat(coords[i].x, coords[i].z)] = coords[i];
            }
        }
    }

    protected virtual void OnQuestStarted(int id)
    {
        CursorMarkerTool.Instance.Check();
    }

    /// <summary>
    /// Collectors, factories, statues and heroplaces are rechecked, and the ship is rechecked only
    /// when present.
    /// </summary>
    protected void UpdateBoostableBuildings()
    {
        CheckBoostForList(Collectors);
        CheckBoostForList(Factories);
        CheckBoostForList(Statues);
        CheckBoostForList(Heroplaces);
        if (Ship != null)
        {
            Ship.CheckBoost(true);
        }
    }

    protected void CheckBoostForList(List<MapObject> objects)
    {
        for (int i = 0; i < objects.Count; ++i)
        {
            objects[i].CheckBoost(true);
        }
    }

    protected virtual void UpdateUpgradeBubbles()
    {

    }

    protected virtual void UpdateAsteroidBubbles()
    {

    }

    /// <summary>
    /// Shadows are rechecked in every state, but the bot count is adjusted only in Builder state.
    /// With 5 bots and a new count of 3, bots at indices 3 and 4 are frozen, cleared and released.
    /// They are removed from Bots in a second pass so that the first loop's indices stay valid.
    /// When the new count is higher, one drone is created for each missing bot.
    /// </summary>
    protected virtual void PerformanceStatusChangedHandler()
    {
        CheckShadows();
        if (App.get.AppState != AppState.Builder)
        {
            return;
        }

        int newBotsCount = GetBotsCount();

        if (Bots.Count > newBotsCount)
        {
            List<MapObject> objectsForRemove = new List<MapObject>();
            for (int i = newBotsCount; i < Bots.Count; ++i)
            {
                Bots[i].SetState(new FreezeState(Bots[i]), false);
                Bots[i].Clear();
                Bots[i].ReleaseGameObject();
                objectsForRemove.Add(Bots[i]);
            }

            foreach (MapObject obj in objectsForRemove)
            {
                Bots.Remove(obj);
            }
        }
        else if (newBotsCount > Bots.Count)
        {
            for (int i = Bots.Count; i < newBotsCount; ++i)
            {
                CreateAndInstantiateDrone(null, true);
            }
        }
    }

    #region JobSet: Resource Objects Validity

    private List<ResourceObjectPair> _resourceConsumingObjects = new List<ResourceObjectPair>();

    //test stack to visualize drones while log point was not in map load moment. Drones should be visible 
    private Stack<MapObject> workDroneTargetObjectsOnSceneStart = new Stack<MapObject>();

    private List<MapObject> _dronesTargets = new List<MapObject>();
    private List<MapObject> _heroTargets = new List<MapObject>();
    private List<MapObject> _freezables = new List<MapObject>();
    private List<MapObject> _walls = new List<MapObject>();
    private List<MapObject> _heroplaces = new List<MapObject>();
    private HeroplaceBuilderMapObject _criusHeroplace;
    private List<MapObject> _statues = new List<MapObject>();
    private List<MapObject> _bombs = new List<MapObject>();
    private List<MapObject> _factories = new List<MapObject>();
    private List<MapObject> _turrets = new List<MapObject>();
    private List<MapObject> _droneBays = new List<MapObject>();
    private MapObject _commandCenter;
    private MapObject _techLab;
    private MapObject _laboratory;
    protected List<MapObject> _squads = new List<MapObject>();
    protected Asteroid _ourAsteroid;
    private ShipBuilderMapObject _ship;
    private AuroraBuilderMapObject _aurora;
    public List<MapObject> Drones = new List<MapObject>();
    public List<MapObject> Bots = new List<MapObject>();
    public List<MapObject> ResearchCenters = new List<MapObject>();
    public List<MapObject> Asteroids = new List<MapObject>();
    public List<MapObject> SpaceportStorages = new List<MapObject>();
    private int _totalUnits = 0;

    public List<MapObject> _defenderHeroes = new List<MapObject>();
    protected List<MapObject> _destroyedDefenderHeroes = new List<MapObject>();
    public List<MapObject> _attackerHeroes = new List<MapObject>();
    protected List<MapObject> _destroyedAndRetreatedAttackerHeroes = new List<MapObject>();
    private List<MapObject> _unitsLabs = new List<MapObject>();
    private Dictionary<int, Dictionary<int, int>> _factoryUnits = new Dictionary<int, Dictionary<int, int>>();
    private List<MapObject> _militaryBases = new List<MapObject>();

    private Job _heroAppearingJob;

    public CallbackI UnitDeployedNotIgnoreCallback;

    private int _shipRallyPointXMinOffset = 6;
    private int _shipRallyPointXMaxOffset = 3;

    public CallbackS UnitCreatedCallback;
    #endregion

    #region Shop refreshal
    private Job _updateShopJob;

    public Callback ShopUpdatingCompleted;


    private List<MapObject> _collectors = new List<MapObject>();

    private List<MapObject> _mineralStorages = new List<MapObject>();
    private List<MapObject> _uraniumStorages = new List<MapObject>();
    private List<MapObject> _goldOreStorages = new List<MapObject>();

    private int _lastStageMinerals = -1;
    private int _lastStageUranium = -1;
    private int _lastStageGoldOre = -1;

    private Dictionary<int, List<MapObject>> TestUnits = new Dictionary<int, List<MapObject>>();
    private Int2 _testPosition = new Int2(-30, -30);

    #endregion


    #region Animations

    private long _lastTimeAnimationsChanged = 0;

    #endregion

    #region Radial Update

    private List<int> _randomIds = new List<int>();

	private readonly Dictionary<int, Job> _addUnitsJobs = new Dictionary<int, Job>();
	#endregion

    #region Freeze
    private Job _freezeJob;
    #endregion

    #region Filling mesh for unavailable cells
    /// <summary>
    /// The four right-angle rotations in degrees.
    /// </summary>
    private int[] _destroyedRandomRotations = { 0, 90, 180, 270 };
    private System.Random _rnd;
    private Dictionary<string, List<GameObject>> _destroyedGrids = new Dictionary<string, List<GameObject>>();

    private bool _stopCoroutineNow = false;
    #endregion

    #region Return units
    private List<MapObject> _returnedUnits = new List<MapObject>();

    private Job _returningUnitsJob;
    #endregion

    #region Update Mesh Color

    private int _meshTimer = 0;
    private int _showMeshTime = 4;
    private int _timeBeforeFading = 2;

    private int _lastSetMesh = 0;

    private bool _borderRenderInit = false;
    private MeshRenderer _meshRenderer;
    private MaterialPropertyBlock _borderMatterialPropBlock;
    #endregion

    #region Building highlights
    private int _highlightClassId = -1;
    private string _highlightAction = string.Empty;
    private Dictionary<string, object> _highlightFormsWidgets = null;
    private float _highlightTimer = 0;
    private string _lastActionChecked = string.Empty;
    private MapObject _targetMapObj;
    private GameObject _targetObj;
    private ArrowData _arrowData = null;
    private SortedDictionary<ArrowDataType, List<ArrowData>> _recommendedArrowData =
        new SortedDictionary<ArrowDataType, List<ArrowData>>();

    public Callback HighlightTimerIsUp;

    #endregion

    #region Common data

    /// <summary>
    /// The four axis-aligned neighbour offsets of a cell as x, y pairs.
    /// </summary>
    private sbyte[,] _coords = { { 0, -1 }, { 0, 1 }, { 1, 0 }, { -1, 0 } };

    protected Job _shipMovingJob;
    #endregion

    #region Squad war battles
    public CallbackSWBattleData SquadWarBattleCallback;
    #endregion

    #region Missed public consts
    private Int2 _leftTopCornerClosed1 = new Int2(0, ConfigConstants.left_top_corner_y_coord);

    private Int2 _rightBottomCornerClosed1 = new Int2(ConfigConstants.math_test_need_in + 22,
        ConfigConstants.map_bottom_corner_y_coord);


    private Int2 _leftTopCornerClosed2 = new Int2(ConfigConstants.math_test_need_in + 24, ConfigConstants.left_top_corner_plus_map_size_div_2);

    private Int2 _rightBottomCornerClosed2 = new Int2(ConfigConstants.rightBottomCornerClosed2X,
        ConfigConstants.map_bottom_corner_y_coord);
    #endregion

    #region Freezables Init

    protected List<Int2> _freeCellsForObstacles = new List<Int2>();
    #endregion

    #region Special map positions

    private List<Int2> _specialMap = null;

    #endregion
}
