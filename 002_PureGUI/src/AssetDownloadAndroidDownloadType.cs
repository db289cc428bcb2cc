/// <summary>
/// Lists the two ways Android assets can be downloaded: JAR or NET.
/// </summary>
public enum AssetDownloadAndroidDownloadType
{
	JAR,
	NET,
}
