/*
 * Drives the visuals of one hero: a wrath mode that switches the hero color mode, afterburn and
 * flash objects on or off, and a gun glow that warms during continuous attacks. The base class
 * calls the attack start and stop overrides, and these only set a flag. Update then ramps the glow
 * value between 0 and 1 and tints the gun renderer through a property block. Entering wrath plays
 * one of two sounds, alternating between them, unless the object was set up for pure rendering.
 */
using UnityEngine;

public class AtlasHeroViewController : EffectsControllerBase
{
    private const string ATLAS_SPEC_SOUND_01 = "2000.activation";
    private const string ATLAS_SPEC_SOUND_02 = "2200.activation";
    public HeroColorController HeroColor;
    public GameObject EngineAfterburn;
    public GameObject WrathFlash;
    public Renderer GunBurnRenderer;
    public Color GunBurnNormalRimColor;
    public float GunWarmAttackSpeed = 1.0f;
    public float GunWarmReleaseSpeed = 0.2f;

    private bool m_isInit;
    private MaterialPropertyBlock m_gunPropBlock;
    private bool m_wrathStateEnable;
    private bool m_setupForPureRender;
    private bool m_isGunBurnWarming;
    private float m_currentGunBurnWarmingValue;

    /// <summary>
    /// The flag is flipped and the old value passed back, so SetWrathState always gets past its
    /// equality guard and reapplies the current state, e.g. false becomes true internally, then
    /// SetWrathState(false) applies false to every visual.
    /// </summary>
    void OnEnable()
    {
        m_wrathStateEnable = !m_wrathStateEnable;
        SetWrathState(!m_wrathStateEnable);

        ForceSetGunBurnWarmingValue(0.0f);
    }

    void OnDisable()
    {
        SetWrathState(false);
        m_setupForPureRender = false;
    }

    /// <summary>
    /// The glow rises by GunWarmAttackSpeed per second while attacking and falls by
    /// GunWarmReleaseSpeed otherwise, clamped to 0..1; with the defaults it fills in 1 s and
    /// empties in 5 s.
    /// </summary>
    void Update()
    {
        TryInit();

        var dt = Time.deltaTime;

        var newValue = m_currentGunBurnWarmingValue;
        if (m_isGunBurnWarming)
        {
            newValue += dt * GunWarmAttackSpeed;
            if (newValue > 1.0f)
                newValue = 1.0f;
        }
        else
        {
            newValue -= dt * GunWarmReleaseSpeed;
            if (newValue < 0.0f)
                newValue = 0.0f;
        }
        SetGunBurnWarmingValue(newValue);
    }

    /// <summary>
    /// Once the value sits clamped at 0 or 1, this skips rewriting the property block every frame.
    /// </summary>
    public void SetGunBurnWarmingValue(float in_value)
    {
        if (m_currentGunBurnWarmingValue == in_value)
            return;
        ForceSetGunBurnWarmingValue(in_value);
    }

    /// <summary>
    /// 0 gives black and 1 gives GunBurnNormalRimColor; without a renderer it returns before
    /// storing the value.
    /// </summary>
    public void ForceSetGunBurnWarmingValue(float in_value)
    {
        TryInit();

        if (GunBurnRenderer == null)
            return;

        m_currentGunBurnWarmingValue = in_value;
        var color = Color.Lerp(Color.black, GunBurnNormalRimColor, in_value);
        m_gunPropBlock.SetColor(ShaderPropertyIDHolder.TintColor, color);
        GunBurnRenderer.SetPropertyBlock(m_gunPropBlock);            
    }

    public void SetWrathState(bool in_wrathStateEnable)
    {
        if (m_wrathStateEnable == in_wrathStateEnable)
            return;

        m_wrathStateEnable = in_wrathStateEnable;

        if (m_wrathStateEnable)
            Play3DSound();

        HeroColor.SetColorMode(m_wrathStateEnable);
        EngineAfterburn.SetActive(m_wrathStateEnable);
        WrathFlash.SetActive(m_wrathStateEnable);
    }

    private void TryInit()
    {
        if (m_isInit)
            return;

        m_isInit = true;
        m_gunPropBlock = new MaterialPropertyBlock();
    }

    public override void StartAttackContinuousffectsImpl()
    {
        m_isGunBurnWarming = true;
    }

    public override void StopAttackContinuousffectsImpl()
    {
        m_isGunBurnWarming = false;
    }

    /// <summary>
    /// Marks the object so that Play3DSound stays silent; OnDisable clears the mark.
    /// </summary>
    public void SetWrathStateForPureRender(bool in_wrathStateEnable)
    {
        m_setupForPureRender = true;
        SetWrathState(in_wrathStateEnable);
    }

    /// <summary>
    /// The static toggle is shared by every instance, so consecutive wrath activations across all
    /// heroes alternate between the two sounds.
    /// </summary>
    private void Play3DSound()
    {
        if (m_setupForPureRender)
            return;

        ActiveFirstSound = !ActiveFirstSound;
        var soundToPlay = ActiveFirstSound ? ATLAS_SPEC_SOUND_01 : ATLAS_SPEC_SOUND_02;

        MasterAudioHelper.Play3DSound(soundToPlay, this.transform);
    }
    static private bool ActiveFirstSound = true;
}
