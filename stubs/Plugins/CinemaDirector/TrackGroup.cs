// Stands in for CinemaDirector's TrackGroup, which holds tracks as its children; actor groups name their actors.
using UnityEngine;

namespace CinemaDirector
{
    public abstract class TrackGroup : MonoBehaviour
    {
        public TimelineTrack[] GetTracks()
        {
            return GetComponentsInChildren<TimelineTrack>();
        }

        public virtual Transform[] GetActors()
        {
            return new Transform[0];
        }
    }
}
