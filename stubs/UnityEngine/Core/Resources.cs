// Stands in for the Unity engine: Resources, loading text assets from the project's Resources/ folder and blanks for missing art.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        internal static string s_Root;
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();
        static readonly string[] s_TextExtensions = { ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        // A text file of that path (any text extension) for a TextAsset; anything else Resources/ lacks is a blank, the same one each time.
        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = (path, systemTypeInstance);
            if (s_Loaded.TryGetValue(key, out Object loaded) && loaded != null) return loaded;
            Object result;
            string file = FindTextFile(path);
            if (file != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) result = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            else if (systemTypeInstance == typeof(TextAsset)) result = null;
            else result = Blanks.For(systemTypeInstance, path);
            s_Loaded[key] = result;
            return result;
        }

        static string FindTextFile(string path)
        {
            if (s_Root == null) return null;
            foreach (string ext in s_TextExtensions)
            {
                string file = Path.Combine(s_Root, path + ext);
                if (File.Exists(file)) return file;
            }
            return null;
        }

        // The engine's own assets (fonts and such) are not here either: a blank of the type, named after the path.
        public static Object GetBuiltinResource(Type type, string path) { return Load("builtin/" + path, type); }

        // Scene objects, active or not, and loaded assets of the type.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> found = EngineHost.FindAll(type, true);
            foreach (Object o in s_Loaded.Values)
                if (o != null && type.IsInstanceOfType(o)) found.Add(o);
            return found.ToArray();
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }

        // The text assets in that folder of Resources/.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> list = new List<Object>();
            string dir = s_Root == null ? null : Path.Combine(s_Root, path);
            if (dir == null || !Directory.Exists(dir) || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return list.ToArray();
            foreach (string file in Directory.GetFiles(dir))
            {
                if (Array.IndexOf(s_TextExtensions, Path.GetExtension(file)) < 0) continue;
                string rel = Path.Combine(path, Path.GetFileNameWithoutExtension(file)).Replace('\\', '/');
                list.Add(Load(rel, systemTypeInstance));
            }
            return list.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { asset = Load(path, type) }; }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }

        public byte[] bytes { get { return m_Bytes; } }

        public override string ToString() { return text; }
    }
}
