/*
 * Drives the turret, drone-slot and projectile visuals of a Hyperion model from perk map objects.
 * AddPerkAnimation sorts each perk into a gun animation (cannon or rocket) or a drone launch. It
 * starts the animation at once when that channel is idle and queues it otherwise. Each frame,
 * Update advances the gun state machine, then the drone-slot clip, then every in-flight
 * PerkMovement; these move pooled objects, wait for server time or a Destroyed event, show
 * explosions and return objects to ObjectsPool. ResetAllStates clears queues, movements and poses,
 * and the attack, wait and form-preparation entry points all build on it.
 */
using System.Collections.Generic;

using UnityEngine;

public class HyperionAnimationController : MonoBehaviour
{
    /// <summary>
    /// Gun channel phases: IDLE means nothing runs. TARGETING turns the turret over
    /// GUN_TARGETING_TIME. FIRE keeps the fire effect on for the rest of the perk's activate time.
    /// </summary>
    public enum GUN_ANNIMATUIN_STATE_ENUM
    {
        IDLE,
        TARGETING,
        FIRE
    }

    public enum HYPERION_ANNIMATUIN_TYPE_ENUM
    {
        CANNON_FIRE,
        ROCKET_LAUNCH,
        DRONE_LAUNCH
    }

    public enum DRONE_SLOT_ANIMATION_STATE_ENUM
    {
        CLOSE,
        OPENING,
        OPEN,
        CLOSING,
    }

    /// <summary>
    /// Seconds the turret spends turning to a target; it is also subtracted from the perk's
    /// activate_time, so turning plus firing together last exactly that activate time.
    /// </summary>
    private const float GUN_TARGETING_TIME = 0.25f;

    /// <summary>
    /// Drone flight has two 0.5 s legs: toward DroneFirstPointMoveTransform, then to the target.
    /// The explosion is kept for 0.5 s after the post-destroy wait.
    /// </summary>
    private const float DRONE_DEPLOY_TIMELENGHT = 0.5f;
    private const float DRONE_TARGET_MOVE_TIMELENGHT = 0.5f;
    private const float DRONE_EXPLOSION_TIMELENGHT = 0.5f;

    /// <summary>
    /// World Y at which a launched drone hovers over its deploy cell; the cell itself only supplies
    /// X and Z.
    /// </summary>
    private const float DRONE_HEIGHT_POS = 8;

    private const string DRONE_SELF_DESTROY_EFFECT_NAME = "11101";

    /// <summary>
    /// Delay in seconds between entering the FIRE phase and spawning the cannon bullet, so the shot
    /// appears after the fire effect has begun.
    /// </summary>
    private const float CANNON_FIRE_ANIMATION_TIMELENGHT = 0.8f;

    private const string DRONE_SELF_DESTROY_EFFECT_SOUND_NAME = "2002000.explosion";

    private const string CANNON_FIRE_SOUND_NAME = "1001000.bullet";
    private const string ROCKET_LAUNCH_SOUND_NAME = "1010400.bullet";

    [SerializeField]
    public Transform HorizontalGunTransform;
    [SerializeField]
    public Transform VerticalGunTransform;
    public Transform CannonFireEffect;
    public Transform RocketFireEffect;
    public Transform DroneSlotEffect;

    public Transform DroneStartPointMoveTransform;
    public Transform DroneFirstPointMoveTransform;

    public Transform RocketFireLeft;
    public Transform RocketFireRight;


    public GameObject RootAnimation;
    public string GunIdleAnimationClipName;
    public string DroneSlotAnimationClipName;

    /// <summary>
    /// Maps the distance from the horizontal gun to the target onto the barrel pitch, in degrees,
    /// used by FindTargetRotation.
    /// </summary>
    public AnimationCurve DistanceGunAngleXYFunc;

    /// <summary>
    /// Start and target rotations for the turret turn; TARGETING lerps between them, the horizontal
    /// pair in world space and the vertical pair in local space.
    /// </summary>
    private Quaternion m_startGunHorizontalRotation = Quaternion.identity;
    private Quaternion m_targetGunHorizontalRotation = Quaternion.identity;

    private Quaternion m_startGunVerticalRotation = Quaternion.identity;
    private Quaternion m_targetGunVerticalRotation = Quaternion.identity;

    /// <summary>
    /// Current phase of the gun channel; a new gun perk starts immediately only while this is IDLE.
    /// </summary>
    private GUN_ANNIMATUIN_STATE_ENUM m_gunAnimationState;

    private PerkAnimationDesc m_currentActiveGunAnimation;
    /// <summary>
    /// Seconds spent in the current gun phase; leftover time carries into the next phase instead of
    /// being dropped.
    /// </summary>
    private float m_currentGunStateTime;

    /// <summary>
    /// Pending perks per channel, served in arrival order when the active one finishes;
    /// ResetAllStates empties both.
    /// </summary>
    private Queue<PerkAnimationDesc> m_gunPerkAnimationQueue = new Queue<PerkAnimationDesc>();
    private Queue<PerkAnimationDesc> m_dronePerkAnimationQueue = new Queue<PerkAnimationDesc>();

    /// <summary>
    /// Seconds into the current drone-slot clip play; it is compared against m_droneAnimationLenght
    /// to decide when to launch and when to finish.
    /// </summary>
    private float m_currentSlotAnimationTime;

