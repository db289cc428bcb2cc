/*
 * Builds a map object from a data dictionary and registers it with the view. Some objects are
 * dropped depending on battle, replay or visit mode. The rest are sorted into the asteroid list or
 * the object maps, role fields and typed lists, freeze, drone and hero target sets, and by-type
 * lookups. Their destroy and Y-change events are then hooked, visuals optionally created, state
 * set, and factories listed. BusyDrone hands an object to the first idle drone, and
 * MainChangesFlags bundles a new X/Y with change flags.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

#endregion

public partial class MapView : MonoBehaviour
{
    private void BusyDrone(MapObject obj)
    {
        // Objects outside [MapOffset, MapSize + MapOffset) on either axis are ignored, except
        // class 50200; MapOffset 10 and MapSize 40 accept 10 to 49.
        if (obj.ClassId != 50200 && (obj.Position.x < MapOffset || obj.Position.x >= MapSize + MapOffset || obj.Position.y < MapOffset || obj.Position.y >= MapSize + MapOffset)) return;

        // Only the first idle Drone is claimed and sent to its rally point; if none is idle,
        // nothing happens.
        for (var i = 0; i < Drones.Count; i++)
        {
            var drone = Drones[i] as Drone;
            if (drone != null && !drone.Busy)
            {
                drone.Busy = true;
                drone.WorkingWithObject = obj;

                drone.SetState(new HurryUpState(drone, drone.GetRallyPosition()));

                break;
            }
        }
    }

    /// <summary>
    /// Returns null when the data yields no object or the object is filtered out below; otherwise
    /// returns the registered object.
    /// </summary>
    public MapObject AddMapObject(Dictionary<string, object> objData, int objId, bool shouldInstantiate = true)
    {
        #region Определяем тип юнита и добавляем его в соответствующий список

        var mobj = MapObject.CreateBuilding(objData, objId);

        if (mobj == null) return null;

        var type = mobj.GetObjectType();
        var battle = MonoSingleton<App>.get.BattleOrReplay();
        if (battle && (mobj.ClassId == 90200 || mobj.ClassId == 90100))
            return null;
        if (mobj is SentryCannon && mobj.State == 2 && MonoSingleton<App>.get.AppState == AppState.Visit)
            return null;
        // && binds tighter than ||: bombs are always dropped on a visit, and outside Builder mode
        // also when State is 4 or 1.
        if (type == MapObjectType.Bomb && (MonoSingleton<App>.get.AppState == AppState.Visit ||
                                           MonoSingleton<App>.get.AppState != AppState.Builder &&
                                           (mobj.State == 4 || mobj.State == 1)))
            return null;

        var isAsteroid = false;
        // Asteroids go only to Asteroids, never to MapObjects or MapObjectsGeneral; the one
        // carrying the "player_asteroid" class is remembered as ours, the last such one winning.
        if (mobj is Asteroid)
        {
            Asteroids.Add(mobj);
            if (Array.IndexOf(mobj.Classes, "player_asteroid") != -1)
            {
                _ourAsteroid = mobj as Asteroid;
            }

            isAsteroid = true;
        }
        else
        {
            MapObjects.Add(mobj.ObjectId, mobj);
            MapObjectsGeneral.Add(mobj.ObjectId, mobj);
        }


        // This chain gives each object at most one of these roles; a second command center, tech
        // lab, laboratory, ship or aurora replaces the first in its field.
        if (mobj is IResourceBubble || mobj is MineBattleMapObject)
        {
            Collectors.Add(mobj);

            if (mobj is SpaceportStorageBuilderMapObject)
            {
                SpaceportStorages.Add(mobj);
            }
        }
        else if (mobj is CommandCenterBattleMapObject || mobj is CommandCenterBuilderMapObject || mobj is PirateCommandCenter)
        {
            _commandCenter = mobj;
        }
        else if (mobj is TechLabBuilderMapObject)
        {
            _techLab = mobj;
        }
        else if (mobj is LaboratoryBuilderMapObject)
        {
            _laboratory = mobj;
        }
        else if (mobj is ShipBuilderMapObject)
        {
            _ship = mobj as ShipBuilderMapObject;
        }
        else if (mobj is AuroraBuilderMapObject)
        {
            _aurora = mobj as AuroraBuilderMapObject;
        }
        else if (mobj is StorageBuilderMapObject || mobj is StorageBattleMapObject)
        {
            // Storages are split by comparing the "Resource" property with the enum names; any
            // other value joins no storage list.
            if (mobj.Properties.GetValueOrDefault("Resource", string.Empty).ToString() ==
                ResourceType.minerals.ToString())
            {
                MineralStorages.Add(mobj);
            }
            else if (mobj.Properties.GetValueOrDefault("Resource", string.Empty).ToString() ==
                     ResourceType.uranium.ToString())
            {
                UraniumStorages.Add(mobj);
            }
            else if (mobj.Properties.GetValueOrDefault("Resource", string.Empty).ToString() ==
                     ResourceType.gold_ore.ToString())
            {
                GoldOreStorages.Add(mobj);
            }
        }
        else if (mobj is DronBayBuilderMapObject || mobj is DronBayBattleMapObject)
        {
            DroneBays.Add(mobj);
        }

        // A second, independent chain: squads take priority, so a squad is never added to
        // Heroplaces, Statues or ResearchCenters.
        var isSquad = Array.IndexOf(mobj.Classes, "squad") != -1;
        if (isSquad)
        {
            Squads.Add(mobj);
        }
        else if (type == MapObjectType.Heroplace)
        {
            Heroplaces.Add(mobj);

            if (mobj.IsCrius())
            {
                _criusHeroplace = mobj as HeroplaceBuilderMapObject;
            }
        }
        else if (type == MapObjectType.Statue)
        {
            Statues.Add(mobj);
        }
        else if (mobj.ClassId == 51100) //ResearchCenter
        {
            ResearchCenters.Add(mobj);
        }

        // Walls and asteroids skip freeze, drone-target and hero-target registration; walls
        // instead re-register whenever a Y move completes.
        if (type != MapObjectType.Wall && !isAsteroid)
        {
            if (type != MapObjectType.Bomb
                && type != MapObjectType.MilitaryBase
                && !isSquad
                && type != MapObjectType.Heroplace)
            {
                Freezables.Add(mobj);
            }
            AddDronesTargets(mobj);

            if (type != MapObjectType.Bomb
                && type != MapObjectType.Obstacle
                && type != MapObjectType.Decor
                && type != MapObjectType.Statue
                && mobj.ClassId != 51100
                && mobj.ClassId != 50100 // ResearchSphere
                && mobj.ClassId != 50200 // Unit lab x
                && mobj.ClassId != 90300 // PlayerCommandCenter
                && mobj.ClassId != 90100 // PlayerHive
                && mobj.ClassId != 90200 // HiveStartup
                && mobj.ClassId != 60100 // QuestBarrier
                && type != MapObjectType.Heroplace)
            {
                HeroTargets.Add(mobj);
            }
        }
        else if (!isAsteroid)
        {
            Walls.Add(mobj);
            mobj.MoveYCompletedCallback += UpdateWallRegistration;
        }

        if (type == MapObjectType.Bomb)
        {
            Bombs.Add(mobj);
        }
        if (type == MapObjectType.Military)
        {
            Turrets.Add(mobj);
        }
        if (type == MapObjectType.MilitaryBase)
        {
            _militaryBases.Add(mobj);
        }
        else if (mobj.ClassId == 50200)
        {
            _unitsLabs.Add(mobj);
        }

        // A sentry cannon in normal state during battle or replay is kept out of both by-type
        // lookups.
        var sentry = mobj is SentryCannon &&
                     MonoSingleton<App>.get.BattleOrReplay() &&
                     mobj.RealStateIsNormal();
        if (!isAsteroid && type != MapObjectType.Bomb && type != MapObjectType.MilitaryBase && type != MapObjectType.Decor &&
            type != MapObjectType.Statue &&
            type != MapObjectType.Obstacle &&
            type != MapObjectType.FactoryResearch &&
            // Все, что не объявлено, попадает под подгрузку всегда
            mobj.ClassId != 50100 && // ResearchSphere
            mobj.ClassId != 50200 && // Unit lab x
            mobj.ClassId != 90300 && // PlayerCommandCenter
            mobj.ClassId != 90100 && // PlayerHive
            mobj.ClassId != 90200 && // HiveStartup
            !sentry)
        {
            AddToMapOjectsByType(mobj, type);
        }

        // Same filter as above plus walls, so walls get a typed entry but none under
        // MapObjectType.Any.
        if (!isAsteroid && type != MapObjectType.Wall &&
            type != MapObjectType.Bomb && type != MapObjectType.Obstacle &&
            type != MapObjectType.Decor &&
            type != MapObjectType.Statue &&
            type != MapObjectType.MilitaryBase &&
            type != MapObjectType.FactoryResearch &&
            mobj.ClassId != 50100 && // ResearchSphere
            mobj.ClassId != 50200 && // Unit lab x
            mobj.ClassId != 90300 && // PlayerCommandCenter
            mobj.ClassId != 90100 && // PlayerHive
            mobj.ClassId != 90200 && // HiveStartup
            !sentry)
        {
            AddToMapOjectsByType(mobj, MapObjectType.Any);
        }
        #endregion

        // Hooked for every object that reaches here, asteroids included.
        mobj.Destroyed += MapObjectDestroyedHandler;
        mobj.DestinationYChanged += MapObjectDestinationYChangedHandler;
        
        if (shouldInstantiate)
        {
            // The research_id found for this object is itself used as a map id; production UI is
            // created for factories whose entry there has state 1, or for anything in
            // BuildingProcessState.
            var referenceId =
                ClassSingleton<LibModel>.get.Get("map", mobj.ObjectId.ToString(), "research_id").ToString();
            var instantiateProductionUI = (mobj is FactoryBuilderMapObject &&
                                           ClassSingleton<LibModel>.get.Get("map", referenceId, "state") == 1);
      
            mobj.InstantiateMapObject(mobj.GetObjStateBasedOnState() is BuildingProcessState || instantiateProductionUI);
        }

        // Runs even when shouldInstantiate is false, so state is set without visuals.
        mobj.SetObjStateBasedOnState();
        AddIfObjConsumeResource(mobj);

        if (mobj is FactoryBuilderMapObject || mobj.ClassId == 50100)
        {
            // Factories and class 50100 are listed unless still under construction at level 1 or
            // below; by short-circuit the level is read only in the building case, and its cast
            // needs a boxed int.
            if (!(mobj.ObjState as BuildingProcessState != null) || ((int) mobj.Properties["level"] > 1))
                Factories.Add(mobj);
        }
        return mobj;
    }

    /// <summary>
    /// Holds a new X/Y with one flag per kind of change.
    /// </summary>
    private struct MainChangesFlags
    {
        public int NewX;
        public int NewY;
        public bool PositionChanged;      
        public bool StateChanged;        
        public bool AtChanged;
        public bool CodeChanged;    
        public bool StoppedChanged;
    }
}
