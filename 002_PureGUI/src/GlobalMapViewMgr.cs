/*
 * Keeps the state for planning fly paths on the global map. It temporarily places carving
 * NavMeshObstacles around target objects. It also builds paths between two asteroids through a
 * path builder component taken from a prefab. Obstacle creation and clearing are reference
 * counted, so nested users share one set of obstacles. Each path end is placed in a free slot
 * around the asteroid, facing the other asteroid, or else at a fixed offset past its radius.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalMapViewMgr : SubsystemMgrBase<GlobalMapViewMgr> 
{
    private const string GLOBAL_MAP_FLY_PATH_BUILDER_PREF_NAME = "GlobalMapFlyPathBuilder";


    public static bool PATH_ENABLED = true;


    private GlobalMapFlyPathBuilder m_pathBuilder;

    private List<GameObject> m_navMeshObstacleList = new List<GameObject>();
    private int m_prepareObstacleUseCounter = 0;


    public override void OnMgrCreated()
    {
        GameObject pathBuilderPref = ResourcesManager.FindPrefabForOtherObj(GLOBAL_MAP_FLY_PATH_BUILDER_PREF_NAME, "1");
        // Reads the component straight from the prefab asset without instantiating it.
        // BuildPathAroundObstacle returns null if the component is missing.
        m_pathBuilder = pathBuilderPref.GetComponent<GlobalMapFlyPathBuilder>();
    }

    /// <summary>
    /// Only the first of several overlapping calls creates obstacles. Two Adds followed by one
    /// Clear leave the obstacles in place, and a second Clear removes them.
    /// </summary>
    public void AddObstacles(List<GameObject> allTargets)
    {
        ++m_prepareObstacleUseCounter;
        if (m_prepareObstacleUseCounter > 1)
        {
            return;
        }
        
        foreach (GameObject target in allTargets)
        {
            if(target == null)
            {
                continue;
            }

            Vector3 pos = target.transform.position;
            float radius = 0.0f;
            GlobalMapFlyPathObstacle obstacle = target.GetComponent<GlobalMapFlyPathObstacle>();
            if(obstacle != null)
            {
                // The obstacle component's radius takes precedence. Otherwise the sphere
                // collider's radius is used as is, and objects with neither get no obstacle.
                radius = obstacle.Radius;
            }
            else
            {
                SphereCollider    sphereCollider = target.GetComponent<SphereCollider>();
                if (sphereCollider != null)
                {
                    radius = sphereCollider.radius;
                }
            }



            if(radius > 0.0f)
            {
                GameObject navMeshObstacle = new GameObject("NAV_MASH_OBSTACLE");
                navMeshObstacle.transform.position = pos;
                NavMeshObstacle component = navMeshObstacle.AddComponent<NavMeshObstacle>();
                component.carving = true;
                component.shape = NavMeshObstacleShape.Capsule;
                component.radius = radius;
                // The capsule is three radii tall. A radius of 2 gives a height of 6.
                component.height = component.radius * 3.0f;

                m_navMeshObstacleList.Add(navMeshObstacle);
            }
        }
    }



    /// <summary>
    /// Each call must pair with an AddObstacles call. Obstacles are destroyed only when the count
    /// drops to zero or below.
    /// </summary>
    public void ClearObstacles()
    {
        --m_prepareObstacleUseCounter;
        if (m_prepareObstacleUseCounter > 0)
        {
            return;
        }

        foreach (GameObject navMeshObstacle in m_navMeshObstacleList)
        {
            GameObject.Destroy(navMeshObstacle);
        }
        m_navMeshObstacleList.Clear();
    }

    /// <summary>
    /// Places one end of a path. If a slot faces the direction, both outputs are the slot position.
    /// Otherwise they lie along the direction at two distances. With a radius of 2, an offset of 1
    /// and a direction of (1,0,0), out_pos is the centre plus (3,0,0). In that case out_pathSlot is
    /// null and out_slotIndex is negative.
    /// </summary>
    private void FillAsteroidPathPos(AsteroidViewController in_asteroidVievController, Vector3 in_direction, out Vector3 out_pos, out Vector3 out_posForPathFinder, out AsteroidPathSlots out_pathSlot, out int out_slotIndex)
    {
        out_pathSlot = null;
        GameObject target = in_asteroidVievController.gameObject;

        // Only out_pos is flattened to y 0 here. The path finder position keeps the object's
        // height unless a later branch overwrites it.
        out_pos = out_posForPathFinder = target.transform.position;
        out_pos.y = 0.0f;
        float radius = 0.0f;
        GlobalMapFlyPathObstacle obstacle = target.GetComponent<GlobalMapFlyPathObstacle>();
        if (obstacle != null)
        {
            radius = obstacle.Radius;
        }
        else
        {
            SphereCollider sphereCollider = target.GetComponent<SphereCollider>();
            if (sphereCollider != null)
            {
                radius = sphereCollider.radius;
            }
        }

        float slotRadius = m_pathBuilder.PathSlotRadius;
        float offset = m_pathBuilder.Offset;
        float pathFinderOffset = m_pathBuilder.PathFinderOffset;
        AsteroidPathSlots pathSlot = in_asteroidVievController.GetAsteroidPathSlotsProp(radius, slotRadius);
        out_slotIndex = pathSlot.GetAvalibleSlotIndexForDirection(in_direction, false, false);

        // slotPath
        if(out_slotIndex >= 0)
        {
            out_pathSlot = pathSlot;
            out_pos = out_pos + pathSlot.GetLocalSlotPosByIndex(out_slotIndex);
            out_posForPathFinder = out_pos;
        }
        // offsetPath
        else
        {
            Vector3 basePos = out_pos;
            out_pos = basePos + in_direction * (radius + offset);
            out_posForPathFinder = basePos + in_direction * (radius + pathFinderOffset);
        }
    }


    public GlobalMapFlyPath BuildPathAroundObstacle(
        AsteroidViewController in_startObj,
        AsteroidViewController in_targetObj,
        GlobalMapFlyPath.FLY_PATH_TYPE in_type,
        int in_layerIndex
        )
    {
        if(in_startObj == null || in_targetObj == null || m_pathBuilder == null)
        {
            return null;
        }

        Vector3 startPos = in_startObj.transform.position;
        Vector3 endPos = in_targetObj.transform.position;
        startPos.y = endPos.y = 0f; // для корректного просчета напрвления на плоскости (overdraw китов fix)
        // направление взлета
        Vector3 direction = endPos - startPos;
        direction.Normalize();


        // путь заходит в слот планеты, как определили, так и идем +overofset от того, в какой слот он зашел 
        AsteroidPathSlots startPathSlot, endPathSlot;
        int startSlotIndex, endSlotIndex;
        Vector3 pathStartPos, pathFinderstartPos;
        Vector3 pathEndPos, pathFinderendPos;
        FillAsteroidPathPos(in_startObj, direction, out pathStartPos, out pathFinderstartPos, out startPathSlot, out startSlotIndex);
        // The end asteroid looks back toward the start, so its slot or offset point lies on the
        // side facing the start.
        FillAsteroidPathPos(in_targetObj, -direction, out pathEndPos, out pathFinderendPos, out endPathSlot, out endSlotIndex);
        

        GlobalMapFlyPath flyPath = m_pathBuilder.BuildPath(in_type, in_layerIndex, pathStartPos, pathEndPos, pathFinderstartPos, pathFinderendPos, direction);

        if(flyPath != null)
        {
            // Slot ownership is passed to the path only when the builder produced one. A null path
            // leaves the slots untouched.
            flyPath.SetupAsteroidsSlots(startPathSlot, startSlotIndex, endPathSlot, endSlotIndex);
        }

        return flyPath;
    }

}
