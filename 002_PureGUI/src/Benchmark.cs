/*
 * Plays a list of recorded battle replays one after another and measures frame rate and memory
 * while they run. Once the city scene exists, the replays are read from a JSON resource and each
 * one is handed to App.get.SimulateBattle. The battle view's begin event resets the per-replay
 * accumulators, and every LateUpdate adds one fps and memory sample to both the per-replay and the
 * whole-run accumulators. The end event finalizes the averages, reports them and schedules the
 * next replay. After the last replay the run totals are put at the head of the result list, which
 * CallBenchmarkCompletedEvent passes to AllCompletedEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// Holds one StatsData's figures, paired with a display name, as one item of the list handed to
/// AllCompletedEvent; one item is made per replay and one for the run totals.
/// </summary>
public class BenchmarkScrollData : IScrollItemData
{
    public string replay_name;
    public float fps_avg;
    public float mem_on_start;
    public float mem_on_end;
    public float mem_avg;
    public bool may_be_incorrect;

    /// <summary>
    /// These initial values are overwritten, because the constructor copies every figure from the
    /// StatsData it is given.
    /// </summary>
    public float fps_min = float.MaxValue;
    public float fps_max = float.MinValue;
    public float mem_min = float.MaxValue;
    public float mem_max = float.MinValue;

    public BenchmarkScrollData(string replayName, Benchmark.StatsData benchmark)
    {
        replay_name = replayName;
        fps_min = benchmark.fps_min;
        fps_max = benchmark.fps_max;
        fps_avg = benchmark.fps_avg;
        mem_min = benchmark.mem_min;
        mem_max = benchmark.mem_max;
        mem_avg = benchmark.mem_avg;
        mem_on_start = benchmark.mem_on_start;
        mem_on_end = benchmark.mem_on_end;
        may_be_incorrect = benchmark.may_be_incorrect;
    }

    /// <summary>
    /// Name is empty for every item; the label is kept in replay_name.
    /// </summary>
    public string Name
    {
        get
        {
            return string.Empty;
        }
    }
}

/// <summary>
/// Sets RUNNING_IN_BENCHMARK_MODE in Start and clears it in OnDestroy, so the static flag is true
/// only while this component lives.
/// </summary>
public class Benchmark : MonoBehaviour
{
    private const string BENCHMARK_FILE_NAME = "benchmark";
    public static bool RUNNING_IN_BENCHMARK_MODE = false;

	#region Stats data

    /// <summary>
    /// Sample counts and running sums. The _replay* values are reset at every battle begin, while
    /// the _all* values are reset only when the first replay (index 0) begins.
    /// </summary>
    private int _replayPoints = 0;
    private int _allReplayPoints = 0;

    private float _replayFpsSum = 0;
    private float _allReplaysFpsSum = 0;

    private float _replayMemSum = 0;
    private float _allReplaysMemSum = 0;

	/// <summary>
	/// Receives the result list from CallBenchmarkCompletedEvent, but receives null from OnDisable,
	/// so listeners must accept both.
	/// </summary>
	public Action<List<BenchmarkScrollData>> AllCompletedEvent;

    /// <summary>
    /// Min and max start at the opposite float extremes, so the first sample sets both. A StatsData
    /// that never gets a sample keeps float.MaxValue and float.MinValue there.
    /// </summary>
    public class StatsData
	{
		/// <summary>
		/// Filled only when URLSchemeManager.get.BENCHMARK is on, so that entries in the serialized
		/// list can be told apart; otherwise it stays null.
		/// </summary>
		public string replay_name = null;
		
        public float fps_min = float.MaxValue;
		public float fps_max = float.MinValue;
		public float fps_avg;
		
		public float mem_on_start;
		public float mem_on_end;
		public float mem_min = float.MaxValue;
		public float mem_max = float.MinValue;
		public float mem_avg;
		
		/// <summary>
		/// True when the replay was paused or its speed was changed while it was being measured.
		/// </summary>
		public bool may_be_incorrect;

        public StatsData()
        {
        }

        /// <summary>
        /// Converts the stats to whole numbers for analytics. The fps figures are scaled before the
        /// cast, so an fps_avg of 57.8 becomes 578. Memory figures are never scaled.
        /// </summary>
        public Dictionary<string, int> GetDataForStats(bool multiplyFpsBy10 = true)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
			
			// The casts truncate: an fps_min of 29.97 becomes 299 when scaled and 29 when not.
			result.Add("fps_min", (int)(fps_min * (multiplyFpsBy10 ? 10 : 1)));
			result.Add("fps_max", (int)(fps_max * (multiplyFpsBy10 ? 10 : 1)));
			result.Add("fps_avg", (int)(fps_avg * (multiplyFpsBy10 ? 10 : 1)));
			
			result.Add("mem_on_start", (int)mem_on_start);
			result.Add("mem_on_end", (int)mem_on_end);
			result.Add("mem_min", (int)mem_min);
			result.Add("mem_max", (int)mem_max);
			result.Add("mem_avg", (int)mem_avg);
			
			return result;
        }
	}

    /// <summary>
    /// Built once, by the field initializer, when the Benchmark component is created; its Info is
    /// serialized to JSON and sent with every report.
    /// </summary>
    private class SysInfo
    {
        public Dictionary<string, string> Info;

        public SysInfo()
        {
            Info = DeviceUtils.GetSystemInfo();
            Info.Add("unityVersion", Application.unityVersion);
        }
    }

    /// <summary>
    /// Receives the per-replay stats after every replay, including flagged ones, and receives the
    /// run totals after the last replay.
    /// </summary>
    private void CustomSendBenchmarkData(StatsData data)
    {
        /* Send your data via custom way.
        */
    }

    #endregion

    /// <summary>
    /// Nothing here checks whether a battle is running. Samples taken between replays therefore go
    /// into whichever accumulators are current until the next battle begin resets the per-replay
    /// set.
    /// </summary>
    private void ControlStats()
    {
        float fps = FpsCounter.FPS();

        // Integer division by 1024 twice gives whole megabytes and drops the remainder:
        // 1,610,612,735 bytes gives 1535.
        long memInMB = FpsCounter.MemoryStat.usedSysMemory / 1024 / 1024;
        _allReplaysMemSum += memInMB;
        _replayMemSum += memInMB;

        _allReplaysFpsSum += fps;
        _replayFpsSum += fps;

        _allReplayPoints++;
        _replayPoints++;

        // Both sets get the same sample, so the run's min and max span every replay.
        ControlMinMaxStatsValues(_allReplaysStatsData, fps, memInMB);
        ControlMinMaxStatsValues(_replayStatsData, fps, memInMB);
    }

    private void ControlMinMaxStatsValues(StatsData target, float fps, long mem)
    {
        // The comparisons are strict, so a sample equal to the current min or max leaves it
        // unchanged.
        if (target.mem_min > mem)
        {
            target.mem_min = mem;
        }
        if (target.mem_max < mem)
        {
            target.mem_max = mem;
        }
        if (target.fps_min > fps)
        {
            target.fps_min = fps;
        }
        if (target.fps_max < fps)
        {
            target.fps_max = fps;
        }
    }

    /// <summary>
    /// Called on each battle begin. The run totals and _statsDataList are reset only for the first
    /// replay, and later replays keep adding to them. Memory at this moment becomes mem_on_start of
    /// the new replay and, for the first replay, of the run as well.
    /// </summary>
    private void InitStatDataOnStartReplay()
    {
        long memInMB = FpsCounter.MemoryStat.usedSysMemory / 1024 / 1024;

        if (_battleIndex == 0)
        {
            _allReplaysStatsData = null;
            _allReplaysStatsData = new StatsData();
            _allReplayPoints = 0;
            _allReplaysFpsSum = 0;
            _allReplaysMemSum = 0;
            _allReplaysStatsData.mem_on_start = memInMB;
            _statsDataList.Clear();
        }

        _replayStatsData = null;
        _replayStatsData = new StatsData();
        _replayStatsData.mem_on_start = memInMB;
        _replayPoints = 0;
        _replayFpsSum = 0;
        _replayMemSum = 0;
    }

    /// <summary>
    /// Finalizes the replay that just ended. When it was the last replay, or forceComplete is set,
    /// it also finalizes the run totals. Each average is sum over sample count and stays 0 when
    /// there were no samples: 60, 58 and 55 fps give 57.67, which is reported as 576.
    /// </summary>
    private void CompleteStatDataAndSend(bool forceComplete = false)
    {
        // With 5 replays this is true once _battleIndex reaches 4. With forceComplete it is true
        // at any index, provided replays were loaded.
        bool completeAll = _replays != null && (_battleIndex >= _replays.Replays.Length - 1 || forceComplete);
        
        long memInMB = FpsCounter.MemoryStat.usedSysMemory / 1024 / 1024;
        if (completeAll)
        {
            _allReplaysStatsData.mem_on_end = memInMB;
        }
        _replayStatsData.mem_on_end = memInMB;

        if (completeAll && _allReplayPoints > 0)
        {
            // The sums are floats, so these divisions are floating point even though the counts
            // are ints.
            _allReplaysStatsData.mem_avg = _allReplaysMemSum / _allReplayPoints;
            _allReplaysStatsData.fps_avg = _allReplaysFpsSum / _allReplayPoints;
        }
        
        if (_replayPoints > 0)
        {
            _replayStatsData.mem_avg = _replayMemSum / _replayPoints;
            _replayStatsData.fps_avg = _replayFpsSum / _replayPoints;
        }

        // The flag covers only this replay. _was_may_be_incorrect_replays records whether any
        // replay in the run was flagged and is cleared only by StartReplays.
        _replayStatsData.may_be_incorrect = _wasPausedOrSpeedChanged;

        if (_wasPausedOrSpeedChanged)
        {
            _was_may_be_incorrect_replays = true;
        }

        string device_data = JsonWriter.Serialize(_sysInfo.Info);

        //this line is used only to ease reading of json data
        if (URLSchemeManager.get.BENCHMARK)
        {
            _replayStatsData.replay_name = _replayName;
        }

        // Stats sending is switched on only around the sends below and switched off again at the
        // end, matching the DisableStats = true set when each replay starts.
        StatUtils.DisableStats = false;

        _benchmarkIScrollItemDataList.Add(new BenchmarkScrollData(_replayName, _replayStatsData));
        if (URLSchemeManager.get.BENCHMARK)
        {
            _statsDataList.Add(_replayStatsData);
        }

        // A flagged replay is still listed and passed to CustomSendBenchmarkData but is not sent
        // to StatUtils. The run totals are always sent, with may_be_incorrect set to 1 if any
        // replay was flagged.
        if(!_wasPausedOrSpeedChanged)
        {
            StatUtils.get.sendBenchmark(_replayName, _replayStatsData.GetDataForStats(), device_data);
        }

        CustomSendBenchmarkData(_replayStatsData);

        if (completeAll)
        {
            string allReplaysName = "final_results";
            if (URLSchemeManager.get.BENCHMARK)
            {
                _allReplaysStatsData.replay_name = allReplaysName;
            }

            _allReplaysStatsData.may_be_incorrect = _was_may_be_incorrect_replays;

            // Inserted at index 0, so the totals come before the per-replay items, which stay in
            // play order.
            _benchmarkIScrollItemDataList.Insert(0, new BenchmarkScrollData(allReplaysName, _allReplaysStatsData));
            string json = null;
            if (URLSchemeManager.get.BENCHMARK)
            {
                // The totals go last in _statsDataList, after every replay entry, before the list
                // is serialized.
                _statsDataList.Add(_allReplaysStatsData);
                json = JsonWriter.Serialize(_statsDataList);
            }

            Dictionary<string, int> dataForStats = _allReplaysStatsData.GetDataForStats();
            if (_was_may_be_incorrect_replays)
            {
                dataForStats["may_be_incorrect"] = 1;
            }

            StatUtils.get.sendBenchmark(allReplaysName, dataForStats, device_data);
            CustomSendBenchmarkData(_allReplaysStatsData);
        }

        StatUtils.DisableStats = true;
    }

    /// <summary>
    /// _replayStatsData is replaced at every battle begin, so an instance already added to the
    /// lists is not changed later.
    /// </summary>
    private StatsData _replayStatsData = new StatsData();
    private StatsData _allReplaysStatsData = new StatsData();
    private SysInfo _sysInfo = new SysInfo();
    private List<StatsData> _statsDataList = new List<StatsData>();
    /// <summary>
    /// The list handed to AllCompletedEvent; it is cleared only by StartReplays.
    /// </summary>
    private List<BenchmarkScrollData> _benchmarkIScrollItemDataList = new List<BenchmarkScrollData>();

    #region Battle replays parameters

    private BattleMapView _battleMapView;
    /// <summary>
    /// Index into _replays.Replays of the replay now playing; StartNextBattle advances it.
    /// </summary>
    private int _battleIndex = 0;

    private int _battleSpeed = 1;
    /// <summary>
    /// Written into each replay's system.replay_length before simulation, replacing the value
    /// stored in the resource.
    /// </summary>
    private int _replayLength = 360000;

    public float RotationSpeed = 10.0f;
    public float OrbitSpeed = 5.0f;
    
    private Benchmark.ReplaysData _replays;

    private bool _was_may_be_incorrect_replays;

    /// <summary>
    /// Static, so settings assigned before a run are copied into each replay's perf_settings by
    /// BattleReplayStart; it is null unless something assigns it.
    /// </summary>
    private static Dictionary<string, object> _perf_settings = null;

    public static Dictionary<string, object> PERF_SETTINGS
    {
        get
        {
            return _perf_settings;
        }
        set
        {
            _perf_settings = value;
        }
    }

    #endregion Battle parameters

    #region Units benchmark parameters

    public float DesiredMoonDistance;
    public Transform target;

    private GameObject _centerRotationAroundObject;

    private Transform _cachedCameraTransform;

    #endregion Units benchmark parameters
    
    #region Default Waypoint
	/// <summary>
	/// Camera placement that BattleViewInitialized applies when each new battle view arrives.
	/// </summary>
	private Waypoint _defaultWaypoint = new Waypoint(new Vector3(1.4f, 0f, -1.6f), 1f, new Quaternion(-0.1f, 0f, -0.1f, 1f), -17.91f);
    #endregion

    /// <summary>
    /// The shape of the JSON resource: an object whose Replays array holds one SyncData per replay.
    /// </summary>
    private class ReplaysData
    {
        public SyncData[] Replays;

        public ReplaysData()
        {
        }
    }
    
    /// <summary>
    /// The battle subscription is made only if App already exists at this point; OnDestroy removes
    /// it under the same check.
    /// </summary>
    private void Start()
    {
        _centerRotationAroundObject = new GameObject("CenterObject");
        _cachedCameraTransform = GameCamera.get.transform;
        RUNNING_IN_BENCHMARK_MODE = true;
        if (App.isInstantinated)
        {
            App.get.OnBattleInstantiated += OnBattleInstantiated;
        }
    }

    private void RotateCamera()
    {
        if (!_battleViewInitialized)
        {
            return;
        }

        // Orbits the camera about the world up axis through CenterObject, which Start creates at
        // the world origin, turning OrbitSpeed degrees per second.
        _cachedCameraTransform.RotateAround(_centerRotationAroundObject.transform.position, Vector3.up, -OrbitSpeed * Time.deltaTime);
    }

    private void LateUpdate()
    {
        ControlStats();

        RotateCamera();
    }

    /// <summary>
    /// Listeners get null rather than a list when the component is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (AllCompletedEvent != null)
        {
            AllCompletedEvent.Invoke(null);
        }
    }

    private void OnDestroy()
    {
        if (_centerRotationAroundObject != null)
        {
            Destroy(_centerRotationAroundObject);
        }
        if (App.isInstantinated)
        {
            App.get.OnBattleInstantiated -= OnBattleInstantiated;
        }
        RUNNING_IN_BENCHMARK_MODE = false;
    }

    #region Public methods

    /// <summary>
    /// Restarts from a clean state. Any running job is killed and the lists and the flag are
    /// cleared before the city-scene wait begins. The battle index goes back to the first replay.
    /// </summary>
    public void StartReplays(bool full = false)
    {
        // full selects the larger replay resource in WaitForCitySceneLoaded; otherwise
        // Tests/benchmark is used.
        _full = full;
        JobHelper.kill_job(_replaysJob);
        _replaysJob = null;
        _battleIndex = 0;
        _allCompleted = false;
        _benchmarkIScrollItemDataList.Clear();
        _statsDataList.Clear();
        _was_may_be_incorrect_replays = false;
        _replaysJob = Job.make(WaitForCitySceneLoaded(), true);
    }

    private Job _replaysJob;
    
    private bool _full;

    private string _replayName = null;
    private bool _allCompleted = false;

    /// <summary>
    /// Polls once per frame until App.get.CityMapView exists, waiting an extra frame per pass
    /// outside the Builder state. It then loads the replay list and starts the first replay. A
    /// missing or unparsable resource ends the coroutine with nothing started and _allCompleted
    /// still false.
    /// </summary>
    private IEnumerator WaitForCitySceneLoaded()
    {
        while (true)
        {
            yield return null;
            if (App.get.AppState != AppState.Builder)
            {
                yield return null;
            }

            if (App.get.CityMapView != null)
            {
                // full with the units flag gives Tests/UnitsBenchmark, full without it gives
                // Tests/replays, and otherwise Tests/benchmark is loaded.
                TextAsset replaysTextAsset = Resources.Load(_full ? 
                    (URLSchemeManager.isInstantinated && URLSchemeManager.get.UNITS_BENCHMARK ? "Tests/UnitsBenchmark" : "Tests/replays") : 
                    "Tests/" + BENCHMARK_FILE_NAME) as TextAsset;
                if (replaysTextAsset == null)
                {
                    yield break;
                }
                _replays = JsonReader.Deserialize<ReplaysData>(replaysTextAsset.text);
                if (_replays == null)
                {
                    yield break;
                }
                BattleReplayStart();
                yield break;
            }
        }
    }

    private void BattleReplayStart()
    {
        // Reached after the last replay's BattleEnded, which is how the chain stops: the run is
        // marked complete and SendNeedWorldRequest is called.
        if (_replays == null || _battleIndex > _replays.Replays.Length - 1)
        {
            _allCompleted = true;
            App.get.SendNeedWorldRequest(false, false);
            return;
        }
        SyncQueue.DontUpdateServerTimeTESTONLY = true;

        StatUtils.DisableStats = true;

        // Cleared for each replay, so ReportToBenchmarkWasPausedOrSpeedChanged flags only the
        // replay that is playing.
        _wasPausedOrSpeedChanged = false;

        SyncData data = _replays.Replays[_battleIndex];
        // The SyncData from the resource is changed in place: its length, session id, perf
        // settings and an empty waypoint set replace what the file held.
        data.system.replay_length = _replayLength;
        data.system.session_id = "new_session";
        data.perf_settings = PERF_SETTINGS;
        data.camera_waypoints = new Dictionary<string, Waypoint>();

        _replayName = data.system.name;
        // Unnamed replays are labelled by one-based position, so index 2 becomes replay_3.
        if (string.IsNullOrEmpty(_replayName))
        {
            _replayName = "replay_" + (_battleIndex + 1);
        }

        App.get.SimulateBattle(data);
    }

    private void CreateUnitsBenchmarkFile(SyncData response)
    {
        
    }

	/// <summary>
	/// Does nothing when no listener is attached. Otherwise, while replays are still pending, it
	/// stops the loader job and force-completes, which adds the current replay and the run totals
	/// to the list before the list is handed over.
	/// </summary>
	public void CallBenchmarkCompletedEvent()
	{
		if (AllCompletedEvent != null)
		{
            if (!_allCompleted)
            {
                JobHelper.kill_job(_replaysJob);
                _replaysJob = null;
                CompleteStatDataAndSend(true);
            }

            ReleasePreviousBattleMapView();

            AllCompletedEvent.Invoke(_benchmarkIScrollItemDataList);
		}
	}

    public void ReportToBenchmarkWasPausedOrSpeedChanged()
    {
        // Read only when the current replay ends, in CompleteStatDataAndSend.
        _wasPausedOrSpeedChanged = true;
    }

    #endregion

    private bool _battleViewInitialized;

    /// <summary>
    /// Detaches from any previous view, applies speed and camera position, then listens for begin
    /// (stats reset) and end (report and next replay).
    /// </summary>
    private void OnBattleInstantiated(BattleMapView battle)
    {
        ReleasePreviousBattleMapView();

        _battleMapView = battle;
        BattleViewInitialized();
        _battleMapView.BattleBegin += BattleStarted;
        _battleMapView.BattleEnd += BattleEnded;

        GameCamera.get.LockCamera();
    }

    private void OnOnBattleMapViewDestroyHandler()
    {
        ReleasePreviousBattleMapView();
    }

    /// <summary>
    /// Clearing _battleViewInitialized also stops RotateCamera until the next view is set up.
    /// </summary>
    private void ReleasePreviousBattleMapView()
    {
        if (_battleMapView != null)
        {
            _battleMapView.BattleBegin -= BattleStarted;
            _battleMapView.BattleEnd -= BattleEnded;
            _battleMapView = null;
        }

        _battleViewInitialized = false;
    }

    private void BattleViewInitialized()
    {
        App.get.Speed = _battleSpeed;
        Track.SetCameraToTheTargetPosition(_defaultWaypoint);
        _battleViewInitialized = true;
    }

    private void BattleStarted()
    {
        InitStatDataOnStartReplay();
    }

    private bool _wasPausedOrSpeedChanged;

    #region Next battle logic

    private Job _nextBattleJob;

    /// <summary>
    /// Any pending next-battle job is killed first, so a repeated end event cannot advance
    /// _battleIndex twice. Stats are finalized before the index moves, so completeAll sees the
    /// index of the replay that just ended.
    /// </summary>
    private void BattleEnded()
    {
        JobHelper.kill_job(_nextBattleJob);
        _nextBattleJob = null;
        CompleteStatDataAndSend(false);
        _nextBattleJob = new Job(StartNextBattle(), true);
    }
    
    /// <summary>
    /// Spread over frames. One frame after the end it shows the loading screen and detaches from
    /// the view; the next frame it closes the main popup, advances the index and starts the next
    /// replay, or finishes the run if none is left.
    /// </summary>
    private IEnumerator StartNextBattle()
    {
        yield return null;
        App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false, false);
        ReleasePreviousBattleMapView();
        yield return null;
        App.get.DestroyMainPopupTool();
        _battleIndex++;
        BattleReplayStart();
    }

    #endregion

    #region Units test battle

    /// <summary>
    /// Builds a deploy schedule along the square border of the map for every class and level. The
    /// four sides are walked in turn: x = maxY upward, y = maxY leftward, x = minX downward, y =
    /// minX rightward, one point every DeployXYInterval cells. The time "at" grows by
    /// DeployInterval per point and carries on across levels and classes.
    /// </summary>
    public Dictionary<string, SyncData.DeployAction[]> CreateDeploys(int IntervalBetweenDifferentClassesUnitsDeploy, params DeployUnitsParametersTesting[] parameters)
    {
        Dictionary<string, SyncData.DeployAction[]> result = new Dictionary<string, SyncData.DeployAction[]>();
        List<SyncData.DeployAction> dearULT = new List<SyncData.DeployAction>();

        string unitClassName;
        int minX, minY, maxY;

        SyncData.DeployAction da;

        int at = 0;
        // Half-width of the border square, taken from MapOffset: an offset of -43 gives minX =
        // -(43-3)/2 = -20 and maxY = 20.
        minX = -(Mathf.Abs(MapView.MapOffset) - 3) / 2;
        maxY = -minX;

        int lastInterval = 0;
        List<Int2> points = new List<Int2>();
        Int2 pointInt2;
        foreach (DeployUnitsParametersTesting deployParams in parameters)
        {
            for (int i = deployParams.MinUnitLevel; i <= deployParams.MaxUnitLevel; i++)
            {
                // The level is zero-padded to two digits only when MaxUnitLevel is 10 or more.
                // Prefix u with levels 1..12 gives u01..u09 and u10..u12, while levels 1..5 give
                // u1..u5.
                unitClassName = deployParams.UnitClassNamePref + ((deployParams.MaxUnitLevel < 10 || i >= 10) ? i.ToString() : "0" + i);

                dearULT.Clear();
                points.Clear();

                for (int num = 1; num <= 4; num++)
                {

                    switch (num)
                    {
                        case 1:
                            //linear ascending  points
                            for (int y = minX; y <= maxY; y += deployParams.DeployXYInterval)
                            {
                                // points holds the cells used for this level, and a cell found
                                // there is skipped, so a corner reached from two sides gets one
                                // deploy as long as Int2 compares by value.
                                pointInt2 = new Int2(maxY, y, true);
                                if (points.Contains(pointInt2))
                                    continue;

                                da = new SyncData.DeployAction();
                                da.Add("at", at);
                                da.Add("x", maxY);
                                da.Add("y", y);
                                dearULT.Add(da);
                                points.Add(pointInt2);
                                at += deployParams.DeployInterval;
                            }
                            break;
                        case 2:
                            //linear descending  points
                            for (int x = maxY; x >= minX; x -= deployParams.DeployXYInterval)
                            {
                                pointInt2 = new Int2(x, maxY, true);
                                if (points.Contains(pointInt2))
                                    continue;

                                da = new SyncData.DeployAction();
                                da.Add("at", at);
                                da.Add("x", x);
                                da.Add("y", maxY);
                                dearULT.Add(da);
                                points.Add(pointInt2);
                                at += deployParams.DeployInterval;
                            }
                            break;
                        case 3:
                            //linear descending  points
                            for (int y = maxY; y >= minX; y -= deployParams.DeployXYInterval)
                            {
                                pointInt2 = new Int2(minX, y, true);
                                if (points.Contains(pointInt2))
                                    continue;

                                da = new SyncData.DeployAction();
                                da.Add("at", at);
                                da.Add("x", minX);
                                da.Add("y", y);
                                dearULT.Add(da);
                                points.Add(pointInt2);
                                at += deployParams.DeployInterval;
                            }
                            break;
                        case 4:
                            //linear ascending  points
                            for (int x = minX; x <= maxY; x += deployParams.DeployXYInterval)
                            {
                                pointInt2 = new Int2(x, minX, true);
                                if (points.Contains(pointInt2))
                                    continue;

                                da = new SyncData.DeployAction();
                                da.Add("at", at);
                                da.Add("x", x);
                                da.Add("y", minX);
                                dearULT.Add(da);
                                points.Add(pointInt2);
                                at += deployParams.DeployInterval;
                            }
                            break;
                    }
                }

                // When the same class name comes from two parameter sets, the new points are
                // appended to its array instead of replacing it.
                if (result.ContainsKey(unitClassName))
                {
                    List<SyncData.DeployAction> list = new List<SyncData.DeployAction>();
                    list.AddRange(result[unitClassName]);
                    list.AddRange(dearULT);
                    result[unitClassName] = list.ToArray();
                }
                else
                {
                    result.Add(unitClassName, dearULT.ToArray());
                }


                // Undoes the DeployInterval added after the last point and adds the level gap
                // instead. With DeployInterval 5 and a gap of 100, a last deploy at 200 leaves at
                // = 300.
                at -= deployParams.DeployInterval;
                at += deployParams.IntervalBetweenDifferentLevelsUnitsDeploy;

                lastInterval = deployParams.IntervalBetweenDifferentLevelsUnitsDeploy;
            }
            // The same swap between parameter sets: the last level gap is replaced by
            // IntervalBetweenDifferentClassesUnitsDeploy.
            at -= lastInterval;
            at += IntervalBetweenDifferentClassesUnitsDeploy;
        }
        return result;
    }

    #endregion

}
