/// <summary>
/// Where an asset comes from.
/// </summary>
public enum AssetDownloadType
{
	None,
	StreamingAssets
}
