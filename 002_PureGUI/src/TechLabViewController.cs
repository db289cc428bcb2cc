/*
 * Builds a tech-lab projector effect and tints it by statue type. Awake spawns the projector
 * prefab under LensRoot, caches its effect holder and shader property IDs, and orders the lens to
 * draw before its glow. Update loops the lens-glow phase along the LensGlowFocus curve while
 * working. SetColorAndWorkingByCrystalType switches the projector group on or off and pushes one
 * color to the lens, glow, rings and particles. The reused m_LensGlowProjectionPropBlock holds
 * both the phase and the color, so Update's per-frame write keeps the color set earlier.
 */
using UnityEngine;

public class TechLabViewController : MonoBehaviour
{
    /// <summary>
    /// Its root must carry a TechLabViewEffectHolder, which Awake reads right after spawning it.
    /// </summary>
    public GameObject TechLabViewProjectorHolderPref;
    public TechLabViewPropHolder TechLabViewPropHolder;
    public Transform LensRoot;

    public bool testInitForPreview;

    public StatueType Type;

    private TechLabViewEffectHolder m_effectHolder;

    private int m_lensGlowPhaseShaderPropID;
    private int m_specularPowerShaderPropID;

    private float m_lensGlowPhaseAnimationLenght;
    private float m_currentProjectorGlowOffset;
    private float m_currentLensPhaseValue;

    private bool m_isWorking = true;
    /// <summary>
    /// Reused every frame; SetColorAndWorkingByCrystalType also writes its color, so that color
    /// lasts through later phase updates.
    /// </summary>
    private MaterialPropertyBlock m_LensGlowProjectionPropBlock;

    void Awake()
    {
        GameObject tempProjector = GameObject.Instantiate(TechLabViewProjectorHolderPref) as GameObject;
        // Parenting first and then zeroing the local transform seats the projector exactly on
        // LensRoot.
        tempProjector.transform.parent = this.LensRoot;
        tempProjector.transform.localRotation = Quaternion.identity;
        tempProjector.transform.localScale = Vector3.one;
        tempProjector.transform.localPosition = Vector3.zero;

        this.m_effectHolder = tempProjector.GetComponent<TechLabViewEffectHolder>();
        this.m_lensGlowPhaseShaderPropID = Shader.PropertyToID("_PhaseValue");
        // This ID is used to set the lens color in SetColorAndWorkingByCrystalType.
        this.m_specularPowerShaderPropID = Shader.PropertyToID("_SpecularColor");

        this.SetupElementMaterials();

        this.m_LensGlowProjectionPropBlock = new MaterialPropertyBlock();

        // Loop length is the time of the curve's last key, so the curve needs at least one key.
        this.m_lensGlowPhaseAnimationLenght = this.TechLabViewPropHolder.LensGlowFocus.keys[this.TechLabViewPropHolder.LensGlowFocus.length - 1].time;
    }

    void OnEnable()
    {
        // Each enable restarts the glow loop at the curve's start.
        this.m_currentLensPhaseValue = 0f;
    }

    void Update()
    {
        if (this.m_isWorking == true)
        {

            float dTime = Time.deltaTime;
            this.m_currentLensPhaseValue += dTime;
            if (this.m_currentLensPhaseValue > this.m_lensGlowPhaseAnimationLenght)
            {
                // Wraps instead of resetting to zero, keeping the overshoot; with a length of 2, a
                // value of 2.1 becomes 0.1.
                this.m_currentLensPhaseValue %= this.m_lensGlowPhaseAnimationLenght;
            }
            float phaseOffset = this.TechLabViewPropHolder.LensGlowFocus.Evaluate(this.m_currentLensPhaseValue);

            this.m_LensGlowProjectionPropBlock.SetFloat(this.m_lensGlowPhaseShaderPropID, phaseOffset);
            this.m_effectHolder.LensGlowRenderer.SetPropertyBlock(this.m_LensGlowProjectionPropBlock);
        }
    }

