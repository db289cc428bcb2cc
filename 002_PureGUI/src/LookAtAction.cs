/*
 * Keeps an actor turned toward a named target for the whole span of the action. Initialize
 * resolves the target from target through FindActor, and Trigger repeats the lookup only if that
 * gave nothing. UpdateTime then calls LookAt on each time update, so the actor keeps tracking the
 * target as it moves. CacheState stores each actor's rotation for reverting.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Look At Action", CutsceneItemGenre.ActorItem)]
public class LookAtAction : CinemaActorAction, IRevertable
{
	public string target;
	
    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }
	
	public GameObject go;
	public LookAtAction() { }
	
	public override void Trigger(GameObject Actor)
	{
			
		if(go == null)
		{
			go = FindActor(target);
		}	
	}
	

	public override void UpdateTime(GameObject Actor, float time, float deltaTime)
	{
		// Nothing happens on an update while either the actor or the resolved target is missing.
		if ((Actor != null)&&(go != null))
			Actor.transform.LookAt(go.transform);
			
	}
	
	public override void Initialize()
	{
		base.Initialize();
		go = FindActor(target);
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
                revertInfo.Add(new RevertInfo(this, t, "rotation", t.rotation));
            }
        }
        return revertInfo.ToArray();
    }
}
