/*
 * Manages music playlists for MasterAudio from the "music" config section. Init starts a coroutine
 * that waits until Config has loaded, then, if a MasterAudio instance is assigned, ParseConfig
 * turns each config track into a SoundTrack, adds an empty MasterAudio playlist for every playlist
 * name not yet registered, and prepares a priority-ordered enumerator. DownloadNextTrack consumes
 * that enumerator, so it depends on ParseConfig having run. Playback switches MasterAudio
 * playlists by the enum member's name, so the enum names must match playlistName values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundTrackManager : MonoSingleton<SoundTrackManager>
{
    private SoundTrackCollection _soundTrackCollection;
    public MasterAudio _masterAudio;
    public Callback PlaylistsDownloaded;
    public Callback TrackDownloaded;
    /// <summary>
    /// Appended to every track name to build its download file name.
    /// </summary>
    private static string _suffics = ".mp3";
    /// <summary>
    /// Shared cursor over tracks in priority order; created by ParseConfig and advanced once per
    /// DownloadNextTrack call.
    /// </summary>
    IEnumerator<SoundTrackCollection.SoundTrack> _track;
    MasterAudioConstants.AvailablePlaylistsEnum currentPlaylistName;
    public AudioClip current_clip;
    private AudioSource audioClip;

    public void Init()
    {
        Job.make(StartLoading());
    }

    IEnumerator StartLoading()
    {
        // Polls once per frame until Config reports it has loaded, then waits one more frame
        // before parsing.
        while(!MonoSingleton<Config>.get.ConfigLoaded)
        {
           yield return null;
        }
        yield return null;
        ConfigLoaded();
    }

    void ConfigLoaded()
    {
        zalleZo.Warn(this, "Config loaded: start SoundTrackManager initialize");
        // Without an assigned MasterAudio, nothing is parsed, so no playlists are added and _track
        // stays null.
        if(_masterAudio == null)
        {
            return;
        }
        ParseConfig();
    }

    string currentPlaylistNameStr()
    {
        // Converts the enum value to its member name, which is used as the MasterAudio playlist
        // name.
        return Enum.GetName(typeof(MasterAudioConstants.AvailablePlaylistsEnum), currentPlaylistName);
    }

    public void StartPlayPlaylist(MasterAudioConstants.AvailablePlaylistsEnum pl)
    {
        zalleZo.Debug(this, "Current playlist " + pl);
        currentPlaylistName = pl;
        DarkTonic.MasterAudio.MasterAudio.ChangePlaylistByName(currentPlaylistNameStr(), true);
    }

    public void StartPlaylistOrAmbient(MasterAudioConstants.AvailablePlaylistsEnum pl)
    {
        currentPlaylistName = pl;
        var playlist = GetPlayListByName(currentPlaylistNameStr());
        // The playlist is started directly only if at least one of its music settings already has
        // a clip; otherwise the remote-playlist coroutine runs instead.
        bool hasTrack = CheckPlayListForSound(playlist);
        if(hasTrack)
        {
            DarkTonic.MasterAudio.MasterAudio.ChangePlaylistByName(currentPlaylistNameStr(), true);
        }
        else
        {
            Job.make(startPlayRemotePlaylist(pl));
        }
    }

    public IEnumerator startPlayRemotePlaylist (MasterAudioConstants.AvailablePlaylistsEnum pl)
    {
         yield return new WaitForSeconds(100);
    }

    IEnumerator DownloadNextTrack()
    {
        zalleZo.Warn(this, "Download new track");
        // Once the enumerator is exhausted, PlaylistsDownloaded fires and no download starts.
        if(_track.MoveNext() == false)
        {
            if(PlaylistsDownloaded != null)
            {
                PlaylistsDownloaded();
            }
            yield break;
        }
        // The URI is url, then a slash, then the name with .mp3 appended; for url "base" and name
        // "theme", it is "base/theme.mp3".
        var uri = string.Format("{0}/{1}{2}", _track.Current.url, _track.Current.name, _suffics);
        // Unity's cache is keyed by URI and version, so raising a track's version in config forces
        // it to be downloaded again.
        var www = WWW.LoadFromCacheOrDownload(uri, _track.Current.version);
        yield return www;
        ResourceDownloaded(uri, _track.Current.version, www);
        yield break;
    }


    private bool CheckPlayListForSound(MasterAudio.Playlist playlist)
    {
        if (playlist == null)
        {
            return false;
        }
        
        foreach (var st in playlist.MusicSettings)
        {
            if(st.clip != null)
            {
                return true;
            }
        }
        
        return false;
    }
    private void ResourceDownloaded(string uri, int version, WWW www)
    {
    }

    private MasterAudio.Playlist GetPlayListByName(string name)
    {
        // Exact, case-sensitive comparison on playlistName; returns null when none matches.
        foreach (var pl in _masterAudio.musicPlaylists)
        {
            if (pl.playlistName == name)
            {
                return pl;
            }
        }
        return null;
    }
    private void ParseConfig()
    {
        zalleZo.Warn(this, "Parse config");
        var music = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("music");
        // The config value must be an array of dictionaries, because the "as" cast yields null for
        // any other shape.
        var tracks = music["tracks"] as Dictionary<string, object>[];
        List<SoundTrackCollection.SoundTrack> sounds = new List<SoundTrackCollection.SoundTrack>();
        
        _soundTrackCollection = new SoundTrackCollection();
        zalleZo.Warn(this, "Loaded tracks count: " + tracks.Length);
        foreach (var track in tracks)
        {
            SoundTrackCollection.SoundTrack st = new SoundTrackCollection.SoundTrack()
            {
                name = track["name"] as string,
                playlist = track["playlist"] as string,
                priority = track["priority"] is int ? (int)track["priority"] : 0,
                url = track["url"] as string,
                version = track["version"] is int ? (int)track["version"] : 0
            };
            sounds.Add(st);
            // Registers a new empty MasterAudio playlist the first time each playlist name
            // appears, so later tracks with the same name reuse it.
            if(GetPlayListByName(st.playlist) == null)
            {
                var playlist = new MasterAudio.Playlist();
                playlist.playlistName = st.playlist;
                _masterAudio.musicPlaylists.Add(playlist);
            }
        }
        _soundTrackCollection.tracks = sounds.ToArray();
        if (_soundTrackCollection != null)
        {
            _track = _soundTrackCollection.TracksByPriority().GetEnumerator();
        }
    }
    class DownloadResult
    {
        bool Success;
        WWW www;
    }

}
