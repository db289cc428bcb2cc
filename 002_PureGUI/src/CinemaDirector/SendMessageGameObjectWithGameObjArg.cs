/*
 * Works like the plain send-message event, except that the single argument passed to the named
 * method is a GameObject reference set in the inspector.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Game Object", "Send Message with GameObj arg", CutsceneItemGenre.ActorItem)]
    public class SendMessageGameObjectWithGameObjArg : CinemaActorEvent
    {
        /// <summary>
        /// Passed as the method's argument even when it is left null.
        /// </summary>
        public GameObject ArgGameObj = null;
        public string MethodName = string.Empty;
        public SendMessageOptions SendMessageOptions = SendMessageOptions.DontRequireReceiver;    
        
        public override void Trigger (GameObject actor)
		{
            if (actor != null)
            {
                actor.SendMessage(MethodName, ArgGameObj, SendMessageOptions);
            }
		}
    }
}
