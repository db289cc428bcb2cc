// Stands in for the Unity engine: AssetBundle. A bundle here is a zip archive; each entry is a text asset named by its file name
// without extension. An asset the bundle does not hold, of any other type, is a blank named after it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        // Null for data that is not a bundle, as Unity.
        internal static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                AssetBundle bundle = new AssetBundle();
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (Stream s = entry.Open()) s.CopyTo(ms);
                            bundle.m_Entries[Path.GetFileNameWithoutExtension(entry.Name)] = ms.ToArray();
                        }
                    }
                }
                return bundle;
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to read data for the AssetBundle.");
                return null;
            }
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            return new AssetBundleCreateRequest { assetBundle = LoadFromMemory(binary) };
        }

        public bool Contains(string name) { return m_Entries.ContainsKey(Path.GetFileNameWithoutExtension(name)); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public Object Load(string name) { return LoadAsset(name); }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name, Type type)
        {
            if (m_Entries.TryGetValue(Path.GetFileNameWithoutExtension(name), out byte[] data) && type.IsAssignableFrom(typeof(TextAsset)))
                return new TextAsset(data) { name = Path.GetFileNameWithoutExtension(name) };
            if (type == typeof(TextAsset)) return null;
            return Blanks.For(type, name);
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest { asset = LoadAsset(name, type) }; }

        public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
