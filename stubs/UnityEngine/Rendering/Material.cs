// Stands in for the Unity engine: Shader, Material and MaterialPropertyBlock; they keep their values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        // A shader of that name (there is no shader code here to look in).
        public static Shader Find(string name) { return new Shader { name = name }; }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        internal static string NameOf(int id)
        {
            lock (s_Ids) { foreach (var p in s_Ids) if (p.Value == id) return p.Key; }
            return null;
        }

        public static void EnableKeyword(string keyword) { }

        public static void DisableKeyword(string keyword) { }
    }

    // The named values of a material or property block.
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        internal T Get<T>(string name) { return m_Values.TryGetValue(name, out object v) && v is T t ? t : default(T); }

        public void Clear() { m_Values.Clear(); }

        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.NameOf(nameID) ?? nameID.ToString(), value); }
        public void SetColor(string name, Color value) { m_Values[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.NameOf(nameID) ?? nameID.ToString(), value); }
        public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.NameOf(nameID) ?? nameID.ToString(), value); }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.NameOf(nameID) ?? nameID.ToString(), value); }
        public float GetFloat(string name) { return Get<float>(name); }
        public float GetFloat(int nameID) { return GetFloat(Shader.NameOf(nameID) ?? nameID.ToString()); }
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();

        public Material() { }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var p in source.m_Block.m_Values) m_Block.m_Values[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// Kept apart from the vector named _MainTex_ST, so GetVector on that name does not reflect
        /// offset or scale here, unlike Unity, where they are its zw and xy parts.
        /// </summary>
        public Vector2 mainTextureOffset { get { return m_Block.Get<Vector2>("_MainTex_ST_Offset"); } set { m_Block.m_Values["_MainTex_ST_Offset"] = value; } }
        public Vector2 mainTextureScale { get { return m_Block.m_Values.TryGetValue("_MainTex_ST_Scale", out object v) ? (Vector2)v : Vector2.one; } set { m_Block.m_Values["_MainTex_ST_Scale"] = value; } }

        /// <summary>
        /// True only for names already set on this material, unlike Unity, which asks whether the
        /// shader declares the property.
        /// </summary>
        public bool HasProperty(string name) { return m_Block.m_Values.ContainsKey(name); }
        public bool HasProperty(int nameID) { return HasProperty(Shader.NameOf(nameID) ?? nameID.ToString()); }

        public void SetFloat(string name, float value) { m_Block.SetFloat(name, value); }
        public void SetFloat(int nameID, float value) { m_Block.SetFloat(nameID, value); }
        public float GetFloat(string name) { return m_Block.GetFloat(name); }
        public float GetFloat(int nameID) { return m_Block.GetFloat(nameID); }
        public void SetColor(string name, Color value) { m_Block.SetColor(name, value); }
        public void SetColor(int nameID, Color value) { m_Block.SetColor(nameID, value); }
        public Color GetColor(string name) { return m_Block.m_Values.TryGetValue(name, out object v) ? (Color)v : Color.white; }
        public Color GetColor(int nameID) { return GetColor(Shader.NameOf(nameID) ?? nameID.ToString()); }
        public void SetVector(string name, Vector4 value) { m_Block.SetVector(name, value); }
        public void SetVector(int nameID, Vector4 value) { m_Block.SetVector(nameID, value); }
        public Vector4 GetVector(string name) { return m_Block.Get<Vector4>(name); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.NameOf(nameID) ?? nameID.ToString()); }
        public void SetTexture(string name, Texture value) { m_Block.SetTexture(name, value); }
        public void SetTexture(int nameID, Texture value) { m_Block.SetTexture(nameID, value); }
        public Texture GetTexture(string name) { return m_Block.Get<Texture>(name); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.NameOf(nameID) ?? nameID.ToString()); }

        /// <summary>
        /// Empty in this stub, so no keyword state is kept, unlike Unity, which stores enabled
        /// keywords with the material.
        /// </summary>
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }
}
