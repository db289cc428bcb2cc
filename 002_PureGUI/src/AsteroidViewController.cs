/*
 * Shows what occupies an asteroid slot, taking the drop pod, player building, building lift and
 * destroy and damage effects from ObjectsPool and parenting them here at BuildingPlace,
 * BuildingRotation and BuildingScale. SetAnimationState releases the running job and every pooled
 * object, then runs AnimationStateRoutine as a Job. IDLE shows the target at once; CAPTURE can
 * show the old object for a delay, plays its destruction, then lands the new one, with fixed waits
 * between. Each Get has a Release that returns the instance under the name it came from, so codes
 * are stored beside objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AsteroidViewController : EffectsControllerBase
{
    /// <summary>
    /// Seconds AnimationStateRoutine waits after starting each destroy or deploy animation before
    /// releasing or finalizing the object.
    /// </summary>
    private const float DROP_POD_DESTROY_TIME = 4.50f;
    private const float UNIT_DESTROY_TIME = 3.00f;
    private const float BUILDING_DESTROY_TIME = 3.00f;
    private const float DROP_POD_DEPLOY_TIME = 5.00f;
    private const float UNIT_DEPLOY_TIME = 5.00f;
    private const float BUILDING_DEPLOY_TIME = 5.00f;
    public const string DROP_POD_PREFAB_NAME = "gm_dropPod";
    private const string ASTEROID_BUILDING_LIFT_PREFAB_NAME = "gm_asteroidBuildingLift";
    private const string ASTEROID_BUILDING_LIFT_TRANSFORM_NAME = "lift_transform";

    public float HarvesterGMPathUpOffset;
    public Vector3 BuildingPlace;
    public Vector3 BuildingRotation;

    public GameObject WireframeObject;

    public Vector3 HarvesterPlace = new Vector3(0.00f, 0.00f, 0.00f);
    public float BuildingScale = 1.00f;

    public enum AsteroidAnimationState_ENUM
    {
        IDLE = 0,
        CAPTURE
    }

    public enum AsteroidObjectType_ENUM
    {
        EMPTY = 0,
        PLAYER_BUILDING,
        DROP_POD,
        UNIT,
        LOCKED
    }

    /// <summary>
    /// Request read by AnimationStateRoutine: the from fields describe what is shown and destroyed
    /// first in CAPTURE, the to fields what lands afterwards or is shown directly in IDLE; the
    /// codes serve as pool prefab names for buildings.
    /// </summary>
    public struct AsteroidAnimationDesc
    {
        public float startAnimationDelay;
        public AsteroidAnimationState_ENUM animationState;
        public AsteroidObjectType_ENUM fromObjectState;
        public AsteroidObjectType_ENUM toObjectState;
        public string fromObjectCode;
        public string toObjectCode;
    }

    /// <summary>
    /// Copy of the latest request that the running routine reads; replaced on every
    /// SetAnimationState call.
    /// </summary>
    private AsteroidAnimationDesc _animationDesc;

    private GameObject _dropPod;

    private GameObject _asteroidBuildingLift;
    private GameObject _playerBuilding;
    private string _playerBuildingCode;

    private GameObject _destroyEffect;
    private string _destroyEffectCode;

    private GameObject _damageEffect;
    private string _damageEffectCode;

    private AsteroidPathSlots m_asteroidPathSlots;

    private Job _animationPlayerJob;
    private Job _animationBattleEffectJob;
    /// <summary>
    /// True from SetAnimationState until the job reports completion through AnimationJobCompleted.
    /// </summary>
    private bool _animationIsPlaying;

    private void OnDestroy()
    {
        ReleasePlayBattleEffect();
        ReleaseAnimation();
    }

    /// <summary>
    /// Created lazily on the first call; later calls return the same instance and ignore their
    /// radius arguments.
    /// </summary>
    public AsteroidPathSlots GetAsteroidPathSlotsProp(float in_asteroidRadius, float in_pathSlotRadius)
    {
        if (m_asteroidPathSlots == null)
        {
            m_asteroidPathSlots = new AsteroidPathSlots(in_asteroidRadius, in_pathSlotRadius);
        }

        return m_asteroidPathSlots;
    }

    /// <summary>
    /// The material is assigned only when activating; deactivating leaves the renderer's current
    /// material in place.
    /// </summary>
    public void SwitchWireframeObject(bool in_active, Material in_material = null)
    {
        if (null != WireframeObject)
        {
            WireframeObject.SetActive(in_active);

            if (in_active)
            {
                WireframeObject.GetComponent<Renderer>().material = in_material;
            }
        }
    }

    /// <summary>
    /// With forceDelete the running animation is killed and all pooled objects are returned;
    /// otherwise the slot is redrawn in IDLE with buildingCode as the target, no delay and
    /// fromObjectState left at EMPTY.
    /// </summary>
    public void CheckBuildingItem( bool forceDelete, AsteroidObjectType_ENUM state, string buildingCode ) {
        if ( forceDelete ) {
            ReleaseAnimation();
            return;
        }

        var data = new AsteroidAnimationDesc {
            animationState = AsteroidAnimationState_ENUM.IDLE,
            toObjectState = state,
            fromObjectCode = null,
            toObjectCode = buildingCode
        };

        SetAnimationState( data );
    }


    public void SetAnimationState(float in_startAnimationDelay, AsteroidAnimationState_ENUM in_animationState, AsteroidObjectType_ENUM in_fromObjectState, AsteroidObjectType_ENUM in_toObjectState, string in_fromObjectCode, string in_toObjectCode)
    {
        AsteroidAnimationDesc animationData = new AsteroidAnimationDesc();
        animationData.startAnimationDelay = in_startAnimationDelay;
        animationData.animationState = in_animationState;
        animationData.fromObjectState = in_fromObjectState;
        animationData.toObjectState = in_toObjectState;
        animationData.fromObjectCode = in_fromObjectCode;
        animationData.toObjectCode = in_toObjectCode;
        SetAnimationState(animationData);
    }

    public void SetAnimationState(AsteroidAnimationDesc in_decs)
    {
        // Killing the previous job and returning its objects first keeps two routines from writing
        // the same object fields.
        ReleaseAnimation();

        _animationDesc = in_decs;
        _animationIsPlaying = true;
        _animationPlayerJob = Job.make(AnimationStateRoutine(), false);
        // The handler clears _animationIsPlaying when the routine ends.
        _animationPlayerJob.jobComplete += AnimationJobCompleted;
        _animationPlayerJob.start();
    }

    private void AnimationJobCompleted(bool killed)
    {
        // The field can be null here, since ReleaseAnimation clears it right after killing the
        // job.
        if (_animationPlayerJob != null)
        {
            _animationPlayerJob.jobComplete -= AnimationJobCompleted;
        }

        _animationIsPlaying = false;
    }

    private void ReleaseAnimation()
    {
        JobHelper.kill_job(_animationPlayerJob);
        _animationPlayerJob = null;

        ReleaseAllObjects();
    }

    /// <summary>
    /// Every object kind is returned, including the damage effect set through SetDamageEffect, so
    /// any new animation state also removes damage visuals.
    /// </summary>
    private void ReleaseAllObjects()
    {
        ReleaseDropPod();
        ReleaseLockObject();
        ReleaseUnit();
        ReleaseDestroyEffect();
        ReleaseDamageEffect();
        ReleaseBuilding();
        ReleaseLift();
    }

    public bool AnimationIsPlaying
    {
        get { return _animationIsPlaying; }
    }

    /// <summary>
    /// Example: CAPTURE with delay 2, from DROP_POD to PLAYER_BUILDING shows the idle pod for 2 s
    /// and releases everything. The pod then plays DESTROYING for 4.5 s and is released, and the
    /// building lands on the lift for 5 s. Finally it is reparented onto the asteroid and the lift
    /// is released, about 11.5 s in all.
    /// </summary>
    private IEnumerator AnimationStateRoutine()
    {
        switch (_animationDesc.animationState)
        {
            case AsteroidAnimationState_ENUM.IDLE:
                SetIdleObject(false);
                break;
            case AsteroidAnimationState_ENUM.CAPTURE:
                // Without a positive delay the old object is not shown idle first; the destroy
                // step spawns its own instance.
                if (_animationDesc.startAnimationDelay > 0.00f)
                {
                    SetIdleObject(true);
                    yield return new WaitForSeconds(_animationDesc.startAnimationDelay);
                    // Removes the idle from-object so the destroy step starts from an empty slot.
                    ReleaseAllObjects();
                }

                switch (_animationDesc.fromObjectState)
                {
                    case AsteroidObjectType_ENUM.DROP_POD:
                        SetAnimationToDropPod(GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.DESTROYING);
                        yield return new WaitForSeconds(DROP_POD_DESTROY_TIME);
                        ReleaseDropPod();
                        break;
                    case AsteroidObjectType_ENUM.UNIT:
                        SetAnimationToUnit(GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.DESTROYING);
                        yield return new WaitForSeconds(UNIT_DESTROY_TIME);
                        ReleaseUnit();
                        break;
                    case AsteroidObjectType_ENUM.PLAYER_BUILDING:
                        // For a building, the destroy step spawns only a destroy effect; the
                        // building model itself is not placed.
                        SetAnimationToBuilding(GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.DESTROYING, _animationDesc.fromObjectCode);

                        // The wait is skipped when no destroy effect prefab was found, so the
                        // landing starts at once.
                        if (_destroyEffect != null)
                        {
                            yield return new WaitForSeconds(BUILDING_DESTROY_TIME);
                        }

                        ReleaseDestroyEffect();
                        break;
                    default:
                        break;
                }

                switch (_animationDesc.toObjectState)
                {
                    case AsteroidObjectType_ENUM.DROP_POD:
                        SetAnimationToDropPod(GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.LANDING);
                        yield return new WaitForSeconds(DROP_POD_DEPLOY_TIME);
                        break;
                    case AsteroidObjectType_ENUM.UNIT:
                        SetAnimationToUnit(GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.LANDING);
                        yield return new WaitForSeconds(UNIT_DEPLOY_TIME);
                        break;
                    case AsteroidObjectType_ENUM.PLAYER_BUILDING:
                        SetAnimationToBuilding(GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.LANDING, _animationDesc.toObjectCode);
                        yield return new WaitForSeconds(BUILDING_DEPLOY_TIME);

                        if (_playerBuilding != null)
                        {
                            // Reparents the building from the lift onto this asteroid, so it no
                            // longer hangs under the lift when the lift is returned to the pool.
                            LinkTransformOnPositionWithScale(_playerBuilding.transform);
                        }

                        ReleaseLift();
                        break;
                    default:
                        break;
                }

                break;
            default:
                break;
        }

        // One extra frame passes before the job completes and _animationIsPlaying turns false.
        yield return null;
    }

    private void SetIdleObject(bool in_isFromObject)
    {
        // true reads the from fields, used for the pre-delay display in CAPTURE; false reads the
        // to fields, used by IDLE.
        switch (in_isFromObject ? _animationDesc.fromObjectState : _animationDesc.toObjectState)
        {
            case AsteroidObjectType_ENUM.LOCKED:
                GetLockObject();
                break;
            case AsteroidObjectType_ENUM.DROP_POD:
                SetAnimationToDropPod(GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.IDLE);
                break;
            case AsteroidObjectType_ENUM.UNIT:
                SetAnimationToUnit(GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.IDLE);
                break;
            case AsteroidObjectType_ENUM.PLAYER_BUILDING:
                SetAnimationToBuilding(GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.IDLE, in_isFromObject ? _animationDesc.fromObjectCode : _animationDesc.toObjectCode);
                break;
            default:
                break;
        }
    }

    private void GetDropPod()
    {
        if (_dropPod == null)
        {
            // A pod is requested only when none is held, so repeated calls reuse the same
            // instance.
            _dropPod = ObjectsPool.instance.request_obj_instance(DROP_POD_PREFAB_NAME, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Effect);

            if (_dropPod != null)
            {
                SetupDropPod(_dropPod.transform);
            }
        }
    }

    private void ReleaseDropPod()
    {
        if (_dropPod != null)
        {
            // Returned under the same prefab name and variant it was requested with; the field is
            // cleared even when nothing was held.
            ObjectsPool.instance.disable_obj(_dropPod, DROP_POD_PREFAB_NAME, "1", ObjectPrefabType.Effect, true);
        }

        _dropPod = null;
    }

    private void SetAnimationToDropPod( GlobalMapDropPodAnimationSwitch.AnimationState_ENUM in_state )
    {
        if (_dropPod == null) {
            GetDropPod();
        }

        if (_dropPod != null)
        {
            GlobalMapDropPodAnimationSwitch animationSwitch = _dropPod.GetComponent<GlobalMapDropPodAnimationSwitch>();

            if (animationSwitch != null)
            {
                animationSwitch.SetAnimation( in_state, false, true);
            }
        }
    }

    private void GetUnit()
    {

    }

    private void ReleaseUnit()
    {

    }

    private void SetAnimationToUnit( GlobalMapDropPodAnimationSwitch.AnimationState_ENUM in_state )
    {

    }

    private void GetBuilding(string in_buildingCode)
    {
        // Releasing first returns the old building under its own stored code before that code
        // field is overwritten.
        ReleaseBuilding();

        _playerBuilding = ObjectsPool.instance.request_obj_instance(in_buildingCode, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.MapObject);
        // Safe to call before the null check because EnableObjectTransform returns early on null.
        EnableObjectTransform(_playerBuilding);

        if (_playerBuilding != null)
        {
            // The code is stored only on success, so ReleaseBuilding returns the instance to the
            // pool entry it came from.
            _playerBuildingCode = in_buildingCode;
            FormUtility.PlayDefaultAnimation( _playerBuilding, false );
            ObjectLayer.SetLayerForObject(_playerBuilding, gameObject.layer, true);
        }
    }

    /// <summary>
    /// Activates the ObjectTransform object of ObjectPropertiesCommon when both exist; objects
    /// without them are left unchanged.
    /// </summary>
    private void EnableObjectTransform( GameObject obj ) {
        if ( obj == null ) {
            return;
        }

        var properties = obj.GetComponent<ObjectPropertiesCommon>();

        if ( properties == null || properties.ObjectTransform == null ) {
            return;
        }

        properties.ObjectTransform.gameObject.SetActive( true );
    }

    private void ReleaseBuilding()
    {
        if (_playerBuilding != null)
        {
            ObjectsPool.instance.disable_obj(_playerBuilding, _playerBuildingCode, "1", ObjectPrefabType.MapObject, true);
        }

        _playerBuildingCode = null;
        _playerBuilding = null;
    }

    private void GetDestroyEffect(string in_destroyEffectCode)
    {
        ReleaseDestroyEffect();

        // prefabName ends up holding the pool key that actually produced the instance, which
        // ReleaseDestroyEffect needs.
        string prefabName = in_destroyEffectCode;

        GameObject destroyEffect = null;

        if (!string.IsNullOrEmpty(prefabName))
        {
            destroyEffect = ObjectsPool.instance.request_obj_instance(prefabName, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.DestroyEffect);

            // Fallback when no prefab is named after the code: the config item's class_id becomes
            // the prefab name, e.g. class_id 12 requests prefab "12", and a missing class_id
            // requests "0".
            if (destroyEffect == null)
            {
                var buildingData = LibProcessor.GetConfigItemByCode(in_destroyEffectCode);
                int class_id = (int)DictionaryUtils.GetValueOrDefault(buildingData, "class_id", 0);
                var effectId = class_id.ToString();

                destroyEffect = ObjectsPool.instance.request_obj_instance(effectId, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.DestroyEffect);

                if (destroyEffect != null)
                {
                    prefabName = effectId;
                }
            }
        }

        if (destroyEffect != null)
        {
            ObjectLayer.SetLayerForObject(destroyEffect, gameObject.layer, true);
            _destroyEffect = destroyEffect;
            _destroyEffectCode = prefabName;
        }
    }

    private void ReleaseDestroyEffect()
    {
        if (_destroyEffect != null)
        {
            ObjectsPool.instance.disable_obj(_destroyEffect, _destroyEffectCode, "1", ObjectPrefabType.DestroyEffect, true);
        }

        _destroyEffectCode = null;
        _destroyEffect = null;
    }

    private void GetLift()
    {
        // One lift per asteroid, placed with the same offset, rotation and scale as buildings.
        if (_asteroidBuildingLift == null)
        {
            _asteroidBuildingLift = ObjectsPool.instance.request_obj_instance(ASTEROID_BUILDING_LIFT_PREFAB_NAME, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Effect);
            if (_asteroidBuildingLift != null) {
                LinkTransformOnPositionWithScale(_asteroidBuildingLift.transform);
            }
        }
    }

    private void ReleaseLift()
    {
        if (_asteroidBuildingLift != null)
        {
            ObjectsPool.instance.disable_obj(_asteroidBuildingLift, ASTEROID_BUILDING_LIFT_PREFAB_NAME, "1", ObjectPrefabType.Effect, true);
        }

        _asteroidBuildingLift = null;
    }

    private void SetAnimationToBuilding( GlobalMapDropPodAnimationSwitch.AnimationState_ENUM in_state, string in_buildingCode )
    {
        switch (in_state)
        {
            case GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.LANDING:
                GetBuilding(in_buildingCode);

                GetLift();

                // Parenting the building to the lift's lift_transform child makes it move with the
                // lift during the deploy wait.
                if (_asteroidBuildingLift != null && _playerBuilding != null)
                {
                    Transform liftTransform = _asteroidBuildingLift.transform.Find(ASTEROID_BUILDING_LIFT_TRANSFORM_NAME);
                    TransformHelper.LinkAndResetTransform(liftTransform, _playerBuilding.transform);
                }
                break;
            case GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.DESTROYING:
                // Here the building code is used only to find a destroy effect; the explosion
                // sound plays only if one was found.
                GetDestroyEffect(in_buildingCode);

                if (_destroyEffect != null)
                {
                    LinkTransformOnPositionWithScale(_destroyEffect.transform);
                    PlayExplosionSound();
                }
                break;
            default:
                // IDLE and any other state place the building directly on the asteroid, without a
                // lift.
                GetBuilding(in_buildingCode);

                if (_playerBuilding != null)
                {
                    LinkTransformOnPositionWithScale(_playerBuilding.transform);
                }

                break;

        }
    }

    private void LinkTransformOnPositionWithScale(Transform in_transform)
    {
        if (in_transform != null)
        {
            // Passing false keeps the local values, which are overwritten next, so the result does
            // not depend on the object's previous world transform.
            in_transform.SetParent(transform, false);
            in_transform.localPosition = BuildingPlace;
            in_transform.localRotation = Quaternion.Euler(BuildingRotation);
            in_transform.localScale = new Vector3(BuildingScale, BuildingScale, BuildingScale);
        }
    }

    private void PlayExplosionSound()
    {
        string m_SoundName = "gm_explosion";
        MasterAudioHelper.Play3DSound(m_SoundName, this.gameObject.transform);
    }

    /// <summary>
    /// Restarts the explosion job, which is separate from the animation job; state changes do not
    /// cancel it, only OnDestroy or the next call.
    /// </summary>
    public void PlayBattleEffect(float in_delay)
    {
        ReleasePlayBattleEffect();

        _animationBattleEffectJob = Job.make(PlayBattleEffectRoutine(in_delay), false);
        _animationBattleEffectJob.start();
    }

    private void ReleasePlayBattleEffect()
    {
        JobHelper.kill_job(_animationBattleEffectJob);
        _animationBattleEffectJob = null;
    }

    private IEnumerator PlayBattleEffectRoutine(float in_delay)
    {
        yield return new WaitForSeconds(in_delay);

        string explosionEffectName = "gm_dropPodMiniExplosion";
        float explosionEffectTimeLenght = 5.00f;
        // BuildingPlace is added in world space here, without this object's rotation or scale.
        Vector3 effectPosition = transform.position + BuildingPlace;

        ObjectsPool.instance.request_effect_instantiation(explosionEffectName, "1", effectPosition, Quaternion.identity, 0, null, string.Empty, explosionEffectTimeLenght, true);
    }

    public void SetDamageEffect(string in_buildingCode, float in_damageLevel)
    {
        // Each call replaces the previous damage effect, because GetDamageEffect releases it first
        // even when the new request fails.
        GetDamageEffect(in_buildingCode);

        if (_damageEffect != null)
        {
            LinkTransformOnPositionWithScale(_damageEffect.transform);

            DamageProperties damageProperties = _damageEffect.GetComponent<DamageProperties>();

            if (damageProperties != null)
            {
                damageProperties.TurnOnEffectsByValue(in_damageLevel);
            }
        }
    }

    public void ReleaseDamageEffect()
    {
        if (_damageEffect != null)
        {
            ObjectsPool.instance.disable_obj(_damageEffect, _damageEffectCode, "1", ObjectPrefabType.DamageEffect, true);
        }

        _damageEffectCode = null;
        _damageEffect = null;
    }

    private void GetDamageEffect(string in_damageEffectCode)
    {
        ReleaseDamageEffect();

        string prefabName = in_damageEffectCode;

        GameObject damageEffect = null;

        if (!string.IsNullOrEmpty(prefabName))
        {
            damageEffect = ObjectsPool.instance.request_obj_instance(prefabName, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.DamageEffect);

            // Same class_id fallback as GetDestroyEffect, using the DamageEffect pool category.
            if (damageEffect == null)
            {
                var buildingData = LibProcessor.GetConfigItemByCode(in_damageEffectCode);
                int class_id = (int)DictionaryUtils.GetValueOrDefault(buildingData, "class_id", 0);
                var effectId = class_id.ToString();

                damageEffect = ObjectsPool.instance.request_obj_instance(effectId, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.DamageEffect);

                if (damageEffect != null)
                {
                    prefabName = effectId;
                }
            }
        }

        if (damageEffect != null)
        {
            ObjectLayer.SetLayerForObject(damageEffect, gameObject.layer, true);
            _damageEffect = damageEffect;
            _damageEffectCode = prefabName;
        }
    }

    private void SetupDropPod(Transform t)
    {
        LinkTransformOnPositionWithScale(t);
    }

    private void SetupLock(Transform r)
    {
    }

    private void GetLockObject()
    {

    }

    private void ReleaseLockObject()
    {
    }
}
