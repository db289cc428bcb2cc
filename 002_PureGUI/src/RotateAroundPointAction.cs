/*
 * Orbits an actor around a fixed world point, about a world-space axis, while the action runs,
 * turning it by speed times each update step. Trigger and End do nothing, and a null actor is
 * skipped. CacheState records both position and rotation because RotateAround changes both.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Rotate Around Point", CutsceneItemGenre.ActorItem)]
public class RotateAroundPointAction : CinemaActorAction, IRevertable
{
	public Vector3 point;
	public Vector3 axis;
	public float speed;
	
    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }
	
	public RotateAroundPointAction() { }

	
	public override void Trigger(GameObject Actor)
	{

	}
	

	public override void UpdateTime(GameObject Actor, float time, float deltaTime)
	{
		if(Actor != null)
		{
			// The angle is in degrees, so speed is in degrees per second: at speed 45, updates
			// covering 2 seconds carry the actor through a 90-degree arc around point.
			Actor.transform.RotateAround(point, axis, speed * deltaTime);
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
	
	public override void End(GameObject Actor){}
}
