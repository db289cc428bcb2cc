/*
 * Places an actor at a named target's world position plus a fixed offset at the event's time.
 * Trigger resolves the target through FindActor on each firing and changes nothing when either the
 * actor or the target is missing. CacheState records each actor's world position for reverting.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Relative Position", CutsceneItemGenre.ActorItem)]
public class RelativePosition : CinemaActorEvent, IRevertable
{
	public string target;
	
	public Vector3 offset;

    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }
	
	public	GameObject go;
	
	public override void Initialize()
	{
		base.Initialize();
	}
	public override void Trigger(GameObject actor)
	{
		go = FindActor(target);
		
		if((actor != null) && (go != null))
		{
			// The offset is added along world axes, not the target's local axes: a target at
			// (2,0,5) with offset (0,1,-3) puts the actor at (2,1,2).
			actor.transform.position = go.transform.position + offset;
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
                revertInfo.Add(new RevertInfo(this, t, "position", t.position));
            }
        }
        return revertInfo.ToArray();
    }
}
