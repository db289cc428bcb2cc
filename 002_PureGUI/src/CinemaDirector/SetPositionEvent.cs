/*
 * Places the actor at a fixed position at the event's moment on the timeline, and CacheState
 * records each actor's world position so the change can be reverted. Trigger writes the stored
 * vector into the actor's local position, so the result is relative to the actor's parent when it
 * has one.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector.Helpers;

namespace CinemaDirector
{
    [CutsceneItem("Transform", "Set Position", CutsceneItemGenre.ActorItem)]
    public class SetPositionEvent : CinemaActorEvent, IRevertable
    {
        public Vector3 Position;

        [SerializeField]
        private RevertMode editorRevertMode;
        public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
        [SerializeField]
        private RevertMode runtimeRevertMode;
        public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }

        public override void Trigger(GameObject actor)
        {
            if (actor != null)
            {
            	actor.transform.localPosition = Position;
            }
        }
        public RevertInfo[] CacheState()
        {
            List<Transform> actors = new List<Transform>(this.GetActors());
            List<RevertInfo> revertInfo = new List<RevertInfo>();
            foreach (Transform t in actors)
            {
                if (t != null)
                {
                    // Null transforms in the actor list are skipped, so the returned array can be
                    // shorter than the actor list, or empty.
                    revertInfo.Add(new RevertInfo(this, t, "position", t.position));
                }
            }
            return revertInfo.ToArray();
        }
    }
}
