/*
 * Starts either the attack or the unhide effect on the actor's BombEffectsControllerBase when the
 * event fires. An inspector-set mode picks which one.
 */
using UnityEngine;
using CinemaDirector;

[CutsceneItem("VallaTo", "PlayTrapAttackOrUnhideAnimation", CutsceneItemGenre.ActorItem)]
public class PlayTrapAttackOrUnhideAnimation : CinemaActorEvent 
{
	public BombEffectsControllerBase.PLAY_ANIMATOR_ENUM mode;
	
	public override void Trigger (GameObject Actor)
	{
		if (Actor != null)
		{
			BombEffectsControllerBase bombEffcCtrl = Actor.GetComponent<BombEffectsControllerBase>();
			
			if ( bombEffcCtrl != null )
			{
				// A mode outside these two cases does nothing, and so does an actor without the
				// controller.
				switch ( mode )
				{
					case BombEffectsControllerBase.PLAY_ANIMATOR_ENUM.PLAY_ATTACK:
						bombEffcCtrl.OnEnterActivationStateImpl();
					break;
					
					case BombEffectsControllerBase.PLAY_ANIMATOR_ENUM.PLAY_UNHIDE:
						bombEffcCtrl.StartUnhideImp();
					break;
				}
			}
		}
	}
}
