/*
 * Controls a hero's shield and hammer effects: the shield's warning-then-explosion sequence,
 * moving a damage point transform between shield and chest anchors, and a timed hammer fire effect
 * driven by curves. Settings come from a prop holder component that is looked up once and cached
 * in static fields shared by every instance. The shield and hammer sequences run as Job
 * coroutines, which Reset kills before restoring the shield. The static Effect_ID counter is
 * incremented before each pooled effect request, so every request gets a new id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HerculesViewController : EffectsControllerBase
{
    //Props holder
    public GameObject HerculesViewPropHolderObj;

    public GameObject ShieldObj;

    public Transform DamagePointTransform;
    public Transform DamagePointChestTargetTransform;
    public Transform DamagePointShieldTargetTransform;

    public Transform HammerTransform;

    // static
    private static bool s_propHolderIsInited;
    /// <summary>
    /// Whichever instance initializes first fills this for all instances; later instances'
    /// HerculesViewPropHolderObj is never read.
    /// </summary>
    private static HerculesViewControllerPropHolder s_propHolder;

    // switch animation
    Job _switchAnimation = null;

    // special vars not for copying in dublicates
    private bool _shieldExplosionBegan = false;

    // Hammer Damage Effect
    private bool m_damageEffectIsInited;
    private bool m_damageEffectExist;
    public static int Effect_ID = 0;

    private GameObject m_damageEffect;
    private GameObject m_damageFire_part1;
    private GameObject m_damageFire_part2;
    private GameObject m_damageParticle;

    private Transform m_damageFireTransform_part1;
    private Transform m_damageFireTransform_part2;

    private Material m_damageFireMaterial;
    //Attack
    private Job _attackJob = null;

    //init
    void TryInitPropHolder()
    {
        // The flag is set before GetComponent, so if the component is missing, s_propHolder stays
        // null and the lookup is not retried.
        if (s_propHolderIsInited) return;

        s_propHolderIsInited = true;
        s_propHolder = HerculesViewPropHolderObj.GetComponent<HerculesViewControllerPropHolder>();
    }

    public void Reset()
    {
        // Cleared first so that the SetDamagePointToShield call at the end is not skipped by its
        // guard.
        _shieldExplosionBegan = false;
        JobHelper.kill_job(_switchAnimation);
        JobHelper.kill_job(_attackJob);
        ShieldObj.SetActive(true);
        SetDamagePointToShield();
    }

    //Switch animation  -----------------------------------------------------------
    public void StartPlaySwitchAnimation()
    {
        // The damage point moves to the chest before the shield is hidden, so it never stays
        // parented to a deactivated object.
        SetDamagePointToChest();
        _switchAnimation = Job.make(ShieldBeforeExplosionRoutine());
    }

    System.Collections.IEnumerator ShieldBeforeExplosionRoutine()
    {
        // From here until Reset, SetDamagePointToShield calls are ignored.
        _shieldExplosionBegan = true;

        TryInitPropHolder();

        PlayShieldExplosionSound();

        //Before explosion
        Effect_ID += 1;
        // The warning effect is parented to the shield and lives for ShieldDiactivatedTime, the
        // same wait as the loop below, so it ends as the shield hides.
        ObjectsPool.instance.request_effect_instantiation(s_propHolder.ShieldBeforeExplosionEffectPrefabCode, "1", Vector3.zero, Quaternion.identity,
                                                            Effect_ID, ShieldObj.transform,
                                                            string.Empty, s_propHolder.ShieldDiactivatedTime, false, false);

        float currentTime = 0f;
        // Counts elapsed frame time; for example, a 0.5 s setting at 60 frames per second waits
        // about 30 frames.
        while (currentTime < s_propHolder.ShieldDiactivatedTime)
        {
            float dt = Time.deltaTime;
            currentTime += dt;
            yield return null;
        }

        ShieldObj.SetActive(false);

        //Explosion Effect
        Effect_ID += 1;

        // The position is read after deactivation; the explosion gets no parent and a 5 s
        // lifetime, so hiding the shield does not take it along.
        Vector3 explosionPosition = ShieldObj.transform.position;
        ObjectsPool.instance.request_effect_instantiation(s_propHolder.ShieldExplosionEffectPrefabCode, "1", explosionPosition,
                                                            Quaternion.Euler(90, 0, 0),
                                                            Effect_ID, null,
                                                            string.Empty, 5f, false, false);
        yield break;
    }

    //Damage point --------------------------------------
    public void SetDamagePointToChest()
    {
        SetDamagePointToParent(DamagePointChestTargetTransform);
    }

    public void SetDamagePointToShield()
    {
        if (_shieldExplosionBegan) return;      //  Solve problem when the hero change with shield wait shield destroy but after explosion set damage point to shield and DamagePointTransform become non-existent (..SwitchToInGame().. set InvisibleModel)
        SetDamagePointToParent(DamagePointShieldTargetTransform);
    }

    void SetDamagePointToParent(Transform in_parent)
    {
        // Without a damage point there is nothing to move.
        if (DamagePointTransform == null) return;

        DamagePointTransform.parent = in_parent;
        // Zeroing the local offset and rotation snaps the point exactly onto the new anchor.
        DamagePointTransform.localPosition = Vector3.zero;
        DamagePointTransform.localRotation = Quaternion.identity;
    }

    //HammerDamageEffect --------------------------------

    void TryInitDamageEffect()
    {
        if (m_damageEffectIsInited)
        {
            return;
        }
        // Marked before the pool request, so a failed request is not retried and
        // m_damageEffectExist stays false.
        m_damageEffectIsInited = true;

        // Reads s_propHolder, so TryInitPropHolder must run first; HammerDamageRoutine calls it
        // before the delay.
        m_damageEffect = ObjectsPool.instance.request_obj_instance(s_propHolder.DamageEffectPrefabCode, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Effect);

        if (null != m_damageEffect)
        {
            m_damageEffectExist = true;
            m_damageEffect.transform.parent = HammerTransform;
            m_damageEffect.transform.localPosition = s_propHolder.DamageEffectOffset;
            m_damageEffect.transform.localRotation = Quaternion.Euler(90, 0, 0);
            // Kept hidden on the hammer until HammerDamageRoutine shows it.
            m_damageEffect.SetActive(false);

            // Passing true includes inactive children; if a name occurs more than once, the last
            // match wins.
            var childArray = m_damageEffect.GetComponentsInChildren<Transform>(true);
            foreach (var currentChild in childArray)
            {
                if (currentChild.name == s_propHolder.DamageFireName_part1)
                {
                    m_damageFireTransform_part1 = currentChild;
                    m_damageFire_part1 = currentChild.gameObject;
                }
                else
                if (currentChild.name == s_propHolder.DamageFireName_part2)
                {
                    m_damageFireTransform_part2 = currentChild;
                    m_damageFire_part2 = currentChild.gameObject;
                }
                else
                if (currentChild.name == s_propHolder.DamageParticleName)
                {
                    m_damageParticle = currentChild.gameObject;
                }
            }

            // Both fire parts share one material instance, so a single SetColor call below tints
            // both.
            m_damageFireMaterial = m_damageFire_part1.GetComponent<Renderer>().material;
            m_damageFire_part2.GetComponent<Renderer>().material = m_damageFireMaterial;
        }
        else
        {
            m_damageEffectExist = false;
        }
    }

    public override void StartAttackRepeatableEffectsImpl()
    {
        // Each call starts a new job and stores it in _attackJob, replacing the stored reference.
        _attackJob = Job.make(HammerDamageRoutine());
    }

     System.Collections.IEnumerator HammerDamageRoutine()
    {
        TryInitPropHolder();

        yield return new WaitForSeconds(s_propHolder.DamageEffectStartDelay);

        TryInitDamageEffect();

        // Stops the routine when the pooled effect could not be created.
        if (!m_damageEffectExist)
        {
            yield break;
        }

        m_damageEffect.SetActive(true);

        float currentTime = 0.0f;
        // The curves are evaluated at elapsed seconds since the effect appeared.
        while (null != s_propHolder && currentTime < s_propHolder.DamageEffectLenght)
        {
            float dt = Time.deltaTime;
            currentTime += dt;

            // Stops the routine when either fire part was not found among the effect's children.
            if (null == m_damageFireTransform_part1 || null == m_damageFireTransform_part2)
            {
                yield break;
            }

            // update fire scale
            m_damageFireTransform_part1.localScale = Vector3.one * s_propHolder.DamageFireScale_part1.Evaluate(currentTime);
            m_damageFireTransform_part2.localScale = Vector3.one * s_propHolder.DamageFireScale_part2.Evaluate(currentTime);

            // update transparency
            Color newFireColor = Color.white;
            // RGB stays white and only alpha follows the transparency curve.
            newFireColor.a = s_propHolder.DamageFireTransparency.Evaluate(currentTime);
            m_damageFireMaterial.SetColor(ShaderPropertyIDHolder.TintColor, newFireColor);


            yield return null;
        }

        // Hides the effect again once the curve time has run out.
        if(null != m_damageEffect)
        {
            m_damageEffect.SetActive(false);
        }
       
    }

    public void ResetHammerDamageEffect()
    {
    }

    private void PlayShieldExplosionSound()
    {
        string event_name = "galiaph_shield_explosion";
        // Plays the sound in 3D at this object's transform.
        MasterAudioHelper.Play3DSound(event_name, transform);
    }

    public void HideShield()
    {
        ShieldObj.SetActive(false);
    }

    public void SetupShieldForPureRender()
    {
        ShieldObj.GetComponent<LendBridgePlainRender>().SetUpdateTimerUsageSource(true);
    }

    public void SetDamageMaterial()
    {
    }

    public void SetOriginMaterial()
    {
    }
}
