// Stands in for Dark Tonic's PlaylistController (music that can't be had here): keeps the current playlist and clip, plays nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaylistController : MonoBehaviour
    {
        internal static readonly List<PlaylistController> Instances = new List<PlaylistController>();

        private MasterAudio.Playlist currentPlaylist;
        private AudioSource activeAudio;

        public string PlaylistName
        {
            get { return currentPlaylist != null ? currentPlaylist.playlistName : null; }
        }

        public AudioClip CurrentPlaylistClip { get; private set; }

        public AudioSource CurrentPlaylistSource
        {
            get
            {
                if (activeAudio == null)
                    activeAudio = GetComponent<AudioSource>();
                if (activeAudio == null)
                    activeAudio = gameObject.AddComponent<AudioSource>();
                return activeAudio;
            }
        }

        private void Awake()
        {
            Instances.Add(this);
        }

        private void OnDestroy()
        {
            Instances.Remove(this);
        }

        /// <summary>
        /// An unknown playlist leaves the current one as it is.
        /// </summary>
        internal void ChangePlaylist(string playlistName, bool playFirstClip)
        {
            MasterAudio.Playlist playlist = MasterAudio.GrabPlaylist(playlistName);
            if (playlist == null)
                return;
            currentPlaylist = playlist;
            // The first clip is only noted here; in MasterAudio, changing the playlist with
            // playFirstClip set starts that clip playing.
            CurrentPlaylistClip = playFirstClip && playlist.MusicSettings.Count > 0 ? playlist.MusicSettings[0].clip : null;
        }

        internal void StopPlaylist()
        {
            CurrentPlaylistClip = null;
        }
    }
}
