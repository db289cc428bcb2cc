using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Wrapper for masteraudio to play sounds
/// </summary>
public static class MasterAudioHelper
{
    public static void Play3DSound(string in_soundName, Transform in_transform)
    {
        // check if sound exists
        if (!MasterAudioConstants.SoundEnabledAndExists(in_soundName))
        {
            return;
        }

        MasterAudio.PlaySound3DAtTransformAndForget(in_soundName, in_transform);
    }

    public static void Play3DSound(string in_soundName, Vector3 in_position)
    {
        // check if sound exists
        if (!MasterAudioConstants.SoundEnabledAndExists(in_soundName))
        {
            return;
        }

        MasterAudio.PlaySound3DAtVector3(in_soundName, in_position);
    }

    // caller should recall this function to set proper volume, position, etc
    public static PlaySoundResult Play3DSoundAndGetSoundPtr(string in_soundName, Transform in_transform)
    {
        // check if sound exists
        if (!MasterAudioConstants.SoundEnabledAndExists(in_soundName))
        {
            return null;
        }

        return MasterAudio.PlaySound3DAtTransform(in_soundName, in_transform);
    }

    public static PlaySoundResult Play3DSoundAndGetSoundPtr(string in_soundName, Vector3 in_position)
    {
        // check if sound exists
        if (!MasterAudioConstants.SoundEnabledAndExists(in_soundName))
        {
            return null;
        }

        return MasterAudio.PlaySound3DAtVector3(in_soundName, in_position);
    }

    /// <summary>
    /// Plays at the main camera's position, so the listener hears it without distance falloff;
    /// needs GameCamera to exist.
    /// </summary>
    public static void Play2DSound(string in_soundName)
    {
        // check if sound exists
        if (!MasterAudioConstants.SoundEnabledAndExists(in_soundName))
        {
            return;
        }

        MasterAudio.PlaySound3DAtTransformAndForget(in_soundName, GameCamera.get.viewControl.mainCamera.transform);
    }
}
