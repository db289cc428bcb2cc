/*
 * Turns an actor once, at the event's time, to face a named target. Trigger resolves the target
 * through FindActor on every firing instead of reusing an earlier result, so the current match is
 * used. It leaves the actor untouched when either the actor or the target is null. CacheState
 * records each actor's rotation, which is the only thing the event changes.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Look At Event", CutsceneItemGenre.ActorItem)]
public class LookAtEvent : CinemaActorEvent, IRevertable
{
	public string target;
	
    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }
	
	public GameObject go;
	
	public override void Initialize()
	{
		base.Initialize();
	}
	public override void Trigger(GameObject Actor)
	{
		go = FindActor(target);

		if((Actor != null) && (go != null))
		{
			Actor.transform.LookAt(go.transform);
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
