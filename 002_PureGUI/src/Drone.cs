/*
 * Runs a worker unit that keeps choosing a base object to walk to and works out where to stand
 * next to it. When ready to roam, a human drone picks a random entry of MapObjects. A bot
 * alternates between storages and consumers: at a storage whose resource some consumer needs, it
 * takes a pooled resource model and heads to a random consumer of that resource; otherwise it
 * heads to a storage matching a random consumer entry. GetRallyPosition turns WorkingWithObject
 * into a map cell, and human drones standing outside the walkable area are teleported there. The
 * carried model goes back to the pool on Clear, at the start of a bot's next roam, and when a bot
 * enters any state other than roaming or hurrying.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Дрон - юнит с особым алгоритмом передвижения: ходит между объектами базы, 
/// а дрон-бот переносит ресурсы от хранилищ к объектам, которым они нужны
/// </summary>
public class Drone : Unit
{

    // Является ли этот дрон занятым - строит / чинит / ремонтирует и т.д
    public bool Busy;

    // Робот / человек
    public bool Bot;

    // Рядом с данным объектом стоит дрон - либо на постройке, либо на ремонте итп
    public MapObject WorkingWithObject;

    // Ссылка на ратушу
    public MapObject CommandCenter;

    // Коллекция объектов, с которыми может работать дрон
    public List<MapObject> MapObjects;

    // Коллекция объектов, которые могут хранить Uranium
    public List<MapObject> UraniumStorages;

    // Коллекция объектов, которые могут хранить Minerals
    public List<MapObject> MineralStorages;

    // Коллекция объектов, которые могут хранить Gold Ore
    public List<MapObject> GoldOreStorages;

    // Коллекция объектов, которые нуждаются в ресурсах. Выгружаем ресурсы туда
    public List<ResourceObjectPair> ResourceConsumingObjects;

    // Переносимый ресурс
    private GameObject _carryingResource = null;

    // Кодировка объекта, который переносит дрон
    private string _carryingResourceCode = string.Empty;
    
    // Смещение объекта перемещения
    private Vector3 _resourceObjOffset = new Vector3(0f, 0.2f, 0.1f);


    /// <summary>
    /// Resets the local position before the model goes back to the pool, then clears both the code
    /// and the reference so the null check in ReadyToRoam sees nothing carried; does nothing when
    /// no model is held.
    /// </summary>
    private void ReturnCarryingResource()
    {
        // Возвращаем объект в пул
        if (_carryingResource != null)
        {
            _carryingResource.transform.localPosition = Vector3.zero;
            ObjectsPool.instance.disable_obj(_carryingResource, _carryingResourceCode, "1", ObjectPrefabType.Bubble);
            _carryingResourceCode = string.Empty;
            _carryingResource = null;
        }
    }


    /// <summary>
    /// Does nothing when the drone has no game object or the resource is none; otherwise the pool
    /// code is chosen by resource type.
    /// </summary>
    private void RequestCarryingResource(ResourceType res)
    {
        if (GameObject == null || res == ResourceType.none)
        {
            return;
        }

        if (res == ResourceType.minerals)
        {
            _carryingResourceCode = "999981";
        }
        else if (res == ResourceType.uranium)
        {
            _carryingResourceCode = "999982";
        }
        else if (res == ResourceType.gold_ore)
        {
            _carryingResourceCode = "999983";
        }

        // The code stays in _carryingResourceCode so ReturnCarryingResource can hand the object
        // back to the pool under the same code.
        _carryingResource = ObjectsPool.instance.request_obj_instance(_carryingResourceCode, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Bubble);

        if (_carryingResource != null)
        {
            // Чтобы обьект не смещать, будем крепить к Unit
            if (ShotPoints != null && ShotPoints.Length > 0)
            {
                // Parenting to the first shot point makes the model move with the drone and makes
                // the offset below relative to that point; without shot points there is no parent
                // and the offset is used as a world position.
                _carryingResource.transform.parent = ShotPoints[0];
            }

            _carryingResource.transform.localPosition = _resourceObjOffset;
            _carryingResource.transform.localRotation = Quaternion.identity;
        }
    }

    public override MapObjectType GetObjectType()
    {
        return MapObjectType.Drone;
    }

    public override void Clear()
    {
        ReturnCarryingResource();
        base.Clear();
    }


    /// <summary>
    /// Starts from the object's own cell. Ship builders use the shared BuilderPosition. When no
    /// object can be picked, a default Int2 is returned.
    /// </summary>
    public override Int2 GetRallyPosition()
    {
        if (WorkingWithObject == null)
        {
            SetRandomObject();
        }

        if (WorkingWithObject != null)
        {
            Int2 pos = WorkingWithObject.Position;

            if (WorkingWithObject is ShipBuilderMapObject)
            {
                pos = ShipBuilderMapObject.BuilderPosition;
            }
            else
            {
                // A bot stands on a random edge cell of the object, except at a command center
                // under construction or at the listed building types, which go through the
                // object's own UpdateRallyPosition instead.
                if (Bot && 
                    (WorkingWithObject != CommandCenter || !(WorkingWithObject.ObjState is BuildingProcessState)) && 
                    !(WorkingWithObject is FactoryResearchCenter) &&
                    !(WorkingWithObject is UnitsLabBuilderMapObject) &&
                    !(WorkingWithObject is MilitaryBaseBuilderMapObject) &&
                    !(WorkingWithObject is FactoryBuilderMapObject) &&
                    !(WorkingWithObject is AuroraBuilderMapObject))
                {
                    bool isHor = UnityEngine.Random.Range(0, 2) == 0;

                    Int2 leftCorner, rightCorner;
                    MapObject.GetRect(pos, out leftCorner, out rightCorner, WorkingWithObject.Width, WorkingWithObject.Height);
                    int x, y;

                    // Example: with corners (10,20) and (13,23), the horizontal case gives x 10 or
                    // 13 and y in 20..22, because the integer Random.Range excludes its upper
                    // bound; the other case gives y 20 or 23 and x in 10..12.
                    if (isHor)
                    {
                        x = UnityEngine.Random.Range(0, 2) != 0 ? rightCorner.x : leftCorner.x;
                        y = UnityEngine.Random.Range(leftCorner.y, rightCorner.y);
                    }
                    else
                    {
                        y = UnityEngine.Random.Range(0, 2) != 0 ? rightCorner.y : leftCorner.y;
                        x = UnityEngine.Random.Range(leftCorner.x, rightCorner.x);
                    }
                    pos.x = x;
                    pos.y = y;
                }
                else
                {
                    // For a factory, the drone's target is replaced by the factory's research
                    // center, and the search starts from that center's cell.
                    if (WorkingWithObject is FactoryBuilderMapObject)
                    {
                        WorkingWithObject = (WorkingWithObject as FactoryBuilderMapObject).ResearchCenter;

                        pos.x = WorkingWithObject.Position.x;
                        pos.y = WorkingWithObject.Position.y;
                    }

                    // The second argument is true for bots and for human drones at anything but a
                    // research center or units lab; FactoryResearchCenter uses it to clamp the
                    // point into walkable borders.
                    pos = WorkingWithObject.UpdateRallyPosition(pos, Bot || !(WorkingWithObject is FactoryResearchCenter) && !(WorkingWithObject is UnitsLabBuilderMapObject));
                }
            }

            pos = GetRallyPositionForDroneInternal(pos);

            return pos;
        }

        return new Int2();
    }

    // При больших координатах робота, он может попасть в область вне проходимой части карты. 
    // В таком случае нужно произвести телепортацию в точку построения
    private void Teleport(Int2 rallyPosition)
    {
        MapObjPlay3DSound("units", "placed");
        // Делаем эффектец его появления
        ObjectsPool.instance.request_effect_instantiation("4000000", "1", rallyPosition.ToVector3_XZ(), Quaternion.identity, UnitIndex);               
        // Setting Position and syncing the model once moves the drone instantly, without walking.
        Position = rallyPosition;
        SyncModelPositionWithPositionOnce();
        RotateDrone();
    }


    public override void EnableCurrentStateEffects()
    {
        if (ObjState is DroneIsInWorkingState || ObjState is BuilderSceneStoppedState)
        {
            // Bots skip enabling the continuous attack transforms while any consumer is listed.
            if (Bot && HasConsumingObjects())
            {
                return;
            }

            if (AttackTransformsContinuous != null)
            {
                for (int i = 0; i < AttackTransformsContinuous.Length; i++)
                {
                    EnableTransform(AttackTransformsContinuous[i]);
                }
            }
        }
        else if (ObjState is DeadState)
        {
            ApplyDestroyEffect();
        }
   }


	public override void DisableCurrentStateEffects()
    {
        if (ObjState is DroneIsInWorkingState || ObjState is BuilderSceneStoppedState)
        {
            if (AttackTransformsContinuous != null)
            {
                for (int i = 0; i < AttackTransformsContinuous.Length; i++)
                {
                    DisableTransform(AttackTransformsContinuous[i]);
                }
            }
        }
    }


    /// <summary>
    /// A null object is ignored, leaving Busy and the current target unchanged.
    /// </summary>
    public void SetObject(MapObject obj)
    {
        if (obj != null)
        {
            Busy = true;
            WorkingWithObject = obj;
        }
    }

    public void SetRandomObject()
    {
        MapObject obj = null;
        if (MapObjects != null && MapObjects.Count > 0)
        {
            obj = MapObjects[UnityEngine.Random.Range(0, MapObjects.Count)];
        }

        // A bot that draws an object under construction goes to the command center instead.
        if (obj != null && obj.ObjState is BuildingProcessState && Bot)
        {
            if (CommandCenter != null)
            {
                WorkingWithObject = CommandCenter;
            }
            else
            {
                // With no command center another random pick is made among objects not under
                // construction; if there are none, no object is chosen.
                List<MapObject> ready = MapObjects.FindAll(o => o == null || !(o.ObjState is BuildingProcessState));
                WorkingWithObject = ready.Count > 0 ? ready[UnityEngine.Random.Range(0, ready.Count)] : null;
            }
        }
        else
        {
            WorkingWithObject = obj;
        }
    }

    /// <summary>
    /// Chooses the next target first; if none is found, the drone enters BuilderSceneStoppedState
    /// instead of roaming.
    /// </summary>
    public override void ReadyToRoam(long time)
    {
        if (Bot)
        {
            if (_carryingResource != null)
            {
                // A bot that has reached its consumer gives the carried model back here, before
                // the next leg is chosen.
                ReturnCarryingResource();
            }

            SelectStorageOrConsumingObject();
        }
        else
        {
            SetRandomObject();
        }

        if (WorkingWithObject == null)
        {
            SetState(new BuilderSceneStoppedState(this));
        }
        else
        {
            base.ReadyToRoam(time);
        }
    }

    /// <summary>
    /// Example: a bot standing at a minerals storage while a minerals consumer is listed takes a
    /// minerals model and heads to a random minerals consumer; if only uranium consumers are
    /// listed, it heads to a storage instead.
    /// </summary>
    private void SelectStorageOrConsumingObject()
    {
        // Если найдены объекты, которым требуются ресурсы
        if (HasConsumingObjects())
        {
            // Если текущий объект - хранилище ресурса
            if (UraniumStorages.Contains(WorkingWithObject)
                || MineralStorages.Contains(WorkingWithObject)
                || GoldOreStorages.Contains(WorkingWithObject))
            {
                ResourceType resourceType = ResourceType.none;

                if (WorkingWithObject != null)
                {
                    resourceType = WorkingWithObject.GetStoringResource();
                    List<ResourceObjectPair> consumers = GetConsumers(resourceType);
                    if (consumers.Count > 0)
                    {
                        RequestCarryingResource(resourceType);
                        SelectRandomConsumingObject(resourceType);
                    }
                    else
                    {
                        SelectRandomStorage();
                    }
                }
                else
                {
                    RequestCarryingResource(resourceType);
                    SelectRandomConsumingObject(resourceType);
                }
            }
            else
            {
                SelectRandomStorage();
            }
        }
        else
        {
            SetRandomObject();
        }
    }

    /// <summary>
    /// When no consumer wants res, any carried model is returned and the drone falls back to a
    /// random object.
    /// </summary>
    private void SelectRandomConsumingObject(ResourceType res)
    {
        // Если найдены объекты, которым требуются ресурсы
        if (HasConsumingObjects())
        {
            List<ResourceObjectPair> consumers = GetConsumers(res);
            if (consumers.Count > 0)
            {
                WorkingWithObject = consumers[UnityEngine.Random.Range(0, consumers.Count)].Obj;
            }
            else
            {
                ReturnCarryingResource();
                SetRandomObject();
            }
        }
        else
        {
            ReturnCarryingResource();
            SetRandomObject();
        }
    }

    /// <summary>
    /// Returns a new list, which is empty when no entry matches; every caller first checks
    /// HasConsumingObjects, so the list is non-null here.
    /// </summary>
    private List<ResourceObjectPair> GetConsumers(ResourceType res)
    {
        List<ResourceObjectPair> consumers = ResourceConsumingObjects.FindAll(o => o.Resource == res);
        return consumers;
    }


    /// <summary>
    /// The storage choice follows the consumer entries. Example: three minerals entries and one
    /// uranium entry give minerals storages a 3 in 4 chance. If there is no storage of the drawn
    /// kind, a random object is used.
    /// </summary>
    private void SelectRandomStorage()
    {
        if (HasConsumingObjects())
        {
            int consumerObjIDx = UnityEngine.Random.Range(0, ResourceConsumingObjects.Count);
            ResourceObjectPair consumerObj = ResourceConsumingObjects[consumerObjIDx];

            if (consumerObj.Resource == ResourceType.minerals && MineralStorages.Count > 0)
            {
                WorkingWithObject = MineralStorages[UnityEngine.Random.Range(0, MineralStorages.Count)];
            }
            else if (consumerObj.Resource == ResourceType.uranium && UraniumStorages.Count > 0)
            {
                WorkingWithObject = UraniumStorages[UnityEngine.Random.Range(0, UraniumStorages.Count)];
            }
            else if (consumerObj.Resource == ResourceType.gold_ore && GoldOreStorages.Count > 0)
            {
                WorkingWithObject = GoldOreStorages[UnityEngine.Random.Range(0, GoldOreStorages.Count)];
            }
            else
            {
                SetRandomObject();
            }
        }
        else
        {
            SetRandomObject();
        }
    }

    public bool HasConsumingObjects()
    {
        return ResourceConsumingObjects != null && ResourceConsumingObjects.Count > 0;
    }

    /// <summary>
    /// Faces the target's fixed position, raised to the map height at the target's cell.
    /// </summary>
    internal void RotateDrone()
    {
        if (WorkingWithObject != null)
        {
            RotateModel(WorkingWithObject.GetFixedPosition() + new Vector3(0, MapView.GetPositionHeight(WorkingWithObject.Position), 0));
        }
    }

    /// <summary>
    /// Bots keep their carried model only while roaming or hurrying.
    /// </summary>
    public override void OnStateChanged()
    {
        if (Bot && 
         !(ObjState is RoamingState) &&
         !(ObjState is HurryUpState))
        {
            ReturnCarryingResource();
        }
        

        base.OnStateChanged();
    }


    /// <summary>
    /// Movement animations are used for roaming and hurrying, working animations for working or
    /// stopped, and idle animations otherwise.
    /// </summary>
    public override string GetAnimationForCurrentState()
    {
        string animCode = string.Empty;

        if (ObjState is RoamingState
            || ObjState is HurryUpState)
        {
            animCode = MapObject.SelectRandomAnimation(MovementAnimationsList);
        }
        else if (ObjState is DroneIsInWorkingState
            || ObjState is BuilderSceneStoppedState)
        {
            animCode = MapObject.SelectRandomAnimation(WorkingAnimationsList);
        }
        else
        {
            animCode = MapObject.SelectRandomAnimation(IdleAnimationsList);
        }

        return animCode;
    }
    
    
    
    /// <summary>
    /// Bots get the position back unchanged. A human drone outside the walkable area is teleported
    /// to it; at a research center or units lab, the object adjusts the point and the drone
    /// teleports whenever it is not already there.
    /// </summary>
    private Int2 GetRallyPositionForDroneInternal(Int2 rallyPosition)
    {
        if (!Bot)
        {
            if (!(WorkingWithObject is FactoryResearchCenter) && !(WorkingWithObject is UnitsLabBuilderMapObject))
            {
                if (Position.Inited && !MapView.IsInWalkableArea(Position.x, Position.y))
                {
                    Teleport(rallyPosition);
                }
            }
            else
            {
                rallyPosition = WorkingWithObject.UpdateRallyPositionForDrone(rallyPosition);
                if (rallyPosition != Position)
                {
                    Teleport(rallyPosition);
                }
            }
        }
        return rallyPosition;
    }
}
