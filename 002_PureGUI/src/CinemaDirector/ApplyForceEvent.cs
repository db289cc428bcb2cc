/*
 * Pushes the actor once with a fixed force when the event fires. It does nothing if the actor is
 * null or has no Rigidbody.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Cutscene event for applying a force to a rigidbody.
    /// </summary>
    [CutsceneItem("Physics", "Apply Force", CutsceneItemGenre.ActorItem)]
    public class ApplyForceEvent : CinemaActorEvent
    {
        public Vector3 Force = Vector3.forward;
        /// <summary>
        /// Defaults to Impulse, so the force is one instant push scaled by the body's mass.
        /// </summary>
        public ForceMode ForceMode = ForceMode.Impulse;
        
        public override void Trigger (GameObject actor)
        {
            if (actor != null)
            {
                Rigidbody rigidBody = actor.GetComponent<Rigidbody>();
                if (rigidBody != null)
                {
                    rigidBody.AddForce(Force, ForceMode);
                }
            }
        }
    }
}
