/*
 * Configures a ship engine effect per ship level. SetupEngineEffect parents an instantiated or
 * pooled object to the ship at its origin, applies a PartsDesc through SetupParts, points the
 * three lens flares at a camera and layer, and collects and pauses all child particle systems.
 * SetupParts caches the desc so trail toggles can reapply its flags and LateUpdate can step the
 * paused particles by unscaled time.
 */
using System;
using UnityEngine;

public class BlurScreenHyperionEnv : MonoBehaviour 
{
	/// <summary>
	/// Value bundle describing one setup; the constructor's parameter order matches the field
	/// order, which the positional calls in the intro setups depend on.
	/// </summary>
	public struct PartsDesc
	{
		public int shipLvlIndex;
		public bool envEnable;
		public bool longTrail;
		public bool shortTrail;
		public bool particleTrail;
		public bool enableEngineC;
		public bool enableLens;
		public bool simulateParticleByUnscaledTime;

		public PartsDesc(int in_shipLvlIndex, bool in_envEnable, bool in_longTrail,
		                 bool in_shortTrail, bool in_particleTrail, bool in_enableEngineC, bool in_enableLens,
		                 bool in_simulateParticleByUnscaledTime)
		{
			shipLvlIndex = in_shipLvlIndex;
			envEnable = in_envEnable;
			longTrail = in_longTrail;
			shortTrail = in_shortTrail;
			particleTrail = in_particleTrail;
			enableEngineC = in_enableEngineC;
			enableLens = in_enableLens;
			simulateParticleByUnscaledTime = in_simulateParticleByUnscaledTime;
		}
	};

	/// <summary>
	/// Per ship level data: only the engine transforms' local positions are copied, and each
	/// level's collider is shown only while that level is selected.
	/// </summary>
	[Serializable]
	public class LevelSetup
	{
		public Transform m_EngineTransform_L;
		public Transform m_EngineTransform_C;
		public Transform m_EngineTransform_R;
		public GameObject m_Collider;
	}

	/// <summary>
	/// Used both for the ResourcesManager prefab lookup and for pool requests and returns, always
	/// with variant "1".
	/// </summary>
	private const string EFFECT_PREFAB_NAME = "BlurScreenHyperionEnv";

	public GameObject[] EnvObjects;

	public GameObject Engine_L;
	public GameObject Engine_C;
	public GameObject Engine_R;
		
	public GameObject LongTrailObj_L;
	public GameObject LongTrailObj_C;
	public GameObject LongTrailObj_R;

	public GameObject BlinkLiteObj_L;
	public GameObject BlinkLiteObj_C;
	public GameObject BlinkLiteObj_R;

	public GameObject JetObj_L;
	public GameObject JetObj_C;
	public GameObject JetObj_R;

	public LensFlareController LensFlare_L;
	public LensFlareController LensFlare_C;
	public LensFlareController LensFlare_R;
		
	public GameObject ShipCollisionRootObj;
	public LevelSetup[] LevelsSetup;

	private ParticleSystem[] m_particleSystems;
	/// <summary>
	/// Copy of the last desc given to SetupParts, taken before the level index is clamped. Until
	/// SetupParts runs it is all false, so LateUpdate steps nothing and
	/// SetActiveToEngineMoveParts(bool) hides every trail.
	/// </summary>
	private PartsDesc m_cashedPartsDesc;
	
	public void SetupParts(PartsDesc in_desc)
	{
		m_cashedPartsDesc = in_desc;

		// Only the upper bound is clamped: with three levels an index of 5 becomes 2.
		if (in_desc.shipLvlIndex >= LevelsSetup.Length)
			in_desc.shipLvlIndex = LevelsSetup.Length - 1;

		LevelSetup setup = LevelsSetup[in_desc.shipLvlIndex];
		Engine_L.transform.localPosition = setup.m_EngineTransform_L.localPosition;
		Engine_C.transform.localPosition = setup.m_EngineTransform_C.localPosition;
		Engine_R.transform.localPosition = setup.m_EngineTransform_R.localPosition;

		// env
		for (int i = 0; i < EnvObjects.Length; ++i)
		{
			EnvObjects[i].SetActive(in_desc.envEnable);
		}
		
		// Passes the local copy, so the cache stays untouched; with true each trail group follows
		// its own flag.
		SetActiveToEngineMoveParts(true, ref in_desc);
		SetActiveEngineC(in_desc.enableEngineC);
		
		for (int i = 0; i < LevelsSetup.Length; ++i)
		{
			if (i == in_desc.shipLvlIndex)
				LevelsSetup[i].m_Collider.SetActive(true);
			else
				LevelsSetup[i].m_Collider.SetActive(false);
		}
		
		SetActiveLens(in_desc.enableLens);
	}
	
