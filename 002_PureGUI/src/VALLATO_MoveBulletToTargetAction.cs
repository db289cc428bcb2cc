/*
 * Flies the actor, treated as a bullet, from where it stands at Trigger to a target actor found by
 * name, and turns it to face the target on the way. Initialize resolves the target once. Trigger
 * records the bullet and its start position and decides whether movement is enabled. UpdateTime
 * eases the position between the start and the target's current position, and End snaps the bullet
 * onto the target. CacheState saves position and rotation so both can be reverted.
 */
using UnityEngine;
using System.Collections.Generic;
using CinemaDirector;
using CinemaDirector.Helpers;

[CutsceneItem("Transform", "VALLATO_MoveBulletToTargetAction", CutsceneItemGenre.ActorItem)]
public class VALLATO_MoveBulletToTargetAction : CinemaActorAction, IRevertable
{
	/// <summary>
	/// Name looked up with FindActor in Initialize. If no actor matches, movement stays disabled.
	/// </summary>
	public string target;
	public EasingType easingType = EasingType.Linear;
    [SerializeField]
    private RevertMode editorRevertMode;
    [SerializeField]
    private RevertMode runtimeRevertMode;

    /// <summary>
    /// Vars
    /// </summary>
	private Transform m_targetTransform;	
	private Transform m_bulletTransform;	
	private Vector3 m_bulletStartPosition;	
	/// <summary>
	/// True only when both the target and the bullet are known. It guards UpdateTime from using
	/// null transforms.
	/// </summary>
	private bool _enabled;	
		
	public override void Initialize()
	{
		base.Initialize();
		GameObject targetBomb = FindActor(target);
		if (targetBomb != null && targetBomb != null)			
			{
				m_targetTransform	= targetBomb.GetComponent<Transform>();
				
			}
	}
	
	public override void Trigger(GameObject in_actor)
	{	
		if( in_actor != null )
		{
			m_bulletTransform = in_actor.transform;
	     	m_bulletStartPosition = m_bulletTransform.position;		
		}
		
		_enabled = m_targetTransform != null && in_actor != null;
		
		// Runs one update at time zero so the bullet is placed and aimed right away.
		UpdateTime( in_actor, 0.0f, 0.0f);		
	}
	
	
	public override void UpdateTime(GameObject in_actor, float time, float deltaTime)
	{
		if( _enabled == true )
		{
			// Raw progress before easing. With duration 4 and time 1 it is 0.25; the eased result
			// is then clamped to 0..1.
			float weight = time / duration;
			weight	= Mathf.Clamp01 ( (float)Easing.EaseInOut(weight, easingType) );

			// Read on every update, so a moving target is followed.
			Vector3	targetPosition	=	m_targetTransform.position;			
			Vector3	newPosition		=   Vector3.Lerp( m_bulletStartPosition, targetPosition, weight);			
			
			m_bulletTransform.position = newPosition;
			
			// Aims the bullet's forward axis along the remaining path to the target.
			Vector3		dirFromTheTarget = targetPosition - newPosition;
			Quaternion	rotation = Quaternion.FromToRotation( Vector3.forward, dirFromTheTarget);
			m_bulletTransform.rotation = rotation;
		}
	}
	
	public override void End(GameObject in_actor)
	{
		// Snaps to the target's position even if the last UpdateTime stopped short of weight 1.
		// Rotation is left as it was.
		if (m_bulletTransform != null && m_targetTransform != null)
		{
			m_bulletTransform.position	= m_targetTransform.position;		
		}
	}


    public RevertInfo[] CacheState()
    {
        List<Transform> actors = new List<Transform>(GetActors());
        List<RevertInfo> infos = new List<RevertInfo>();

        foreach (Transform actor in actors)
        {
            if (actor != null)
            {
                // Caches world position and rotation for each actor, the two properties this
                // action changes.
                infos.Add(new RevertInfo(this, actor, "position", actor.position));
                infos.Add(new RevertInfo(this, actor, "rotation", actor.rotation));
            }
        }

        return infos.ToArray();
    }


    public RevertMode EditorRevertMode
    {
        get { return this.editorRevertMode; }
        set { this.editorRevertMode = value; }
    }

    public RevertMode RuntimeRevertMode
    {
        get { return this.runtimeRevertMode; }
        set { this.runtimeRevertMode = value; }
    }

}
