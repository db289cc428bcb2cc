/*
 * Shows a crystal dropping in or being reclaimed, tinted by its crystal family.
 * SetupAnimationByCrystalType returns any previous crystal to the pool and resets the animation.
 * It then switches the effect elements for drop or reclaim, colours every material and places a
 * pooled crystal model under the crystal root. For a drop, Update waits
 * ConfigConstants.crystal_drop_delay seconds, then shows the effect group. It then grows the scale
 * group and fades in the circles over the prop holder's fade-in time. Disabling releases the
 * crystal and hides the effect group.
 */
using UnityEngine;

public class CrystalDropEffectViewController : MonoBehaviour 
{
	public GameObject TechLabViewPropHolderPref;

	public GameObject EffectGroup;
	public Transform CrystalRoot;
	public Transform ScaleGroupRoot;

	public GameObject ExplosionGlow;
	public GameObject GodRays;
	public GameObject ExplosionSmoke;
	public GameObject ParticleAlienSymbols;
	public GameObject Glow;
	public GameObject RadiusWave;
	public GameObject CrystalCircleIn;
	public GameObject CrystalCircleOut;
	
	/// <summary>
	/// Tuning values are read from the component on the referenced prefab asset, not from a scene
	/// instance.
	/// </summary>
	private TechLabViewPropHolder m_propHolder;
	
	private Material m_ExplosionGlowMat;
	private Material m_GodRaysMat;
	private Material m_ExplosionSmokeMat;
	private Material m_ParticleAlienSymbolsMat;
	private Material m_GlowMat;
	private Material m_RadiusWaveMat;
	private Material m_CrystalCircleMat;

	private ParticleSystem m_GodRaysParticle;

	private int m_tintColorShaderPropID;
	private int m_distantSecondColorShaderPropID;

	private bool m_isInit;

	private Color m_mainColor;

	private GameObject m_crystal;
	private CrystalType m_crystalType;

	/// <summary>
	/// False for a reclaim: that effect is shown at once, without the delay or the fade-in.
	/// </summary>
	private bool m_needPlayAnimation;
	
	private float m_currentDelayTime;
	private bool m_delayTimeIsLeft;
	
	private float m_currentDropFadeInAnimationTime;
	private bool m_dropFadeInAnimationTimeIsLeft;
	
	private void OnDisable()
	{
		Release();
	}
	
	private void Update()
	{
		if (m_needPlayAnimation)
		{
			float deltaTime = Time.deltaTime;

			// Two phases run in order, first the delay and then the fade-in; each flag marks its
			// phase as done.
			if (!m_delayTimeIsLeft)
			{
				m_currentDelayTime += deltaTime;
				if (m_currentDelayTime > ConfigConstants.crystal_drop_delay)
				{
					m_delayTimeIsLeft = true;
					EffectGroup.SetActive(true);
				}
			}
			else if (!m_dropFadeInAnimationTimeIsLeft)
			{
				m_currentDropFadeInAnimationTime += deltaTime;
				// The final value is set to exactly 1, so the last frame is not left at a
				// fraction.
				if (m_currentDropFadeInAnimationTime > m_propHolder.DropFadeInAnimationTime)
				{
					m_dropFadeInAnimationTimeIsLeft = true;
					SetFadeinAnimationValue(1.0f);
					m_needPlayAnimation = false;
				}
				else
				{
					// Example: fade-in time 0.5 and elapsed 0.2 give 0.4, so the scale group is at
					// 0.4 and the circles at 40% of their alpha.
					float clampedAtn = m_currentDropFadeInAnimationTime / m_propHolder.DropFadeInAnimationTime;
					SetFadeinAnimationValue(clampedAtn);
				}
			}
		}
	}

