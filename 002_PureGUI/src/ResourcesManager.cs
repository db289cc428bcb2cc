using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Diagnostics;

/// <summary>
/// Resource manager
/// </summary>
public partial class ResourcesManager : MonoSingleton<ResourcesManager>
{
	private string _cachePath;
}

public partial class ResourcesManager
{
	private const string PATH_MAPPING_SECTION = "prefab_paths_mapping";
    #region CONSTS
    //  PATHS AS DEFINE

    public const string MAPOBJECTS_FOLDER_NAME = "MapObjects/";
    public const string UNITS_FOLDER_NAME = "Units/";
    public const string EFFECTS_FOLDER_NAME = "Effects/";
    public const string BULLETS_FOLDER_NAME = "Bullets/";
    public const string ICONS_FOLDER_NAME = "Icons/";

    public const string OBSTACLES_FOLDER_NAME = "Obstacles/";
    public const string OTHER_FOLDER_NAME = "Other/";
    public const string PREVIEW_FOLDER_NAME = "Preview/";
    public const string FORMS_UNLOAD_FOLDER_NAME = "FormsThatCanBeUnload/";
    public const string FORMS_FOLDER_NAME = "Forms/";

    public const string DECOR_FOLDER_NAME = "Decor/";
    public const string SHADOW_FOLDER_NAME = "Shadows/";
    public const string SHOP_ITEMS_FOLDER_NAME = "ShopItems/";
    public const string BASIC_EFFECTS_FOLDER_NAME = "BasicEffects/";
    public const string MAPOBJECTS_PROP_FOLDER_NAME = "MapObjectsProp/";
    public const string CUTSCENES_FOLDERNAME = "Cutscenes/";
    public const string ASTEROIDS_FOLDER_NAME = "Asteroids/";
    #endregion

    //
    // static  
    //

    //получить префаб по общей структуре
    public static GameObject GetPrefab(string folder, string code, string asset_version, string postfix = "")
    {
        if (!string.IsNullOrEmpty(postfix))
        {
            postfix = string.Format(".{0}", postfix);
        }
        // The version or postfix only adds dots when one of them is set. For example, "Effects/",
        // "fire", "2", "" gives "Effects/fire.2", and "ShopItems/", "12", "3", "shop_item" gives
        // "ShopItems/12.3.shop_item".
        string formatted = 
            !string.IsNullOrEmpty(asset_version)?
            "{0}{1}.{2}{3}": "{0}{1}{3}";
        string path = 
            string.Format(formatted, folder, code, asset_version, postfix);
        // The mapped path acts only as the fallback. The requested path is always tried first, and
        // the mapping is used when no resource exists there.
        return GetPrefab(path, MapPath(path));
    }

    /// <summary>
    /// Searches the prefab by path. Path is relative to Resources folder.
    /// </summary>
    /// <returns>The prefab.</returns>
    /// <param name="path">Path.</param>
    /// <param name="default_path">Path to default asset</param>
    public static GameObject GetPrefab(string path, string default_path)
    {
        // Until the singleton exists, every lookup returns null instead of loading anything.
        if (!MonoSingleton<ResourcesManager>.isInstantinated)
            return null;

        ResourceDownloadHandle handle = MonoSingleton<ResourcesManager>.get.DownloadSync(path, default_path, null);
        // Here FromCache means Resources.Load found the requested path, not a disk or bundle
        // cache. If it is false, the fallback asset is returned, which may itself be null.
        if (handle.FromCache)
            return handle.RequestedAsset;

        return handle.ReplacementAsset;
    }

    /// <summary>
    /// Searches the prefab for path.
    /// </summary>
    /// <returns>The prefab for path.</returns>
    /// <param name="path">Path.</param>
    public static GameObject FindPrefabForPath(string path)
    {
        return GetPrefab(path, MapPath(path));
    }

