/*
 * Plays the named 3D sound at the object's position each time it is enabled.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour
{
	public string SoundName;
	
	void OnEnable()
	{
		Vector3 position = transform.position;
		MasterAudioHelper.Play3DSound( SoundName, position );
	}
}
