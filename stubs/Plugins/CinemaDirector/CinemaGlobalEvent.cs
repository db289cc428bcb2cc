// Stands in for CinemaDirector's CinemaGlobalEvent: fires once for the whole cutscene.
namespace CinemaDirector
{
    public abstract class CinemaGlobalEvent : TimelineItem
    {
        public abstract void Trigger();

        internal override void Advance(float previousTime, float time, float deltaTime)
        {
            if (FiresBetween(previousTime, time))
                Trigger();
        }
    }
}
