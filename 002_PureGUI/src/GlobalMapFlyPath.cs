/*
 * Builds and owns one drawn path on the global map: an instance of a ribbon prefab parented under
 * the map root, plus a table of points for sampling positions along it. The constructor
 * instantiates the prefab and calls UpdatePath. UpdatePath smooths the source points into
 * quadratic pieces and turns them into a mesh for the GlobalMapFlyPathAnimation component. It also
 * stores the raw points, each with its fraction of the path length. GetPositionByPathValue
 * rebuilds the same quadratic piece around a fraction, so the positions it returns lie on the
 * drawn curve. SetupAsteroidsSlots holds slots on the end asteroids, and Release frees them and
 * destroys the instance; the class reaches the instance and the slot owners only through weak
 * references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GlobalMapFlyPath
{
    public enum FLY_PATH_TYPE
    {
        MINERAL,
        URAN,
        ORE,

        ALLY_SUCCESS_ATTACK,
        ENEMY_SUCCESS_ATTACK,
        FAILED_ATTACK,
        ALLY_LIVE_ATTACK,
        ENEMY_LIVE_ATTACK,

        // Squad war paths are named after the asteroid attacked: ours attacked by the enemy, or
        // the enemy's attacked by us.
        SQUAD_WAR_ENEMY = ALLY_LIVE_ATTACK,
        /// <summary>
        /// The SQUAD_WAR names are aliases with the same underlying values, so they compare equal
        /// to the attack members and get those members' colors in GlobalMapFlyPathAnimation.
        /// </summary>
        SQUAD_WAR_OUR = ENEMY_LIVE_ATTACK,
        SQUAD_WAR_ENEMY_END = ALLY_SUCCESS_ATTACK,
        SQUAD_WAR_OUR_END = ENEMY_SUCCESS_ATTACK
    };

    /// <summary>
    /// The weak reference does not keep the path object alive, so each use checks Target for null
    /// before touching it.
    /// </summary>
    private WeakReference m_pathObjWRef;

    /// <summary>
    /// These are set by SetupAsteroidsSlots and stay null when no asteroid is given for that side;
    /// Release checks for that before releasing a slot.
    /// </summary>
    private WeakReference m_startAsteroidPathSlotsWRef;
    private WeakReference m_endAsteroidPathSlotsWRef;

    /// <summary>
    /// Slot indices held on those asteroids; they stay -1 until SetupAsteroidsSlots sets them.
    /// </summary>
    private int m_startAsteroidSlotIndex = -1;
    private int m_endAsteroidSlotIndex = -1;

    private float m_lineWide = 1.0f;
    private float m_uvScale = 1.0f;
    /// <summary>
    /// Every relativePos is divided by this length; UpdatePath sets it, and GetPositionByPathValue
    /// uses it as a zero-length guard.
    /// </summary>
    private float m_pathLenght = 1.0f;

    /// <summary>
    /// One raw path point with its cumulative distance from the start as a fraction of
    /// m_pathLenght: 0 at the first point and exactly 1 at the last.
    /// </summary>
    private struct PathPointStruct
    {
        public Vector3 pos;
        public float relativePos;

        public PathPointStruct(Vector3 in_pos, float in_relativePos)
        {
            pos = in_pos;
            relativePos = in_relativePos;
        }
    }

    /// <summary>
    /// GetPositionByPathValue binary-searches this table, so relativePos must not decrease along
    /// it; that holds as long as the path length is at least the summed point distances.
    /// </summary>
    private List<PathPointStruct> m_pathPointList = new List<PathPointStruct>();

    public GlobalMapFlyPath(GameObject in_gameObjPref, FLY_PATH_TYPE in_type, int in_layerIndex, Vector3 in_startPoint, Vector3 in_endPoint, Vector3 in_direction, float in_pathLenght, ref List<Vector3> in_sourcePoints, float in_uvScale, float in_lineWide)
    {
        m_lineWide = in_lineWide;
        m_uvScale = in_uvScale;

        // instantiate game obj pref.
        GameObject pathObj = UnityEngine.Object.Instantiate(in_gameObjPref, Vector3.zero, Quaternion.identity) as GameObject;
        // If instantiation yields null, UpdatePath is skipped and the point table stays empty, so
        // GetPositionByPathValue returns Vector3.zero with a warning.
        if (pathObj != null)
        {
            TransformHelper.LinkAndResetTransform(
                    SubsystemMgrBase<SceneRenderMgr>.instance.GlobalMapObjectsRootTransform(),
                    pathObj.transform
                );

            m_pathObjWRef = new WeakReference(pathObj);
            UpdatePath(in_type, in_layerIndex, in_startPoint, in_endPoint, in_direction, in_pathLenght, ref in_sourcePoints);
        }
    }

    public float PathLenght
    {
        get { return m_pathLenght; }
    }

    /// <summary>
    /// Only the animation markers and the scroll direction flip; the mesh and the point table keep
    /// their start-to-end order.
    /// </summary>
    public void SetDirection(bool in_forward)
    {
        GameObject pathObj = m_pathObjWRef.Target as GameObject;
        if (pathObj != null)
        {
            GlobalMapFlyPathAnimation pathCompon = pathObj.GetComponent<GlobalMapFlyPathAnimation>();
            if (pathCompon != null)
            {
                pathCompon.SwitchPathDirection(in_forward);
            }
        }
    }

    /// <summary>
    /// The start, end and direction go to the animation before SwitchPathDirection(true), because
    /// that call places the markers from the stored vectors; as a result, every update resets the
    /// path to forward. The mesh is built from a smoothed copy of the points, while the point table
    /// keeps the raw points, and both follow the same quadratic pieces.
    /// </summary>
    public void UpdatePath(FLY_PATH_TYPE in_type, int in_layerIndex, Vector3 in_startPoint, Vector3 in_endPoint, Vector3 in_direction, float in_pathLenght, ref List<Vector3> in_sourcePoints)
    {
        // This is set before the table loop below, which divides by it.
        m_pathLenght = in_pathLenght;

        GameObject pathObj = m_pathObjWRef.Target as GameObject;
        if (pathObj != null)
        {
            ObjectLayer.SetLayerForObject(pathObj, in_layerIndex, true);

            GlobalMapFlyPathAnimation pathCompon = pathObj.GetComponent<GlobalMapFlyPathAnimation>();
            if (pathCompon != null)
            {
                pathCompon.SetPathStartEndDirectionVec(in_startPoint, in_endPoint, in_direction);
                pathCompon.SwitchPathDirection(true);
                pathCompon.SetType(in_type);

                // Five samples per source point, so 4 source points give 20 mesh points and 40
                // vertices. A null result (fewer than two points) leaves the previous mesh on the
                // component.
                List<Vector3> actualPointList = BuildSmoothPointPath(ref in_sourcePoints, 5);

                if (actualPointList != null)
                {
                    float pathUVLenght;
                    // Passing true makes U the distance scaled by m_uvScale; pathUVLenght receives
                    // the final U, which sets the blink speed in the animation.
                    Mesh pathMesh = CreateMeshLine(
                        ref actualPointList,
                        true,
                        m_uvScale,
                        m_lineWide,
                        out pathUVLenght);

                    pathCompon.SetMesh(pathMesh, pathUVLenght);
                }
            }
        }

        // The table is rebuilt even when the path object is gone, so position sampling keeps
        // working. Index 0 is read unconditionally, so at least one source point is required.
        m_pathPointList.Clear();

        float traveledPath = 0;
        Vector3 prevPoint = in_sourcePoints[0];
        m_pathPointList.Add(new PathPointStruct(prevPoint, 0.0f));

        // The loop stops before the last point, which is added with exactly 1.0 so the end is
        // reached regardless of rounding. Example: points (0,0,0), (3,0,0), (3,0,4) with length 7
        // give fractions 0, 3/7 ≈ 0.43 and 1.
        for (int i = 1; i < in_sourcePoints.Count - 1; i++)
        {
            Vector3 currPoint = in_sourcePoints[i];
            float segmentLength = Vector3.Distance(prevPoint, currPoint);

            traveledPath += segmentLength;
            m_pathPointList.Add(new PathPointStruct(currPoint, traveledPath / m_pathLenght));

            prevPoint = currPoint;
        }

        m_pathPointList.Add(new PathPointStruct(in_sourcePoints[in_sourcePoints.Count - 1], 1.0f));
    }

    /// <summary>
    /// Each Target is cleared after use, so a second call neither destroys anything nor releases a
    /// slot again.
    /// </summary>
    public void Release()
    {
        GameObject pathObj = m_pathObjWRef.Target as GameObject;
        if (pathObj != null)
        {
            UnityEngine.Object.Destroy(pathObj);
            m_pathObjWRef.Target = null;
        }

        AsteroidPathSlots startSlot = m_startAsteroidPathSlotsWRef != null ? m_startAsteroidPathSlotsWRef.Target as AsteroidPathSlots : null;
        if (startSlot != null)
        {
            startSlot.ReleaseSlotByIndex(m_startAsteroidSlotIndex);
            m_startAsteroidPathSlotsWRef.Target = null;
        }

        AsteroidPathSlots endSlot = m_endAsteroidPathSlotsWRef != null ? m_endAsteroidPathSlotsWRef.Target as AsteroidPathSlots : null;
        if (endSlot != null)
        {
            endSlot.ReleaseSlotByIndex(m_endAsteroidSlotIndex);
            m_endAsteroidPathSlotsWRef.Target = null;
        }
    }
    
    /// <summary>
    /// Each hold taken here is undone by Release; a null asteroid leaves its side unset, so nothing
    /// is released for it.
    /// </summary>
    public void SetupAsteroidsSlots(AsteroidPathSlots in_start, int in_startSlotIndex, AsteroidPathSlots in_end, int in_endSlotIndex)
    {
        if (in_start != null)
        {
            m_startAsteroidPathSlotsWRef = new WeakReference(in_start);
            in_start.HoldSlotByIndex(in_startSlotIndex);
            m_startAsteroidSlotIndex = in_startSlotIndex;
        }

        if (in_end != null)
        {
            m_endAsteroidPathSlotsWRef = new WeakReference(in_end);
            in_end.HoldSlotByIndex(in_endSlotIndex);
            m_endAsteroidSlotIndex = in_endSlotIndex;
        }
    }

    /// <summary>
    /// Maps a fraction 0..1 of the path to a position. A value at or below 0 returns the first
    /// point and a value at or above 1 returns the last; fewer than two points or a non-positive
    /// length return Vector3.zero with a warning.
    /// </summary>
    public Vector3 GetPositionByPathValue(float in_value)
    {
        Vector3 resultPos = Vector3.zero;

        if (m_pathPointList.Count < 2)
        {
            zalleZo.Warn(this, "Try get path pos, but path have less then 2 points");
            return resultPos;
        }
        
        if (m_pathLenght <= 0.0f)
        {
            zalleZo.Warn(this, "Try get path pos, but path is zero length");
            return resultPos;
        }

        // find points positions.

        // binary search.
        int startIndex = 0;

        if (in_value <= 0.0f)
        {
            PathPointStruct startPoint = m_pathPointList[0];
            return startPoint.pos;
        }
        else if (in_value >= 1.0f)
        {
            PathPointStruct endPoint = m_pathPointList[m_pathPointList.Count - 1];
            return endPoint.pos;
        }

        // Binary search over indices 1..Count-1 for the first point whose relativePos is at least
        // in_value; index 0 can be skipped because in_value is above 0 here. Example with
        // fractions 0, 0.43, 1 and value 0.6: min 1, max 2, step 0, mid 1; 0.6 > 0.43, so
        // startIndex becomes 2.
        int i_min = 1;
        int i_max = m_pathPointList.Count - 1;
        int i_mid;
        int i_step;

        do
        {
            // Once the range is one or two indices wide, the step is 0, and the comparison at
            // i_min settles the result and ends the loop.
            i_step = (int)Math.Floor((i_max - i_min) * 0.5f);
            i_mid = i_min + i_step;

            if (in_value <= m_pathPointList[i_mid].relativePos)
            {
                i_max = i_mid;
                if (i_step == 0)
                {
                    startIndex = i_max;
                    break;
                }
            }
            else
            {
                i_min = i_mid + 1;
                if (i_step == 0)
                {
                    startIndex = i_min;
                    break;
                }
            }
        }
        while ( true );

        // binary search: start.
        PathPointStruct startPointStruct = m_pathPointList[startIndex];
        // The midpoint of the bracketing segment decides which point is nearer and becomes the
        // control point. Continuing the example: the midpoint is 1 - 0.57/2 = 0.715, and 0.6 is at
        // or below it, so index 1 is used.
        float segmentRange = startPointStruct.relativePos - m_pathPointList[startIndex - 1].relativePos;
        float radiusStep = m_pathPointList[startIndex].relativePos - segmentRange * 0.5f;

        int resultStartIndex;
        if (in_value <= radiusStep)
        {
            resultStartIndex = startIndex - 1;
        }
        else
        {
            resultStartIndex = startIndex;
        }

        // build spline.
        PathPointStruct startMidStruct;
        Vector3 pointS;
        float rangeMidS;
        Vector3 pointM = m_pathPointList[resultStartIndex].pos;
        float rageMidM = m_pathPointList[resultStartIndex].relativePos;
        Vector3 pointE;
        float rangeMidE;

        // This is the same construction as BuildSmoothPointPath: the piece runs from the midpoint
        // of the previous segment to the midpoint of the next, with the point itself as control.
        // At the first and last points the piece starts or ends on the point, which matches the
        // endpoint padding used there.
        if (resultStartIndex == 0)
        {
            pointS = pointM;
            rangeMidS = rageMidM;
        }
        else
        {
            startMidStruct = m_pathPointList[resultStartIndex - 1];
            pointS = 0.5f * (startMidStruct.pos + pointM);
            rangeMidS = 0.5f * (startMidStruct.relativePos + rageMidM);
        }

        if (resultStartIndex == m_pathPointList.Count - 1)
        {
            pointE = pointM;
            rangeMidE = rageMidM;
        }
        else
        {
            PathPointStruct endMidStruct = m_pathPointList[resultStartIndex + 1];
            pointE = 0.5f * (endMidStruct.pos + pointM);
            rangeMidE = 0.5f * (endMidStruct.relativePos + rageMidM);
        }

        // calc value on spline.
        float range = rangeMidE - rangeMidS;
        float workValue = (in_value - rangeMidS) / range;

        resultPos = ((1.0f - workValue) * (1.0f - workValue) * pointS) +
                    (2.0f * (1.0f - workValue) * workValue * pointM) +
                    (workValue * workValue * pointE);

        return resultPos;
    }

    /// <summary>
    /// The first and last points are duplicated, so there is one piece per source point and the end
    /// pieces start and end exactly on the end points. Each piece is sampled at t = w/n for w &lt;
    /// n, leaving out t = 1 because the next piece starts there. The result holds Count*n points,
    /// e.g. 3 sources with n = 5 give 15; null is returned for a null list or fewer than two
    /// points.
    /// </summary>
    private List<Vector3> BuildSmoothPointPath(ref List<Vector3> in_sourcePoints, int in_pointsCountPerSegment)
    {
        if (in_sourcePoints == null ||
            in_sourcePoints.Count < 2)
        {
            return null;
        }

        List<Vector3> points = new List<Vector3>(in_sourcePoints.Count * in_pointsCountPerSegment);
        List<Vector3> checkPointList = new List<Vector3>(in_sourcePoints.Count + 2);
        checkPointList.Add(in_sourcePoints[0]);
        checkPointList.AddRange(in_sourcePoints);
        checkPointList.Add(in_sourcePoints[in_sourcePoints.Count - 1]);

        // The count is clamped to at least 2 because the last piece divides by n - 1.
        if (in_pointsCountPerSegment < 2)
        {
            in_pointsCountPerSegment = 2;
        }

        int procCount = checkPointList.Count - 2;

        Vector3 pStart = Vector3.zero;
        Vector3 pMid = pStart;
        Vector3 pEnd = pMid;
        
        for (int i = 0; i < procCount; i++)
        {
            pStart = 0.5f * (checkPointList[i] + checkPointList[i + 1]);
            pMid = checkPointList[i + 1];
            pEnd = 0.5f * (checkPointList[i + 1] + checkPointList[i + 2]);

            Vector3 calcPoint = Vector3.zero;
            float calcValue = 0.0f;
            float stepValue = 1.0f / in_pointsCountPerSegment;

            // Only the last piece uses step 1/(n-1), so its final sample lands at t = 1 on the
            // last point.
            if (i == checkPointList.Count - 3)
            {
                stepValue = 1.0f / (in_pointsCountPerSegment - 1);
            }

            for (int w = 0; w < in_pointsCountPerSegment; w++)
            {
                calcValue = w * stepValue;
                calcPoint = ((1.0f - calcValue) * (1.0f - calcValue) * pStart) + 
                            (2.0f * (1.0f - calcValue) * calcValue * pMid) + 
                            (calcValue * calcValue * pEnd);

                points.Add(calcPoint);
            }
        }

        return points;
    }

    /// <summary>
    /// Builds a flat ribbon with two vertices per point, offset by ±in_lineWide along
    /// Cross(direction, up), so it is 2*in_lineWide wide. Even vertex indices get v = 1 and odd
    /// ones v = 0. U is the accumulated distance times the scale, and out_resultPathLenght returns
    /// the final U. At least two points are needed, since index 1 is read directly.
    /// </summary>
    private static Mesh CreateMeshLine(ref List<Vector3> in_pointList, bool in_texcoordByDistance, float in_texCoordScaleU, float in_lineWide, out float out_resultPathLenght)
    {
        Mesh mesh = new Mesh();
        mesh.name = "flyPath(generated)";

        // When distance-based U is off, the scale becomes 1/total length, so U runs from 0 to 1.
        if (!in_texcoordByDistance)
        {
            float resultLen = 0;

            Vector3 prevP = in_pointList[0];
            for (int i = 1; i < in_pointList.Count; i++)
            {
                Vector3 p = in_pointList[i];
                resultLen += Vector3.Distance(prevP, p);
                prevP = p;
            }

            in_texCoordScaleU = 1f / resultLen;
        }

        int segments = in_pointList.Count;
        float vertDoubled = segments * 2;
        int iter = 0;
        float distance = 0;

        Vector3[] vertices = new Vector3[(int)vertDoubled];
        Vector2[] uvs = new Vector2[(int)vertDoubled];
        int triangleCount = (segments - 1);
        int[] triangles = new int[triangleCount * 3 * 2];

        Vector3 vertP = in_pointList[0];
        Vector3 vertPNext = in_pointList[1];

        // distance already includes the first segment, ready for the pair at point 1; the pair at
        // point 0 gets U = 0.
        Vector3 toPrev = vertPNext - vertP;
        distance += toPrev.magnitude * in_texCoordScaleU;
        toPrev.Normalize();
        Vector3 inormal = Vector3.Cross(toPrev, Vector3.up);

        Vector3 offset = in_lineWide * inormal;
        Vector3 left = vertP - offset;
        Vector3 right = vertP + offset;

        vertices[iter] = right;
        uvs[iter].Set(0, 1);
        iter++;

        vertices[iter] = left;
        uvs[iter].Set(0, 0);
        iter++;

        for (int i = 1; i < segments - 1; ++i)
        {
            Vector3 vertPNextNext = in_pointList[i + 1];
            Vector3 toNext = vertPNextNext - vertPNext;
            float toNextDistance = toNext.magnitude * in_texCoordScaleU;
            toNext.Normalize();
            Vector3 nnormal = Vector3.Cross(toNext, Vector3.up);
            // Interior pairs are offset along the normalized sum of the incoming and outgoing
            // perpendiculars, so the offset bisects the turn. Its length stays in_lineWide, so the
            // ribbon gets narrower at sharp turns.
            Vector3 offsetNN = in_lineWide * (inormal + nnormal).normalized;

            Vector3 leftUp = vertPNext - offsetNN;
            Vector3 rightUp = vertPNext + offsetNN;

            vertices[iter] = rightUp;
            uvs[iter].Set(distance, 1);
            iter++;

            vertices[iter] = leftUp;
            uvs[iter].Set(distance, 0);
            iter++;

            vertPNext = vertPNextNext;
            inormal = nnormal;

            distance += toNextDistance;
        }

        // The last pair reuses the final segment's perpendicular. At this point distance equals
        // total length times scale; for example, segments of 2 and 3 with scale 0.5 give U values
        // 0, 1 and 2.5.
        Vector3 endOffset = in_lineWide * inormal;
        Vector3 leftEnd = vertPNext - endOffset;
        Vector3 rightEnd = vertPNext + endOffset;

        vertices[iter] = rightEnd;
        uvs[iter].Set(distance, 1);
        iter++;

        vertices[iter] = leftEnd;
        uvs[iter].Set(distance, 0);
        iter++;

        out_resultPathLenght = distance;

        int iter2 = 0;
        int vertAdded = 0;

        // The quad between pairs k and k+1 (vertices 2k..2k+3) becomes the triangles (2k+1, 2k,
        // 2k+2) and (2k+1, 2k+2, 2k+3), giving two triangles per segment.
        for (int i = 0; i < triangleCount; ++i)
        {
            triangles[iter2++] = vertAdded + 1;
            triangles[iter2++] = vertAdded;
            triangles[iter2++] = vertAdded + 2;
            triangles[iter2++] = vertAdded + 1;
            triangles[iter2++] = vertAdded + 2;
            triangles[iter2++] = vertAdded + 3;
            vertAdded += 2;
        }

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.SetIndices(triangles, MeshTopology.Triangles, 0);

        return mesh;
    }
}
