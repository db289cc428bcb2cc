/*
 * Hands a trap mode chosen in the inspector to the actor's TrapWithUnitsViewController when the
 * event fires. Actors without that component are skipped.
 */
using UnityEngine;
using CinemaDirector;

[CutsceneItem("TrapWithUnitsViewController", "Set Trap Mode", CutsceneItemGenre.ActorItem)]
public class SetTrapMode : CinemaActorEvent 
{
    public TrapWithUnitsViewController.TRAP_MODE_ENUM mode;
	
	public override void Trigger (GameObject Actor)
	{
		if (Actor != null)
		{
            TrapWithUnitsViewController trapWithUnits = Actor.GetComponent<TrapWithUnitsViewController>();
            
            if ( trapWithUnits != null )
            {
                // This event only forwards the mode; the controller decides what it changes.
                trapWithUnits.SetTrapMode(mode);
            }
		}
	}
}
