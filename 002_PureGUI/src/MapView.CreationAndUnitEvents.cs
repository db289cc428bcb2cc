/*
 * Builds the map's contents from a world dictionary and tears objects and units down again when
 * they are destroyed or retreat. CreateMapObjects first registers the main A* path map and then
 * adds every entry of the "map" section, spreading the work over frames; CreateUnits,
 * CreateDefendersUnits and AddHeroes read the army, online and hero sections and go through
 * AddUnit and AddHero; SetupDrones then spawns drones and bots, taking targets from the
 * workDroneTargetObjectsOnSceneStart stack. The destroy and retreat handlers unsubscribe events,
 * strip the object from the shared registries and either release its GameObject at once or hand it
 * to FinishAnimationAndLastActionRoutine, with _destroyingObjects holding the objects still
 * waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MapView : MonoBehaviour {
    /// <summary>
    /// Id of the shared path map. CreateMapObjects creates the map under this id and
    /// ProcessDestroyObject marks it Dirty under the same id, so both must use this constant.
    /// </summary>
    private const int MainPathMapId = 100000;

    /// <summary>
    /// Does nothing on the canvas platform. With the shadows feature off, shadows are disabled
    /// globally; with it on in Builder state, the saved setup is restored. Units, bots, attacker
    /// heroes and spaceport storages re-check their own shadows only in those two cases.
    /// </summary>
    private void CheckShadows()
    {
      if (PlatformHelper.currentPlatform() == Platforms.canvas) {
        return;
      }
      bool is_builder = MonoSingleton<App>.get.AppState == AppState.Builder;
      if (!Feature.ShadowsEnabled()) {
        SubsystemMgrBase<SceneRenderMgr>.instance.DisableShadows();
      } else if (is_builder) {
        SubsystemMgrBase<SceneRenderMgr>.instance.RestoreSavedShadowsSetup();
      }

      // Outside Builder with shadows enabled, no object is asked to re-check, so per-object shadow
      // state stays as it is.
      if (!Feature.ShadowsEnabled() || is_builder) {
        foreach (var units_by_id in UnitsGeneral.Values) {
          for (int idx = 0; idx < units_by_id.Count; ++idx) {
            // The `as` casts skip any entry that is not a Unit (or storage type below) instead of
            // throwing.
            Unit unit_code = units_by_id[idx] as Unit;
            if (unit_code == null) {
              continue;
            }

            unit_code.CheckShadows();
          }
        }
        for (int idx = 0; idx < Bots.Count; ++idx) {
          Unit object_bot = Bots[idx] as Unit;
          if (object_bot == null) {
            continue;
          }

          object_bot.CheckShadows();
        }
        for (int idx = 0; idx < AttackerHeroes.Count; ++idx) {
          Unit attacker_unit = AttackerHeroes[idx] as Unit;
          if (attacker_unit == null) {
            continue;
          }

          attacker_unit.CheckShadows();
        }
        for (int idx = 0; idx < SpaceportStorages.Count; ++idx) {
          SpaceportStorageBuilderMapObject storage = SpaceportStorages[idx] as SpaceportStorageBuilderMapObject;
          if (storage == null) {
            continue;
          }

          storage.CheckShadows();
        }
      }

    }

    /// <summary>
    /// FillUnavailableCells runs only when this GameObject has a MeshFilter; without one the call
    /// returns and no cells are filled.
    /// </summary>
    public void FillUnavailableMesh() {
	    MeshFilter grid_mesh = GetComponent<MeshFilter>();
    	if (grid_mesh == null) {
    		return;
    	}
	    FillUnavailableCells();
    }

    /// <summary>
    /// Sends VisibilityChangedHanler(false) to every registered military base.
    /// </summary>
    void UpdateMilitaryBasesVisibility() {
        for (int i = 0; i < _militaryBases.Count; ++i) {
            (_militaryBases[i] as MilitaryBaseBuilderMapObject).VisibilityChangedHanler(false);
        }
    }

    /// <summary>
    /// Sets _objectId to the highest ObjectId across MapObjectsGeneral and Asteroids, or 0 when
    /// both are empty; e.g. map ids 3 and 17 plus an asteroid with id 12 give 17.
    /// </summary>
    public void InitLastMapId() {
        _objectId = 0;
        foreach (MapObject mapObject in MapObjectsGeneral.Values) {
            _objectId = Mathf.Max(_objectId, mapObject.ObjectId);
        }

        foreach (MapObject asteroid in Asteroids) {
            _objectId = Mathf.Max(_objectId, asteroid.ObjectId);
        }
    }

    /// <summary>
    /// Forwards the unit's Code to UnitDeployedNotIgnoreCallback when a subscriber is set; a null
    /// object is ignored.
    /// </summary>
    protected virtual void UnitDeployedNotIgnore(MapObject obj) {
        if (obj == null) {
            return;
        }

        if (UnitDeployedNotIgnoreCallback != null) {
            UnitDeployedNotIgnoreCallback(obj.Code);
        }
    }

    /// <summary>
    /// Unsubscribes every handler first so the dead unit no longer calls back into the view. It
    /// then drops the unit from the hero lists, records dead heroes without duplicates and detaches
    /// the PathChanged handler from the path map keyed by the unit's Code. Next it removes the unit
    /// from exactly one pair of registries, chosen by squad, defender or regular kind, and finally
    /// disposes of its GameObject now or after its animation.
    /// </summary>
    protected virtual void UnitDestroyedHandler(MapObject obj, long time) {
        Unit u = obj as Unit;
        u.Destroyed -= new CallbackMapObjectLong(UnitDestroyedHandler);
        u.UnitDeployedNotIgnore -= new CallbackMapObject(UnitDeployedNotIgnore);
        u.Moved -= new CallbackMapObject(UnitMovedHandler);
        u.UnitUnhide -= new CallbackMapObjectLong(UnitUnhideHandler);
        u.UnitHide -= new CallbackMapObjectLong(UnitHideHandler);
        u.Attacked -= new CallbackObjectIntLong(UnitAttackedHandler);
        u.Attacked -= new CallbackObjectIntLong(DefenderAttackedHandler);
        u.Retreated -= new CallbackMapObject(UnitRetreatedHandler);
        u.LeavingCurrentPosition -= new CallbackMapObjectInt2(UnitWentAway);
        u.MovingToPosition -= new CallbackMapObjectInt2(UnitGoingIn);
        // List.Remove returns false when the item is absent, so calling both is harmless whichever
        // list held the unit.
        DefenderHeroes.Remove(obj);
        AttackerHeroes.Remove(obj);

        // The Contains checks keep both destroyed-hero lists free of duplicates if the same unit
        // is reported again.
        if (u.DefenderHero && !_destroyedDefenderHeroes.Contains(u)) {
            _destroyedDefenderHeroes.Add(u);
        }

        if (u.AttackerHero && !_destroyedAndRetreatedAttackerHeroes.Contains(u)) {
            _destroyedAndRetreatedAttackerHeroes.Add(u);
        }

        if (u is Perk) {
            (u as Perk).PerkDeployed -= new CallbackMapObject(PerkDeployedHandler);
        }

        // Path maps are looked up by unit Code; a null result means that code has no path map to
        // detach from.
        var pathMap = UnitPath.GetPathMap(u.Code);
        if (pathMap != null) {
            pathMap.PathChanged -= new Callback(u.PathChangedHandler);
        }

        // Each kind lives in a current and a General dictionary keyed by Code; both are cleaned,
        // and ContainsKey guards the indexer against KeyNotFoundException.
        if (u.SquadUnit) {
            if (SquadUnits.ContainsKey(u.Code)) {
                SquadUnits[u.Code].Remove(u);
            }
            if (SquadUnitsGeneral.ContainsKey(u.Code)) {
                SquadUnitsGeneral[u.Code].Remove(u);
            }
        } else {
            if (u.IsDefender()) {
                u.Attacked -= new CallbackObjectIntLong(DefenderAttackedHandler);
                if (DefendersSquadUnits.ContainsKey(u.Code)) {
                    DefendersSquadUnits[u.Code].Remove(u);
                }
                if (DefendersSquadUnitsGeneral.ContainsKey(u.Code)) {
                    DefendersSquadUnitsGeneral[u.Code].Remove(u);
                }
            } else {
                if (Units.ContainsKey(u.Code)) {
                    Units[u.Code].Remove(u);
                }
                if (UnitsGeneral.ContainsKey(u.Code)) {
                    UnitsGeneral[u.Code].Remove(u);
                }
            }
        }

        // An idle unit with no pending last action is cleared and released at once; otherwise it
        // stays in _destroyingObjects until the coroutine sees its animation end. A unit without a
        // GameObject only gets ClearDestroy.
        if (u.GameObject != null) {
            if (!u.IsAnimationPlaying() && !u.FinishLastAction) {
                u.ClearDestroy();
                u.Clear();
                u.ReleaseGameObject(true);
            } else {
                _destroyingObjects.Add(u);
                StartCoroutine(FinishAnimationAndLastActionRoutine(u));
            }
        } else {
            u.ClearDestroy();
        }
    }

    /// <summary>
    /// Calls ClearUnit first, then removes the unit from AttackerHeroes and from the squad or
    /// regular registries. Defender registries and DefenderHeroes are not touched here. Retreated
    /// attacker heroes go into the same list as destroyed ones.
    /// </summary>
    protected virtual void UnitRetreatedHandler(MapObject obj) {
        ClearUnit(obj);
        Unit u = obj as Unit;
        AttackerHeroes.Remove(obj);
        if (u.AttackerHero && !_destroyedAndRetreatedAttackerHeroes.Contains(u)) {
            _destroyedAndRetreatedAttackerHeroes.Add(u);
        }
        if (u.SquadUnit) {
            if (SquadUnits.ContainsKey(u.Code)) {
                SquadUnits[u.Code].Remove(u);
            }
            if (SquadUnitsGeneral.ContainsKey(u.Code)) {
                SquadUnitsGeneral[u.Code].Remove(u);
            }
        } else {
            if (Units.ContainsKey(u.Code)) {
                Units[u.Code].Remove(u);
            }
            if (UnitsGeneral.ContainsKey(u.Code)) {
                UnitsGeneral[u.Code].Remove(u);
            }
        }
    }

    /// <summary>
    /// Empty virtual hooks that subclasses override to react to unit movement, hiding and unhiding.
    /// </summary>
    protected virtual void UnitMovedHandler(MapObject obj) {
    }

    protected virtual void UnitUnhideHandler(MapObject obj, long time) {
    }

    protected virtual void UnitHideHandler(MapObject obj, long time) {
    }

    /// <summary>
    /// Only walls react to a change of destination height; AdjustWall recomputes them with the
    /// false flag.
    /// </summary>
    protected virtual void MapObjectDestinationYChangedHandler(MapObject obj) {
        if (obj.GetObjectType() == MapObjectType.Wall) {
            AdjustWall(obj, false);
        }
    }

    /// <summary>
    /// Empty hook for subclasses.
    /// </summary>
    public virtual void TouchHandler() {
    }

    /// <summary>
    /// The time argument is not used; all teardown is in ProcessDestroyObject.
    /// </summary>
    protected virtual void MapObjectDestroyedHandler(MapObject obj, long time) {
        ProcessDestroyObject(obj);
    }

    /// <summary>
    /// Main teardown for map objects. It marks the main path map dirty so paths are recomputed,
    /// stops the timer and boost, unsubscribes its own handlers and removes the object from the id
    /// dictionaries and every category list. It then clears the cached singleton references and
    /// type lists, records a destroyed Crius defender, spawns rubble in battle, disposes the model
    /// and finally rebuilds the map and adjusts walls. A null object is ignored.
    /// </summary>
    public void ProcessDestroyObject(MapObject obj) {
        if (obj == null) {
            return;
        }

        // Assumes CreateMapObjects has already registered the path map under MainPathMapId.
        UnitPath.GetPathMap(MainPathMapId).Dirty = true;

        obj.KillTimer();
        obj.UnregisterBoost(false);
        obj.Destroyed -= new CallbackMapObjectLong(MapObjectDestroyedHandler);
        obj.DestinationYChanged -= new CallbackMapObject(MapObjectDestinationYChangedHandler);
        
        if (MapObjects.ContainsKey(obj.ObjectId)) {
            MapObjects.Remove(obj.ObjectId);
        }

        if (MapObjectsGeneral.ContainsKey(obj.ObjectId)) {
            MapObjectsGeneral.Remove(obj.ObjectId);
        }

        // Remove on a list that never held the object is a no-op, so one object can be passed to
        // every category list.
        Collectors.Remove(obj);
        DronesTargets.Remove(obj);
        HeroTargets.Remove(obj);
        Freezables.Remove(obj);
        Walls.Remove(obj);
        Bombs.Remove(obj);
        Factories.Remove(obj);
        Turrets.Remove(obj);
        DroneBays.Remove(obj);
        Heroplaces.Remove(obj);
        Statues.Remove(obj);
        MineralStorages.Remove(obj);
        UraniumStorages.Remove(obj);
        SpaceportStorages.Remove(obj);
        RemoveResourceConsumingObj(obj);

        _militaryBases.Remove(obj);

        // Cached references are cleared only when they point to this object, so CommandCenter,
        // TechLab and Laboratory return null afterwards; GetBotsCount then falls back to MaxBots.
        if (_criusHeroplace == obj) {
            _criusHeroplace = null;
        }

        if (_commandCenter == obj) {
            _commandCenter = null;
        }

        if (_techLab == obj) {
            _techLab = null;
        }

        if (_laboratory == obj) {
            _laboratory = null;
        }

        Squads.Remove(obj);

        MapObjectType otype = obj.GetObjectType();

        // Objects of the listed types and class ids are never removed from MapObjectsByType here.
        // Walls are removed only from their own type list, not from the Any list.
        if (otype != MapObjectType.Bomb && 
            otype != MapObjectType.MilitaryBase && 
            otype != MapObjectType.Decor &&
            otype != MapObjectType.Statue &&
            otype != MapObjectType.Obstacle &&
            otype != MapObjectType.FactoryResearch &&
            obj.ClassId != 50100 &&
            obj.ClassId != 50200 &&
            obj.ClassId != 90300 &&
            MapObjectsByType.ContainsKey(otype)) {
                MapObjectsByType[otype].Remove(obj);
            if (otype != MapObjectType.Wall) {
                MapObjectsByType[MapObjectType.Any].Remove(obj);
            }
        }

        // A Crius heroplace destroyed in defend state counts as a destroyed defender hero, in the
        // same list UnitDestroyedHandler fills. The cast relies on IsCrius objects being
        // HeroplaceBattleMapObject.
        if (obj.IsCrius() && (obj as HeroplaceBattleMapObject).IsDefendState() && !_destroyedDefenderHeroes.Contains(obj)) {
            _destroyedDefenderHeroes.Add(obj);
        }

        obj.Clear();

        // Rubble prefabs are placed only in battle or replay.
        bool is_battle_or_replay = MonoSingleton<App>.get.BattleOrReplay();

        if (is_battle_or_replay) {
            CreateDestroyedGrid(obj);
        }

        if (obj.GameObject != null) {
            obj.UpdateSubscriptionToLODEvents(true);
            // Deferred release applies only in battle or replay; in other states an animating
            // object is released immediately. ReleaseEvenBeforeFinishLastAction lets an object
            // drop its model early while the coroutine still tracks it.
            if (is_battle_or_replay && (obj.IsAnimationPlaying() || obj.FinishLastAction)) {
                if (obj.ReleaseEvenBeforeFinishLastAction()) {
                    obj.ReleaseGameObject(true);
                }
                _destroyingObjects.Add(obj);
                StartCoroutine(FinishAnimationAndLastActionRoutine(obj));
            } else {
                obj.ClearDestroy();
                obj.ReleaseGameObject(true);
            }
        } else {
            obj.ClearDestroy();
        }

        // Runs after every registry no longer holds the object, so the rebuild sees the map
        // without it.
        RebuildMapObjectRemoved(obj, true);

        // Neighbouring walls are adjusted after removal, and the move-completed callback is
        // detached so a destroyed wall no longer updates registration.
        if (otype == MapObjectType.Wall) {
            AdjustWall(obj, false);
            obj.MoveYCompletedCallback -= new CallbackMapObjectBool(UpdateWallRegistration);
        }
    }

    /// <summary>
    /// Removes every pair whose Obj is this object; nothing happens when there is none.
    /// </summary>
    void RemoveResourceConsumingObj(MapObject obj) {
        _resourceConsumingObjects.RemoveAll(o => o.Obj == obj);
    }

    /// <summary>
    /// Places a destroyed prefab at the object's fixed position with a random Y rotation. The pool
    /// key is "ClassId.asset version", the version read from Properties with "1" as default; e.g.
    /// ClassId 2100 with no version gives "2100.1". If no class prefab exists and the object is not
    /// a bomb, a size prefab is tried, e.g. Width 2 and Height 2 give "2x2". The result is stored
    /// in _destroyedGrids under the class/version key.
    /// </summary>
    void CreateDestroyedGrid(MapObject obj) {
        Quaternion rotation = Quaternion.identity;
        // The random generator is created lazily on first use and then reused.
        if (_rnd == null) {
            _rnd = new System.Random();
        }
        // Next's upper bound is exclusive, so the index stays inside _destroyedRandomRotations.
        int rotationIdx = _rnd.Next(0, _destroyedRandomRotations.Length);
        rotation = Quaternion.AngleAxis(_destroyedRandomRotations[rotationIdx], Vector3.up);

        string obj_asset_ver = DictionaryUtils.GetValueOrDefault(obj.Properties, "asset_verion", "1").ToString();
        string objDestroyedGridKey = obj.ClassId.ToString() + "." + obj_asset_ver;

        if (!_destroyedGrids.ContainsKey(objDestroyedGridKey)) {
            _destroyedGrids.Add(objDestroyedGridKey, new List<GameObject>());
        }

        Vector3 pos = obj.GetFixedPosition();
        GameObject instance = ObjectsPool.instance.request_obj_instance(obj.ClassId.ToString(), obj_asset_ver, pos, rotation,
                                                                         ObjectPrefabType.Destroyed);
        // search by size too - this approach is suitable for 2x2, 4x4 prefabs
        if (instance == null && obj.GetObjectType() != MapObjectType.Bomb) {
            string mapObjSizeKey = string.Format("{0}x{1}", obj.Width.ToString(), obj.Height.ToString());
            instance = ObjectsPool.instance.request_obj_instance(mapObjSizeKey, obj_asset_ver, pos, rotation,
                                                                 ObjectPrefabType.Destroyed);
                }
        _destroyedGrids[objDestroyedGridKey].Add(instance);
    }

    /// <summary>
    /// Each frame, while the object animates or has a pending last action and _stopCoroutineNow is
    /// false, it renders the model and waits. With the LeaveUnitsBodies feature on, the object then
    /// stays in _destroyingObjects with its model; otherwise ClearDestroyingObject disposes of it.
    /// </summary>
    IEnumerator FinishAnimationAndLastActionRoutine(MapObject mapObject) {
        while (!_stopCoroutineNow && (mapObject.IsAnimationPlaying() || mapObject.FinishLastAction)) {
            mapObject.RenderModel();
            yield return null;
        }
        if (!Feature.LeaveUnitsBodies()) {
            ClearDestroyingObject(mapObject);
        }
    }
    /// <summary>
    /// Releases the model with false, unlike the immediate paths, and drops the object from
    /// _destroyingObjects. Only units are Cleared here, because UnitDestroyedHandler skips Clear on
    /// its deferred path while ProcessDestroyObject already Cleared other map objects.
    /// </summary>
    private void ClearDestroyingObject(MapObject mapObject)
    {
      mapObject.ClearDestroy();
      mapObject.ReleaseGameObject(false);
      _destroyingObjects.Remove(mapObject);
      if (mapObject is Unit) {
        mapObject.Clear();
      }
    }

    /// <summary>
    /// The flag is read only by FinishAnimationAndLastActionRoutine and is not reset in this code.
    /// </summary>
    protected void SetStopAllCoroutines() {
        _stopCoroutineNow = true;
    }

    /// <summary>
    /// The path map is created before any object is added, spanning MapOffset to MapSize +
    /// MapOffset with unlimited wave depth. Each key of the "map" section is parsed as the object
    /// id; int.Parse throws on a non-numeric key. Objects that AddMapObject rejects with null are
    /// skipped.
    /// </summary>
    IEnumerator CreateMapObjects(Dictionary<string, object> world) {
        int lowBorder = MapOffset;
        int highBorder = MapSize + MapOffset;

        UnitPath.CreateAStarPathMap(MainPathMapId, _map, MapObjects, MapObjectsByPosition, MapObjectsByType, MapOffset, lowBorder, highBorder);
        UnitPath.GetPathMap(MainPathMapId).MaxWaveDepth = int.MaxValue;

        if (world != null && world.ContainsKey("map")) {
            float startedAt = Time.realtimeSinceStartup;
            bool is_battle_or_replay = MonoSingleton<App>.get.BattleOrReplay();
            foreach (KeyValuePair<string, object> objData in (Dictionary<string, object>)world["map"]) {
                MapObject newMapObj = AddMapObject((Dictionary<string, object>)objData.Value, int.Parse(objData.Key), true);
                if (newMapObj == null) {
                    continue;
                }

                if (newMapObj.ShouldStartBuilding(is_battle_or_replay, workDroneTargetObjectsOnSceneStart)) {
                    newMapObj.StartBuildindFromWorkState();
                }

                // Spreads creation over frames: e.g. with InstantiateMaxTime of 0.05 seconds, once
                // more than 0.05 s pass since the last reset it yields one frame and restarts the
                // clock.
                if (Time.realtimeSinceStartup - startedAt > GlobalConstants.InstantiateMaxTime()) {
                    startedAt = Time.realtimeSinceStartup;
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Runs only in Builder or Visit. In Visit the LibModel world is swapped to the visited world
    /// just long enough to read the builders limit, then restored. Indices below dronesCount become
    /// drones, the rest bots; e.g. 3 drones and 2 bots: i 0–2 are drones, each popping a target
    /// while the stack has one, and i 3–4 are bots with no target.
    /// </summary>
    void SetupDrones(Dictionary<string, object> world) {
        // Set up Drones
        if (MonoSingleton<App>.get.BuilderOrVisit()) {
            var builder_world = ClassSingleton<LibModel>.get.world;
            if (MonoSingleton<App>.get.AppState == AppState.Visit) {
                ClassSingleton<LibModel>.get.world = world;
            }
            
            int dronesCount = ClassSingleton<LibModel>.get.Get("user", "limits", "builders");
            ClassSingleton<LibModel>.get.world = builder_world;

            int botsCount = GetBotsCount();
            for (int i = 0; i < dronesCount + botsCount; ++i) {
                bool instantiateBot = (dronesCount <= i);
                MapObject droneTarget = (workDroneTargetObjectsOnSceneStart.Count == 0 || instantiateBot)
                                        ? null
                                        : workDroneTargetObjectsOnSceneStart.Pop();
                CreateAndInstantiateDrone(droneTarget, instantiateBot);
            }
        }
        // The target stack is cleared in every app state, so targets not taken by a drone are
        // dropped.
        workDroneTargetObjectsOnSceneStart.Clear();
    }

    /// <summary>
    /// Bots get the storage and resource-consumer lists by reference, so later changes to those
    /// lists are visible to them. Without a target the drone picks a random object.
    /// </summary>
    void CreateAndInstantiateDrone(MapObject droneTarget = null, bool bot = false) {
        Drone drone = CreateDrone(bot);
        if (bot) {
            drone.UraniumStorages = UraniumStorages;
            drone.MineralStorages = MineralStorages;
            drone.GoldOreStorages = GoldOreStorages;
            drone.ResourceConsumingObjects = _resourceConsumingObjects;
        }
        if (droneTarget != null) {
            drone.SetObject(droneTarget);
        } else {
            drone.SetRandomObject();
        }

        InstantiateDrone(drone);
        drone.RotateDrone();
    }

    /// <summary>
    /// Caps bots at the command center level; e.g. level 3 with MaxBots 5 gives 3. A missing level
    /// gives 0, and with no command center MaxBots is returned.
    /// </summary>
    int GetBotsCount() {
        int maxBots = MonoSingleton<PerformanceMonitor>.get.MaxBots;
        if (CommandCenter != null) {
            return Mathf.Min((int)DictionaryUtils.GetValueOrDefault(CommandCenter.Properties, "level", 0), maxBots);
        }
        return maxBots;
    }

    /// <summary>
    /// The drone is spawned and placed at its rally point. A busy drone starts in the working
    /// state, an idle one in the stopped state, and the model is then synced to that position once.
    /// </summary>
    void InstantiateDrone(Drone drone) {
        Int2 rallyPosition = drone.GetRallyPosition();
        drone.InstantiateUnit(rallyPosition, true);
        drone.Position = rallyPosition;
        if (!drone.Busy) {
            drone.SetState(new BuilderSceneStoppedState(drone), false);
        } else {
            drone.SetState(new DroneIsInWorkingState(drone), false);
        }
        drone.SyncModelPositionWithPositionOnce();
    }

    /// <summary>
    /// Uses class id 15 for bots and 1 otherwise. UnitIndex is the list count before the add, i.e.
    /// the drone's 0-based index in Bots or Drones. All drones share the DronesTargets list as
    /// their MapObjects.
    /// </summary>
    protected Drone CreateDrone(bool bot) {
        int classId = bot ? 15 : 1;
        Drone drone = (Drone)MapObject.CreateUnit(classId, string.Empty);
        List<MapObject> drones = bot ? Bots : Drones;
        drone.UnitIndex = drones.Count;
        drone.MapObjects = DronesTargets;
        drone.Bot = bot;
        drone.CommandCenter = CommandCenter;
        drones.Add(drone);
        drone.LeavingCurrentPosition += new CallbackMapObjectInt2(UnitWentAway);
        drone.MovingToPosition += new CallbackMapObjectInt2(UnitGoingIn);

        return drone;
    }

    /// <summary>
    /// These properties return the backing lists themselves, so callers change the shared
    /// registries directly.
    /// </summary>
    public List<MapObject> DronesTargets {
        get {
            return _dronesTargets;
        }
    }

    public List<MapObject> HeroTargets {
        get {
            return _heroTargets;
        }
    }

    public List<MapObject> Freezables {
        get {
            return _freezables;
        }
    }

    public List<MapObject> Walls {
        get {
            return _walls;
        }
    }

    public List<MapObject> Heroplaces {
        get {
            return _heroplaces;
        }
    }

    public HeroplaceBuilderMapObject CriusHeroplace {
        get {
            return _criusHeroplace;
        }
    }

    public List<MapObject> Statues {
        get {
            return _statues;
        }
    }

    public List<MapObject> Bombs {
        get {
            return _bombs;
        }
    }

    public List<MapObject> Factories {
        get {
            return _factories;
        }
    }

    public List<MapObject> Turrets {
        get {
            return _turrets;
        }
    }

    public List<MapObject> DroneBays {
        get {
            return _droneBays;
        }
    }

    /// <summary>
    /// Clears all repair plate renders first, then has each drone bay except in_exceptDroneBay
    /// recompute its buff within the playable borders.
    /// </summary>
    public void RefreshDroneBaysBuffs(bool resetAllObjects = false, MapObject in_exceptDroneBay = null) {
        SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.ClearAll();

        int lowBorder = GetLowBorder();
        int highBorder = GetHighBorder();
        for (int i = 0; i < DroneBays.Count; i++) {

            if (DroneBays[i] == in_exceptDroneBay) {
                continue;
            }

            DroneBays[i].RefreshBuff(MapObjectsByPosition, lowBorder, highBorder, MapOffset);
        }
    }

    /// <summary>
    /// Does nothing without a Crius heroplace. For any other object it recomputes that object's
    /// aura damage bonus using the squared aura radius; for the heroplace itself it sets up the
    /// aura for all buildings.
    /// </summary>
    public void RefreshCriusAura(MapObject obj) {
        if (CriusHeroplace == null) {
            return;
        }

        if (obj != CriusHeroplace) {
            CriusHeroplace.UpdateAuraDmgIncreaseForObj(obj, CriusHeroplace.GetAuraRadiusSqr());
        } else {
            CriusHeroplace.SetupAuraForBuildings();
        }
    }

    /// <summary>
    /// Deployable borders reach BorderForDeploy cells beyond the playable borders; e.g. MapOffset
    /// 10, LeftOuterBorder 2 and BorderForDeploy 1 give 11, against a playable low border of 12.
    /// </summary>
    public static int GetLowerDeployableBorder() {
        return (MapOffset + LeftOuterBorder - BorderForDeploy);
    }

    public static int GetHighDeployableBorder() {
        return (MapSize + MapOffset - RightOuterBorder + BorderForDeploy);
    }

    /// <summary>
    /// Playable range used by RefreshDroneBaysBuffs; the high border subtracts RightOuterBorder
    /// from MapSize + MapOffset.
    /// </summary>
    public static int GetLowBorder() {
        int res = MapOffset + LeftOuterBorder;
        return res;
    }

    public static int GetHighBorder() {
        int res = MapSize + MapOffset - RightOuterBorder;
        return res;
    }
    
    /// <summary>
    /// Linear search returning the first asteroid with this code, or null when none matches.
    /// </summary>
    public MapObject GetAsteroidByCode(int code) {
        MapObject a = null;
        for (int i = 0; i < Asteroids.Count; ++i) {
            if (Asteroids[i].Code == code) {
                a = Asteroids[i];
                break;
            }
        }
        return a;
    }

    public MapObject CommandCenter {
        get {
            return _commandCenter;
        }
    }

    public MapObject TechLab {
        get {
            return _techLab;
        }
    }

    public MapObject Laboratory {
        get {
            return _laboratory;
        }
    }

    public List<MapObject> Squads {
        get {
            return _squads;
        }
    }

    public Asteroid OurAsteroid {
        get {
            return _ourAsteroid;
        }
    }

    public ShipBuilderMapObject Ship {
        get {
            return _ship;
        }
    }

    public AuroraBuilderMapObject Aurora {
        get {
            return _aurora;
        }
    }

    /// <summary>
    /// Objects of the listed types and class ids are never added as drone targets.
    /// </summary>
    void AddDronesTargets(MapObject obj) {
        MapObjectType otype = obj.GetObjectType();
        if (otype != MapObjectType.Bomb &&
            otype != MapObjectType.Obstacle &&
            otype != MapObjectType.Decor &&
            otype != MapObjectType.Statue &&
            obj.ClassId != 51100 &&
            obj.ClassId != 50100 &&
            obj.ClassId != 50200 &&
            obj.ClassId != 90300 &&
            obj.ClassId != 90100 &&
            obj.ClassId != 90200) {
            DronesTargets.Add(obj);
        }
    }

    /// <summary>
    /// An object that may consume resources is added with its resource type; when that type is the
    /// default value, any pairs already recorded for it are removed instead. Adding does not check
    /// for an existing pair.
    /// </summary>
    void AddIfObjConsumeResource(MapObject obj) {
        if (!obj.CanBeAddedToConumeResourceObj()) {
            return;
        }

        ResourceType res_type = obj.GetConsumingResource();
        if (res_type != default(ResourceType)) {
            _resourceConsumingObjects.Add(new ResourceObjectPair(res_type, obj));
        } else {
            RemoveResourceConsumingObj(obj);
        }
    }

    /// <summary>
    /// Creates the list for a type on first use, so callers need not pre-register types.
    /// </summary>
    protected void AddToMapOjectsByType(MapObject newMapObj, MapObjectType type) {
        if (!MapObjectsByType.ContainsKey(type)) {
            MapObjectsByType.Add(type, new List<MapObject>());
        }
        MapObjectsByType[type].Add(newMapObj);
    }

    /// <summary>
    /// The "army" section is read in every state. The online section and attacker heroes are added
    /// only in battle or replay; a null world adds nothing.
    /// </summary>
    protected void CreateUnits(Dictionary<string, object> world) {
        if(world == null)
            return;
        Dictionary<string, object> army = DictionaryUtils.GetValueOrDefault(world, "army") as Dictionary<string, object>;
        if (army != null) {
            AddUnitsFromSection(army, false);
        }

        if (MonoSingleton<App>.get.BattleOrReplay()) {
            Dictionary<string, object> online = DictionaryUtils.GetValueOrDefault(world, "online") as Dictionary<string, object>;
            if (online != null) {
                AddUnitsFromSection(online, true);
            }
            AddHeroes(world, false);
        }
    }

    /// <summary>
    /// In battle or replay, the defender section key depends on IsSquadWarOpponent; each entry maps
    /// a numeric class id to a plain count, and non-numeric keys are skipped. Defender heroes are
    /// added whenever the world is not null.
    /// </summary>
    void CreateDefendersUnits(Dictionary<string, object> world) {
        if (world != null) {
            if (MonoSingleton<App>.get.BattleOrReplay()) {
                Dictionary<string, object> online = DictionaryUtils.GetValueOrDefault(world, WorldKeys.ONLINE) as Dictionary<string, object>;
                if (online != null) {
                    string dntKey = !Lib.I.IsSquadWarOpponent ? WorldKeys.ONLINE_DNT : WorldKeys.ONLINE_DNTW;
                    Dictionary<string, object> dnt = DictionaryUtils.GetValueOrDefault(online, dntKey) as Dictionary<string, object>;
                    if (dnt != null) {
                        foreach (KeyValuePair<string, object> defenderEntry in dnt) {
                            int defenderId;
                            if (!Int32.TryParse(defenderEntry.Key, out defenderId))
                                continue;
                            var defendersCount = (int)defenderEntry.Value;
                            for (int i = 0; i < defendersCount; i++) {
                                AddUnit(defenderId, false, false, new Int2(), true, false, true);
                            }
                        }
                    }
                }
            }
            AddHeroes(world, true);
        }
    }

    public List<MapObject> DefenderHeroes {
        get {
            return _defenderHeroes;
        }
    }

    public List<MapObject> AttackerHeroes {
        get {
            return _attackerHeroes;
        }
    }

    /// <summary>
    /// In battle or replay, each hero's heroplace state is read from the world's map section
    /// through ExecuteOnWorld, and heroes whose place is waiting or resurrecting are skipped. Each
    /// entry's key is passed on as the hero id.
    /// </summary>
    void AddHeroes(Dictionary<string, object> world, bool defender) {
        Dictionary<string, object> heroes = DictionaryUtils.GetValueOrDefault(world, WorldKeys.HEROES) as Dictionary<string, object>;
        if (heroes != null) {
            foreach (KeyValuePair<string, object> heroEntry in heroes) {
                if (MonoSingleton<App>.get.BattleOrReplay()) {
                    //in battle, we shouldn't add dead heroes
                    int heroPlaceId = (int)DictionaryUtils.GetValueOrDefault(heroEntry.Value as Dictionary<string, object>, WorldKeys.HEROES_HEROPLACE_ID, 0);
                    int state = (int)HeroplaceState.AVAILABLE;
                    Lib.I.ExecuteOnWorld(world, () => {
                        state = Lib.I.Get(WorldKeys.MAP, heroPlaceId.ToString(), WorldKeys.MAP_OBJ_STATE);
                    });

                    if (state == (int)HeroplaceState.HERO_IN_WAITING
                        || state == (int)HeroplaceState.HERO_IN_RESURRECTION) {
                        continue;
                    }
                }
                AddHero(heroEntry.Value as Dictionary<string, object>, defender, heroEntry.Key);
            }
        }
    }

    /// <summary>
    /// Returns null for a missing code, for a defender without a heroplace, for a battle defender
    /// whose heroplace is not in defend state, and for a Crius heroplace, which is configured
    /// instead of spawning a unit. The hero id must parse as an int.
    /// </summary>
    protected MapObject AddHero(Dictionary<string, object> heroData, bool defender, string heroId) {
        var heroUnitCode = (int)DictionaryUtils.GetValueOrDefault(heroData, "code", 0);
        if (heroUnitCode == 0) {
            return null;
        }
        int heroplaceId = (int)DictionaryUtils.GetValueOrDefault(heroData, "heroplace_id", 0);
        if (defender && heroplaceId == 0) {
            return null;
        }
        int newHeroId = int.Parse(heroId);
        if (defender && MonoSingleton<App>.get.BattleOrReplay()) {
            // The heroplace id must already be a key in MapObjectsGeneral, so map objects have to
            // be created before heroes. HeroId is set even when the heroplace then turns out not
            // to defend.
            HeroplaceBattleMapObject heroplace = MapObjectsGeneral[heroplaceId] as HeroplaceBattleMapObject;
            heroplace.HeroId = newHeroId;
            if (!heroplace.IsDefendState()) {
                return null;
            }

            if (heroplace.IsCrius()) {
                heroplace.Properties = LibProcessor.GetConfigHeroByCode(heroUnitCode);
                var criusHeroplace = heroplace as CriusHeroplaceBattleMapObject;
                if (criusHeroplace != null) {
                    criusHeroplace.SetupAuraForBuildings();
                }
                return null;
            }
        }

        // The unit's ObjectId is replaced with the hero id from the world data.
        MapObject newHero = AddUnit(heroUnitCode, true, false, new Int2(), false, false, defender, null, true);
        newHero.ObjectId = newHeroId;
        Unit newHeroUnit = newHero as Unit;
        // Defenders spawn at their heroplace entrance with index 0. In battle they only link to
        // the heroplace; in Builder or Visit the link goes both ways and the hero roams over
        // HeroTargets.
        if (defender) {
            newHeroUnit.DefenderHero = true;
            MapObject heroplace = MapObjectsGeneral[heroplaceId];
            Int2 entrancePoint = heroplace.GetEntrancePoint();
            newHeroUnit.InstantiateUnit(entrancePoint, true);
            newHeroUnit.Position = entrancePoint;
            newHeroUnit.UnitIndex = 0;
            newHeroUnit.UpdateHitpointsBubble(false);
            if (MonoSingleton<App>.get.BattleOrReplay()) {
                (newHero as HeroDefender).Heroplace = heroplace;
                (newHero as HeroDefender).SetDeployedUnitCode();
            } else if (MonoSingleton<App>.get.BuilderOrVisit()) {
                (newHero as Hero).Heroplace = heroplace;
                (heroplace as HeroplaceBuilderMapObject).LinkedHero = newHero;
                (newHero as Hero).HeroObjectsForRoaming = HeroTargets;
                (heroplace as HeroplaceBuilderMapObject).SetHeroState();
                heroplace.OnStateChanged();
            }
            newHeroUnit.RandomRotate();
        } else {
            newHeroUnit.AttackerHero = true;
            (newHero as Hero).SetDeployedUnitCode();
        }

        return newHero;
    }

    /// <summary>
    /// Online sections use the ONLINE_DNT sub-dictionary with plain counts as values; army sections
    /// hold a dictionary per unit with its count under ARMY_UNIT_COUNT. E.g. army {"7": {count: 3}}
    /// calls AddUnit three times for class 7. Non-numeric keys are skipped.
    /// </summary>
    void AddUnitsFromSection(Dictionary<string, object> section, bool squadArmy) {
        if (squadArmy) {
            Dictionary<string, object> dnt = DictionaryUtils.GetValueOrDefault(section, WorldKeys.ONLINE_DNT) as Dictionary<string, object>;
            if (dnt == null) {
                return;
            }
            section = dnt;
        }

        foreach (KeyValuePair<string, object> unitData in section) {
            int class_id;
            if (!Int32.TryParse(unitData.Key, out class_id)) {
   
                continue;
            }

            int count = 0;
            if (squadArmy) {
                count = (int)unitData.Value;
            } else {
                count = (int)(unitData.Value as Dictionary<string, object>)[WorldKeys.ARMY_UNIT_COUNT];
            }
            for (int i = 0; i < count; ++i) {
                bool flag = squadArmy;
                AddUnit(class_id, false, false, new Int2(), true, flag);
            }
        }
    }
}