    private bool m_openSlotEffectDeployed;
    private bool m_droneDeployed;

    /// <summary>
    /// Length of the drone-slot clip in seconds; it stays 1.0 until TryInitAnimationData finds the
    /// Animation and reads the real clip length.
    /// </summary>
    private float m_droneAnimationLenght = 1.0f;

    private DRONE_SLOT_ANIMATION_STATE_ENUM m_droneAnimationState = DRONE_SLOT_ANIMATION_STATE_ENUM.CLOSE;

    private PerkAnimationDesc m_currentActiveDroneAnimation;

    /// <summary>
    /// Lazily fetched from RootAnimation; it plays both the idle clip and the drone-slot clip.
    /// </summary>
    private Animation m_droneSlotAnimation;

    /// <summary>
    /// Every projectile or drone currently animated. UpdatePerkState advances them and removes
    /// finished ones after its loop.
    /// </summary>
    private HashSet<PerkMovement> m_perkMovementSet = new HashSet<PerkMovement>();
    /// <summary>
    /// Links a deployed drone's perk object to its movement so that ObjectDestroyedPerkHandler can
    /// find it; an entry exists exactly while the handler is subscribed to that object's Destroyed
    /// event.
    /// </summary>
    private Dictionary<MapObject, PerkMovement> m_onDestroyHelpDictionary = new Dictionary<MapObject, PerkMovement>();

    /// <summary>
    /// One queued or active perk request: the perk, the cell captured at request time, and which
    /// channel and effect it uses.
    /// </summary>
    private class PerkAnimationDesc
    {
        public MapObject perkMapObject;
        public Int2 deployPosition;

        public HYPERION_ANNIMATUIN_TYPE_ENUM type;

        /// <summary>
        /// Length of the FIRE phase in seconds: activate_time in milliseconds × 0.001 minus
        /// GUN_TARGETING_TIME. For example, 1000 ms gives 0.75 s.
        /// </summary>
        public float activateTimeWithoutTargeting;

        public PerkAnimationDesc(MapObject in_perkMapObject, Int2 in_deployPosition, HYPERION_ANNIMATUIN_TYPE_ENUM in_type)
        {
            perkMapObject = in_perkMapObject;
            deployPosition = in_deployPosition;
            type = in_type;
        }
    }


    //------------------------------------

    private class PerkMovement
    {
        /// <summary>
        /// Per-projectile timeline. m_currentTime counts seconds and restarts at 0 once
        /// m_destroyReshed is set, so the later thresholds are measured from destruction.
        /// </summary>
        public MapObject m_perkObject;
        public HYPERION_ANNIMATUIN_TYPE_ENUM m_perkType;

        public float m_currentTime;

        /// <summary>
        /// For drones, the end of the first flight leg. For bullets and rockets, the delay before
        /// the object is spawned.
        /// </summary>
        public float m_prepareMoveEndTime;
        public float m_flightToTargetEndTime;
        /// <summary>
        /// Set once the drone has arrived, or once the bullet or rocket has been spawned; this
        /// ensures that step runs a single time.
        /// </summary>
        public bool m_targetReshed;

        public bool m_destroyReshed;
        /// <summary>
        /// Seconds a destroyed drone stays visible before exploding, read from
        /// TimeToLiveAfterDestroy in milliseconds.
        /// </summary>
        public float m_afterDestroyTime;

        public bool m_explosionReshed;
        /// <summary>
        /// Time after destruction at which the movement is released. It is 0.5 s past the
        /// post-destroy wait for drones and cannon shots, and a flat 1.0 s for rockets.
        /// </summary>
        public float m_destroyExplosionEndTime;


        public Vector3 m_targetPosition;

        public GameObject m_GameObject;
        /// <summary>
        /// Records that the pool actually returned an object, so per-frame moves can be skipped
        /// when it did not.
        /// </summary>
        public bool m_GameObjectIsExist;
        public Animation m_animation;

        public string m_explosionCode;
        public GameObject m_explosionGameObject;


        /// <summary>
        /// Pool key for the bullet prefab, from GetPerkBulletCode; it must match on request and on
        /// return.
        /// </summary>
        public int m_code = -1;

        public ParabolicMovementAlgorithmNew m_parabolicAlgoritm;
        /// <summary>
        /// Server time at which the projectile arrives. It is the parabolic algorithm's end time,
        /// and once SyncQueue's serverTime passes it, the flight ends.
        /// </summary>
        public long m_at;
        /// <summary>
        /// Launcher transform whose position becomes the parabola's start point.
        /// </summary>
        public Transform m_startTransform;
        /// <summary>
        /// Only every other rocket plays the launch sound, so a salvo doesn't stack one sound per
        /// rocket.
        /// </summary>
        public bool m_playSound;
    }

    public Transform GetRootAnimationTransform()
    {
        return RootAnimation.transform;
    }

