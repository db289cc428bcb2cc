/*
 * Holds the per-attack settings that bullet firing reads. AttackInfoContainer pairs one
 * AttackInfoPropContainer with the shot points and attack transforms for an attack.
 * AttackInfoPropContainer is a serializable set of bullet and damage-effect values, and its two
 * CreateClone overloads build fresh instances, either from another container or from an
 * ObjectPropertiesCommon component. The clone taken from a component picks the air or ground
 * damage-effect pair by target kind, so one component can yield two different containers.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class AttackInfoContainer
{
    /// <summary>
    /// Bullet and damage-effect values for this attack; the transform arrays below sit outside it,
    /// so the CreateClone methods never copy them.
    /// </summary>
    public AttackInfoPropContainer Prop;

    public Transform[] ShotPoints;
    public Transform[] AttackTransformsContinuous;
    public Transform[] AttackTransformsEveryAttack;
}

[Serializable]
public class AttackInfoPropContainer
{
    /// <summary>
    /// Read together with BulletCodeVersion; -1 with version 1 is the default, and both CreateClone
    /// overloads copy the pair together.
    /// </summary>
    public int BulletCode = -1;
    public int BulletCodeVersion = 1;
    public int NumberOfBullets;
    public bool SupportVerticalStacking = true; //only for ground targets, not for Air
    public string BulletMovementAlgorithmName = String.Empty;
    public int BulletDelayMS = 0;
    public bool DoNotCutoffBulletLifetime = false;
    public bool RandomizeBulletsCoords = false;
    public bool ActivateAttackTransformsSeparated = false;//false - no delay between attack transforms.
    public float BulletsInterval = 0.0f;
    public bool DamageEffectOnEnterAttack = false;
    public int DamageEffectCode = -1;
    public int DamageEffectCodeVersion = 1;
    public bool IsParticleBullet = false;

    /// <summary>
    /// Field-by-field copy; in_sourceInfo must be non-null or the first read throws. Every value is
    /// copied as is except ActivateAttackTransformsSeparated.
    /// </summary>
    public static AttackInfoPropContainer CreateClone(AttackInfoPropContainer in_sourceInfo)
    {
        AttackInfoPropContainer newCopiedInfo = new AttackInfoPropContainer();
        
        newCopiedInfo.IsParticleBullet = in_sourceInfo.IsParticleBullet;
        newCopiedInfo.NumberOfBullets = in_sourceInfo.NumberOfBullets;
        newCopiedInfo.SupportVerticalStacking = in_sourceInfo.SupportVerticalStacking;
        newCopiedInfo.BulletCode = in_sourceInfo.BulletCode;
        newCopiedInfo.BulletCodeVersion = in_sourceInfo.BulletCodeVersion;
        newCopiedInfo.BulletMovementAlgorithmName = in_sourceInfo.BulletMovementAlgorithmName;
        newCopiedInfo.BulletDelayMS = in_sourceInfo.BulletDelayMS;
        newCopiedInfo.DoNotCutoffBulletLifetime = in_sourceInfo.DoNotCutoffBulletLifetime;
        newCopiedInfo.RandomizeBulletsCoords = in_sourceInfo.RandomizeBulletsCoords;
        newCopiedInfo.ActivateAttackTransformsSeparated = true; //always TRUE for this feature
        newCopiedInfo.BulletsInterval = in_sourceInfo.BulletsInterval;
        newCopiedInfo.DamageEffectOnEnterAttack = in_sourceInfo.DamageEffectOnEnterAttack;
        newCopiedInfo.DamageEffectCode = in_sourceInfo.DamageEffectCode;
        newCopiedInfo.DamageEffectCodeVersion = in_sourceInfo.DamageEffectCodeVersion;

        return newCopiedInfo;
    }

    /// <summary>
    /// Builds a container from a component's settings. With a null in_objectProp it returns the
    /// field defaults: BulletCode -1, NumberOfBullets 0, SupportVerticalStacking true, an empty
    /// algorithm name and DamageEffectCode -1.
    /// </summary>
    public static AttackInfoPropContainer CreateClone(ObjectPropertiesCommon in_objectProp, bool isFlyingTarget)
    {
        AttackInfoPropContainer newCopiedInfo = new AttackInfoPropContainer();
        
        if (in_objectProp != null)
        {
            newCopiedInfo.IsParticleBullet = in_objectProp.IsParticleBullet;
            newCopiedInfo.NumberOfBullets = in_objectProp.NumberOfBullets;
            newCopiedInfo.BulletCode = in_objectProp.BulletCode;
            newCopiedInfo.BulletCodeVersion = in_objectProp.BulletCodeVersion;
            newCopiedInfo.SupportVerticalStacking = in_objectProp.SupportVerticalStacking;
            newCopiedInfo.BulletMovementAlgorithmName = in_objectProp.BulletMovementAlgorithmName;
            newCopiedInfo.BulletDelayMS = in_objectProp.BulletDelayMS;
            newCopiedInfo.DoNotCutoffBulletLifetime = in_objectProp.DoNotCutoffBulletLifetime;
            newCopiedInfo.RandomizeBulletsCoords = in_objectProp.RandomizeBulletsCoords;
            newCopiedInfo.ActivateAttackTransformsSeparated = in_objectProp.ActivateAttackTransformsSeparated;
            newCopiedInfo.BulletsInterval = in_objectProp.BulletsInterval;
            newCopiedInfo.DamageEffectOnEnterAttack = in_objectProp.DamageEffectOnEnterAttack;
            // Flying targets take DamageEffectCode and its version, and ground targets take the
            // Ground pair, so code and version always come from the same pair.
            if (isFlyingTarget)
            {
                newCopiedInfo.DamageEffectCode = in_objectProp.DamageEffectCode;
                newCopiedInfo.DamageEffectCodeVersion = in_objectProp.DamageEffectCodeVersion;
            }
            else
            {
                newCopiedInfo.DamageEffectCode = in_objectProp.GroundDamageEffectCode;
                newCopiedInfo.DamageEffectCodeVersion = in_objectProp.GroundDamageEffectCodeVersion; 
            }
        }

        return newCopiedInfo;
    }
}
