/*
 * Moves and turns an actor across the action's duration, from where it stood when the action began
 * to a named target's position and rotation. Initialize resolves the target through FindActor.
 * Trigger snapshots the actor's start pose and sets _enabled only when both the actor and the
 * target exist. UpdateTime blends from the start pose to the target by eased progress, and End
 * snaps the actor exactly onto the target. Because the target's pose is read on each update, a
 * moving target is followed.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Move To Target", CutsceneItemGenre.ActorItem)]
public class MoveToTargetAction : CinemaActorAction, IRevertable
{
	public string target;
	
    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }
	public GameObject go;
	
	private Vector3 actorStartPosition;
	private Quaternion actorStartRotation;
	
	private bool _enabled = false;
	
	public EasingType easingType = EasingType.Linear;
	
	public MoveToTargetAction() { }
	
	public override void Initialize()
	{
		base.Initialize();
		go = FindActor(target);
	}
	
	public override void Trigger(GameObject Actor)
	{
		if(Actor != null)
		{
			actorStartPosition = Actor.transform.position;
			actorStartRotation = Actor.transform.rotation;
		}
		
		_enabled = (go != null) && (Actor != null);
	}
	

	public override void UpdateTime(GameObject Actor, float time, float deltaTime)
	{
		if(_enabled)
		{
			// Progress is elapsed time over duration: for a 4-second action at time 1, lerp is
			// 0.25 before easing. The clamp keeps the eased value within 0 to 1.
			float lerp = time / duration;
			
			lerp = Mathf.Clamp01(Easing.EaseInOut(lerp, easingType));
		
			Actor.transform.position = Vector3.Lerp(actorStartPosition, go.transform.position, lerp);
			Actor.transform.rotation = Quaternion.Lerp(actorStartRotation, go.transform.rotation, lerp);			
		}
	}
	
	public override void End(GameObject Actor)
	{
		if ((Actor != null) && (go != null))
		{
			Actor.transform.position = go.transform.position;	
			Actor.transform.rotation = go.transform.rotation;	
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
                revertInfo.Add(new RevertInfo(this, t, "rotation", t.rotation));
            }
        }
        return revertInfo.ToArray();
    }
}
