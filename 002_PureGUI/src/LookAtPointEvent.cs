/*
 * Turns an actor once, at the event's time, to face a fixed point, and CacheState records each
 * non-null actor's rotation so the turn can be reverted.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Look At Point", CutsceneItemGenre.ActorItem)]
public class LookAtPointEvent : CinemaActorEvent, IRevertable
{
	public Vector3 point;
	

    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }
	
	public override void Trigger(GameObject Actor)
	{

		if(Actor != null)
		{
			// LookAt with a Vector3 treats point as a world-space position and uses world up for
			// the roll, so only rotation changes, never position.
			Actor.transform.LookAt(point);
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
                revertInfo.Add(new RevertInfo(this, t, "rotation", t.rotation));
            }
        }
        return revertInfo.ToArray();
    }
}
