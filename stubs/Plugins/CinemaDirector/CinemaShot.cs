// Stands in for CinemaDirector's CinemaShot, a camera cut; the renderer stand-in draws nothing, so it only holds its camera.
using UnityEngine;

namespace CinemaDirector
{
    public class CinemaShot : TimelineItem
    {
        public Camera shotCamera;

        internal override void Advance(float previousTime, float time, float deltaTime)
        {
        }
    }
}
