/*
 * Merges the plate meshes of registered map objects into one generated mesh that a single renderer
 * draws. At creation it loads two things from a helper prefab: the meshes of the prefab's
 * children, keyed by child name, and a text map of "code/name" lines. It then builds the merged
 * object and starts a coroutine that calls RebuildMesh every frame. Register and unregister calls
 * only edit the object dictionary and set a dirty flag, so the actual merge happens at most once
 * per frame. Camera mode changes show the merged object only in Idle mode, and no rebuild runs
 * while it is hidden.
 */
using System.Collections;
using System.Collections.Generic;

using System.Text;
using UnityEngine;

public class BackPlateRenderMgr : SubsystemMgrBase<BackPlateRenderMgr>
{
    /// <summary>
    /// Per-object entry: the plate mesh chosen at registration, which stays null if no cached name
    /// matched, and the matrix that places it.
    /// </summary>
    private struct RegisteredObjDescStruct
    {
        public Mesh targetMesh;
        public Matrix4x4 objMatrix;
    }

    /// <summary>
    /// Cleared while the camera is not Idle; RebuildMesh does nothing then and leaves the dirty
    /// flag set, so pending changes merge once Idle returns.
    /// </summary>
    private bool m_isActive = true;
    private bool m_needRebuildBacklayerMesh = false;

    private GameObject m_mergedBacklayerObject = null;
    private MeshRenderer m_meshRender = null;
    private Mesh m_mergetPlateMesh = null;
    private bool _subscribedToGameCameraModeChanged = false;

    /// <summary>
    /// Keyed by MapObject, so each object adds at most one plate and repeated registrations are
    /// ignored.
    /// </summary>
    private Dictionary<MapObject, RegisteredObjDescStruct> m_registeredForBacklayerObjectDict = new Dictionary<MapObject, RegisteredObjDescStruct>();
    private Dictionary<string, Mesh> m_backlayerMeshCache = new Dictionary<string, Mesh>();
    private Dictionary<int, string> m_CodeAndPlatformNameDict = new Dictionary<int, string>();

