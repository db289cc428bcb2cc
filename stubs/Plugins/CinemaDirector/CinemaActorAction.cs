// Stands in for CinemaDirector's CinemaActorAction: runs over duration seconds from firetime for each actor of its group.
using UnityEngine;

namespace CinemaDirector
{
    public abstract class CinemaActorAction : TimelineItem
    {
        public float duration;

        public float Duration
        {
            get { return duration; }
        }

        public abstract void Trigger(GameObject actor);

        public abstract void UpdateTime(GameObject actor, float time, float deltaTime);

        public abstract void End(GameObject actor);

        internal override void Advance(float previousTime, float time, float deltaTime)
        {
            float endTime = firetime + duration;
            if (time <= firetime || previousTime > endTime)
                return;
            foreach (Transform actor in GetActors())
            {
                if (actor == null)
                    continue;
                if (FiresBetween(previousTime, time))
                    Trigger(actor.gameObject);
                UpdateTime(actor.gameObject, Mathf.Min(time, endTime) - firetime, deltaTime);
                if (endTime <= time)
                    End(actor.gameObject);
            }
        }
    }
}
