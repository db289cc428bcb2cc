/*
 * Starts the perk on the actor's PerkStimpackViewController with a configured time when the event
 * fires. Reverse is empty, so rewinding does not stop the perk.
 */
using UnityEngine;
using CinemaDirector;

[CutsceneItem("PerkStimpackViewController", "Start StimpackPerk", CutsceneItemGenre.ActorItem)]
public class StartStimpackEvent : CinemaActorEvent 
{    
    /// <summary>
    /// Passed unchanged to StartPerk.
    /// </summary>
    public float time;
	
	public override void Trigger (GameObject actor)
	{
		if (actor != null)
		{
            PerkStimpackViewController sp = actor.GetComponent<PerkStimpackViewController>();
            if (sp != null)
            {
                sp.StartPerk(time);
            }
		}
	}
	
	public override void Reverse(GameObject actor)
	{
    }
}
