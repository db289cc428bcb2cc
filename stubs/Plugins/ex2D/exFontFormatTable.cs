// Stands in for ex2D's exFontFormatTable: the font style that each "#x" code in a text switches to.
using System.Collections.Generic;
using UnityEngine;

public class exFontFormatTable : ScriptableObject
{
    public class Entry
    {
        public char code;
        public exSpriteFontStyle style;
    }

    public List<Entry> entries = new List<Entry>();

    /// <summary>
    /// Null for a code that has no style.
    /// </summary>
    public exSpriteFontStyle GetStyle(char code)
    {
        Entry entry = entries.Find(e => e.code == code);
        return entry != null ? entry.style : null;
    }
}
