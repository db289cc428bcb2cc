// Stands in for the Unity engine: Renderer and the renderers; they keep their materials and settings and draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_SharedMaterials = new Material[0];
        MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Visible here just means enabled and active in the hierarchy, unlike Unity, where
        /// isVisible is true only while some camera actually renders the object.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool useLightProbes { get; set; }

        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
                // The size is only scaled, never rotated, unlike Unity, whose bounds are the
                // world-axis box around the rotated mesh.
                return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, transform.lossyScale));
            }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set { if (m_SharedMaterials.Length == 0) m_SharedMaterials = new Material[1]; m_SharedMaterials[0] = value; }
        }

        public Material[] sharedMaterials { get { return (Material[])m_SharedMaterials.Clone(); } set { m_SharedMaterials = (Material[])(value ?? new Material[0]).Clone(); } }

        // The renderer's own copies of its materials, made on first use as in Unity.
        public Material material
        {
            get { return materials.Length > 0 ? m_SharedMaterials[0] : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_SharedMaterials.Length; i++)
                    if (m_SharedMaterials[i] != null && !m_SharedMaterials[i].name.EndsWith(" (Instance)"))
                        m_SharedMaterials[i] = new Material(m_SharedMaterials[i]) { name = m_SharedMaterials[i].name + " (Instance)" };
                return sharedMaterials;
            }
            set { sharedMaterials = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new MaterialPropertyBlock();
            foreach (var p in properties.m_Values) m_Block.m_Values[p.Key] = p.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public void SetPosition(int index, Vector3 position)
        {
            // Here a position past the end grows the line, unlike Unity, where the index must be
            // below positionCount.
            if (index >= m_Positions.Length) System.Array.Resize(ref m_Positions, index + 1);
            m_Positions[index] = position;
        }

        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }
}
