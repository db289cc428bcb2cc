/*
 * Turns an actor over the action's duration, from its rotation at the start of the action to a
 * fixed Euler rotation. Trigger captures the start rotation in from and converts toRotation into
 * to. UpdateTime then blends between them by eased progress. End does nothing, and CacheState
 * records rotations for reverting.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Rotate To Action", CutsceneItemGenre.ActorItem)]
public class RotateToAction : CinemaActorAction, IRevertable
{
    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }

	public Vector3 axis;
	public Vector3 toRotation;
	
	private Quaternion from, to;
	
	public EasingType easingType = EasingType.Linear;
	
	public RotateToAction() { }

	public override void Trigger(GameObject Actor)
	{
		if(Actor != null)
		{
			from = Actor.transform.rotation;
		}
		to = Quaternion.Euler(toRotation);
	}
	

	public override void UpdateTime(GameObject Actor, float time, float deltaTime)
	{
		if(Actor != null)
		{
			// Progress is time over Duration passed through the easing curve: for a 2-second
			// action at time 0.5 the raw value is 0.25. Quaternion.Lerp clamps its factor to 0 to
			// 1.
			Actor.transform.rotation = Quaternion.Lerp(from, to, Easing.EaseInOut(time / Duration, easingType));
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
                revertInfo.Add(new RevertInfo(this, t, "rotation", t.rotation));
            }
        }
        return revertInfo.ToArray();
    }
}
