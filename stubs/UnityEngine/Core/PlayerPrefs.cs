// Stands in for the Unity engine: PlayerPrefs, kept in the file PlayerPrefs.txt under Application.persistentDataPath
// (one entry a line: type, key and value, the key and value in Base64), written at each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_File;

        static Dictionary<string, object> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (s_Values != null && s_File == file) return s_Values;
                s_File = file;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length != 3) continue;
                        string key = Decode(p[1]), value = Decode(p[2]);
                        s_Values[key] = p[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture)
                            : p[0] == "f" ? float.Parse(value, CultureInfo.InvariantCulture) : (object)value;
                    }
                }
                return s_Values;
            }
        }

        static string Decode(string s) { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }

        static string Encode(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }

        static void Set(string key, object value)
        {
            Values[key] = value;
            // Unity keeps changes in memory until Save or quit instead.
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static void SetFloat(string key, float value) { Set(key, value); }

        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var pair in Values)
            {
                string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string value = pair.Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : (string)pair.Value;
                sb.Append(type).Append('\t').Append(Encode(pair.Key)).Append('\t').Append(Encode(value)).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(s_File));
            File.WriteAllText(s_File, sb.ToString());
        }
    }
}
