// Stands in for the Unity engine: the UI ContentSizeFitter; it resizes nothing here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour { }
}
