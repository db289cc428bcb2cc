/*
 * Switches the camera and scene renderer in and out of a splash-screen mode, and builds or tears
 * down a ship model shown on the splash-screen layer. Call PrepareSplashScreen(true, ...) before
 * SetupShip, because SetupShip reads the splash camera from SceneRenderMgr only when that manager
 * is initialized. SetupShip returns the ship and its engine-effect environment through out
 * parameters. ReleaceShip disposes of both. Its pool flag must match the blur flag used at setup:
 * the blur path takes the environment from a pool, and the other path creates it fresh.
 */
using System;
using UnityEngine;


public static class SplashScreenUtilities
{
	public const string TARGET_LAYER = "SplashScreenLayer";

	private const int MothershipUpgradeCode = 90100;
	private const int ShipCodeBase = 90100;

	/// <summary>
	/// Looked up by name on every read. Unity's NameToLayer returns -1 when no layer has that name.
	/// </summary>
	private static int SplashScreenLayerIndex
	{
		get
		{
			return LayerMask.NameToLayer(TARGET_LAYER);
		}
	}

	/// <summary>
	/// The camera override is skipped when no GameCamera exists yet. The renderer setup runs only
	/// if Init leaves SceneRenderMgr initialized.
	/// </summary>
	public static void PrepareSplashScreen(bool in_splashScreenOn, bool in_isBlurScreen)
	{
		if (GameCamera.isInstantinated)
		{
			GameCamera.instance.OverrideVisualCameraModeBySplashScreenMode(in_splashScreenOn);
		}

		SubsystemMgrBase<SceneRenderMgr>.Init();
		
		if (SubsystemMgrBase<SceneRenderMgr>.Initialized)
		{
            SubsystemMgrBase<SceneRenderMgr>.instance.SetupSkyboxBlurScreenMode(in_splashScreenOn, in_isBlurScreen, SplashScreenLayerIndex);
		}
	}
	
	/// <summary>
	/// Both outputs start as null. They stay null when no prefab is found, and the environment also
	/// stays null when the ship has no transform.
	/// </summary>
	public static void SetupShip(out GameObject out_shipObj, out GameObject out_shipEnvObj, bool in_isBlurScreen, bool in_isLongTrail, int in_shipCodeOverride, Vector3 in_pos, Vector3 in_rotation)
	{
		out_shipEnvObj = null;
		out_shipObj = null;

		int shipCode = in_shipCodeOverride;

		// A negative override means "use the player's value", read from the "user"/"upgrades" data
		// under MothershipUpgradeCode. A zero result falls back to 90101.
		if (in_shipCodeOverride < 0)
		{
			shipCode = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "upgrades", MothershipUpgradeCode.ToString());
			
			if (shipCode == 0)
			{
				shipCode = 90101;
			}
		}
		
		// When no prefab is found, nothing is instantiated and both outputs stay null.
		var res = ResourcesManager.FindPrefabForObject(shipCode.ToString(), "1");

		if (res != null)
		{
			out_shipObj = UnityEngine.Object.Instantiate(res) as GameObject;
			// The suffix keeps this instance's name distinct from other copies of the same prefab.
			out_shipObj.name = out_shipObj.name + "_splash_screen";

			var shipTransform = out_shipObj.transform;

			if (shipTransform != null)
			{
				shipTransform.localPosition = in_pos;
				shipTransform.localRotation = Quaternion.Euler(in_rotation);
				// Placing the ship on the splash layer lets the renderer set up by
				// PrepareSplashScreen draw it apart from the normal scene.
				ObjectLayer.SetLayerForObject(out_shipObj, SplashScreenLayerIndex);

				HyperionAnimationController controller = out_shipObj.GetComponent<HyperionAnimationController>();

				if (in_isBlurScreen)
				{
					controller.PrepareHyperionForBlurScreenFormAnimation();
				}
				else
				{
					controller.PrepareHyperionForPreloaderForm();
				}

				// Stays null if SceneRenderMgr is not initialized, and the environment is then set
				// up with a null camera transform.
				Transform blurScreenTransform = null;
				if (SubsystemMgrBase<SceneRenderMgr>.Initialized)
				{
					blurScreenTransform = SubsystemMgrBase<SceneRenderMgr>.instance.GetGlobalMapEnvViewController().SplashScreenCamera.transform;
				}

				// The effect index is the ship code's offset past ShipCodeBase, minus one, never
				// below zero. For example, 90101 gives 0, 90103 gives 2, and the fallback-free
				// value 90100 gives 0.
				int engineEffectToShow = Math.Max(shipCode - ShipCodeBase - 1, 0);
				BlurScreenHyperionEnv env = null;

				// The blur path takes the environment from the pool, so ReleaceShip must later be
				// called with the pool flag set. The other path creates the environment and later
				// destroys it.
				if (in_isBlurScreen)
				{
					env = BlurScreenHyperionEnv.GetFromPoolAndSetupEngineEffect(blurScreenTransform, SplashScreenLayerIndex, controller.GetRootAnimationTransform(), new BlurScreenHyperionEnv.PartsDesc(engineEffectToShow, true, in_isLongTrail, true, true, true, true, true));
				}
				else
				{
					env = BlurScreenHyperionEnv.CreateAndSetupEngineEffect(blurScreenTransform, SplashScreenLayerIndex, controller.GetRootAnimationTransform(), new BlurScreenHyperionEnv.PartsDesc(engineEffectToShow, false, in_isLongTrail, true, false, true, true, false));
					env.StopLensBlinkAnimation();
				}

				if (env != null)
				{
					out_shipEnvObj = env.gameObject;
				}
			}
			else
			{
				zalleZo.Warn("SplashScreenUtilities", "BLUR SCREEN Pivot transform is null");
			}
		}
	}

	/// <summary>
	/// A pooled environment goes back through ObjectsPool. Otherwise it is destroyed. The ship
	/// itself is always destroyed. Either argument may be null.
	/// </summary>
	public static void ReleaceShip(GameObject in_shipObj, GameObject in_shipEnvObj, bool in_getShipEnvObjFromPool)
	{
		if (in_shipEnvObj != null)
		{
			if (in_getShipEnvObjFromPool)
			{
				ObjectsPool.instance.disable_effect_immediate(in_shipEnvObj);
			}
			else
			{
				UnityEngine.Object.Destroy(in_shipEnvObj);
			}

			in_shipEnvObj = null;
		}

		if (in_shipObj != null)
		{
			UnityEngine.Object.Destroy(in_shipObj);
			in_shipObj = null;
		}
	}
}
