/*
 * Runs a spaceport storage building on the builder map. It keeps two pooled harvester units: one
 * in the city view and one on the global map, whose prefab code is the harvester code plus
 * "asteroid". While harvesting is allowed, HarvestRoutine picks the captured asteroid of the same
 * resource with the oldest collected_at and may build a fly path to it. It then starts
 * FlightRoutine, which moves the global-map copy through five stages timed as fractions of the
 * harvest period, and finally waits an unloading delay and sends a collect action. The routines
 * share _currentTargetAsteroid, m_flyPath, _activeHarvestRoutineTime and the job fields.
 * SetReadyToHarvest must be called before any harvest starts, and each cycle that ends without
 * being killed schedules the next one through CheckHarvest.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public class SpaceportStorageBuilderMapObject : BuilderMapObject, IResourceBubble
{
    /// <summary>
    /// Milliseconds: HarvestRoutine adds this to SyncQueue serverTime, which the millisecond
    /// helpers treat as milliseconds, so the wait is three seconds.
    /// </summary>
    private const int UNLOADING_TIME = 3000; // то как долго офп спавна стоит перед кораблем и выгружает ресурсы

    /// <summary>
    /// A distance along the fly path; GetPathFlyPosAndDirection divides it by the path length to
    /// get the path fraction between its two direction samples.
    /// </summary>
    private const float HARVESTER_LENGHT = 0.6f; // размер харвестера на глобальной карте

    /// <summary>
    /// Path length divided by this gives the one-way flight in seconds; for example, a path of 10
    /// takes 20 s.
    /// </summary>
    private const float HARVESTER_GM_PATH_FLY_SPEED = 0.5f; // скорость полета на глобальной карте

    /// <summary>
    /// Used both for the approach to the collect point and for the turn back, so it counts twice in
    /// the flight timeline.
    /// </summary>
    private const float HARVESTER_GM_PREPARE_TO_COLLECT_TIME = 4f; // время поворота и подготовки к сбору ресурсов (в секундах)

    /// <summary>
    /// Built in HarvestRoutine and released by ClearPath; it stays null when path building is off,
    /// and the path stages then skip positioning.
    /// </summary>
    GlobalMapFlyPath m_flyPath = null;

    /// <summary>
    /// Set from the preview argument in InstantiateMapObject; it and the base _preview flag must
    /// both be false for a harvester to spawn or a harvest to start.
    /// </summary>
    private bool _previewFlag = false;
    /// <summary>
    /// City-view harvester instance taken from ObjectsPool; m_harvesterController is its controller
    /// and is set and cleared together with it.
    /// </summary>
    private GameObject _harvester;
    private HarvesterViewController m_harvesterController;
    /// <summary>
    /// Global-map copy of the harvester, parented under the global map root and shown only while a
    /// flight runs.
    /// </summary>
    private GameObject _harvesterGlobalMap;
    /// <summary>
    /// Lazy cache behind HarvesterAsteroids; ResetAsteroids sets it to null so the next read
    /// rebuilds it from the city map.
    /// </summary>
    private List<Asteroid> _harvesterAsteroids;
    private Job _flightJob;
    private Job _unloadingJob;

    /// <summary>
    /// Layer the harvester had before OnLiftUp, saved so OnLiftDown can put it back.
    /// </summary>
    private int _harvesterDefaultLayer;

    /// <summary>
    /// True between OnLiftUp and OnLiftDown; while set, ropes stay off and a harvester entering the
    /// DOWN phase is forced to idle.
    /// </summary>
    private bool _liftedUp;

    private const string ASTEROID_MODE_PREFAB_NAME_POSTFIX = "asteroid";

    /// <summary>
    /// Pool code of the current harvester; both release methods return their instances under this
    /// code, so it must not change before they run.
    /// </summary>
    private string _lastHarvesterCode = string.Empty;

    /// <summary>
    /// Only the first run of the session with checkFirstRun set keeps the server's remaining time
    /// instead of starting a full new period.
    /// </summary>
    private bool _firstHarvestThisSession = true;
    /// <summary>
    /// Cached seconds from the HarvestPeriod property; 0 means it has not been read yet.
    /// </summary>
    private int _harvestPeriod;


    private Job _harvestJob;

    /// <summary>
    /// Absolute server time in seconds at which the running harvest cycle ends; read instead of
    /// last_harvest_at while _harvestJob is running.
    /// </summary>
    private int _activeHarvestRoutineTime;

    /// <summary>
    /// Chosen at the start of each harvest routine and cleared by HarvestJobCompletedHandler;
    /// FlightRoutine and the hint bubble read it.
    /// </summary>
    private MapObject _currentTargetAsteroid;
    /// <summary>
    /// BeginHarvest returns at once until SetReadyToHarvest has set this.
    /// </summary>
    private bool _readyToHarvest = false;
    //flag to prevent harvest data from incapsulating into the asteroids creation

    private enum HarvesterState
    {
        none,
        unloading,
        flight
    };
    /// <summary>
    /// FlightRoutine sets this to flight when it starts.
    /// </summary>
    private HarvesterState _harvesterState = HarvesterState.none;


    /// <summary>
    /// Stages of FlightRoutine in timeline order; NONE is the starting value, so the first frame of
    /// any stage always runs that stage's setup.
    /// </summary>
    private enum FLY_STAGE : int
    {
        NONE,
        FLY_TO_ASTEROID,
        FLY_TO_COLLECT,
        COLLECT,
        FLY_FROM_COLLECT,
        FLY_FROM_ASTEROID
    }

    #region Public interface

    /// <summary>
    /// Drops the asteroid cache first, so the checks below run against a freshly built list. The
    /// harvest is then restarted only when the asteroid is in that list, is captured by pirates, is
    /// the current target, and a harvest job is running.
    /// </summary>
    public void RestartFlightIfPiratesCaptured(Asteroid asteroid)
    {
        ResetAsteroids();

        if (asteroid == null)
        {
            return;
        }

        if (!HarvesterAsteroids.Contains(asteroid))
        {
            return;
        }

        if (asteroid.CapturedByPirates() == false)
        {
            return;
        }

        if (JobHelper.is_running(_harvestJob) == false)
        {
            return;
        }

        if (asteroid != _currentTargetAsteroid)
        {
            return;
        }

        // For example, with a period of 600 s, 400 s left is more than 300, so the cycle restarts;
        // with 200 s left the current cycle is allowed to finish.
        int halfHarvestTime = (HarvestPeriod / 2);
        if (TimeToNextHarvestIncludingActiveHarvest() > halfHarvestTime)
        {
            // Forcing replaces the running job, and checkFirstRun is false, so the new cycle
            // starts a full period from now.
            CheckHarvest(true, false);
        }
    }

    protected override bool CanHaveCollectAction()
    {
        return true;
    }
    /// <summary>
    /// Nothing can be collected while the store is empty or the object is not in its normal state.
    /// </summary>
    public override bool IsReadyToCollect()
    {
        if (GetCurrentRes() == 0 || !ObjStateIsNormal())
            return false;

        return base.IsReadyToCollect();
    }
    #endregion

    /// <summary>
    /// Returns both pooled harvesters and then kills the flight, unloading and harvest jobs.
    /// </summary>
    public void ReleaseHarvestersAndKillAllJobs()
    {
        ReleaseHarvester();
        ReleaseHarvesterAsteroidMode();
        KillAllSpaceportJobs();
    }
    #region Collector

    /// <summary>
    /// Fill is an integer percentage; for example, 45 of 200 gives 4500 / 200 = 22. A limit of 0
    /// leaves it at 0 instead of dividing by zero.
    /// </summary>
    public override void UpdateCollectorPrefab()
    {
        int limit = GetLimit();
        int fill = 0;
        if (limit > 0)
            fill = GetCurrentRes() * 100 / limit;

        SetFill(fill);
    }

    public override MapObjectType GetObjectType()
    {
        return MapObjectType.Resource;
    }

    /// <summary>
    /// The collect bubble may appear as soon as one unit is stored.
    /// </summary>
    protected override int GetMinCollectResourceToShowBubble()
    {
        return 1;
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Jobs are killed first so no coroutine keeps working on data that base.Clear resets.
    /// </summary>
    public override void Clear()
    {
        KillAllSpaceportJobs();
        base.Clear();
    }

    /// <summary>
    /// Harvesters go back to the pool before the base releases the building's own object.
    /// </summary>
    public override void ReleaseGameObject(bool immediate = true)
    {
        ReleaseHarvesterObject();
        base.ReleaseGameObject(immediate);
    }

    /// <summary>
    /// Records preview mode for AfterInstantiate and the harvest checks.
    /// </summary>
    public override void InstantiateMapObject(bool buildingProcessPrefab = false, bool preview = false)
    {
        _previewFlag = preview;
        base.InstantiateMapObject(buildingProcessPrefab, preview);
    }

    /// <summary>
    /// Preview instances get no harvester and no ropes.
    /// </summary>
    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();
        if (_previewFlag == false && _preview == false)
        {
            InstantiateHarvester();
            EnableAirShipRopes();
        }
    }

    /// <summary>
    /// Ropes stay disabled while the building is lifted up.
    /// </summary>
    private void EnableAirShipRopes()
    {
        if (_liftedUp)
        {
            return;
        }

        SetAirShipRope(true);
    }

    private void DisableAirShipRopes()
    {
        SetAirShipRope(false);
    }

    /// <summary>
    /// Does nothing when there is no game object or no ropes component on it.
    /// </summary>
    private void SetAirShipRope(bool enable)
    {
        if (GameObject != null)
        {
            SpaceportStorageRopesSetter ropes = GameObject.GetComponent<SpaceportStorageRopesSetter>();
            if (ropes != null)
            {
                ropes.SetAirShipRope(enable);
            }
        }
    }


    /// <summary>
    /// Returns any pooled harvesters, then requests a new city-view harvester and a new global-map
    /// harvester for the code in Properties["HarvesterCode"], and remembers that code.
    /// </summary>
    void InstantiateHarvester()
    {
        ReleaseHarvesterObject();

        string currentHarvesterCode = DictionaryUtils.GetValueOrDefault<string, object>(Properties, "HarvesterCode", string.Empty).ToString();

        if (_harvester != null && currentHarvesterCode == _lastHarvesterCode)
        {
            return;
        }

        // Spawn point is the building's fixed position with the height set to 0.56.
        Vector3 startPosition = GetFixedPosition(Position, Width, Height);
        startPosition.y = 0.56f;
        Quaternion rotation = Quaternion.identity;

        bool isTakeSetInfoFromPreviousHarvester = _harvester != null;
        bool isNeedSetupHarvesterStartState = isTakeSetInfoFromPreviousHarvester && m_harvesterController != null;

        HarvesterViewController.StateData startHarvesterState = HarvesterViewController.StateData.GetDefaultState();
        Queue<HarvesterViewController.StateData> startedHarvesterQueue = null;
        if (isTakeSetInfoFromPreviousHarvester)
        {
            startPosition = GetFixedPosition(Position, Width, Height);
            rotation = Quaternion.identity;

            if (isNeedSetupHarvesterStartState)
            {
                startHarvesterState = m_harvesterController.CurrentState;
                startedHarvesterQueue = new Queue<HarvesterViewController.StateData>(m_harvesterController.Queue);
            }
            
            ReleaseHarvester();
        }
        
        // The pooled city harvester is requested by prefab code with the "1" argument that
        // ReleaseHarvester also passes.
        _harvester = ObjectsPool.instance.request_obj_instance(currentHarvesterCode,
                                                               "1",
                                                               startPosition,
                                                               rotation,
                                                               ObjectPrefabType.Unit);


        if( _harvester != null )
        {
            m_harvesterController = _harvester.GetComponent<HarvesterViewController>();
            if( m_harvesterController != null )
            {
                if (isNeedSetupHarvesterStartState)
                {
                    m_harvesterController.UpdateQueueAndState(startHarvesterState, startedHarvesterQueue);
                }
                // The harvester is told where the spaceport sits so its own animation can return
                // there.
                m_harvesterController.UpdateSpaceportDestination(GetFixedPosition(Position, Width, Height));
                // Paired with the unsubscribe in ReleaseHarvester, so a pooled instance never
                // reports to a building that has released it.
                m_harvesterController.stateChanged += HarvesterStateChanged;
            }
        }
        

        // Must run before _lastHarvesterCode is updated below, because the release key is built
        // from that field.
        ReleaseHarvesterAsteroidMode();
        // For a harvester code X, the global-map prefab code is "Xasteroid".
        string harvesterGlobalMapCode = string.Format("{0}{1}", currentHarvesterCode, ASTEROID_MODE_PREFAB_NAME_POSTFIX);
        _harvesterGlobalMap = ObjectsPool.instance.request_obj_instance(harvesterGlobalMapCode, 
                                                                        "1", 
                                                                        startPosition, 
                                                                        rotation, 
                                                                        ObjectPrefabType.Unit);

        if (_harvesterGlobalMap != null)
        {
            // The global-map copy lives under the global map objects root with its local transform
            // reset.
            TransformHelper.LinkAndResetTransform(SceneRenderMgr.instance.GlobalMapObjectsRootTransform(), _harvesterGlobalMap.transform);

            bool activeState = false;

            // It is shown only if a flight job is already running, so rebuilding during a flight
            // keeps it visible.
            if (_flightJob != null && _flightJob.running == true)
            {
                activeState = true;
            }
            _harvesterGlobalMap.SetActive(activeState);

            HarvesterViewController harvesterGlobalMapController = _harvesterGlobalMap.GetComponent<HarvesterViewController>();
            if (harvesterGlobalMapController != null)
            {
                harvesterGlobalMapController.SetIdleStateGlobalMap();
            }
        }

        // Stored last so later releases use the same codes as these requests.
        _lastHarvesterCode = currentHarvesterCode;
    }

    /// <summary>
    /// Only the city-view harvester is prepared for shadow rendering.
    /// </summary>
    internal void CheckShadows()
    {
        if (m_harvesterController != null)
        {
            m_harvesterController.SetupObjectForShadowRendering();
        }
    }
    #endregion

    #region Harvesting

    /// <summary>
    /// A harvest starts only when CanHarvest holds and the object is not a preview; BeginHarvest
    /// applies further gates.
    /// </summary>
    public void CheckHarvest (bool forceHarvest, bool checkFirstRun)
    {
        if ( CanHarvest() && _previewFlag == false && _preview == false)
        {
            BeginHarvest(forceHarvest, checkFirstRun);
        }
    }

    #endregion

    #region Asteroid collecting

    /// <summary>
    /// Each cached asteroid refreshes its own bubble; nothing happens when the list is null or
    /// empty.
    /// </summary>
    public void UpdateAsteroidsBubbles()
    {
        if (HasAsteroids() == false)
            return;

        for(int i = 0; i < HarvesterAsteroids.Count; i++)
        {
            HarvesterAsteroids[i].UpdateAsteroidBubble();
        }
    }

    #endregion

    #region State changers

    /// <summary>
    /// A state change re-checks harvesting with checkFirstRun set, so the first run may keep the
    /// server's remaining time.
    /// </summary>
    public override void OnStateChanged()
    {
        CheckHarvest(false, true);

        base.OnStateChanged();
    }

    #endregion

    #region Release

    /// <summary>
    /// Returns both harvester instances to the pool.
    /// </summary>
    private void ReleaseHarvesterObject()
    {
        ReleaseHarvester();
        ReleaseHarvesterAsteroidMode();
    }

    /// <summary>
    /// The release key is rebuilt from _lastHarvesterCode plus the same postfix used when
    /// requesting.
    /// </summary>
    private void ReleaseHarvesterAsteroidMode()
    {
        if (_harvesterGlobalMap != null)
        {
            string harvesterGlobalMapCode = string.Format("{0}{1}", _lastHarvesterCode, ASTEROID_MODE_PREFAB_NAME_POSTFIX);
            ObjectsPool.instance.disable_obj(_harvesterGlobalMap, harvesterGlobalMapCode, "1", ObjectPrefabType.Unit, false);
            _harvesterGlobalMap = null;
        }
    }

    /// <summary>
    /// Unsubscribes and resets the controller's queue and state before pooling, so a reused
    /// instance starts clean.
    /// </summary>
    private void ReleaseHarvester()
    {
        if (_harvester != null)
        {
            if (m_harvesterController != null)
            {
                m_harvesterController.stateChanged -= HarvesterStateChanged;
                m_harvesterController.ResetQueueAndState();
            }

            ObjectsPool.instance.disable_obj(_harvester, _lastHarvesterCode, "1", ObjectPrefabType.Unit, false);
            _harvester = null;
            m_harvesterController = null;
        }
    }

    #endregion

    #region Getters

    /// <summary>
    /// Storage limit read from the model's "map" data under this object's id.
    /// </summary>
    public int GetLimit()
    {
        return LibModel.get.GetOurOrVisitValue("map", ObjectId.ToString(), "limit");
    }

    /// <summary>
    /// Amount currently stored, from the same "map" entry.
    /// </summary>
    public int GetCurrentRes ()
    {
        return LibModel.get.GetOurOrVisitValue("map", ObjectId.ToString(), "current_res");
    }

    /// <summary>
    /// Server time in seconds of the last harvest; TimeToNextHarvest adds HarvestPeriod to it.
    /// </summary>
    public int GetLastHarvestAt()
    {
        return LibModel.get.GetOurOrVisitValue("map", ObjectId.ToString(), "last_harvest_at");
    }

    #endregion

    #region Asteroids

    /// <summary>
    /// Builds the cache only when the App exists, BuilderOrVisit holds and CityMapView is set. It
    /// keeps captured asteroids whose "Resource" property equals this building's. It returns null
    /// when those conditions fail, the resource is empty or the map has no asteroids, and an empty
    /// list when asteroids exist but none match.
    /// </summary>
    public List<Asteroid> HarvesterAsteroids
    {
        get
        {
            if (_harvesterAsteroids == null)
            {
                if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BuilderOrVisit() && MonoSingleton<App>.get.CityMapView != null)
                {
                    string resource = DictionaryUtils.GetValueOrDefault<string, object>(Properties, "Resource", string.Empty).ToString();
                    if (string.IsNullOrEmpty(resource) == false)
                    {
                        for (int i = 0; i < MonoSingleton<App>.get.CityMapView.Asteroids.Count; i++)
                        {
                            // The list is created inside the loop, so a map with zero asteroids
                            // leaves the cache null and the scan runs again on the next read.
                            if (_harvesterAsteroids == null)
                            {
                                _harvesterAsteroids = new List<Asteroid>();
                            }

                            Asteroid asteroid = MonoSingleton<App>.get.CityMapView.Asteroids[i] as Asteroid;
                            if (asteroid == null || asteroid.IsAsteroidCaptured() == false)
                            {
                                continue;
                            }

                            string asteroidResource = DictionaryUtils.GetValueOrDefault<string, object>(asteroid.Properties, "Resource", string.Empty).ToString();
                            if (resource != asteroidResource)
                            {
                                continue;
                            }
                            _harvesterAsteroids.Add(asteroid);
                        }
                    }
                }
            }

            return _harvesterAsteroids;
        }
    }

    /// <summary>
    /// Returns the asteroid with the smallest collected_at from our world data. Ties keep the
    /// earlier one because the test is strict; for example, 500, 300 and 300 select the second. The
    /// result is null when every value equals int.MaxValue or there are no asteroids.
    /// </summary>
    public MapObject GetAsteroidWithMinCollectedAt()
    {
        if (HasAsteroids() == false)
            return null;

        int lastCollectedAt = int.MaxValue;
        MapObject targetMapObjectAsteroid = null;
        for (int i = 0; i < HarvesterAsteroids.Count; i++)
        {
            Asteroid asteroid = HarvesterAsteroids[i];
            int colledtedAtTime = LibModel.get.GetFromOurWorldNoDry("map", asteroid.ObjectId.ToString(), "collected_at");

            if (lastCollectedAt > colledtedAtTime) 
            {
                lastCollectedAt = colledtedAtTime;
                targetMapObjectAsteroid = asteroid;
            }
        }

        return targetMapObjectAsteroid;
    }

    /// <summary>
    /// Null when no target exists; otherwise the target's game object, which may itself be null.
    /// </summary>
    public GameObject GetTargetAsteroidObject()
    {
        MapObject target = GetAsteroidWithMinCollectedAt();
        if (target == null)
        {
            return null;
        }

        return target.GameObject;
    }

    /// <summary>
    /// Reading the property may trigger the lazy build; null and empty both count as having no
    /// asteroids.
    /// </summary>
    public bool HasAsteroids()
    {
        var asteroids = HarvesterAsteroids;

        return (asteroids != null && asteroids.Count > 0);
    }

    /// <summary>
    /// The next read of HarvesterAsteroids rebuilds the list from the current map.
    /// </summary>
    public void ResetAsteroids()
    {
        if (_harvesterAsteroids != null)
        {
            _harvesterAsteroids.Clear();
            _harvesterAsteroids = null;
        }
    }

    /// <summary>
    /// After the base resets its collect state, harvesting is checked again without forcing.
    /// </summary>
    public override void ResetCollectChecked()
    {
        base.ResetCollectChecked();
        CheckHarvest(false, false);
    }
    #endregion

    /// <summary>
    /// A limit of 0 with nothing stored also counts as full.
    /// </summary>
    public bool HarvesterIsFull()
    {
        return GetCurrentRes() >= GetLimit();
    }

    /// <summary>
    /// Harvesting needs a non-zero limit, free space, a normal real state and at least one matching
    /// captured asteroid.
    /// </summary>
    public bool CanHarvest()
    {
        int limit = GetLimit();
        if ( limit == 0 || GetCurrentRes() >= limit || !RealStateIsNormal() || !HasAsteroids() )
            return false;

        return true;
    }

    /// <summary>
    /// Killing the flight also hides the global-map harvester so it does not freeze mid-path.
    /// </summary>
    private void KillFlightJob()
    {
        JobHelper.kill_job(_flightJob);
        _flightJob = null;

        DisableHarvesterGlobalMap();
    }

    private void DisableHarvesterGlobalMap()
    {
        if (_harvesterGlobalMap != null)
        {
            _harvesterGlobalMap.SetActive(false);
        }
    }

    private void EnableHarvesterAsteroidMode()
    {
        if (_harvesterGlobalMap != null)
        {
            _harvesterGlobalMap.SetActive(true);
        }
    }


    private void KillUnloadingJob()
    {
        JobHelper.kill_job(_unloadingJob);
        _unloadingJob = null;
    }

    private void KillAllSpaceportJobs()
    {
        KillFlightJob();
        KillUnloadingJob();
        KillHarvestJob();
    }

    /// <summary>
    /// Any previous flight is killed first, so a single routine drives the global-map harvester.
    /// </summary>
    private void BeginFlightJob()
    {
        KillFlightJob();
        _flightJob = new Job(FlightRoutine());
        EnableHarvesterAsteroidMode();
    }
    /// <summary>
    /// Seconds until the next harvest, negative when overdue; for example, last 1000 plus period
    /// 600 at server second 1500 gives 100.
    /// </summary>
    private int TimeToNextHarvest()
    {
        int harvestTime = GetLastHarvestAt() + HarvestPeriod;
        return harvestTime - MonoSingleton<SyncQueue>.get.serverTimeSec;
    }

    /// <summary>
    /// While a harvest job runs, the end time it fixed is used, because UpdateHarvestTime may
    /// change last_harvest_at during the cycle.
    /// </summary>
    private int TimeToNextHarvestIncludingActiveHarvest()
    {
        int nextHarvestTime = TimeToNextHarvest();

        if (JobHelper.is_running(_harvestJob) == false)
        {
            return nextHarvestTime;
        }
        return _activeHarvestRoutineTime - MonoSingleton<SyncQueue>.get.serverTimeSec;
    }

    /// <summary>
    /// The 1000L factor makes the math long, so a seconds timestamp times 1000 cannot overflow int;
    /// for example, 1600 s minus 1,550,000 ms gives 50,000 ms.
    /// </summary>
    private long TimeToNextHarvestMS()
    {
        int harvestTime = GetLastHarvestAt() + HarvestPeriod;
        return harvestTime * 1000L - MonoSingleton<SyncQueue>.get.serverTime;
    }

    private long TimeToNextHarvestIncludingActiveHarvestMS()
    {
        long nextHarvestTime = TimeToNextHarvestMS();

        if (JobHelper.is_running(_harvestJob) == false)
        {
            return nextHarvestTime;
        }
        return _activeHarvestRoutineTime * 1000L - MonoSingleton<SyncQueue>.get.serverTime;
    }

    #region Direction setup

    /// <summary>
    /// Direction from our asteroid to the target. Without the App, map or our asteroid it falls
    /// back to the target's own direction from the origin, and without our asteroid's object it
    /// uses that asteroid's instantiate position.
    /// </summary>
    private Vector3 GetTargetAsteroidDirection(Vector3 targetPosition)
    {
        if (MonoSingleton<App>.isInstantinated == false ||
            MonoSingleton<App>.get.CityMapView == null ||
            MonoSingleton<App>.get.CityMapView.OurAsteroid == null)
        {
            return Vector3.Normalize(targetPosition);
        }

        if (MonoSingleton<App>.get.CityMapView.OurAsteroid.GameObject == null)
        {
            return Vector3.Normalize(targetPosition - MonoSingleton<App>.get.CityMapView.OurAsteroid.GetInstantiatePosition());
        }

        return Vector3.Normalize(targetPosition - MonoSingleton<App>.get.CityMapView.OurAsteroid.GameObject.transform.position);
    }

    #endregion

    #region Controller state changed handlers

    /// <summary>
    /// Only events while a city harvester is held matter. Entering UP turns the ropes on unless the
    /// building is lifted, and entering DOWN while lifted forces the harvester to idle.
    /// </summary>
    private void HarvesterStateChanged(HarvesterViewController.StateData previousState, HarvesterViewController.StateData newState)
    {
        if (m_harvesterController == null)
        {
            return;
        }

        if (newState.Phase == HarvesterViewController.HARVESTER_ANIMATION_PHASE_ENUM.UP)
        {
            EnableAirShipRopes();
        }

        if (newState.Phase == HarvesterViewController.HARVESTER_ANIMATION_PHASE_ENUM.DOWN && _liftedUp)
        {
            m_harvesterController.SetIdleState();
        }
    }

    #endregion

    #region Z-order

    /// <summary>
    /// The current layer is saved even when the switch is skipped, because the harvester moves to
    /// the NoZOrder layer only while its harvest state is BASE.
    /// </summary>
    private void SetHarvesterNoZOrderLayer()
    {
        if (_harvester == null)
        {
            return;
        }

        _harvesterDefaultLayer = _harvester.layer;

        if (m_harvesterController != null)
        {
            if (m_harvesterController.CurrentState.Harvest != HarvesterViewController.HARVEST_STATE_ENUM.BASE)
            {
                return;
            }
        }

        ObjectLayer.SetLayerForObject(_harvester, LayerMask.NameToLayer("NoZOrder"));
    }

    /// <summary>
    /// Puts back the layer saved by the last SetHarvesterNoZOrderLayer call.
    /// </summary>
    private void RestoreHarvesterLayer()
    {
        if (_harvester == null)
        {
            return;
        }

        ObjectLayer.SetLayerForObject(_harvester, _harvesterDefaultLayer);
    }

    #endregion

    /// <summary>
    /// The harvester layer is switched before _liftedUp is set and before the base lift, then the
    /// harvester is idled and the ropes are hidden.
    /// </summary>
    protected override void OnLiftUp()
    {
        SetHarvesterNoZOrderLayer();

        _liftedUp = true;
        
        base.OnLiftUp();

        SetHarvesterIdleIfNeeded();

        DisableAirShipRopes();
    }

    /// <summary>
    /// After the base lift down, the harvester gets the building's recomputed fixed position as its
    /// new destination.
    /// </summary>
    protected override void OnLiftDown()
    {
        RestoreHarvesterLayer();
        _liftedUp = false;
        base.OnLiftDown();

        if( m_harvesterController != null )
        {
            m_harvesterController.ChangeSpaceportDestination(GetFixedPosition(Position, Width, Height));
        }
    }

    /// <summary>
    /// Lifting up in the Builder app state uses a fixed speed of 4; all other cases use the base
    /// speed.
    /// </summary>
    protected override float GetMovingSpeed(bool up)
    {
        if( up == true )
        {
            if( MonoSingleton<App>.isInstantinated == true )
            {
                if( MonoSingleton<App>.get.AppState == AppState.Builder )
                {
                    return 4f;
                }
            }
        }

        return base.GetMovingSpeed(up);
    }

    /// <summary>
    /// Delegates to the controller, which decides whether idling is needed.
    /// </summary>
    private void SetHarvesterIdleIfNeeded()
    {
        if( m_harvesterController == null )
        {
            return;
        }

        m_harvesterController.SetIdleStateIfNeeded();
    }

    #region Harvest & flight routines

    /// <summary>
    /// Animates one harvest cycle on the global map. Every frame, progress is the elapsed fraction
    /// of the period, taken from server time, and is mapped to five stages: fly out, approach,
    /// collect, turn back and fly home. After that it waits until the city harvester has landed.
    /// </summary>
    IEnumerator FlightRoutine()
    {
        DisableAirShipRopes();
        _harvesterState = HarvesterState.flight;

        EnableHarvesterAsteroidMode();

        // Ends at once when the cycle is already over or the target has no game object.
        int timeToNextHarvest = TimeToNextHarvestIncludingActiveHarvest();

        if (timeToNextHarvest <= 0 || _currentTargetAsteroid == null || _currentTargetAsteroid.GameObject == null)
        {
            yield break;
        }

        float harvestPeriod = HarvestPeriod;

        // For example, a period of 600 s with 450 s left gives a progress of 0.25, from which the
        // controller resumes its animation.
        float harvestProgress = (harvestPeriod - timeToNextHarvest) / harvestPeriod;

        if (m_harvesterController != null)
        {
            // The controller gets the absolute end time in milliseconds and the direction from our
            // asteroid to the target.
            m_harvesterController.Harvest(MonoSingleton<SyncQueue>.get.serverTime + timeToNextHarvest * 1000L, 
                                          GetTargetAsteroidDirection(_currentTargetAsteroid.GameObject.transform.position),
                                          harvestProgress);
        }

        float relativePathOneWayFlyTimeLenght = 0f;
        if (m_flyPath != null)
        {
            // For example, a path length of 10 at speed 0.5 takes 20 s, which is 0.0333 of a 600 s
            // period.
            float flyPathTime = (m_flyPath.PathLenght / HARVESTER_GM_PATH_FLY_SPEED);
            relativePathOneWayFlyTimeLenght = (flyPathTime / harvestPeriod);
        }
        
        float relativePrepareToCollectTimeLenght = (HARVESTER_GM_PREPARE_TO_COLLECT_TIME / harvestPeriod);

        // The timeline is fly, prepare, collect, prepare back and fly back, so the fly and prepare
        // parts each appear twice.
        float totalFlyTime = (relativePathOneWayFlyTimeLenght + relativePrepareToCollectTimeLenght) * 2.0f;
        float relativeCollectTimeLenght;
        // When the travel parts alone fill the period, collecting is fixed at 10% and the rest is
        // scaled into 90%. For example, with a period of 60 and a path of 20: fly is 0.667,
        // prepare is 0.067, and the total 1.467 gives a multiplier of 0.614. Fly becomes 0.409 and
        // prepare 0.041, which sum to 0.9 twice over.
        if (totalFlyTime >= 1)
        {
            relativeCollectTimeLenght = 0.1f;

            float fixedTotalFlyTime = (1 - relativeCollectTimeLenght);
            float timeMultiplier = fixedTotalFlyTime / totalFlyTime;

            relativePathOneWayFlyTimeLenght *= timeMultiplier;
            relativePrepareToCollectTimeLenght *= timeMultiplier;
        }
        else
        {
            // Otherwise collecting takes what remains; for example, fly 0.0333 and prepare 0.0067
            // leave 1 - 0.08 = 0.92.
            relativeCollectTimeLenght = 1.0f - (relativePathOneWayFlyTimeLenght + relativePrepareToCollectTimeLenght) * 2.0f;
        }

        // Cumulative stage ends; the fly-back stage then runs from prepareToFlyBackEndTime to 1.
        float flyToEndTime = relativePathOneWayFlyTimeLenght;
        float prepareToCollectEndTime = flyToEndTime + relativePrepareToCollectTimeLenght;
        float collectTimeEnd = prepareToCollectEndTime + relativeCollectTimeLenght;
        float prepareToFlyBackEndTime = collectTimeEnd + relativePrepareToCollectTimeLenght;

        FLY_STAGE currentFlyStage = FLY_STAGE.NONE;

        Vector3 targetAsteroidResourcePlacePosition = Vector3.zero;
        Quaternion targetAsteroidResourcePlaceRotation = Quaternion.identity;

        Vector3 pathEndWorldPos = Vector2.zero;
        Quaternion pathEndWorldRotation = Quaternion.identity;

        AsteroidViewController controller = null;

        if (_currentTargetAsteroid != null)
        {
            controller = _currentTargetAsteroid.EffectsController as AsteroidViewController;

            if (controller != null)
            {
                Transform asteroidTransform = controller.transform;
                // The collect point is the asteroid position plus the controller's building-place
                // and harvester-place offsets, with the asteroid's rotation.
                targetAsteroidResourcePlacePosition = asteroidTransform.position + controller.BuildingPlace + controller.HarvesterPlace;
                targetAsteroidResourcePlaceRotation = asteroidTransform.rotation;
            }
        }

        bool globalMapFlyAnimationDone = false;
        // Progress is recomputed from the clock each frame, so dropped frames skip ahead instead
        // of slowing the animation.
        while (globalMapFlyAnimationDone == false)
        {
            if (_harvesterGlobalMap != null)
            {
                float harvestPeriodMS = harvestPeriod * 1000.0f;
                float timeToNextHarvestMS = TimeToNextHarvestIncludingActiveHarvestMS();
                float flyValue = ((harvestPeriodMS - timeToNextHarvestMS) / harvestPeriodMS);
                // At the end of the period the global-map copy is hidden and the loop ends.
                if (flyValue >= 1.0f)
                {
                    DisableHarvesterGlobalMap();
                    globalMapFlyAnimationDone = true;
                }
                else
                {
                    float currentAnimationSegmentValue;
                    bool isFlyBack;

                    if (flyValue <= flyToEndTime)
                    {//1. FLY TO ASTEROID
                        // The stage fraction is rescaled to 0..1 for this segment.
                        currentAnimationSegmentValue = flyValue / relativePathOneWayFlyTimeLenght;
                        isFlyBack = false;
                        // Stage setup runs once per entry into a stage; only positioning runs on
                        // every frame.
                        if (currentFlyStage != FLY_STAGE.FLY_TO_ASTEROID)
                        {
                            currentFlyStage = FLY_STAGE.FLY_TO_ASTEROID;
                            SetPhaseToGlobalMapHarvester(currentFlyStage);
                            SetDirectionToPath(true);
                        }

                        SetHarvesterPosAndDirectionOnPath(currentAnimationSegmentValue, isFlyBack);
                    }
                    else if (flyValue <= prepareToCollectEndTime)
                    {//2. PREPARE TO COLLECT. FLY TO TARGET GM POS
                        currentAnimationSegmentValue = (flyValue - flyToEndTime) / relativePrepareToCollectTimeLenght;
                        isFlyBack = false;
                        if (currentFlyStage != FLY_STAGE.FLY_TO_COLLECT)
                        {
                            currentFlyStage = FLY_STAGE.FLY_TO_COLLECT;

                            if (m_flyPath != null)
                            {
                                Vector3 flyDirection;
                                // The approach starts from the path end raised by the asteroid's
                                // up offset, facing along the path.
                                GetPathFlyPosAndDirection(1.0f, out pathEndWorldPos, out flyDirection);

                                if (controller != null)
                                {
                                    pathEndWorldPos.y += controller.HarvesterGMPathUpOffset;
                                }

                                pathEndWorldRotation = Quaternion.FromToRotation(Vector3.forward, flyDirection);
                            }

                            SetPhaseToGlobalMapHarvester(currentFlyStage);
                            SetDirectionToPath(true);
                        }

                        SetHarvesterPosAndDirectionForPrepareCollect(targetAsteroidResourcePlacePosition, 
                                                                     targetAsteroidResourcePlaceRotation, 
                                                                     pathEndWorldPos, 
                                                                     pathEndWorldRotation, 
                                                                     currentAnimationSegmentValue, 
                                                                     isFlyBack);
                    }
                    else if (flyValue <= collectTimeEnd)
                    {//3. COLLECT RESOURCES
                        currentAnimationSegmentValue = (flyValue - prepareToCollectEndTime) / relativeCollectTimeLenght;
                        isFlyBack = false;
                        if (currentFlyStage != FLY_STAGE.COLLECT)
                        {
                            currentFlyStage = FLY_STAGE.COLLECT;
                            SetPhaseToGlobalMapHarvester(currentFlyStage);
                            SetDirectionToPath(true);
                        }

                        // While collecting, the harvester holds at the collect point because the
                        // blend value is fixed at 1.
                        SetHarvesterPosAndDirectionForPrepareCollect(targetAsteroidResourcePlacePosition, 
                                                                     targetAsteroidResourcePlaceRotation, 
                                                                     Vector3.zero, 
                                                                     Quaternion.identity, 
                                                                     1.0f, 
                                                                     isFlyBack);
                    }
                    else if (flyValue <= prepareToFlyBackEndTime)
                    {//4. LIFT UP & TURN BACK
                        // With isFlyBack set, the blend is inverted, so the harvester moves from
                        // the collect point back to the path end.
                        currentAnimationSegmentValue = (flyValue - collectTimeEnd) / relativePrepareToCollectTimeLenght;
                        isFlyBack = true;

                        if (currentFlyStage != FLY_STAGE.FLY_FROM_COLLECT)
                        {
                            currentFlyStage = FLY_STAGE.FLY_FROM_COLLECT;
                            if (m_flyPath != null)
                            {
                                Vector3 flyDirection;
                                GetPathFlyPosAndDirection(1.0f, out pathEndWorldPos, out flyDirection);

                                if (controller != null)
                                {
                                    pathEndWorldPos.y += controller.HarvesterGMPathUpOffset;
                                }

                                // нам нужен поворот назад а не вперед, для этого заменил получение направления на Vector3.back
                                pathEndWorldRotation = Quaternion.FromToRotation(Vector3.back, flyDirection);
                            }

                            SetPhaseToGlobalMapHarvester(currentFlyStage);
                            // The path is reversed for the trip home.
                            SetDirectionToPath(false);
                        }

                        SetHarvesterPosAndDirectionForPrepareCollect(targetAsteroidResourcePlacePosition, 
                                                                     targetAsteroidResourcePlaceRotation, 
                                                                     pathEndWorldPos, 
                                                                     pathEndWorldRotation, 
                                                                     currentAnimationSegmentValue, 
                                                                     isFlyBack);
                    }
                    else
                    {//5. FLY BACK
                        // Path value runs 0..1 here and is inverted inside
                        // SetHarvesterPosAndDirectionOnPath, so the harvester travels from the
                        // asteroid end back toward home.
                        currentAnimationSegmentValue = (flyValue - prepareToFlyBackEndTime) / relativePathOneWayFlyTimeLenght;
                        isFlyBack = true;

                        if (currentFlyStage != FLY_STAGE.FLY_FROM_ASTEROID)
                        {
                            currentFlyStage = FLY_STAGE.FLY_FROM_ASTEROID;
                            SetPhaseToGlobalMapHarvester(currentFlyStage);
                            SetDirectionToPath(false);
                        }

                        SetHarvesterPosAndDirectionOnPath(currentAnimationSegmentValue, isFlyBack);
                    }
                }
            }
            else
            {
                // Without a global-map copy there is nothing to animate, so the loop ends.
                DisableHarvesterGlobalMap();
                globalMapFlyAnimationDone = true;
            }

            yield return null;
        }

        // The flight job ends only once the city harvester reports that it has landed.
        while (m_harvesterController != null && m_harvesterController.Landed() == false)
        {
            yield return null;
        }
    }

    /// <summary>
    /// A missing or zero property leaves the cache at 0, so the dictionary is read again on the
    /// next access.
    /// </summary>
    int HarvestPeriod
    {
        get
        {
            if (_harvestPeriod == 0)
            {
                _harvestPeriod = (int) DictionaryUtils.GetValueOrDefault<string, object>(Properties, "HarvestPeriod", 0);
                return _harvestPeriod;
            }

            return _harvestPeriod;
        }
    }

    #region GLOBAL MAP HARVESTER SETUPS

    /// <summary>
    /// Has no effect when no path was built.
    /// </summary>
    private void SetDirectionToPath(bool in_forward)
    {
        if (m_flyPath != null)
        {
            m_flyPath.SetDirection(in_forward);
        }
    }

    /// <summary>
    /// NONE and COLLECT put the global-map harvester in its base state; every moving stage puts it
    /// in its fly state.
    /// </summary>
    private void SetPhaseToGlobalMapHarvester(FLY_STAGE currentFlyStage)
    {
        if (_harvesterGlobalMap == null)
        {
            return;
        }

        HarvesterViewController harvester = _harvesterGlobalMap.GetComponent<HarvesterViewController>();
        if (harvester == null)
        {
            return;
        }

        switch (currentFlyStage)
        {
            case FLY_STAGE.NONE:
            case FLY_STAGE.COLLECT:
            {
                harvester.SetGlobalMapBaseState();
            }break;
            default:
            {
                harvester.SetGlobalMapFlyState();
            }break;
        }
    }

    /// <summary>
    /// Places the global-map harvester at a path fraction, inverted for the return trip, at the
    /// asteroid controller's up offset height instead of the path height, turned to face along the
    /// path.
    /// </summary>
    private void SetHarvesterPosAndDirectionOnPath(float in_value, bool in_isBack)
    {
        if (m_flyPath == null || _harvesterGlobalMap == null)
        {
            return;
        }

        if (in_isBack)
        {
            in_value = 1.0f - in_value;
        }

        Vector3 pos;
        Vector3 direction;
        GetPathFlyPosAndDirection(in_value, out pos, out direction);

        Transform harvesterTransform = _harvesterGlobalMap.transform;

        AsteroidViewController controller = null;
        if (_currentTargetAsteroid != null)
        {
            controller = _currentTargetAsteroid.EffectsController as AsteroidViewController;
        }

        float upOffset = 0f;
        if (controller != null)
        {
            upOffset = controller.HarvesterGMPathUpOffset;
        }
        
        harvesterTransform.position = new Vector3(pos.x, upOffset, pos.z);

        Quaternion rotation = Quaternion.FromToRotation(in_isBack ? Vector3.back : Vector3.forward, direction);
        rotation.x = 0;
        rotation.z = 0;
        harvesterTransform.rotation = rotation;
    }

    /// <summary>
    /// The direction spans one harvester length. Near the path start it looks ahead, otherwise it
    /// looks behind. For example, with a path length of 6 the span is 0.1: at 0.05 it samples 0.15
    /// ahead, and at 0.5 it samples 0.4 behind. Callers must ensure m_flyPath is not null.
    /// </summary>
    private void GetPathFlyPosAndDirection(float in_value, out Vector3 out_position, out Vector3 out_direction)
    {
        float segmentPathValue = HARVESTER_LENGHT / m_flyPath.PathLenght;
        Vector3 pos = m_flyPath.GetPositionByPathValue(in_value);
        Vector3 direction;
        if (in_value - segmentPathValue < 0)
        {
            Vector3 pathFlyPos01 = m_flyPath.GetPositionByPathValue(in_value + segmentPathValue);
            Vector3 fwdPath = pathFlyPos01 - pos;
            direction = fwdPath.normalized;
        }
        else
        {
            Vector3 pathFlyPos02 = m_flyPath.GetPositionByPathValue(in_value - segmentPathValue);
            direction = (pos - pathFlyPos02).normalized;
        }

        out_position = pos;
        out_direction = direction;
    }

    /// <summary>
    /// Blends position and rotation from the path end to the collect point; the return trip inverts
    /// the value so the motion runs the other way.
    /// </summary>
    private void SetHarvesterPosAndDirectionForPrepareCollect(Vector3 in_targetAsteroidResourcePlacePosition,
                                                              Quaternion in_targetAsteroidResourcePlaceRotation,
                                                              Vector3 in_pathEndPos,
                                                              Quaternion in_harvesterRotationOnPathEndPos,
                                                              float in_value,
                                                              bool in_isBack)
    {
        if(_harvesterGlobalMap == null)
        {
            return;
        }

        if (in_isBack)
        {
            in_value = 1 - in_value;
        }

        Transform harvesterTransform = _harvesterGlobalMap.transform;

        harvesterTransform.position = Vector3.Lerp(in_pathEndPos, in_targetAsteroidResourcePlacePosition, in_value);
        harvesterTransform.rotation = Quaternion.Slerp(in_harvesterRotationOnPathEndPos, in_targetAsteroidResourcePlaceRotation, in_value);
    }
    #endregion

    /// <summary>
    /// Without forcing, a running harvest job is left alone. Otherwise the old job is killed and a
    /// new one is created with false, then started only after the completion handler is attached.
    /// </summary>
    internal void BeginHarvest(bool forceHarvest, bool checkFirstRun)
    {
        if (!_readyToHarvest)
        {
            return;
        }

        if (!forceHarvest && JobHelper.is_running(_harvestJob))
        {
            return;
        }

        // If the old job was running, KillHarvestJob calls the completion handler with killed set,
        // so it does not schedule a new cycle.
        KillHarvestJob();
        _harvestJob = new Job(HarvestRoutine(checkFirstRun), false);
        _harvestJob.jobComplete += HarvestJobCompletedHandler;
        _harvestJob.start();
    }

    /// <summary>
    /// Cleans up one finished cycle: the path, the flight and the target are dropped, the collect
    /// state and fill are refreshed, and the engine sound stops.
    /// </summary>
    private void HarvestJobCompletedHandler(bool killed)
    {
        ClearPath();
        KillFlightJob();
        
        if (_harvestJob != null)
        {
            _harvestJob.jobComplete -= HarvestJobCompletedHandler;
        }

        _currentTargetAsteroid = null;

        // Bumped on every completion, killed or not.
        ++RefreshCollectCounter;
        // ReadyToCollect is refreshed only when the building is not selected.
        if (!Selected)
            ReadyToCollect = IsReadyToCollect();

        UpdateCollectorPrefab();

        // Only a cycle that completed on its own chains into the next through CheckHarvest; killed
        // cycles leave restarting to the caller.
        if (!killed)
        {
            CheckHarvest(false, false);
        }

        string engineSoundName = GetEngineSound();
        if (MasterAudioConstants.SoundExists(engineSoundName))
        {
            DarkTonic.MasterAudio.MasterAudio.StopAllOfSound(engineSoundName);
        }
    }

    /// <summary>
    /// One full harvest cycle: fix the end time, pick the target, maybe build a path, fly until the
    /// end time passes, wait for unloading, then collect.
    /// </summary>
    private IEnumerator HarvestRoutine(bool checkFirstRun)
    {
        zalleZo.Debug(this, "HarvestRoutine -> begin. Id = " + ObjectId + " checkFirstRun = " + checkFirstRun + " _firstHarvestThisSession = " + _firstHarvestThisSession);
        if (!MonoSingleton<App>.isInstantinated || !CanHarvest()) // double check
            yield break;

        // While visiting, the routine stops before any action is sent.
        if (MonoSingleton<App>.get.AppState == AppState.Visit)
        {
            yield break;
        }

        zalleZo.Debug(this, "HarvestRoutine started. Id = " + ObjectId);

        // Example: on the first run with 120 s left on the server, the cycle ends 120 s from now;
        // later runs start a full period from now.
        if ( _firstHarvestThisSession && checkFirstRun )
        {
            _activeHarvestRoutineTime = MonoSingleton<SyncQueue>.get.serverTimeSec + TimeToNextHarvest();
        }
        else
        {
            _activeHarvestRoutineTime = MonoSingleton<SyncQueue>.get.serverTimeSec + HarvestPeriod;
        }

        // catching up right harvest time, when player on "spaceport" building is after server time
        if (!_firstHarvestThisSession || TimeToNextHarvest() <= 0)
        {
            UpdateHarvestTime();
            ClassSingleton<LibProcessor>.get.ProcessRequests(true);

            _activeHarvestRoutineTime = MonoSingleton<SyncQueue>.get.serverTimeSec + TimeToNextHarvest();
        }

        _firstHarvestThisSession = false;

        // The asteroid collected longest ago becomes this cycle's target.
        _currentTargetAsteroid = GetAsteroidWithMinCollectedAt();

        if (MonoSingleton<App>.get.CityMapView != null && _currentTargetAsteroid != null)
        {
            BuilderMapView mapView = MonoSingleton<App>.get.CityMapView;
            MapObject targetAsteroid = _currentTargetAsteroid;
            Asteroid currentAsteroid = mapView.OurAsteroid;

            // A path is built only when path mode is on and the global map manager is initialized;
            // otherwise m_flyPath stays null, as KillHarvestJob cleared it.
            if (GlobalMapViewMgr.PATH_ENABLED && SubsystemMgrBase<GlobalMapViewMgr>.Initialized)
            {
                List<GameObject> asteroids = new List<GameObject>();
                for (int i = 0; i < MonoSingleton<App>.get.CityMapView.Asteroids.Count; i++)
                {
                    asteroids.Add(MonoSingleton<App>.get.CityMapView.Asteroids[i].GameObject);
                }

                GlobalMapViewMgr globalMapViewMgr = SubsystemMgrBase<GlobalMapViewMgr>.instance;

                // All asteroid objects are added as obstacles, one frame is yielded, the path is
                // built, and then the obstacles are cleared.
                globalMapViewMgr.AddObstacles(asteroids);
                yield return null;

                GlobalMapFlyPath.FLY_PATH_TYPE pathType = GlobalMapFlyPath.FLY_PATH_TYPE.MINERAL;
                // The stored resource selects the path style, with mineral as the default for any
                // other type.
                switch (GetStoringResource())
                {
                    case ResourceType.minerals:
                    {
                        pathType = GlobalMapFlyPath.FLY_PATH_TYPE.MINERAL;
                    }
                    break;
                    case ResourceType.uranium:
                    {
                        pathType = GlobalMapFlyPath.FLY_PATH_TYPE.URAN;
                    }
                    break;
                    case ResourceType.gold_ore:
                    {
                        pathType = GlobalMapFlyPath.FLY_PATH_TYPE.ORE;
                    }
                    break;
                    default:
                    {
                        pathType = GlobalMapFlyPath.FLY_PATH_TYPE.MINERAL;
                    }
                    break;
                }

                // The path is built between our asteroid's and the target's view controllers on
                // the AsteroidsMap layer.
                int layerIndex = LayerMask.NameToLayer("AsteroidsMap");
                m_flyPath = globalMapViewMgr.BuildPathAroundObstacle(currentAsteroid.EffectsController as AsteroidViewController,
                                                                    targetAsteroid.EffectsController as AsteroidViewController,
                                                                    pathType,
                                                                    layerIndex);

                globalMapViewMgr.ClearObstacles();
            }
        }

        // The flight starts after the path is ready, so FlightRoutine reads the new m_flyPath.
        BeginFlightJob();

        bool propellerSoundPlayed = false;

        string soundName = GetEngineSound();

        // Keeps looping until the cycle time has passed and the flight job has also ended.
        while (TimeToNextHarvestIncludingActiveHarvest() > 0 || (_flightJob != null && _flightJob.running))
        {
            yield return null;

            // The engine sound is started once per cycle, following whichever harvester objects
            // exist.
            if (!propellerSoundPlayed && MasterAudioConstants.SoundsEnabled())
            {
                if (_harvester != null && MasterAudioConstants.SoundExists(soundName))
                {
                    DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget(soundName, _harvester.transform);
                }
                
                if (_harvesterGlobalMap != null && MasterAudioConstants.SoundExists(soundName))
                {
                    DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget(soundName, _harvesterGlobalMap.transform);
                }

                propellerSoundPlayed = true;
            }
        }

        if (MasterAudioConstants.SoundExists(soundName))
        {
            DarkTonic.MasterAudio.MasterAudio.StopAllOfSound(soundName);
        }

        // After the flight, the routine waits UNLOADING_TIME milliseconds of server time before
        // collecting.
        long unloadAt = MonoSingleton<SyncQueue>.get.serverTime + UNLOADING_TIME;
        while (MonoSingleton<SyncQueue>.get.serverTime < unloadAt)
        {
            yield return null;
        }

        // Collects from the cycle's target, then processes the queued requests.
        if (_currentTargetAsteroid != null)
        {
            AsteroidCollect(_currentTargetAsteroid);
        }

        ClassSingleton<LibProcessor>.get.ProcessRequests(true);
    }

    /// <summary>
    /// Always resolves to the same "buildings.airship" sound name, used for both playing and
    /// stopping.
    /// </summary>
    private static string GetEngineSound()
    {
        return string.Format("{0}.{1}", "buildings", "airship");
    }

    /// <summary>
    /// Opens the gate that BeginHarvest checks.
    /// </summary>
    public void SetReadyToHarvest()
    {
        _readyToHarvest = true;
    }
    #endregion

    #region Collect

    /// <summary>
    /// Runs only when a harvest is due, and sends a collect for each cached asteroid in turn.
    /// </summary>
    public void CollectAsteroidsImmediate()
    {
        if (TimeToNextHarvest() > 0)
        {
            return;
        }

        List<Asteroid> asteroids = HarvesterAsteroids;
        if (asteroids == null)
        {
            return;
        }

        for (int i = 0; i < asteroids.Count; i++)
        {
            AsteroidCollect(asteroids[i]);
        }
    }

    /// <summary>
    /// Returns while the harvest is not yet due. The action names this spaceport through
    /// spaceport_id. The first Execute(true) returns a title, and the action runs again without the
    /// argument only when that title is null or empty.
    /// </summary>
    private void AsteroidCollect(MapObject asteroid)
    {
        if (TimeToNextHarvest() > 0)
        {
            return;
        }

        CollectAsteroidAction action = new CollectAsteroidAction(asteroid.Code, asteroid.State, asteroid.ObjectId);
        action.AddParameter("spaceport_id", ObjectId);

        string title = action.Execute(true);

        if (string.IsNullOrEmpty(title))
        {
            action.Execute();
        }
    }
    #endregion

    /// <summary>
    /// Sends the harvest-time update for this building; callers process the request queue
    /// afterwards.
    /// </summary>
    private void UpdateHarvestTime()
    {
        UpdateHarvestTimeAction action = new UpdateHarvestTimeAction(Code, State, ObjectId);

        action.Execute();
    }

    /// <summary>
    /// The path is cleared first. A running job is finished through its completion handler with
    /// killed set, which also unsubscribes; an idle job is only unsubscribed. The job is then
    /// killed and the field cleared.
    /// </summary>
    private void KillHarvestJob()
    {
        ClearPath();

        if (_harvestJob != null)
        {
            if (_harvestJob.running)
            {
                HarvestJobCompletedHandler(true);
            }
            else
            {
                _harvestJob.jobComplete -= HarvestJobCompletedHandler;
            }
        }

        JobHelper.kill_job(_harvestJob);
        _harvestJob = null;
    }

    #region Bubbles

    /// <summary>
    /// Shows a countdown to the next harvest while the building is unselected, in normal state, has
    /// no collect bubble and has a captured target. nextHarvestTime is assigned inside the
    /// condition, so it is set only when the earlier checks pass; for example, 125 s is shown in
    /// FormatSecondsWithoutZeros form. Otherwise any bubble goes back to the pool.
    /// </summary>
    public override void UpdateHintBubble()
    {
        Asteroid target = _currentTargetAsteroid as Asteroid;

        int nextHarvestTime = 0;

        if (!Selected &&
             MonoSingleton<App>.get.BuilderOrVisit() && 
             ObjStateIsNormal() && 
            _resourceToCollect == null && 
             ObjectTransform != null && 
            (nextHarvestTime = TimeToNextHarvestIncludingActiveHarvest()) > 0 && 
             target != null &&
             target.IsAsteroidCaptured() )
        {
            if (!RequestAndSetupHintBubble())
                return;

            HintBubble hintBubble = _hintBubble.GetComponent<HintBubble>();
            hintBubble.UpdateHint(nextHarvestTime.FormatSecondsWithoutZeros(), string.Empty);
        }
        else
        {
            if (_hintBubble != null)
                ReturnHintBubbleToPool();
        }
    }

    #endregion

    /// <summary>
    /// Releases the current path and clears the field, so HarvestRoutine and FlightRoutine see no
    /// path until a new one is built.
    /// </summary>
    private void ClearPath()
    {
        if (m_flyPath != null)
        {
            m_flyPath.Release();
            m_flyPath = null;
        }
    }

    /// <summary>
    /// The tap sound plays only when the building is selected.
    /// </summary>
    protected override void DefaultSelectedSound()
    {
        if (Selected) 
            MapObjPlay3DSound("buildings", "tap_resource");
    }
}
