// Stands in for the Unity engine: TextGenerator, laid out with a plain fixed-advance font (half the font size wide, one font size high).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    public sealed class TextGenerator
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<UICharInfo> m_Chars = new List<UICharInfo>();
        readonly List<UILineInfo> m_Lines = new List<UILineInfo>();

        public IList<UIVertex> verts { get { return m_Verts; } }
        public IList<UICharInfo> characters { get { return m_Chars; } }
        public IList<UILineInfo> lines { get { return m_Lines; } }
        public int vertexCount { get { return m_Verts.Count; } }
        public int characterCount { get { return m_Chars.Count; } }
        public int lineCount { get { return m_Lines.Count; } }

        public UILineInfo[] GetLinesArray() { return m_Lines.ToArray(); }

        // One quad per character, left to right from the top-left of the extents; a new line at '\n' or, when wrapping, at the right edge.
        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_Verts.Clear(); m_Chars.Clear(); m_Lines.Clear();
            str = str ?? string.Empty;
            float advance = settings.fontSize * 0.5f;
            float lineHeight = settings.fontSize * (settings.lineSpacing > 0 ? settings.lineSpacing : 1f);
            float left = -settings.generationExtents.x * 0.5f;
            float x = left, y = settings.generationExtents.y * 0.5f;
            m_Lines.Add(new UILineInfo { startCharIdx = 0, height = settings.fontSize, topY = y });
            for (int i = 0; i < str.Length; i++)
            {
                // Lines break at any character here, unlike Unity's Wrap mode, which breaks at
                // word boundaries.
                bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && x > left && x + advance - left > settings.generationExtents.x;
                if (wrap)
                {
                    x = left; y -= lineHeight;
                    m_Lines.Add(new UILineInfo { startCharIdx = i, height = settings.fontSize, topY = y });
                }
                float w = str[i] == '\n' ? 0f : advance;
                m_Chars.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = w });
                AddQuad(x, y, w, settings.fontSize, settings.color);
                x += w;
                if (str[i] == '\n')
                {
                    x = left; y -= lineHeight;
                    m_Lines.Add(new UILineInfo { startCharIdx = i + 1, height = settings.fontSize, topY = y });
                }
            }
            m_Chars.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = 0f });
            return true;
        }

        void AddQuad(float x, float y, float w, float h, Color color)
        {
            // Each quad keeps the zero uv0 of simpleVert, where Unity's vertices map a glyph in
            // the font texture.
            UIVertex v = UIVertex.simpleVert;
            v.color = color;
            v.position = new Vector3(x, y); m_Verts.Add(v);
            v.position = new Vector3(x + w, y); m_Verts.Add(v);
            v.position = new Vector3(x + w, y - h); m_Verts.Add(v);
            v.position = new Vector3(x, y - h); m_Verts.Add(v);
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            Populate(str, settings);
            float width = 0f;
            foreach (UICharInfo c in m_Chars) width = Mathf.Max(width, c.cursorPos.x + c.charWidth + settings.generationExtents.x * 0.5f);
            return width;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            Populate(str, settings);
            return m_Lines.Count * settings.fontSize * (settings.lineSpacing > 0 ? settings.lineSpacing : 1f);
        }
    }
}
