// Stands in for the Unity engine: MaskableGraphic, a Graphic that a Mask may clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic { }
}
