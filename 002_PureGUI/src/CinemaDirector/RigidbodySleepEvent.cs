/*
 * Puts the actor's Rigidbody to sleep when the event fires and wakes it again when the cutscene
 * plays back past it. Trigger and Reverse are therefore mirror images.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Cutscene event for putting a Rigidbody to sleep.
    /// </summary>
    [CutsceneItem("Physics", "Sleep", CutsceneItemGenre.ActorItem)]
    public class RigidbodySleepEvent : CinemaActorEvent
    {
        public override void Trigger(GameObject actor)
        {
            if (actor != null)
            {
                Rigidbody rigidBody = actor.GetComponent<Rigidbody>();
                if (rigidBody != null)
                {
                    rigidBody.Sleep();
                }
            }
        }

        /// <summary>
        /// Undoes Trigger by waking the body. Like Trigger, it skips a null actor or a missing
        /// Rigidbody.
        /// </summary>
        public override void Reverse(GameObject actor)
        {
            if (actor != null)
            {
                Rigidbody rigidBody = actor.GetComponent<Rigidbody>();
                if (rigidBody != null)
                {
                    rigidBody.WakeUp();
                }
            }
        }
    }
}
