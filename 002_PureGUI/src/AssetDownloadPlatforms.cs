/// <summary>
/// Bit flags for asset download platforms; ALL is zero, so it has no bit set.
/// </summary>
[System.Flags]
public enum AssetDownloadPlatforms
{
	ALL		= 0x00,
	ANDROID	= 0x01,
	IPHONE	= 0x02,
	CANVAS	= 0x04,
	AMAZON	= 0x08,
	WP8		= 0x10,
	SAMSUNG	= 0x20,
}
