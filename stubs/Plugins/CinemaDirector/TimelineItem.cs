// Stands in for CinemaDirector's TimelineItem, the base of every item on a track: it fires at firetime.
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
    public abstract class TimelineItem : MonoBehaviour
    {
        public float firetime;

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// The actors of the track group that holds this item.
        /// </summary>
        public IEnumerable<Transform> GetActors()
        {
            TrackGroup group = GetComponentInParent<TrackGroup>();
            return group != null ? group.GetActors() : new Transform[0];
        }

        public GameObject FindActor(string name)
        {
            return GameObject.Find(name);
        }

        /// <summary>
        /// Plays the part of this item that falls in the running time from previousTime to time.
        /// </summary>
        internal abstract void Advance(float previousTime, float time, float deltaTime);

        internal bool FiresBetween(float previousTime, float time)
        {
            return previousTime <= firetime && firetime < time;
        }
    }
}
