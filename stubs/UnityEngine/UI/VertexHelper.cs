// Stands in for the Unity engine: VertexHelper, the vertex and triangle lists a Graphic fills.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount { get { return m_Verts.Count; } }


        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            m_Verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1) });
        }

        public void AddVert(UIVertex v) { m_Verts.Add(v); }

        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            for (int i = 0; i < 4; i++) AddVert(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            int start = currentVertCount;
            m_Verts.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) m_Indices.Add(start + i);
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(m_Verts[i]);
        }


    }
}
