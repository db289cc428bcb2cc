/*
 * Draws a pulsing highlight plate under every registered map object as one merged mesh with a
 * single material copy. Registering or unregistering only edits a dictionary and sets a rebuild
 * flag. The Update iterator, passed to Job.make by OnMgrCreated, rebuilds the merged mesh at most
 * once per pass, moves the fade toward the Show or Hide target and pushes the wave phase into the
 * material. The prop holder prefab supplies the reference material, the per-width plate meshes and
 * the fade and wave speeds, so OnMgrCreated must run before any other member is used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class IncreaseDamagePlateRenderMgr : SubsystemMgrBase<IncreaseDamagePlateRenderMgr> {

    private SelectRepairPlatePropHolder m_propHolder = null;
    /// <summary>
    /// Per-object record holding the plate mesh picked by object width and the world matrix fixed
    /// at registration time; a null targetMesh makes RebuildMesh skip the entry.
    /// </summary>
    private struct RegisteredObjDescStruct {
        public Mesh targetMesh;
        public Matrix4x4 objMatrix;
        public bool canUse;
    }

    private Dictionary<MapObject, RegisteredObjDescStruct> m_registeredForBacklayerObjectDict = null;
    private bool m_needRebuildMesh = false;

    private Material m_repairpPateMaterial = null;

    private GameObject m_mergedBacklayerObject = null;
    private MeshRenderer m_meshRender = null;
    private Mesh m_mergedMesh;

    /// <summary>
    /// Maps object width to its plate mesh; keys run from 1 to MeshHolder.Length, as filled in
    /// OnMgrCreated.
    /// </summary>
    private Dictionary<int, Mesh> m_backlayerMeshCache = null;

    public int REPAIR_PLATE_RENDER_QUEUE = 2003;

    public override void OnMgrCreated() {

        m_registeredForBacklayerObjectDict = new Dictionary<MapObject, RegisteredObjDescStruct>();
        m_needRebuildMesh = false;

        GameObject propPrefab = ResourcesManager.FindPrefabForOtherObj("IncreaseDamagePlatePropHolder", "1");
        GameObject propInstance = UnityEngine.Object.Instantiate(propPrefab) as GameObject;

        m_propHolder = propInstance.GetComponent<SelectRepairPlatePropHolder>();

        // A copy, so the color and shader vector writes below stay off the prefab's reference
        // material.
        m_repairpPateMaterial = new Material(m_propHolder.RepairPlateReferenceMaterial);
        m_repairpPateMaterial.renderQueue = REPAIR_PLATE_RENDER_QUEUE;

        m_backlayerMeshCache = new Dictionary<int, Mesh>();
        int current_width = 1;
        // MeshHolder[i] becomes the mesh for width i + 1: with three meshes, widths 1, 2 and 3 are
        // keyed, and an object of width 4 gets no plate.
        for (int i = 0; i < m_propHolder.MeshHolder.Length; i++) {
            m_backlayerMeshCache.Add(current_width, m_propHolder.MeshHolder[i]);
            current_width += 1;
        }

        // The merged object starts inactive; Show activates it and a finished fade-out deactivates
        // it again.
        m_mergedBacklayerObject = new GameObject();
        m_mergedBacklayerObject.SetActive(false);
        m_mergedBacklayerObject.transform.localPosition = Vector3.zero;
        m_mergedBacklayerObject.name = "IncreaseDamagePlates(generated)";

        m_meshRender = m_mergedBacklayerObject.AddComponent<MeshRenderer>();
        m_meshRender.receiveShadows = false;
        m_meshRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        m_meshRender.material = m_repairpPateMaterial;


        m_mergedMesh = new Mesh();
        m_mergedMesh.name = "IncreaseDamagePlatesMesh(generated)";

        MeshFilter filter = m_mergedBacklayerObject.AddComponent<MeshFilter>();
        filter.mesh = m_mergedMesh;

        m_InearColorShaderPropID = Shader.PropertyToID("_InearColor");
        m_CircleTransformShaderPropID = Shader.PropertyToID("_CircleTransform");


        // The starting colors are the full-opacity reference; SetOpasity scales only their alpha
        // from these, so repeated fades never compound.
        m_startFrameColor = m_repairpPateMaterial.color;
        m_startInearColor = m_repairpPateMaterial.GetColor(m_InearColorShaderPropID);

        Job.make(Update());

        // w carries the wave width; x and y come from UpdateWaveCenterPos and z is the running
        // wave phase.
        m_sysCircleTransform.w = m_propHolder.WaveWide;
    }

    private bool m_circleTransformIsDirty = true;
    private float m_currentOpasity = 1.0f;
    private bool m_targetStateReached = true;

    /// <summary>
    /// Runs one pass per step and yields null between passes. Opacity moves by speed times frame
    /// time and clamps at the end, e.g. with FadeInSpeed 2 a plate goes from 0 to 1 in half a
    /// second.
    /// </summary>
    private System.Collections.IEnumerator Update() {

        while (true) {

            RebuildMesh();

            if (m_targetStateReached == false) {
                float dt = Time.deltaTime;

                if (m_targetStateIsShow == true) {
                    m_currentOpasity += dt * m_propHolder.FadeInSpeed;
                    if (m_currentOpasity >= 1.0f) {
                        m_currentOpasity = 1.0f;
                        m_targetStateReached = true;
                    }
                } else {

                    m_currentOpasity -= dt * m_propHolder.FadeOutSpeed;
                    if (m_currentOpasity <= 0.0f) {
                        m_currentOpasity = 0.0f;
                        m_targetStateReached = true;
                        // Deactivated only once fully transparent, so a Hide still fades out
                        // visibly first.
                        m_mergedBacklayerObject.SetActive(false);
                    }
                }

                SetOpasity(m_currentOpasity);
            }


            float deltaTime = Time.deltaTime;
            // The phase wraps by subtracting, which keeps the overshoot: with WaveMaxScale 4,
            // phase 3.9 plus 0.3 gives 4.2 and wraps to 0.2.
            m_sysCircleTransform.z += deltaTime * m_propHolder.WavePulseSpeed;
            if (m_sysCircleTransform.z > m_propHolder.WaveMaxScale) {
                m_sysCircleTransform.z -= m_propHolder.WaveMaxScale;
            }
            m_circleTransformIsDirty = true;

            if (m_circleTransformIsDirty == true) {
                m_circleTransformIsDirty = false;
                m_repairpPateMaterial.SetVector(m_CircleTransformShaderPropID, m_sysCircleTransform);
            }


            yield return null;
        }

    }

    /// <summary>
    /// Resets each registered object's drone-bay buff flag before forgetting it; the merged mesh is
    /// cleared directly, so no rebuild is queued.
    /// </summary>
    public void ClearAll() {

        foreach (KeyValuePair<MapObject, RegisteredObjDescStruct> pair in m_registeredForBacklayerObjectDict) {
            pair.Key.ResetUnderDroneBayBuffFlag();
        }

        m_registeredForBacklayerObjectDict.Clear();
        m_needRebuildMesh = false;
        if (m_mergedMesh != null)
            m_mergedMesh.Clear(true);
    }

    public void RegisterMapObject(MapObject in_mapObject) {
        RegisterMapObjectWithPos(in_mapObject, in_mapObject.Position);
    }

    /// <summary>
    /// A repeat registration is ignored, even with a different position; the matrix is computed
    /// only here, so moving a plate takes an unregister and a new register.
    /// </summary>
    public void RegisterMapObjectWithPos(MapObject in_mapObject, Int2 in_targetPos) {

        if (!m_registeredForBacklayerObjectDict.ContainsKey(in_mapObject)) {
            RegisteredObjDescStruct newValue = new RegisteredObjDescStruct();

            Vector3 fixedPosition = MapObject.GetFixedPosition(in_targetPos, in_mapObject.Width, in_mapObject.Height);
            newValue.objMatrix = Matrix4x4.TRS(fixedPosition, Quaternion.identity, Vector3.one);

            // Width 0, or a width with no cached mesh, leaves targetMesh null, so the object stays
            // registered but draws nothing.
            if ((in_mapObject.Width > 0) && m_backlayerMeshCache.ContainsKey(in_mapObject.Width)) {
                newValue.targetMesh = m_backlayerMeshCache[in_mapObject.Width];
            } else {
                newValue.canUse = false;
            }


            m_registeredForBacklayerObjectDict.Add(in_mapObject, newValue);
            m_needRebuildMesh = true;
        }

    }

    /// <summary>
    /// Combines every entry that has a mesh into m_mergedMesh, merging sub-meshes into one and
    /// applying each entry's matrix, so one renderer and one material cover all plates.
    /// </summary>
    private void RebuildMesh() {

        if (m_needRebuildMesh == true) {
            m_needRebuildMesh = false;

            List<CombineInstance> combines = new List<CombineInstance>(m_registeredForBacklayerObjectDict.Count);
            // One struct is reused for all entries; List.Add stores a copy, so later field writes
            // don't change entries already added.
            CombineInstance newInstance = new CombineInstance();

            foreach (KeyValuePair<MapObject, RegisteredObjDescStruct> pair in m_registeredForBacklayerObjectDict) {


                if (pair.Value.targetMesh) {
                    newInstance.mesh = pair.Value.targetMesh;
                    newInstance.transform = pair.Value.objMatrix;
                    combines.Add(newInstance);
                }
            }

            m_mergedMesh.CombineMeshes(combines.ToArray(), true, true);
        }
    }


    /// <summary>
    /// Only queues a rebuild; the plate disappears on the next Update pass.
    /// </summary>
    public void UnegisterMapObject(MapObject in_mapObject) {

        if (m_registeredForBacklayerObjectDict.ContainsKey(in_mapObject)) {

            m_registeredForBacklayerObjectDict.Remove(in_mapObject);
            m_needRebuildMesh = true;
        }
    }

    private Matrix4x4 GetMatrixByPos(MapObject in_object, Int2 in_targetPos) {

        Vector3 fixedPosition = MapObject.GetFixedPosition(in_targetPos, in_object.Width, in_object.Height);
        return Matrix4x4.TRS(fixedPosition, Quaternion.identity, Vector3.one);
    }


    private int m_InearColorShaderPropID;
    private int m_CircleTransformShaderPropID;

    private Color m_startFrameColor;
    private Color m_startInearColor;
    private Vector4 m_sysCircleTransform;

    private bool m_targetStateIsShow = false;
    /// <summary>
    /// Ignored until the tutorial is completed. The object is activated at once so that the fade-in
    /// can be seen.
    /// </summary>
    public void Show(bool in_smooth = true) {
        if (!ClassSingleton<LibModel>.get.TutorialCompleted())
            return;

        m_mergedBacklayerObject.SetActive(true);
        m_targetStateReached = false;
        m_targetStateIsShow = true;
    }

    /// <summary>
    /// Only sets the target; Update fades the opacity to 0 and then deactivates the object.
    /// </summary>
    public void Hide(bool in_smooth = true) {

        m_targetStateReached = false;
        m_targetStateIsShow = false;

    }

    private void SetOpasity(float in_opasity) {

        Color newFColor = m_startFrameColor;
        newFColor.a = newFColor.a * in_opasity;
        m_repairpPateMaterial.color = newFColor;

        Color newIColor = m_startInearColor;
        newIColor.a = newIColor.a * in_opasity;
        m_repairpPateMaterial.SetColor(m_InearColorShaderPropID, newIColor);
    }

    public void UpdateWaveCenterPos(MapObject in_object, bool in_resetPhase = false) {
        Vector3 newPosition = in_object.GetFixedPosition();
        this.UpdateWaveCenterPos(newPosition, in_resetPhase);
    }

    /// <summary>
    /// Stores the negated world x and z as the wave center, e.g. a center at (3, 0, -2) gives (-3,
    /// 2); in_resetPhase restarts the pulse at phase 0.
    /// </summary>
    public void UpdateWaveCenterPos(Vector3 in_newPosition, bool in_resetPhase = false) {

        m_sysCircleTransform.x = -in_newPosition.x;
        m_sysCircleTransform.y = -in_newPosition.z;
        if (in_resetPhase == true) {
            m_sysCircleTransform.z = 0.0f;
        }
        m_circleTransformIsDirty = true;
    }

    private void OnSnapshotRTTStart(object obj) {
        RebuildMesh();
    }
}
