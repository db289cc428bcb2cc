/*
 * Treats sound as on when either the MasterAudio playlist volume or the SFX volume is above zero,
 * and stores both as strings under Music_Volume and SFX_Volume. Reading SoundOn seeds missing
 * prefs from the current volumes, then pushes the stored values back into MasterAudio. Setting it
 * false remembers the volumes and mutes both; setting it true restores the remembered values.
 * Without a MasterAudio instance the getter returns false and the setter does nothing.
 */
using UnityEngine;

using System;

public class WebSoundController  {
	public WebSoundController() {
	}
	/// <summary>
	/// Volumes restored on switch-on; both start at 1.
	/// </summary>
	static float _beforeSwitchOffPlaylistVolume = 1f;
	static float _beforeSwitchOffEffectsVolume = 1f;
	public static bool SoundOn {
		get {
			if (DarkTonic.MasterAudio.MasterAudio.SafeInstance == null)
			{
				return false;
			}
			
			float musicVolume = DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume;
			float effectsVolume = DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel;
			
			SaveSoundSettingsToPlayerPrefsIfNotSaved();
			ReadSoundSettingsFromPlayerPrefs(ref musicVolume, ref effectsVolume);
			CheckMasterAudioVolume(musicVolume, effectsVolume);
			
			return musicVolume > 0 || effectsVolume > 0;
		}
		set {
			if (DarkTonic.MasterAudio.MasterAudio.SafeInstance == null)
			{
				return;
			}
			
			RememberSoundSettingsBeforeSwitchOff( value );
			CheckMasterAudioVolume(!value ? 0f: _beforeSwitchOffPlaylistVolume,  !value ? 0f: _beforeSwitchOffEffectsVolume);
			SaveSoundSettings();
		}
	}
	
	/// <summary>
	/// A missing or unparseable pref falls back to the current MasterAudio volume.
	/// </summary>
	static void ReadSoundSettingsFromPlayerPrefs(ref float musicVolume, ref float effectsVolume)
	{
		if (!Single.TryParse(PlayerPrefsManager.GetString("Music_Volume"), out musicVolume))
		{
			musicVolume = DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume;
		}
		if (!Single.TryParse(PlayerPrefsManager.GetString("SFX_Volume"), out effectsVolume))
		{
			effectsVolume = DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel;
		}
	}
	
	static void SaveSoundSettingsToPlayerPrefsIfNotSaved()
	{
		if ( ! PlayerPrefsManager.HasKey("Music_Volume") )
		{
			PlayerPrefsManager.SetString("Music_Volume", DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume.ToString());
		}
		if ( ! PlayerPrefsManager.HasKey("SFX_Volume") )
		{
			PlayerPrefsManager.SetString("SFX_Volume", DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel.ToString());
		}
	}
	
	#region private functions
	/// <summary>
	/// Runs only on switch-off. If both volumes are already 0, both restore values become 1 so
	/// switching on is audible. Otherwise the current values are kept as they are, so music 0 and
	/// SFX 0.6 are remembered as 0 and 0.6.
	/// </summary>
	static void RememberSoundSettingsBeforeSwitchOff(bool value)
	{
		if (!value)
		{
			_beforeSwitchOffPlaylistVolume = DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume <= 0 && DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel <= 0 ? 1f : DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume;
			_beforeSwitchOffEffectsVolume = DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel <= 0 && DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume <= 0 ? 1f : DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel;
		}
	}
	
	public static void SaveSoundSettings()
	{
		PlayerPrefsManager.SetString("Music_Volume", DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume.ToString());
		PlayerPrefsManager.SetString("SFX_Volume", DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel.ToString());
	}
	
	/// <summary>
	/// Writes a volume only when it differs from the requested value.
	/// </summary>
	static void CheckMasterAudioVolume(float musicVolume, float effectsVolume)
	{
		if (DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume != musicVolume)
		{
			SetPlaylistMasterVolume(musicVolume);
		}
		if (DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel != effectsVolume)
		{
			SetGlobalSFXVolume(effectsVolume);
		}
	}
	#endregion
	
	#region DarkTonic functions
	private static void SetPlaylistMasterVolume(float val) {
		DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = val;
	}
	private static void SetGlobalSFXVolume(float val) {
		// The SFX volume is set through MasterAudioConstants rather than directly on MasterAudio.
		MasterAudioConstants.SetGlobalSFXValue(val);
	}
	#endregion
	
}