    /// <summary>
    /// Mapes the path basing on local config
    /// </summary>
    /// <returns>The path.</returns>
    /// <param name="path">Path.</param>
    private static string MapPath(string path)
    {
        // Before the config is loaded, paths pass through unmapped. Early lookups therefore use
        // only the original path.
        if (!MonoSingleton<Config>.isInstantinated  || !MonoSingleton<Config>.get.ConfigLoaded)
        {
            return path;
        }
        // The config section is keyed by the full resource path. An entry may give an
        // "alternate_path", and without one the original path is kept.
        var path_mapping = MonoSingleton<Config>.get.Value<Dictionary<string, object>>(PATH_MAPPING_SECTION, path);

        if (path_mapping == null)
        {
            return path;
        }

        return path_mapping.GetValueOrDefault("alternate_path", path).ToString();
    }

    /// <summary>
    /// Searches the prefab for effect.
    /// </summary>
    /// <returns>The prefab for effect.</returns>
    /// <param name="code">Code.</param>
    /// <param name="asset_version">Asset version.</param>
    public static GameObject FindPrefabForEffect(string code, string asset_version)
    {
        return GetPrefab(EFFECTS_FOLDER_NAME, code, asset_version);
    }

    public static GameObject FindPrefabForBasicEffect(string code)
    {
        return GetPrefab(BASIC_EFFECTS_FOLDER_NAME, code, string.Empty, string.Empty);
    }

    public static GameObject FindPrefabForMapObjectAttackProp(int code, string asset_version)
    {
        return GetPrefab(MAPOBJECTS_PROP_FOLDER_NAME, code.ToString(), asset_version, "attack_prop");
    }

    /// <summary>
    /// Searches the prefab for bullet.
    /// </summary>
    /// <returns>The prefab for bullet.</returns>
    /// <param name="code">Code.</param>
    /// <param name="asset_version">Asset version.</param>
    public static GameObject FindPrefabForBullet(string code, string asset_version)
    {
        return GetPrefab(BULLETS_FOLDER_NAME, code, asset_version);
    }

    /// <summary>
    /// прфеб для тени
    /// </summary>
    /// <param name="in_prefabName"></param>
    /// <returns></returns>
    public static GameObject FindPrefabForShadow(string in_prefabName)
    {
        string path = string.Format("{0}{1}", SHADOW_FOLDER_NAME, in_prefabName);
        return FindPrefabForPath(path);
    }

    /// <summary>
    /// Searches the prefab for map object.
    /// </summary>
    /// <returns>The prefab for map object.</returns>
    /// <param name="code">code</param>
    /// <param name="asset_version">Asset version.</param>
    public static GameObject FindPrefabForObject(string code, string asset_version)
    {
        if (GlobalConstants.UseTestBuildingsPrefabs)
        {
            // While the test flag is on, every building resolves to one fixed code and the given
            // code is ignored.
            return GetPrefab(MAPOBJECTS_FOLDER_NAME, "7777777", asset_version);
        }
        else
        {
            return GetPrefab(MAPOBJECTS_FOLDER_NAME, code, asset_version);
        }
    }

    /// <summary>
    /// Searches the prefab for icons.
    /// </summary>
    /// <returns>The prefab for map object.</returns>
    /// <param name="code">Code.</param>
    /// <param name="asset_version">Asset version.</param>
    public static GameObject FindPrefabForIcon(string code, string asset_version)
    {
        return GetPrefab(ICONS_FOLDER_NAME, code, asset_version);
    }

    /// <summary>
    /// файнд префаб для астероидов
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    public static GameObject FindPrefabForAsteroid(string code)
    {
        return GetPrefab(ASTEROIDS_FOLDER_NAME, code, string.Empty);
    }

    /// <summary>
    /// Searches the prefab for other objects
    /// </summary>
    /// <returns>The prefab for other object.</returns>
    /// <param name="code">code</param>
    /// <param name="asset_version">Asset version.</param>
    public static GameObject FindPrefabForOtherObj(string code, string asset_version)
    {
        return GetPrefab(OTHER_FOLDER_NAME, code, asset_version);
    }

    /// <summary>
    /// FindПрефав PreviewObj
    /// </summary>
    public static GameObject FindPrefabForPreviewObj(string code, string asset_version)
    {
        return GetPrefab(PREVIEW_FOLDER_NAME, code, asset_version);
    }

