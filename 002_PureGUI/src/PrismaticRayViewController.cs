/*
 * Renders a prism tower: a core with rotating petals, either a single laser or several fanned-out
 * rays, and a looping attack sound. Awake builds the core holder from the prop prefab, creates the
 * pool of multi-target rays and caches per-instance materials. The public setters only record
 * targets (attack on or off, power from overheat, charge level), and Update eases toward them each
 * frame while it scrolls textures, billboards the glow and spins the petals and halo.
 * RotateAndScaleRaysToTarget aims the single laser group or every ray bound by
 * RefreshMultiAttackTargets. A static set of enabled instances lets SetGlobalSoundVolume and
 * FadeinFadeoutPrismaticsSound reach all towers at once.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class PrismaticRayViewController : EffectsControllerBase
{
	public GameObject PrismaticRayViewPropHolderObj;

	public Transform CoreRoot;
	public Transform LightingParticleTransform;
	public Transform RotatorTransform;
	public Transform[] PetalTransformArray;


	/// <summary>
	/// Uniform scale of the instantiated core holder. Ray lengths and the damage particle size are
	/// corrected by it.
	/// </summary>
	public float CoreScale = 1f;


	//materials
	private Material m_outerRayMaterial;
	private Material m_inearRayMaterial;
	private Material m_startRayMaterial;
	private Material m_coreMaterial;
	private Material m_coreCenterMaterial;
	private Material m_coreGlowMaterial;

	private Material m_oreolFronFaceRayMaterial;
	private Material m_oreolBackFaceRayMaterial;
	private Material m_oreolGlowMaterial;

	private Material m_multiCoreMaterial;
	private Material m_multiOuterRayMaterial;

	private Transform m_cameraTransform;
	private Transform m_glowTransform;

	/// <summary>
	/// Damage particle start size at power 0, already multiplied by CoreScale. SetRayWideByPower
	/// multiplies it by the ray width.
	/// </summary>
	private float m_startParticleSize;

	//prop
	PrismaticRayViewCoreHolder m_coreHolder;
	PrismaticRayViewControllerPropHolder m_prop;

	//active attack
	float m_correntCoreOffset;
	float m_correntRayOffset;

	float m_currentRotatorSpeed = 0f;
	float m_currentRotatorValue = 0f;

	private float m_currentOreolRotationSpeed;
	private float m_currentOreolRotationValue;

	private float m_currentTargetPowerValue;
	private float m_currentPowerValue;

	//charge
	float m_currentTargetChargeValue = 0f;
	float m_currentChargeValue = 0f;
	/// <summary>
	/// False while Update is still easing the charge toward its target.
	/// </summary>
	bool m_targetChargeValueReached = true;

	//sound
	private float m_currentTargetSoundValue = 0f;
	private float m_currentSoundValue = 0f;
	AudioSource m_coreAttackPowerSound;
	bool m_soundPlayed = false;

	//multigold
	ParticleSystem m_damageEffectParticle;
	ParticleSystem m_customCoreEffectParticle;

	bool m_isAttackNow = false;
	/// <summary>
	/// Chooses between the single laser and the pooled multi-target rays for materials, scaling and
	/// aiming.
	/// </summary>
	bool m_isMultiTargetMode = false;

	//multiple targets
	HashSet<PrismaticSimpleRay> m_freeMultitragetRaysPool = new HashSet<PrismaticSimpleRay>();
	Dictionary<MapObject, PrismaticSimpleRay> m_TargetRayPairDictionary = new Dictionary<MapObject, PrismaticSimpleRay>();

	void Awake()
	{
		// initial settings


		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			// The game camera is preferred for billboarding. OnGUISetupImpl may later switch to
			// the render camera.
			m_cameraTransform = MonoSingleton<GameCamera>.@get.viewControl.mainCamera.transform;
		}
		else
		{
			m_cameraTransform = Camera.allCameras[0].transform;
		}

		m_customCoreEffectParticle = CoreRoot.gameObject.GetComponent<ParticleSystem>();
		

		//make prism holder
		m_prop = PrismaticRayViewPropHolderObj.GetComponent<PrismaticRayViewControllerPropHolder>();

		GameObject prismH = UnityEngine.Object.Instantiate(m_prop.PrismaticRayViewCoreHolderObj) as GameObject;

		prismH.transform.parent = CoreRoot;
		prismH.transform.localRotation = Quaternion.identity;
		prismH.transform.localScale = Vector3.one *this.CoreScale;
		prismH.transform.localPosition = Vector3.zero;

		m_coreHolder = prismH.GetComponent<PrismaticRayViewCoreHolder>() ;
		m_glowTransform = m_coreHolder.CoreGlowObj.transform;


		//sound
		m_coreAttackPowerSound = GetComponent<AudioSource>();

		//particale damage effect 
		m_damageEffectParticle = m_coreHolder.DamageEffectTransform.gameObject.GetComponent<ParticleSystem>();
		// E.g. startSize 0.5 with CoreScale 2 gives 1.
		m_startParticleSize = m_damageEffectParticle.startSize * this.CoreScale; 

		// Must run before FindSetupElementMaterials, which sets the color of the ray material
		// created here.
		PopulateMultitargetRays(prismH.transform);

		//find all materials
		FindSetupElementMaterials();
	}

	void OnEnable()
	{
		UpdatePrismaticSoundVolume();

		// Registers with the static volume and fade calls; OnDisable removes it again.
		m_audioSourceSet.Add(this);

	    this.SetActiveToCustomCoreParticle( false );
	}

	void OnDisable()
	{
		m_coreAttackPowerSound.Stop();

		m_audioSourceSet.Remove(this);
	    this.SetActiveToCustomCoreParticle( false );
	}

	void PopulateMultitargetRays(Transform in_newCoreTransform)
	{
		// The template's laser child supplies the material. One copy is shared by all multi-target
		// rays, so a single offset scrolls them all.
		Material laserMat = m_prop.PrismaticRayViewMultitargetRayHolderObj.transform.FindChild(PrismaticSimpleRay.LASER_GROUP_NAME).gameObject.GetComponent<Renderer>().sharedMaterial;

		m_multiOuterRayMaterial = new Material(laserMat);

		// The angle step is in radians. With MultiCoreCount 4 it is pi/2, which places rays at
		// (r,0,0), (0,0,r), (-r,0,0) and (0,0,-r) around the core on the XZ plane.
		float angleStep = 360f * Mathf.Deg2Rad / m_prop.MultiCoreCount;

		for (int i = 0; i < m_prop.MultiCoreCount; ++i)
		{
			float correntAngle = angleStep * i;

			Vector3 localRayPosition = new Vector3(m_prop.MultiCoreRadius * Mathf.Cos(correntAngle), 0f, m_prop.MultiCoreRadius *  Mathf.Sin(correntAngle));


			PrismaticSimpleRay simpleRay = new PrismaticSimpleRay();

			m_freeMultitragetRaysPool.Add(simpleRay);

			simpleRay.InitRay(m_prop.PrismaticRayViewMultitargetRayHolderObj, in_newCoreTransform, localRayPosition, m_multiOuterRayMaterial);

		}
	}

	void Update()
	{
		// every frame updating

		float dt = Time.deltaTime;

		//core
		m_correntCoreOffset += dt * m_prop.CoreOffsetSpeed;
		// A single subtraction keeps the offset within 0..1 only while one frame's step stays
		// below 1.
		if (m_correntCoreOffset > 1f) m_correntCoreOffset--;

		if (m_isMultiTargetMode) m_multiCoreMaterial.mainTextureOffset = new Vector2(m_correntCoreOffset, 0f);
		else m_coreMaterial.mainTextureOffset = new Vector2(m_correntCoreOffset, 0f);

		//glow
		TransformHelper.RotateBillboard(m_glowTransform, m_cameraTransform);

		if (m_isAttackNow)
		{
			//ray
			m_correntRayOffset += dt * m_prop.RayOffsetSpeed;
			if (m_correntRayOffset > 1f) m_correntRayOffset--;
			// The ray texture scrolls with a negative offset, opposite to the core.
			Vector2 rayOffsetVect = new Vector2(-m_correntRayOffset, 0f);

			if (!m_isMultiTargetMode)
			{
				RotateRayOreol(dt);

				m_outerRayMaterial.mainTextureOffset = rayOffsetVect;
			
			}
			else
			{
				m_multiOuterRayMaterial.mainTextureOffset = rayOffsetVect;
			}

		}

		//select power
		m_currentPowerValue = Mathf.Lerp(m_currentPowerValue, m_currentTargetPowerValue, dt * 1.5f);

		// Power closes a fraction dt*1.5 of the remaining gap each frame (3% at dt 0.02). Pitch
		// runs from 1 at no overheat to 1.25 at overheat1 and 1.5 at overheat2.
		float audioPitch = 1f + m_currentPowerValue * 0.5f;
		m_coreAttackPowerSound.pitch = audioPitch;
		SetVisualPowerEffect(m_currentPowerValue);

		//sound
		float groundTimeDT = fxTimer.DeltaTime;

		// Sound eases on fxTimer.DeltaTime instead of Time.deltaTime. The rate is 1.5 while
		// attacking and 3 otherwise, so it fades out twice as fast as it fades in.
		m_currentSoundValue = Mathf.Lerp(m_currentSoundValue, m_currentTargetSoundValue, groundTimeDT * (m_isAttackNow ? 1.5f : 3f));
		UpdatePrismaticSoundVolume();


		//charge
		if (!m_targetChargeValueReached)
		{
			// The factor is capped at 1, so a long frame lands exactly on the target.
			float lerpValue = Mathf.Min(dt * 1.5f, 1f);
			float correntValue = Mathf.Lerp(m_currentChargeValue, m_currentTargetChargeValue, lerpValue);

			// Within 0.01 of the target the value snaps to it and easing stops; a pure exponential
			// approach would never quite arrive.
			if (Mathf.Abs(correntValue - m_currentTargetChargeValue) < 0.01f)
			{
				correntValue = m_currentTargetChargeValue;
				m_targetChargeValueReached = true;
			}
			SetChargeValue(correntValue);
		}

		RotatePetalRotator(dt);	    
	}

	public override void OnGUISetupImpl(MapObject in_logicMapObject)
	{
		base.OnGUISetupImpl(in_logicMapObject);

		if (MonoSingleton<RenderCamera>.isInstantinated)
		{
			// When present, the render camera replaces the camera chosen in Awake for all
			// billboarding.
			this.m_cameraTransform = MonoSingleton<RenderCamera>.@get.transform;
		}

		PrismaticRay rayLogic = in_logicMapObject as PrismaticRay;
		// Objects that are not a PrismaticRay get single-target mode.
		SetAttackMode(rayLogic != null ? rayLogic.IsMultitargetingEnabled() : false);
	}

	//Active attack
	public void SetActiveAttack(bool in_active)
	{
		if (in_active)
		{
			m_currentTargetSoundValue = 1f;
		}
		else
		{
			m_currentTargetSoundValue = 0f;
			// Stopping the attack returns every bound multi-target ray to the free pool.
			ClearMultiAttackTargets();
		}

		// In multi-target mode, RefreshMultiAttackTargets shows the rays per target instead.
		if (!m_isMultiTargetMode) this.m_coreHolder.LaserGroupTransform.gameObject.SetActive(in_active);

	    this.SetActiveToCustomCoreParticle( in_active );

		m_isAttackNow = in_active;
	}

	public void UpdatePrismaticSoundVolume()
	{
		// Playback starts only when both current and target levels are above zero. It stops only
		// once a fade to exactly zero falls below 0.1, so a fade-out keeps playing until it is
		// nearly silent.
		if (m_currentSoundValue > 0f && !m_coreAttackPowerSound.isPlaying && m_currentTargetSoundValue > 0f) m_coreAttackPowerSound.Play();

		if (m_currentSoundValue < 0.1f && m_coreAttackPowerSound.isPlaying && m_currentTargetSoundValue == 0f) m_coreAttackPowerSound.Stop();

		float vol = m_currentSoundValue * m_globalVolumeMul;

		m_coreAttackPowerSound.volume = vol;
	}

	/// <summary>
	/// Starts at float.MinValue, so the first call to SetGlobalSoundVolume always counts as a
	/// change and updates every registered tower.
	/// </summary>
	static float m_globalVolumeMul = float.MinValue;

	static HashSet<PrismaticRayViewController> m_audioSourceSet = new HashSet<PrismaticRayViewController>();

	public static void SetGlobalSoundVolume(float in_valume)
	{
		if (in_valume != m_globalVolumeMul)
		{
			m_globalVolumeMul = in_valume;

			foreach (var audioSource in m_audioSourceSet)
			{
				if (audioSource != null) audioSource.UpdatePrismaticSoundVolume();
			}
		}

		// Entries that compare equal to null are pruned on every call, even when the volume is
		// unchanged.
		m_audioSourceSet.RemoveWhere((PrismaticRayViewController checkedOutOfRangeItem) => { return (checkedOutOfRangeItem == null); });
	}

	public void ForceSetTargetSoundValue(float in_targetValue)
	{
		// Ignored while not attacking, so a fade-in cannot start sound on an idle tower.
		if (m_isAttackNow) m_currentTargetSoundValue = in_targetValue;
	}

	public static void FadeinFadeoutPrismaticsSound(bool in_isfadeIn)
	{
		Debug.LogWarning("FadeOutAllPrismaticsSound");

		foreach (var audioSource in m_audioSourceSet)
		{
			if (audioSource != null)
			{
				if (audioSource.m_isAttackNow && in_isfadeIn) audioSource.ForceSetTargetSoundValue(1f);

				// Fade-out targets every tower, but ForceSetTargetSoundValue applies it only to
				// those attacking.
				if (!in_isfadeIn) audioSource.ForceSetTargetSoundValue(0f);

			}
		}

		m_audioSourceSet.RemoveWhere((PrismaticRayViewController checkedOutOfRangeItem) => { return (checkedOutOfRangeItem == null); });
	}


	public void RotateAndScaleRaysToTarget(Vector3 in_targetPosition)
	{
		if (!m_isMultiTargetMode)
		{
			//scale

			Vector3 vect = Vector3.one;
			// Length along z is the distance to the target. E.g. 10 units with CoreScale 2 gives
			// local z 5, which divides out the holder's CoreScale.
			vect.z = Vector3.Distance(in_targetPosition, m_coreHolder.LaserRayGroupTransform.position);
			m_coreHolder.LaserRayGroupTransform.localScale = vect / this.CoreScale;

			//rotate to laser camera to chdrgt core
			Vector3 correntOnCamera = m_coreHolder.LaserRayGroupTransform.position - in_targetPosition;
			// The negated vector points from the laser group toward the target.
			Quaternion vectRot = Quaternion.LookRotation(-correntOnCamera);

			TransformHelper.RotateLaserGroupBillboardWithLocalRotation(m_coreHolder.LaserGroupTransform, m_cameraTransform, vectRot);
		}
		else
		{
			// Each bound ray aims at its own target's damage point; in_targetPosition is not used
			// here.
			foreach (var pair in m_TargetRayPairDictionary)
			{
				pair.Value.UpdateTransform(this.CoreScale, m_cameraTransform);
			}
		}

	}


	private void SetActiveToCustomCoreParticle( bool in_active ) {
		ParticleHelper.EnableEmission( m_customCoreEffectParticle, in_active );
	}

	//multiple targets
	public void RefreshMultiAttackTargets(HashSet<MapObject> in_targets)
	{
		// Removals are collected first because a Dictionary cannot be modified while it is being
		// enumerated.
		HashSet<MapObject> targetsToRemove = new HashSet<MapObject>();

		foreach (var element in m_TargetRayPairDictionary)
		{
			if (!in_targets.Contains(element.Key)) targetsToRemove.Add(element.Key);
		}

		foreach (var target in targetsToRemove )
		{
			PrismaticSimpleRay simpleRay = m_TargetRayPairDictionary[target];

			m_freeMultitragetRaysPool.Add(simpleRay);

			simpleRay.Clear();

			m_TargetRayPairDictionary.Remove(target);
		}


		// Removals run before additions, so rays freed in this call can serve new targets in the
		// same call.
		foreach (var newTaregt in in_targets)
		{
			if (m_TargetRayPairDictionary.ContainsKey(newTaregt)) continue;

			// Takes whichever free ray the HashSet enumerates first. The pool holds MultiCoreCount
			// rays in all.
			var enumtr = m_freeMultitragetRaysPool.GetEnumerator();
			enumtr.MoveNext();
			PrismaticSimpleRay newRay = enumtr.Current;

			m_freeMultitragetRaysPool.Remove(newRay);
			m_TargetRayPairDictionary.Add(newTaregt, newRay);

			newRay.SetTarget(newTaregt.DamagePoint);

		}

	}

	public void ClearMultiAttackTargets()
	{
		foreach (var element in m_TargetRayPairDictionary)
		{
			PrismaticSimpleRay simpleRay = element.Value;

			m_freeMultitragetRaysPool.Add(simpleRay);

			simpleRay.Clear();
		}

		// Cleared after the loop, since removing during enumeration would throw.
		m_TargetRayPairDictionary.Clear();

	}



	public void SetVisualPowerEffectTargetValue(OverheatLevel in_level)
	{
		// Maps the overheat level to a target power of 0, 0.5 or 1, which Update eases toward. Any
		// other level leaves the target unchanged.
		switch (in_level)
		{
			case OverheatLevel.no_over_heat:
			{
				m_currentTargetPowerValue = 0f;
				break;
			}
			case OverheatLevel.overheat1:
			{
				m_currentTargetPowerValue = 0.5f;
				break;
			}
			case OverheatLevel.overheat2:
			{
				m_currentTargetPowerValue = 1f;
				break;
			}
		}
	}

	public void SetAttackMode(bool in_isMultiTarget)
	{
		m_isMultiTargetMode = in_isMultiTarget;

		// Only one of the two core objects is visible, and Update scrolls the material of that
		// one.
		m_coreHolder.MultiCoreObj.SetActive(in_isMultiTarget);
		m_coreHolder.CoreObj.SetActive(!in_isMultiTarget);
	}


	private void SetVisualPowerEffect(float in_power)
	{
		m_currentOreolRotationSpeed = Mathf.Lerp(m_prop.OreolMinRotationSpeed, m_prop.OreolMaxRotationSpeed, in_power);

		//scale crrnt layers
		SetRayWideByPower(in_power);
		//change color
		SetGlobalColorByPower(in_power);

	}

	private void SetRayWideByPower(float in_power)
	{
		// E.g. power 0.5 with LaserRayGroupWideScale 2 gives width 1.5. Only the outer ray's Y is
		// widened, and the damage particles grow by the same factor.
		float wide = Mathf.Lerp(1f ,m_prop.LaserRayGroupWideScale, in_power);
		m_coreHolder.OuterRayObj.transform.localScale = new Vector3(1f, wide, 1f);

		m_damageEffectParticle.startSize = m_startParticleSize * wide;

		float startRayScale = Mathf.Lerp(1f, m_prop.LaserStartRayMaxScale, in_power);
		m_coreHolder.StartRayObj.transform.localScale = Vector3.one * startRayScale;

		float oreolScale = Mathf.Lerp(1f, m_prop.LaserRayOreolWideScale, in_power);
		m_coreHolder.OreolGroupTransform.localScale = Vector3.one * oreolScale;

	}

	private void SetGlobalColorByPower(float in_power)
	{
		Color crrntColor = m_prop.MainColor;
		// The halo keeps MainColor's RGB and takes its alpha from the transparency curve at power
		// 0..1.
		crrntColor.a = m_prop.OreolTranspPowerCurve.Evaluate(in_power);
		m_oreolFronFaceRayMaterial.color = crrntColor;
		m_oreolBackFaceRayMaterial.color = crrntColor;

		// The RGB curves are sampled over 0..2, twice the power range.
		in_power *= 2f;

		crrntColor.r = m_prop.RedPowerCurve.Evaluate(in_power);
		crrntColor.g = m_prop.GreenPowerCurve.Evaluate(in_power);
		crrntColor.b = m_prop.BluePowerCurve.Evaluate(in_power);
		crrntColor.a = 1f;

		m_inearRayMaterial.SetColor(ShaderPropertyIDHolder.TintColor, crrntColor);
		m_coreCenterMaterial.color = crrntColor;
	}

	//Charge engent
	public void SetChargeValue(float in_level, bool in_smooth)
	{
		// Zero charge hides the core root and lighting particles; any other value shows them.
		if (in_level == 0f)
		{
			this.SetCoreActiveState(false);
		}
		else
		{
			this.SetCoreActiveState(true);
		}

		m_currentTargetChargeValue = in_level;

		if (in_smooth)
		{
			// Update eases toward the target, while the other branch applies it at once through
			// the private one-argument overload.
			m_targetChargeValueReached = false;
		}
		else
		{
			SetChargeValue(m_currentTargetChargeValue);
		}
	}

	private void SetCoreActiveState(bool in_active)
	{
		// Does nothing when either transform is unassigned.
		if (this.CoreRoot == null || this.LightingParticleTransform == null) return;

		this.CoreRoot.gameObject.SetActive(in_active);
		this.LightingParticleTransform.gameObject.SetActive(in_active);
	}

	private void SetChargeValue(float in_charge)
	{
		m_currentChargeValue = in_charge;
		// Full charge spins the petals at RotatorMaxSpeed and pulls them to offset 0. E.g.
		// PetalMaxOffset 0.2 at charge 0.25 gives an offset of 0.15 along local z.
		m_currentRotatorSpeed = m_prop.RotatorMaxSpeed * in_charge;

		float offset = m_prop.PetalMaxOffset * (1f - in_charge);
		Vector3 localOffsetVect = new Vector3(0f, 0f, offset);

		for (int i = 0; i < PetalTransformArray.Length; ++i)
		{
			// The whole local position is replaced, so each petal sits at (0, 0, offset) within
			// its parent.
			PetalTransformArray[i].localPosition = localOffsetVect;
		}
	}

	private void FindSetupElementMaterials()
	{
		// Renderer.material gives this renderer its own instance, so color and offset changes stay
		// on this tower.
		m_outerRayMaterial = m_coreHolder.OuterRayObj.GetComponent<Renderer>().material;

		m_inearRayMaterial = m_coreHolder.InearRayObj.GetComponent<Renderer>().material;
		m_startRayMaterial = m_coreHolder.StartRayObj.GetComponent<Renderer>().material;

		m_coreCenterMaterial = m_coreHolder.CoreCenterObj.GetComponent<Renderer>().material;
		m_coreGlowMaterial = m_coreHolder.CoreGlowObj.GetComponent<Renderer>().material;

		m_oreolFronFaceRayMaterial = m_coreHolder.OreolFronFaceRayObj.GetComponent<Renderer>().material;
		m_oreolBackFaceRayMaterial = m_coreHolder.OreolBackFaceRayObj.GetComponent<Renderer>().material;
		m_oreolGlowMaterial = m_coreHolder.OreolGlowObj.GetComponent<Renderer>().material;

		m_coreMaterial = m_coreHolder.CoreObj.GetComponent<Renderer>().material;

		m_multiCoreMaterial = m_coreHolder.MultiCoreObj.GetComponent<Renderer>().material;
		// The multi-target core center shares the single core center material, so
		// SetGlobalColorByPower tints both.
		m_coreHolder.MultiCoreCenterObj.GetComponent<Renderer>().material = m_coreCenterMaterial;

		// Draw order relative to the outer ray's queue Q: core Q-2, halo back face Q-1, outer ray
		// Q, inner ray Q+1, start ray Q+2, halo front face Q+3.
		int currentRenderQueue = m_outerRayMaterial.renderQueue;

		m_coreMaterial.renderQueue = currentRenderQueue - 2;

		m_oreolBackFaceRayMaterial.renderQueue = currentRenderQueue - 1;

		++currentRenderQueue;
		m_inearRayMaterial.renderQueue = currentRenderQueue;

		++currentRenderQueue;
		m_startRayMaterial.renderQueue = currentRenderQueue;

		++currentRenderQueue;
		m_oreolFronFaceRayMaterial.renderQueue = currentRenderQueue;

		Color correntColor = m_prop.MainColor;
		// The core keeps MainColor's alpha, while the rays and glows get alpha 1.
		m_coreMaterial.color = correntColor;
		correntColor.a = 1f;
		m_outerRayMaterial.color = correntColor;
		m_multiOuterRayMaterial.color = correntColor;
		m_oreolGlowMaterial.SetColor(ShaderPropertyIDHolder.TintColor, correntColor);
		m_coreGlowMaterial.SetColor(ShaderPropertyIDHolder.TintColor, correntColor);


	}

	private void RotatePetalRotator(float in_dt)
	{
		// At zero speed the petals keep their last rotation.
		if(m_currentRotatorSpeed <= 0f) return;

		m_currentRotatorValue += m_currentRotatorSpeed * in_dt;
		// The value is a fraction of a full turn, converted to degrees around local Y.
		if (m_currentRotatorValue > 1f) m_currentRotatorValue--;

		RotatorTransform.localRotation = Quaternion.AngleAxis(360f * m_currentRotatorValue, Vector3.up);
	}

	private void RotateRayOreol(float in_dt)
	{
		if(m_currentOreolRotationSpeed <= 0f) return;

		m_currentOreolRotationValue += in_dt * m_currentOreolRotationSpeed;

		if(m_currentOreolRotationValue > 1f) m_currentOreolRotationValue--;

		m_coreHolder.OreolGroupTransform.localRotation = Quaternion.AngleAxis(-360f * m_currentOreolRotationValue, Vector3.forward);
	}

}
