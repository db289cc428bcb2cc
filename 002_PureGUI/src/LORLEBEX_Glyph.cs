/*
 * Wraps a Unity CharacterInfo with flags recomputed on each OnSetCharacterInfo call: whether the
 * character is a control code, draws any pixels, or ends a word. Layout code reads its top, bottom
 * and advance. UpdateUVInfo fetches the texture coordinates again from the Unity font after the
 * font texture changes.
 */
using UnityEngine;

public class LORLEBEX_Glyph
{
    public CharacterInfo info;
    public int useCount = 0;
    public int useByRenderCount = 0;
    private bool m_isVisible = false;
    private bool m_isControl = true;
    private bool m_isBreakinWord = true;

    public LORLEBEX_Glyph()
    {
    }

    public void OnSetCharacterInfo(LORLEBEX_Font in_font)
    {
        if(info.index < 32 || info.index == 127)// control symbol, do not render
            m_isControl = true;
        else
            m_isControl = false;

        // Visible only with positive width and negative height; a glyph whose vert rectangle has
        // zero height counts as invisible.
        if (info.vert.width > 0 && info.vert.height < 0)
            m_isVisible = true;
        else
            m_isVisible = false;

        // Control codes and the space, index 32, are the only characters that split words during
        // layout.
        if (m_isControl || info.index == 32 )// контрольный символ или пробел - ломают слово
            m_isBreakinWord = true;
        else
            m_isBreakinWord = false;

        // Must run after info is assigned, because it adds the font offset to vert.y in place.
        info.vert.y += in_font.GetFontYOffsetUnity();// short version of GetBearingY()
    }

    public bool IsVisible()
    {
        return m_isVisible;
    }

    public bool IsControl()// used if SKIP print control symbol
    {
        return m_isControl;
    }

    public bool IsBreakinWord()// used if SKIP print control symbol
    {
        return m_isBreakinWord;
    }

    public float GetTopPos()
    {
        return info.vert.y;
    }

    public float GetBottomPos()
    {
        return info.vert.yMax;
    }

    public float GetAdvance()
    {
        return info.width;
    }


    // if we cant create font texture have change then update uv info
    public bool UpdateUVInfo(Font in_Font)
    {
        if (in_Font != null && m_isVisible)
        {
            char ch = (char)info.index;
            CharacterInfo newCI = new CharacterInfo();
			// Looked up with the stored index and size; only uv and flipped are copied, so vertex
			// positions from layout stay as they were.
			if (in_Font.GetCharacterInfo(ch, out newCI, info.size))
            {
                info.uv = newCI.uv;
                info.flipped = newCI.flipped;
                return true;
            }
            else
            {
                LORLEBEX_Font.GlyphBugMessage(this, "Glyph can't GetCharacterInfo for update UV:");
            }
        }
        else if (m_isVisible)
        {
            LORLEBEX_Font.GlyphBugMessage(this, " UpdateUVInfo Font==null:");
        }
        return false;
    }

}
