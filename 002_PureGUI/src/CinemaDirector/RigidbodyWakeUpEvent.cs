/*
 * Wakes the actor's Rigidbody when the event fires and puts it back to sleep on Reverse, the
 * inverse of the sleep event.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Cutscene event for waking up a Rigidbody.
    /// </summary>
    [CutsceneItem("Physics", "Wake Up", CutsceneItemGenre.ActorItem)]
    public class RigidbodyWakeUpEvent : CinemaActorEvent
    {
        public override void Trigger(GameObject actor)
        {
            // The actor is not checked for null here or in Reverse, so callers must pass a real
            // GameObject.
            Rigidbody rigidBody = actor.GetComponent<Rigidbody>();
            if (rigidBody != null)
            {
                rigidBody.WakeUp();
            }
        }

        public override void Reverse(GameObject actor)
        {
            Rigidbody rigidBody = actor.GetComponent<Rigidbody>();
            if (rigidBody != null)
            {
                rigidBody.Sleep();
            }
        }
    }
}
