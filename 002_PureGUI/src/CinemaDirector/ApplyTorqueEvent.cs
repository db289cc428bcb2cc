/*
 * Spins the actor once with a fixed torque when the event fires. It skips a null actor or one that
 * has no Rigidbody.
 */
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Cutscene event for applying a torque to a rigidbody.
    /// </summary>
    [CutsceneItem("Physics", "Apply Torque", CutsceneItemGenre.ActorItem)]
    public class ApplyTorqueEvent : CinemaActorEvent
    {
        /// <summary>
        /// The direction of this vector is the world-space spin axis and its length is the
        /// strength. The default turns the body about the world forward axis.
        /// </summary>
        public Vector3 Torque = Vector3.forward;
        public ForceMode ForceMode = ForceMode.Impulse;
        
        public override void Trigger (GameObject actor)
        {
            if (actor != null)
            {
                Rigidbody rigidBody = actor.GetComponent<Rigidbody>();
                if (rigidBody != null)
                {
                    rigidBody.AddTorque(Torque, ForceMode);
                }
            }
        }
    }
}
