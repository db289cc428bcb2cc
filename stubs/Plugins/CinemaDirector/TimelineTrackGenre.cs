// Stands in for CinemaDirector's TimelineTrackGenre, the kinds of track a group holds.
namespace CinemaDirector
{
    public enum TimelineTrackGenre
    {
        GlobalTrack,
        ActorTrack,
        MultiActorTrack
    }
}
