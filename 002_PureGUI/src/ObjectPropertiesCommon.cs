using UnityEngine;


/// <summary>
/// It`s sample MonoBehaviour object inside BuildableObject(turret, building, base) prefab
/// </summary>
[ExecuteInEditMode]
public class ObjectPropertiesCommon : MonoBehaviour
{
    #region Settings

    // Bullet firing
    [SerializeField]
    [HideInInspector]
    public bool ShadowPlaneEnable = false;
    [SerializeField]
    [HideInInspector]
    public int ShadowType = 0;

    [SerializeField]
    [HideInInspector]
    public Vector2 ShadowSize = new Vector2(1, 1);
    [SerializeField]
    [HideInInspector]
    public Vector2 ShadowOffset = new Vector2(0, 0);

    /// <summary>
    /// Serialized assets that predate the version field load it as 0, so BulletCodeVersion tells
    /// whether the -1 default of BulletCode was applied or an older 0 is stored.
    /// </summary>
    public int BulletCode = -1; // Use -1 as a default value for this by using BulletCodeVersion 1
    public int BulletCodeVersion = 1; // For fixing the default value that initially should be 0, but with negative values not specified explicitly
    public bool IsParticleBullet = false;
    public int NumberOfBullets = 1;
    public int BulletDelayMS = 0;
    public float BulletDestroyDelay = 1f;
    public float BulletSpeedCoeff = 1f;
    public float BulletMinDistanceToTarget = 0.2f;
    public bool DoNotCutoffBulletLifetime = false;
    public bool DamageEffectOnEnterAttack = false;
    public bool GroundEffectOnActivation = false;
    public bool SetDamagePointAsParent = false;
    public bool EffectOnGround = false;
    public bool SupportVerticalStacking = true;
    public float DestroyLiftingDownTime = 0.2f;
    /// <summary>
    /// Same versioning scheme as BulletCode: a version of 1 means the -1 default of
    /// MarkerOnGroundEffectCode is the real "not set" value.
    /// </summary>
    public int MarkerOnGroundEffectCode = -1; // Use -1 as a default value for this by using MarkerOnGroundEffectVersion 1
    public int MarkerOnGroundEffectVersion = 1;
    public bool RandomizeBulletsCoords = false;
    public float BulletsInterval = 0f;
    public bool RotateToTargetDamagePoint = false;
    // /Bullet firing

    // Animations
    public bool TurretRotationAroundOnIdle = false;
    public float TurretRotationAroundUpAngle = -15f;
    public float TurretAngleSpeed = 30f;
    /// <summary>
    /// When false, animation parameters stay the same at any camera distance.
    /// </summary>
    public bool SkinAnimationLods = true; // If true animation controller will change animation parameters depending on distance to Camera
    public float AnimationsPerCell = 1f; // Animation per tile when unit is moving
    public float FlyingRollAmpCoeff = 1f;
    /// <summary>
    /// Time in milliseconds for a full half-turn; a larger value turns the object more slowly.
    /// </summary>
    public float Rotation180Time = 1000f;
    public float ParabolicBulletMaxHeight = 3;
    // /Animations

    // Transforms here
    public Transform BasicTransform = null;
    public Transform RotationTransform = null;
    public Transform VerticalBasicRotationTransform = null;
    public Transform[] AttackTransformsContinuous = null;
    public Transform[] AttackTransformsEveryAttack = null;
    public bool ActivateAttackTransformsSeparated = false;
    public Transform[] WorkingTransforms = null;
    public Transform[] DisabledOnFreezeTransforms = null;
    public Transform[] DisabledOnSelectTransforms = null;
    public Transform ObjectTransform = null;
    public Transform[] ShotPoints = null;
    public Transform DamagePoint = null;

    // Damage effects
    public string ModelMovementAlgorithmName = string.Empty;
    public string BulletMovementAlgorithmName = string.Empty;

    [SerializeField]
    [HideInInspector]
    public int DamageEffectCode = -1; // Use -1 as a default value for this by using DamageEffectCodeVersion 1
    [HideInInspector]
    [SerializeField]
    public int DamageEffectCodeVersion = 1;

    [SerializeField]
    [HideInInspector]
    public int GroundDamageEffectCode = -1; // Use -1 as a default value for this by using GroundDamageEffectCodeVersion 1
    [SerializeField]
    [HideInInspector]
    public int GroundDamageEffectCodeVersion = 1;

    public float DamageEffectTimeToLive = 1f;

    // Animation names (as they an prefab's clips names)
    public string[] IdleAnimationsList = null;
    public string[] WorkingAnimationsList = null;
    public string[] DieAnimationsList = null;
    public string[] EpicDieAnimationsList = null;
    public string[] FlyingTargetAttackAnimationsList = null;
    public string[] MovementAnimationsList = null;
    public string[] AttackAnimationsList = null;
    public string[] SelfDestroyAnimationsList = null;
    public string[] ActivationAnimationsList = null;

    // VFX here
    public Transform[] LasersEveryAttack = null;
    public Transform[] LasersContinuousAttack = null;
    public bool LasersRotateToTarget = false;

    public Vector3 BuildsiteOffset = new Vector3(0, 0.5f, 0);

	// UI Offsets
    public Vector3 BubbleOffset = new Vector3(0, 2.0f, 0);

    /// <summary>
    /// One pool limit per LOD level, highest detail first: 20, 10 and 5 instances.
    /// </summary>
    public int[] LODPoolLimit = new int[] { 20, 10, 5 };

    // Object Pooling
    public bool StoreInPool = true; // If true object will be stored and activaed again when needed

    #endregion
}
