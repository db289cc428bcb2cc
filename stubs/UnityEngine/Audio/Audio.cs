// Stands in for the Unity engine: AudioClip and AudioSource; they keep the clip, volume and playing state and play no sound.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public float time { get; set; }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }

        public void Play() { isPlaying = true; }

        public void Stop() { isPlaying = false; }
    }
}