    /// <summary>
    /// FindПрефав OstacleObj
    /// </summary>
    public static GameObject FindPrefabForOstacleObj(string code, string asset_version)
    {
        return GetPrefab(OBSTACLES_FOLDER_NAME, code, asset_version);
    }

    public static GameObject FindPrefabForDecorObj(string code, string asset_version)
    {
        return GetPrefab(DECOR_FOLDER_NAME, code, asset_version);
    }

    /// <summary>
    /// фаинд префаб итемс для магазина
    /// </summary>
    public static GameObject FindPrefabForShopItemObj(string code, string asset_version)
    {
        return GetPrefab(SHOP_ITEMS_FOLDER_NAME, code, asset_version, "shop_item");
    }

    /// <summary>
    /// FindПрефав формы
    /// </summary>
    public static GameObject FindPrefabForForm(string name)
    {
        string path = string.Format("{0}{1}", FORMS_FOLDER_NAME, name);
        // Forms skip path mapping, so the fallback is the same path.
        return GetPrefab(path, path);
    }

    /// <summary>
    /// Searches the prefab for unit.
    /// </summary>
    /// <returns>The prefab for unit.</returns>
    /// <param name="code">Code</param>
    /// <param name="asset_version">Asset version.</param>
    public static GameObject FindPrefabForUnit(string code, string asset_version)
    {
        if (GlobalConstants.UseTestUnitsPrefabs)
        {
            // While the test flag is on, every unit resolves to one fixed code and the given code
            // is ignored.
            return GetPrefab(UNITS_FOLDER_NAME, "7777777", asset_version);
        }
        else
        {
            return GetPrefab(UNITS_FOLDER_NAME, code, asset_version);
        }
    }
    #region Memory Cleanup

    private long memory_used;
    private int memory_freed;

    public void CleanupMemory()
    {
        try
        {
            memory_freed = 0;
            // This is the baseline working set. The later deltas are measured against it.
            memory_used = Process.GetCurrentProcess().WorkingSet64;
        }
        catch (Exception exc){
            zalleZo.Error(exc);
        }
        ObjectsPool.instance.reset(false);
        SharedScrollItemsPool.Clear();
        StartCoroutine(UnloadUnusedAssets());
    }

    public IEnumerator UnloadUnusedAssets()
    {
        try
        {
            // StartCoroutine runs this part at once, so this delta covers only the pool resets
            // done in CleanupMemory. It goes negative if the working set grew.
            memory_freed = (int)(memory_used - Process.GetCurrentProcess().WorkingSet64);
            memory_used = Process.GetCurrentProcess().WorkingSet64;
        }
        catch(Exception exc)
        {
            zalleZo.Error(exc);
        }

        // This waits one frame, so objects destroyed during this frame are gone before unused
        // assets are collected.
        yield return null;
        // Assets still referenced from the pools would not be released, which is why the pools are
        // cleared before this coroutine starts.
        yield return Resources.UnloadUnusedAssets();

        try
        {
            // The managed heap is collected after the asset unload, so references freed by the
            // unload count too.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            // The reported figure is the pool-reset delta plus the drop since the second sample.
            MonoSingleton<StatUtils>.get.sendMemoryFreed(memory_freed + (int)(memory_used - Process.GetCurrentProcess().WorkingSet64));

        }
        catch (Exception exc)
        {
            zalleZo.Error(exc);
        }
    }
    #endregion

    #region DOWNLOAD WITH CACHING

    ///there is not need for ie: #region DOWNLOAD to have SAME DEFINE like #endregion DOWNLOAD,
    ///this is standart; #region no need to correlate with #endregion dedicated for that area,
    ///this is only interesting from formatting point of view.

