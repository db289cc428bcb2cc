// Stands in for CinemaDirector's Cutscene: plays the items of its track groups at their times on the frame loop.
using System.Collections;
using UnityEngine;

namespace CinemaDirector
{
    public class Cutscene : MonoBehaviour
    {
        public enum CutsceneState
        {
            Inactive,
            Playing,
            Paused
        }

        public float duration = 30f;
        public bool unscaledDeltaTime;
        [SerializeField]
        private bool canOptimize = true;

        private TrackGroup[] trackGroupCache;
        private CutsceneState state = CutsceneState.Inactive;
        private float runningTime;

        public CutsceneState State
        {
            get { return state; }
        }

        public bool CanOptimize
        {
            get { return canOptimize; }
        }

        public TrackGroup[] TrackGroups
        {
            get { return trackGroupCache ?? GetComponentsInChildren<TrackGroup>(); }
        }

        public IEnumerator CacheGroups()
        {
            trackGroupCache = GetComponentsInChildren<TrackGroup>();
            yield break;
        }

        /// <summary>
        /// Starts from the beginning when inactive, with every item initialized; resumes when paused.
        /// </summary>
        public void Play()
        {
            if (state == CutsceneState.Inactive)
            {
                runningTime = 0f;
                foreach (TrackGroup group in TrackGroups)
                    foreach (TimelineTrack track in group.GetTracks())
                        foreach (TimelineItem item in track.GetTimelineItems())
                            item.Initialize();
            }
            state = CutsceneState.Playing;
        }

        public void Pause()
        {
            if (state == CutsceneState.Playing)
                state = CutsceneState.Paused;
        }

        /// <summary>
        /// Jumps to the end: the items not yet reached run at once, and the cutscene stops.
        /// </summary>
        public void Skip()
        {
            if (state == CutsceneState.Inactive)
                return;
            Advance(duration - runningTime);
        }

        private void Update()
        {
            if (state != CutsceneState.Playing)
                return;
            Advance(unscaledDeltaTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        private void Advance(float deltaTime)
        {
            float previousTime = runningTime;
            runningTime += deltaTime;
            foreach (TrackGroup group in TrackGroups)
                foreach (TimelineTrack track in group.GetTracks())
                    foreach (TimelineItem item in track.GetTimelineItems())
                        item.Advance(previousTime, runningTime, deltaTime);
            if (runningTime >= duration)
                state = CutsceneState.Inactive;
        }
    }
}
