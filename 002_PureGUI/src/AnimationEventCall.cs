/*
 * Forwards an animation event's message name to ObjectToSendCallMessage, ignoring objects with no
 * matching receiver method.
 */
using UnityEngine;

public class AnimationEventCall : MonoBehaviour {

	public GameObject ObjectToSendCallMessage;
	
	public void SendCallMessage(string in_messageName)
	{
        ObjectToSendCallMessage.SendMessage(in_messageName, SendMessageOptions.DontRequireReceiver);
	}
}
