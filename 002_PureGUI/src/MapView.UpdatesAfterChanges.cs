/*
 * Applies server-side changes to the base map: moving, upgrading, recoding, adding and removing
 * map objects, unit count changes, hero appearance, and tutorial completion, with the map grids,
 * drones, bubbles, shop counters and active tool updated after each. A batch of changes is first
 * collected per object by AddMapChangesToObjectData, then summarised by GetChangesFlags, and the
 * flags decide which update method runs. Objects are found by id through GetObjOrAsteroidById,
 * which searches MapObjectsGeneral and then the Asteroids list. Asteroid state is saved in player
 * prefs as one compact string per asteroid, and comparing it with the current string yields the
 * new-events counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class MapView : MonoBehaviour
{
    /// <summary>
    /// Builds the record "ObjectId.State.ShouldShow" for one asteroid; for example, id 12 in state
    /// 3 that is visible gives "12.3.True". It is visible when it has no start_after_campaign gate
    /// or that campaign has progress above 0, and its CommandCenterLevel requirement does not
    /// exceed the current command center level.
    /// </summary>
    private string GetAsteroidStateData(MapObject asteroid)
    {
        StringBuilder sb = new StringBuilder();
        int start_1st_asteroid = (int) DictionaryUtils.GetValueOrDefault(asteroid.Properties,
            "start_after_campaign", 0);
        bool should_ignore_lvl_av = start_1st_asteroid == 0 || LibModel.get.GetFromOurWorldNoDry("user", "campaign", start_1st_asteroid.ToString()) > 0;
        bool should_show = should_ignore_lvl_av && !((int)DictionaryUtils.GetValueOrDefault(asteroid.Properties, "CommandCenterLevel", 0) > LibProcessor.get.cc_level());
        sb.Append(asteroid.ObjectId);
        sb.Append(".");
        sb.Append(asteroid.State);
        sb.Append(".");
        sb.Append(should_show);
        return sb.ToString();
    }

    /// <summary>
    /// Counts asteroids whose current state record differs from the saved one, so it is 0 when
    /// nothing has been saved yet.
    /// </summary>
    public int GetAsteroidNewEventsCount()
    {
        return GetNewAsteroidsEventsIds().Count;
    }

    /// <summary>
    /// The saved value holds ';'-separated records, each of them split on '.'. This returns the
    /// parts of the first record whose id field equals the given id, for example ["12","3","True"],
    /// or null when nothing is saved or no record matches.
    /// </summary>
    public string[] GetAsteroidPreviousState(string id)
    {
        var stringValue = PlayerPrefsManager.GetString(GetAsteroidsDataKey());
        if (string.IsNullOrEmpty(stringValue))
        {
            return null;
        }

        var state = stringValue.Split(';');
        if (state == null)
        {
            return null;
        }

        for (int i = 0; i < state.Length; i++)
        {
            var asteroidState = state[i].Split('.');
            if (asteroidState == null || asteroidState.Length == 0)
            {
                continue;
            }

            if (asteroidState[0] == id)
            {
                return asteroidState;
            }
        }

        return null;
    }

    /// <summary>
    /// An asteroid counts as having a new event when its current record from GetAsteroidStateData
    /// is not found as a substring of the saved string. With no saved data the list stays empty, so
    /// nothing is reported before the first save.
    /// </summary>
    public List<int> GetNewAsteroidsEventsIds()
    {
        var res = new List<int>();
        var stringValue = PlayerPrefsManager.GetString(GetAsteroidsDataKey());
        if (string.IsNullOrEmpty(stringValue))
        {
            return res;
        }

        for(int i = 0; i < Asteroids.Count; i++)
        {
            string asteroidStateData = GetAsteroidStateData(Asteroids[i]);
            if (!stringValue.Contains(asteroidStateData))
            {
                res.Add(Asteroids[i].ObjectId);
            }
        }

        return res;
    }

    /// <summary>
    /// Runs only for Asteroid objects that pirates have captured or whose boss is captured in the
    /// current state.
    /// </summary>
    private void CheckAsteroidStateChanged(MapObject changedObj)
    {
        Asteroid asteroid = changedObj as Asteroid;
        if (asteroid == null)
        {
            return;
        }
        
        if (asteroid.CapturedByPirates() || asteroid.BossAsteroidIsCaptured(asteroid.State))
        {
            // How the new asteroid state is recorded depends on the tool: the main builder tool
            // refreshes its global-map counter, the campaign tool saves and plays effects, and any
            // other tool saves the data directly.
            if (ActiveTool != null)
            {
                var mainTool = ActiveTool as MainBuilderTool;
                if (mainTool != null)
                {
                    mainTool.UpdateNewEventsOnGlobalMapCounter();
                }
                else if (ActiveTool is AsteroidsCampaignTool)
                {
                    ((AsteroidsCampaignTool) ActiveTool).SaveAsteroidDataAndShowEffects();
                }
                else
                {
                    SaveAsteroidsData();
                }
                
                // A shop child tool is closed here, after the state is recorded.
                if (ActiveTool.ChildTool is ShopBuildingTool)
                {
                    ActiveTool.RemoveChildTool(false);
                }
                
                // The message is shown only for a pirate capture, not for a boss capture alone.
                if (asteroid.CapturedByPirates())
                {
                    var localizedName = L10N.GetLocalizedL10NInfo("asteroid_" + asteroid.Code, false);
                    ActiveTool.ShowMessage(string.Format(GlobalConstants.DialogStrings.AsteroidHasBeenCaptured, localizedName),
                        MessageDetailsType.Normal);
                }
            }
            
            // Harvesters are rechecked even when no tool is active.
            CheckHarvestersFlight(asteroid);
        }
    }
    
    private void CheckHarvestersFlight(Asteroid asteroid)
    {
        // Only collectors that are spaceport storages can have harvester flights; other collectors
        // are skipped.
        for (int i = 0; i < this.Collectors.Count; i++)
        {
            SpaceportStorageBuilderMapObject storage = this.Collectors[i] as SpaceportStorageBuilderMapObject;
            if (storage == null)
            {
                continue;
            }
            storage.RestartFlightIfPiratesCaptured(asteroid);
        }
    }

    /// <summary>
    /// Makes every spaceport storage among the collectors run its harvest check with both flags
    /// false.
    /// </summary>
    protected void CheckHarvesters()
    {
        for (int i = 0; i < this.Collectors.Count; i++)
        {
            SpaceportStorageBuilderMapObject storage = this.Collectors[i] as SpaceportStorageBuilderMapObject;
            if (storage == null)
            {
                continue;
            }
            storage.CheckHarvest(false, false);
        }
    }

    /// <summary>
    /// True only for the minerals, uranium and gold_ore resource names; any other change name gives
    /// false.
    /// </summary>
    private static bool ResourceChanged(ChangeValue change)
    {
        return change.Name == ResourceType.minerals.ToString() || change.Name == ResourceType.uranium.ToString() ||
               change.Name == ResourceType.gold_ore.ToString();
    }

    /// <summary>
    /// The object is removed from the map structures at its old position before Position changes,
    /// and then added back at the new one. Reversing that order would leave the old cells marked as
    /// occupied.
    /// </summary>
    private void UpdatesAfterPositionChanged(int objKey, MainChangesFlags changesFlags)
    {
        Int2 oldPos = MapObjectsGeneral[objKey].Position;

        RebuildMapObjectRemoved(MapObjectsGeneral[objKey], false);
        // int.MinValue is the "axis unchanged" sentinel set by GetChangesFlags, so a change
        // carrying only y keeps the old x; for example, old (4,7) with NewY 9 becomes (4,9).
        Int2 newPos = oldPos;
        if (changesFlags.NewX > int.MinValue)
        {
            newPos.x = changesFlags.NewX;
        }

        if (changesFlags.NewY > int.MinValue)
        {
            newPos.y = changesFlags.NewY;
        }
        
        MapObjectsGeneral[objKey].Position = newPos;
        RebuildMapObjectAdded(MapObjectsGeneral[objKey]);

        MapObjectType mapObjType = MapObjectsGeneral[objKey].GetObjectType();
        // Both the new and the old position are passed, so the cells under the old footprint can
        // be freed and those under the new one blocked.
        UpdateUnavalableCells(MapObjectsGeneral[objKey], MapObjectsGeneral[objKey].ObjectId,
            MapObjectsGeneral[objKey].Width, MapObjectsGeneral[objKey].Height, MapObjectsGeneral[objKey].Position,
            oldPos, false, !InReplayTutorial(), mapObjType);
        // A wall is re-joined with its neighbours; any other object marks the path maps dirty so
        // they are rebuilt.
        if (mapObjType == MapObjectType.Wall)
        {
            AdjustWall(MapObjectsGeneral[objKey], false);
        }
        else
        {
            this.SetPathMapsDirty();
        }

        // A building under construction, or an obstacle being cleaned, has a drone working on it,
        // and that drone must follow the object to its new spot.
        if (MapObjectsGeneral[objKey].ObjState is BuildingProcessState 
            || (MapObjectsGeneral[objKey].GetObjectType() == MapObjectType.Obstacle
                && MapObjectsGeneral[objKey].ObjState is WorkingProcessState))
        {
            MoveDrone(MapObjectsGeneral[objKey]);
        }

        CheckIfDroneOrBotTarget(MapObjectsGeneral[objKey]);
        // The drone bay buff flag is cleared before the buffs are recalculated, so that the
        // recalculation decides from the new position whether it applies. Whether the moved object
        // has ClassId 80100 is passed on to the refresh.
        MapObjectsGeneral[objKey].UnderDroneBayBuff = false;
        RefreshDroneBaysBuffs(MapObjectsGeneral[objKey].ClassId == 80100, null);
        RefreshCriusAura(MapObjectsGeneral[objKey]);
        
        // A hero place in a broken or working state sets its hero state again after the move.
        if (MapObjectsGeneral[objKey] is HeroplaceBuilderMapObject)
        {
            GameObjectState state = MapObjectsGeneral[objKey].GetObjStateBasedOnState(true);
            if (state is BrokenState || state is WorkingProcessState)
            {                
                (MapObjectsGeneral[objKey] as HeroplaceBuilderMapObject).SetHeroState();
            }
        }

    }

    /// <summary>
    /// Rebuilds an upgraded object's visuals and refreshes the UI the upgrade affects. If the
    /// object is a research center, its factory is rebuilt as well and added to
    /// objectSetForBuildingAction; that factory is returned, otherwise null.
    /// </summary>
    private MapObject UpdateObjAfterUpgrade(HashSet<MapObject> objectSetForBuildingAction, int objId, int objKey)
    {
        MapObject auxMapObject = null;
        bool transformPosCache = false;
        bool gamePosCache = false;
        Vector3 transformPos = Vector3.zero;
        Vector3 gamePos = Vector3.zero;

        // Positions are cached before InstantiateMapObject and written back afterwards, so the
        // rebuilt model stays where the old one stood, including any offset the transform had,
        // such as a lift during placement.
        MapObject foundMapObject = this.GetObjOrAsteroidById(objKey);

        if (foundMapObject.GameObject != null)
        {
            gamePosCache = true;
            gamePos = foundMapObject.GameObject.transform.position;
        }

        if (foundMapObject.ObjectTransform != null)
        {
            transformPosCache = true;
            transformPos = foundMapObject.ObjectTransform.position;
        }

        foundMapObject.InstantiateMapObject(false, false);        
        if (foundMapObject.GetObjectType() == MapObjectType.Wall)
        {
            this.AdjustWall(foundMapObject, false);
        }

        if (gamePosCache && foundMapObject.GameObject != null)
        {
            foundMapObject.GameObject.transform.position = gamePos;            
        }

        if (transformPosCache && foundMapObject.ObjectTransform != null)
        {
            foundMapObject.ObjectTransform.position = transformPos;                        
        }

        if (foundMapObject is LaboratoryBuilderMapObject || foundMapObject is ShipBuilderMapObject)
        {
            RefreshLaboratoryHint();
        }

        if (foundMapObject is SpaceportStorageBuilderMapObject)
        {
            UpdateAsteroidBubbles();
        }

        if (foundMapObject is AuroraBuilderMapObject)
        {
            (foundMapObject as AuroraBuilderMapObject).ResetCanBeUpgraded();
        }
        
        RefreshCriusAura(foundMapObject);

        // After a units lab upgrade, a selection tool showing a factory linked to this lab is
        // closed, so the panel does not show data from before the upgrade.
        if (foundMapObject is UnitsLabBuilderMapObject)
        {
            (foundMapObject as UnitsLabBuilderMapObject).ResetCanBeUpgraded();
            if (this.ActiveTool != null)
            {
                SelectObjectTool selectTool = (this.ActiveTool.ChildTool as SelectObjectTool);
                if (selectTool != null)
                {
                    if (selectTool.SelectedObject is FactoryBuilderMapObject
                        && objKey == (selectTool.SelectedObject as FactoryBuilderMapObject).UnitsLabId)
                    {
                        this.ActiveTool.RemoveChildTool(false);
                    }
                }
            }
        }

        // A research center and its factory are drawn together, so the factory is re-instantiated
        // with the same position caching, and the flags are reset first so the values cached for
        // the research center are not reused.
        if (foundMapObject is FactoryResearchCenter)
        {
            this.RefreshLaboratoryHint();
            auxMapObject = this.FindFactoryForResearchCenterId(foundMapObject.ObjectId);
            
            if (auxMapObject != null)
            {
                gamePosCache = false;
                transformPosCache = false;

                if (auxMapObject.GameObject != null)
                {
                    gamePosCache = true;
                    gamePos = auxMapObject.GameObject.transform.position;
                }

                if (auxMapObject.ObjectTransform != null)
                {
                    transformPosCache = true;
                    transformPos = auxMapObject.ObjectTransform.position;
                }

                auxMapObject.InstantiateMapObject(false, false);
                if (gamePosCache)
                {
                    auxMapObject.GameObject.transform.position = gamePos;
                    if (auxMapObject.ObjectTransform != null)
                    {
                        if (transformPosCache)
                        {
                            auxMapObject.ObjectTransform.transform.position = transformPos;
                        }
                    }
                }

                objectSetForBuildingAction.Add(auxMapObject);
            }
        }
        else if (this.CommandCenter == foundMapObject)
        {
            // A command center upgrade changes which buildings and upgrades are allowed, so all
            // level-gated UI is refreshed and an open shop child tool is destroyed.
            this.UpdateUpgradeBubbles();
            this.UpdateMainGUIButtons();

            this.UpdateBrokenMilitaryBasesBubbles();
            this.UpdateShopCounters();
            this.UpdateBrokenShipHint();

            this.UpdateUnitsLabAndAurora();
            this.UpdateAsteroidBubbles();
            this.TryToCallJim();
            this.CheckStarBonus();

            if (ActiveTool != null && ActiveTool.ChildTool is ShopTool)
            {
                ActiveTool.ChildTool.Destroy(false);
            }
        }

        return auxMapObject;
    }

    /// <summary>
    /// Does nothing here; it is a virtual hook called after a command center upgrade.
    /// </summary>
    protected virtual void CheckStarBonus()
    {
        return;
    }

    private void UpdateUnitsLabAndAurora()
    {
        // Clears the cached can-be-upgraded state on each units lab and on the Aurora, so it is
        // computed again after a level change.
        for (int i = 0; i < this.UnitsLabs.Count; i++)
        {
            UnitsLabBuilderMapObject unitsLab = this.UnitsLabs[i] as UnitsLabBuilderMapObject;
            if (unitsLab == null)
            {
                continue;
            }

            unitsLab.ResetCanBeUpgraded();
        }

        if (this.Aurora != null)
        {
            this.Aurora.ResetCanBeUpgraded();
        }
    }

    /// <summary>
    /// Does nothing for an id missing from MapObjectsGeneral, which includes asteroids.
    /// </summary>
    private void RemoveFromConsumingObjectsAndFreeDrone(int objKey)
    {
        if (!this.MapObjectsGeneral.ContainsKey(objKey))
        {
            return;
        }

        this.RemoveObjectFromConsumingListAndFreeDrone(this.MapObjectsGeneral[objKey]);
    }

    /// <summary>
    /// The object leaves the resource-consuming list before its drone is freed.
    /// </summary>
    private void RemoveObjectFromConsumingListAndFreeDrone(MapObject obj)
    {
        this.RemoveResourceConsumingObj(obj);
        this.FreeDrone(obj);
    }

    /// <summary>
    /// When an obstacle enters the working state, cleaning starts, so the sound plays and a drone
    /// is taken; when it leaves that state, the drone is released. Other transitions do nothing.
    /// </summary>
    private void UpdateObstacleAfterStateChanged(int objKey, GameObjectState previousState, GameObjectState newState)
    {
        if (newState is WorkingProcessState)
        {
            PlaySound2D("obstacles", "clean_started");
            this.BusyDrone(this.MapObjectsGeneral[objKey]);
        }
        else if (previousState is WorkingProcessState)
        {
            this.FreeDrone(this.MapObjectsGeneral[objKey]);
        }
    }

    /// <summary>
    /// Sums up one object's collected changes. Position and "stopped" are flagged whenever their
    /// keys are present, while state, at and code are flagged only when they differ from the
    /// object's current values. For example, {x:5, state:2} on an object already in state 2 gives
    /// PositionChanged true, NewX 5, NewY int.MinValue and StateChanged false. Values must be boxed
    /// ints because of the casts.
    /// </summary>
    private MainChangesFlags GetChangesFlags(Dictionary<int, Dictionary<string, object>> objData, int objKey)
    {
        MapObject mapObject = this.GetObjOrAsteroidById(objKey);

        MainChangesFlags changesFlags;
        // The struct is declared without new, so every field has to be assigned here before the
        // struct can be returned.
        changesFlags.PositionChanged = false;
        changesFlags.NewX = int.MinValue;
        changesFlags.NewY = int.MinValue;
        changesFlags.StateChanged = false;
        changesFlags.StoppedChanged = false;
        changesFlags.AtChanged = false;
        changesFlags.CodeChanged = false;
        foreach (var key in objData[objKey].Keys)
        {
            if (key == "x")
            {
                changesFlags.NewX = (int)objData[objKey][key];
                changesFlags.PositionChanged = true;
            }
            else if (key == "y")
            {
                changesFlags.NewY = (int)objData[objKey][key];
                changesFlags.PositionChanged = true;
            }
            else if (key == "stopped")
            {
                changesFlags.StoppedChanged = true;
            }
            else if (key == "state" && mapObject.State != (int)objData[objKey][key])
            {
                changesFlags.StateChanged = true;
            }
            else if (key == "at" && mapObject.At != (int)objData[objKey][key])
            {
                changesFlags.AtChanged = true;
            }
            else if (key == "code" && mapObject.Code != (int)objData[objKey][key])
            {
                changesFlags.CodeChanged = true;
            }
        }

        return changesFlags;
    }

    /// <summary>
    /// Reloads config properties for the object's new code and returns true when the new code needs
    /// a builder. In that case the object is only added to objectSetForBuildingAction and is not
    /// instantiated now. Walls never take the builder path and are rebuilt at once.
    /// </summary>
    private bool UpdateObjectAfterCodeChange(HashSet<MapObject> objectSetForBuildingAction, int objKey, 
        MainChangesFlags changesFlags)
    {
        bool requestBuilder = false;
        MapObject mapObject = this.GetObjOrAsteroidById(objKey);
        Dictionary<string, object> properties = LibProcessor.GetConfigItemByCode(mapObject.Code);
        // When the new code has no config entry, the old properties are kept.
        if (properties != null)
        {
            mapObject.Properties = properties;
            mapObject.ResetCachedProperties();
        }

        if (mapObject.GetObjectType() == MapObjectType.MilitaryBase)
        {
            this.UpdateMilitaryBasesBubbles();
        }

        mapObject.UpdateHPBuff();
        RefreshCriusAura(mapObject);

        bool hasNeedBuilderAction = !((int)DictionaryUtils.GetValueOrDefault(mapObject.Properties, "need_builder", 0) == 0);
        bool isWall = mapObject.GetObjectType() == MapObjectType.Wall;
        if (hasNeedBuilderAction && !isWall)
        {
            requestBuilder = true;
            objectSetForBuildingAction.Add(mapObject);
        }
        else
        {
            // The StateChanged flag is passed on, so the rebuild also reflects a state change that
            // arrived in the same batch.
            mapObject.InstantiateMapObject(changesFlags.StateChanged, false);
            if (isWall)
            {
                AdjustWall(mapObject, true);
            }
        }

        return requestBuilder;
    }

    /// <summary>
    /// Handles an object removed from the map. An asteroid is only dropped from the Asteroids list,
    /// with none of the clean-up below. oldCode is the code the object had before removal, used for
    /// statue data and the gift codes.
    /// </summary>
    private void UpdatesForRemovingObject(bool spiceChanged, int spiceAdded,
        Dictionary<int, Dictionary<string, object>> objData, int objKey, int oldCode)
    {
        MapObject obj = this.GetObjOrAsteroidById(objKey);

        if (this.Asteroids.Contains(obj))
        {
            this.Asteroids.Remove(obj);
            return;
        }

        GameObjectState previousState = obj.ObjState;
        MapObjectType mapObjType = obj.GetObjectType();
        // The state is read before UpdateRemoveObject, so an obstacle that was still being cleaned
        // plays the clean-over sound.
        if ((previousState is WorkingProcessState)
            && (mapObjType == MapObjectType.Obstacle))
        {
            PlaySound2D("obstacles", "clean_over");
        }

        this.UpdateRemoveObject(obj);
        // The spice bubble text is set only when spice was actually added, for example "#R+25##"
        // for 25.
        if (spiceChanged && spiceAdded > 0)
        {
            obj.ResourceCollected = String.Format("#R+{0}##", spiceAdded);
        }

        this.RemoveObjectFromConsumingListAndFreeDrone(obj);

        SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UnegisterMapObject(obj);
        SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.UnegisterMapObject(obj);
        // Removing a statue drops its reclaim crystal, resets the cached statue data and refreshes
        // the tech lab bubbles, which depend on the statues that exist.
        if (mapObjType == MapObjectType.Statue)
        {
            var statue = AllStatues.GetStatueDataByCode(oldCode, null);
            this.SetCrystalBubble(obj, statue);
            AllStatues.Reset();

            this.UpdateTechLabBubbles();
            PlaySound2D("gui", "dissection_statue");
        }
        else if (mapObjType == MapObjectType.Obstacle)
        {
            // These three obstacle codes play the gift explosion effect at the object's position.
            if (oldCode == 91115 || oldCode == 91116 || oldCode == 91117)
            {
                var vect = obj.GetFixedPosition(); 
                var go = ObjectsPool.instance.request_effect_instantiation("gift_explosion", "1", vect,
                    Quaternion.identity, obj.ObjectId, null, string.Empty, 5f);
            }
        }

        MainBuilderTool mainTool = ActiveTool as MainBuilderTool;
        if (mainTool != null)
        {
            // Removing a building frees a shop slot, so the counter goes up; obstacles, decor and
            // statues do not count toward it.
            if (mapObjType != MapObjectType.Obstacle &&
                mapObjType != MapObjectType.Decor &&
                mapObjType != MapObjectType.Statue)
            {
                mainTool.IncrementShopCounter();
            }

            mainTool.UnsubscribeToBubbleHitRaycast(obj);
            mainTool.UnsubscribeToHitEvent(obj);
        }

        // The bubble-count disappear routine runs as a job after all other clean-up.
        Job.make(obj.BubbleCountDisappearRoutine());
    }

    /// <summary>
    /// Registers a newly built object with the active tool, the map grid, path maps, walls, buffs
    /// and bubbles.
    /// </summary>
    private void UpdateAfterNewBuilding(MapObject newMapObj)
    {
        MapObjectType newMapObjType = newMapObj.GetObjectType();
        MainBuilderTool mainTool = ActiveTool as MainBuilderTool;
        if (mainTool != null)
        {
            mainTool.SubscribeToBubbleHitRaycast(newMapObj);
            mainTool.SubscribeToHitEvent(newMapObj);

            if (this.CommandCenter != null)
            {
                string classIdString = newMapObj.ClassId.ToString();
                // The command center's properties map a class id to an allowed count, compared
                // with the user's building count for that class.
                int neededLevelForNewBuilding =
                    (int) DictionaryUtils.GetValueOrDefault(this.CommandCenter.Properties, classIdString, 0);
                int unfinishedCountOfNewBuilding =
                    LibModel.get.Get("user", "buildings", classIdString);
                    
                if (newMapObjType == MapObjectType.Statue)
                {
                    this.UpdateTechLabBubbles();
                }

                // Non-wall objects always reach the decrement check. A wall does so only once the
                // user's count reaches the command center's limit; for example, with a limit of
                // 10, the 9th wall leaves the counter unchanged and the 10th decrements it.
                if (newMapObjType != MapObjectType.Wall || unfinishedCountOfNewBuilding >= neededLevelForNewBuilding)
                {
                    if (newMapObjType != MapObjectType.Decor &&
                        !(newMapObj is DronBayBuilderMapObject) &&
                        newMapObjType != MapObjectType.Statue)
                    {
                        mainTool.DecrementShopCounter();
                    }
                }
            }
        }

        RebuildMapObjectAdded(newMapObj);
        // A new Int2 is given as the old position because the object had no previous footprint.
        UpdateUnavalableCells(newMapObj, newMapObj.ObjectId, newMapObj.Width, newMapObj.Height, newMapObj.Position,
            new Int2(), false, !InReplayTutorial(), newMapObjType);

        // Objects whose position can be edited are raised 2 units on Y before the model is synced
        // with the logical position.
        if (newMapObj.PositionCanBeEdited() && newMapObj.ObjectTransform != null)
        {
            newMapObj.ObjectTransform.position += new Vector3(0, 2.0f, 0);
        }
        
        newMapObj.SyncModelPositionWithPosition();

        this.SetPathMapsDirty();
        if (newMapObjType == MapObjectType.Wall)
        {
            this.AdjustWall(newMapObj, false);
        }

        this.UpdateUpgradeBubbles();
        if (newMapObj is MilitaryBaseBuilderMapObject)
        {
            // A new military base takes every unit that has no base.
            AssignToUnitsWithNoBase(newMapObj);
        }

        SpaceportStorageBuilderMapObject storage = newMapObj as SpaceportStorageBuilderMapObject;
        if (storage != null)
        {
            // A new spaceport storage gives another chance for TryToCallJim.
            TryToCallJim();
        }

        newMapObj.UnderDroneBayBuff = false;
        RefreshDroneBaysBuffs(newMapObj.ClassId == 80100, null);
        RefreshCriusAura(newMapObj);
    }

    /// <summary>
    /// Re-keys units after an army upgrade. The previous code is taken from the "army" change in
    /// the same batch whose Value is 0; if there is none, previousCode stays 0 and only an empty
    /// list is added under the new code. Both unit dictionaries are moved, then every unit under
    /// the new code is re-instantiated in place. Returns the new code.
    /// </summary>
    private int UpdateUnitsAfterUpgrade(Changes changes, ChangeValue change)
    {
        int previousCode = 0;
        foreach (ChangeValue cng in changes)
        {
            if (cng.Class == "army" && cng.Value == 0)
            {
                previousCode = int.Parse(cng.Object);
                break;
            }
        }

        int newCode = int.Parse(change.Object);
        this.UpdateUnitsAfterUpdate(this.Units, previousCode, newCode);
        this.UpdateUnitsAfterUpdate(this.UnitsGeneral, previousCode, newCode);
        foreach (MapObject mapObject in this.UnitsGeneral[newCode])
        {
            Unit unit = mapObject as Unit;
            // InstantiateUnitInSamePositionAndRotation runs with the flag cleared, so a set flag
            // is saved first and restored afterwards.
            bool updateMilitaryBaseWhenArrived = false;
            if (unit.UpdateMilitaryBaseWhenArrived)
            {
                unit.UpdateMilitaryBaseWhenArrived = false;
                updateMilitaryBaseWhenArrived = true;
            }
            
            mapObject.InstantiateUnitInSamePositionAndRotation();
            
            // if the base needs to be updated as soon as the unit arrives we set this back here
            if (updateMilitaryBaseWhenArrived)
            {
                unit.UpdateMilitaryBaseWhenArrived = true;
            }
        }

        return newCode;
    }

    /// <summary>
    /// Moves all units from previousCode to newCode and sets their Code. With a standard
    /// dictionary, Add throws if newCode is already a key, so the new code must not exist yet.
    /// </summary>
    private void UpdateUnitsAfterUpdate(IDictionary<int, List<MapObject>> units, int previousCode, int newCode)
    {
        units.Add(newCode, new List<MapObject>());
        if (units.ContainsKey(previousCode))
        {
            foreach (MapObject unit in units[previousCode])
            {
                units[newCode].Add(unit);
                unit.Code = newCode;
            }

            units[previousCode].Clear();
            units.Remove(previousCode);
        }
    }

    /// <summary>
    /// diff is the change in a factory's unit count. For example, 2 to 5 gives diff 3: three
    /// creations and three add routines with indexes _totalUnits+0 to +2. 5 to 3 removes two units
    /// of that code. A diff of 0 goes to the removal branch with zero iterations.
    /// </summary>
    private void UpdatesForUnitsChanges(int objId, ChangeValue change)
    {
        int diff = change.Value - change.OldValue;
        if (diff > 0)
        {
            PlaySound2D("units", "ready");
            for (int i = 0; i < diff; i++)
            {
                this.OnUnitCreated(change.Object);
                float firstDelay = ConfigConstants.units_creation_delay;
                // Each factory has one add-units job. While it runs, new routines are attached as
                // child jobs so the units appear one after another and do not start in parallel.
                Job a_job = DictionaryUtils.GetValueOrDefault(this._addUnitsJobs, objId, null);
                if (!JobHelper.is_running(a_job))
                {
                    a_job = new Job(AddUnitRoutine(firstDelay, ConfigConstants.units_creation_delay_end,
                        int.Parse(change.Object), _totalUnits + i, MapObjectsGeneral[objId] as FactoryBuilderMapObject));
                    this._addUnitsJobs[objId] = a_job;
                }
                else
                {
                    a_job.createAndAddChildJob(AddUnitRoutine(firstDelay, ConfigConstants.units_creation_delay_end,
                        int.Parse(change.Object), _totalUnits + i, MapObjectsGeneral[objId] as FactoryBuilderMapObject));
                }
            }
        }
        else
        {
            int num = -diff;
            int unitCode = int.Parse(change.Object);
            for (int k = 0; k < num; k++)
            {
                this.RemoveUnit(unitCode, objId);
            }
        }
    }

    /// <summary>
    /// Does nothing here; it is a virtual hook called for each asteroid when the tutorial
    /// completes.
    /// </summary>
    protected virtual void StartAsteroidCampaignIfNeeded(int objectId, int code, int state)
    {
        return;
    }

    /// <summary>
    /// After the tutorial, the bubbles and counters are refreshed. Asteroid campaigns may start,
    /// then the asteroid bubbles are updated and the asteroid data is saved last, so the saved
    /// records already reflect those campaigns.
    /// </summary>
    private void UpdatesOnTutorialComplete()
    {
        App.OnTutorialCompleted();
        UpdateBrokenMilitaryBasesBubbles();
        this.UpdateShopCounters();


        ShowGPConnect();

        if (TargetWatcher.isInstantinated)
        {
            TargetWatcher.get.ResetTarget();
        }

        for (int i = 0; i < this.Asteroids.Count; i++)
        {
            StartAsteroidCampaignIfNeeded(Asteroids[i].ObjectId, Asteroids[i].Code, Asteroids[i].State);
        }

        this.UpdateAsteroidBubbles();
        this.SaveAsteroidsData();
    }

    /// <summary>
    /// The hero's code is taken from the change value, and its properties come from the hero config
    /// before the model is rebuilt.
    /// </summary>
    private void UpdateHero(MapObject hero, ChangeValue change)
    {
        hero.Code = change.Value;
        hero.Properties = LibProcessor.GetConfigHeroByCode(hero.Code);
        hero.InstantiateUnitInSamePositionAndRotation();
    }

    /// <summary>
    /// Collects one change into objData under the object's id and returns that id. A second change
    /// with the same name for the same object in one batch makes Dictionary.Add throw. Some names
    /// also have immediate effects: boost_till rechecks the boost (with a sound when above 0),
    /// dont_defend resets a hero place, and not_upgraded set to 0 lowers the shop counter.
    /// </summary>
    private int AddMapChangesToObjectData(Dictionary<int, Dictionary<string, object>> objData, ChangeValue change)
    {
        int objId = int.Parse(change.Object);
        if (!objData.ContainsKey(objId))
        {
            objData.Add(objId, new Dictionary<string, object>());
        }

        objData[objId].Add(change.Name, change.Value);
        MapObject mapObject = this.GetObjOrAsteroidById(objId);
        if (mapObject is SpaceportStorageBuilderMapObject)
        {
            UpdateAsteroidBubbles();
        }

        if (change.Name == "boost_till")
        {
            if (change.Value > 0)
            {
                PlaySound2D("gui", "acceleration_crystals");
            }

            mapObject.CheckBoost(true);
        }

        if (change.Name == "dont_defend")
        {
            HeroplaceBuilderMapObject hm = mapObject as HeroplaceBuilderMapObject;
            if (hm != null)
            {
                hm.SetHeroState();
            }
        }

        if (change.Name == "not_upgraded" && change.Value == 0)
        {
            var mainTool = ActiveTool as MainBuilderTool;
            if (mainTool != null)
            {
                mainTool.DecrementShopCounter();
            }
        }

        return objId;
    }

    /// <summary>
    /// MapObjectsGeneral is searched first, then Asteroids; null when the id is in neither.
    /// </summary>
    private MapObject GetObjOrAsteroidById(int objId)
    {
        MapObject mapObject = DictionaryUtils.GetValueOrDefault(this.MapObjectsGeneral, objId, null);
        if (mapObject == null)
        {
            mapObject = this.Asteroids.Find(a => a.ObjectId == objId);
        }

        return mapObject;
    }

    /// <summary>
    /// Buffs are re-initialised from the world data before hitpoints are reset, so each object
    /// computes its hitpoints with the new buffs; drone bay and Crius aura buffs are applied after
    /// that.
    /// </summary>
    private void RefreshBuffs()
    {
        Config.InitBuffs(LibModel.get.our_world);

        foreach (var mgo in MapObjectsGeneral)
        {
            mgo.Value.ResetHitpoints();
        }

        RefreshDroneBaysBuffs();
        RefreshCriusAura(CriusHeroplace);
    }

    /// <summary>
    /// A hero that appears while another appearance job is running is queued as a child job, so the
    /// heroes show up one after another.
    /// </summary>
    private void StartHeroAppearingJob(string newHeroId)
    {
        if (_heroAppearingJob != null && _heroAppearingJob.running)
        {
            _heroAppearingJob.createAndAddChildJob(HeroAppearingRoutine(newHeroId));
        }
        else
        {
            _heroAppearingJob = new Job(HeroAppearingRoutine(newHeroId));
        }
    }

    protected void KillHeroAppearingJob()
    {
        JobHelper.kill_job(_heroAppearingJob);
    }

    /// <summary>
    /// Waits one second of real time, which Time.timeScale does not affect, then adds the hero from
    /// the world's heroes data and plays the placement sound and effect at its position.
    /// </summary>
    private IEnumerator HeroAppearingRoutine(string newHeroId)
    {
        float startedAt = Time.realtimeSinceStartup;
        while(Time.realtimeSinceStartup - startedAt < 1.0f)
        {
            yield return null;
        }
        
        Dictionary<string, object> heroes = LibModel.get.our_world["heroes"] as Dictionary<string, object>;
        MapObject hero = this.AddHero(heroes[newHeroId] as Dictionary<string, object>, true, newHeroId);
        PlaySound2D("units", "placed");
        ObjectsPool.instance.request_effect_instantiation("4000000", "1",
            hero.Position.ToVector3_XZ(), Quaternion.identity, this._totalUnits);
    }

    /// <summary>
    /// Only a Statue with a reclaim crystal gets the "+N" bubble, crystal type, bubble code and
    /// drop effect; anything else is left unchanged.
    /// </summary>
    private void SetCrystalBubble(MapObject removingObj, StatueItemData statue)
    {
        if (removingObj is Statue && statue != null && statue.ReclaimCrystal != null)
        {
            removingObj.ResourceCollected = string.Format("+{0}", statue.ReclaimCrystal.Value);
            removingObj.Crystal = statue.ReclaimCrystal.Type;
            removingObj.ResourceBubbleCode = "800005";

            Vector3 position = removingObj.GetFixedPosition();
            GameObject crystalDropObject = ObjectsPool.instance.request_effect_instantiation("crystal_drop", "1",
                position, Quaternion.identity, removingObj.ObjectId, null, string.Empty, 5f);

            // The effect pool may return null, and then no animation is set up.
            if (crystalDropObject != null)
            {
                CrystalDropEffectViewController cr = crystalDropObject.GetComponent<CrystalDropEffectViewController>();
                cr.SetupAnimationByCrystalType(statue.ReclaimCrystal.Type, true);
            }
        }
    }

    /// <summary>
    /// Does nothing when TechLab is missing or is not a TechLabBuilderMapObject.
    /// </summary>
    private void UpdateTechLabBubbles()
    {
        TechLabBuilderMapObject techLab = this.TechLab as TechLabBuilderMapObject;
        if (techLab != null)
        {
            techLab.ResetCanBuildValue();
            techLab.UpdateBubbles();
        }
    }

    private void UpdateMilitaryBaseUnitsCoords(MapObject mapObject)
    {
        MilitaryBaseBuilderMapObject militaryBase = mapObject as MilitaryBaseBuilderMapObject;
        if (militaryBase == null)
        {
            return;
        }

        militaryBase.UpdateAllUnitsCoords();
    }

    /// <summary>
    /// Clears CheckGPConnection on every platform, but shows the connection form only on the
    /// Android, Samsung and T-Store platforms and only under the main builder tool.
    /// </summary>
    public void ShowGPConnect()
    {
        CheckGPConnection = false;
        if (PlatformHelper.currentPlatform() == Platforms.android 
            || PlatformHelper.currentPlatform() == Platforms.samsung
            || PlatformHelper.currentPlatform() == Platforms.tstore) 
        {
            MainBuilderTool tool = (ActiveTool as MainBuilderTool);
            if (tool != null)
            {
                tool.ShowGPConnectionForm();
            }
        }
    }

    /// <summary>
    /// Ships are spread along X to the left of the research center's rally point, repeating every
    /// _shipRallyPointXMaxOffset indexes; for example, with min offset 2 and max offset 3, index 4
    /// shifts x by 2 + 1 = 3.
    /// </summary>
    private Int2 GetShipRallyPosition(int index)
    {
        Int2 resCenterPos = this.GetResearchCenterRallyPosition();
        resCenterPos.x -= this._shipRallyPointXMinOffset + index % this._shipRallyPointXMaxOffset;
        return resCenterPos;
    }

    /// <summary>
    /// Removes one unit of the given code. By default the first one in UnitsGeneral is taken; with
    /// a factory id, it is the unit in Units whose military base is that factory's base, and
    /// nothing happens if none matches. The unit is frozen before it is cleared and removed from
    /// both dictionaries.
    /// </summary>
    private void RemoveUnit(int unitCode, int factoryId)
    {
        if (unitCode <= 0)
        {
            return;
        }

        if (!this.UnitsGeneral.ContainsKey(unitCode) || this.UnitsGeneral[unitCode].Count == 0)
        {
            return;
        }

        var unit = this.UnitsGeneral[unitCode][0];
        if (factoryId > 0)
        {
            MapObject cc = this.FindMilitaryBaseForFactoryId(factoryId);
            // This lookup reads Units[unitCode] directly, so it relies on Units holding that code
            // whenever UnitsGeneral does.
            unit = this.Units[unitCode].Find(u =>
            {
                Unit unitTemp = u as Unit;
                if (unitTemp == null)
                {
                    return false;
                }

                if (unitTemp.UnitMilitaryBase == null)
                {
                    return false;
                }

                return unitTemp.UnitMilitaryBase == cc;
            });
        }

        if (unit == null)
        {
            return;
        }

        if (!(unit.ObjState is FreezeState))
        {
            unit.SetState(new FreezeState(unit), false);
        }
        this.ClearUnit(unit);
        this.UnitsGeneral[unitCode].Remove(unit);

        if (this.Units.ContainsKey(unitCode))
        {
            this.Units[unitCode].Remove(unit);
        }

        this.UpdateReinforceIndicatorAndButton();
    }

    /// <summary>
    /// Factories that are not FactoryBuilderMapObject are skipped; each of the others sets its
    /// lights.
    /// </summary>
    public void UpdateFactoriesLights()
    {
        for (int i = 0; i < this.Factories.Count; i++)
        {
            FactoryBuilderMapObject factory = this.Factories[i] as FactoryBuilderMapObject;
            if (factory == null)
            {
                continue;
            }

            factory.SetLights();
        }
    }

    /// <summary>
    /// Links each factory with its research center, military base and units lab; this is skipped in
    /// preview mode. Factories are sorted by X descending first, so they are processed right to
    /// left.
    /// </summary>
    private void SetResearchCenterAndMilitaryBaseToFactories()
    {
        if (LibModel.PreviewMode)
        {
            return;
        }

        this.Factories.Sort((l, r) =>
        {
            // A pair in which either position is not initialised compares as -1.
            if (!l.Position.Inited || !r.Position.Inited)
            {
                return -1;
            }

            return r.Position.x.CompareTo(l.Position.x);
        });
        for (int i = 0; i < this.Factories.Count; i++)
        {
            FactoryBuilderMapObject factory = this.Factories[i] as FactoryBuilderMapObject;
            if (factory == null)
            {
                continue;
            }

            factory.ResearchCenter = this.FindResearchCenterForFactoryId(factory.ObjectId);
            
            MapObject militaryBase = this.FindMilitaryBaseForFactoryId(factory.ObjectId);
            factory.MilitarBase = militaryBase;

            MapObject unitsLab = this.FindUnitsLabForFactoryId(factory.ObjectId);
            // The units lab link goes both ways, and the lab's work state is set from the factory.
            if (unitsLab != null)
            {
                factory.UnitsLab = unitsLab;
                (unitsLab as UnitsLabBuilderMapObject).Factory = factory;
                factory.SetWorkStateForUnitsLabBuilderMapObject();
            }

            (militaryBase as MilitaryBaseBuilderMapObject).Factory = factory;
            // When the linked research center is still being built, the factory starts its
            // building work state.
            if (factory.ResearchCenter.ObjState is BuildingProcessState)
            {
                factory.StartBuildindFromWorkState();
            }

            factory.CheckBoost(false);
        }
    }

    /// <summary>
    /// Resets the ship's can-be-activated state, then refreshes the ship reinforce indicator on the
    /// active tool.
    /// </summary>
    private void UpdateBrokenShipHint()
    {
        if (this.Ship != null)
        {
            this.Ship.ResetCanBeActivated();
        }

        if (this.ActiveTool != null)
        {
            this.ActiveTool.UpdateShipReinforceIndicatorAndButton();
        }
    }

    private void UpdateReinforceIndicatorAndButton()
    {
        if (this.ActiveTool != null)
        {
            this.ActiveTool.UpdateUnitsReinforceIndicatorAndButton();
            this.ActiveTool.UpdateShipReinforceIndicatorAndButton();
        }
    }

    /// <summary>
    /// Gives every unit without a military base the given base, sets the flag so the base updates
    /// when the unit arrives, and makes the unit ready to roam from now.
    /// </summary>
    private void AssignToUnitsWithNoBase(MapObject mapObject)
    {
        foreach (List<MapObject> units in UnitsGeneral.Values)
        {
            for (int j = 0; j < units.Count; j++)
            {
                Unit unit = units[j] as Unit;
                if (unit == null)
                {
                    continue;
                }

                if (unit.UnitMilitaryBase == null)
                {
                    unit.UpdateMilitaryBaseWhenArrived = true;
                    unit.UnitMilitaryBase = mapObject;
                    unit.ReadyToRoam(GameObjectState.Now());
                }
            }
        }
    }
}
