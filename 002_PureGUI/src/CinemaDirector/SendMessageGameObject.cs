/*
 * Calls a named method on every script of the actor's GameObject through Unity's SendMessage when
 * the event fires.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Game Object", "Send Message", CutsceneItemGenre.ActorItem)]
    public class SendMessageGameObject : CinemaActorEvent
    {
        public object Parameter = null;
        public string MethodName = string.Empty;
        /// <summary>
        /// Defaults to DontRequireReceiver, so a MethodName that no script defines is ignored
        /// instead of logging an error.
        /// </summary>
        public SendMessageOptions SendMessageOptions = SendMessageOptions.DontRequireReceiver;    
        
        public override void Trigger (GameObject actor)
		{
            if (actor != null)
            {
                actor.SendMessage(MethodName, Parameter, SendMessageOptions);
            }
		}
    }
}
