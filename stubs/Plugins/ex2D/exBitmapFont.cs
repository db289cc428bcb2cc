// Stands in for ex2D's exBitmapFont, the metrics of a bitmap font: characters, kernings, line height.
using System.Collections.Generic;
using UnityEngine;

public class exBitmapFont : ScriptableObject
{
    public class CharInfo
    {
        public int id;
        public int xadvance;
    }

    public class KerningInfo
    {
        public int first;
        public int second;
        public int amount;
    }

    public List<CharInfo> charInfos = new List<CharInfo>();
    public List<KerningInfo> kernings = new List<KerningInfo>();
    public int lineHeight;
    public float tracking;
    public float scale = 1f;

    /// <summary>
    /// Null for a character that the font lacks.
    /// </summary>
    public CharInfo GetCharInfo(int id)
    {
        return charInfos.Find(c => c.id == id);
    }
}
