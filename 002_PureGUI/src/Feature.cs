/*
 * Answers whether named client features are switched on, mostly by passing a feature name to
 * FeatureAvailable, which reads that feature's record from LibProcessor. A record turns a feature
 * on per platform and environment by giving the lowest build number that gets it, and a
 * performance limit can turn it off on slower devices. Env and GetKey build the "<platform>_<env>"
 * key that picks the right entry, with the environment taken from the App server URL. Some checks
 * first require Config, LibModel or App to exist, and return false until they do.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class Feature
{
    private const string DESKTOP_UI = "desktop_ui";
	private const string CAMERA_HALT = "camera_halt";
	private const string TUTORIAL_LESS_REQUESTS = "tutorial_less_requests";
    private const string RATE_ME = "rate_me";
    private const string SHADOWS = "shadows";
    private const string SF_DEBUG = "sf_debug";
    private const string LAST_TOUCH_CHECK = "last_touch_check";
	private const string ALLOW_TO_SAVE_MUTED_PLAYERS_FOR_CHAT = "save_muted_players_in_chat";
    private const string USE_ANDROID_GAME_CREATION_FOR_INVITES = "use_android_game_creation_for_invites";
    private const string WEBPLAYER_PUSHES_GENERATOR = "webplayer_pushes_generator";
	private const string OUTBACK_HEIGHT = "outback_height";
	private const string FX_SHARING = "fx_sharing";
    private const string TWITTER = "twitter";
    private const string SMOOTH_COUNTERS_ANIMATIONS = "smooth_counters_animations";
    private const string ENABLE_CINEMA_DIRECTOR = "enable_cinema_director";
    private const string RECORD_SCREEN = "record_screen";
    private const string TRANSLATOR_ITEM = "translator_item";
	private const string TSTORE_CLIPBOARD = "tstore_clipboard";
	private const string ICON_HINT_BUBBLE = "icon_hint_bubble";
	private const string SHADOW_ADJUSTMENTS = "shadow_adjustments";
	private const string MAPOBJECT_HIGHLIGHT_UNDER_MOUSE = "mapobject_highlight_under_mouse";
	private const string LOST_UNITS_SCROLL = "lost_units_scroll";
	private const string DRONE_BAY_BUFF = "drone_bay_buff";

	/// <summary>
	/// Default target version when the record has no entry for the current key, so the feature
	/// stays off there.
	/// </summary>
	private const int ALWAYS_DISABLED = -1;
	/// <summary>
	/// Default performance limit, used when a record sets no "performance_limit".
	/// </summary>
	private const int NO_PERFORMANCE_LIMIT = 999;

	//environment special suffixes
	private const string PROD_SUFFIX = "prod";
	private const string BETA_SUFFIX = "prod_beta";
	private const string STAGE_SUFFIX = "stage";
	private const int CC_LEVEL_TO_SHADOW_ADJUSTMENTS = 6;

    private static string[] STAGE_SERVER_URLS = new string[] {
		"http://server.stage.example",
		"http://stage-web.example",
		"https://stage-web.example",
		"http://127.0.0.1",
		"http://192.168.",
		"http://localhost"
	};

    /// <summary>
    /// The result is "&lt;platform&gt;_stage" or "&lt;platform&gt;_prod", and it is the field name
    /// FeatureAvailable reads the target build from.
    /// </summary>
    public static string GetKey()
    {
		string env = Env();
        return string.Format("{0}_{1}", PlatformHelper.currentPlatform(), env);
    }

	public static string Env()
	{
		return IsItStage() ? STAGE_SUFFIX : PROD_SUFFIX;
	}

	/// <summary>
	/// IsItBeta returns false, so this returns the same value as Env.
	/// </summary>
	public static string EnvWithBeta()
	{
		if (IsItBeta())
		{
			return BETA_SUFFIX;
		}

		return Env();
	}

	public static bool IsItBeta()
	{
		return false;
	}

	public static bool IsItStage()
	{
		// In tests App not initialized
		if (!App.isInstantinated)
			return false;
		// Stage means the App server URL starts with any entry of STAGE_SERVER_URLS; any other URL
		// counts as prod.
		return STAGE_SERVER_URLS.Any((server_url) => App.get.serverUrl.StartsWith(server_url));
	}

	public static bool IsItFBStageApp()
    {
        return UnityEngine.Application.srcValue.IndexOf("galaxycontrol_stage") != -1;
    }

	public static bool TStoreClipboardEnabled()
	{
		return FeatureAvailable(TSTORE_CLIPBOARD);
	}

	public static bool ShadowAdjustments()
	{
		return FeatureAvailable(SHADOW_ADJUSTMENTS);
	}

	/// <summary>
	/// The checks run in order: the record must exist, the device must be within the performance
	/// limit, and the build must be new enough for the current platform and environment key.
	/// </summary>
	private static bool FeatureAvailable(string featureName)
	{
		try
		{
			var feature = LibProcessor.GetFeatureByName(featureName);
			if (feature == null)
				return false;
			var performance_limit = (int) feature.GetValueOrDefault("performance_limit", NO_PERFORMANCE_LIMIT);
			// The performance check is skipped in benchmark mode and when URLSchemeManager has not
			// been created; otherwise a missing PerformanceMonitor also turns the feature off.
			if (URLSchemeManager.isInstantinated && !URLSchemeManager.get.BENCHMARK && !Benchmark.RUNNING_IN_BENCHMARK_MODE)
			{
				if (!PerformanceMonitor.isInstantinated || PerformanceMonitor.get.CurrentStatus > performance_limit)
					return false;
			}

			var key = GetKey();
			var targetVersion = (int) feature.GetValueOrDefault(key, ALWAYS_DISABLED);

			// With VERSION_NUMBER 32515, a target of 32600 returns false and a target of 32000
			// returns true; a build number of 0 accepts any target except -1.
			if (targetVersion == ALWAYS_DISABLED || (targetVersion > BuildSettings.VERSION_NUMBER && BuildSettings.VERSION_NUMBER != 0))
				return false;

			return true;
		}
		catch (Exception e)
		{
			// Any exception while reading the record is logged and the feature counts as off.
			zalleZo.Error(e);
		}

		return false;
	}

	public static bool IconHintBubble()
	{
		return FeatureAvailable(ICON_HINT_BUBBLE);
	}

	public static bool DesktopUI()
    {
        return FeatureAvailable(DESKTOP_UI);
    }

	public static bool FxSharing()
	{
		return FeatureAvailable(FX_SHARING);
	}

	public static bool TranslatorItem()
	{
		return FeatureAvailable(TRANSLATOR_ITEM);
	}

    public static bool TwitterEnabled()
    {
        return FeatureAvailable(TWITTER);
    }

	public static bool CameraHalt()
	{
		return FeatureAvailable(CAMERA_HALT);
	}

	public static bool OutbackHeight()
	{
		// Returns false until Config has loaded, before the record is read.
		if (!Config.isInstantinated || !Config.get.ConfigLoaded)
			return false;
		return FeatureAvailable(OUTBACK_HEIGHT);
	}

    public static bool TutorialLessRequests()
	{
		if (!Config.isInstantinated || !Config.get.ConfigLoaded)
			return false;
        // Only applies while the tutorial is not yet completed.
        if (!LibModel.isInstantinated || LibModel.get.TutorialCompleted())
            return false;
	    return FeatureAvailable(TUTORIAL_LESS_REQUESTS);
	}

    public static bool RateMe()
    {
        return FeatureAvailable(RATE_ME);
    }

    public static bool SFDebug()
    {
        return FeatureAvailable(SF_DEBUG);
    }

    public static bool LastTouchCheck()
    {
        return FeatureAvailable(LAST_TOUCH_CHECK);
    }

    public static bool SaveToPrefMutedPlayersInChat()
	{
		return FeatureAvailable(ALLOW_TO_SAVE_MUTED_PLAYERS_FOR_CHAT);
	}

    public static bool LostUnitsScroll()
	{
		return FeatureAvailable(LOST_UNITS_SCROLL);
	}

    public static bool DroneBayBuff()
	{
		return FeatureAvailable(DRONE_BAY_BUFF);
	}

    public static bool WebplayerPushesGenerator()
	{
		if (!Config.isInstantinated || !Config.get.ConfigLoaded)
			return false;
        return FeatureAvailable(WEBPLAYER_PUSHES_GENERATOR);
	}

    /// <summary>
    /// Decided without a feature record: true only when Config has loaded, LibModel exists, the
    /// game is not streaming defence, and the tutorial is not completed.
    /// </summary>
    public static bool LeaveUnitsBodies()
	{
		if (!Config.isInstantinated || !Config.get.ConfigLoaded)
			return false;
		if (!LibModel.isInstantinated)
			return false;
		if (LibModel.get.IsStreamingDefence() || LibModel.get.TutorialCompleted())
			return false;
		return true;
	}
    public static bool SmoothCountersAnimations()
	{
		return FeatureAvailable(SMOOTH_COUNTERS_ANIMATIONS);
	}

	public static bool GoldOreGUI()
	{
		if (!LibModel.isInstantinated || !App.isInstantinated)
			return false;

		int ore_storage_item_uid = LibModel.get.Get("user", "upgrades", 40100.ToString());
		var ore_storage_conf = LibProcessor.GetConfigItemByCode(ore_storage_item_uid);
		// A missing config item for that uid returns true; otherwise its "level" must reach the
		// configured threshold.
		if (ore_storage_conf == null)
			return true;

		var ore_storage_cc_level = (int)ore_storage_conf.GetValueOrDefault("level", 0);
		return ore_storage_cc_level >= ConfigConstants.gold_ore_storage_cc_level;
	}

	public static bool MapObjectHighlightUnderMouse()
	{
		if (!Config.isInstantinated || !Config.get.ConfigLoaded)
			return false;
		return FeatureAvailable(MAPOBJECT_HIGHLIGHT_UNDER_MOUSE);
	}

    public static bool EnableCinemaDirector()
    {
        return FeatureAvailable(ENABLE_CINEMA_DIRECTOR);
    }

    public static bool RecordScreen()
    {
        return FeatureAvailable(RECORD_SCREEN);
    }

	public static bool ShadowsEnabled()
	{
		var mode = AssetDownloaderSettings.GetQuality();
		// HIGH quality with forced shadows skips the adjustment rules and returns the feature
		// record's result.
		if (mode == EAssetDownloaderSettingsQuality.HIGH && DeviceFeatures.ForceShadowsInAutoMode)
		{
			return FeatureAvailable(SHADOWS);
		}

		// When the adjustments feature is on, LOW quality turns shadows off, and HIGH quality
		// turns them off in a battle or replay once the cc level is above 6 (level 7 does, level 6
		// does not); any other case falls through to the record check.
		if (ShadowAdjustments())
		{
			var is_battle = App.get.BattleOrReplay();
			var cc_level_up = ClassSingleton<LibProcessor>.get.cc_level() > CC_LEVEL_TO_SHADOW_ADJUSTMENTS;

			if (mode == EAssetDownloaderSettingsQuality.LOW)
			{
				return false;
			}

			if (mode == EAssetDownloaderSettingsQuality.HIGH)
			{
				if (is_battle)
				{
					if (cc_level_up)
					{
						return false;
					}
				}
			}
		}
	
		return FeatureAvailable(SHADOWS);
	}
}
