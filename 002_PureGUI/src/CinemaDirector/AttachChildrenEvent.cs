/*
 * Reparents each listed object under the actor's transform when the event fires. A null actor or a
 * null list does nothing.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Cutscene event for attaching children.
    /// </summary>
    [CutsceneItem("Transform", "Attach Children", CutsceneItemGenre.ActorItem)]
    public class AttachChildrenEvent : CinemaActorEvent
    {
        public GameObject[] Children;
        
        public override void Trigger (GameObject actor)
        {
            if (actor != null)
            {
                if (Children != null)
                {
                    foreach (GameObject child in Children)
                    {
                    	// Each entry must be assigned, since only the array itself is checked for
                    	// null.
                    	child.transform.parent = actor.transform;
                    }
                }
            }
        }
        
        /// <summary>
        /// Empty, so rewinding leaves the children attached to the actor.
        /// </summary>
        public override void Reverse(GameObject actor)
        {
        }
    }
}