	public void SetActiveEngineC(bool in_active)
	{
		Engine_C.SetActive(in_active);
	}
	
	/// <summary>
	/// Turns the three flare components and their roots on or off together, and the ship collision
	/// root follows the same flag.
	/// </summary>
	public void SetActiveLens(bool in_active)
	{
		LensFlare_L.enabled = in_active;
		LensFlare_C.enabled = in_active;
		LensFlare_R.enabled = in_active;

		LensFlare_L.SetActiveRootInstantly(in_active);
		LensFlare_C.SetActiveRootInstantly(in_active);
		LensFlare_R.SetActiveRootInstantly(in_active);
		
		ShipCollisionRootObj.SetActive(in_active);
	}
	
	public void SetActiveToEngineMoveParts(bool in_active)
	{
		SetActiveToEngineMoveParts(in_active, ref m_cashedPartsDesc);
	}
		
	/// <summary>
	/// A group shows only when both the argument and its desc flag are true, so false hides all
	/// three groups.
	/// </summary>
	public void SetActiveToEngineMoveParts(bool in_active, ref PartsDesc in_desc)
	{
		SetActiveToEngineLongTrails(in_active && in_desc.longTrail);
		SetActiveToEngineShortTrails(in_active && in_desc.shortTrail);
		SetActiveToEngineTrailParticles(in_active && in_desc.particleTrail);
	}
	
	public void SetActiveToEngineLongTrails(bool in_active)
	{
		LongTrailObj_L.SetActive(in_active);
		LongTrailObj_C.SetActive(in_active);
		LongTrailObj_R.SetActive(in_active);
	}
	
	public void SetActiveToEngineShortTrails(bool in_active)
	{
		JetObj_L.SetActive(in_active);
		JetObj_C.SetActive(in_active);
		JetObj_R.SetActive(in_active);
	}
		
	public void SetActiveToEngineTrailParticles(bool in_active)
	{
		BlinkLiteObj_L.SetActive(in_active);
		BlinkLiteObj_C.SetActive(in_active);
		BlinkLiteObj_R.SetActive(in_active);
	}
	
	private void Start()
	{
		StartParticle();
	}

	/// <summary>
	/// With the flag set, each paused system is advanced by the real frame time, so particles keep
	/// moving when Time.timeScale is zero; restart is false so each step continues the current
	/// state.
	/// </summary>
	private void LateUpdate()
	{
		if (m_cashedPartsDesc.simulateParticleByUnscaledTime == true)
		{
			float unscaledTime = Time.unscaledDeltaTime;
			for (int i = 0; i < m_particleSystems.Length; ++i)
			{
				m_particleSystems[i].Simulate(unscaledTime, false, false);
			}
		}
	}
		
	public void StartParticle()
	{
		// Inactive children are included so systems under currently hidden trail objects are
		// paused and stepped too; the array is rebuilt on every call.
		m_particleSystems = GetComponentsInChildren<ParticleSystem>(true);
		for (int i = 0; i < m_particleSystems.Length; ++i)
		{
			m_particleSystems[i].Pause();
		}
	}
	
	/// <summary>
	/// The object must carry an ActorTrackGroup; its Actor becomes the camera used by the three
	/// lens flares.
	/// </summary>
	public void SetCameraActorObjForTrailsLookAt(GameObject in_cameraActor)
	{
		var actor = in_cameraActor.GetComponent<CinemaDirector.ActorTrackGroup>().Actor;
		SetCameraTransformForTrails(actor);
	}

	public void TurnLensOn()
	{
		SetActiveLens(true);
	}
	
	public void TurnLensOff()
	{
		SetActiveLens(false);
	}
	
	public void SetupPartsForIntroStart()
	{
		SetupParts(new PartsDesc(0, false, false, true, true, true, true, false));
	}

