/*
 * A shared coroutine that loads a named Texture2D from a bundle asynchronously and passes it to a
 * callback with a success flag. An absent asset is logged only when should_contain_asset is true.
 * On every path, one extra frame passes before the callback runs.
 */
using System.Collections;
using UnityEngine;

public class AssetDownloaderMaterialManagerBase
{
	protected IEnumerator GetTexture(AssetDownloadMetadata metadata, AssetBundle bundle, string texture_name, bool should_contain_asset, System.Action<Texture2D, bool> cb)
	{
		Texture2D texture = null;
		if (bundle != null)
		{
			if (bundle.Contains(texture_name))
			{
				AssetBundleRequest request = bundle.LoadAssetAsync(texture_name, typeof(Texture2D));
				yield return request;
				texture = (request.asset as Texture2D);
			}
			else if (should_contain_asset)
			{
				zalleZo.Error(this, "Error processing bundle " + metadata.bundle_name + " - bundle does't contain asset " + texture_name);
			}
		}
		else
		{
			zalleZo.Error(this, "Error processing bundle " + metadata.bundle_name + " - bundle is null");
		}
		yield return null;
		cb(texture, texture != null);
	}
}
