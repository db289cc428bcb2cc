/*
 * Downloads images that pass WebUtils.check_supported_external_image into Texture2D objects,
 * sharing one download among all requests for the same URL. Load registers a Loader in
 * _loading_list and starts a Job running fetchImage, which downloads, optionally resizes and ends
 * in completionHandler; that calls every callback of the matching Loaders and removes them. Stop
 * and StopAllUnless kill the job and drop the Loader, so its callbacks never run. The string
 * overload of Load can also keep results in _texturesPool, keyed by URL, until ClearPool destroys
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Asynchronous Download Texture Manager
/// </summary>
public class TextureDownloadManager : MonoSingleton<TextureDownloadManager>
{
	protected class Loader
	{
		/// <summary>
		/// Every caller waiting on this URL; all of them receive the same Texture2D, or null when
		/// the download fails.
		/// </summary>
		public List<Action<Texture2D>> callbacks;
		public Job job;
		public DownloadElement el;

		public Loader()
		{
			callbacks = new List<Action<Texture2D>>();
		}

		public void on_load_complete(Texture2D texture)
		{
			foreach (var cb in callbacks) cb(texture);
		}
	}

	public class DownloadElement
	{
		public string url;
		public int newWidth = -1;
		public int newHeight = -1;
		public WWW www;
	}

	/// <summary>
	/// Keyed by URL; filled only by the string Load overload with addToPool set.
	/// </summary>
	Dictionary<string, Texture2D> _texturesPool = new Dictionary<string, Texture2D>();
	protected List<Loader> _loading_list = new List<Loader>();

	public Texture2D GetFromPool(string url)
	{
		return !_texturesPool.ContainsKey(url) ? null : _texturesPool[url];
	}

	public void ClearPool()
	{
		foreach (var q in _texturesPool)
		{
			// Destroys the textures themselves, so any caller still holding one ends up with a
			// destroyed object.
			Destroy(q.Value);
		}

		_texturesPool.Clear();
	}

	/// <summary>
	/// Loads Texture2D object with parameters specified in DownloadElement
	/// &newWidth, &newHeight are optional param of the DownloadElement
	/// defaul values is -1, -1 which means to not resize downloaded texture
	/// </summary>
	/// <param name="el">El.</param>
	/// <param name="cb">Cb.</param>
	public void Load(DownloadElement el, Action<Texture2D> cb)
	{
		Loader loader = new Loader();
		loader.el = el;
		loader.callbacks.Add(cb);

		// Matching is by URL alone: a second request with other sizes joins the running download
		// and gets the first request's size.
		var c = _loading_list.Where(arg => arg.el.url == el.url);

		if (c.Count() == 0)
		{
			_loading_list.Add(loader);
			loader.job = new Job(fetchImage(el), true);
		}
		else
		{
			foreach (Loader _loader in c) _loader.callbacks.Add(cb);
		}
	}

	public void Load(string url, int width, int height, bool addToPool, Action<Texture2D, string> cb)
	{
		var el = new DownloadElement();
		el.url = url;
		el.newWidth = width;
		el.newHeight = height;
		Load(el, (texture) => {

			if (addToPool && !_texturesPool.ContainsKey(url) && texture != null)
			{
				_texturesPool.Add(url, texture);
			}
			
			// The name is the URL, set in fetchImage.
			if (cb != null) cb(texture, (texture == null) ? null : texture.name);
		});
	}

	public void Stop(string url)
	{
		// ToList is needed because StopAndKillLoader removes entries from _loading_list while it
		// is iterated.
		var l = _loading_list.Where(arg => arg.el.url == url).ToList();
		foreach (var loader in l)
		{
			StopAndKillLoader(loader);
		}
	}

	private void StopAndKillLoader(Loader loader)
	{
		loader.job.kill();
		if (loader.el.www != null) loader.el.www.Dispose();
		_loading_list.Remove(loader);
	}

	IEnumerator fetchImage(DownloadElement el)
	{
		if (!WebUtils.check_supported_external_image(el.url))
		{
			zalleZo.Error(this, "External image must be png or jpeg!");
			completionHandler(el, null);
			yield break;
		}

		var www = new WWW(el.url);
		el.www = www;
		yield return www;
		Texture2D texture = null;

		if (www.error != null)
		{
			zalleZo.Debug(this, "Error attempting to load profile image: " + www.error);
		}
		else
		{
			texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
			www.LoadImageIntoTexture(texture);
			www.Dispose(); 
			texture.name = el.url;

			bool resized = false;

			// A side of -1 keeps the original; e.g. a 256x256 image with newWidth 128 and
			// newHeight -1 gives nw 128 and nh 256.
			if (el.newWidth != -1 || el.newHeight != -1)
			{
				int nw = (el.newWidth >= 0) ? el.newWidth : texture.width;
				int nh = (el.newHeight >= 0) ? el.newHeight : texture.height;

				if (texture.width != el.newWidth || texture.height != el.newHeight)
				{
					yield return StartCoroutine(TextureScaler.Scale(texture, nw, nh, true, 1000));
					resized = true;
				}
			}

			// Apply(false, true) uploads without mipmaps and drops the CPU-side copy; resized
			// textures skip this step here.
			if (!resized)
			{
				texture.Apply(false, true);
			}
		}

		completionHandler(el, texture);
	}

	private void completionHandler(DownloadElement el, Texture2D texture)
	{
		if (el == null) return;

		List<Loader> loaders = _loading_list.Where(loader => loader != null && loader.el.url == el.url).ToList();

		foreach (var loader in loaders)
		{
			loader.on_load_complete(texture);

			if (loader.el.www != null) loader.el.www.Dispose();
			_loading_list.Remove(loader);
		}
	}

	public void StopAllUnless(List<string> urls_to_skip)
	{
		foreach (Loader loader in _loading_list.ToList())
		{
			if (urls_to_skip.IndexOf(loader.el.url) == -1)
			{
				StopAndKillLoader(loader);
			}
		}
	}
}
