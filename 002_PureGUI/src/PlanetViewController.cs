/*
 * Animates a layered planet. Each layer is stacked slightly above the previous one, scrolls its
 * texture along x, and receives the light direction in its own local space, while the atmosphere
 * glow gets a flattened light vector. Awake places the layers, optionally turns the planet to face
 * the origin, and gives the object a mesh with fixed bounds so Unity's visibility callbacks can
 * fire. Update then animates only while AnimationEnable is on and the planet is visible. The
 * animation uses unscaled time, so it keeps running when Time.timeScale is zero.
 */
using UnityEngine;

public class PlanetViewController : MonoBehaviour
{
    const string LIGHT_VECTOR_PROP_NAME = "_LightDirection";
    const float BOUNDS_RADIUS = 1.1f;

    public Transform LightTransform;
    public Renderer AtmosphereGlowRender;
    public Renderer AtmosphereRingRender;
    public PlanetLayer[] LayerArray;

    public bool NeedRotateOnStart = true;
    public bool AnimationEnable = true;

    /// <summary>
    /// Holds the hash of _LightDirection, which is shared by the glow material and every layer
    /// material.
    /// </summary>
    int m_lightVectorPropID = -1;
    /// <summary>
    /// Sets the vertical step between layers. Layer i sits at i * 0.001, and the ring and glow sit
    /// one and two steps above the last layer.
    /// </summary>
    static readonly Vector3 EACH_LAYER_OFFSET = new Vector3(0.0f, 0.001f, 0.0f);
    
    bool m_isVisible;
    Material m_atmosphereGlowMaterial;

    void Awake() {
        m_lightVectorPropID = Shader.PropertyToID(LIGHT_VECTOR_PROP_NAME);
        // Reading .material gives this renderer its own material copy, so glow changes affect only
        // this planet.
        m_atmosphereGlowMaterial = AtmosphereGlowRender.material;
        AtmosphereRingRender.transform.localPosition = EACH_LAYER_OFFSET * (LayerArray.Length + 1);
        AtmosphereGlowRender.transform.localPosition = EACH_LAYER_OFFSET * (LayerArray.Length + 2);

        for (int i = 0; i < LayerArray.Length; i++) {
            LayerArray[i].OnAwake(i);
        }
        if (NeedRotateOnStart) {
            // Turns local up toward the world origin; for example, a planet at (0,0,10) gets up =
            // (0,0,-1).
            transform.rotation = Quaternion.FromToRotation(Vector3.up, -transform.position.normalized);
        }
        UpdatePlanetParts();

        // Visibility callbacks need a renderer. This call supplies one, with an empty mesh if
        // needed and set bounds, so that m_isVisible can become true.
        ValidateRenderer();
    }

    void OnBecameVisible() {
        m_isVisible = true;
    }

    void OnBecameInvisible() {
        m_isVisible = false;
    }

    void Update() {
        if (AnimationEnable && m_isVisible) {
            UpdatePlanetParts();
        }
    }
    
    void UpdatePlanetParts() {
        {
            var local = LightTransform.localPosition;
            Vector3 lightDirection= local.normalized;
            // Forcing y to 1 before renormalizing tilts the glow light upward; for example, a
            // light at (1,0,0) gives about (0.707,0.707,0).
            lightDirection.y = 1.0f;
            lightDirection.Normalize();
            m_atmosphereGlowMaterial.SetVector(m_lightVectorPropID, lightDirection);
        }
        
        // Layers receive the direction without the y tilt, taken from the light's local position.
        Vector3 worldLightDirection = LightTransform.localPosition.normalized;
        float dt = Time.unscaledDeltaTime;
        for (int i = 0; i < LayerArray.Length; i++) {
            LayerArray[i].OnUpdate(dt);
            LayerArray[i].UpdateLightDirection(worldLightDirection, m_lightVectorPropID);
        }
    }

