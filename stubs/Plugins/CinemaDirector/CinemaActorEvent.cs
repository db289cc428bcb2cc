// Stands in for CinemaDirector's CinemaActorEvent: fires once for each actor of its group.
using UnityEngine;

namespace CinemaDirector
{
    public abstract class CinemaActorEvent : TimelineItem
    {
        public abstract void Trigger(GameObject actor);

        public virtual void Reverse(GameObject actor)
        {
        }

        internal override void Advance(float previousTime, float time, float deltaTime)
        {
            if (!FiresBetween(previousTime, time))
                return;
            foreach (Transform actor in GetActors())
            {
                if (actor != null)
                    Trigger(actor.gameObject);
            }
        }
    }
}
