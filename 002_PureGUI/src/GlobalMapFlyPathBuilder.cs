/*
 * Builds a GlobalMapFlyPath between two points on the XZ plane. A temporary NavMeshAgent finds
 * corners between the path-finder points, and the end corners are then replaced by the real
 * endpoints. CreateExpandCorner adds points near each corner, and the expanded list and total
 * length go to the path's constructor. The method returns null when no path of at least two
 * corners is found.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalMapFlyPathBuilder : MonoBehaviour 
{
    public GameObject PathPref;
    public GameObject NavMeshAgentPref;

    // modified settings.
    public float ExpandCornerRadius = 1;
    public float UVScale = 1.0f;
    public float LineWide = 0.5f;
    public float PathFinderOffset = 0.5f;
    public float Offset = 0.5f;

    public float AsteroidSlotsBeltRadius = 6.0f;
    public float PathSlotRadius = 0.5f;

    public GlobalMapFlyPath BuildPath(GlobalMapFlyPath.FLY_PATH_TYPE in_type, int in_layerIndex, Vector3 in_startPoint, Vector3 in_endPoint, Vector3 in_startPointForPathFinder, Vector3 in_endPointForPathFinder, Vector3 in_direction)
    {
        // All four points are flattened to y = 0; they are value parameters, so the caller's
        // vectors are unchanged.
        in_startPoint.y = in_endPoint.y = in_startPointForPathFinder.y = in_endPointForPathFinder.y = 0.0f;

        // Instantiate Nav Mesh prefab.
        GameObject navAgentObj = Instantiate(NavMeshAgentPref, in_startPointForPathFinder, Quaternion.identity) as GameObject;
        NavMeshAgent agent = navAgentObj.GetComponent<NavMeshAgent>();

        NavMeshPath path = new NavMeshPath();
        agent.CalculatePath(in_endPointForPathFinder, path);
        Destroy(navAgentObj);

        Vector3[] corners = path.corners;
        if (corners.Length < 2)
        {
            Debug.LogWarning("GlobalMapFlyPath BuildPath() failed: NavMeshAgent could not find path");
            return null;
        }

        // setup first and last point.
        corners[0] = in_startPoint;
        corners[corners.Length - 1] = in_endPoint;

        List<Vector3> expandPoints = null;
        List<Vector3> expandedCorners = null;
        float pathLenght;
        CreateExpandCorner(ExpandCornerRadius, ref corners, out expandedCorners, out expandPoints, out pathLenght);

        return new GlobalMapFlyPath(PathPref, in_type, in_layerIndex, in_startPoint, in_endPoint, in_direction, pathLenght, ref expandedCorners, UVScale, LineWide);
    }

    /// <summary>
    /// For a segment of length L with radius r: if L ≤ r nothing is added, if r &lt; L ≤ 3r its
    /// midpoint is added, and if L &gt; 3r points are added r from each end. Example with r = 1: L
    /// = 2 gets a point at 1, and L = 5 gets points at 1 and 4. Inserted points lie on the
    /// segments, so out_pathLenght also equals the length of the expanded list. Since smoothing
    /// bends between segment midpoints, these short segments keep each turn near its corner.
    /// </summary>
    private void CreateExpandCorner(float in_expandCornerRadius, ref Vector3[] in_pointArray, out List<Vector3> out_expandedPointList, out List<Vector3> out_expandPoints, out float out_pathLenght) 
    {
        out_expandedPointList = new List<Vector3>(in_pointArray.Length);
        out_expandPoints = new List<Vector3>(in_pointArray.Length);
        out_pathLenght = 0.0f;

        if (in_pointArray.Length < 2)
        {
            return;
        }

        float expandCornerDist = in_expandCornerRadius;
        float minAdaptiveDist = expandCornerDist * 3;

        // start point.
        Vector3 lastPoint = in_pointArray[0];
        out_expandedPointList.Add(lastPoint);

        for (int pt = 1; pt < in_pointArray.Length; pt++)
        {
            Vector3 currPoint = in_pointArray[pt];

            Vector3 dirVec = currPoint - lastPoint;
            float segmLenght = dirVec.magnitude;
            out_pathLenght += segmLenght;

            if (segmLenght <= expandCornerDist)
            {
                // do nothing.
            }
            else if (segmLenght <= minAdaptiveDist)
            {
                Vector3 expPt = lastPoint + dirVec * 0.5f;
                out_expandPoints.Add(expPt);
                out_expandedPointList.Add(expPt);
            }
            else
            {
                Vector3 nDirVec = dirVec.normalized * in_expandCornerRadius;
                Vector3 expPt1 = lastPoint + nDirVec;
                Vector3 expPt2 = currPoint - nDirVec;

                out_expandPoints.Add(expPt1);
                out_expandPoints.Add(expPt2);

                out_expandedPointList.Add(expPt1);
                out_expandedPointList.Add(expPt2);
            }

            out_expandedPointList.Add(currPoint);
            lastPoint = currPoint;
        }
    }
}