	public void SetupAnimationByCrystalType(CrystalType in_type, bool in_isForReclaim)
	{
		TryInit();

		// Returning the previous crystal first means repeated calls never leave two models under
		// the root.
		Release();

		m_needPlayAnimation = true;

		m_crystalType = in_type;

		SetupTransformsByEffectType(in_isForReclaim);

		m_needPlayAnimation = !in_isForReclaim;

		// Crystal types missing from the switch keep the idle colour.
		Color mainColor = m_propHolder.IdleColor;

		switch (in_type)
		{
			case CrystalType.entity_fr:
			case CrystalType.entity_sh:
			case CrystalType.entity_cr:
			{
				mainColor = m_propHolder.EntityColor;
			}
			break;
			
			case CrystalType.impulse_fr:
			case CrystalType.impulse_sh:
			case CrystalType.impulse_cr:
			{
				mainColor = m_propHolder.ImpulseColor;
			}
			break;
			
			case CrystalType.spirit_fr:
			case CrystalType.spirit_sh:
			case CrystalType.spirit_cr:
			{
				mainColor = m_propHolder.SpiritColor;
			}
			break;
			
			case CrystalType.shadow_fr:
			case CrystalType.shadow_sh:
			case CrystalType.shadow_cr:
			{
				mainColor = m_propHolder.ShadowColor;
			}
			break;
		}
		
		m_mainColor = mainColor;

		m_ExplosionGlowMat.SetColor(m_tintColorShaderPropID, mainColor);
		m_GodRaysMat.SetColor(m_tintColorShaderPropID, mainColor);
		m_ExplosionSmokeMat.SetColor(m_tintColorShaderPropID, mainColor);

		// The symbols material gets the full colour on _Color2 and a reduced alpha on its main
		// colour.
		m_ParticleAlienSymbolsMat.SetColor(m_distantSecondColorShaderPropID, mainColor);
		Color color1 = mainColor;
		color1.a = color1.a * m_propHolder.Color1AlphaMultiplier;
		m_ParticleAlienSymbolsMat.color = color1;

		m_GlowMat.SetColor(m_tintColorShaderPropID, mainColor);
		m_RadiusWaveMat.SetColor(m_tintColorShaderPropID, mainColor);

		// Circles start fully transparent. A drop's fade-in raises them, while a reclaim leaves
		// them at zero because no fade-in runs.
		SetColorForCircles(mainColor, 0.0f);

        // The crystal model is requested from the pool by the enum value's name.
        m_crystal = ObjectsPool.instance.request_obj_instance(m_crystalType.ToString(),
                                                              "1",
                                                              Vector3.zero, 
                                                              Quaternion.identity,
                                                              ObjectPrefabType.MapObject);

		if (m_crystal != null)
		{
	        Transform crystalTransform = m_crystal.transform;
	        crystalTransform.parent = CrystalRoot;
	        crystalTransform.localPosition = Vector3.zero;
	        crystalTransform.localRotation = Quaternion.identity;
	        crystalTransform.localScale = Vector3.one;

            // The glow renders one queue step before the crystal's material, so the crystal is
            // drawn over it.
            m_GlowMat.renderQueue = m_crystal.GetComponent<Renderer>().material.renderQueue - 1;
		}
	}
	
	public void Release()
	{
		if (m_crystal != null)
		{
            ObjectsPool.instance.disable_obj(m_crystal, m_crystalType.ToString(), "1", ObjectPrefabType.MapObject);
	        m_crystal = null;
		}

		// This also hides the effect group; the setup or the delay phase must show it again.
		ResetAnimation();
	}

	private void ResetAnimation()
	{
		m_currentDelayTime = 0.0f;
		m_delayTimeIsLeft = false;
		m_currentDropFadeInAnimationTime = 0.0f;
		m_dropFadeInAnimationTimeIsLeft = false;
		m_needPlayAnimation = false;

		EffectGroup.SetActive(false);
	}
	