    public void SetColorAndWorkingByCrystalType(StatueType in_type)
    {
        if (this.m_effectHolder == null || this.m_effectHolder.ProjectorWorkGroup == null)
        {
            return;
        }

        // None stops the glow animation in Update and hides the projector group.
        this.m_isWorking = (in_type != StatueType.None);
        this.m_effectHolder.ProjectorWorkGroup.SetActive(this.m_isWorking);

        // IdleColor stays in use for None and for any type the switch does not list.
        Color curColorWithAlpha = this.TechLabViewPropHolder.IdleColor;

        if (this.m_isWorking == true)
        {
            switch (in_type)
            {
                case StatueType.Entity:
                    {
                        curColorWithAlpha = this.TechLabViewPropHolder.EntityColor;
                        break;
                    }
                case StatueType.Impulse:
                    {
                        curColorWithAlpha = this.TechLabViewPropHolder.ImpulseColor;
                        break;
                    }
                case StatueType.Spirit:
                    {
                        curColorWithAlpha = this.TechLabViewPropHolder.SpiritColor;
                        break;
                    }
                case StatueType.Shadow:
                    {
                        curColorWithAlpha = this.TechLabViewPropHolder.ShadowColor;
                        break;
                    }
            }
        }

        // Set even when not working, so an idle lens still shows IdleColor.
        MaterialPropertyBlock lensColor = new MaterialPropertyBlock();
        lensColor.SetColor(this.m_specularPowerShaderPropID, curColorWithAlpha);
        this.m_effectHolder.LensRenderer.SetPropertyBlock(lensColor);

        if (this.m_isWorking == true)
        {
            Color curColorWithAlphaProjectors = curColorWithAlpha;
            // Only the glow's alpha is scaled; for example, alpha 0.8 with GlowAlphaMultiplier 0.5
            // gives 0.4.
            curColorWithAlphaProjectors.a = curColorWithAlphaProjectors.a * this.TechLabViewPropHolder.GlowAlphaMultiplier;

            MaterialPropertyBlock projGlowColorInfo = new MaterialPropertyBlock();
            projGlowColorInfo.SetColor(ShaderPropertyIDHolder.Color, curColorWithAlphaProjectors);
            // The UV mover receives the same block that goes to the glow renderer.
            this.m_effectHolder.ProjectorGlowUVMover.SetSourceMatPropBlock(projGlowColorInfo);
            this.m_effectHolder.ProjectorGlowRenderer.SetPropertyBlock(projGlowColorInfo);

            // Written into the shared block so Update's phase writes carry this color along.
            this.m_LensGlowProjectionPropBlock.SetColor(ShaderPropertyIDHolder.Color, curColorWithAlpha);
            this.m_effectHolder.LensGlowRenderer.SetPropertyBlock(this.m_LensGlowProjectionPropBlock);

            MaterialPropertyBlock ringsProjColorInfo = new MaterialPropertyBlock();
            ringsProjColorInfo.SetColor(ShaderPropertyIDHolder.Color, curColorWithAlpha);
            // The rings get the full color in Color and a copy with alpha scaled by
            // RingInearAlphaMultiplier in Color2.
            Color curColorWithAlphaInear = curColorWithAlpha;
            curColorWithAlphaInear.a = curColorWithAlphaInear.a * this.TechLabViewPropHolder.RingInearAlphaMultiplier;
            ringsProjColorInfo.SetColor(ShaderPropertyIDHolder.Color2, curColorWithAlphaInear);

            this.m_effectHolder.ProjectorRingARenderer.SetPropertyBlock(ringsProjColorInfo);
            this.m_effectHolder.ProjectorRingBRenderer.SetPropertyBlock(ringsProjColorInfo);
            this.m_effectHolder.ProjectorRingCRenderer.SetPropertyBlock(ringsProjColorInfo);

            MaterialPropertyBlock particleProjColorInfo = new MaterialPropertyBlock();
            particleProjColorInfo.SetColor(ShaderPropertyIDHolder.TintColor, curColorWithAlpha);
            this.m_effectHolder.ProjectorParticleRenderer.SetPropertyBlock(particleProjColorInfo);
        }
    }

    private void SetupElementMaterials()
    {
        // Sorting Layers
        Material matLens = this.m_effectHolder.LensRenderer.sharedMaterial;
        Material matGlow = this.m_effectHolder.LensGlowRenderer.sharedMaterial;
        // renderQueue is set on the shared materials, so it affects every renderer using them; the
        // lens is queued one slot before the glow.
        matLens.renderQueue = matGlow.renderQueue - 1;
    }
}
