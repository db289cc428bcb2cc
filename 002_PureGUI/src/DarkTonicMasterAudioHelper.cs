using UnityEngine;

namespace DarkTonic.MasterAudio
{
	/// <summary>
	/// The name under which some callers reach MasterAudioHelper; hands on to it.
	/// </summary>
	public static class MasterAudioHelper
	{
		public static void Play3DSound(string in_soundName, Transform in_transform)
		{
			global::MasterAudioHelper.Play3DSound(in_soundName, in_transform);
		}
	}
}