	/// <summary>
	/// Hides all trails but keeps the centre engine and lens, then aims the flares at the game
	/// camera when one exists.
	/// </summary>
	public void SetupPartsForIntroEnd()
	{
		SetupParts(new PartsDesc(0, false, false, false, false, true, true, false));
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			Transform cameraTransform = MonoSingleton<GameCamera>.get.viewControl.mainCamera.transform;
			SetCameraTransformForTrails(cameraTransform);
		}
	}

	private void SetCameraTransformForTrails(Transform in_cameraTransform)
	{
		LensFlare_L.OverrideCameraTransform(in_cameraTransform);
		LensFlare_C.OverrideCameraTransform(in_cameraTransform);
		LensFlare_R.OverrideCameraTransform(in_cameraTransform);
	}

	public void SetCameraTransformForTrailsAndLayer(Transform in_cameraTransform, int in_layer)
	{
		SetCameraTransformForTrails (in_cameraTransform);
		ObjectLayer.SetLayerForObject(gameObject, in_layer, true);

		// Turns the layer index into a one bit mask, e.g. layer 9 gives 1 << 9 = 512.
		int layerMask = 1 << in_layer;
		LensFlare_L.OverrideCollisionLayerMask(layerMask);
		LensFlare_C.OverrideCollisionLayerMask(layerMask);
		LensFlare_R.OverrideCollisionLayerMask(layerMask);
	}

    public void ReturnToPool()
    {
		ObjectsPool.instance.disable_obj(gameObject, EFFECT_PREFAB_NAME, "1", ObjectPrefabType.Effect, false);
    }

	/// <summary>
	/// Builds a fresh instance from the prefab; when the prefab or instance is missing it warns and
	/// returns null.
	/// </summary>
	public static BlurScreenHyperionEnv CreateAndSetupEngineEffect(Transform in_cameraTransform, int in_layer, 
	                                        Transform in_shipTransform, PartsDesc in_desc)
	{
		GameObject effectObj = null;
		GameObject hyperionEffectPrefab = ResourcesManager.FindPrefabForEffect(EFFECT_PREFAB_NAME, "1");
		if (hyperionEffectPrefab != null)
		{
			effectObj = GameObject.Instantiate(hyperionEffectPrefab) as GameObject;
		}

		BlurScreenHyperionEnv outEffect = null;
		
		if (effectObj != null)
		{
			outEffect = effectObj.GetComponent<BlurScreenHyperionEnv>();
			outEffect.SetupEngineEffect(in_cameraTransform, in_layer, in_shipTransform, in_desc);
		}
		else
		{
			zalleZo.Warn(in_shipTransform, "BlurScreenHyperionEnv not exist");
		}

		return outEffect;
	}
	
	/// <summary>
	/// Order matters: the local pose is zeroed after parenting so the effect sits at the ship
	/// origin, and StartParticle runs last so it collects and pauses the systems in their final
	/// setup.
	/// </summary>
	private void SetupEngineEffect(Transform in_cameraTransform, int in_layer, Transform in_shipTransform, PartsDesc in_desc)
	{
		Transform thisTransform = transform;
		thisTransform.parent = in_shipTransform;
		thisTransform.localPosition = Vector3.zero;
		thisTransform.localRotation = Quaternion.identity;
		
		SetupParts(in_desc);
		SetCameraTransformForTrailsAndLayer(in_cameraTransform, in_layer);
		StartParticle();
	}

	public void StopLensBlinkAnimation()
	{
		Animation anim;
		anim = LensFlare_L.GetComponent<Animation>();
		anim.enabled = false;
		anim = LensFlare_C.GetComponent<Animation>();
		anim.enabled = false;
		anim = LensFlare_R.GetComponent<Animation>();
		anim.enabled = false;
	}

	public static BlurScreenHyperionEnv GetFromPoolAndSetupEngineEffect(Transform in_cameraTransform, int in_layer, 
	                                          Transform in_shipTransform, PartsDesc in_desc)
	{
		GameObject effectObj = ObjectsPool.instance.request_obj_instance(EFFECT_PREFAB_NAME, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Effect);
		BlurScreenHyperionEnv outEffect = null;
		if (effectObj != null)
		{
			outEffect = effectObj.GetComponent<BlurScreenHyperionEnv>();
			outEffect.SetupEngineEffect(in_cameraTransform, in_layer, in_shipTransform, in_desc);
		}
		else
		{
			zalleZo.Warn(in_shipTransform, "BlurScreenHyperionEnv not exist");
		}
		
		return outEffect;
	}
}
