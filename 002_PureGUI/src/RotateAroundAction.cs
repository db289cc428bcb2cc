/*
 * Orbits an actor around a named target's world position while the action runs. Trigger resolves
 * the target through FindActor. Each time update then rotates the actor around the target's
 * position by speed times the step, which moves and turns it together. Updates are skipped while
 * either side is null, and CacheState stores both position and rotation.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Rotate Around", CutsceneItemGenre.ActorItem)]
public class RotateAroundAction : CinemaActorAction, IRevertable
{
	public string target;
	public Vector3 axis;
	public float speed;
	
    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }
	
	public GameObject go;
	
	public RotateAroundAction() { }
	public override void Initialize()
	{
		base.Initialize();
	}
	public override void Trigger(GameObject Actor)
	{
		go = FindActor(target);
	}
	

	public override void UpdateTime(GameObject Actor, float time, float deltaTime)
	{
		if((Actor != null)&&(go != null))
		{
			// The target's position is read on every update, so the centre of the orbit follows a
			// moving target; at speed 30 and a 0.1-second step the actor sweeps 3 degrees.
			Actor.transform.RotateAround(go.transform.position, axis, speed * deltaTime);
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
