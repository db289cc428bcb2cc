/*
 * Pins an actor to a named target's world position plus an offset for the whole span of the
 * action. Trigger resolves the target and sets inited only when both the actor and the target
 * exist. UpdateTime then rewrites the position on each time update, so the actor follows the
 * target as it moves. End leaves the actor where the last update put it, and CacheState records
 * positions for reverting.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Relative Translate Action", CutsceneItemGenre.ActorItem)]
public class RelativeTranslateAction : CinemaActorAction, IRevertable
{
	public string target;
	
	public Vector3 offset;

    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }
	
	public GameObject go;
	
	private bool inited;
	
	public RelativeTranslateAction() { }
	

	
	public override void Trigger(GameObject Actor)
	{
		go = FindActor(target);
		inited = (Actor != null) && (go != null);
	}
	

	public override void UpdateTime(GameObject Actor, float time, float deltaTime)
	{
		if (inited)
		{
			Actor.transform.position = go.transform.position + offset;
		}
	}

	
	public override void End(GameObject Actor)
	{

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
