using UnityEngine;

namespace CinemaDirector
{
	
	/// <summary>
	///		Cross fades a specified animation in the actor, allowing for adjustments to the target weight.
	/// </summary>
	[CutsceneItem("Animation", "Cross Fade Animation", CutsceneItemGenre.ActorItem)]
	public class CrossFadeAnimationEvent : CinemaActorEvent
	{
		public PlayMode		PlayMode;
		public string		Animation		= string.Empty;
		public float		TargetWeight 	= 1;

		/// <summary>
		/// The second argument to CrossFade is the fade length in seconds, so TargetWeight is used
		/// here as that duration. A missing actor or Animation component is ignored.
		/// </summary>
		public override void Trigger(GameObject actor)
		{
			if (actor!=null)
			{
				Animation anim = actor.GetComponent<Animation>();
				if (!anim)
					return;
				
				anim.CrossFade(Animation, TargetWeight, PlayMode);
			}
		}
		
		public override void Reverse(GameObject actor)
		{
		}
	}
}
