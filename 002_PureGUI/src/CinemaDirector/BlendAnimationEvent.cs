/*
 * On trigger, blends the named clip on the actor's Animation component toward TargetWeight over
 * FadeLength seconds; a null actor, or one without that component, is left alone.
 */
using UnityEngine;

namespace CinemaDirector
{
	
	/// <summary>
	///		Plays an Animation on the actor.
	/// </summary>
	[CutsceneItem("Animation", "Blend Animation", CutsceneItemGenre.ActorItem)]
	public class BlendAnimationEvent : CinemaActorEvent
	{
		public string		Animation		= string.Empty;
		public float		TargetWeight 	= 1;
		public float		FadeLength		= 0.3f;
		
		public override void Trigger(GameObject actor)
		{
			if (actor!=null)
			{
				Animation anim = actor.GetComponent<Animation>();
				if (!anim)
					return;

				anim.Blend(this.Animation, TargetWeight, FadeLength);
			}
		}
		
		public override void Reverse(GameObject actor)
		{
		}
		
	}
}
