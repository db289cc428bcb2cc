/*
 * Attaches an actor to a named parent at the event's time and snaps it onto the parent's origin.
 * Trigger resolves the parent through FindActor on each firing and changes nothing when either the
 * actor or the parent is missing. CacheState records each actor's current parent for reverting.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Set Parent", CutsceneItemGenre.ActorItem)]
public class SetParent : CinemaActorEvent, IRevertable
{
	public string parent;
		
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
	public override void Trigger(GameObject actor)
	{
		go = FindActor(parent);
		
		if((actor != null) && (go != null))
		{
			actor.transform.SetParent(go.transform);
			// SetParent keeps the world pose by default, so local position and rotation are reset
			// afterward to place the actor exactly at the parent's pivot and orientation.
			actor.transform.localPosition = Vector3.zero;
			actor.transform.localRotation = Quaternion.identity;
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
                revertInfo.Add(new RevertInfo(this, t, "parent", t.parent));
            }
        }
        return revertInfo.ToArray();
    }
}
