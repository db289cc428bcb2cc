/// <summary>
/// The asset quality chosen in the settings; kept in the prefs by number.
/// </summary>
public enum EAssetDownloaderSettingsQuality
{
	AUTO,
	LOW,
	MEDIUM,
	HIGH
}