    /// <summary>
    /// Returns the model to a neutral state. It switches off all three effects, zeroes the turret
    /// rotations, and samples the idle and drone-slot clips at time 0 to restore their first-frame
    /// pose. It then drops queued requests and releases every live movement.
    /// </summary>
    public void ResetAllStates()
    {
        StopEffect(HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE);
        StopEffect(HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH);
        StopEffect(HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH);

        HorizontalGunTransform.localRotation = Quaternion.identity;
        VerticalGunTransform.localRotation = Quaternion.identity;

        TryInitAnimationData();

        if (m_droneSlotAnimation != null)
        {
            ResetAnimationClipByName(m_droneSlotAnimation, GunIdleAnimationClipName);
            ResetAnimationClipByName(m_droneSlotAnimation, DroneSlotAnimationClipName);

            m_droneSlotAnimation.Stop();
        }

        m_gunPerkAnimationQueue.Clear();
        m_dronePerkAnimationQueue.Clear();
        m_gunAnimationState = GUN_ANNIMATUIN_STATE_ENUM.IDLE;
        m_currentActiveGunAnimation = null;
        m_currentGunStateTime = 0;
        m_droneAnimationState = DRONE_SLOT_ANIMATION_STATE_ENUM.CLOSE;
        m_currentActiveDroneAnimation = null;
        m_currentSlotAnimationTime = 0;
        m_droneDeployed = false;
        m_openSlotEffectDeployed = false;
        // Each movement is released before the set is cleared so that pooled objects go back to
        // the pool and Destroyed subscriptions are removed.
        foreach (var move in m_perkMovementSet)
        {
            ReleasePerkMovement(move);
        }
        m_perkMovementSet.Clear();
        m_onDestroyHelpDictionary.Clear();
    }

    /// <summary>
    /// Attack mode starts from a plain reset and, unlike the wait state, starts no idle clip.
    /// </summary>
    public void SetHyperionToAttackState()
    {
        ResetAllStates();
    }

    /// <summary>
    /// Wait mode resets, then loops the idle clip on the slot Animation when one exists.
    /// </summary>
    public void SetHyperionToWaitState()
    {
        ResetAllStates();

        if (m_droneSlotAnimation != null)
        {
            m_droneSlotAnimation.Play(GunIdleAnimationClipName);
        }
    }

    /// <summary>
    /// Classifies the perk by ClassId and either starts its animation right away or queues it
    /// behind the active one on the same channel. Drone launches wait only on the slot state, and
    /// gun perks wait only on the gun state, so the two channels run in parallel.
    /// </summary>
    public void AddPerkAnimation(MapObject in_perk)
    {
        TryInitAnimationData();

        HYPERION_ANNIMATUIN_TYPE_ENUM HYPERION_ANNIMATUIN_TYPE;

        switch (in_perk.ClassId)
        {
            case 2000://Airstrike Perk
                HYPERION_ANNIMATUIN_TYPE = HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH;
                break;
            case 2200://Blaster Perk
            case 2600://FlameThrower Perk
                HYPERION_ANNIMATUIN_TYPE = HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE;
                break;
            default:
                //dron, sentry, minefield
                HYPERION_ANNIMATUIN_TYPE = HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH;
                break;
        }

        // The deploy position is copied now, so later changes to in_perk.Position do not move this
        // animation's target.
        var perkAnimation = new PerkAnimationDesc(in_perk, in_perk.Position, HYPERION_ANNIMATUIN_TYPE);

        if (HYPERION_ANNIMATUIN_TYPE == HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH)
        {
            // Only CLOSE lets a new drone launch start; in every other state the request waits for
            // UpdateDronePerks to dequeue it.
            if (m_droneAnimationState != DRONE_SLOT_ANIMATION_STATE_ENUM.CLOSE)
            {
                m_dronePerkAnimationQueue.Enqueue(perkAnimation);
            }
            else
            {
                m_currentSlotAnimationTime = 0;

                m_droneAnimationState = DRONE_SLOT_ANIMATION_STATE_ENUM.OPENING;

                m_currentActiveDroneAnimation = perkAnimation;
                m_droneSlotAnimation.Play(DroneSlotAnimationClipName);
            }
        }
        else
        {
            // activate_time is stored in milliseconds; a missing key falls back to 0.
            float activateTime = 0.001f * (int)DictionaryUtils.GetValueOrDefault(in_perk.Properties, "activate_time", (object)0);
            perkAnimation.activateTimeWithoutTargeting = activateTime - GUN_TARGETING_TIME;

            //targeting gun on point and after activate action
            if (m_gunAnimationState != GUN_ANNIMATUIN_STATE_ENUM.IDLE)
            {
                m_gunPerkAnimationQueue.Enqueue(perkAnimation);
            }
            else
            {
                m_currentGunStateTime = 0;

                m_gunAnimationState = GUN_ANNIMATUIN_STATE_ENUM.TARGETING;

                m_currentActiveGunAnimation = perkAnimation;
                // Fixes the start and target rotations for the lerp before the first Update tick.
                FindTargetRotation();
            }
        }
    }

    /// <summary>
    /// Order matters: gun and drone updates can create new movements, and UpdatePerkState then
    /// advances them in the same frame with the full deltaTime.
    /// </summary>
    public void Update()
    {
        UpdeteGunPerks();
        UpdateDronePerks();

        UpdatePerkState();
    }

