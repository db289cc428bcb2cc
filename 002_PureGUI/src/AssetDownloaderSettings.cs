/*
 * Stores the asset download quality as an integer player preference.
 */
using System;

public static class AssetDownloaderSettings
{
	public static string ASSET_DOWNLOADER_SETTINGS_QUALITY_PLAYER_PREF_NAME = "ASSET_DOWNLOADER_SETTINGS_QUALITY";

	/// <summary>
	/// Returns the saved quality when it is a defined enum value. A missing pref gives AUTO
	/// silently; an undefined number such as 42 logs a warning and also gives AUTO.
	/// </summary>
	public static EAssetDownloaderSettingsQuality GetQuality()
	{
		int? intValue = PlayerPrefsManager.GetIntValue(ASSET_DOWNLOADER_SETTINGS_QUALITY_PLAYER_PREF_NAME);
		if (intValue.HasValue)
		{
			if (Enum.IsDefined(typeof(EAssetDownloaderSettingsQuality), intValue.Value))
			{
				return (EAssetDownloaderSettingsQuality)intValue.Value;
			}
			zalleZo.Warn("AssetDownloaderSettings/GetQuality", "Unknown enum varaible for quality: " + intValue + ". Returning auto.");
		}
		return EAssetDownloaderSettingsQuality.AUTO;
	}

	public static void SetQuality(EAssetDownloaderSettingsQuality quality)
	{
		zalleZo.Info("AssetDownloaderSettings/SetQuality", "Setting quality to " + quality.ToString());
		PlayerPrefsManager.SetInt(ASSET_DOWNLOADER_SETTINGS_QUALITY_PLAYER_PREF_NAME, (int)quality);
	}
}