    public override void OnMgrCreated()
    {
        zalleZo.Warn(this, "BackPlateRenderMgr init");
        var backlayerPrefabObj = ResourcesManager.FindPrefabForOtherObj("BackLayerHelper", string.Empty);
        if (backlayerPrefabObj == null)
        {
            zalleZo.Warn(this, "backlayerPrefabObj IS NULL !!!");
            return;
        }
        zalleZo.Warn(this, "backlayerPrefabObj IS OK");

        foreach (Transform child in backlayerPrefabObj.transform)
        {
            // The child's name becomes the cache key that plate names are matched against; a
            // second child with the same name makes Add throw.
            m_backlayerMeshCache.Add(child.gameObject.name, child.gameObject.GetComponent<MeshFilter>().sharedMesh);
        }

        var customProp = backlayerPrefabObj.GetComponent<BackLayerCustomPlateProp>();
        if (customProp == null)
        {
            zalleZo.Warn(this, "customProp IS NULL !!!");
            return;
        }
        zalleZo.Warn(this, "customProp IS OK");

        // Splitting on '\r' and '\n' separately leaves empty entries for CRLF line ends, and the
        // two-part check below drops them.
        var customPlateLines = customProp.CustomPlateMap.text.Split(new char[] { '\r', '\n' });

        foreach (var line in customPlateLines)
        {
            // A line such as "12/2x2" maps code 12 to plate "2x2". Lines without exactly one
            // slash, or with a non-integer code, are skipped, and a repeated code makes Add throw.
            var pair = line.Split('/');
            if (pair.Length == 2)
            {
                int code = 0;
                if (int.TryParse(pair[0], out code))
                {
                    m_CodeAndPlatformNameDict.Add(code, pair[1]);
                }
            }
        }

        // create one object
        m_mergedBacklayerObject = new GameObject("MergedBackPlates(generated)");
        m_mergedBacklayerObject.transform.localPosition = Vector3.zero;

        m_meshRender = m_mergedBacklayerObject.AddComponent<MeshRenderer>();
        m_meshRender.receiveShadows = false;
        m_meshRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        m_meshRender.sharedMaterial = customProp.PlateMaterial;

        // The filter and renderer use this one mesh, and every rebuild overwrites its contents in
        // place.
        m_mergetPlateMesh = new Mesh();
        m_mergetPlateMesh.name = "GeneratedBackPlatesMesh";

        var meshFilter = m_mergedBacklayerObject.AddComponent<MeshFilter>();
        meshFilter.mesh = m_mergetPlateMesh;

        Job.make(Update());

        // If the camera does not exist yet, nothing is subscribed here and the merged object stays
        // active until a handler call arrives.
        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            SubscribeToGameCameraModeChanged();
            OnGameCameraModeChangedHandler(MonoSingleton<GameCamera>.instance.GameCameraMode);
        }
    }

    public void SetPlateMaterialTexture(Texture2D tex)
    {
        if (m_meshRender != null)
        {
            // This changes the shared material itself, so every renderer that uses the same
            // material sees the new texture.
            m_meshRender.sharedMaterial.mainTexture = tex;
        }
        else
        {
            zalleZo.Warn(this, "Trying to set plate material texture but m_meshRender is null!");
        }
    }

    public void SubscribeToGameCameraModeChanged()
    {
        // Guards against adding the handler twice, which would make it run twice per mode change.
        if (_subscribedToGameCameraModeChanged)
        {
            return;
        }

        MonoSingleton<GameCamera>.instance.CameraModeChanged += OnGameCameraModeChangedHandler;
        _subscribedToGameCameraModeChanged = true;
    }

    public void UnsubscribeToGameCameraModeChanged()
    {
        // With no camera instance the method returns early and leaves the subscribed flag as it
        // was.
        if (!MonoSingleton<GameCamera>.isInstantinated)
        {
            return;
        }

        MonoSingleton<GameCamera>.instance.CameraModeChanged -= OnGameCameraModeChangedHandler;
        _subscribedToGameCameraModeChanged = false;
    }

    public void OnGameCameraModeChangedHandler(GameCamera.CameraMode in_mode)
    {
        if (m_mergedBacklayerObject == null)
        {
            return;
        }

        if (in_mode == GameCamera.CameraMode.Idle)
        {
            m_mergedBacklayerObject.SetActive(true);
            m_isActive = true;
        }
        else
        {
            m_mergedBacklayerObject.SetActive(false);
            m_isActive = false;
            // m_isActive was just cleared, so this call returns without merging.
            RebuildMesh();
        }
    }

    private IEnumerator Update()
    {
        while (true)
        {
            // Cheap on most frames, because RebuildMesh returns at once unless something changed.
            RebuildMesh();
            yield return null;
        }
    }

    private void OnDestroy()
    {
        UnsubscribeToGameCameraModeChanged();
    }

    public void ClearAll()
    {
        if (!BackPlateRenderMgr.Initialized)
        {
            zalleZo.Warn(this, "!!!BUG!!!   Try ClearAll But Mgr not created");
            return;
        }

        m_registeredForBacklayerObjectDict.Clear();
        // The mesh is emptied directly below, so a pending merge is no longer needed.
        m_needRebuildBacklayerMesh = false;
        if (m_mergetPlateMesh != null) m_mergetPlateMesh.Clear(true);

    }

    public void RegisterBacklayerSegment(MapObject in_mapObject)
    {
        // Uses the object's current position; the WithPos variant lets a caller supply a different
        // cell.
        this.RegisterBacklayerSegmentWithPos(in_mapObject, in_mapObject.Position);
    }

    public void RegisterBacklayerSegmentWithPos(MapObject in_mapObject, Int2 in_targetPos)
    {
        if (!BackPlateRenderMgr.Initialized)
        {
            zalleZo.Warn(this, "!!!BUG!!!   Try RegisterBacklayerSegment But Mgr not created");
        }

        // An already registered object keeps its original matrix, even if a new position is
        // passed.
        if (!m_registeredForBacklayerObjectDict.ContainsKey(in_mapObject))
        {
            RegisteredObjDescStruct newStruct = new RegisteredObjDescStruct();
            Vector3 position = MapObject.GetFixedPosition(in_targetPos, in_mapObject.Width, in_mapObject.Height);
            newStruct.objMatrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);

            // Lookup order is Code, then ClassId, then a name built from Height; for example,
            // Height 3 gives "3x3". If no cached mesh has that name, the object is still stored
            // but adds nothing to the merge.
            string plateName = string.Empty;
            if (m_CodeAndPlatformNameDict.ContainsKey(in_mapObject.Code))
            {
                plateName = m_CodeAndPlatformNameDict[in_mapObject.Code];
            }
            else if (m_CodeAndPlatformNameDict.ContainsKey(in_mapObject.ClassId))
            {
                plateName = m_CodeAndPlatformNameDict[in_mapObject.ClassId];
            }
            else if (in_mapObject.Height != 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(in_mapObject.Height).Append("x").Append(in_mapObject.Height);
                plateName = sb.ToString();
            }
            if (m_backlayerMeshCache.ContainsKey(plateName))
            {
                newStruct.targetMesh = m_backlayerMeshCache[plateName];
            }

            m_registeredForBacklayerObjectDict.Add(in_mapObject, newStruct);
            m_needRebuildBacklayerMesh = true;
        }
    }


    public void UnregisterWallSegment(MapObject in_mapObject)
    {
        if (!BackPlateRenderMgr.Initialized)
        {
            zalleZo.Warn(this, "!!!BUG!!!   Try UnregisterWallSegment But Mgr not created");
        }

        // Removing an object that was never registered leaves the dirty flag untouched.
        if (m_registeredForBacklayerObjectDict.ContainsKey(in_mapObject))
        {
            m_registeredForBacklayerObjectDict.Remove(in_mapObject);
            m_needRebuildBacklayerMesh = true;
        }
    }

    public void RebuildMesh()
    {
        if (m_needRebuildBacklayerMesh && m_isActive)
        {
            if (!BackPlateRenderMgr.Initialized)
            {
                zalleZo.Warn(this, "!!!BUG!!!   Try RebuildMesh But Mgr not created");
            }

            // Cleared before combining, so a change registered during this call triggers another
            // pass next frame.
            m_needRebuildBacklayerMesh = false;

            List<CombineInstance> data = new List<CombineInstance>(m_registeredForBacklayerObjectDict.Count);

            CombineInstance newElem = new CombineInstance();

            foreach (var wall in m_registeredForBacklayerObjectDict)
            {
                // Entries without a matched mesh are skipped; if none remain, the merged mesh
                // becomes empty.
                if (wall.Value.targetMesh)
                {
                    newElem.mesh = wall.Value.targetMesh;
                    newElem.transform = wall.Value.objMatrix;
                    data.Add(newElem);
                }
            }
            // mergeSubMeshes true puts every plate into one submesh drawn with the single plate
            // material, and useMatrices true bakes each object's matrix into the vertices.
            m_mergetPlateMesh.CombineMeshes(data.ToArray(), true, true);
        }
    }

    private Matrix4x4 GetMatrixByPos(MapObject in_object, Int2 in_targetPos)
    {
        Vector3 position = MapObject.GetFixedPosition(in_targetPos, in_object.Width, in_object.Height);
        return Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
    }

    private void OnSnapshotRTTStart(System.Object obj)
    {
        this.RebuildMesh();
    }

    /// <summary>
    /// Set-only; forwards to the merged renderer, and is ignored if the renderer was never created.
    /// </summary>
    public bool ReceiveShadows
    {
        set
        {
            if (!BackPlateRenderMgr.Initialized)
            {
                zalleZo.Warn(this, "!!!BUG!!!   Try ReceiveShadows But Mgr not created");
            }

            if (m_meshRender == null)
            {
                zalleZo.Warn(this, "!!!BUG!!!   m_meshRender is null");
                return;
            }
            m_meshRender.receiveShadows = value;
        }
    }


}
