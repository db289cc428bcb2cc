/*
 * Sets an actor's world rotation to a fixed value at the event's time, converting the stored Euler
 * angles in degrees with Quaternion.Euler. CacheState records each non-null actor's rotation for
 * reverting.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "Set Rotation", CutsceneItemGenre.ActorItem)]
public class SetRotationEvent : CinemaActorEvent, IRevertable
{
	public Vector3 rotation;

    [SerializeField]
    private RevertMode editorRevertMode;
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    [SerializeField]
    private RevertMode runtimeRevertMode;
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }

	public override void Trigger(GameObject Actor)
	{

		if(Actor != null)
		{
			// World rotation is assigned, so the result ignores any parent's orientation; a value
			// of (0,90,0) points the actor's forward axis along world +X.
			Actor.transform.rotation = Quaternion.Euler(rotation);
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
