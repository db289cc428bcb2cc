using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Glyph cache of one Unity font: hands out one shared LORLEBEX_Glyph per size and character with
/// a use count, keeps the text fields drawn with it and tells them when its texture was rebuilt.
/// </summary>
public class LORLEBEX_Font
{
    // The clip glyph drawn at the end of a text cut by its limit.
    private const char BreakTextEndChar = '\u2026';

    private Font m_unityFont;
    private readonly Dictionary<long, LORLEBEX_Glyph> m_glyphs = new Dictionary<long, LORLEBEX_Glyph>();
    private readonly List<LORLEBEX_Text> m_textFields = new List<LORLEBEX_Text>();
    private bool m_lockRequestGlyphInTexture;

    /// <summary>
    /// Raised each time the font texture is rebuilt; text fields compare it with the generation
    /// their glyphs came from.
    /// </summary>
    public int RestoreFontTextureGeneration { get; private set; }

    /// <summary>
    /// While set (the game is paused) no glyph is requested from the texture; clearing it lets every
    /// text field commit what it put off.
    /// </summary>
    public bool LockRequestGlyphInTexture
    {
        get { return m_lockRequestGlyphInTexture; }
        set
        {
            m_lockRequestGlyphInTexture = value;
            if (!value)
            {
                foreach (LORLEBEX_Text text in new List<LORLEBEX_Text>(m_textFields))
                {
                    text.SafeCommitPropChangeAfterPause();
                }
            }
        }
    }

    public void Init(Font in_font)
    {
        m_unityFont = in_font;
    }

    public Font GetUnityFont()
    {
        return m_unityFont;
    }

    public LORLEBEX_Glyph UseGlyph(int in_size, char in_char)
    {
        long key = ((long)in_size << 32) | in_char;
        LORLEBEX_Glyph glyph;
        if (!m_glyphs.TryGetValue(key, out glyph))
        {
            glyph = new LORLEBEX_Glyph();
            if (m_unityFont == null || !m_unityFont.GetCharacterInfo(in_char, out glyph.info, in_size))
            {
                glyph.info.index = in_char;
                glyph.info.size = in_size;
            }
            glyph.OnSetCharacterInfo(this);
            m_glyphs[key] = glyph;
        }
        glyph.useCount++;
        return glyph;
    }

    /// <summary>
    /// A glyph no text holds any more is dropped from the cache.
    /// </summary>
    public void UnuseGlyph(LORLEBEX_Glyph in_glyph)
    {
        if (in_glyph == null)
        {
            return;
        }
        in_glyph.useCount--;
        if (in_glyph.useCount <= 0 && in_glyph.useByRenderCount <= 0)
        {
            m_glyphs.Remove(((long)in_glyph.info.size << 32) | (uint)in_glyph.info.index);
        }
    }

    public void UseGlyphForRender(LORLEBEX_Glyph in_glyph)
    {
        in_glyph.useByRenderCount++;
    }

    public void UnuseGlyphForRender(LORLEBEX_Glyph in_glyph)
    {
        in_glyph.useByRenderCount--;
    }

    public LORLEBEX_Glyph GetBreakTextEndGlyph(int in_size)
    {
        return UseGlyph(in_size, BreakTextEndChar);
    }

    public void ReleaceBreakTextEndGlyph(LORLEBEX_Glyph in_glyph)
    {
        UnuseGlyph(in_glyph);
    }

    /// <summary>
    /// Height above the baseline of a capital letter; the size itself when the font has no glyph.
    /// </summary>
    public float GetAscender(int in_size)
    {
        CharacterInfo info;
        return m_unityFont != null && m_unityFont.GetCharacterInfo('A', out info, in_size) ? info.vert.y : in_size;
    }

    /// <summary>
    /// Height of a small letter; half the size when the font has no glyph.
    /// </summary>
    public float GetSmallLetterHeight(int in_size)
    {
        CharacterInfo info;
        return m_unityFont != null && m_unityFont.GetCharacterInfo('x', out info, in_size) ? Mathf.Abs(info.vert.height) : in_size * 0.5f;
    }

    /// <summary>
    /// Glyph tops are already measured from the baseline, as GetAscender is, so they are not moved.
    /// </summary>
    public float GetFontYOffsetUnity()
    {
        return 0f;
    }

    public void RegistryTextField(LORLEBEX_Text in_text)
    {
        if (!m_textFields.Contains(in_text))
        {
            m_textFields.Add(in_text);
        }
    }

    public void UnregistryTextField(LORLEBEX_Text in_text)
    {
        m_textFields.Remove(in_text);
    }

    public void RebuildAllTextFields()
    {
        foreach (LORLEBEX_Text text in new List<LORLEBEX_Text>(m_textFields))
        {
            text.ForceRebuildTextField();
        }
    }

    /// <summary>
    /// Glyphs keep their sizes; only their place in the new texture is read again.
    /// </summary>
    public void NotifyRegisteredTextFieldsWhatFontTextureWasRebuilt()
    {
        foreach (LORLEBEX_Glyph glyph in m_glyphs.Values)
        {
            glyph.UpdateUVInfo(m_unityFont);
        }
        RestoreFontTextureGeneration++;
        foreach (LORLEBEX_Text text in new List<LORLEBEX_Text>(m_textFields))
        {
            text.OnNotifyWhatFontTextureWasRebuilt(RestoreFontTextureGeneration);
        }
    }

    public void ForceClearAllGlyphs()
    {
        m_glyphs.Clear();
        RestoreFontTextureGeneration++;
    }

    public void ClearFont()
    {
        ForceClearAllGlyphs();
        m_textFields.Clear();
        m_unityFont = null;
    }

    public static void GlyphBugMessage(LORLEBEX_Glyph in_glyph, string in_message)
    {
        zalleZo.Warn("LORLEBEX_Font", in_message + " char " + in_glyph.info.index + " size " + in_glyph.info.size);
    }
}
