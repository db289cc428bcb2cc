/*
 * Spins an actor about an axis at a steady rate while the action runs. Trigger and End do nothing.
 * Each time update turns the actor by speed times the elapsed step, and CacheState records
 * rotations for reverting.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Rotate Action", CutsceneItemGenre.ActorItem)]
public class RotateAction : CinemaActorAction, IRevertable
{
    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }

	public Vector3 axis;
	public float speed;
	
	public RotateAction() { }
	
	public override void Trigger(GameObject Actor)
	{

	}
	

	public override void UpdateTime(GameObject Actor, float time, float deltaTime)
	{
		if(Actor != null)
		{
			// Transform.Rotate with an axis and an angle works in the actor's local space and
			// takes degrees, so speed is in degrees per second: at speed 90 and a 0.5-second step
			// the actor turns 45 degrees.
			Actor.transform.Rotate(axis, speed * deltaTime);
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
