using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Cutscene event making a NavMeshAgent move to its target.
    /// </summary>
    [CutsceneItem("Navigation", "Set Destination", CutsceneItemGenre.ActorItem)]
    public class SetDestinationEvent : CinemaActorEvent
    {
        public Vector3 target;
        
        /// <summary>
        /// target is a world position; SetDestination only starts pathing, so the agent keeps
        /// moving after this event.
        /// </summary>
        public override void Trigger(GameObject actor)
        {
            NavMeshAgent navMesh = actor.GetComponent<NavMeshAgent>();
            if (navMesh != null)
            {
                navMesh.SetDestination(target);
            }
        }
    }
}
