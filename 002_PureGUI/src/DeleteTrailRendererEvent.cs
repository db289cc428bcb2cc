/*
 * Removes the actor's TrailRenderer component when the event fires, while the GameObject itself
 * stays in the scene.
 */
using System;
using UnityEngine;
using CinemaDirector;

[CutsceneItem("Renderers", "Remove TrailRenderer", CutsceneItemGenre.ActorItem)]
public class DeleteTrailRendererEvent : CinemaActorEvent
{

    public DeleteTrailRendererEvent()
    {
    }

    public override void Trigger(GameObject Actor)
    {
        if (Actor != null)
        {
            TrailRenderer trail = Actor.GetComponent<TrailRenderer>();
            // Unity destroys the component at the end of the current frame, not immediately.
            UnityEngine.Object.Destroy(trail);
        }
    }


}
