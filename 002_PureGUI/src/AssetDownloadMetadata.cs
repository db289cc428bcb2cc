/*
 * A plain data record for one downloadable asset bundle. It holds where to fetch the bundle, its
 * download type per platform, the processor that applies it, and progress state such as the loaded
 * bundle, retry count and last error.
 */
using UnityEngine;

public class AssetDownloadMetadata
{
	public string bundle_name;

	public bool downloaded;

	public AssetBundle bundle;

	public bool unload_bundle_after_process_asset = true;

	public bool applied;

	public AssetDownloadType android_download_type;

	public AssetDownloadType wsa_download_type;

	public AssetDownloadType steam_download_type;

	public AssetDownloadType canvas_download_type;

	public string bundle_url;

	public IAssetDownloadProcessor processor;

	public int? forced_version;

	public Platforms[] platforms;

	public EAssetDownloaderSettingsQuality quality;

	public int retry_count;

	public string last_error;
}
