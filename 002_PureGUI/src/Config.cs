/*
 * Holds the game configuration and the current locale's strings as JSON dictionaries, loads both
 * from disk caches or the network, and keeps per-class buff percentages. LoadMainConfig fetches
 * each config part, deep-merges it into config and records its md5, which CheckConfig later
 * compares with the server's last response. ConfigLoaded is set only at the end of that load,
 * releasing callbacks queued by waitForConfigOrExecuteImmediately. Locale files go through Load,
 * which reuses a cached file when its md5 matches and otherwise downloads, decrypts, decompresses
 * and caches it. InitBuffs fills static caches that GetBuffedValueForItem and GetBuffedValueOfVal
 * read, so it must run before those lookups return buffed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

public class Config : MonoSingleton<Config> {
    // Map coordinates per map cell; config distances such as AttackRange are in map coordinates.
    public const int CellSize = GlobalConstants.CellSizeUnit;

    /// <summary>
    /// Percent base for buff multipliers: a cached field starts at 100, meaning the value is left
    /// unchanged.
    /// </summary>
    private const int ONE_HUNDRED_PERCENT = 100;

    private bool _configLoaded = false;
    private bool _localeLoaded = false;
    private string _currentLocale;
    private bool _localeIsReloading = false;

    private Job _loadLocaleJob;
    private Job _loadConfigPartsJob;

    public Dictionary<string, object> config = new Dictionary<string, object>();
    public float ConfigDeserializationTime = 0;
    public float ConfigDecryptingTime = 0;
    public float ConfigJsonTime = 0;
    public float ConfigUnzippingTime = 0;
    public float ConfigTotalDeserializationTime = 0;

    /// <summary>
    /// Number of download tries Load makes for one file before it gives up and passes null JSON on.
    /// </summary>
    private readonly int _maxFileLoadingAttempts = 10;

    private Dictionary<string, object> _locale = new Dictionary<string, object>();

    /// <summary>
    /// md5 of each config part merged by ApplyConfig; CheckConfig treats the config as current only
    /// when every part in the last server response is listed here.
    /// </summary>
    private readonly List<string> _configsCaches = new List<string>();

    /// <summary>
    /// Built by MapClassToCodes after all parts load: each class string from an entry's "classes"
    /// array maps to the codes of the entries that list it, across items, units, heroes and
    /// heroes_perks.
    /// </summary>
    public Dictionary<string, List<string>> classToCode = new Dictionary<string, List<string>>();

    /// <summary>
    /// Per class id, the percentage each buffed field is scaled to; filled by InitBuffs for our
    /// world here and for the opponent's in the next field. Static, so shared by every caller and
    /// valid until the next InitBuffs.
    /// </summary>
    private static Dictionary<int, Dictionary<string, int>> _buffedEffectsCache = new Dictionary<int, Dictionary<string, int>>();
    private static Dictionary<int, Dictionary<string, int>> _opponentBuffedEffectsCache = new Dictionary<int, Dictionary<string, int>>();

    /// <summary>
    /// Buff value with its boost removed: the world's buffs value minus its buffs_boosts value,
    /// clamped to 0..buff_cap, where buff_cap defaults to the buff value itself. Example: buff 30,
    /// boost 10, cap 25 gives Clamp(20, 0, 25) = 20; with no buff_cap the cap is 30 and the result
    /// is still 20. Returns 0 when no config item exists for the code.
    /// </summary>
    public static int GetBuffValueNoBoostNoCap(string buffCode)
    {
        var value = 0;

        var config = LibProcessor.GetConfigItemByCode(buffCode);
        if (config == null) return value;

        var buffValue = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("buffs", buffCode, "value");
        var boostValue = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("buffs_boosts", buffCode, "value");

        value = Mathf.Clamp(buffValue - boostValue, 0, (int)config.GetValueOrDefault("buff_cap", (object)buffValue));
        return value;
    }

    public static int GetBuffCap(string buffCode)
    {
        var value = 0;

        var config = LibProcessor.GetConfigItemByCode(buffCode);
        if (config == null) return value;

        // Returns 0 both for an unknown code and for a config item without buff_cap.
        return (int)config.GetValueOrDefault("buff_cap", (object)0);
    }

    private static void ResetBuffCache()
    {
        _buffedEffectsCache.Clear();
        _opponentBuffedEffectsCache.Clear();
    }

    /// <summary>
    /// Rebuilds both caches from scratch; without the reset, percentages from an earlier call would
    /// keep adding up. The opponent cache stays empty when opponentWorld is null.
    /// </summary>
    public static void InitBuffs(Dictionary<string, object> ourWorld, Dictionary<string, object> opponentWorld = null)
    {
        ResetBuffCache();

        if (ourWorld != null)
        {
            var ourBuffs = ourWorld.GetValueOrDefault("buffs", null) as Dictionary<string, object>;
            // Regular buffs pass their buffs_boosts value as the amount to subtract; the boosts
            // section is then processed on its own with nothing subtracted.
            InitBuffCache(ourBuffs, _buffedEffectsCache, ourWorld, "buffs_boosts");

            ourBuffs = ourWorld.GetValueOrDefault("buffs_boosts", null) as Dictionary<string, object>;
            InitBuffCache(ourBuffs, _buffedEffectsCache, ourWorld, null);
        }

        if (opponentWorld != null)
        {
            var opBuffs = opponentWorld.GetValueOrDefault("buffs", null) as Dictionary<string, object>;
            InitBuffCache(opBuffs, _opponentBuffedEffectsCache, opponentWorld, "buffs_boosts");

            opBuffs = opponentWorld.GetValueOrDefault("buffs_boosts", null) as Dictionary<string, object>;
            InitBuffCache(opBuffs, _opponentBuffedEffectsCache, opponentWorld, null);
        }
    }

    /// <summary>
    /// For each buff whose config names affect_class and amp_field, adds LibModifiers.GetBuffValue
    /// to cache[class][amp_field], which starts at 100. Buff keys must parse as ints, since
    /// int.Parse throws otherwise; non-numeric class ids are skipped. Several buffs on the same
    /// class and field add up, e.g. 100 + 20 + 15 = 135.
    /// </summary>
    private static void InitBuffCache(Dictionary<string, object> buffs, Dictionary<int, Dictionary<string, int>> buffedEffectsCache, Dictionary<string, object> world, string subtract_section )
    {
        if (buffs == null) return;
        foreach (var buff in buffs)
        {
            var buff_config = LibProcessor.GetConfigItemByCode(int.Parse(buff.Key));
            if (buff_config == null) continue;

            var targetClasses = buff_config.GetValueOrDefault("affect_class", null) as string[];
            if (targetClasses == null)
            {
                continue;
            }

            for (var i = 0; i < targetClasses.Length; i++)
            {
                int class_id;
                if (!Int32.TryParse(targetClasses[i].ToString(), out class_id)) continue;
                // The class entry is created even if amp_field turns out empty, so such a class
                // exists with no fields and lookups on it fall back to 100.
                if (!buffedEffectsCache.ContainsKey(class_id))
                {
                    buffedEffectsCache.Add(class_id, new Dictionary<string, int>());
                }

                var amp_field = buff_config.GetValueOrDefault("amp_field", string.Empty).ToString();
                if (string.IsNullOrEmpty(amp_field)) continue;

                if (!buffedEffectsCache[class_id].ContainsKey(amp_field))
                {
                    buffedEffectsCache[class_id].Add(amp_field, ONE_HUNDRED_PERCENT);
                }

                // Both the subtract lookup and GetBuffValue run inside LibModel.ExecuteOnWorld for
                // the world being cached.
                ClassSingleton<LibModel>.get.ExecuteOnWorld(world, () =>
                {
                    int subtract = 0;
                    if (!string.IsNullOrEmpty(subtract_section))
                    {
                        subtract = ClassSingleton<LibModel>.get.Get(subtract_section, buff.Key, "value");
                    }
                    buffedEffectsCache[class_id][amp_field] += LibModifiers.GetBuffValue(buff, buff_config, subtract);
                });
            }
        }
    }

    /// <summary>
    /// When our label, game field or etc properties are modified by buffs, you can use this method
    /// </summary>
    /// <param name="class_id">Which field to modify</param>
    /// <param name="key">Key name or field name, put what you want to modify here</param>
    /// <param name="item">Item holding the original value</param>
    /// <param name="ourWorld">True - our world, False - opponents world</param>
    public static int GetBuffedValueForItem(int class_id, string key, Dictionary<string, object> item, bool ourWorld = true, int defaultValue = 0, bool original = false)
    {
        // Reads key from item (defaultValue if absent) and scales it by the cached percent for
        // class_id; original=true or an uncached class returns the raw value. Integer math
        // truncates: 7 at 115% gives 7*115/100 = 805/100 = 8. The stored value must be a boxed int
        // for the cast to succeed.
        int value = (int)item.GetValueOrDefault(key, (object)defaultValue);

        var buffedEffects = ourWorld ? _buffedEffectsCache : _opponentBuffedEffectsCache;
        if (original || !buffedEffects.ContainsKey(class_id))
        {
            return value;
        }

        // A class with no entry for this key uses 100, leaving the value unchanged.
        return value * buffedEffects[class_id].GetValueOrDefault(key, ONE_HUNDRED_PERCENT) / ONE_HUNDRED_PERCENT;
    }

    /// <summary>
    /// When our label, game field or etc properties are modified by buffs, you can use this method
    /// Same as GetBuffedValueForItem, but gets not item but just value, useful if needed to buff something after initialization
    /// </summary>
    /// <param name="val">Original value</param>
    /// <param name="class_id">Which field to modify</param>
    /// <param name="key">Key name or field name, put what you want to modify here</param>
    /// <param name="ourWorld">True - our world, False - opponents world</param>
    public static int GetBuffedValueOfVal(int val, int class_id, string key, bool ourWorld = true)
    {
        // Same percent lookup as GetBuffedValueForItem, without the item read or the original
        // switch; e.g. val 50 with a cached 130 gives 50*130/100 = 65.
        var buffedEffects = ourWorld ? _buffedEffectsCache : _opponentBuffedEffectsCache;
        if (!buffedEffects.ContainsKey(class_id))
        {
            return val;
        }

        return val * buffedEffects[class_id].GetValueOrDefault(key, ONE_HUNDRED_PERCENT) / ONE_HUNDRED_PERCENT;
    }


    public bool ConfigLoaded
    {
        get { return _configLoaded; }
        set { _configLoaded = value; }
    }

    public bool LocaleLoaded
    {
        get { return _localeLoaded; }
        set { _localeLoaded = value; }
    }

    public string CurrentLocale
    {
        get { return _currentLocale; }
    }

    public bool IsRtlLocale
    {
        get
        {
            // Until a locale has been loaded, the locale is fetched from App on each access (only
            // once App exists), so RTL and hieroglyph checks work before LoadCurrentLocale
            // finishes.
            CheckLocaleNotSafe();
            return RtlLocale(_currentLocale);
        }
    }

    private void CheckLocaleNotSafe()
    {
        if (App.isInstantinated && (_currentLocale == null || !_localeLoaded))
        {
            _currentLocale = (App.get.GetCurrentLocaleNotSafe());
        }
    }

    public static bool RtlLocale(string locale)
    {
        return locale == "ar" || locale == "fa";
    }

    public bool IsHieroglyphLocale
    {
        get
        {
            CheckLocaleNotSafe();
            return HieroglyphLocale(_currentLocale);
        }
    }

    public static bool HieroglyphLocale(string locale)
    {
        return locale == "ko" || locale == "ja" || locale == "zh" || locale == "hi";
    }

    public bool LocaleIsReloading
    {
        get
        {
            return _localeIsReloading;
        }
    }

    /// <summary>
    /// md5 of the loaded locale, set in LoadCurrentLocale's callback and compared by CheckLocale
    /// against the server's value.
    /// </summary>
    public string ConfigHash { get; set; }
    public string LocaleHash { get; set; }

    /// <summary>
    /// Shortcut for config.configs
    /// </summary>
    /// <param name="args">path in configs dictionary</param>
    public T Value<T>(params string[] args) where T : class
    {
        // Lookups go under the top-level "configs" section; before any config is merged this
        // returns null.
        if (!config.ContainsKey("configs"))
        {
            return null;
        }
        return GetValue<T>(config["configs"] as Dictionary<string, object>, args);
    }

    /// <summary>
    /// Shortcut for locale.strings
    /// </summary>
    /// <param name="args">path in locale.strings</param>
    public T Locale<T>(params string[] args) where T : class
    {
        return GetValue<T>(_locale, args);
    }

    /// <summary>
    /// Walks args as nested dictionary keys: every key but the last must lead to another
    /// dictionary, and the last value is returned cast to T. Returns null when a key is missing, an
    /// intermediate value isn't a dictionary, or the value isn't a T. Example:
    /// Value&lt;string[]&gt;("units", "101", "classes") reads config.configs.units.101.classes.
    /// Exceptions are logged with the key path and also yield null.
    /// </summary>
    private T GetValue<T>(Dictionary<string, object> source, params string[] args) where T : class
    {
        try
        {
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (!source.ContainsKey(args[i]))
                    return null;
                source = source[args[i]] as Dictionary<string, object>;
                if (source == null)
                    return null;
            }

            if (!source.ContainsKey(args[args.Length - 1]))
            {
                return null;
            }

            return (args.Length > 0 ? source[args[args.Length - 1]] : source) as T;
        }
        catch (Exception e)
        {
            var builder = new StringBuilder();
            for (var i = 0; i < args.Length; i++)
            {
                builder.Append(args[i]);
                builder.Append(" ");
            }
            zalleZo.Error(this, string.Format("Tried to find keys {0}", builder.ToString()));
            zalleZo.Error(e);
        }
        return null;
    }

    // Shortcut for config.configs.p1.p2.p3 = val
    public void SetValue(string p1, string p2, string p3, object val)
    {
        // Only replaces or adds the leaf; if configs, p1 or p2 is missing or not a dictionary,
        // nothing is created and the call does nothing.
        var configs = config.GetValueOrDefault("configs", null) as Dictionary<string, object>;
        if (configs == null) return;

        var section_1 = configs.GetValueOrDefault(p1, null) as Dictionary<string, object>;
        if (section_1 == null) return;

        var section_2 = section_1.GetValueOrDefault(p2, null) as Dictionary<string, object>;
        if (section_2 == null) return;

        section_2[p3] = val;
    }

    public void LoadFromJSON(string configJson)
    {
        zalleZo.Debug(this, "==> LoadFromJSON");
        var sw = new Stopwatch();
        sw.Start();
        // Replaces the whole config in one step, unlike LoadMainConfig's per-part merge, and
        // leaves _configsCaches and classToCode untouched.
        config = JsonReader.Deserialize<Dictionary<string, object>>(configJson);
        sw.Stop();
        ConfigJsonTime = sw.ElapsedMilliseconds;
        _configLoaded = true;
    }

    internal void ResetLoadedFlags()
    {
        // After this, waitForConfigOrExecuteImmediately defers callbacks until a later load sets
        // the config flag again.
        ConfigLoaded = LocaleLoaded = false;
    }

    private void KillLoadLocaleJob()
    {
        JobHelper.kill_job(_loadLocaleJob);
        _loadLocaleJob = null;
    }

    private void KillLoadConfigPartsJob()
    {
        JobHelper.kill_job(_loadConfigPartsJob);
        _loadConfigPartsJob = null;
    }

    public void KillLoadConfigAndLocaleJobs()
    {
        KillLoadLocaleJob();
        KillLoadConfigPartsJob();
    }

    /// <summary>
    /// Maps the user's locale through configs.locales_map (default "en"), then loads that locale's
    /// file via Load, using the copy under persistentDataPath when its md5 matches. Throws when the
    /// server lists no file for the mapped locale. The coroutine ends when the load job finishes or
    /// is killed; success or failure is reported through localeLoadedCallback. LocaleHash is set
    /// even when loading failed.
    /// </summary>
    public IEnumerator LoadCurrentLocale(string server_url, string user_locale, Dictionary<string, SyncData.SystemResponse.ConfigData> locale_files, Action<bool> localeLoadedCallback = null)
    {
        _localeIsReloading = true;
        _currentLocale = Value<Dictionary<string, object>>("locales_map").GetValueOrDefault(user_locale, "en").ToString();
        if (_currentLocale == null) {
            zalleZo.Warn(this, "Can't find locale, forcing en");
            _currentLocale = "en";
        }
        L10N.Localization = _currentLocale.ToUpper();
        if (!locale_files.ContainsKey(_currentLocale)) {
            _localeIsReloading = false;
            zalleZo.Error(this, "CAN'T FIND LOCALE: " + _currentLocale);
            throw new System.Exception("No locales are provided!");
        }
        zalleZo.Info(this, "Loading locale: " + _currentLocale);

        try
        {
            zalleZo.Debug(this, "Locale data: " + JsonWriter.Serialize(locale_files[_currentLocale]));
        }
        catch (Exception e)
        {
            zalleZo.Error(e);
        }

        string localeFileName = Application.persistentDataPath + "/" + _currentLocale + "_v4.json";
        // Stops any previous locale load so only one job writes _locale and LocaleHash.
        KillLoadLocaleJob();
        bool has_full_url = !string.IsNullOrEmpty(locale_files[_currentLocale].full_url);
        // full_url is used as given; otherwise the relative url is appended to server_url.
        string config_url = !has_full_url ? server_url + locale_files[_currentLocale].url : locale_files[_currentLocale].full_url;
        Stopwatch sw = new Stopwatch();
        sw.Start();
        _loadLocaleJob = new Job(Load(config_url, locale_files[_currentLocale].md5, localeFileName, (load_from_www, localJson, loaded_md5) =>
        {
            _localeIsReloading = false;
            zalleZo.Debug(this, "Loaded local with md5: " + loaded_md5);
            if (!string.IsNullOrEmpty(localJson))
            {
                LoadLocaleFromJSON(localJson);
                if (localeLoadedCallback != null)
                    localeLoadedCallback(true);
            }
            else
            {
                zalleZo.Error(this, "CAN'T LOAD LOCALE: " + _currentLocale);
                if (localeLoadedCallback != null)
                    localeLoadedCallback(false);
                KillLoadLocaleJob();
            }
            LocaleHash = loaded_md5;
            
            sw.Stop();
            // Download time is reported only when the file came from the network, split by URL
            // kind.
            if (load_from_www)
            {
                if (has_full_url)
                {
                    StatUtils.get.configDownloadTimeFullUrl("locale_" + _currentLocale, sw.ElapsedMilliseconds);
                }
                else
                {
                    StatUtils.get.configDownloadTimeRelativeUrl("locale_" + _currentLocale, sw.ElapsedMilliseconds);
                }
            }
        }));
        // KillLoadLocaleJob nulls the job field on failure, which also ends this wait.
        while (_loadLocaleJob != null && _loadLocaleJob.running)
            yield return null;
        _loadLocaleJob = null;
    }

    public void LoadLocaleFromJSON(string configJson)
    {
        _locale = JsonReader.Deserialize<Dictionary<string, object>>(configJson);
        _localeLoaded = true;
    }

    /// <summary>
    /// Reads the encrypted cache file and passes its gzip-decompressed text to postprocessor with
    /// fromWww=false; postprocessor runs from EncryptedFile.LoadData's callback.
    /// </summary>
    public void LoadFromDisc(string fileName, string md5, Action<bool, string, string> postprocessor)
    {
        EncryptedFile.LoadData(fileName, (data) =>
        {
            zalleZo.Debug(this, "Load cached data: " + fileName);
            postprocessor(false, GZipHelper.get.DecompressImmediatelyToString(data), md5);
        });
    }

    /// <summary>
    /// Config counts as current only if every part md5 in the last server response was merged; a
    /// missing response or part list counts as stale. Failure clears ConfigLoaded, while success
    /// leaves it as it was.
    /// </summary>
    public bool CheckConfig()
    {
        if (App.get.LastResponse == null || App.get.LastResponse.system.configs == null || App.get.LastResponse.system.configs.config_parts == null)
        {
            zalleZo.Debug(this, "Checking config failed - no response" );
            ConfigLoaded = false;
            return false;
        }

        foreach (var part in App.get.LastResponse.system.configs.config_parts)
        {
            if (_configsCaches.Contains(part.Value.md5))
                continue;

            zalleZo.Debug(this, string.Format("Checking config '{0}' md5 failed", part.Key));
            ConfigLoaded = false;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false without changing anything while no locale is loaded. A response without
    /// configs is accepted as current; otherwise the server's md5 for CurrentLocale must equal
    /// LocaleHash.
    /// </summary>
    public bool CheckLocale()
    {
        if (!LocaleLoaded || string.IsNullOrEmpty(CurrentLocale))
            return false;

        if (App.get.LastResponse == null)
        {
            zalleZo.Debug(this, "Checking locale - no response");
            LocaleLoaded = false;
            return false;
        }
        if (App.get.LastResponse.system.configs == null)
        {
            LocaleLoaded = true;
            return true;
        }
        string localeMD5 = App.get.LastResponse.system.configs.locales[CurrentLocale].md5;
        if (localeMD5 != LocaleHash)
        {
            zalleZo.Debug(this, "Checking locale failed: " + localeMD5 + " != " + LocaleHash);
            LocaleLoaded = false;
            return false;
        }
        LocaleLoaded = true;
        return true;
    }

    /// <summary>
    /// Clears earlier state, then loads the parts one at a time: a part found in streamingAssets
    /// under its md5 is read from there, otherwise LoadFromCacheOrDownload fetches it. Parts are
    /// deep-merged into config in listed order. Only after all parts and classToCode are ready is
    /// the loaded flag set, which releases callbacks waiting in waitForConfigOrExecuteImmediately.
    /// </summary>
    public IEnumerator LoadMainConfig(string server_url, SyncData.SystemResponse.Configs configs)
    {
        _configsCaches.Clear();
        classToCode.Clear();
        config = new Dictionary<string, object>();

        foreach (var part in configs.config_parts)
        {
            bool loading = true;
            string config_path = string.Format("{0}/configs/{1}", Application.streamingAssetsPath, part.Value.md5);
            bool fileExists = false;

            fileExists = System.IO.File.Exists(config_path);

            if (fileExists)
            {
                zalleZo.Debug(this, string.Format("Loading config '{0}' from streaming assets", part.Key));

                LoadFromDisc(config_path, part.Value.md5, (fromWww, json, loadedMd5) =>
                {
                    ApplyConfig(json, part.Value.md5);
                    loading = false;
                });
            }
            else
            {
                zalleZo.Debug(this, string.Format("Loading config '{0}' from cash or download", part.Key));
                _loadConfigPartsJob = new Job(LoadFromCacheOrDownload(part.Value, json =>
                {
                    ApplyConfig(json, part.Value.md5);
                    loading = false;
                }));
            }

            // Waits for this part's callback before starting the next one, so merges never
            // interleave.
            while (loading)
            {
                yield return null;
            }
        }

        MapClassToCodes("items");
        MapClassToCodes("units");
        MapClassToCodes("heroes");
        MapClassToCodes("heroes_perks");

        _configLoaded = true;
    }

    private void ApplyConfig(string json, string md5)
    {
        // The part is deserialized in full before merging; only the merge itself is timed.
        var partConfig = JsonReader.Deserialize<Dictionary<string, object>>(json);

        Stopwatch sw = new Stopwatch();

        sw.Start();

        DictionaryUtils.DeepMerge(config, partConfig);

        sw.Stop();

        zalleZo.Debug(this, string.Format("Deep merge for {0} (in ms): {1}", md5, sw.ElapsedMilliseconds));

        _configsCaches.Add(md5);
    }

    /// <summary>
    /// Prefers the persistentDataPath copy named by md5; otherwise downloads from configData.URL,
    /// decrypts, decompresses, saves the file and calls cb with the JSON. A failed download is
    /// logged and retried with no attempt limit, so the coroutine only ends after cb has run.
    /// </summary>
    private IEnumerator LoadFromCacheOrDownload(SyncData.SystemResponse.ConfigData configData, Action<string> cb)
    {
        bool loading = true;

        string fileName = string.Format("{0}/{1}", Application.persistentDataPath, configData.md5);
        if (System.IO.File.Exists(fileName))
        {
            zalleZo.Debug(this, string.Format("Loading config {0} from cache", fileName));
            LoadFromDisc(fileName, configData.md5, (fromWww, json, loadedMd5) =>
            {
                cb(json);
                loading = false;
            });
            while (loading)
            {
                yield return null;
            }
        }

        // Skipped when the cached copy was read, since loading is already false by then.
        while (loading)
        {
            zalleZo.Debug(this, string.Format("Downloading config '{0}' from WWW", configData.URL));

            var www = new WWW(configData.URL);
            yield return www;

            if (string.IsNullOrEmpty(www.error) && www.bytes != null && www.bytes.Length > 0)
            {
                bool decoding = true;
                byte[] configBytes = www.bytes;
                MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() => {
                    MonoSingleton<ProtocolCipher>.get.Decrypt(configBytes, (result) =>
                     {
                         MonoSingleton<GZipHelper>.get.Decompress(result, json =>
                         {
                             // The downloaded bytes are saved as received, before decryption.
                             EncryptedFile.SaveDataInHiddenFile(fileName, configBytes);

                             zalleZo.Debug(this, string.Format("Config {0} successfully downloaded from WWW. Cached.", configData.URL));

                             cb(json);
                             decoding = false;
                         });
                     });


                });
                while (decoding)
                    yield return null;
                loading = false;
            }
            else
            {
                zalleZo.Warn(this, "Can't download " + configData.URL + ", error: " + www.error);
            }
        }

    }

    /// <summary>
    /// Loads configFilename from disk when its md5 equals the expected one, otherwise downloads url
    /// up to _maxFileLoadingAttempts times, decrypts and decompresses, saves the received bytes to
    /// configFilename and calls postprocessor(true, json, md5). If every attempt fails or the body
    /// is empty, postprocessor gets null JSON. The expected md5 is passed on in both cases.
    /// </summary>
    public IEnumerator Load(string url, string md5, string configFilename, Action<bool, string, string> postprocessor)
    {
        string current_config_md5 = string.Empty;

        current_config_md5 = FileUtil.GetMD5HashFromFile(configFilename);

        zalleZo.Debug(this, string.Format("Checking config md5: {0} == {1}", md5, current_config_md5));
        bool loaded_from_disk = false;
        // A changed file gives a different hash and forces a download.
        if (current_config_md5 == md5)
        {
            try
            {
                // If reading throws, loaded_from_disk stays false and the file is downloaded
                // instead.
                LoadFromDisc(configFilename, current_config_md5, postprocessor);
                loaded_from_disk = true;
            }
            catch (Exception e)
            {
                zalleZo.Error(e);
            }
        }

        if (!loaded_from_disk)
        {
            zalleZo.Debug(this, "Load config from WWW " + url);

            var attempt = 0;
            string configJson = string.Empty;
            WWW www;
            do
            {
                attempt++;
                www = new WWW(url);
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    zalleZo.Warn(this, www.error);
                }
            }
            while (!string.IsNullOrEmpty(www.error) && attempt < _maxFileLoadingAttempts);

            if (string.IsNullOrEmpty(www.error) && www.bytes != null && www.bytes.Length > 0)
            {
                bool decoding = true;
                byte[] config_bytes = null;
                config_bytes = www.bytes;
                MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() => {
                    Stopwatch sw1 = new Stopwatch();
                    sw1.Start();
                    MonoSingleton<ProtocolCipher>.get.Decrypt(config_bytes, (byte[] result) =>
                    {
                        sw1.Stop();
                        Stopwatch sw2 = new Stopwatch();
                        sw2.Start();
                        MonoSingleton<GZipHelper>.get.Decompress(result, res =>
                        {
                            configJson = res;
                            sw2.Stop();
                            // Timings are stored only on the network path; the disk path leaves
                            // the previous values in place.
                            ConfigDecryptingTime = sw1.ElapsedMilliseconds;
                            ConfigUnzippingTime = sw2.ElapsedMilliseconds;
                            decoding = false;
                        });
                    });


                });
                while (decoding)
                    yield return null;
                EncryptedFile.SaveDataInHiddenFile(configFilename, config_bytes);

                postprocessor(true, configJson, md5);
            }
            else
            {
                zalleZo.Error(this, "ERROR loading config");
                postprocessor(true, null, md5);
            }
        }
    }

    /// <summary>
    /// Reads configs.section and, for each entry whose "classes" is a string array, appends the
    /// entry's code under each class. classToCode is cleared only in LoadMainConfig, so repeated
    /// calls append the same codes again.
    /// </summary>
    private void MapClassToCodes(string section)
    {
        var configs = config["configs"] as Dictionary<string, object>;
        if (configs == null || !configs.ContainsKey(section))
        {
            return;
        }

        var data = configs[section] as Dictionary<string, object>;

        if (data != null)
        {
            foreach (var sectionItem in data)
            {
                var code = sectionItem.Key;
                var sData = data[sectionItem.Key] as Dictionary<string, object>;

                if (sData == null || !sData.ContainsKey("classes"))
                {
                    continue;
                }

                var classes = sData["classes"] as string[];

                if (classes == null)
                {
                    continue;
                }

                foreach (var sClass in classes)
                {
                    if (!classToCode.ContainsKey(sClass))
                    {
                        classToCode.Add(sClass, new List<string>());
                    }

                    classToCode[sClass].Add(code);
                }
            }
        }
    }

    IEnumerator waitForConfigLoading(Action cb)
    {
        while (!_configLoaded)
        {
            yield return null;
        }

        cb();
    }

    /// <summary>
    /// Runs cb now if the config is loaded, otherwise starts a coroutine that checks each frame and
    /// runs cb once the flag becomes true; cb never runs if loading never completes.
    /// </summary>
    public void waitForConfigOrExecuteImmediately(Action cb)
    {
        if (_configLoaded)
        {
            cb();
        }
        else
        {
            StartCoroutine(waitForConfigLoading(cb));
        }
    }
}