    /// <summary>
    /// Download the specified url and cb.
    /// </summary>
    /// <returns>The download.</returns>
    /// <param name="url">URL.</param>
    /// <param name="cb">Cb.</param>
    /// <param name="version">Version. Should be incremented manually when resource changes to break cache</param>
    public void Download(string url, CallbackResourceDownload cb, int version = 0)
    {
        MonoSingleton<StatUtils>.get.assetNeeded(url);
        ResourceDownloadHandle handle = ResourceDownloadHandle.GetHandle(url, true, version);
        handle.Callback = cb;
        // This is checked before the download starts, so the statistics can tell cache hits from
        // network fetches. A version that is not cached forces a new download.
        handle.FromCache = Caching.IsVersionCached(url, version);
        StartCoroutine(DownloadRoutine(handle));
    }

    /// <summary>
    /// Download the specified url and handle.
    /// </summary>
    /// <returns>The download.</returns>
    /// <param name="url">URL.</param>
    /// <param name="handle">Handle.</param>
    public void Download(string url, ResourceDownloadHandle handle)
    {
        StartCoroutine(DownloadRoutine(handle));
    }

    /// <summary>
    /// Downloads synchronously. Uses Resources.Load
    /// For resources in Resources folder only
    /// </summary>
    /// <returns>The download.</returns>
    /// <param name="path">Path.</param>
    /// <param name="default_path">Default path.</param>
    /// <param name="cb">Cb.</param>
    public ResourceDownloadHandle DownloadSync(string path, string default_path, CallbackResourceDownload cb)
    {
        ResourceDownloadHandle handle = ResourceDownloadHandle.GetHandle(path, false, 0);

        // A handle that already carries a replacement asset is returned as is, and the requested
        // path is not loaded again.
        if (handle.ReplacementAsset != null)
        {
            return handle;
        }

        GameObject result = Resources.Load(path) as GameObject;
        handle.RequestedAsset = result;

        if (result != null)
        {
            handle.FromCache = true;
        }
        else
        {
            handle.FromCache = false;
            handle.ReplacementAsset = Resources.Load(default_path) as GameObject;
        }

        return handle;
    }

    private bool HandleDownload(ResourceDownloadHandle handle, WWW www)
    {
        if (www.error != null)
        {
            handle.Error = www.error;
            return false;
        }

        // The bundle is taken only after the request finished without error. A null bundle is
        // still reported as a failure below.
        handle.Asset = www.assetBundle;

        if (www.error != null)
        {
            handle.Error = www.error;
            return false;

        }
        if (handle.Asset == null)
        {
            handle.Error = "Failed to load asset bundle";
            return false;
        }
        return true;
    }

    private IEnumerator DownloadRoutine(ResourceDownloadHandle handle)
    {
        Uri url = handle.Uri;

        if(!handle.FromCache)
        {
            // The begin-download statistic is sent only when the bundle is not already cached for
            // this version.
            MonoSingleton<StatUtils>.get.assetBeginDownload(string.Empty);
        }
        // The bundle version is part of the cache key. Raising it makes the bundle download again
        // even if an older copy is cached.
        WWW request = WWW.LoadFromCacheOrDownload(url.AbsoluteUri, handle.bundleVersion);

        // Waiting for completion
        yield return request;

        // Handling end of loading
        handle.State = HandleDownload(handle, request) ? ResourceDownloadState.Success : ResourceDownloadState.Failure;

        // Sending statics
        if (handle.State == ResourceDownloadState.Failure)
        {
            MonoSingleton<StatUtils>.get.assetDownloadFailed(string.Empty, string.Empty);
        }
        else
        {
            if (handle.FromCache)
            {
                MonoSingleton<StatUtils>.get.assetReceivedFromCache(string.Empty);
            }

            if (!handle.FromCache)
            {
                MonoSingleton<StatUtils>.get.assetReceivedFromWWW(string.Empty);
            }
        }

        // The callback runs for both success and failure. Callers must check State or Error before
        // using Asset.
        HandleCallback(handle);
    }

    private void HandleCallback(ResourceDownloadHandle handle)
    {
        // Handles without a callback finish silently. Their result is seen only through the
        // handle.
        if (handle.Callback != null)
        {
            handle.Callback(handle);
        }
    }
    #endregion
}
