// Stands in for the Unity engine: GUIStyle and GUIContent; text is measured with the plain fixed-advance font of TextGenerator.
namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text) { this.text = text; }

        public string text { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public sealed class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }

        // Where the cursor before that character stands, from the top-left of the rect, y downwards.
        public Vector2 GetCursorPixelPosition(Rect position, GUIContent content, int cursorStringIndex)
        {
            var gen = new TextGenerator();
            gen.Populate(content.text, new TextGenerationSettings
            {
                fontSize = fontSize > 0 ? fontSize : 13, lineSpacing = 1f, generationExtents = position.size,
                horizontalOverflow = wordWrap ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow,
            });
            UICharInfo c = gen.characters[Mathf.Clamp(cursorStringIndex, 0, gen.characterCount - 1)];
            return new Vector2(position.x + c.cursorPos.x + position.width * 0.5f, position.y + position.height * 0.5f - c.cursorPos.y);
        }
    }
}
