// Stands in for the Unity engine: Mesh and MeshFilter; they keep the mesh data and draw nothing.
namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])(value ?? new int[0]).Clone(); } }
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }
        public Color32[] colors32 { get; set; }
        public Bounds bounds { get; set; }

        public int vertexCount { get { return m_Vertices.Length; } }

        public void Clear(bool keepVertexLayout) { Clear(); }

        public void Clear() { m_Vertices = new Vector3[0]; m_Triangles = new int[0]; normals = null; uv = null; colors = null; colors32 = null; }

        /// <summary>
        /// The submesh argument is ignored, so every submesh shares one index list here, unlike
        /// Unity, which keeps one per submesh; SetIndices and GetIndices do the same.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { triangles = indices; }

        public int[] GetIndices(int submesh) { return triangles; }

        // One mesh of all the instances' vertices, each moved by its matrix.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // mergeSubMeshes is ignored and normals, uv and colours are dropped, whereas Unity
            // combines those attributes too.
            var verts = new System.Collections.Generic.List<Vector3>();
            var tris = new System.Collections.Generic.List<int>();
            foreach (CombineInstance c in combine)
            {
                if (c.mesh == null) continue;
                int start = verts.Count;
                foreach (Vector3 v in c.mesh.m_Vertices) verts.Add(useMatrices ? c.transform.MultiplyPoint(v) : v);
                foreach (int i in c.mesh.m_Triangles) tris.Add(start + i);
            }
            Clear();
            m_Vertices = verts.ToArray();
            m_Triangles = tris.ToArray();
            RecalculateBounds();
        }

        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }


        public void Optimize() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // The filter's own copy of the shared mesh, made on first use as in Unity.
        public Mesh mesh
        {
            get
            {
                if (m_Own == null || sharedMesh != m_Own)
                {
                    m_Own = sharedMesh == null ? new Mesh() : (Mesh)Instantiate(sharedMesh);
                    sharedMesh = m_Own;
                }
                return m_Own;
            }
            set { m_Own = value; sharedMesh = value; }
        }

        Mesh m_Own;
    }
}
