/*
 * Loads AssetBundles one at a time and keeps each loaded bundle in a dictionary keyed by url
 * followed by version. A URL goes through WWW cache-or-download, and a file path is read into
 * memory and loaded asynchronously. downloadAssetBundle is a coroutine: it waits for any running
 * unload job, stops early if the key already holds a bundle, and records a per-key error string in
 * LastErrors on failure. The static www and assetBundleCreateRequest fields hold the request in
 * flight, so a new call or StopCurrentDownload can unload it first. An unfinished WWW that is
 * being stopped goes to a job that waits up to MAX_DOWNLOAD_TIME_SECONDS before unloading and
 * disposing it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Collections;
using System;
using Debug = UnityEngine.Debug;

public static class AssetBundleManager
{
    /// <summary>
    /// One entry per key. seconds_to_download is the load time rounded to whole seconds.
    /// </summary>
    class AssetBundleRef
    {
        public AssetBundle assetBundle = null;
        public int version;
        public string url;
        public int seconds_to_download;
        public AssetBundleRef(string strUrlIn, int intVersionIn)
        {
            url = strUrlIn;
            version = intVersionIn;
        }
    };
    static AssetBundleManager()
    {
        dictAssetBundleRefs = new Dictionary<string, AssetBundleRef>();
        LastErrors = new Dictionary<string, string>();
        www = null;
        dictAssetBundleRefs = new Dictionary<string, AssetBundleRef>();
    }

    const float MAX_DOWNLOAD_TIME_SECONDS = 10;

    static Dictionary<string, AssetBundleRef> dictAssetBundleRefs;
    static Dictionary<string, string> LastErrors;

    /// <summary>
    /// Builds the same key as keyName, e.g. "a.bundle" with version 3 gives "a.bundle3". Returns
    /// null for an unknown key or for an entry holding a null bundle.
    /// </summary>
    public static AssetBundle getAssetBundle(string url, int version)
    {
        string keyName = url + version;
        AssetBundleRef abRef;
        if (dictAssetBundleRefs.TryGetValue(keyName, out abRef))
            return abRef.assetBundle;
        else
            return null;
    }

    /// <summary>
    /// Asks only Unity's cache. It says nothing about whether this manager has the bundle loaded.
    /// </summary>
    public static bool IsWWWCached(string url, int version)
    {
        return Caching.IsVersionCached(url, version);
    }

    /// <summary>
    /// Null when no attempt for this key has failed, or when the last one succeeded.
    /// </summary>
    public static string GetLastError(string url, int version)
    {
        string keyName = url + version;
		if (LastErrors.ContainsKey (keyName))
			return LastErrors[keyName];
		return null;
    }

    /// <summary>
    /// The remote request in flight. It is cleared when its coroutine finishes or when
    /// StopCurrentDownload runs.
    /// </summary>
    static WWW www = null;
    static AssetBundleCreateRequest assetBundleCreateRequest;
    public static IEnumerator downloadAssetBundle(string url, int version, bool localTransport = false)
    {
        // Waits for a pending unload job so its bundle is gone before a new load starts.
        while (JobHelper.is_running(_downloadBundleAndUnloadJob))
            yield return null;
        
        WWW w = null;
        WWW lWWW = null;
        w = localTransport ? lWWW : www;
        string key_name = keyName(url, version);
        bool has_key = dictAssetBundleRefs.ContainsKey(key_name);
        // A key that holds a null bundle falls through and is removed, then reloaded below.
        if (has_key && getAssetBundle(url, version) != null)
        {
            yield break;
        }

        // A request still referenced is awaited, and its bundle is unloaded so it does not stay
        // loaded next to the new one.
        if (w != null)
        {
            yield return w;

            if (string.IsNullOrEmpty(w.error) && w.assetBundle != null)
            {
                w.assetBundle.Unload(true);
            }

            if (www == w)
                www = null;
            w = null;
        }

        if (has_key)
            dictAssetBundleRefs.Remove(key_name);

        // Anything containing a scheme separator goes through the cache. Any other string is
        // opened as a file path.
        if (url.Contains("://"))
        {
            using (var temp_www = WWW.LoadFromCacheOrDownload(url, version))
            {
                w = temp_www;
                www = temp_www;
                DateTime start = DateTime.Now;
                yield return w;
                // If a stop started an unload job during the wait, this download is discarded and
                // nothing is stored.
                if (JobHelper.is_running(_downloadBundleAndUnloadJob))
                {
                    UnloadBundleDisposeWWWAndKillUnloadBundleJob(w);
                    if (www == w)
                        www = null;
                    yield break;
                }
                TimeSpan downloaded_in_time = DateTime.Now - start;
                if (w != null)
                {
                    // A failed request is stopped through CheckWWWAssetBundleUnload, and its error
                    // is kept for GetLastError.
                    if (w.error != null)
                    {
                        LastErrors[key_name] = w.error;
                        CheckWWWAssetBundleUnload(w);
                    }
                    else if (w.assetBundle == null)
                    {
                        LastErrors[key_name] = "www.assetBundle is null";
                    }
                    else
                    {
                        // A success clears any earlier error for this key.
                        var lastError = GetLastError(url, version);
                        if (lastError != null)
                            LastErrors.Remove(key_name);
                        if (!dictAssetBundleRefs.ContainsKey(key_name))
                        {
                            AssetBundleRef abRef = new AssetBundleRef(url, version);
                            abRef.assetBundle = w.assetBundle;
                            // Rounded to the nearest second, e.g. 2.6 s is stored as 3.
                            abRef.seconds_to_download = Convert.ToInt32(downloaded_in_time.TotalSeconds);
                            dictAssetBundleRefs.Add(key_name, abRef);
                        }
                        else
                            zalleZo.Warn("downloadAssetBundle", "Trying to load assetbundle twice: " + key_name);
                    }
                }
            }
            if (www == w)
                www = null;
            w = null;
        }
        else
        {
            // Only one in-memory request is tracked. A previous one is awaited and its bundle
            // unloaded before the next file is read.
            var previousRequest = assetBundleCreateRequest;
            if (previousRequest != null)
            {
                if (previousRequest.assetBundle == null || !previousRequest.isDone)
                    yield return previousRequest;

                if (previousRequest.assetBundle != null)
                {
                    previousRequest.assetBundle.Unload(true);
                    zalleZo.Info("AssetBundleManager", "downloadAssetBundle -> Asset bundle has just been unloaded");
                    yield return null;
                }

                if (assetBundleCreateRequest == previousRequest)
                    assetBundleCreateRequest = null;
            }

            DateTime start = DateTime.Now;
            // The whole file is read into a byte array before LoadFromMemoryAsync, so memory holds
            // both the bytes and the bundle while it loads.
            using (FileStream file = File.OpenRead(url))
            using (BinaryReader reader = new BinaryReader(file))
            {
                byte[] fileBytes = StreamUtils.ReadAllBytes(reader);
                var request = AssetBundle.LoadFromMemoryAsync(fileBytes);
                assetBundleCreateRequest = request;

                yield return request;
                var assetBundle = request.assetBundle;
                if (assetBundleCreateRequest == request)
                    assetBundleCreateRequest = null;
                TimeSpan downloaded_in_time = DateTime.Now - start;
                AssetBundleRef abRef = new AssetBundleRef(url, version);
                abRef.assetBundle = assetBundle;
                abRef.seconds_to_download = Convert.ToInt32(downloaded_in_time.TotalSeconds);
                dictAssetBundleRefs.Add(key_name, abRef);
            }
        }
    }

    /// <summary>
    /// Unloads and forgets the entry. allObjects is passed to AssetBundle.Unload, where true also
    /// destroys objects loaded from the bundle.
    /// </summary>
    public static void Unload(string url, int version, bool allObjects)
    {
        string keyName = url + version;
        AssetBundleRef abRef;
        if (dictAssetBundleRefs.TryGetValue(keyName, out abRef))
        {
            if (abRef.assetBundle != null)
                abRef.assetBundle.Unload(allObjects);
            abRef.assetBundle = null;
            dictAssetBundleRefs.Remove(keyName);
        }
    }

    /// <summary>
    /// Exceptions while stopping are only reported as warnings, so callers never see them.
    /// </summary>
    public static void StopCurrentDownload()
    {
        try
        {
            if (www != null)
            {
                CheckWWWAssetBundleUnload(www);
                www = null;
            }
        }
        catch (Exception ex)
        {
            zalleZo.Warn("StopCurrentDownload", ex.Message);
        }
    }

    /// <summary>
    /// A finished request is unloaded and disposed at once. An unfinished one replaces any running
    /// unload job with a new job that waits for it, and downloadAssetBundle blocks on that job
    /// before starting.
    /// </summary>
    private static void CheckWWWAssetBundleUnload(WWW w)
    {
        try
        {
            if (w != null)
            {
                if (w.isDone)
                    UnloadBundleDisposeWWWAndKillUnloadBundleJob(w);
                else
                {
                    JobHelper.kill_job(_downloadBundleAndUnloadJob);
                    _downloadBundleAndUnloadJob = Job.make(DownloadBundleAndUnload(w), true);
                }
            }
        }
        catch (Exception ex)
        {
            zalleZo.Error("[AssetBundleManager]", "CheckAssetBundleUnload -> unkown error : " + ex.ToString());
        }
    }

    /// <summary>
    /// Unloads the bundle only when the request succeeded and produced one, but disposes any
    /// non-null request.
    /// </summary>
    private static void UnloadBundleAndDisposeWWW(WWW w)
    {
        if (w != null && string.IsNullOrEmpty(w.error) && w.assetBundle != null)
        {
            w.assetBundle.Unload(true);
        }

        if (w != null)
        {
            w.Dispose();
            w = null;
        }
    }

    private static Job _downloadBundleAndUnloadJob = null;
    private static IEnumerator DownloadBundleAndUnload(WWW w)
    {
        // Waits until the request is done or 10 s of realtime pass, then cleans up either way. For
        // example, a wait started at 50.0 s gives up at 60.0 s.
        var targetTime = Time.realtimeSinceStartup + MAX_DOWNLOAD_TIME_SECONDS;
        while (w != null && !w.isDone && Time.realtimeSinceStartup < targetTime)
            yield return null;
        
        UnloadBundleDisposeWWWAndKillUnloadBundleJob(w);
    }

    /// <summary>
    /// Clearing the job field lets the is_running checks in downloadAssetBundle stop blocking.
    /// </summary>
    private static void UnloadBundleDisposeWWWAndKillUnloadBundleJob(WWW w)
    {
        UnloadBundleAndDisposeWWW(w);
        JobHelper.kill_job(_downloadBundleAndUnloadJob);
        _downloadBundleAndUnloadJob = null;
    }

    private static string keyName(string url, int version)
    {
        return url + version.ToString();
    }
}
