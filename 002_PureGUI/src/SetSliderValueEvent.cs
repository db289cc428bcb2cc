/*
 * Sets the actor's UI Slider to a fixed value when the event fires. It skips a null actor or one
 * without a Slider.
 */
using UnityEngine;
using UnityEngine.UI;
using CinemaDirector;

[CutsceneItem("Slider", "Set Value", CutsceneItemGenre.ActorItem)]
public class SetSliderValueEvent : CinemaActorEvent
{
    public float value;
    
    public override void Trigger (GameObject actor)
    {
        if (actor != null)        
        	{
        	    Slider slider = actor.GetComponent<Slider>();
        	    if (slider != null)
        	    {
        	        slider.value = value;
           	 }
        	}
    }
    
    /// <summary>
    /// Empty, so rewinding keeps the new value.
    /// </summary>
    public override void Reverse(GameObject actor)
    {
    }
}
