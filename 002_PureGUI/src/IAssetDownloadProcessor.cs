using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Applies a downloaded asset bundle; cb tells whether it was applied.
/// </summary>
public interface IAssetDownloadProcessor
{
	IEnumerator process_asset(AssetDownloadMetadata metadata, AssetBundle bundle, Action<bool> cb);

	void KillJobs();
}
