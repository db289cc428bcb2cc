// Stands in for CinemaDirector's ShotTrack, the track of camera shots in a director group.
namespace CinemaDirector
{
    public class ShotTrack : TimelineTrack
    {
    }
}
