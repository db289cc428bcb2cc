/*
 * Unparents every child of the actor's transform when the event fires, which leaves them at the
 * scene root.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Cutscene event for detaching children.
    /// </summary>
    [CutsceneItem("Transform", "Detach Children", CutsceneItemGenre.ActorItem)]
    public class DetachChildrenEvent : CinemaActorEvent
    {
        
        public override void Trigger (GameObject actor)
        {
            if (actor != null)
            {
                actor.transform.DetachChildren();
            }
        }
        
        /// <summary>
        /// Empty, so rewinding does not reattach the detached children.
        /// </summary>
        public override void Reverse(GameObject actor)
        {
        }
    }
}
