// Stands in for CinemaDirector's TimelineTrack, which holds items as its children.
using UnityEngine;

namespace CinemaDirector
{
    public class TimelineTrack : MonoBehaviour
    {
        public TimelineItem[] GetTimelineItems()
        {
            return GetComponentsInChildren<TimelineItem>();
        }
    }
}
