/*
 * Global cutscene event that ends the cutscene through App, doing nothing until App has been
 * created.
 */
using CinemaDirector;

[CutsceneItem("Cutscene events", "EndCutsceneEvent", CutsceneItemGenre.GlobalItem)]
public class EndCutsceneEvent : CinemaGlobalEvent
	{
		public EndCutsceneEvent()
		{
		}

		public override void Trigger()
		{
			if(!App.isInstantinated) return;
			App.get.EndCutscene();
		}
	}
