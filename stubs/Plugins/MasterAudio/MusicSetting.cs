// Stands in for Dark Tonic's MusicSetting, a song of a MasterAudio playlist.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MusicSetting
    {
        public string songName;
        public AudioClip clip;
    }
}
