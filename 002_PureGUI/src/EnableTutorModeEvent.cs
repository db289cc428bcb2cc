/*
 * Cutscene actor event that puts the actor's GameCamera into tutor mode, doing nothing for a null
 * actor or one without GameCamera.
 */
using UnityEngine;
using CinemaDirector;

	[CutsceneItem("Tutor events", "EnableTutorMode", CutsceneItemGenre.ActorItem)]
	public class EnableTutorModeEvent : CinemaActorEvent
	{
		public EnableTutorModeEvent()
		{
		}

		public override void Trigger(GameObject Actor)
		{
			if (Actor != null) 
			{
				var gameCamera = Actor.GetComponent<GameCamera>();
				if(!gameCamera) return;
				gameCamera.EnableTutorMode();
			}
		}
	}