    [System.Serializable]
    public class PlanetLayer {
        public GameObject LayerObj;
        public float Speed = 1.0f;
        public bool UseLightDirection = true;

        float m_startOffset;
        float m_currentOffset;

        Vector3 m_lightDirection = Vector3.up;
        Material m_material;

        public void OnAwake(int in_offset) {
            // in_offset is the layer index and sets the layer's stacking height.
            LayerObj.transform.localPosition = EACH_LAYER_OFFSET * in_offset;

            // Materials are fetched only for layers that scroll or use lighting. A layer with
            // neither keeps m_material null, and no later call touches it.
            if (Speed > 0 || UseLightDirection) {
                m_material = LayerObj.GetComponent<Renderer>().material;
                m_startOffset = m_material.mainTextureOffset.y;
            }
        }

        public void OnUpdate(float in_dt) {
            if (Speed > 0) {
                m_currentOffset += in_dt * Speed;
                if (m_currentOffset > 1) {
                    // Wraps the scroll back into range; for example, 1.25 becomes 0.25. A value of
                    // exactly 1 stays until it is exceeded.
                    m_currentOffset %= 1;
                }
                // The scroll runs along x, while y keeps the material's original offset.
                m_material.mainTextureOffset = new Vector2(m_currentOffset, m_startOffset);
            }
        }

        public void UpdateLightDirection(Vector3 in_lightDirection, int in_lightVectorPropID) {
            if (UseLightDirection) {
                var quat = LayerObj.transform.localRotation;
                // The inverse of the layer's local rotation turns the direction into the layer's
                // own frame, so rotated layers get the light from the same side.
                m_lightDirection = Quaternion.Inverse(quat) * in_lightDirection;
                m_material.SetVector(in_lightVectorPropID, m_lightDirection);
            }
        }
    }

    void OnDrawGizmosSelected() {
        Renderer render = gameObject.GetComponent<Renderer>();
        if (render != null) {
            Vector3 center;

            Bounds bounds = render.bounds;
            center = bounds.center;

            Gizmos.color = new Color(0.1f, 0.6f, 0.6f, 0.4f);
            Gizmos.DrawCube(center, render.bounds.size);

            Gizmos.color = new Color(0.5f, 1.5f, 1.5f, 0.5f);
            Gizmos.DrawWireCube(center, render.bounds.size);
        }
    }

    /// <summary>
    /// In the editor, including play mode there, the shared mesh is read and written; in builds,
    /// the per-filter mesh is used.
    /// </summary>
    void SetMeshSafety(MeshFilter in_meshFilter, Mesh in_mesh) {
        if (Application.isEditor) {
            in_meshFilter.sharedMesh = in_mesh;
        } else {
            in_meshFilter.mesh = in_mesh;
        }
    }

    Mesh GetMeshSafety(MeshFilter in_meshFilter) {
        if (Application.isEditor) {
            return in_meshFilter.sharedMesh;
        } else {
            return in_meshFilter.mesh;
        }
    }

    void ValidateRenderer() {
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null) {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        Mesh curentMesh = GetMeshSafety(meshFilter);
        if (curentMesh == null) {
            Mesh mesh = new Mesh();
            mesh.name = "fakeMesh_(generated)";
            SetMeshSafety(meshFilter, mesh);
            curentMesh = mesh;
        }

        // The bounds are 1.1 wide on x and z, flat on y and centered on the object, and they
        // decide when the visibility callbacks fire.
        curentMesh.bounds = new Bounds(Vector3.zero, new Vector3(BOUNDS_RADIUS, 0, BOUNDS_RADIUS));

        Renderer meshRender = gameObject.GetComponent<MeshRenderer>();
        if (meshRender == null) {
            meshRender = gameObject.AddComponent<MeshRenderer>();
        }
        // Turns off shadows and light probes on this renderer.
        meshRender.receiveShadows = false;
        meshRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRender.useLightProbes = false;
    }
}
