// Stands in for Dark Tonic's SoundGroupVariation (sound that can't be had here): plays nothing, so stops nothing.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation : MonoBehaviour
    {
        public void Stop(bool stopEndDetection = false)
        {
        }
    }
}
