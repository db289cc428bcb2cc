/*
 * Drives the game's music through MasterAudio: it creates the MasterAudio objects and playlist
 * controller, registers known clips into named playlists, and switches between builder, battle,
 * victory, defeat and scan music. DownloadSound must run first; it sets up MasterAudio, applies
 * saved volumes, collects clips through DownloadMusic and only then sets AudioBundleLoaded. The
 * builder coroutine waits on that flag, then alternates ambience and builder playlists until a
 * Start method kills its job. AssetDownloaderMusicManagerDelegate feeds clips from downloaded
 * bundles into AddDownloadedMusicBundle, which reruns playlist creation with the larger clip set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;


/// <summary>
/// Loads the AudioClip whose asset name equals metadata.bundle_name from a downloaded bundle and
/// hands it to MusicManager; the callback gets true only when a clip was obtained, so a null
/// bundle, a missing asset or a non-AudioClip asset all report false.
/// </summary>
public class AssetDownloaderMusicManagerDelegate : IAssetDownloadProcessor
{
    public IEnumerator process_asset(AssetDownloadMetadata metadata, AssetBundle bundle, Action<bool> cb)
    {
        zalleZo.Debug(this, "AssetDownloaderMusicManagerDelegate -> Starting processing asset ... metadata = " + DictionaryUtils.ToFxJson(metadata) + "    (bundle == null) = " + (bundle == null));
        // A null bundle ends the coroutine with a false result before anything is loaded.
        if (bundle == null)
        {
            cb(false);
            yield break;
        }

        AudioClip clip = null;
        if (bundle != null)
        {
            if (bundle.Contains(metadata.bundle_name))
            {
                AssetBundleRequest request = bundle.LoadAssetAsync(metadata.bundle_name, typeof(AudioClip));
                // Yielding on the request lets frames continue while the clip loads; request.asset
                // is read only after the load completes.
                yield return request;
                clip = request.asset as AudioClip;
            }
            else
            {
                zalleZo.Error(this, "Error processing bundle " + metadata.bundle_name + " - bundle does't contain asset");
            }
        }
        else
        {
            zalleZo.Error(this, "Error processing bundle " + metadata.bundle_name + " - bundle is null");
        }

        if (clip != null)
        {
            zalleZo.Debug(this, "AssetDownloaderMusicManagerDelegate -> MusicManager.instance.AddDownloadedMusicBundle -> clip.name = " + clip.name);
            // The clip is stored under the bundle name, so it is only used by a playlist whose
            // PlaylistItem name matches that bundle name.
            MusicManager.instance.AddDownloadedMusicBundle(metadata.bundle_name, clip);
        }
        cb(clip != null);
    }

    public void KillJobs()
    {
    }
}
public class MusicManager : MonoSingleton<MusicManager>
{
    /// <summary>
    /// Ambience is held for three times its clip length, each at least one second, before builder
    /// music takes over.
    /// </summary>
    private const int TIMES_TO_PLAY_AMBIENT_BEFORE_BUILDER_MUSIC = 3;
    /// <summary>
    /// Seconds to wait before the next pass when a playlist is missing or yields no usable clip.
    /// </summary>
    private const int MIN_SECONDS_COUNT_TO_CHANGE_PLAYLIST_IF_NOVALID_CLIP = 1;
    private const int TIMES_TO_WAIT_MUSIC_LOADED = 1;
    /// <summary>
    /// Unity appends (Clone) to objects made by Instantiate, which is how
    /// CreateMasterAudioPlayListController creates the controller this name refers to.
    /// </summary>
    private const string BASE_PLAYLISTCONTROLLER_NAME = "MasterAudio - PlaylistController(Clone)";

    /// <summary>
    /// One song a playlist needs: name is the key into loaded_music, while loop and volume are
    /// passed on to AddSongToPlaylist.
    /// </summary>
    private class PlaylistItem
    {
        public string name;
        public bool loop;
        public float volume = 1f;
    }

    /// <summary>
    /// Guards DownloadSound so repeated or overlapping calls do not set up MasterAudio twice; a
    /// failed bundle download returns to NONE so a later call can retry.
    /// </summary>
    private enum ESoundDownloadStats
    {
        NONE,
        DOWNLOADING,
        DONE
    }

    /// <summary>
    /// Songs each playlist needs. A playlist receives songs only once every listed name is in
    /// loaded_music; victory and defeat list a non-looping track followed by looping ambience, and
    /// battle plays at half volume.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, List<PlaylistItem>> playlists = new System.Collections.Generic.Dictionary<string, List<PlaylistItem>>
    {
        {
            "victory", new System.Collections.Generic.List<PlaylistItem>
            {
                new PlaylistItem
                {
                    name = "music_victory"
                },
                new PlaylistItem
                {
                    name = "music_ambience",
                    loop = true
                }
            }
        },
        {
            "scan", new List<PlaylistItem>
            {
                new PlaylistItem
                {
                    name = "music_tension",
                    loop = true
                }
            }
        },
        {
            "defeat", new List<PlaylistItem>
            {
                new PlaylistItem
                {
                    name = "music_defeat"
                },
                new PlaylistItem
                {
                    name = "music_ambience",
                    loop = true
                }
            }
        },
        {
            "builder", new List<PlaylistItem>
            {
                new PlaylistItem
                {
                    name = "music_city",
                    loop = true
                }
            }
        },
        {
            "battle", new List<PlaylistItem>
            {
                new PlaylistItem
                {
                    name = "music_battle",
                    loop = true,
                    volume = 0.5f
                }
            }
        },
        {
            "ambience", new List<PlaylistItem>
            {
                new PlaylistItem
                {
                name = "music_ambience",
                loop = true
            },
        }
        }
     };

    /// <summary>
    /// Static so the static ReleaseDownloadAssetBundleJob can stop it.
    /// </summary>
    private static Job _downloadAssetBundleJob;

    private Job _builder_music_job;
    /// <summary>
    /// The playlist the builder loop chose last; none makes the next pass start with ambience.
    /// </summary>
    private MasterAudioConstants.AvailablePlaylistsEnum _current_builder_music;
    /// <summary>
    /// Song name to clip, filled from MasterAudio's existing playlists and from downloaded bundles;
    /// a later clip under the same name replaces the earlier one.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, AudioClip> loaded_music = new System.Collections.Generic.Dictionary<string, AudioClip>();
    private ESoundDownloadStats _soundsDownloaded = ESoundDownloadStats.NONE;

    /// <summary>
    /// Set only at the end of DownloadSound, after playlists were filled; builderMusicChanger plays
    /// nothing until it is true.
    /// </summary>
    public bool AudioBundleLoaded = false;
    public bool MasterAudioInited = false;
    
    /// <summary>
    /// Endless coroutine that alternates ambience and builder playlists, waiting on real time so a
    /// changed time scale does not affect it. Ambience plays for three clip lengths and builder for
    /// one, then the choice flips. The loop only ends when KillBuilderMusicJob stops its job.
    /// </summary>
    private IEnumerator builderMusicChanger()
    {
        // Waits until App exists and the audio bundle is loaded.
        while (!App.isInstantinated || !AudioBundleLoaded)
        {
            yield return null;
        }
        // During the tutorial any playing playlists are stopped before the loop begins.
        if (LibModel.isInstantinated && !LibModel.instance.TutorialCompleted())
        {
            MasterAudio.StopAllPlaylists();
        }

        while (true)
        {
            // none or builder leads to ambience and ambience leads to builder, so a start from
            // none gives ambience, builder, ambience and so on.
            if (_current_builder_music == MasterAudioConstants.AvailablePlaylistsEnum.none || _current_builder_music != MasterAudioConstants.AvailablePlaylistsEnum.ambience)
            {
                _current_builder_music = MasterAudioConstants.AvailablePlaylistsEnum.ambience;
            }
            else
            {
                _current_builder_music = MasterAudioConstants.AvailablePlaylistsEnum.builder;
            }
            string playlist_name_to_start = MasterAudioConstants.AvailablePlaylistsEnumStr(_current_builder_music);
            MasterAudio.Playlist ms_playlist = MasterAudio.GrabPlaylist(playlist_name_to_start, true);
            // A missing playlist waits one second but keeps the choice, so the next pass tries the
            // other playlist.
            if (ms_playlist == null)
            {
                float waitTime = Time.realtimeSinceStartup + MIN_SECONDS_COUNT_TO_CHANGE_PLAYLIST_IF_NOVALID_CLIP;
                while (Time.realtimeSinceStartup < waitTime)
                {
                    yield return null;
                }
            }
            else
            {
                AudioClip current_clip = null;
                if (ms_playlist.MusicSettings.Count > 0)
                {
                    zalleZo.Debug(this, "Starting playlist: " + playlist_name_to_start);
                    MasterAudio.ChangePlaylistByName(BASE_PLAYLISTCONTROLLER_NAME, playlist_name_to_start, true);
                    // The clip is read right after the change, and its length sets how long this
                    // pass waits.
                    current_clip = App.instance.AudioPlayListController.CurrentPlaylistClip;

                    if (current_clip != null && current_clip.length > 0)
                    {
                        if (_current_builder_music == MasterAudioConstants.AvailablePlaylistsEnum.ambience)
                        {
                            // E.g. a 40 s ambience clip waits 120 s, while a 0.5 s clip is raised
                            // to 1 s and waits 3 s.
                            float waitTime = Time.realtimeSinceStartup + Mathf.Max(current_clip.length, MIN_SECONDS_COUNT_TO_CHANGE_PLAYLIST_IF_NOVALID_CLIP) * TIMES_TO_PLAY_AMBIENT_BEFORE_BUILDER_MUSIC;
                            while (Time.realtimeSinceStartup < waitTime)
                            {
                                yield return null;
                            }
                        }
                        else
                        {
                            float waitTime = Time.realtimeSinceStartup + Mathf.Max(current_clip.length, MIN_SECONDS_COUNT_TO_CHANGE_PLAYLIST_IF_NOVALID_CLIP);
                            while (Time.realtimeSinceStartup < waitTime)
                            {
                                yield return null;
                            }
                        }
                        zalleZo.Debug(this, "Playlist playing finising ... ");
                    }
                }
                else
                {
                    zalleZo.Info(this, "Can't start music for playlist " + playlist_name_to_start + " because its empty");
                }

                // An empty playlist or a null or zero-length clip resets the choice to none, so
                // after one second the next pass starts over from ambience.
                if (current_clip == null || current_clip.length == 0)
                {
                    _current_builder_music = MasterAudioConstants.AvailablePlaylistsEnum.none;
                    float waitTime = Time.realtimeSinceStartup + MIN_SECONDS_COUNT_TO_CHANGE_PLAYLIST_IF_NOVALID_CLIP;
                    while (Time.realtimeSinceStartup < waitTime)
                    {
                        yield return null;
                    }
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Each Start method calls this before switching, so a running builder loop cannot change the
    /// playlist back afterwards.
    /// </summary>
    private void KillBuilderMusicJob()
    {
        JobHelper.kill_job(_builder_music_job);
        _builder_music_job = null;
    }

    public void StartBuilderMusic()
    {
        // The old job is killed before a new one is made, so at most one builder loop exists;
        // battle music is stopped as well.
        KillBuilderMusicJob();
        BattleMusicController.instance.Stop();
        _builder_music_job = Job.make(builderMusicChanger());
    }

    /// <summary>
    /// Switches to victory only if that playlist has at least one clip; otherwise it returns before
    /// killing anything, so the current music, including a running builder loop, continues.
    /// </summary>
    public void StartVictoryMusic()
    {
        zalleZo.Debug(this, "StartVictoryMusic -> starting ...");
        string victory_playlist = MasterAudioConstants.AvailablePlaylistsEnumStr(MasterAudioConstants.AvailablePlaylistsEnum.victory);
        if (!CheckPlaylist(victory_playlist))
        {
            zalleZo.Warn(this, "StartVictoryMusic -> !CheckPlaylist(battle_playlist) ... return");
            return;
        }

        KillBuilderMusicJob();

        BattleMusicController.instance.Stop();
        // Skipping the change when victory is already the controller's playlist means a repeat
        // call does not restart it.
        if (App.isInstantinated && App.instance.AudioPlayListController != null && App.instance.AudioPlayListController.PlaylistName != victory_playlist)
        {
            MasterAudio.ChangePlaylistByName(BASE_PLAYLISTCONTROLLER_NAME, victory_playlist, true);
        }
    }

    /// <summary>
    /// Same flow as StartVictoryMusic, for the defeat playlist.
    /// </summary>
    public void StartDefeatMusic()
    {
        zalleZo.Debug(this, "StartDefeatMusic -> starting ...");
        string defeat_playlist = MasterAudioConstants.AvailablePlaylistsEnumStr(MasterAudioConstants.AvailablePlaylistsEnum.defeat);
        if (!CheckPlaylist(defeat_playlist))
        {
            zalleZo.Warn(this, "StartDefeatMusic -> !CheckPlaylist(battle_playlist) ... return");
            return;
        }

        KillBuilderMusicJob();

        BattleMusicController.instance.Stop();
        if (App.isInstantinated && App.instance.AudioPlayListController != null && App.instance.AudioPlayListController.PlaylistName != defeat_playlist)
        {
            MasterAudio.ChangePlaylistByName(BASE_PLAYLISTCONTROLLER_NAME, defeat_playlist, true);
        }
    }

    /// <summary>
    /// Same flow as StartVictoryMusic, for the scan playlist.
    /// </summary>
    public void StartScanMusic()
    {
        zalleZo.Debug(this, "StartScanMusic -> starting ...");
        string scan_playlist = MasterAudioConstants.AvailablePlaylistsEnumStr(MasterAudioConstants.AvailablePlaylistsEnum.scan);
        if (!CheckPlaylist(scan_playlist))
        {
            zalleZo.Warn(this, "StartScanMusic -> !CheckPlaylist(battle_playlist) ... return");
            return;
        }

        KillBuilderMusicJob();

        BattleMusicController.instance.Stop();
        if (App.isInstantinated && App.instance.AudioPlayListController != null && App.instance.AudioPlayListController.PlaylistName != scan_playlist)
        {
            MasterAudio.ChangePlaylistByName(BASE_PLAYLISTCONTROLLER_NAME, scan_playlist, true);
        }
    }

    /// <summary>
    /// Returns false, so DownloadSound creates MasterAudio from Resources instead of from the
    /// sounds bundle.
    /// </summary>
    public static bool ShouldDownloadSounds()
    {
        return false;
    }

    /// <summary>
    /// True when the sounds bundle for the current URL and version is not in the cache, so a
    /// download would fetch it instead of reusing it.
    /// </summary>
    public bool WouldPerformActualSoundsDownload()
    {
        return !AssetBundleManager.IsWWWCached(SoundsDownloadUrl(), SoundsDownloadVersion());
    }

    public int SoundsDownloadVersion()
    {
        return AssetsDownloadManager.VersionWithUnityVersion(AssetsDownloadManager.SOUNDS_VERSION);
    }

    /// <summary>
    /// In the macOS or Windows editor the bundle is read from build/bundles under the project
    /// folder, found by removing /Assets from the data path; elsewhere the URL comes from the
    /// config template.
    /// </summary>
    public string SoundsDownloadUrl()
    {
        string editorFilePath = "file://" + Application.dataPath.Replace("/Assets", string.Empty) + "/build/bundles/" + "masteraudio.unity3d";
        // The template takes {0} platform, {1} build version number and {2} file name; the
        // built-in fallback is used when the config has no bundles entry.
        string defaultUrl = Config.instance.Value<Dictionary<string, object>>("urls", "static").GetValueOrDefault("bundles", "http://cdn.example/bundles/{0}/{1}/{2}").ToString();
        defaultUrl = string.Format(defaultUrl, PlatformHelper.currentPlatform(), BuildSettings.VERSION_NUMBER, "masteraudio.unity3d");

        string retVal = (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) ? editorFilePath : defaultUrl;
        return retVal;
    }

    /// <summary>
    /// Sets up MasterAudio once. It first waits for the config; a caller arriving while another
    /// download runs waits for it and returns, and a call after DONE returns at once.
    /// </summary>
    public IEnumerator DownloadSound()
    {
        while (!Config.instance.ConfigLoaded)
        {
            yield return null;
        }

        if (_soundsDownloaded == ESoundDownloadStats.DOWNLOADING)
        {
            zalleZo.Warn(this, "Sounds already downloadeding. Waiting");
            while (_soundsDownloaded == ESoundDownloadStats.DOWNLOADING)
            {
                yield return null;
            }
            yield break;
        }
        else if (_soundsDownloaded == ESoundDownloadStats.DONE)
        {
            zalleZo.Warn(this, "Sounds already downloaded");
            yield break;
        }

        // Set before any further yield, so callers arriving during the download take the waiting
        // branch.
        _soundsDownloaded = ESoundDownloadStats.DOWNLOADING;

		bool audioBundleLoaded = false;
        zalleZo.Debug(this, "Starting downloading sounds");
        if (ShouldDownloadSounds())
        {

			string url = SoundsDownloadUrl();
			int version = SoundsDownloadVersion();

			zalleZo.Debug (this, "Loading sounds version " + version + " from assetbundle: " + url);

			// Any earlier download job is killed before the static field gets a new one.
			ReleaseDownloadAssetBundleJob ();
            _downloadAssetBundleJob = Job.make(AssetBundleManager.downloadAssetBundle(url, version, true), true);
            while (JobHelper.is_running(_downloadAssetBundleJob))
            {
                yield return null;
            }
            ReleaseDownloadAssetBundleJob ();

			AssetBundle bundle = AssetBundleManager.getAssetBundle(url, version);
			// A failed download returns to NONE so a later call can retry, and AudioBundleLoaded
			// ends up false, leaving the builder loop waiting.
			if(bundle == null) {
				zalleZo.Error(this, "MasterAudio download failed. Version=" + version + ". Url=" + url + ". Error=" + AssetBundleManager.GetLastError(url, version));
                _soundsDownloaded = ESoundDownloadStats.NONE;
			}
            else
            {
                zalleZo.Debug(this, "Sounds downloaded");

                zalleZo.Debug(this, "Instantiating MasterAudioPrefab");
                UnityEngine.Object ma_bundle_request = bundle.LoadAsset("MasterAudioPrefab", typeof(GameObject));
                Instantiate(ma_bundle_request as GameObject);

                zalleZo.Debug(this, "Instantiating DynamicSGC");
                UnityEngine.Object dyn_sgc_request = bundle.LoadAsset("DynamicSGC", typeof(GameObject));
                Instantiate(dyn_sgc_request as GameObject);

                zalleZo.Debug(this, "Instantiating Playlistcontroller");
                CreateMasterAudioPlayListController();

                MasterAudioInited = true;
                audioBundleLoaded = true;
                _soundsDownloaded = ESoundDownloadStats.DONE;

                AssetBundleManager.Unload( url, version, false);
            }
        }
        else
        {
            zalleZo.Debug(this, "Instantiating MasterAudioPrefab");
            Instantiate(Resources.Load("MasterAudioPrefab"));
            CreateMasterAudioPlayListController();
            _soundsDownloaded = ESoundDownloadStats.DONE;

            audioBundleLoaded = true;

            yield return null;
        }
        // Volumes are applied only after MasterAudio has been created, since SetVolume does
        // nothing without an instance.
        SetVolume();
    	zalleZo.Debug(this, "Done downloading sounds");

        StatUtils.instance.sendPlaylistMasterVolume();
        StatUtils.instance.sendGlobalSFXValue();

        // Clips are collected and playlists filled before AudioBundleLoaded is set, so the builder
        // loop, which waits on that flag, starts with filled playlists.
        DownloadMusic();
        AudioBundleLoaded = audioBundleLoaded;

    }
    
    public static void ReleaseDownloadAssetBundleJob()
    {
        JobHelper.kill_job(_downloadAssetBundleJob);
        _downloadAssetBundleJob = null;
    }

    /// <summary>
    /// Stores the controller's PlaylistController on App, where the Start methods compare its
    /// PlaylistName and the builder loop reads its current clip; if the loaded object is not a
    /// GameObject nothing is stored.
    /// </summary>
    private void CreateMasterAudioPlayListController()
    {
        GameObject controller = Instantiate(Resources.Load("MasterAudio - PlaylistController")) as GameObject;
        if (controller != null)
        {
            App.instance.AudioPlayListController = controller.GetComponent<DarkTonic.MasterAudio.PlaylistController>();
        }
    }

    /// <summary>
    /// Reads saved volumes as text; a missing or unparsable music value falls back to 0.5 and an
    /// SFX value to 1, while e.g. a stored 0.8 sets music volume to 0.8.
    /// </summary>
    private void SetVolume()
    {
        if (MasterAudio.SafeInstance == null)
        {
            return;
        }

        float val = 1f;

        if (float.TryParse(PlayerPrefsManager.GetString("Music_Volume"), out val))
        {
            MasterAudio.PlaylistMasterVolume = val;
        }
        else
        {
            MasterAudio.PlaylistMasterVolume = 0.5f;
        }

        float gval = 1f;
        if (float.TryParse(PlayerPrefsManager.GetString("SFX_Volume"), out gval))
        {
            MasterAudioConstants.SetGlobalSFXValue(gval);
        }
        else
        {
            MasterAudioConstants.SetGlobalSFXValue(1);
        }
    }

    /// <summary>
    /// Seeds loaded_music with every clip already in MasterAudio's playlists, keyed by song name,
    /// then tries to fill the named playlists.
    /// </summary>
    private void DownloadMusic()
    {
        zalleZo.Info(this, "Starting music download");
        if (MasterAudio.SafeInstance != null)
        {
            foreach (MasterAudio.Playlist p in MasterAudio.MusicPlaylists)
            {
                foreach(var clip in p.MusicSettings)
                {
                    loaded_music[clip.songName] = clip.clip;
                    zalleZo.Debug(this, "Added from resources " + clip.songName + " to general rooster");
                }
            }
        }
        TryCreatePlaylists();
    }

    /// <summary>
    /// Each new clip triggers a full TryCreatePlaylists pass, so a playlist fills in as soon as its
    /// last required clip arrives.
    /// </summary>
    public void AddDownloadedMusicBundle(string music_file, AudioClip file)
    {
        loaded_music[music_file] = file;
        TryCreatePlaylists();
    }

    /// <summary>
    /// For each playlist in the table whose songs are all in loaded_music, adds to the MasterAudio
    /// playlist of the same name each clip whose name is not yet registered there. A repeated call
    /// adds nothing for playlists already filled, and an exception is logged and ends the pass.
    /// </summary>
    private void TryCreatePlaylists()
    {
        try
        {
            zalleZo.Debug(this, "TryCreatePlaylists ...");
            if (MasterAudio.SafeInstance == null)
            {
                zalleZo.Warn(this, "TryCreatePlaylists. Master Audio is null");
                return;
            }

            foreach (string p_name in playlists.Keys)
            {
                bool can_work = true;
                // Rebuilt for each playlist from the current keys of loaded_music.
                List<string> file_names = new List<string>(loaded_music.Keys);
                foreach (PlaylistItem item in playlists[p_name])
                {
                    if (file_names.IndexOf(item.name) == -1)
                    {
                        can_work = false;
                        break;
                    }
                }

                if (can_work)
                {
                    MasterAudio.Playlist master_playlist = MasterAudio.GrabPlaylist(p_name, true);
                    if (master_playlist != null)
                    {
                        zalleZo.Info(this, "TryCreatePlaylists -> trying to add songs to playlist = " + master_playlist.playlistName);
                        // Matching is by clip name, not song name: a loaded clip is added only if
                        // no clip with that name is already in the playlist.
                        List<string> registered_songs = new List<string>();
                        foreach(var setting in master_playlist.MusicSettings)
                        {
                            if (setting == null || setting.clip == null)
                            {
                                continue;
                            }
                            registered_songs.Add(setting.clip.name);
                        }

                        foreach (PlaylistItem item in playlists[p_name])
                        {
                            if (registered_songs.IndexOf(loaded_music[item.name].name) == -1)
                            {
                                zalleZo.Info(this, string.Format("Adding song {0} to playlist {1}", loaded_music[item.name].name, p_name));
                                // The item's loop flag and volume, such as 0.5 for battle, reach
                                // MasterAudio here.
                                MasterAudio.AddSongToPlaylist(p_name, loaded_music[item.name], item.loop, 1f, item.volume);
                            }
                        }
                    }
                    else
                    {
                        zalleZo.Error(this, "Trying to add music to unknown playlist " + p_name);
                    }
                }
            }
        }
        catch (Exception e)
        {
            zalleZo.Error(this, e.ToString());
        }
    }

    /// <summary>
    /// True when the named playlist exists and holds at least one entry with a non-null clip; a
    /// missing playlist gives false, and an exception is logged and returns what was found so far.
    /// </summary>
    private bool CheckPlaylist(string name)
    {
        bool all_ok = false;
        try {
            MasterAudio.Playlist scan_playlist = MasterAudio.GrabPlaylist (name, true);
            if (scan_playlist == null) {
                return false;
            }

            foreach (var setting in scan_playlist.MusicSettings) {
                if (setting == null || setting.clip == null) {
                    continue;
                } else {
                    all_ok = true;
                    break;
                }
            }
        } catch (Exception e)
        {
            zalleZo.Error(e);
            return all_ok;
        }

        return all_ok;
    }

    /// <summary>
    /// Unlike the other Start methods it does not stop BattleMusicController but plays it after
    /// switching, and the playlist change uses the overload without the controller name.
    /// </summary>
    public void StartBattleMusic()
    {
        zalleZo.Debug(this, "StartBattleMusic -> starting ...");
        string battle_playlist = MasterAudioConstants.AvailablePlaylistsEnumStr(MasterAudioConstants.AvailablePlaylistsEnum.battle);
        if(!CheckPlaylist(battle_playlist))
        {
            zalleZo.Warn(this, "StartBattleMusic -> !CheckPlaylist(battle_playlist) ... return");
            return;
        }

        KillBuilderMusicJob();
        if (App.isInstantinated && App.instance.AudioPlayListController != null && App.instance.AudioPlayListController.PlaylistName != battle_playlist)
        {
            MasterAudio.ChangePlaylistByName(battle_playlist, true);
           
        }
        BattleMusicController.instance.Play();
        
    }
}
