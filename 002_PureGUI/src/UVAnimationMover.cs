/*
 * Scrolls texture offsets on one renderer without changing its shared material. Awake reads each
 * channel's starting tiling and offset vector, the shader's "<slot>_ST" property, from the shared
 * material. Update then advances the offset parts by speed times frame time and pushes every
 * channel through one MaterialPropertyBlock.
 */
using System;
using UnityEngine;

public class UVAnimationMover : MonoBehaviour
{
    [Serializable]
    public class AnimationChanelDesc
    {
        public string TextureSlotName;
        public float xSpeed;
        public float ySpeed;

        /// <summary>
        /// st holds tiling in x and y and offset in z and w, and propID caches the shader property
        /// id; Awake fills both instead of serialization.
        /// </summary>
        [NonSerialized]
        public Vector4 st;
        [NonSerialized]
        public int  propID;
    }

    [SerializeField]
    public AnimationChanelDesc[] AnimationChanelDescArray;
    public bool UseUnscaleTimeSource;

    private Renderer            m_objRenderer;
    private MaterialPropertyBlock m_propertyBlock;

    /// <summary>
    /// A block passed in before Awake is used in place of a new one, so other code can share this
    /// renderer's property block.
    /// </summary>
    public void SetSourceMatPropBlock(MaterialPropertyBlock in_source)
    {
        m_propertyBlock = in_source;
    }

    void Awake()
    {
        if (m_objRenderer == null)
        {
            m_objRenderer = gameObject.GetComponent<Renderer>();
        }

        if (m_propertyBlock == null)
        {
            m_propertyBlock = new MaterialPropertyBlock();
        }

        for (int i = 0; i < AnimationChanelDescArray.Length; i++)
        {
            AnimationChanelDesc ach = AnimationChanelDescArray[i];

            var matSlotName = ach.TextureSlotName + "_ST";
            var mat = m_objRenderer.sharedMaterial;
            var matPropID = Shader.PropertyToID(matSlotName);

            ach.propID = matPropID;

            if (!mat.HasProperty(ach.propID)) { Debug.LogWarning("material doesn't have " + matSlotName + " property"); continue; }

            ach.st = mat.GetVector(ach.propID);
        }
    }

    void Update()
    {
        // Offsets do not advance while the renderer is off screen, so scrolling picks up where it
        // stopped.
        if (!m_objRenderer.isVisible) return;

        // Unscaled time keeps the texture scrolling when Time.timeScale is 0.
        var timeSource = UseUnscaleTimeSource ? Time.unscaledDeltaTime : Time.deltaTime;

        for (int i = 0; i < AnimationChanelDescArray.Length; i++)
        {
            AnimationChanelDesc ach = AnimationChanelDescArray[i];

            if (ach.xSpeed != 0.0f)
            {
                ach.st.z += timeSource * ach.xSpeed;

                // Wraps the offset to keep it small; C# % keeps the sign, so 1.25 becomes 0.25 and
                // -1.25 becomes -0.25.
                if (Mathf.Abs(ach.st.z) > 1.0f)
                {
                    ach.st.z = ach.st.z % 1.0f;
                }
            }

            if (ach.ySpeed != 0.0f)
            {
                ach.st.w += timeSource * ach.ySpeed;

                if (Mathf.Abs(ach.st.w) > 1.0f)
                {
                    ach.st.w = ach.st.w % 1.0f;
                }
            }

            m_propertyBlock.SetVector(ach.propID, ach.st);
        }

        m_objRenderer.SetPropertyBlock(m_propertyBlock);
        
    }
}
