// Stands in for Dark Tonic's MasterAudio (sound that can't be had here): keeps the volumes and the playlists, plays nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public class Playlist
        {
            public string playlistName;
            public List<MusicSetting> MusicSettings = new List<MusicSetting>();
        }

        public class AudioGroupInfo
        {
        }

        private static MasterAudio instance;
        private static readonly List<Playlist> playlists = new List<Playlist>();

        /// <summary>
        /// The audio prefab that brings the MasterAudio object is art that is not here, so the first
        /// call makes the object.
        /// </summary>
        public static MasterAudio SafeInstance
        {
            get
            {
                if (instance == null)
                    instance = new GameObject("MasterAudio").AddComponent<MasterAudio>();
                return instance;
            }
        }

        public static float PlaylistMasterVolume { get; set; } = 1f;

        public static float MasterVolumeLevel { get; set; } = 1f;

        public static List<Playlist> MusicPlaylists
        {
            get { return playlists; }
        }

        public List<Playlist> musicPlaylists
        {
            get { return playlists; }
        }

        private void Awake()
        {
            instance = this;
        }

        // The playlists are the audio prefab's art, which is not here: each one asked for by name stands, empty until songs are added.
        public static Playlist GrabPlaylist(string playlistName, bool logErrorIfNotFound = true)
        {
            Playlist found = playlists.Find(p => p.playlistName == playlistName);
            if (found == null && !string.IsNullOrEmpty(playlistName)) playlists.Add(found = new Playlist { playlistName = playlistName });
            return found;
        }

        public static void AddSongToPlaylist(string playlistName, AudioClip song, bool loopSong = false, float songPitch = 1f, float songVolume = 1f)
        {
            Playlist playlist = GrabPlaylist(playlistName);
            if (playlist != null)
                playlist.MusicSettings.Add(new MusicSetting { songName = song.name, clip = song });
        }

        public static void ChangePlaylistByName(string playlistName, bool playFirstClip = true)
        {
            foreach (PlaylistController controller in PlaylistController.Instances)
                controller.ChangePlaylist(playlistName, playFirstClip);
        }

        public static void ChangePlaylistByName(string playlistControllerName, string playlistName, bool playFirstClip = true)
        {
            foreach (PlaylistController controller in PlaylistController.Instances)
            {
                if (controller.name == playlistControllerName)
                    controller.ChangePlaylist(playlistName, playFirstClip);
            }
        }

        public static void StopAllPlaylists()
        {
            foreach (PlaylistController controller in PlaylistController.Instances)
                controller.StopPlaylist();
        }

        /// <summary>
        /// The sound groups come with the audio prefabs, which are not here: no group is known.
        /// </summary>
        public static AudioGroupInfo GetGroupInfo(string soundGroupName)
        {
            return null;
        }

        public static void PlaySound(string soundGroupName)
        {
        }

        public static PlaySoundResult PlaySound3DAtVector3(string soundGroupName, Vector3 sourcePosition)
        {
            return null;
        }

        public static PlaySoundResult PlaySound3DAtTransform(string soundGroupName, Transform sourceTrans)
        {
            return null;
        }

        public static void PlaySound3DAtTransformAndForget(string soundGroupName, Transform sourceTrans)
        {
        }

        public static void PlaySound3DFollowTransformAndForget(string soundGroupName, Transform sourceTrans)
        {
        }

        public static void StopAllOfSound(string soundGroupName)
        {
        }
    }
}