    /// <summary>
    /// Steps the gun state machine. The while loop lets one long frame cross several phase
    /// boundaries: leftover time is carried forward and the loop repeats until a phase is still in
    /// progress. For example, with a 0.3 s frame in TARGETING, 0.3/0.25 = 1.2, so the gun switches
    /// to FIRE with 0.05 s left; then 0.05/0.75 &lt; 1 and the loop stops.
    /// </summary>
    private void UpdeteGunPerks()
    {
        //target
        if (m_gunAnimationState != GUN_ANNIMATUIN_STATE_ENUM.IDLE)
        {
            m_currentGunStateTime += Time.deltaTime;
            float lerpValueT = 0;
            while (lerpValueT <= 1.0f)
            {
                if (m_gunAnimationState == GUN_ANNIMATUIN_STATE_ENUM.TARGETING)
                {
                    lerpValueT = m_currentGunStateTime / GUN_TARGETING_TIME;

                    if (lerpValueT > 1.0f)
                    {
                        // On finishing the turn, the turret snaps to the exact target so that no
                        // partial lerp remains, then the fire effect and projectile are started.
                        m_gunAnimationState = GUN_ANNIMATUIN_STATE_ENUM.FIRE;
                        m_currentGunStateTime -= GUN_TARGETING_TIME;

                        HorizontalGunTransform.rotation = m_targetGunHorizontalRotation;
                        VerticalGunTransform.localRotation = m_targetGunVerticalRotation; ;

                        lerpValueT = 0;

                        StartEffect(m_currentActiveGunAnimation.type);
                        if (m_currentActiveGunAnimation.type == HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE)
                        {
                            // A cannon shot produces one bullet; any other gun type here is a
                            // rocket salvo built from the perk's coordinate list.
                            StartCannonFireBulletMove(m_currentActiveGunAnimation);
                        }
                        else
                        {
                            StartRocketChargeMove(m_currentActiveGunAnimation);
                        }
                    }
                    else
                    {
                        HorizontalGunTransform.rotation = Quaternion.Lerp(m_startGunHorizontalRotation, m_targetGunHorizontalRotation, lerpValueT);
                        VerticalGunTransform.localRotation = Quaternion.Lerp(m_startGunVerticalRotation, m_targetGunVerticalRotation, lerpValueT);
                        break;
                    }
                }
                else
                {
                    // In FIRE, the ratio only decides when the phase ends; nothing is
                    // interpolated.
                    lerpValueT = m_currentGunStateTime / m_currentActiveGunAnimation.activateTimeWithoutTargeting;

                    if (lerpValueT > 1.0f)
                    {
                        // When the fire time is over, the effect is switched off. If a perk is
                        // queued, it starts TARGETING with the leftover time; otherwise the gun
                        // goes IDLE.
                        StopEffect(m_currentActiveGunAnimation.type);

                        if (m_gunPerkAnimationQueue.Count > 0)
                        {
                            m_currentGunStateTime -= m_currentActiveGunAnimation.activateTimeWithoutTargeting;

                            m_currentActiveGunAnimation = m_gunPerkAnimationQueue.Dequeue();
                            m_gunAnimationState = GUN_ANNIMATUIN_STATE_ENUM.TARGETING;

                            FindTargetRotation();
                        }
                        else
                        {
                            m_currentActiveGunAnimation = null;
                            m_gunAnimationState = GUN_ANNIMATUIN_STATE_ENUM.IDLE;
                            m_currentGunStateTime = 0;
                            break;
                        }

                        lerpValueT = 0;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays one drone-slot clip per drone. Halfway through the clip (ratio &gt; 0.5), the drone is
    /// spawned and the slot effect starts. When the ratio passes 1, the clip stops; the next queued
    /// drone replays it, or the slot returns to CLOSE. For example, with a 2 s clip the drone
    /// leaves at 1 s.
    /// </summary>
    private void UpdateDronePerks()
    {
        if (m_droneAnimationState != DRONE_SLOT_ANIMATION_STATE_ENUM.CLOSE)
        {
            TryInitAnimationData();
            if (m_droneSlotAnimation != null)
            {
                m_currentSlotAnimationTime += Time.deltaTime;
                float slotAnimationLerpValue = m_currentSlotAnimationTime / m_droneAnimationLenght;

                if (!m_openSlotEffectDeployed)
                {
                    m_openSlotEffectDeployed = true;
                }
                if (!m_droneDeployed && slotAnimationLerpValue > (0.5f))
                {
                    m_droneDeployed = true;
                    StartDroneMove(m_currentActiveDroneAnimation);
                    StartEffect(HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH);
                }

                if (slotAnimationLerpValue > 1)
                {
                    m_droneSlotAnimation.Stop();

                    // The time restarts at 0 instead of carrying over, so each queued drone gets a
                    // full clip.
                    m_currentSlotAnimationTime = 0;
                    StopEffect(HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH);
                    // Clearing this allows the next clip to launch its own drone at its halfway
                    // point.
                    m_droneDeployed = false;

                    if (m_dronePerkAnimationQueue.Count > 0)
                    {
                        m_currentActiveDroneAnimation = m_dronePerkAnimationQueue.Dequeue();

                        m_droneSlotAnimation.Play(DroneSlotAnimationClipName);
                    }
                    else
                    {
                        m_currentActiveDroneAnimation = null;

                        m_droneAnimationState = DRONE_SLOT_ANIMATION_STATE_ENUM.CLOSE;
                        // Sampling the clip at time 0 puts the slot back into its starting pose
                        // after the last launch.
                        ResetAnimationClipByName(m_droneSlotAnimation, DroneSlotAnimationClipName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Advances every live movement by this frame's deltaTime according to its type. Finished
    /// movements are released inside the loop but removed from the set only afterwards, because
    /// removing items from a HashSet while enumerating it would throw.
    /// </summary>
    private void UpdatePerkState()
    {
        float dt = Time.deltaTime;
        HashSet<PerkMovement> movesToRemove = new HashSet<PerkMovement>();
        foreach (var move in m_perkMovementSet)
        {
            move.m_currentTime += dt;

            switch(move.m_perkType)
            {
                case HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH:
                    {
                        // Drone flight before arrival: the first leg eases toward the first point
                        // by lerping from the current position with a growing t, and the second
                        // leg lerps linearly from the first point to the target.
                        if (!move.m_targetReshed)
                        {
                            if (move.m_currentTime < move.m_prepareMoveEndTime)
                            {
                                var lerpTime = move.m_currentTime / move.m_prepareMoveEndTime;
                                move.m_GameObject.transform.position = Vector3.Lerp(move.m_GameObject.transform.position, DroneFirstPointMoveTransform.position, lerpTime);
                            }
                            else
                            if (move.m_currentTime < move.m_flightToTargetEndTime)
                            {
                                var lerpTime = (move.m_currentTime - move.m_prepareMoveEndTime) / (move.m_flightToTargetEndTime - move.m_prepareMoveEndTime);
                                move.m_GameObject.transform.position = Vector3.Lerp(DroneFirstPointMoveTransform.position, move.m_targetPosition, lerpTime);
                            }
                            else
                            {
                                // On arrival, the drone is placed exactly on the target and its
                                // own animation plays. If the perk is already destroyed, the
                                // countdown starts now; otherwise the movement waits for the
                                // Destroyed event through the dictionary.
                                move.m_targetReshed = true;

                                if (move.m_animation != null)
                                {
                                    move.m_animation.Play();
                                }

                                move.m_GameObject.transform.position = move.m_targetPosition;

                                if (move.m_perkObject.IsDestroyed)
                                {
                                    move.m_destroyReshed = true;
                                    move.m_currentTime = 0;
                                }
                                else
                                {
                                    move.m_perkObject.Destroyed += ObjectDestroyedPerkHandler;

                                    m_onDestroyHelpDictionary.Add(move.m_perkObject, move);
                                }
                            }
                        }

                        // After destruction, the drone stays visible for m_afterDestroyTime, then
                        // is hidden and explodes once, and is released at
                        // m_destroyExplosionEndTime. For example, 2000 ms gives an explosion at
                        // 2.0 s and a release at 2.5 s.
                        if (move.m_destroyReshed)
                        {
                            if(move.m_currentTime < move.m_afterDestroyTime)
                            {
                            }
                            else
                            if (move.m_currentTime < move.m_destroyExplosionEndTime)
                            {
                                if (!move.m_explosionReshed)
                                {
                                    move.m_explosionReshed = true;

                                    //disable object
                                    if (move.m_GameObject != null)
                                    {
                                        move.m_GameObject.SetActive(false);
                                    }

                                    InstantiateExplosion(move);
                                }
                            }
                            else
                            {
                                movesToRemove.Add(move);
                                ReleasePerkMovement(move);
                            }
                        }
                    }
                    break;
                case HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE:
                    {
                        if (!move.m_destroyReshed)
                        {
                            if (move.m_currentTime < move.m_prepareMoveEndTime)
                            {
                                // continue skips to the next movement, so the bullet does not
                                // exist until the 0.8 s delay is over.
                                continue;
                            }
                            else
                            {
                                if(!move.m_targetReshed)
                                {
                                    move.m_targetReshed = true;
                                    CreateCannonBulletAndStartMove(move);

                                    Play3DSound(CANNON_FIRE_SOUND_NAME, CannonFireEffect);
                                }

                                if (move.m_GameObjectIsExist)
                                {
                                    var targetTransform = move.m_GameObject.transform;

                                    // The parabolic algorithm returns this frame's position and
                                    // rotation from the arrival time, the target and the current
                                    // pose; both are written back to the bullet.
                                    var endMoveResult = move.m_parabolicAlgoritm.Calculate(move.m_at, move.m_targetPosition, targetTransform.position, targetTransform.rotation, false);

                                    targetTransform.rotation = endMoveResult.Quaternion;
                                    targetTransform.position = endMoveResult.Vector;
                                }

                                // Arrival is judged by server time, not local time, so the shot
                                // ends in step with the game state.
                                if (MonoSingleton<SyncQueue>.get.serverTime > move.m_at)
                                {
                                    move.m_destroyReshed = true;
                                    move.m_currentTime = 0;
                                }
                            }
                        }
                        else
                        {
                            // After arrival, the movement is kept alive until
                            // m_destroyExplosionEndTime before its object returns to the pool.
                            if (move.m_currentTime > move.m_destroyExplosionEndTime)
                            {
                                movesToRemove.Add(move);
                                ReleasePerkMovement(move);
                            }
                        }
                    }
                    break;
                case HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH:
                    {
                        if (!move.m_destroyReshed)
                        {
                            if (move.m_currentTime < move.m_prepareMoveEndTime)
                            {
                                // Rockets in one salvo are staggered by their individual
                                // m_prepareMoveEndTime delays.
                                continue;
                            }
                            else
                            {
                                if (!move.m_targetReshed)
                                {
                                    move.m_targetReshed = true;
                                    CreateCannonBulletAndStartMove(move);

                                    if (move.m_playSound)
                                    {
                                        // Rockets also use CannonFireEffect as the sound source.
                                        Play3DSound(ROCKET_LAUNCH_SOUND_NAME, CannonFireEffect);
                                    }
                                }

                                if (move.m_GameObjectIsExist)
                                {
                                    var targetTransform = move.m_GameObject.transform;
                                    var endMoveResult = move.m_parabolicAlgoritm.Calculate(move.m_at, move.m_targetPosition, targetTransform.position, targetTransform.rotation, false);

                                    targetTransform.rotation = endMoveResult.Quaternion;
                                    targetTransform.position = endMoveResult.Vector;
                                }

                                if (MonoSingleton<SyncQueue>.get.serverTime > move.m_at)
                                {
                                    move.m_destroyReshed = true;
                                    move.m_currentTime = 0;
                                }
                            }
                        }
                        else
                        {
                            if (move.m_currentTime > move.m_destroyExplosionEndTime)
                            {
                                movesToRemove.Add(move);
                                ReleasePerkMovement(move);
                            }
                        }
                    }
                    break;
            }
            
        }

        foreach (var removedItem in movesToRemove)
        {
            m_perkMovementSet.Remove(removedItem);
        }
    }

    /// <summary>
    /// Spawns the pooled explosion at the drone's last position and plays the explosion sound
    /// there. It does nothing without an explosion code or drone object.
    /// </summary>
    private void InstantiateExplosion(PerkMovement in_movement)
    {
        if (in_movement.m_explosionCode != null && in_movement.m_GameObject != null)
        {
            in_movement.m_explosionGameObject = ObjectsPool.instance.request_obj_instance(in_movement.m_explosionCode,
                "1",
                in_movement.m_GameObject.transform.position,
                Quaternion.identity,
                ObjectPrefabType.SelfDestroyEffect
                );

            Play3DSound(DRONE_SELF_DESTROY_EFFECT_SOUND_NAME, in_movement.m_GameObject.transform);
        }
    }

    /// <summary>
    /// Returns everything a movement holds. It unsubscribes the Destroyed handler and its
    /// dictionary entry, rewinds the bullet's animation to frame 0 so that a reused pooled object
    /// starts clean, and hands the bullet and explosion back to the pool with the same keys used to
    /// request them.
    /// </summary>
    private void ReleasePerkMovement(PerkMovement in_movement)
    {
        if (in_movement.m_perkObject != null && m_onDestroyHelpDictionary.ContainsKey(in_movement.m_perkObject))
        {
            m_onDestroyHelpDictionary.Remove(in_movement.m_perkObject);
            in_movement.m_perkObject.Destroyed -= ObjectDestroyedPerkHandler;
        }

        if (in_movement.m_GameObject != null)
        {
            if (in_movement.m_animation != null)
            {
                in_movement.m_animation.Stop();
                ResetAnimationClipByName(in_movement.m_animation, in_movement.m_animation.clip.name);
            }

            ObjectsPool.instance.disable_bullet(in_movement.m_GameObject, in_movement.m_code);
        }
        if (in_movement.m_explosionGameObject != null)
        {
            ObjectsPool.instance.disable_obj(in_movement.m_explosionGameObject,
                in_movement.m_explosionCode,
                "1",
                ObjectPrefabType.SelfDestroyEffect);
        }
    }

    /// <summary>
    /// Pool key for a perk's projectile prefab: ClassId + 1000000, so class 2000 maps to 1002000.
    /// </summary>
    private int GetPerkBulletCode(PerkAnimationDesc in_desc)
    {
        return in_desc.perkMapObject.ClassId + 1000000;
    }

    /// <summary>
    /// Builds a drone movement from the slot start point to a point DRONE_HEIGHT_POS above the
    /// deploy cell. It is added to the set only if the pool returned an object, so a missing prefab
    /// yields no drone.
    /// </summary>
    private void StartDroneMove(PerkAnimationDesc in_desc)
    {
        var move = new PerkMovement();

        move.m_perkType = HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH;

        move.m_code = GetPerkBulletCode(in_desc);
        move.m_perkObject = in_desc.perkMapObject;

        move.m_explosionCode = DRONE_SELF_DESTROY_EFFECT_NAME;

        move.m_prepareMoveEndTime = DRONE_DEPLOY_TIMELENGHT;
        move.m_flightToTargetEndTime = move.m_prepareMoveEndTime + DRONE_TARGET_MOVE_TIMELENGHT;
        // With TimeToLiveAfterDestroy at 1500, the drone waits 1.5 s after destruction and is
        // released at 2.0 s.
        move.m_afterDestroyTime = 0.001f * (int)DictionaryUtils.GetValueOrDefault(in_desc.perkMapObject.Properties, "TimeToLiveAfterDestroy", (object)0);
        move.m_destroyExplosionEndTime = move.m_afterDestroyTime + DRONE_EXPLOSION_TIMELENGHT;

        move.m_GameObject = ObjectsPool.instance.request_bullet_instance(move.m_code, "1", DroneStartPointMoveTransform.position, Quaternion.identity);

        if (move.m_GameObject != null)
        {
            move.m_GameObjectIsExist = true;
            move.m_animation = move.m_GameObject.GetComponent<Animation>();
            m_perkMovementSet.Add(move);
        }

        move.m_targetPosition = in_desc.deployPosition.ToVector3_XZ();
        move.m_targetPosition.y = DRONE_HEIGHT_POS;
    }

    /// <summary>
    /// Builds one cannon bullet movement that arrives at the perk's next action time plus its
    /// attack speed. It returns early when the perk has no pending action, because without one
    /// there is no arrival time.
    /// </summary>
    private void StartCannonFireBulletMove(PerkAnimationDesc in_desc)
    {
        if (in_desc.perkMapObject.NextAction == null)
        {
            return;
        }

        var move = new PerkMovement();
        m_perkMovementSet.Add(move);

        move.m_perkType = HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE;

        move.m_code = GetPerkBulletCode(in_desc);

        move.m_prepareMoveEndTime = CANNON_FIRE_ANIMATION_TIMELENGHT;
        // m_afterDestroyTime is still 0 here, so the cannon movement ends 0.5 s after arrival.
        move.m_destroyExplosionEndTime = move.m_afterDestroyTime + 0.5f;


        var blasterPerk = in_desc.perkMapObject as Perk;
        move.m_at = in_desc.perkMapObject.NextAction.At + blasterPerk.AttackSpeed;

        move.m_targetPosition = in_desc.deployPosition.ToVector3_XZ();
        move.m_startTransform = CannonFireEffect;
    }

    /// <summary>
    /// Spawns the pooled bullet at CannonFireEffect and creates a fresh parabolic algorithm
    /// starting at the movement's launcher transform. The algorithm is created even when the pool
    /// returns nothing, but the per-frame moves check m_GameObjectIsExist.
    /// </summary>
    private void CreateCannonBulletAndStartMove(PerkMovement in_movement)
    {
        in_movement.m_GameObject = ObjectsPool.instance.request_bullet_instance(in_movement.m_code, "1", CannonFireEffect.position, Quaternion.identity);
        if (in_movement.m_GameObject != null)
        {
            in_movement.m_animation = in_movement.m_GameObject.GetComponent<Animation>();
            in_movement.m_GameObjectIsExist = true;
        }

        in_movement.m_parabolicAlgoritm = new ParabolicMovementAlgorithmNew();
        in_movement.m_parabolicAlgoritm.Reset();

        in_movement.m_parabolicAlgoritm.m_startPos = in_movement.m_startTransform.position;
    }

    /// <summary>
    /// Creates one rocket movement per time and coordinate pair. Each rocket arrives at its own
    /// server time and launches 0.15 s after the previous one, alternating between the right and
    /// left launchers, starting on the right. For example, four pairs give delays of 0, 0.15, 0.30
    /// and 0.45 s, with sides R, L, R, L and sound on the first and third.
    /// </summary>
    private void StartRocketChargeMove(PerkAnimationDesc in_desc)
    {
        if (in_desc.perkMapObject.NextAction == null)
        {
            return;
        }

        var perk = in_desc.perkMapObject as AirStrikePerk;

        float moveDelay = 0;
        bool right = true;

        foreach (var p in perk.TimePairCoords)
        {
            var move = new PerkMovement();
            m_perkMovementSet.Add(move);

            move.m_perkType = HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH;

            move.m_code = GetPerkBulletCode(in_desc);

            move.m_prepareMoveEndTime = moveDelay;
            move.m_destroyExplosionEndTime = 1.0f;

            move.m_at = p.At;

            move.m_targetPosition = p.Coord.ToVector3_XZ();

            move.m_startTransform = (!right) ? RocketFireLeft : RocketFireRight;
            move.m_playSound = right;

            moveDelay += 0.15f;
            right = !right;
        }
    }

    /// <summary>
    /// Runs when a deployed drone's perk object is destroyed. It restarts that movement's clock at
    /// 0 so the post-destroy wait counts from this moment; the second argument is ignored.
    /// </summary>
    private void ObjectDestroyedPerkHandler(MapObject in_perkObj, long value)
    {

        if (m_onDestroyHelpDictionary.ContainsKey(in_perkObj))
        {
            var move = m_onDestroyHelpDictionary[in_perkObj];
            move.m_destroyReshed = true;
            move.m_currentTime = 0;
        }
    }

    /// <summary>
    /// Fetches the slot Animation and the drone-slot clip length only once, the first time
    /// RootAnimation has the component; until then, the 1.0 s default length stays in effect.
    /// </summary>
    private void TryInitAnimationData()
    {
        if (m_droneSlotAnimation == null)
        {
            m_droneSlotAnimation = RootAnimation.GetComponent<Animation>();

            if (m_droneSlotAnimation != null)
            {
                m_droneAnimationLenght = m_droneSlotAnimation[DroneSlotAnimationClipName].length;
            }
        }
    }

    /// <summary>
    /// Poses the Animation's GameObject as at frame 0 of the named clip; it does nothing if the
    /// Animation or the clip is missing.
    /// </summary>
    private void ResetAnimationClipByName(Animation in_animation, string in_clipName)
    {
        if (in_animation != null)
        {
            var clip = in_animation.GetClip(in_clipName);
            if (clip != null)
            {
                clip.SampleAnimation(in_animation.gameObject, 0);
            }
        }
    }

    /// <summary>
    /// Records the current turret rotations as lerp starts. The target yaw comes from a flat look
    /// direction, and the target pitch comes from the curve evaluated at the distance between the
    /// horizontal gun and the deploy cell.
    /// </summary>
    private void FindTargetRotation()
    {
        m_startGunHorizontalRotation = HorizontalGunTransform.transform.rotation;
        m_targetGunHorizontalRotation = GetTargetRotation(HorizontalGunTransform, m_currentActiveGunAnimation.deployPosition);

        m_startGunVerticalRotation = VerticalGunTransform.transform.localRotation;
        var targetPosition = m_currentActiveGunAnimation.deployPosition.ToVector3_XZ();
        var direction = targetPosition - HorizontalGunTransform.position;
        var lerpValue = DistanceGunAngleXYFunc.Evaluate(direction.magnitude);

        // AngleAxis takes degrees, so the curve's output is the pitch angle itself.
        m_targetGunVerticalRotation = Quaternion.AngleAxis(lerpValue, Vector3.left);
    }

    /// <summary>
    /// Yaw-only look rotation toward the cell: the Y component is zeroed before normalizing, and
    /// SetLookRotation replaces the copied rotation entirely.
    /// </summary>
    private static Quaternion GetTargetRotation(Transform in_transform, Int2 in_position)
    {
        var quaternion = in_transform.rotation;
        var targetPosition = in_position.ToVector3_XZ();

        var direction = targetPosition - in_transform.position;
        direction.y = 0;
        direction.Normalize();

        quaternion.SetLookRotation(direction, Vector3.up);

        return quaternion;
    }

    /// <summary>
    /// Shows the effect root for the given channel; StopEffect undoes it.
    /// </summary>
    private void StartEffect(HYPERION_ANNIMATUIN_TYPE_ENUM in_animationType)
    {
        switch (in_animationType)
        {
            case HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE:
                CannonFireEffect.gameObject.SetActive(true);
                break;
            case HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH:
                RocketFireEffect.gameObject.SetActive(true);
                break;
            case HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH:
                DroneSlotEffect.gameObject.SetActive(true);
                break;
        }
    }

    private void StopEffect(HYPERION_ANNIMATUIN_TYPE_ENUM in_animationType)
    {
        switch (in_animationType)
        {
            case HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE:
                DisableBasicEffectsForTransformHelper(CannonFireEffect);
                break;
            case HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH:
                DisableBasicEffectsForTransformHelper(RocketFireEffect);
                break;
            case HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH:
                DisableBasicEffectsForTransformHelper(DroneSlotEffect);
                break;
        }
    }

    /// <summary>
    /// Lets every BasicEffectSetter under the root, including inactive ones, run its pool-return
    /// routine before the root is hidden; a null root is skipped.
    /// </summary>
    private static void DisableBasicEffectsForTransformHelper(Transform in_rootObj)
    {
        if (in_rootObj == null)
        {
            return;
        }
        var components = in_rootObj.gameObject.GetComponentsInChildren<BasicEffectSetter>(true);

        if (components != null)
        {
            for (int i = 0; i < components.Length; i++)
            {
                components[i].OnReturnToPool();
            }
        }

        in_rootObj.gameObject.SetActive(false);
    }

    /// <summary>
    /// Plays a fire-and-forget 3D sound at the transform, but only when the sound exists and is
    /// enabled and a transform is given.
    /// </summary>
    private static void Play3DSound(string in_soundName, Transform in_objectTransform)
    {
        if (!MasterAudioConstants.SoundEnabledAndExists(in_soundName) || in_objectTransform == null)
        {
            return;
        }

        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(in_soundName, in_objectTransform);
    }

    /// <summary>
    /// Puts the model into its wait state and then loops the Animation on RootAnimation and on its
    /// parent for the blur-screen form.
    /// </summary>
    public void PrepareHyperionForBlurScreenFormAnimation()
    {
        SetHyperionToWaitState();
        var anim = RootAnimation.GetComponent<Animation>();
        FormUtility.SetLoopAnimationAndPlay(anim, true);
        var animation = RootAnimation.transform.parent.gameObject.GetComponent<Animation>(); // animate
        FormUtility.SetLoopAnimationAndPlay(animation, true);
    }

    /// <summary>
    /// Resets to the wait state, then stops both RootAnimation's and its parent's Animation. This
    /// also stops the idle clip that SetHyperionToWaitState just started, so the model stays still
    /// under the preloader.
    /// </summary>
    public void PrepareHyperionForPreloaderForm()
    {
        SetHyperionToWaitState();
        var anim = RootAnimation.GetComponent<Animation>();
        anim.Stop();
        var animation = RootAnimation.transform.parent.gameObject.GetComponent<Animation>();
        animation.Stop();
    }

    public void OnGUISetup(MapObject in_logicMapObject)
    {
    }
}
