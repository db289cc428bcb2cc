/*
 * Switches tutorial background music through MasterAudio once the app and its audio bundle are
 * ready.
 */
using System.Collections;
using PureGUI;
using DarkTonic.MasterAudio;

public class TutorialMusicManager : MonoSingleton<TutorialMusicManager>
{
  private Job _musicJob;
  private float _originalVolume;
  private float _startingTimeInSeconds;
  private bool _flag;

  public void StartTensionMusic(float startingTimeInSeconds = 0)
  {
    if (!App.isInstantinated || !App.get.AudioBundleLoaded)
    {
      return;
    }
    
    // _flag is not cleared in this class, so tension music starts at most once per instance.
    if (!_flag)
    {
      _startingTimeInSeconds = startingTimeInSeconds;
      _musicJob = new Job(TensionMusicRoutine());
      _flag = true;
    }
  }

  public void StartPirateAttackMusic(float startingTimeInSeconds = 0)
  {
    if (!App.isInstantinated || !App.get.AudioBundleLoaded || App.get.AudioPlayListController == null)
    {
      return;
    }

    // Switches to the battle playlist without changing volume or fading, then seeks to the given
    // time.
    MasterAudio.ChangePlaylistByName(MasterAudioConstants.AvailablePlaylistsEnumStr(MasterAudioConstants.AvailablePlaylistsEnum.battle));
    var clip = App.get.AudioPlayListController.CurrentPlaylistSource;
    clip.time = startingTimeInSeconds;
  }

  IEnumerator TensionMusicRoutine()
  {
    if (!App.isInstantinated || !App.get.AudioBundleLoaded || App.get.AudioPlayListController == null)
    {
      yield break;
    }

    // Starts the scan playlist silent at the requested time and raises playlist volume by
    // PureTimer.DeltaTime each frame until it reaches the saved level; e.g. from 0 to 0.8 at 0.02
    // per frame takes 40 frames.
    _originalVolume = MasterAudio.PlaylistMasterVolume;
    MasterAudio.PlaylistMasterVolume = 0;

    MasterAudio.ChangePlaylistByName(MasterAudioConstants.AvailablePlaylistsEnumStr(MasterAudioConstants.AvailablePlaylistsEnum.scan));
    var clip = App.get.AudioPlayListController.CurrentPlaylistSource;
    clip.time = _startingTimeInSeconds;

    while (MasterAudio.PlaylistMasterVolume < _originalVolume)
    {
      MasterAudio.PlaylistMasterVolume += PureTimer.DeltaTime;
      yield return null;
    }

    // The last step can overshoot, so the saved volume is restored exactly.
    MasterAudio.PlaylistMasterVolume = _originalVolume;
  }
}
