// Stands in for the Unity engine: the UI Image; it keeps its sprite, type and fill and draws nothing.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_PreserveAspect;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; SetAllDirty(); } }

        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }

        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; SetVerticesDirty(); } }

        // The rect takes the sprite's size in pixels.
        public void SetNativeSize()
        {
            if (m_Sprite == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = m_Sprite.rect.size;
        }

        public override Texture mainTexture { get { return m_Sprite != null ? m_Sprite.texture : base.mainTexture; } }
    }
}
