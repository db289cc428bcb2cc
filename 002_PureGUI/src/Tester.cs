/*
 * Runs the pathfinding test packs inside Unity on a 32x32 grid and draws the grid, the units and
 * the test controls with immediate-mode GUI. Awake waits for the protocol and a restored user id,
 * then the Initialize coroutine loads each pack's config and initializes its tests. Every Update
 * calls RunTests, which takes queued tests one at a time: it clears the scene, applies the pack's
 * config, then calls Run each frame until the test's Completed event fires. The test-format
 * methods fill shared caches (Map, MapObjects, MapObjectsByType, MapObjectsByPosition, Units), and
 * BuildAllPaths hands those same caches to UnitPath. The destroy handlers and ClearScene take
 * objects back out of the caches.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

/// The main class for testing 
public class Tester : MonoBehaviour
{
	/// The size of map for testing
	public const int MapSize = 32;
	/// <summary>
	/// When true, OnGUI skips the map and the legend, but the test's own GUI and the test buttons
	/// are still drawn.
	/// </summary>
	public bool HideGUI;
	/// The indiaction for initializing of all configs
	private bool _inited;
	/// The id of of MapObject for adding it to scene with unqiue id
	public int LastObjectId;
	/// The scroll position for display tests log
	private Vector2 logScrollPosition;
	/// The scroll position for display tests buttons
	private Vector2 buttonsScrollPosition;
	/// The current running test
	private TestBase test;
	/// The indicator for run tests in mode without graphic 
	public bool GUIOnly = true;
	/// The max value for wave depth
	public byte MaxWaveDepth = 32;
	/// The array for storing of static map objects and empty cells
	public MapObjectType[,] Map = new MapObjectType[MapSize, MapSize];
	/// The array for storing of static map objects with position
	public MapObject[,] MapObjectsByPosition = new MapObject[MapSize, MapSize];
	/// The sorted hash of equal objects
	public SortedDictionary<int, MapObject> MapObjects = new SortedDictionary<int, MapObject>();
	/// The hash of map objects with equal type
	public Dictionary<MapObjectType, List<MapObject>> MapObjectsByType = new Dictionary<MapObjectType, List<MapObject>>();
	/// The sorted hash of units
	public SortedDictionary<int, List<MapObject>> Units = new SortedDictionary<int, List<MapObject>>();
	/// The list of tests pack
	private List<TestsPackBase> testsPack = new List<TestsPackBase>();
	/// The hash of tests packs names and selected flags for tests packs 
	private Dictionary<string, bool> selectedPacks = new Dictionary<string, bool>();
	/// The list of tests
	private List<TestBase> tests = new List<TestBase>();
	/// The results of running of tests as string
	private string testResults = string.Empty;
	/// <summary>
	/// One entry per finished test, holding its log text and its pass flag. TestCompletedHandler
	/// appends entries, and ShowCompletedTestsLogs lists them newest first.
	/// </summary>
	private List<KeyValuePair<string, bool>> completedTestsLogs = new List<KeyValuePair<string, bool>>();

	/// <summary>
	/// ClearScene empties this list before each test; this class never adds to it.
	/// </summary>
	public List<object> Objects = new List<object>();

	/// <summary>
	/// Puts HP labels over every unit and over map objects, using the same 20-pixel cells as
	/// DrawMap. list[0] must be a boxed bool; when it is false, walls are left unlabeled. GUI.color
	/// is restored at the end, so later labels keep their colour.
	/// </summary>
	public void ShowObjectsHP(params object[] list)
	{
		bool showWalls = (bool)list[0];
		Color currentColor = GUI.color;
		GUI.color = new Color(0, 255, 0);
		int index = 0;
		// The foreach casts each entry of the unit lists to Unit, so every entry in Units must be
		// a Unit.
		foreach (int key in Units.Keys) {
			foreach (Unit unit in Units[key]) {
				int hp = unit.HP;
				string text = hp.ToString();
				GUI.Label(new Rect(unit.Position.x * 20, unit.Position.y * 20, 30, 20), text);
				index++;
			}
		}
		foreach (MapObject mapObject in MapObjects.Values) {
			if (showWalls || mapObject.GetObjectType() != MapObjectType.Wall) {
				string text = mapObject.HP.ToString();
				{// MapObject
					GUI.Label(new Rect(mapObject.Position.x * 20, mapObject.Position.y * 20, 30, 30), text);
				}
			}
		}
		GUI.color = currentColor;
	}

	/// Stop running of test
	private void StopTest()
	{
		// Only reachable through the Stop Test button, which AddTestsGUI draws only while test is
		// non-null and executing.
		test.Stop();
	}

	/// Check if AutoMode activated ( on run in standalone players )
	public bool isAutoMode()
	{
		// Only standalone macOS and Windows players count as auto mode, so running in the editor
		// always keeps the interactive GUI flow.
		return Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer;
	}

	/// Test completed handler
	public void TestCompletedHandler()
	{
		// The elapsed time is Time.time minus the test's start time; for example, started at 12.5
		// and completed at 20.0 gives 7.5 seconds.
		zalleZo.Debug(this, string.Format("Test {0} Completed in {1} seconds", test.Name, Time.time - test.TimeStarted));
		if (isAutoMode()) {
			zalleZo.Debug(this, test.Log);
			// In auto mode the first failed test ends the whole application, and the remaining
			// queued tests never run.
			if (!test.TestResult) {
				zalleZo.Error(this, string.Format("TEST {0} FAILED", test.Name));
				Application.Quit();
			}
		}
		// The handler is removed before test is cleared. Setting test to null lets RunTests pick
		// the next queued test on the following Update.
		test.Completed -= TestCompletedHandler;
		completedTestsLogs.Add(new KeyValuePair<string, bool>(test.Log, test.TestResult));
		test = null;
	}

	/// MapObject destroyed event handler
	private void MapObjectDestroyedHandler(object sender, long time)
	{
		// Reverses AddMapObject: it takes the object out of the id cache, its type list, the Any
		// list for non-walls, and the position grid, then rebuilds Map from the objects that
		// remain.
		MapObject mapObject = sender as MapObject;
		// Remove from cash
		MapObjects.Remove(mapObject.ObjectId);
		// Walls are kept out of the Any list, so only non-wall objects are removed from it.
		MapObjectsByType[mapObject.GetObjectType()].Remove(mapObject);
		if (mapObject.GetObjectType() != MapObjectType.Wall) {
			MapObjectsByType[MapObjectType.Any].Remove(mapObject);
		}
		// Clears every grid cell in the object's footprint, using the same centred offsets that
		// were used to fill them.
		UpdateMapObjectsByPosition(mapObject, true);
		(sender as MapObject).Destroyed -= MapObjectDestroyedHandler;
		mapObject.Clear();
		if (!GUIOnly) { 
			// A GameObject only exists when GUIOnly was false at creation, so it is only destroyed
			// in that mode.
			Destroy(mapObject.GameObject);
		}
		// Rebuild map
		BuildMap();
	}

	/// Update the cash of map objects by position
	private void UpdateMapObjectsByPosition(MapObject mapObj, bool remove)
	{
		// The footprint is centred on Position, with offsets from -Width/2 up to Width/2 + Width%2
		// - 1. Width 3 gives -1..1, width 2 gives -1..0, and width 1 gives 0..0; heights work the
		// same way. Every covered cell must lie inside the 32x32 array, or the indexing throws.
		int mapObjWidthRemainder = mapObj.Width % 2;
		int mapObjHeightRemainder = mapObj.Height % 2;
		int mapObjHalfWidth = mapObj.Width / 2;
		int mapObjHalfHeight = mapObj.Height / 2;
		for (int width = -mapObjHalfWidth; width < mapObjHalfWidth + mapObjWidthRemainder; width++) {
			for (int height = -mapObjHalfHeight; height < mapObjHalfHeight + mapObjHeightRemainder; height++) {
				int x = mapObj.Position.x + width;
				int y = mapObj.Position.y + height;
				if (remove) {
					MapObjectsByPosition[x, y] = null;
				} else {
					MapObjectsByPosition[x, y] = mapObj;
				}
			}
		}
	}

	/// Unit destroyed event handler
	private void UnitDestroyedHandler(object sender, long time)
	{
		// Removes the unit from its code's list, which stays in Units even when it becomes empty,
		// and detaches it from its code's path map so later path changes no longer reach it.
		Unit unit = sender as Unit;
		// Remove from cash
		Units[unit.Code].Remove(unit);
		unit.Destroyed -= UnitDestroyedHandler;
		UnitPath.GetPathMap(unit.Code).PathChanged -= unit.PathChangedHandler;
		unit.Clear();
		if (!GUIOnly) { 
			Destroy(unit.GameObject);
		}
	}

	/// <summary>
	/// Runs the startup chain in order: wait for the protocol, then restore the preferred user id,
	/// then start the Initialize coroutine. Initialization therefore begins only after both
	/// callbacks have fired.
	/// </summary>
	private void Awake()
	{
		ProtocolCipher.get.waitForProtocolOrExecuteImmediately(() => { 
			zalleZo.Debug(this, "Initialized protocol");
			UserInfo.get.restorePreferedIdentifier(() => { 
				zalleZo.Debug(this, "Restored uid");
				StartCoroutine(Initialize());
			});
		});
	}

	/// Unity method Start
	private void Start()
	{
		// Unity calls this once before the first Update. It creates the JobManager independently
		// of the asynchronous chain that Awake starts.
		JobManager.Create();
	}

	/// Task for initializing
	private IEnumerator Initialize()
	{
		SyncQueue.get.DoNotSendRestartApp = true;
		SyncQueue.get.DoNotShowInfoForm = true;
		// ProcessorTestsPack is the only pack registered here, and it receives this Tester so its
		// tests can call the public helpers below.
		testsPack.Add(new ProcessorTestsPack(this));
		foreach (var testPack in testsPack) {
			zalleZo.Debug(this, "Checking config");
			// Each pack's config check and test initialization finish before the next pack starts,
			// because every nested coroutine is awaited with yield return.
			yield return StartCoroutine(CheckConfig(testPack));
			zalleZo.Debug(this, "Initializing tets routine");
			yield return StartCoroutine(testPack.InitTestsRoutine());
		}
		SyncQueue.get.UseInsecureProtocol = true;
		ClearScene();
		// Set only after all packs are initialized. RunTests checks this flag, so auto mode does
		// not quit while the queue is still empty during startup.
		_inited = true;
		if (isAutoMode()) {		
			zalleZo.Warn(this, "Running in auto mode");
			AddSelectedTestsToTestsList();
		}
	}

	/// <summary>
	/// Only a pack that asks for a config and does not have one yet triggers a server request. The
	/// coroutine then yields once per frame until Config reports ConfigLoaded, and stores a copy of
	/// the loaded config on the pack.
	/// </summary>
	private IEnumerator CheckConfig(TestsPackBase testPack)
	{
		if (testPack.LoadConfig && testPack.SystemConfig == null) {
			LoadConfig();
			while (!Config.get.ConfigLoaded)
				yield return null;
			// Removes OnResponse a second time after the wait, so no subscription from this
			// request is left on ServerResponse.
			SyncQueue.get.ServerResponse -= OnResponse;
			// The pack keeps its own copy, made with ObjectCopy.DeepCloneJSON; AddConfig later
			// installs it as the global config before each of that pack's tests.
			testPack.SystemConfig = ObjectCopy.DeepCloneJSON(Config.get.config);
		}
		yield return null;
	}

	/// Send to server request for getting config
	private void LoadConfig()
	{
		// Builds a system request with need_world 0 and the stored user id. The session id is
		// reset before it is read, so the request carries the new session, and the name is sent
		// only when one is known.
		SyncData.SystemRequest systemRequest = new SyncData.SystemRequest();
		systemRequest.need_world = 0;
		systemRequest.user_id = UserInfo.get.uniqueIdentifier;
		LibModel.get.ResetSessionIdToNewSession(true);
		systemRequest.session_id = LibModel.get.SessionId;
		if (UserInfo.get.userName != null) {
			systemRequest.name = UserInfo.get.userName;
		}
		// The handler is subscribed before the action is sent, so the response cannot arrive
		// before anyone is listening for it.
		SyncQueue.get.ServerResponse += OnResponse;
		SyncQueue.get.SendAction(systemRequest, ActionType.server);
	}

	/// Server response handler
	private IEnumerator OnResponse(SyncData response, QueueStatus status)
	{
		// Unsubscribes first, so only the first response is handled. Only a Completed status goes
		// on to LoadMainConfig, which reads the server URL and the config list from the response.
		SyncQueue.get.ServerResponse -= OnResponse;
		if (status == QueueStatus.Completed) {
			yield return StartCoroutine(Config.get.LoadMainConfig(App.get.serverUrl, response.system.configs));
		}

	}

	/// Add tests list form tests pack
	private void AddTests(TestsPackBase testPack)
	{
		// Appends every test of the pack to the run queue, in the order the pack's dictionary
		// enumerates them.
		foreach (KeyValuePair<string, TestBase> currentTest in testPack.Tests) {
			tests.Add(currentTest.Value);
		}
	}

	/// Running of tests and final message for idle
	private void RunTests()
	{
		// Called once per Update. While a test is current, its log is copied for the GUI and Run
		// is called again. Otherwise the first queued test becomes current, and its first Run
		// happens on the next frame.
		if (test != null) {
			testResults = test.Log;
			test.Run();
		} else if (tests.Count > 0) {
			// The scene is cleared before the next test starts, so objects, units and paths from
			// the previous test do not carry over.
			ClearScene();
			test = tests [0];
			test.Completed += TestCompletedHandler;
			tests.RemoveAt(0);
			// AddConfig searches the packs for the test that was just assigned, so it must run
			// after test is set.
			AddConfig();
		}
		// Auto mode quits only when initialization has finished, no test is current and the queue
		// is empty. For example, with two queued tests the quit happens on the first frame after
		// the second one completes.
		if (isAutoMode() && _inited && test == null && tests.Count == 0) {
			Application.Quit();
		}
	}

	/// <summary>
	/// Finds the first pack whose tests include the current one. If that pack loads a config, its
	/// stored config becomes the global one and the constants are rebuilt from it. Tests from packs
	/// without a config leave the global config as it is.
	/// </summary>
	private void AddConfig()
	{
		foreach (var pack in testsPack) {
			if (pack.Tests.ContainsValue(test) && pack.LoadConfig) {
				Config.get.config = pack.SystemConfig;
				ConfigConstants.InitConstants();
				break;
			}
		}
	}

	/// Unity method OnDisable
	private void OnDisable()
	{
		ClearScene();
	}

	/// Unity method Update
	private void Update()
	{
		// The server time is only advanced once SyncQueue exists. RunTests runs every frame either
		// way.
		if (SyncQueue.isInstantinated) {
			SyncQueue.get.IncrementServerTime();
		}
		RunTests();
	}

	/// Clear scene, lists and cashes
	private void ClearScene()
	{
		// Resets all scene state between tests. Ids restart at 0, units and map objects lose their
		// handlers and GameObjects, every cache is emptied, the grid returns to Walkable, and the
		// unit paths are reset.
		LastObjectId = 0;
		// Clear objects list
		Objects.Clear();
		// Clear units
		foreach (int key in Units.Keys) {
			foreach (MapObject unit in Units[key]) {
				unit.Destroyed -= MapObjectDestroyedHandler;
				// Each unit's PathChangedHandler is removed from its code's path map before
				// UnitPath.Reset runs at the end.
				UnitPath.GetPathMap(unit.Code).PathChanged -= (unit as Unit).PathChangedHandler;
				unit.Clear();
				if (unit.GameObject != null) {
					Destroy(unit.GameObject);
				}
			}
		}
		// The unit lists are emptied only after the loop above, because the loop still enumerates
		// Units.
		Units.Clear();
		// Clear MapObjects
		foreach (MapObject mapObject in MapObjects.Values) {
			mapObject.Destroyed -= MapObjectDestroyedHandler;
			mapObject.Clear();
			if (mapObject.GameObject != null) {
				Destroy(mapObject.GameObject);
			}
		}
		MapObjects.Clear();
		// Clear MapObjectsByType
		MapObjectsByType.Clear();
		// Clear MapObjectsByPosition
		Array.Clear(MapObjectsByPosition, 0, MapObjectsByPosition.Length);
		// Clear map
		ClearMap();
		// Clear units paths
		UnitPath.Reset();
	}

	/// Clear map
	private void ClearMap()
	{
		// Marks every cell of the 32x32 grid as Walkable; BuildMap starts from this state.
		for (int i = 0; i < MapSize; i++) {
			for (int j = 0; j < MapSize; j++) {
				Map[i, j] = MapObjectType.Walkable;
			}
		}
	}

	/// Build map
	private void BuildMap()
	{
		// Rebuilds Map from scratch using each object's centred footprint. Objects later in id
		// order overwrite cells written by earlier ones.
		ClearMap();
		// Add objects
		foreach (MapObject mapObject in MapObjects.Values) {
			int mapObjectWidth = mapObject.Width;
			int mapObjectHeight = mapObject.Height;
			int mapObjectHalfWidth = mapObjectWidth / 2;
			int mapObjectHalfHeight = mapObjectHeight / 2;
			int mapObjectWidthRemainder = mapObjectWidth % 2;
			int mapObjectHeightRemainder = mapObjectHeight % 2;
			for (int width = -mapObjectHalfWidth; width < mapObjectHalfWidth + mapObjectWidthRemainder; width++) {
				for (int height = -mapObjectHalfHeight; height < mapObjectHalfHeight + mapObjectHeightRemainder; height++) {
					// For non-wall objects larger than 1x1, the left column and the last row are
					// not marked. Take a 3x3 object at (10,10): column -1 breaks at once, and
					// columns 0 and 1 break before row 1, so only (10,9), (10,10), (11,9) and
					// (11,10) are marked. A 2x2 object marks only one cell. Walls and 1x1 objects
					// mark their full footprint, and the position grid always holds the full
					// footprint.
					if (mapObject.GetObjectType() != MapObjectType.Wall && mapObjectWidth > 1 && mapObjectHeight > 1 
						&& (width == -mapObjectHalfWidth || height == mapObjectHalfHeight + mapObjectHeightRemainder - 1)) {
						break;
					}
					Map[mapObject.Position.x + width, mapObject.Position.y + height] = mapObject.GetObjectType();
				}
			}
		}
	}

	/// Adding map object
	private void AddMapObject(MapObject obj, int obj_id)
	{
		// Check if list has this object already		
		if (MapObjects.ContainsKey(obj_id)) {
			// An id that is already cached is ignored completely, and LastObjectId is not advanced
			// in that case.
			return;			
		}
		// Add to map
		MapObjects.Add(obj_id, obj);
		// Add to  MapObjectsByType
		MapObjectType type = obj.GetObjectType();
		// Type lists are created on first use, so a type appears in MapObjectsByType only after an
		// object of that type has been added.
		if (!MapObjectsByType.ContainsKey(type)) {
			MapObjectsByType.Add(type, new List<MapObject>());
		}
		MapObjectsByType[type].Add(obj);
		// Walls go only into their own type list. Every other type also goes into the shared Any
		// list.
		if (obj.GetObjectType() != MapObjectType.Wall) {
			if (!MapObjectsByType.ContainsKey(MapObjectType.Any)) {
				MapObjectsByType.Add(MapObjectType.Any, new List<MapObject>());
			}
			MapObjectsByType[MapObjectType.Any].Add(obj);
		}
		// Add to MapObjectsByPosition
		UpdateMapObjectsByPosition(obj, false);
		// Create graphic representation
		if (!GUIOnly) {
			// A graphic object is created only when GUIOnly is false; the destroy handlers and
			// ClearScene check the same condition.
			obj.InstantiateMapObject(false, false);
		}
		// Add event handler
		obj.Destroyed += MapObjectDestroyedHandler;
		// Increase last id
		LastObjectId++;
	}

	/// Add unit
	public void AddUnit(Int2 position, int unitCode)
	{
		// Units get no id and do not enter MapObjects. They are grouped by unit code, and that
		// code is also the key of their path map in BuildAllPaths.
		Unit unit = MapObject.CreateUnit(unitCode) as Unit;
		// Add to units 	
		unit.Position = position;
		if (!Units.ContainsKey(unitCode)) {
			Units.Add(unitCode, new List<MapObject>());
		}
		Units[unitCode].Add(unit);
		if (!GUIOnly) {
			unit.InstantiateUnit(unit.Position);
		}
		unit.Destroyed += UnitDestroyedHandler;
	}

	#region TestHelpers

	/// The comparer with two lists 
	public bool ListValuesComparer(object actual, object expected)
	{
		// Returns true only when both arguments are ILists of the same length whose elements are
		// Equal position by position. For example, [1,2] against [1,2] passes, while [2,1] against
		// [1,2] fails.
		IList actualList = actual as IList;
		IList expectedList = expected as IList;
		if (actualList == null || expectedList == null) {
			return false;
		} else if (actualList.Count != expectedList.Count) {
			return false;
		}
		for (int i = 0; i < expectedList.Count; i++) {
			if (!expectedList [i].Equals(actualList [i])) {
				return false; 
			}
		}
		return true;
	}

	/// The comparer for one list and value
	public bool ListLengthComparer(object actual, object expected)
	{
		// expected must be a boxed int, since the unboxing cast throws otherwise. The result is
		// true only when actual is an ICollection with exactly that count.
		ICollection actualList = actual as ICollection;
		int expectedLength = (int)expected;
		if (actualList == null) {
			return false;
		} else if (actualList.Count != expectedLength) {
			return false;
		}
		return true;
	}
	#endregion TestHelpers
	#region TestFormats

	/// Computing the paths for all units 
	public TestResult BuildAllPaths(params object[] list)
	{
		// Change building priority
		Dictionary<string, object> test = LibProcessor.GetConfigUnitByCode(101);
		// Sets the target-building preference lists in the shared unit configs before the paths
		// are built. Codes 101, 102 and 401 get Military then Resource; codes 701 and 901 get
		// Resource then Military.
		test["PreferedTargetBuilding"] = new string[] { MapObjectType.Military.ToString(), MapObjectType.Resource.ToString() };
		test = LibProcessor.GetConfigUnitByCode(102);
		test["PreferedTargetBuilding"] = new string[] { MapObjectType.Military.ToString(), MapObjectType.Resource.ToString() };
		test = LibProcessor.GetConfigUnitByCode(401);
		test["PreferedTargetBuilding"] = new string[] { MapObjectType.Military.ToString(), MapObjectType.Resource.ToString() };
		test = LibProcessor.GetConfigUnitByCode(701);
		test["PreferedTargetBuilding"] = new string[] { MapObjectType.Resource.ToString(), MapObjectType.Military.ToString() };
		test = LibProcessor.GetConfigUnitByCode(901);
		test["PreferedTargetBuilding"] = new string[] { MapObjectType.Resource.ToString(), MapObjectType.Military.ToString() };
		// Setup params
		bool updatePathOnMapChanges = (bool)list[0];
		// list[1] is optional and must be a boxed byte if given. For example, a call with just
		// {true} uses the field MaxWaveDepth, which is 32 by default.
		byte maxWaveDepth = list.Length > 1 ? (byte)list[1] : MaxWaveDepth;
		int posX = 0;
		int posY = MapSize;
		// Clear paths
		foreach (int key in Units.Keys) {
			// Add path map
			UnitPath.AddPathMap(key, Map, MapObjects, MapObjectsByPosition, MapObjectsByType, 0, posX, posY, false);
			UnitPath.GetPathMap(key).MaxWaveDepth = maxWaveDepth;
			foreach (MapObject unit in Units[key]) {
				if (updatePathOnMapChanges == true) {
					// Subscriptions are made only when list[0] is true, so units are told about
					// path changes only when the caller asked for updates on map changes.
					UnitPath.GetPathMap(key).PathChanged += (unit as Unit).PathChangedHandler;
				}
			}
			UnitPath.GetPathMap(key).BuildPaths();
		}
		// Always reports success; any checking is left to the calling test.
		return new TestResult(true);
	}

	/// Add unit 
	public TestResult AddUnitTestFormat(params object[] list)
	{
		Int2 position = (Int2)list[0];
		int code = (int)list[1];
		AddUnit(position, code);
		return new TestResult(true);
	}

	/// Add units group
	public TestResult AddUnitsTestFormat(params object[] list)
	{
		Int2 position = (Int2)list[0];
		int code = (int)list[1];
		int amount = (int)list[2];
		// All the units are placed on the same position; an amount of 0 or less adds none.
		for (int i = 0; i < amount; i++) {
			AddUnit(position, code);
		}
		return new TestResult(true);
	}

	public TestResult AddMilitarySize1TestFormat(params object[] list)
	{
		Int2 position = (Int2)list[0];
		AddMilitarySize1(position);
		return new TestResult(true);
	}

	private void AddMilitarySize1(Int2 position)
	{
		// Building helpers switch the app into Battle state first, then create the building from
		// an x, y and code dictionary.
		if (App.get.AppState != AppState.Battle) {
			App.get.AppState = AppState.Battle;
		}
		Dictionary<string, object> config = new Dictionary<string, object>();
		config.Add("x", position.x);
		config.Add("y", position.y);
		config.Add("code", 10101);
		MapObject obj = MapObject.CreateBuilding(config, LastObjectId);
		// Size and state are set on the created object before AddMapObject, so the position grid
		// and the following BuildMap use this footprint.
		obj.Properties["Height"] = 1;
		obj.Properties["Width"] = 1;
		obj.SetState(new SearchingForTargetState(obj));	
		AddMapObject(obj, obj.ObjectId);
		// Rebuilds the whole grid after every single object is added.
		BuildMap();
	}

	public TestResult AddMilitarySize2TestFormat(params object[] list)
	{
		Int2 position = (Int2)list[0];
		AddMilitarySize2(position);
		return new TestResult(true);
	}

	private void AddMilitarySize2(Int2 position)
	{
		if (App.get.AppState != AppState.Battle) {
			App.get.AppState = AppState.Battle;
		}
		Dictionary<string, object> config = new Dictionary<string, object>();
		config.Add("x", position.x);
		config.Add("y", position.y);
		config.Add("code", 10101);
		MapObject obj = MapObject.CreateBuilding(config, LastObjectId);
		obj.Properties["Height"] = 2;
		obj.Properties["Width"] = 2;
		obj.SetState(new SearchingForTargetState(obj));	
		AddMapObject(obj, obj.ObjectId);
		BuildMap();
	}

	public TestResult AddMilitarySize3TestFormat(params object[] list)
	{
		Int2 position = (Int2)list[0];
		AddMilitarySize3(position);
		return new TestResult(true);
	}

	private void AddMilitarySize3(Int2 position)
	{
		if (App.get.AppState != AppState.Battle) {
			App.get.AppState = AppState.Battle;
		}
		Dictionary<string, object> config = new Dictionary<string, object>();
		config.Add("x", position.x);
		config.Add("y", position.y);
		config.Add("code", 10101);
		MapObject obj = MapObject.CreateBuilding(config, LastObjectId);
		obj.Properties["Height"] = 3;
		obj.Properties["Width"] = 3;
		obj.SetState(new SearchingForTargetState(obj));	
		AddMapObject(obj, obj.ObjectId);
		BuildMap();
	}

	public TestResult AddResourceSize1TestFormat(params object[] list)
	{
		Int2 position = (Int2)list[0];
		AddResourceSize1(position);
		return new TestResult(true);
	}

	public void AddResourceSize1(Int2 position)
	{
		if (App.get.AppState != AppState.Battle) {
			App.get.AppState = AppState.Battle;
		}
		Dictionary<string, object> config = new Dictionary<string, object>();
		config.Add("x", position.x);
		config.Add("y", position.y);
		config.Add("code", 30101);
		MapObject obj = MapObject.CreateBuilding(config, LastObjectId);
		obj.Properties["Height"] = 1;
		obj.Properties["Width"] = 1;
		obj.SetState(new SearchingForTargetState(obj));	
		AddMapObject(obj, obj.ObjectId);
		BuildMap();
	}

	public TestResult AddWallTestFormat(params object[] list)
	{
		Int2 position = (Int2)list[0];
		AddWall(position);
		return new TestResult(true);
	}

	private void AddWall(Int2 position)
	{
		if (App.get.AppState != AppState.Battle) {
			App.get.AppState = AppState.Battle;
		}
		Dictionary<string, object> config = new Dictionary<string, object>();
		config.Add("x", position.x);
		config.Add("y", position.y);
		config.Add("code", 20101);
		// Walls keep the size given by MapObject.CreateBuilding and get no state override.
		MapObject obj = MapObject.CreateBuilding(config, LastObjectId);		
		AddMapObject(obj, obj.ObjectId);
		BuildMap();
	}

	public TestResult AddCornerWallTestFormat(params object[] list)
	{
		Int2 position = (Int2)list[0];
		AddCornerWall(position);
		return new TestResult(true);
	}

	private void AddCornerWall(Int2 position)
	{
		if (App.get.AppState != AppState.Battle) {
			App.get.AppState = AppState.Battle;
		}
		Dictionary<string, object> config = new Dictionary<string, object>();
		config.Add("x", position.x);
		config.Add("y", position.y);
		config.Add("code", 20101);
		// Uses the same code value and the same steps as AddWall.
		MapObject obj = MapObject.CreateBuilding(config, LastObjectId);
		AddMapObject(obj, obj.ObjectId);
		BuildMap();
	}

	public TestResult AddBlockTestFormat(params object[] list)
	{
		Int2 leftTopCorner = (Int2)list[0];
		Int2 rightBottomCorner = (Int2)list[1];
		// list[2] must be a boxed int; it is converted to Side flags.
		Side sides = (Side)(int)list[2];
		AddBlock(leftTopCorner, rightBottomCorner, sides);
		return new TestResult(true);
	}

	/// Add block of walls 
	public void AddBlock(Int2 leftTopCorner, Int2 rightBottomCorner, Side sides)
	{
		if ((sides & Side.None) == Side.None) {
			return;
		}
		// Add corners
		if ((sides & Side.Left) == Side.Left || (sides & Side.Top) == Side.Top) {
			AddCornerWall(leftTopCorner);
		}
		if ((sides & Side.Right) == Side.Right || (sides & Side.Bottom) == Side.Bottom) {
			AddCornerWall(rightBottomCorner);
		}
		if ((sides & Side.Right) == Side.Right || (sides & Side.Top) == Side.Top) {
			AddCornerWall(new Int2(rightBottomCorner.x, leftTopCorner.y, true));
		}
		if ((sides & Side.Left) == Side.Left || (sides & Side.Bottom) == Side.Bottom) {
			AddCornerWall(new Int2(leftTopCorner.x, rightBottomCorner.y, true));
		}
		// Add walls
		for (int i = 1; i < rightBottomCorner.y - leftTopCorner.y; i++) {
			if ((sides & Side.Left) == Side.Left) {
				AddWall(new Int2(leftTopCorner.x, leftTopCorner.y + i, true));
			}
			if ((sides & Side.Right) == Side.Right) {
				AddWall(new Int2(rightBottomCorner.x, leftTopCorner.y + i, true));
			}
		}
		for (int i = 1; i < rightBottomCorner.x - leftTopCorner.x; i++) {
			if ((sides & Side.Top) == Side.Top) {
				AddWall(new Int2(leftTopCorner.x + i, leftTopCorner.y, true));
			}
			if ((sides & Side.Bottom) == Side.Bottom) {
				AddWall(new Int2(leftTopCorner.x + i, rightBottomCorner.y, true));
			}
		}
	}
	#endregion TestFormats
	#region TestApi

	/// Unity method OnGUI
	private void OnGUI()
	{
		// The test's own GUI and the test controls are drawn even when HideGUI hides the map.
		if (!HideGUI) {
			DrawMap();
			ShowTimerAndLegend();
		}
		if (test != null) {
			test.TestGUI();			
		}
		AddTestsGUI();
	}

	/// Draw map
	private void DrawMap()
	{
		// Each cell is a 20-pixel label. Military, Resource and Wall get their own symbol, and
		// every other value shows as an underscore.
		for (int y = 0; y < MapSize; y++) {
			for (int x = 0; x < MapSize; x++) {
				switch (Map[x, y]) {
					case MapObjectType.Military:
						GUI.Label(new Rect(x * 20, y * 20, 20, 20), "M");
						break;
					case MapObjectType.Resource:
						GUI.Label(new Rect(x * 20, y * 20, 20, 20), "R");
						break;
					case MapObjectType.Wall:
						GUI.Label(new Rect(x * 20, y * 20, 20, 20), "=");
						break;
					default:
						GUI.Label(new Rect(x * 20, y * 20, 20, 20), "_");
						break;
				}
			}
		}
		Color currentColor = GUI.color;
		Color[] colors = {
			Color.red,
			Color.green,
			Color.blue,
			Color.yellow,
			Color.cyan,
			Color.magenta
		};
		int index;
		foreach (int unitCode in Units.Keys) {
			foreach (MapObject unit in Units[unitCode]) {
				index = 0;
				// The colour index is the position of the unit's code among the UnitCodes values.
				// A code missing from the enum gets an index equal to the number of enum values.
				foreach (int code in Enum.GetValues(typeof(UnitCodes))) {
					if (code == unitCode) {
						break;
					}
					index++;
				}
				// The index wraps over the six colours, so the seventh code in enum order reuses
				// red.
				GUI.color = colors [index % colors.Length];
				GUI.Label(new Rect(unit.Position.x * 20, unit.Position.y * 20, 20, 20), "o");
				if ((unit as Unit).Path != null) {
					for (index = 0; index < (unit as Unit).Path.Count; index++) {
						GUI.Label(new Rect((unit as Unit).Path [index].x * 20, (unit as Unit).Path [index].y * 20, 20, 20),  "+");
					}
				}
			}
		}
		GUI.color = currentColor;
		// Draw path map
		int key = -1;
		// Holding keys 1 to 5 selects the first to fifth UnitCodes value and overlays that code's
		// path-map G values on the grid.
		if (Input.GetKey(KeyCode.Alpha1)) {
			key = 0;
		} else if (Input.GetKey(KeyCode.Alpha2)) {
			key = 1;
		} else if (Input.GetKey(KeyCode.Alpha3)) {
			key = 2;
		} else if (Input.GetKey(KeyCode.Alpha4)) {
			key = 3;
		} else if (Input.GetKey(KeyCode.Alpha5)) {
			key = 4;
		}
		if (key >= 0) {
			int i = 0;
			int unitCode = 0;
			foreach (int code in Enum.GetValues(typeof(UnitCodes))) {
				if (i == key) {
					unitCode = code;
					break;
				}
				i++;
			}
			if (UnitPath.GetPathMap(unitCode) != null) {
				// The row index is formed with a shift, so y << shift equals y * MapSize only when
				// the shift equals log2 of MapSize.
				ushort byteToShift = (ushort)Math.Log(MapSize, 2);
				for (int y = 0; y < MapSize; y++) {
					for (int x = 0; x < MapSize; x++) {
						Int2 position = new Int2(x, y, true);
						Color pathMapColor = Color.green;
						// A cell is red only when exactly one unit of that code exists and its
						// path contains the cell. Occupied cells override red with cyan, and start
						// points override both with blue.
						if (Units.ContainsKey(unitCode) && Units[unitCode].Count == 1 
							&& (Units [unitCode] [0] as Unit).Path != null && (Units [unitCode] [0] as Unit).Path.Count > 0 
							&& (Units [unitCode] [0] as Unit).Path.Contains(position)) {
							pathMapColor = Color.red;
						}
						PathFinderNode currentPathMap = UnitPath.GetPathMap(unitCode).PathFinderMap [(y << byteToShift) + x];
						if (currentPathMap.Occupied) {
							pathMapColor = Color.cyan;
						}
						if (currentPathMap.StartPoint) {
							pathMapColor = Color.blue;
						}
						GUI.color = pathMapColor;
						// The overlay uses 30-pixel-wide columns, so it does not line up with the
						// 20-pixel map cells.
						GUI.Label(new Rect(x * 30, y * 20, 30, 20), currentPathMap.G.ToString());
					}
				}
				GUI.color = currentColor;
			}
		}
	}

	/// Display timer and legend
	private void ShowTimerAndLegend()
	{
		// The legend sits in a 200x150 area in the bottom-left corner of the screen.
		GUILayout.BeginArea(new Rect(0, Screen.height - 150, 200, 150));
		GUILayout.BeginVertical();
		GUILayout.Label("= walls, white '+' cornerWalls, M military building, R - resource building, o - unit, colored '+' units path");
		GUILayout.Label("Time from start:" + Time.time.ToString("F2"));
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	private void ShowCompletedTestsLogs()
	{
		Color currentColor = GUI.color;
		int succeededCount = 0;
		logScrollPosition = GUILayout.BeginScrollView(logScrollPosition, GUILayout.Width(Screen.width / 3), GUILayout.Height(Screen.height / 2));
		// Entries are listed newest first: red for a failed test, green for a passed one. The
		// passed count is gathered in the same loop.
		for (int i = completedTestsLogs.Count - 1; i >= 0; i--) {
			var testResult = completedTestsLogs [i];
			GUI.color = !testResult.Value ? Color.red : Color.green;
			if (completedTestsLogs [i].Value)
				succeededCount++;
			GUILayout.Label(completedTestsLogs [i].Key);
			GUI.color = currentColor;
			GUILayout.Label("==============\n");
		}
		GUILayout.EndScrollView();
		GUILayout.Label("_________________\n");
		GUILayout.Label("COMPLETED TESTS: " + completedTestsLogs.Count + "\nPASSED TESTS: " + succeededCount);
		GUI.color = currentColor;
	}

	/// Display buttons and logs for tests
	private void AddTestsGUI()
	{
		// The test controls occupy the right third of the screen. Pack toggles, run buttons and
		// the history are shown only while no test is executing; otherwise the Stop Test button
		// and the live log replace them.
		GUILayout.BeginArea(new Rect(Screen.width - Screen.width / 3, 0, Screen.width / 3, Screen.height));
		GUILayout.BeginVertical();
		// Show buttons for choosing tests
		if (test == null || !test.IsExecuting) {
			buttonsScrollPosition = GUILayout.BeginScrollView(buttonsScrollPosition, GUILayout.Width(Screen.width / 3), GUILayout.Height(Screen.height / 4));
			if (testsPack.Count > 0) {
				foreach (var pack in testsPack) {					
					// A pack seen for the first time is selected by default.
					if (!selectedPacks.ContainsKey(pack.Name)) {
						selectedPacks.Add(pack.Name, true);
					}
					selectedPacks [pack.Name] = GUILayout.Toggle(selectedPacks [pack.Name], pack.Name);
				}
				if (GUILayout.Button("Run all selected tests packs")) {
					AddSelectedTestsToTestsList();
				}
				foreach (var pack in testsPack) {
					if (pack.Initialized && selectedPacks[pack.Name]) {
						GUILayout.Label(pack.Name);
						foreach (var currentTest in pack.Tests) {
							if (GUILayout.Button(currentTest.Key)) {
								// A test button appends that test to the queue, so pressing it
								// twice runs the test twice; RunTests starts it on a later Update.
								tests.Add(currentTest.Value);
							}
						}
					}
				}
			}
			GUILayout.EndScrollView();
			ShowCompletedTestsLogs();
		} else {
			if (GUILayout.Button("Stop Test")) {
				StopTest();
			}
			logScrollPosition = GUILayout.BeginScrollView(logScrollPosition, GUILayout.Width(Screen.width / 4), GUILayout.Height(Screen.height / 2));
			GUILayout.Label(testResults);
			GUILayout.EndScrollView();
		}
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	/// Add all selected tests 
	private void AddSelectedTestsToTestsList()
	{
		// Appends the tests of every initialized, selected pack to the queue without checking for
		// duplicates. selectedPacks must already hold every pack's name.
		foreach (var pack in testsPack) {
			if (pack.Initialized && selectedPacks[pack.Name]) {
				foreach (var currentTest in pack.Tests) {
					tests.Add(currentTest.Value);
				}
			}
		}
	}
	#endregion
	#region GUIOnly

	private void OnDrawGizmos()
	{
		// Draws 33 translucent white lines in each direction on the XZ plane, from 0 to 32. This
		// outlines the 32x32 grid in the Scene view.
		for (int i = 0; i < 33; i++) {
			Gizmos.color = new Color(1f, 1f, 1f, 0.25f);
			// Horizontal
			Gizmos.DrawLine(new Vector3(0, 0, i), new Vector3(32, 0, i));
			// Vertical
			Gizmos.DrawLine(new Vector3(i, 0, 0), new Vector3(i, 0, 32));
		}
	}
	#endregion
}
