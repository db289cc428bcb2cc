// Stands in for the Unity engine: CanvasRenderer, which would draw a UI element; it keeps its colour and alpha.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public bool cull { get; set; }

        public void SetColor(Color color) { m_Color = color; }

        public Color GetColor() { return m_Color; }

        public void SetAlpha(float alpha) { m_Color.a = alpha; }

    }
}