	private void TryInit()
	{
		if (m_isInit == true)
		{
			return;
		}
		
		// Caches the prop holder, the shader property IDs, the material instances and the god-rays
		// particle system.
		m_propHolder = TechLabViewPropHolderPref.GetComponent<TechLabViewPropHolder>();
		
		m_tintColorShaderPropID = Shader.PropertyToID("_TintColor");
		m_distantSecondColorShaderPropID = Shader.PropertyToID("_Color2");
		
		SetupElementMaterials();

		m_GodRaysParticle = GodRays.GetComponent<ParticleSystem>();
	}

	private void SetFadeinAnimationValue(float in_value)
	{
		ScaleGroupRoot.localScale = Vector3.one * in_value;
		SetColorForCircles(m_mainColor, in_value);
	}
	
	private void SetColorForCircles(Color in_color, float in_opacity)
	{
		// Two alphas go on the shared circle material: _Color2 gets base alpha times opacity, and
		// the main colour is further multiplied by Color1AlphaMultiplier. Example: base 1, opacity
		// 0.5 and multiplier 0.4 give 0.5 and 0.2.
		in_color.a = in_color.a * in_opacity;
		m_CrystalCircleMat.SetColor(m_distantSecondColorShaderPropID, in_color);
		
		in_color.a = in_color.a * m_propHolder.Color1AlphaMultiplier;
		m_CrystalCircleMat.color = in_color;
	}
	
	private void SetupElementMaterials()
	{
		m_ExplosionGlowMat = ExplosionGlow.GetComponent<Renderer>().material;
		m_GodRaysMat = GodRays.GetComponent<Renderer>().material;
		m_ExplosionSmokeMat = ExplosionSmoke.GetComponent<Renderer>().material;
		m_ParticleAlienSymbolsMat = ParticleAlienSymbols.GetComponent<Renderer>().material;
		m_GlowMat = Glow.GetComponent<Renderer>().material;
		m_RadiusWaveMat = RadiusWave.GetComponent<Renderer>().material;
		m_CrystalCircleMat = CrystalCircleIn.GetComponent<Renderer>().material;
		// Both circles share one material instance, so colouring it once tints both.
		CrystalCircleOut.GetComponent<Renderer>().material = m_CrystalCircleMat;
	}

	private void SetupTransformsByEffectType(bool in_isForReclaim)
	{
		// A reclaim shows the effect group immediately and hides the scaled group and the
		// drop-only elements. A drop keeps the group hidden until the delay ends.
		EffectGroup.SetActive(in_isForReclaim);
		ScaleGroupRoot.gameObject.SetActive(!in_isForReclaim);
		
		ParticleAlienSymbols.SetActive(!in_isForReclaim);
		Glow.SetActive(!in_isForReclaim);
		RadiusWave.SetActive(!in_isForReclaim);
		
		// A reclaim negates the god-ray speed so the particles move the other way, and its
		// emission rate below is zero.
		m_GodRaysParticle.startSpeed = !in_isForReclaim ? m_propHolder.GodRayParticleSpeed : -m_propHolder.GodRayParticleSpeed;
		
		Vector3 godRaysPos = m_GodRaysParticle.transform.localPosition;
		godRaysPos.y = !in_isForReclaim ? m_propHolder.GodRayParticlePosDrop : m_propHolder.GodRayParticlePosReclaim;
		m_GodRaysParticle.transform.localPosition = godRaysPos;
		
		// Emission rises from 0.1 to 1 over the first three quarters of the system's normalized
		// duration, multiplied by the drop rate.
		AnimationCurve newGodRaysCurve = new AnimationCurve();
		newGodRaysCurve.AddKey(0.0f, 0.1f);
		newGodRaysCurve.AddKey(0.75f, 1.0f);
		
		ParticleSystem.EmissionModule godRaysEmission = m_GodRaysParticle.emission;
		godRaysEmission.rate = new  ParticleSystem.MinMaxCurve(!in_isForReclaim ? m_propHolder.GodRayParticleEmissionRateDrop : 0.0f, newGodRaysCurve);
	}
}
