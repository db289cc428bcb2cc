/*
 * Holds process-wide device and performance flags as static fields and fills them from a settings
 * dictionary. SetFeatures is the entry point: it marks device stats as received and then calls the
 * private Set* helpers in a fixed order. Most helpers read one key with a default and either store
 * it in a field or push it into the camera, touch, render or materials subsystems. GetSystemInfo
 * builds a device report only until settings arrive, then returns null until
 * resetDeviceStatReceived clears the flag. A failed cast in any helper throws into the catch in
 * SetFeatures, which logs it and skips every helper after it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class DeviceFeatures 
{
	public enum DeviceType
	{
		unknown	=0,
		known	=1
	}
	
	/// <summary>
	/// Set only by SetDeviceType, from the "type" key parsed by enum name.
	/// </summary>
	public static DeviceType type = DeviceType.unknown;

	public static bool	IsLowMemoryDevice	= false;
	/// <summary>
	/// Stays null until SetFeatures runs; after that it holds the "sf_env" text, or an empty string
	/// when the key is missing.
	/// </summary>
	public static string SFEnv				= null;
	
	public static bool UnityKeyboard = false;

	public static bool SendFullBattleLog = false;

	public static string SaleType = String.Empty;

	public static bool ShouldNotSendCollectStats	= false;
	public static EAssetDownloaderSettingsQuality AssetsQuality = EAssetDownloaderSettingsQuality.AUTO;

	public static int GUITargetFPS;
	public static bool RecordScreen = false;

	public static bool UseUDP = false;
	public static bool FakeMaterialUvFix = false;
	public static bool MatHolderExist = false;
	public static MaterialsHolder MatHolder = null;
	public static bool GenerateVideoObstacle = false;

	public static bool ForceShadowsInAutoMode;

	public static bool UseOnlineScan;

	/// <summary>
	/// Set before any helper runs, so it stays true even if a later helper throws; only
	/// resetDeviceStatReceived sets it back to false.
	/// </summary>
	private static bool fullDeviceStatsReceived = false;

	/// <summary>
	/// Starts from DeviceUtils.GetSystemInfo and adds extra entries with Dictionary.Add, which
	/// throws if the returned dictionary already holds "low_memory", "keyboard" or "dpi".
	/// </summary>
	public static Dictionary<string, string> GetSystemInfoWithAdditinalData()
	{
		var ret = DeviceUtils.GetSystemInfo();
		// Only the presence of the saved key is checked, not its stored value.
		if (PlayerPrefsManager.HasKey("low_memory"))
		{
			ret.Add("low_memory", "true");
		}
		if (PlatformHelper.IsAnyAndroid)
		{
			ret.Add("keyboard", AndroidKeyboard.GetCurrentIME());
		}
		ret.Add("dpi", Screen.dpi.ToString());
		return ret;
	}

	/// <summary>
	/// Returns null once settings have been applied, so callers can tell the full report is no
	/// longer needed.
	/// </summary>
	public static Dictionary<string, string> GetSystemInfo()
	{
		if (fullDeviceStatsReceived)
		{
			return null;
		}

		return GetSystemInfoWithAdditinalData();
	}

	public static void resetDeviceStatReceived()
	{
		fullDeviceStatsReceived = false;
	}

	public static bool DeviceStatsReceived
	{
		get
		{
			return fullDeviceStatsReceived;
		}
	}

	/// <summary>
	/// True whenever the "low_memory" preference key exists, whatever value it holds; this is
	/// separate from IsLowMemoryDevice, which comes from the settings.
	/// </summary>
	public static bool IsLowMemoryInSavedState
	{
		get
		{
			return PlayerPrefsManager.HasKey("low_memory");
		}
	}

	public static void SetFeatures(Dictionary<string, object> perf_settings)
	{
		// A null dictionary leaves every flag, including the received flag, unchanged.
		if (perf_settings == null)
		{
			return;
		}

		try
		{
			fullDeviceStatsReceived = true;

			// Each helper casts the boxed value straight to the expected type, so a key holding,
			// say, a long where a bool or int is expected throws InvalidCastException.
			SendFullBattleLog = (bool)perf_settings.GetValueOrDefault("full_battle_log", false);

			SetDeviceType(perf_settings);
			SetTargetFPS(perf_settings);
			SetLowMemoryDevice(perf_settings);
			SetSFEnv(perf_settings);
			SetShadows(perf_settings);
			SetLandParticleAvalible(perf_settings);
			SetHideLandChessAvalible(perf_settings);
			SetScreenshootFeature(perf_settings);
			SetAvalibleRestoreBlackImages(perf_settings);
			SetShouldSendStatFlat(perf_settings);

			SetKeyboardType(perf_settings);

			SetSaleType(perf_settings);
			
			SetHighPerfomanceCamera(perf_settings);
			SetDragPoint(perf_settings);
			SetGuiMinDragPixels(perf_settings);
			SetAssetQuality(perf_settings);
			SetGenerateVideoObstacle(perf_settings);
			SetGUITargetFPS(perf_settings);
			SetRecordScreen(perf_settings);
			SetUseUDP(perf_settings);
			SetFakeMaterialUvFix(perf_settings);
			SetShowHarvesterPath(perf_settings);

			SetUseOnlineScan(perf_settings);

			SetForceShadowsInAutoMode(perf_settings);

			SetFeaturesImpl(perf_settings);
		}
		catch (Exception e)
		{
			// Logging here swallows the exception, so fields set before the failing helper keep
			// their new values and the later ones keep their old values.
			zalleZo.Error(e);
		}
	}

	private static void SetShowHarvesterPath(Dictionary<string, object> perf_settings)
	{
		// Defaults to true, so the path stays visible when the key is absent.
		GlobalMapViewMgr.PATH_ENABLED = (bool)perf_settings.GetValueOrDefault("show_harvester_path", true);
	}

	private static void SetDragPoint(Dictionary<string, object> perf_settings)
	{
		// Without a live camera the setting is dropped, not kept for later.
		if (!GameCamera.isInstantinated)
		{
			return;
		}
		
		int min_drag_point = (int)perf_settings.GetValueOrDefault("min_drag_point", 0);

		// Zero, whether sent or defaulted, means keep the camera's current minimum drag point.
		if (min_drag_point == 0)
		{
			return;
		}
		GameCamera.get.dragControl.UpdateMinDragPoint(min_drag_point);
	}

	private static void SetGuiMinDragPixels(Dictionary<string, object> perf_settings)
	{
		if (TouchControl.isInstantinated)
		{
			int guiMinDragPixels = (int)perf_settings.GetValueOrDefault("min_drag_point_event_system", 0);
			// Unlike SetDragPoint, a zero here actively restores the default threshold instead of
			// leaving the old one.
			if (guiMinDragPixels != 0)
			{
				TouchControl.get.SetGuiMinDragPixels(guiMinDragPixels);
			}
			else
			{
				TouchControl.get.SetGuiDefaultMinDragPixels();
			}
		}
	}

	private static void SetShadows(Dictionary<string, object> perf_settings)
	{
		// The int is cast straight to the shadow enum, so for example 2 selects whichever member
		// has the value 2; no range check is made.
		var shadows = (int)perf_settings.GetValueOrDefault("shadows", 0);
		SceneRenderMgr.SHADOW_QUALITY_ENUM shadow_quality = (SceneRenderMgr.SHADOW_QUALITY_ENUM)shadows;

		var shadows_self_receive = (bool)perf_settings.GetValueOrDefault("shadows_self_receive", true);
		var shadows_from_units = (bool)perf_settings.GetValueOrDefault("shadows_from_units", true);
		

		// The setup is always saved, but it is applied only when shadows are enabled as a feature.
		SubsystemMgrBase<SceneRenderMgr>.instance.SaveShadowsSetup(shadow_quality, shadows_self_receive, shadows_from_units);

		if (Feature.ShadowsEnabled())
		{
			SubsystemMgrBase<SceneRenderMgr>.instance.SetShadowQuality(shadow_quality, shadows_self_receive, shadows_from_units);
			zalleZo.Debug("DeviceFeatures -> SetShadows", string.Format("Shadow quality={0}", shadow_quality)); 
			zalleZo.Debug("DeviceFeatures -> SetShadows", string.Format("shadows_self_receive={0}", shadows_self_receive)); 
			zalleZo.Debug("DeviceFeatures -> SetShadows", string.Format("shadows_from_units={0}", shadows_from_units)); 
		}
		else
		{
			zalleZo.Debug("DeviceFeatures -> SetShadows", "Shadow disable by FeatureAvailable");
		}
	}

	private static void SetHighPerfomanceCamera(Dictionary<string, object> perf_settings)
	{
		// Before the tutorial is done, the camera mode is left as it is.
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return;
		}

		var highPerfomanceCamera = (bool)perf_settings.GetValueOrDefault("high_perfomance_camera", false);

		// This only switches high-performance mode on; a false value never turns it off.
		if (highPerfomanceCamera && GameCamera.isInstantinated)
		{
			GameCamera.get.heightControl.SetCameraToHighPerfomanceMode();

			zalleZo.Debug("DeviceFeatures -> SetHighPerfomanceCamera", "Set high perfomance camera");
		}
	}

	private static void SetLandParticleAvalible(Dictionary<string, object> perf_settings)
	{
		var landParticleAvalible = (bool)perf_settings.GetValueOrDefault("lend_particle_avalible", true); //Default turn on landParticles
		
		SubsystemMgrBase<SceneRenderMgr>.instance.PrepareLandParticle(landParticleAvalible);
		
		zalleZo.Debug("DeviceFeatures -> SetLandParticleAvalible", string.Format("Lend particle alow (lend_particle_avalible) ={0}", landParticleAvalible)); 
	}


	private static void SetHideLandChessAvalible(Dictionary<string, object> perf_settings)
	{
		var hideLandChess = (bool)perf_settings.GetValueOrDefault("hade_land_chess", true); //Default turn on landHideLandChess
		
		// Makes sure the render subsystem exists before asking it for the chess view controller.
		if (!SubsystemMgrBase<SceneRenderMgr>.Initialized)
		{
			SubsystemMgrBase<SceneRenderMgr>.Init();
		}
		
		SceneChessViewController hideView = SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController();

		// A missing controller simply skips the setting.
		if (hideView != null) hideView.FeatureAvalible = hideLandChess;
	}

	private static void SetScreenshootFeature(Dictionary<string, object> perf_settings)
	{
		UIScreenshoter.AllowBlur = (bool)perf_settings.GetValueOrDefault("screenshoot_blur_avalible", true); //Default turn on Blur
	}

	private static void SetAssetQuality(Dictionary<string, object> perf_settings)
	{
		// When the key is absent, the AUTO enum default is cast through int and back to the enum.
		AssetsQuality = (EAssetDownloaderSettingsQuality)(int)perf_settings.GetValueOrDefault("assets_quality", EAssetDownloaderSettingsQuality.AUTO);
	}

	private static void SetGUITargetFPS(Dictionary<string, object> perf_settings)
	{
		// Defaults to 60, while the application frame rate in SetTargetFPS defaults to 30.
		GUITargetFPS = (int)perf_settings.GetValueOrDefault("gui_target_fps", 60);
	}

	private static void SetAvalibleRestoreBlackImages(Dictionary<string, object> perf_settings)
	{
		zalleZo.Warn("DeviceFeatures -> SetAvalibleRestoreBlackImages", "SetAvalibleRestoreBlackImages");
	}

	private static void SetLowMemoryDevice(Dictionary<string, object> perf_settings)
	{
		IsLowMemoryDevice = (bool)perf_settings.GetValueOrDefault("low_memory", false);

		zalleZo.Debug("DeviceFeatures -> SetLowMemoryDevice", string.Format("Low memory device={0}", IsLowMemoryDevice)); 
	}

	private static void SetSFEnv(Dictionary<string, object> perf_settings)
	{
		SFEnv	= (string)perf_settings.GetValueOrDefault("sf_env", string.Empty);

		zalleZo.Debug("DeviceFeatures -> SetSFEnv", string.Format("SetSFEnv={0}", SFEnv)); 

	}

	private static void SetKeyboardType(Dictionary<string, object> perf_settings)
	{
		UnityKeyboard = (bool)perf_settings.GetValueOrDefault("unity_keyboard", false);
		zalleZo.Debug("DeviceFeatures -> SetKeyboardType", string.Format("Unity Keyboard={0}", UnityKeyboard)); 
	}

	private static void SetSaleType(Dictionary<string, object> perf_settings)
	{
		SaleType = (string)perf_settings.GetValueOrDefault("sale_type", string.Empty);

		zalleZo.Debug("DeviceFeatures -> SetSaleType", string.Format("Sale Type={0}", SaleType)); 
	}

	private static void SetForceShadowsInAutoMode(Dictionary<string, object> perf_settings)
	{
		ForceShadowsInAutoMode = (bool)perf_settings.GetValueOrDefault("forced_shadows_in_auto_mode", false);
		zalleZo.Debug("DeviceFeatures -> ForceShadowsInAutoMode", 
			String.Format("ForceShadowsInAutoMode={0}", ForceShadowsInAutoMode));
	}

	private static void SetDeviceType(Dictionary<string, object> perf_settings)
	{
		// The value is turned into text so that a non-string value can still be matched against
		// the enum names.
		var typeString = perf_settings.GetValueOrDefault("type", DeviceType.unknown.ToString()).ToString();

		EnumUtils.TryParse<DeviceType>(typeString, out type);

		zalleZo.Debug("DeviceFeatures -> SetDeviceType", string.Format("Device type={0}", type)); 
	}

	private static void SetTargetFPS(Dictionary<string, object> perf_settings)
	{
		Application.targetFrameRate = (int)perf_settings.GetValueOrDefault("targetFPS", 30);

		zalleZo.Debug("DeviceFeatures -> SetTargetFPS", string.Format("targetFrameRate={0}", Application.targetFrameRate));
	}

	private static void SetRecordScreen(Dictionary<string, object> perf_settings)
	{
		RecordScreen = (bool)perf_settings.GetValueOrDefault("record_screen", true);

		zalleZo.Debug("DeviceFeatures -> RecordScreen", string.Format("RecordScreen={0}", RecordScreen));
	}

	private static void SetUseUDP(Dictionary<string, object> perf_settings)
	{
		UseUDP = (bool)perf_settings.GetValueOrDefault("use_udp", false);

		zalleZo.Debug("DeviceFeatures -> UseUDP", string.Format("UseUDP={0}", UseUDP));
	}

	private static void SetFakeMaterialUvFix(Dictionary<string, object> perf_settings)
	{
		FakeMaterialUvFix = (bool)perf_settings.GetValueOrDefault("FakeMaterialUvFixEnable", false);

		zalleZo.Debug("DeviceFeatures -> FakeMaterialUvFix", string.Format("FakeMaterialUvFixEnable={0}", FakeMaterialUvFix));

		if (FakeMaterialUvFix)
		{
			// The holder is looked up by its scene path, so nothing happens when the scene has no
			// such object.
			GameObject holder = GameObject.Find("LEVEL/materials_holder");
			if(holder != null)
			{
				// The object pool is reset before the material shaders are swapped.
				ObjectsPool.instance.reset(false);
				MatHolder = holder.GetComponent<MaterialsHolder>();
				if ( MatHolder != null )
				{
					MatHolder.ChangeMaterialShaderToFixUvDamage();
				}
			}
		}
	}

	private static void SetShouldSendStatFlat(Dictionary<string, object> perf_settings)
	{
		var shouldNotSendStat = (bool)perf_settings.GetValueOrDefault("should_not_send_stat", false);
		// The flag is only ever set to true here; a later call with false does not clear it.
		if (shouldNotSendStat)
		{
			zalleZo.Warn("DeviceFeatures -> SetShouldSendStatFlat", 
				String.Format("Disabling stat sending"));
			ShouldNotSendCollectStats = true;
		}
	}

	private static void SetGenerateVideoObstacle(Dictionary<string, object> perf_settings)
	{
		GenerateVideoObstacle = (bool)perf_settings.GetValueOrDefault("generate_video_obstacle", false);
		zalleZo.Debug("DeviceFeatures -> SetGenerateVideoObstacle", string.Format("GenerateVideoObstacle={0}", GenerateVideoObstacle));
	}

	private static void SetUseOnlineScan(Dictionary<string, object> perf_settings)
	{
		UseOnlineScan = (bool)perf_settings.GetValueOrDefault("use_online_scan", false);
		zalleZo.Debug("DeviceFeatures -> UseOnlineScan", 
			String.Format("UseOnlineScan = {0}", UseOnlineScan));
	}
	// Update other Features in Depends of project
	private static void SetFeaturesImpl(Dictionary<string, object> perf_settings)
	{
	}
}
