// Stands in for the Unity engine: the UI RawImage; it keeps its texture and draws nothing.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; SetAllDirty(); } }

        // The rect takes the texture's size in pixels.
        public void SetNativeSize()
        {
            if (m_Texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
        }

        public override Texture mainTexture { get { return m_Texture != null ? m_Texture : base.mainTexture; } }
    }
}
