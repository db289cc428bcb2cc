using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One resource being loaded: from Resources/ (local) or an asset bundle at a URL (remote). There
/// is one handle a path, so a second request for the same path gets the first handle back.
/// </summary>
public class ResourceDownloadHandle
{
	private static readonly Dictionary<string, ResourceDownloadHandle> _handles = new Dictionary<string, ResourceDownloadHandle>();

	public Uri Uri;
	public int bundleVersion;
	public CallbackResourceDownload Callback;
	public ResourceDownloadState State;
	public bool FromCache;
	public string Error;
	public AssetBundle Asset;
	public GameObject RequestedAsset;
	public GameObject ReplacementAsset;

	public static ResourceDownloadHandle GetHandle(string path, bool remote, int version)
	{
		ResourceDownloadHandle handle;
		if (!_handles.TryGetValue(path, out handle))
		{
			handle = new ResourceDownloadHandle();
			if (remote)
				handle.Uri = new Uri(path);
			_handles[path] = handle;
		}
		handle.bundleVersion = version;
		return handle;
	}
}
