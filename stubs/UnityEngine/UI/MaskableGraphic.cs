// Stands in for the Unity engine: MaskableGraphic, a Graphic that a Mask may clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;

        public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
    }
}
