/*
 * Keeps the map view's GUI, shop, drones and resource-storage visuals in step with changes to
 * objects on the map. It looks up placed objects by id, code, class or cell, and searches for a
 * free building spot. It also tears down the whole scene when the view is destroyed. Most updates
 * branch on the type of ActiveTool or on the App mode (builder/visit versus battle/replay).
 * Teardown runs in a fixed order: it unsubscribes handlers and kills jobs first, then empties the
 * collections and releases game objects.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

/// <summary>
/// Вьюха игрового процесса, карта, здания, юниты
/// </summary>
public partial class MapView : MonoBehaviour
{
    //  Main Ui
    /// <summary>
    /// Update gui buttons. by user's squad count, safety case, etc.
    /// </summary>
    public void UpdateMainGUIButtons()
    {
        // Only the tool type that matches ActiveTool has its buttons refreshed; if ActiveTool is
        // neither MainBuilderTool nor AsteroidsCampaignTool, nothing is updated.
        MainBuilderTool mbToolCopy = ActiveTool as MainBuilderTool;
        if (mbToolCopy != null)
        {
            mbToolCopy.UpdateBattleButton();
            mbToolCopy.UpdateSquadButton();
            mbToolCopy.UpdateFormResources();
			mbToolCopy.CheckEarnRedminGUIButton();
            mbToolCopy.UpdateNewEventsOnGlobalMapCounter();
        }

        AsteroidsCampaignTool acToolCopy = ActiveTool as AsteroidsCampaignTool;
        if (acToolCopy != null)
        {
            acToolCopy.UpdateBattleLogAndScanButton();
            acToolCopy.SaveAsteroidDataAndShowEffects();
        }
    }
    
    /// <summary>
    /// Passes the unit code to UnitCreatedCallback, and does nothing when no handler is attached.
    /// </summary>
    private void OnUnitCreated(string code)
    {
        if (UnitCreatedCallback != null)
            UnitCreatedCallback(code);
    }  
    
    /// <summary>
    /// обновляет счечики в лабе, военной базе и т.д.
    /// </summary>
    public void UpdateShopCounters()
    {
        // Once the tutorial is completed, any child tool is closed before the shop is rebuilt.
        if (ClassSingleton<LibModel>.Get().TutorialCompleted())
            ActiveTool.RemoveChildTool();

        // A shop job that is still running is killed first, so only one rebuild runs at a time.
        KillUpdateShopJob();
        _updateShopJob = new Job(UpdateShopRoutine());
        _updateShopJob.jobComplete += UpdateShopCompleted;
        _updateShopJob.start();
    }

    /// <summary>
    /// Detaches UpdateShopCompleted before killing the job, so a killed job cannot raise
    /// ShopUpdatingCompleted through this handler.
    /// </summary>
    private void KillUpdateShopJob()
    {
        if (_updateShopJob != null)
            _updateShopJob.jobComplete -= UpdateShopCompleted;
        JobHelper.kill_job(_updateShopJob);
    }

    /// <summary>
    /// Fires for both a finished and a killed job, and ignores the killed flag. It detaches itself
    /// and then notifies ShopUpdatingCompleted subscribers.
    /// </summary>
    private void UpdateShopCompleted(bool killed)
    {
        if (_updateShopJob != null)
            _updateShopJob.jobComplete -= UpdateShopCompleted;

        if (ShopUpdatingCompleted != null)
            ShopUpdatingCompleted();
    }

    /// <summary>
    /// Each yield return null hands control back for a frame, so clearing, re-initialising and
    /// counting new buildings happen on three separate frames. With no ActiveTool the routine ends
    /// at once and the job completes with no shop work.
    /// </summary>
    private IEnumerator UpdateShopRoutine()
    {
        if (ActiveTool != null)
        {
            ActiveTool.ClearShopItems();     
            yield return null;

            ActiveTool.InitShopForm();
            yield return null;

            ActiveTool.CheckNewShopBuildingsCount();
        }
    }

    /// <summary>
    /// Any drone or bot whose current work target is the given object is sent back toward its rally
    /// position. Entries that are not Drone instances are skipped inside ResetDrone.
    /// </summary>
    private void CheckIfDroneOrBotTarget(MapObject mapObject)
    {
        for (int i = 0; i < Drones.Count; i++)
            ResetDrone(mapObject, Drones[i]);

        for (int i = 0; i < Bots.Count; i++)
            ResetDrone(mapObject, Bots[i]);
    }

    private void ResetDrone(MapObject mapObject, MapObject drone)
    {
        Drone dr = drone as Drone;
        if (dr != null && dr.WorkingWithObject == mapObject)
            dr.SetState(new HurryUpState(dr, dr.GetRallyPosition()));
    }

    /// <summary>
    /// Every entry in _militaryBases is cast to MilitaryBaseBuilderMapObject without a null check,
    /// so the list must hold only that type. The repair flag is reset before the bubbles are
    /// redrawn.
    /// </summary>
    private void UpdateMilitaryBasesBubbles()
    {
        for (int i = 0; i < _militaryBases.Count; i++)
        {
            (_militaryBases[i] as MilitaryBaseBuilderMapObject).RepairActionChecked = false;
            _militaryBases[i].UpdateBubbles();
        }
    }

    private void UpdateBrokenMilitaryBasesBubbles()
    {
        for (int i = 0; i < _militaryBases.Count; i++)
        {
            // Only bases whose ClassId equals 60200 have their repair flag reset and their hint
            // bubble refreshed.
            if (_militaryBases[i].ClassId == 60200)
            {
                (_militaryBases[i] as MilitaryBaseBuilderMapObject).RepairActionChecked = false;          
                _militaryBases[i].UpdateHintBubble();
            }
        }
    }

    private void RefreshLaboratoryHint()
    {
        // When Laboratory is not a LaboratoryBuilderMapObject, nothing happens. Otherwise
        // CanResearchActual is set to false before the hint bubble is updated.
        LaboratoryBuilderMapObject lab = Laboratory as LaboratoryBuilderMapObject;
        if (lab == null)
            return;

        lab.CanResearchActual = false;
        lab.UpdateHintBubble();
    }

    /// <summary>
    /// Unlike FreeDrone, this only sends the first busy drone working on the object back to its
    /// rally point; it neither frees the drone nor calls TryToCallJim.
    /// </summary>
    private void MoveDrone(MapObject mapObject)
    {
        for (int i = 0; i < Drones.Count; i++)
        {
            Drone dr = Drones[i] as Drone;
            if (dr != null && dr.WorkingWithObject == mapObject && dr.Busy)
            {
                dr.SetState(new HurryUpState(dr, dr.GetRallyPosition()));
                break;
            }
        }
    }

    /// <summary>
    /// Steps run in this order: stop bubble raycast subscriptions, refresh asteroid bubbles if a
    /// spaceport storage is removed, run the destroyed handler with the current server time, free
    /// the object's cells, then close the selection tool if it was showing this object.
    /// </summary>
    private void UpdateRemoveObject(MapObject removeObject)
    {
        if (ActiveTool is MainBuilderTool)
        {
            (ActiveTool as MainBuilderTool).UnsubscribeToBubbleHitRaycast(removeObject);
        }

        if (removeObject is SpaceportStorageBuilderMapObject)
            UpdateAsteroidBubbles();

        MapObjectDestroyedHandler(removeObject, MonoSingleton<SyncQueue>.Get().serverTime);

        // The object's footprint (Width x Height at Position) is passed to UpdateUnavalableCells
        // with the flags true/false, so its cells are no longer marked as taken.
        UpdateUnavalableCells(removeObject, removeObject.ObjectId, removeObject.Width, removeObject.Height, removeObject.Position, default(Int2), true, false, removeObject.GetObjectType());

        if (ActiveTool is MainBuilderTool && ActiveTool.ChildTool != null && ActiveTool.ChildTool is SelectObjectTool &&
            (ActiveTool.ChildTool as SelectObjectTool).SelectedObject == removeObject)
            ActiveTool.RemoveChildTool();
    }

    /// <summary>
    /// Releases the first busy drone tied to the object: it clears Busy, lets the drone roam, and
    /// closes any open BuyForSpiceTool under the main builder tool.
    /// </summary>
    private void FreeDrone(MapObject obj)
    {
        for (int i = 0; i < Drones.Count; i++)
        {
            Drone dr = Drones[i] as Drone;

            if (dr != null && dr.WorkingWithObject == obj && dr.Busy)
            {
                dr.Busy = false;

                dr.ReadyToRoam(GameObjectState.Now());
                
                if (ActiveTool is MainBuilderTool)
                {
                    BuyForSpiceTool buyForSpiceTool = ActiveTool.FindToolInHierarchy<BuyForSpiceTool>();
                    if (buyForSpiceTool != null)
                        buyForSpiceTool.Destroy(false);
                }
                break;
            }
        }
        
        // Runs whether or not a drone was freed.
        TryToCallJim();
    }

    private void TryToCallJim()
    {
        MainBuilderTool tool = ActiveTool as MainBuilderTool;
        if (tool == null)
            return;

        tool.JimCall();
    }
    
    /// <summary>
    /// Sets Dirty on every path map in UnitPath.PathMaps.
    /// </summary>
    private void SetPathMapsDirty()
    {
        foreach (KeyValuePair<int, UnitPath> path in UnitPath.PathMaps)
            path.Value.Dirty = true;
    }
    
    //  Карта, коллекторы, сторожки
    public List<MapObject> Collectors {
        // Returns the live backing list, so callers that change it change the view's own
        // collection. DestroyPrefabsAndObjects clears it through this property.
        get { return _collectors; }
    }

    /// <summary>
    /// Устанавливает префабы для коллекторов по flavour
    /// </summary>
    protected virtual void UpdateCollectorsPrefabs()
    {
        // Uses the player's own world by default. In battle or replay the opponent's world is
        // used, so collector prefabs match the map being shown.
        Dictionary<string, object> world = ClassSingleton<LibModel>.Get().world;
        if (MonoSingleton<App>.Get().BattleOrReplay())
        {
            world = ClassSingleton<LibModel>.Get().opponent;
        }

        // ExecuteOnWorld runs the loop against the chosen world, so the world data each collector
        // reads comes from that world.
        ClassSingleton<LibModel>.Get().ExecuteOnWorld(world, () =>
            {
                for (int i = 0; i < Collectors.Count; i++)
                {
                    Collectors[i].UpdateCollectorPrefab();
                }
            });

    }
    
    // Хранилища
    public List<MapObject> MineralStorages {
        get { return _mineralStorages; }
    }
    public List<MapObject> UraniumStorages {
        get { return _uraniumStorages; }
    }    
    public List<MapObject> GoldOreStorages {
        get { return _goldOreStorages; }
    }

    /// <summary>
    /// Обнавляет префаб визуального представления склада ресурса в соответствии с его истощением
    /// </summary>
    protected virtual void UpdateStoragesPrefabs()
    {
        // If the App is in neither mode, every value stays zero and the later limit > 0 checks
        // skip all fill updates.
        int minerals = 0, uranium = 0, goldOre = 0;
        int mineralsLimit = 0, uraniumLimit = 0, goldOreLimit = 0;
        
        if (MonoSingleton<App>.Get().BuilderOrVisit())
        {
            minerals = MonoSingleton<UserInfo>.Get().minerals;
            mineralsLimit = ClassSingleton<LibModel>.Get().Get("user", "limits", ResourceType.minerals.ToString());
            uranium = MonoSingleton<UserInfo>.Get().uranium;
            uraniumLimit = ClassSingleton<LibModel>.Get().Get("user", "limits", ResourceType.uranium.ToString());
            goldOre = MonoSingleton<UserInfo>.Get().gold_ore;
            goldOreLimit = ClassSingleton<LibModel>.Get().Get("user", "limits", ResourceType.gold_ore.ToString());
        }
        else if (MonoSingleton<App>.Get().BattleOrReplay())
        {
            ClassSingleton<LibModel>.Get().ExecuteOnWorld(ClassSingleton<LibModel>.Get().opponent, () =>
            {
                BattleMapView battle = this as BattleMapView;
                // PvP battles, and views that are not BattleMapView, read the opponent's stored
                // resources. Other battles use the amounts the BattleMapView reports as available.
                if (battle == null || battle.PVP)
                {
                    minerals = ClassSingleton<LibModel>.Get().Get("user", "resources", ResourceType.minerals.ToString());
                    uranium = ClassSingleton<LibModel>.Get().Get("user", "resources", ResourceType.uranium.ToString());
                    goldOre = ClassSingleton<LibModel>.Get().Get("user", "resources", ResourceType.gold_ore.ToString());
                }
                else
                {
                    minerals = battle.MineralsAvailable;
                    uranium = battle.UraniumAvailable;
                    goldOre = battle.GoldOreAvailable;
                }

                mineralsLimit = ClassSingleton<LibModel>.Get().Get("user", "limits", ResourceType.minerals.ToString());
                uraniumLimit = ClassSingleton<LibModel>.Get().Get("user", "limits", ResourceType.uranium.ToString());
                goldOreLimit = ClassSingleton<LibModel>.Get().Get("user", "limits", ResourceType.gold_ore.ToString());
            });
        }
        
        // The command center's own storage is subtracted from both the amount and the limit, so
        // storages show only their share. Example: minerals 1500, limit 5000, capacity 1000 gives
        // 500 of 4000, which is a fill of 12. Gold ore is not reduced.
        if (CommandCenter != null)
        {
            int capacity = GetCapacity(CommandCenter);
            minerals -= capacity;
            mineralsLimit -= capacity;
            if (minerals < 0)
                minerals = 0;
            uranium -= capacity;
            uraniumLimit -= capacity;

            if (uranium < 0)
                uranium = 0;
        }
        
        //set minerals fill for all minerals storages
        if (mineralsLimit > 0)
        {
            // Fill is an integer percentage. Storages are only refreshed when the tens bucket
            // changes. Example: from 15 to 12, Floor(1.5) and Floor(1.2) are both 1, so nothing is
            // redrawn, though _lastStageMinerals still becomes 12. A negative last stage forces
            // the first update.
            int newFill = minerals * 100 / mineralsLimit;
            if (_lastStageMinerals < 0 || Math.Floor(_lastStageMinerals / 10f) != Math.Floor(newFill / 10f))
            {
				if (minerals >= 0) {
					for (int i = 0; i < MineralStorages.Count; i++)
						MineralStorages [i].SetFill (newFill);
				}
            }
            _lastStageMinerals = newFill;
        }

        //set uranium fill for all uranium storages
        if (uraniumLimit > 0) {
            int newFill = uranium * 100 / uraniumLimit;
            // Uranium storages are redrawn on any change of the percentage, not only when the tens
            // bucket changes.
            if (_lastStageUranium != newFill) {
				if (uranium >= 0) {
					for (int i = 0; i < UraniumStorages.Count; i++)
						UraniumStorages [i].SetFill (newFill);
				}
            }

            _lastStageUranium = newFill;
        }

        if (goldOreLimit > 0)
        {
            int newFill = goldOre * 100 / goldOreLimit;
            // Uses the same tens-bucket rule as minerals: for example, 19 to 20 redraws (bucket 1
            // to 2), while 20 to 29 does not.
            if (_lastStageGoldOre < 0 || Math.Floor(_lastStageGoldOre / 10f) != Math.Floor(newFill / 10f))
            {
				if (goldOre >= 0) {
					for (int i = 0; i < GoldOreStorages.Count; i++)
						GoldOreStorages [i].SetFill (newFill);
				}
            }
            _lastStageGoldOre = newFill;
        }
    }

    /// <summary>
    /// Three cases decide the capacity. An upgrade still under construction uses the MaxStored
    /// value of the config item it upgrades from. Any other building still under construction
    /// counts as 0. A finished building uses its own MaxStored property. Missing keys default to 0.
    /// </summary>
    private int GetCapacity(MapObject obj)
    {
        int ret = 0;

        if (obj.ObjState is BuildingProcessState && Array.IndexOf<string>(obj.Classes, "upgrade") != -1)
        {
            int upgradeFrom = (int)obj.Properties.GetValueOrDefault("UpgradeFrom", 0);
            Dictionary<string, object> upgradeConfigItem = LibProcessor.GetConfigItemByCode(upgradeFrom);
            if (upgradeConfigItem != null)
                ret = (int)upgradeConfigItem.GetValueOrDefault("MaxStored", 0);
        }
        else
        {
            if (!(obj.ObjState is BuildingProcessState))
                ret = (int)obj.Properties.GetValueOrDefault("MaxStored", 0);
        }

        return ret;
    }

    public MapObject FindObjectForPosition(Int2 position)
    {
        // The array covers only cells from MapOffset up to MapSize + MapOffset - 1 on each axis.
        // Cells outside that range are looked up in MapObjectsByCoordsOutsideMap, and null is
        // returned when no object is there.
        if (position.x < MapOffset || position.x >= MapSize + MapOffset ||
            position.y < MapOffset || position.y >= MapSize + MapOffset )
        {
            if (MapObjectsByCoordsOutsideMap.ContainsKey(position))
                return MapObjectsByCoordsOutsideMap[position];

            return null;
        }

        // Array indices are shifted down by MapOffset. With MapOffset 2, position (2,2) reads slot
        // [0,0].
        return MapObjectsByPosition[position.x - MapOffset, position.y - MapOffset];
    }

    /// <summary>
    /// Both corners are inclusive. A multi-cell object fills several cells, so the Contains check
    /// keeps each object once. An empty rect, or one with reversed corners, returns an empty list.
    /// </summary>
    public List<MapObject> FindObjectsForRect(Int2 topLeftCorner, Int2 bottomRightCorner)
    {
        List<MapObject> mapObjects = new List<MapObject>();

        for (int x = topLeftCorner.x; x <= bottomRightCorner.x; x++)
        {
            for (int y = topLeftCorner.y; y <= bottomRightCorner.y; y++)
            {
                MapObject o = FindObjectForPosition(new Int2(x, y));
                if (o != null && !mapObjects.Contains(o)) 
                    mapObjects.Add(o);
            }
        }

        return mapObjects;
    }

    /// <summary>
    /// Walks every entry and returns the value whose key equals id, or null when none matches.
    /// </summary>
    public MapObject FindObjectById(int id)
    {
        foreach (KeyValuePair<int,MapObject> mapObjectKeyValuePair in MapObjectsGeneral)
        {
            if (mapObjectKeyValuePair.Key == id)
                return mapObjectKeyValuePair.Value;
        }

        return null;
    }

    /// <summary>
    /// Returns the first value met during enumeration whose ClassId matches, or null.
    /// </summary>
    public MapObject FindFirstObjectByClass(int class_id)
    {
        foreach (KeyValuePair<int, MapObject> kvp in MapObjectsGeneral)
        {
            if (kvp.Value.ClassId == class_id)
                return kvp.Value;
        }
        return null;
    }

    /// <summary>
    /// When includeAsteroids is set, Asteroids are searched before MapObjectsGeneral, so a matching
    /// asteroid wins over a general object with the same code.
    /// </summary>
    public MapObject FindFirstObjectByCode(int code, bool includeAsteroids = false)
    {
        if (includeAsteroids)
        {
            for (int i = 0; i < Asteroids.Count; i++)
                if (Asteroids[i].Code == code)
                    return Asteroids[i];
        }

        foreach (var kvp in MapObjectsGeneral)
        {
            if (kvp.Value.Code == code)
                return kvp.Value;
        }

        return null; 
    }

    public Int2 GetBuildingPosition(Int2 startPosition, int width, int height, bool returnFirstInsideMap = false)
    {
        //для обучения, если возвращаемая позиция инициализирована, возвращаем ее
        if (ClassSingleton<LibModel>.isInstantinated && !ClassSingleton<LibModel>.Get().TutorialCompleted())
        {
            // During the tutorial, a build position that has been initialised overrides the search
            // entirely.
            Int2 buildPosition = ClassSingleton<LibModel>.Get().GetBuildPosition();
            if (buildPosition.Inited)
                return buildPosition;
        }

        // A start outside the buildable area is first pulled within the buildable borders.
        if (!IsInBuildableArea(startPosition))
            SetPositionWithinBuildableBorders(ref startPosition);

        // Breadth-first search over cells: the queue holds candidates in distance order and the
        // set skips cells already tried, so the nearest acceptable cell to the start is found
        // first.
        Queue<Int2> queue = new Queue<Int2>();
        HashSet<Int2> set = new HashSet<Int2>();
        queue.Enqueue(startPosition);
        while (queue.Count > 0)
        {
            Int2 next = queue.Dequeue();
            if (set.Contains(next))
                continue;
            set.Add(next);


            Int2 topLeftCornerPositionNext;
            Int2 bottomRightCornerPositionNext;
            // Each candidate is treated as the anchor of a width x height footprint. Both corners
            // of that footprint must lie inside the map before it is checked for objects.
            MapObject.GetRect(next, out topLeftCornerPositionNext, out bottomRightCornerPositionNext, width, height, true);

            if (PositionIsInsideMap(topLeftCornerPositionNext) && PositionIsInsideMap(bottomRightCornerPositionNext))
            {
                List<MapObject> mapObjects = FindObjectsForRect(topLeftCornerPositionNext, bottomRightCornerPositionNext);
                // With returnFirstInsideMap, the first footprint fully inside the map is accepted
                // even if it overlaps objects.
                if (mapObjects.Count == 0 || returnFirstInsideMap)
                    return next;
            }

            sbyte[,] dir = new sbyte[,]
           {
                { 0, -1 },
                { 0, 1 },
                { 1, 0 },
                { -1, 0 }
           };

            //проверка не выходят ли границы ячейки за карту, чтобы потом не делать этого
            for (int i = 0; i < 4; i++) //4 - количество элементов в массиве dir
            {
                int x = next.x + dir[i, 0];
                int y = next.y + dir[i, 1];

                Int2 nextPosition = new Int2(x, y);
                // Only the four orthogonal neighbours inside the buildable area are queued, which
                // keeps the search bounded.
                if (IsInBuildableArea(nextPosition))
                    queue.Enqueue(nextPosition);
            }
        }

        // Reached only when no cell qualifies. The possibly clamped start is returned even though
        // it may be occupied.
        return startPosition;
    }

    public static void SetPositionWithinBuildableBorders(ref Int2 pos)
    {
        // The buildable range runs from MapOffset + LeftOuterBorder to MapSize + MapOffset -
        // RightOuterBorder, and is handed to SetPositionWithinBorders.
        int min = MapOffset + LeftOuterBorder;
        int max = MapSize + MapOffset - RightOuterBorder;
        SetPositionWithinBorders(ref pos, min, max);
    }

    public static void SetPositionWithinWalkableBorders(ref Int2 pos)
    {
        // The walkable range spans the whole map, from MapOffset to MapSize + MapOffset.
        int min = MapOffset;
        int max = MapSize + MapOffset;
        SetPositionWithinBorders(ref pos, min, max);
    }
    
    protected void SortMapObjectsByType()
    {
        // Each type list is sorted in place by ascending GetAISortId. List.Sort is not stable, so
        // the order of objects with equal ids may change.
        foreach (List<MapObject> sortComparison in MapObjectsByType.Values)
            sortComparison.Sort((l, r) => l.GetAISortId().CompareTo(r.GetAISortId()));
    }

    public bool IsPositionWalkable(Int2 pos)
    {
        int x = pos.x - MapOffset;
        int y = pos.y - MapOffset;
        // The walkable range is widened by BorderForDeploy on each side beyond the buildable
        // borders. The range check runs first, so _map is only indexed when it passes.
        int min = MapOffset + LeftOuterBorder - BorderForDeploy;
        int max = MapSize + MapOffset - RightOuterBorder + BorderForDeploy;
        // min and max include MapOffset, so the bounds check takes the map position; the _map index
        // takes it shifted by MapOffset.
        return pos.x >= min && pos.x < max && pos.y >= min && pos.y < max && _map[x, y] == MapObjectType.Walkable;
    }
    
//  Очистка
    protected void UnsubscribeUnitPathsSubscribtions()
    {
        foreach (KeyValuePair<MapObjectType, List<MapObject>> keyValue in MapObjectsByType)
        {
            // The Any list is skipped, so objects are visited only through the other type lists.
            if (keyValue.Key == MapObjectType.Any)
                continue;

            // Every object is unsubscribed from every path map in UnitPath.PathMaps.
            for (int i = 0; i<keyValue.Value.Count; i++)
            {
                foreach (UnitPath path in UnitPath.PathMaps.Values)
                {
                    path.UnsubscribeToDestroyed(keyValue.Value[i]);
                }
            }
        }
    }

    protected void DestroyPrefabsAndObjects()
    {
        // When the App is missing or quitting, teardown is skipped entirely.
        if (!MonoSingleton<App>.isInstantinated || MonoSingleton<App>.Get().isQuit)
            return;

        if (MonoSingleton<GameCamera>.isInstantinated)
            MonoSingleton<GameCamera>.Get().dragControl.OnAnyTouchCallback -= TouchHandler;

        workDroneTargetObjectsOnSceneStart.Clear();

        MapObjectSelectionHelper.Instance.Clear();

        // Handlers are detached and jobs are killed before any collection is cleared, so no
        // callback or routine runs against half-cleared state.
        KillUpdateShopJob();

        UnsubscribeUnitPathsSubscribtions();

        ObjectsPool.instance.stop_all_jobs();

        _returnedUnits.Clear();
        JobHelper.kill_job(_returningUnitsJob);
        JobHelper.kill_job(_freezeJob);
        // Called with false after the freeze job has been killed.
        FreezeRoutine(false);

        SubsystemMgrBase<BoostGameObjectRenderMgr>.instance.ClearAllWithRestoreMaterial();

        if (MonoSingleton<PerformanceMonitor>.isInstantinated)
            MonoSingleton<PerformanceMonitor>.Get().StatusChanged -= PerformanceStatusChangedHandler;
        
        ResetHighlightClassAndAction();

        StopWatcher();

        if (MonoSingleton<TouchControl>.isInstantinated)
            MonoSingleton<TouchControl>.Get().Unlock();
        if (MonoSingleton<UICamera>.isInstantinated)
            MonoSingleton<UICamera>.Get().GuiLocked = false;
        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.Get().AllUnitsCallback -= ShowAllUnits;
            MonoSingleton<App>.Get().AndroidBackButtonPressed -= AndroidBackButtonPressedHandler;
        }

        ShowAllUnits(false);



        KillAddUnitsJob();
        KillHeroAppearingJob();

//  Очистка 
        //  Drones
        ClearDronesAndBots();

        //  Объекты на карте
        MapObjectsByType.Clear();
        // Replaced with a new empty array of MapSize x MapSize instead of being cleared in place.
        MapObjectsByPosition = new MapObject[MapSize, MapSize];
        _unavailableCells.Clear();
        _meshCellIndices.Clear();

        //  Collectors
        Collectors.Clear();
        Freezables.Clear();
        MapObjectsByCoordsOutsideMap.Clear();

        // The wall callback is detached before Walls is emptied, while the wall references are
        // still reachable.
        foreach (MapObject wall in Walls)
            wall.MoveYCompletedCallback -= UpdateWallRegistration;

        Walls.Clear();

        if (SubsystemMgrBase<WallRenderMgr>.Initialized)
            SubsystemMgrBase<WallRenderMgr>.instance.ClearAll();

        if (SubsystemMgrBase<BackPlateRenderMgr>.Initialized)
            SubsystemMgrBase<BackPlateRenderMgr>.instance.ClearAll();

        if (SubsystemMgrBase<SelectRepairPlateRenderMgr>.Initialized)
            SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.ClearAll();

        if (SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.Initialized)
            SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.ClearAll();

        Bombs.Clear();
        Factories.Clear();
        DroneBays.Clear();      
        Heroplaces.Clear();
        Statues.Clear();
        Turrets.Clear();
 
        DronesTargets.Clear();
        HeroTargets.Clear();

        MineralStorages.Clear();
        UraniumStorages.Clear();
        GoldOreStorages.Clear();
        SpaceportStorages.Clear();

        //  ручная оптимизация
        _resourceConsumingObjects.Clear();

        // Each military base's Units list is emptied before _militaryBases itself is cleared.
        // Entries that are not MilitaryBaseBuilderMapObject are skipped.
        for (int i = 0; i < _militaryBases.Count; i++)
        {
            MilitaryBaseBuilderMapObject baseMapObject = _militaryBases[i] as MilitaryBaseBuilderMapObject;
            if (baseMapObject == null)
                continue;

            baseMapObject.Units.Clear();
        }
        _militaryBases.Clear();
        _unitsLabs.Clear();
        _commandCenter = null;
        _criusHeroplace = null;

        _squads.Clear();

        _ourAsteroid = null;
        _techLab = null;
        _laboratory = null;

        //  очистка МапОбджектов
        foreach (MapObject mapObj in MapObjectsGeneral.Values)
            FreezeAndDestroyMapObject(mapObj);

        MapObjectsGeneral.Clear();
        MapObjects.Clear();

        for (int i = 0; i < Asteroids.Count; i++)
            FreezeAndDestroyMapObject(Asteroids[i]);

        Asteroids.Clear();

        //  Юниты
        ClearUnits(Units);

        ClearUnits(UnitsGeneral);

        ClearUnits(SquadUnits);

        ClearUnits(SquadUnitsGeneral);

        ClearUnits(DefendersSquadUnits);
        ClearUnits(DefendersSquadUnitsGeneral);

        _destroyedDefenderHeroes.Clear();
        _destroyedAndRetreatedAttackerHeroes.Clear();
        ClearHeroes(DefenderHeroes);
        ClearHeroes(AttackerHeroes);

        // Always reads index 0, so ClearDestroyingObject must remove that entry from
        // _destroyingObjects; the loop ends only when the list is empty.
        while (_destroyingObjects.Count > 0)
        {
            MapObject destroyingObject = _destroyingObjects[0];
            ClearDestroyingObject(destroyingObject);     
        }

        foreach (KeyValuePair<string, List<GameObject>> byShader in _destroyedGrids)
        {
            // Keys must take the form shader.texture: the part before the first dot names the
            // shader and the next part the texture, and both are used to return each grid to the
            // pool.
            string[] shaderKeyParts = byShader.Key.Split('.');
            string shader = shaderKeyParts[0];
            string texture = shaderKeyParts[1];

            foreach (GameObject destroyedGrid in _destroyedGrids[byShader.Key])
            {
                if (destroyedGrid != null)
                    ObjectsPool.instance.disable_obj(destroyedGrid, shader, texture, ObjectPrefabType.Destroyed);
            }           
        }

        _destroyedGrids.Clear();
//  /Очистка

        CellInfo.Clear();
    }

    /// <summary>
    /// Puts the object into FreezeState (passing true) only if it is not already frozen. It then
    /// stops its timer, clears it, detaches both handlers and releases its game object.
    /// </summary>
    private void FreezeAndDestroyMapObject(MapObject mapObj)
    {
        if (!(mapObj.ObjState is FreezeState))
            mapObj.SetState(new FreezeState(mapObj), true);
        
        mapObj.KillTimer();
        mapObj.Clear();
        mapObj.Destroyed -= MapObjectDestroyedHandler;
        mapObj.DestinationYChanged -= MapObjectDestinationYChangedHandler;
        mapObj.ReleaseGameObject(true);
    }

    /// <summary>
    /// Both lists are processed before they are emptied, so each drone and bot is released first.
    /// </summary>
    public void ClearDronesAndBots()
    {
        ClearDrones(Drones);
        ClearDrones(Bots);
        Drones.Clear();
        Bots.Clear();
    }
    
    private void ClearDrones(List<MapObject> drones)
    {
        // Only Drone instances have movement handlers detached, but every entry is cleared and
        // released.
        for (int i = 0; i < drones.Count; i++) {
            MapObject drone = drones[i];
            if (drone is Drone) {
                (drone as Drone).LeavingCurrentPosition -= UnitWentAway;
                (drone as Drone).MovingToPosition -= UnitGoingIn;
            }

            drone.Clear();
            drone.ReleaseGameObject(true);
        }
    }

    /// <summary>
    /// Unlike the other ClearUnits calls, the list itself is emptied here after its units are
    /// released.
    /// </summary>
    protected void ClearHeroes(List<MapObject> heroes)
    {
        ClearUnits(heroes);
        heroes.Clear();
    }

    /// <summary>
    /// Releases the units in each list, then clears the dictionary. The lists themselves are not
    /// emptied.
    /// </summary>
    private void ClearUnits(IDictionary<int, List<MapObject>> units)
    {
        foreach (int k in units.Keys)
        {
            ClearUnits(units[k]);
        }

        units.Clear();
    }

    private void ClearUnits(List<MapObject> units)
    {
        foreach (MapObject unit in units)
        {
            // Units not already frozen are put into FreezeState before being released.
            if (!(unit.ObjState is FreezeState))
                unit.SetState(new FreezeState(unit));
                
            ClearUnit(unit);
        }
    }

    private void ClearUnit(MapObject unit)
    {
        unit.Clear();
        unit.SetDestroyed();

        unit.Destroyed -= UnitDestroyedHandler;
        unit.UnitDeployedNotIgnore -= UnitDeployedNotIgnore;

        // The cast has no null check, so every unit passed in must be a Unit. Attacked is detached
        // from both UnitAttackedHandler and DefenderAttackedHandler, because either may have been
        // attached.
        Unit unitAsUnit = unit as Unit;
        unitAsUnit.Moved -= UnitMovedHandler;
        unitAsUnit.UnitUnhide -= UnitUnhideHandler;
        unitAsUnit.UnitHide -= UnitHideHandler;
        unitAsUnit.Attacked -= UnitAttackedHandler;
        unitAsUnit.Retreated -= UnitRetreatedHandler;
        unitAsUnit.Attacked -= DefenderAttackedHandler;
        unitAsUnit.LeavingCurrentPosition -= UnitWentAway;
        unitAsUnit.MovingToPosition -= UnitGoingIn;   
        if (unit is Perk)
            (unit as Perk).PerkDeployed -= PerkDeployedHandler;

        // Removes the unit from its military base's Units list when that base and its list exist.
        if (unitAsUnit.UnitMilitaryBase != null && (unitAsUnit.UnitMilitaryBase as MilitaryBaseBuilderMapObject).Units != null)
            (unitAsUnit.UnitMilitaryBase as MilitaryBaseBuilderMapObject).Units.Remove(unit);

        // The path map is looked up by the unit's Code. PathChanged is only detached when that map
        // exists.
        UnitPath unitPath = UnitPath.GetPathMap(unit.Code);
        if (unitPath != null)
            unitPath.PathChanged -= (unit as Unit).PathChangedHandler;

        unit.ReleaseGameObject(true);
    }

    /// <summary>
    /// Вызывается при выпуске перезаборщика
    /// </summary>
    protected virtual void PerkDeployedHandler(MapObject obj) { }
    
    /// <summary>
    /// Does nothing while the App is missing or quitting, or when the tool is null. Otherwise it
    /// destroys the tool with true and then resets its view.
    /// </summary>
    private void DestroyToolView(ToolBase tool)
    {
        if (!MonoSingleton<App>.isInstantinated || MonoSingleton<App>.Get().isQuit)
            return;

        if (tool != null)
        {
            tool.Destroy(true);
            tool.ResetView();
        }
    }

    /// <summary>
    /// Tears down ActiveTool, MessagesTool and ChatTool in that order. Any exception is logged
    /// through zalleZo.Error with its message and stack trace and is not rethrown.
    /// </summary>
    protected void DestroyTool()
    {
        try
        {
            DestroyToolView(ActiveTool);
            DestroyToolView(MessagesTool);
            DestroyToolView(ChatTool);
        }
        catch (Exception ex)
        {
            zalleZo.Error(this, string.Format("Error during tool destroying. Message {0} Stack {1}", ex.Message, ex.StackTrace));
        }
    }
}
