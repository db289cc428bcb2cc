/// <summary>
/// Base battle behaviour for units and buildings: it turns incoming hits into HP changes, drives
/// the universal damage view and the hitpoints bubble with its timed removal, and picks and pools
/// destroy effects. ReceiveDamage scales a hit (splash, perk coefficient, invulnerability, aura),
/// updates HP, refreshes the bubbles and, once HP reaches 0, calls Destroy, which logs the death,
/// sets DeadState and calls OnDestroyed. EnableCurrentStateEffects then requests the effect for
/// that state, and IsAnimationPlaying reports whether that effect or a timed special destroy is
/// still running. Pooled objects go back through ClearDestroy, ReturnBubbleToPool and Clear.
/// </summary>
public class BattleMapObject : MapObject
{
    #region Rendering

    /// <summary>
    /// 0 means not yet looked up; see ReceiveSplashAmp.
    /// </summary>
    private int _receiveSplashAmp = 0;

    protected UnityEngine.GameObject _dmgHpBubble;

    /// <summary>
    /// Multiplier for splash damage, read from the buffed ReceiveSplashAmp property with default 1
    /// and cached on first use. A non-positive result is not cached, so it is read again on every
    /// access.
    /// </summary>
    public int ReceiveSplashAmp
    {
        get
        {
            if (_receiveSplashAmp > 0)
            {
                return _receiveSplashAmp;
            }

            _receiveSplashAmp = GetBuffedProperty("ReceiveSplashAmp", 1);
            return _receiveSplashAmp;
        }
    }

    /// <summary>
    /// These three class ids reuse the scales of the factory, units lab and aurora builder objects;
    /// the aurora scale depends on this object's level.
    /// </summary>
    protected override UnityEngine.Vector3 GetBSLocalScale()
    {
        switch (ClassId)
        {
            case 50100:
                return FactoryBuilderMapObject.GetBSLocalScaleStatic();
            case 50200:
                return UnitsLabBuilderMapObject.GetBSLocalScaleStatic();
            case 90300:
                return AuroraBuilderMapObject.GetBSLocalScaleStatic(this);
            default:
                return base.GetBSLocalScale();
        }
    }

    protected bool IsItAttacker()
    {
        return true;
    }

    /// <summary>
    /// Returns the debug damage/HP bubble only on stage builds, and only if one was created.
    /// </summary>
    private void ReleaseDmgHPBubble()
    {
        if (Feature.IsItStage() && _dmgHpBubble != null)
        {
            BattleVisualDebugHelper.ReleaseDefaultBubble(_dmgHpBubble);
        }
    }

    /// <summary>
    /// A forced special destroy uses a movement animation, an overdamage death picked in
    /// ReceiveDamage uses an epic one, and anything else uses the regular die list.
    /// </summary>
    protected string GetDeadAnimationName()
    {
        if (_forcedSpecialDestroy)
        {
            return SelectRandomAnimation(MovementAnimationsList);
        }

        if (_needPlayOverdamageDieAnimation)
        {
            return SelectRandomAnimation(EpicDieAnimationsList);
        }

        return SelectRandomAnimation(DieAnimationsList);
    }

    #endregion

    #region DamageHandling

    /// <summary>
    /// perks_dmg_coeff is a percentage defaulting to 100. For example, damage 200 with coefficient
    /// 150 gives 300; integer division truncates the result.
    /// </summary>
    protected int ApplyPerkDamageCoeff(bool perk, int dmg)
    {
        if (perk)
        {
            int perk_dmg_coeff = (int)DictionaryUtils.GetValueOrDefault(Properties, "perks_dmg_coeff", 100);
            dmg = (dmg * perk_dmg_coeff) / 100;
        }
        return dmg;
    }

    /// <summary>
    /// Positive damage drops to 0 while time is at or before _invulnerableTill. Zero and negative
    /// values (healing) still pass, and whatever remains goes through ApplyAuraEffect.
    /// </summary>
    internal int ApplyDmgReductionCoeff(long time, int damage)
    {
        if (damage > 0 && this._invulnerableTill >= time)
        {
            return 0;
        }

        return ApplyAuraEffect(damage);
    }

    /// <summary>
    /// Hook for subclasses to change incoming damage; the base returns it unchanged.
    /// </summary>
    protected virtual int ApplyAuraEffect(int damage)
    {
        return damage;
    }

    internal void SetInvulnerable(long invulnerableTill)
    {
        _invulnerableTill = invulnerableTill;
    }

    /// <summary>
    /// Set in ReceiveDamage when a unit's overkill hit selects the epic death; read by
    /// GetDeadAnimationName.
    /// </summary>
    protected bool _needPlayOverdamageDieAnimation = false;
    private long _invulnerableTill = 0;

    /// <summary>
    /// The order matters: splash amp, then perk coefficient, then invulnerability and aura, so
    /// invulnerability cancels the already scaled hit. Negative damage acts as healing. Objects
    /// that are already destroyed ignore every call.
    /// </summary>
    public virtual void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker, bool perk, UnityEngine.Vector3 in_damageCenterPos)
    {
        if (IsDestroyed)
        {
            return;
        }

        if (splash)
        {
            damage *= ReceiveSplashAmp;
        }

        damage = ApplyPerkDamageCoeff(perk, damage);

        damage = ApplyDmgReductionCoeff(time, damage);

        // Fixes the bubble's reference HP before the first change, so GetLeftHpPart measures
        // against the value before the hit.
        SetupInitialHP();

        HP -= damage;
        if (HP < 0)
        {
            // Only units can roll the epic overkill death. Its chance is the overkill as a percent
            // of HPMax, so HP -20 with HPMax 100 gives 20%, and it is chosen only when the epic
            // list has entries.
            Unit unit = this as Unit;
            if (unit != null)
            {
                float epicDamageSelectProbability = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.Abs(HP) * 100 / HPMax, 0, 100);

                if (UnityEngine.Random.Range(0, 100) < epicDamageSelectProbability && EpicDieAnimationsList != null && EpicDieAnimationsList.Length > 0)
                {
                    unit.RotateModelInstant(in_damageCenterPos);
                    _needPlayOverdamageDieAnimation = true;
                }
                else
                {
                    _needPlayOverdamageDieAnimation = false;
                }
            }

            // Reduces damage to what was actually taken. A hit of 50 on HP 30 leaves HP at -20, so
            // damage becomes 30 before HP is clamped to 0.
            damage = HP + damage;
            HP = 0;
        }
        else if (damage < 0 && HP > HPMax)
        {
            // Healing past HPMax is clamped the same way: with HPMax 100, HP 90 healed by 20
            // reaches 110, so damage becomes -10 and HP becomes 100.
            damage = HP - HPMax + damage;
            HP = HPMax;
        }

        // Only real damage drives the damage view; healing or a zero hit still updates the debug
        // bubble.
        if (damage > 0)
        {
            ApplyUniversalDamageEffect(in_damageCenterPos, attackerCode);
        }
        UpdateHPDmgBubble(damage);

        // At 0 HP the hitpoints bubble is returned and the object is destroyed. Otherwise
        // OnAttacked runs, and the bubble refreshes only when HP changed.
        if (HP == 0)
        {
            ReturnBubbleToPool();
            Destroy(time);
        }
        else
        {
            OnAttacked(damage, time);
            if (damage != 0)
            {
                UpdateHitpointsBubble();
            }
        }
    }

    #endregion

    #region DestroyEvents

    protected UnityEngine.GameObject _destroyEffect;
    protected UnityEngine.GameObject _selfDestroyEffect;
    protected UnityEngine.GameObject _specialDestroyEffect;
    private UnityEngine.Animation _destroyAnimationItem;

    /// <summary>
    /// When set, PerformSpecialDestroy treats destruction as already special, and no regular effect
    /// is requested.
    /// </summary>
    protected bool _forcedSpecialDestroy = false;
    /// <summary>
    /// Time until which a special destroy effect runs; 0 means none. IsAnimationPlaying compares it
    /// with server time.
    /// </summary>
    protected long _destroyActiveTill = 0;

    /// <summary>
    /// Pool codes the effects were requested with; ClearDestroy needs them to return each effect.
    /// </summary>
    protected string _destroyEffectCode = string.Empty;
    private string _selfDestroyEffectCode = string.Empty;
    private string _specialDestroyEffectCode = string.Empty;

    /// <summary>
    /// Tries pooled destroy effect codes from most to least specific: object code with .moving
    /// (only for units leaving MovingState), object code, class id with that suffix, then plain
    /// class id. The first one that exists wins. With no moving suffix, the third and fourth
    /// requests use the same code.
    /// </summary>
    public void ApplyDestroyEffect()
    {
        // A special destroy that is in progress or just started replaces the regular effect.
        if (PerformSpecialDestroy())
        {
            return;
        }

        UnityEngine.Vector3 destroyPosition;
        string movingPrefix = string.Empty;
        if (GetObjectType() == MapObjectType.Unit)
        {
            if (_previousState is MovingState)
            {
                movingPrefix = ".moving";
            }

            // Units use their live transform position when they have one; buildings use a fixed
            // position computed from Position, Width and Height.
            if (ObjectTransform != null)
            {
                destroyPosition = ObjectTransform.position;
            }
            else
            {
                destroyPosition = (this as Unit).GetPositionWithOffset();
            }
        }
        else
        {
            destroyPosition = GetFixedPosition(Position, Width, Height);
        }

        UnityEngine.Transform rotationTransform = RotationTransformBasic != null ? RotationTransformBasic : RotationTransform;

        UnityEngine.Quaternion rotQuat = rotationTransform != null ? rotationTransform.rotation : UnityEngine.Quaternion.identity;

        // Flying objects drop the x and z parts of the rotation before the effect is placed.
        if (IsFlying)
        {
            rotQuat.x = 0;
            rotQuat.z = 0;
        }

        string destroyEffectCodeType1 = Code.ToString();

        if (!string.IsNullOrEmpty(movingPrefix))
        {
            _destroyEffectCode = destroyEffectCodeType1 + movingPrefix;

            _destroyEffect = ObjectsPool.instance.request_obj_instance(
                _destroyEffectCode,
                "1",
                destroyPosition,
                rotQuat,
                ObjectPrefabType.DestroyEffect
            );
        }

        // Also reached when no .moving effect was found.
        if (_destroyEffect == null)
        {
            _destroyEffectCode = destroyEffectCodeType1;

            _destroyEffect = ObjectsPool.instance.request_obj_instance(
                _destroyEffectCode,
                "1",
                destroyPosition,
                rotQuat,
                ObjectPrefabType.DestroyEffect
            );
            if (_destroyEffect == null)
            {
                string destroyEffectCodeType2 = ClassId.ToString();
                _destroyEffectCode = destroyEffectCodeType2 + movingPrefix;

                _destroyEffect = ObjectsPool.instance.request_obj_instance(
                    _destroyEffectCode,
                    "1",
                    destroyPosition,
                    rotQuat,
                    ObjectPrefabType.DestroyEffect
                );

                if (_destroyEffect == null)
                {
                    _destroyEffectCode = destroyEffectCodeType2;
                    _destroyEffect = ObjectsPool.instance.request_obj_instance(
                        _destroyEffectCode,
                        "1",
                        destroyPosition,
                        rotQuat,
                        ObjectPrefabType.DestroyEffect
                    );
                }
            }
        }

        // Components are disabled only when some effect was obtained; without one the object is
        // left as it is.
        if (_destroyEffect != null)
        {
            DisableAllComponents();
        }
    }

    /// <summary>
    /// Uses the same fallback as the destroy effect but without moving variants: object code first,
    /// then class id. The effect is placed at the fixed position with no rotation.
    /// </summary>
    public void ApplySelfDestroyEffect()
    {
        _selfDestroyEffectCode = Code.ToString();

        _selfDestroyEffect = ObjectsPool.instance.request_obj_instance(
            _selfDestroyEffectCode,
            "1",
            GetFixedPosition(),
            UnityEngine.Quaternion.identity,
            ObjectPrefabType.SelfDestroyEffect
        );

        if (_selfDestroyEffect == null)
        {
            _selfDestroyEffectCode = ClassId.ToString();
            _selfDestroyEffect = ObjectsPool.instance.request_obj_instance(
                _selfDestroyEffectCode,
                "1",
                GetFixedPosition(),
                UnityEngine.Quaternion.identity,
                ObjectPrefabType.SelfDestroyEffect
            );
        }

        if (_selfDestroyEffect != null)
        {
            DisableAllComponents();
        }
    }

    /// <summary>
    /// Returns true when the regular destroy effect must be skipped: a special destroy is already
    /// timed or forced, or the model carries a SpecialDestroy component. In the last case it
    /// returns true even if no effect or controller was found.
    /// </summary>
    private bool PerformSpecialDestroy()
    {
        if (_destroyActiveTill > 0 || _forcedSpecialDestroy)
        {
            return true;
        }

        if (GameObject == null)
        {
            return false;
        }

        SpecialDestroy specialDestroy = GameObject.GetComponent<SpecialDestroy>();
        if (specialDestroy == null)
        {
            return false;
        }

        _specialDestroyEffectCode = specialDestroy.SpecialDestroyCode;

        _specialDestroyEffect = ObjectsPool.instance.request_obj_instance(
            _specialDestroyEffectCode,
            "1",
            GetFixedPosition(),
            UnityEngine.Quaternion.identity,
            ObjectPrefabType.DestroyEffect
        );

        if (_specialDestroyEffect != null)
        {
            UniversalDestroyController destroyController = _specialDestroyEffect.GetComponent<UniversalDestroyController>();

            if (destroyController != null)
            {
                // Starts the timed window and clears the damage view before linking the controller
                // to the model.
                _destroyActiveTill = GameObjectState.Now() + destroyController.DestroyTimeInMS;
                ClearUniversalDamageController();
                destroyController.Link(GameObject);
            }
        }

        return true;
    }      

    /// <summary>
    /// Returns each held effect to the pool under the code and prefab type it was requested with,
    /// then drops the references so the next death starts afresh.
    /// </summary>
    public override void ClearDestroy()
    {
        if (_destroyEffect != null)
        {
            ObjectsPool.instance.disable_obj(
                _destroyEffect,
                _destroyEffectCode,
                "1",
                ObjectPrefabType.DestroyEffect
            );
        }

        if (_selfDestroyEffect != null)
        {
            ObjectsPool.instance.disable_obj(
                _selfDestroyEffect,
                _selfDestroyEffectCode,
                "1",
                ObjectPrefabType.SelfDestroyEffect
            );
        }

        if (_specialDestroyEffect != null)
        {
            ObjectsPool.instance.disable_obj(
                _specialDestroyEffect,
                _specialDestroyEffectCode,
                "1",
                ObjectPrefabType.DestroyEffect
            );
        }

        _destroyEffectCode = null;
        _selfDestroyEffectCode = null;
        _specialDestroyEffectCode = null;

        _destroyEffect = null;
        _selfDestroyEffect = null;
        _specialDestroyEffect = null;
    }

    /// <summary>
    /// Reports whether the Animation on the effect matching the current state is still playing. The
    /// component is looked up once and cached in _destroyAnimationItem. Without an Animation it
    /// returns false.
    /// </summary>
    private bool CheckDeadAndSelfDestroyStatesAnimation()
    {
        bool isDead = ObjState is DeadState;
        bool isSelfDestroy = ObjState is SelfDestroyState;

        if (isDead && _destroyEffect != null)
        {
            if (_destroyAnimationItem == null)
            {
                _destroyAnimationItem = _destroyEffect.GetComponent<UnityEngine.Animation>();
            }

            if (_destroyAnimationItem != null)
            {
                return _destroyAnimationItem.isPlaying;
            }
        }
        else if (isSelfDestroy && _selfDestroyEffect != null)
        {
            if (_destroyAnimationItem == null)
            {
                _destroyAnimationItem = _selfDestroyEffect.GetComponent<UnityEngine.Animation>();
            }

            if (_destroyAnimationItem != null)
            {
                return _destroyAnimationItem.isPlaying;
            }
        }

        return false;
    }

    public void SetForcedSpecialDestroy(bool forcedSpecialDestroy)
    {
        _forcedSpecialDestroy = forcedSpecialDestroy;
    }

    public void SetDestroyActiveTill(long destroyActiveTill)
    {
        _destroyActiveTill = destroyActiveTill;
    }

    internal virtual bool CanHaveForcedDestroy()
    {
        return true;
    }

    #endregion

    /// <summary>
    /// Dead or self-destroying objects with a timed special destroy stay busy until server time
    /// passes _destroyActiveTill. Otherwise a held destroy effect's animation decides, and failing
    /// that, the object's own animation components do.
    /// </summary>
    public override bool IsAnimationPlaying()
    {
        bool isDead = ObjState is DeadState || ObjState is SelfDestroyState;

        if (isDead && _destroyActiveTill > 0)
        {
            if (_destroyActiveTill > MonoSingleton<SyncQueue>.get.serverTime)
            {
                return true;
            }

            return false;
        }

        if (isDead)
        {
            if (_destroyEffect != null || _selfDestroyEffect != null)
            {
                return CheckDeadAndSelfDestroyStatesAnimation();
            }
        }

        if (AnimationItem != null)
        {
            return AnimationItem.isPlaying;
        }

        return BasicAnimationItem != null && BasicAnimationItem.isPlaying;
    }

    #region UniversalDamageView
    /// <summary>
    /// The flag is set after one creation attempt even if the manager returned null, so there is no
    /// retry until ClearUniversalDamageController runs.
    /// </summary>
    private bool _damageControllerInited = false;
    private UniversalDamageViewControllerBase _damageController = null;

    private void TryInitDamageController()
    {
        if (!_damageControllerInited && GameObject != null)
        {
            if (this is Unit)
            {
                _damageController = SubsystemMgrBase<UniversalDamageMgr>.instance.CreateUniversalDamageViewControllerForUnit(this);
            }
            else
            {
                _damageController = SubsystemMgrBase<UniversalDamageMgr>.instance.CreateUniversalDamageViewControllerForBuilding(this);
            }
            _damageControllerInited = true;
        }
    }

    /// <summary>
    /// Also resets the flag, so the next damage can create a new controller.
    /// </summary>
    private void ClearUniversalDamageController()
    {
        if (_damageController != null)
        {
            _damageController.Clear();
            UnityEngine.Object.Destroy(_damageController);
        }
        _damageController = null;
        _damageControllerInited = false;
    }

    protected virtual void ApplyUniversalDamageEffect(UnityEngine.Vector3 damageCenterPos, int attackerCode)
    {
        if (UnitDoesntApplyDamageEffect(attackerCode))
        {
            return;
        }
        SetUniversalDamage(damageCenterPos, attackerCode);
    }

    /// <summary>
    /// True when the attacker's unit class is in dont_apply_roll_to_targets_classes, compared as
    /// strings. An unknown class (0) or a missing list means the effect applies.
    /// </summary>
    protected bool UnitDoesntApplyDamageEffect(int attackerCode)
    {
        if (ConfigConstants.dont_apply_roll_to_targets_classes == null)
        {
            return false;
        }

        int attackerClass = LibProcessor.UnitClassByCode(attackerCode);
        if (attackerClass == 0)
        {
            return false;
        }

        return (System.Array.IndexOf(ConfigConstants.dont_apply_roll_to_targets_classes, attackerClass.ToString()) != -1);
    }

    /// <summary>
    /// Uses a fixed direction, and 0.5 for both amplitude and HP fraction, instead of real hit
    /// data.
    /// </summary>
    public void SetUniversalDamageArena()
    {
        TryInitDamageController();
        if (_damageController != null)
        {
            _damageController.SetDamage(UnityEngine.Vector3.right, 0.5f, 0.5f);
        }
    }


    /// <summary>
    /// Passes the hit direction relative to this object, the attacker's amplitude and the HP
    /// fraction clamped to 0..1; for example, 25 of 100 HP gives 0.25.
    /// </summary>
    protected void SetUniversalDamage(UnityEngine.Vector3 damageCenterPos, int attackerCode)
    {
        TryInitDamageController();
        if (_damageController != null)
        {
            _damageController.SetDamage(damageCenterPos - GetFixedPosition(), SubsystemMgrBase<UniversalDamageMgr>.instance.GetAmpByCode(attackerCode), UnityEngine.Mathf.Clamp01((float)HP / (float)HPMax));
        }
    }
    /// <summary>
    /// True when this object's class id, as a string, is listed in force_cant_be_applied_classes.
    /// </summary>
    protected bool ForceCantBeApplied()
    {
        if (ConfigConstants.force_cant_be_applied_classes == null || ConfigConstants.force_cant_be_applied_classes.Length == 0)
        {
            return false;
        }

        return (System.Array.IndexOf(ConfigConstants.force_cant_be_applied_classes, ClassId.ToString()) != -1);
    }



    #endregion

    #region DebugHandling
    /// <summary>
    /// Debug hint shown only when the DamageAndHP flag is on and on stage builds. The bubble is
    /// created on first use at the object's position.
    /// </summary>
    protected void UpdateHPDmgBubble(int damage)
    {
        if (BattleVisualDebugHelper.DamageAndHP && Feature.IsItStage())
        {
            if (_dmgHpBubble == null)
            {
                _dmgHpBubble = BattleVisualDebugHelper.RequestDefaultBubbleAndSetup(Position.ToVector3_XZ(), ObjectTransform);
            }
            BattleVisualDebugHelper.UpdateHint(_dmgHpBubble, string.Format("#GHP:{0}## #RDMG:{1}##)", HP, damage));
        }
    }

    protected void ResetInitialHPForBubble()
    {
        _initialHP = -1;
    }

    /// <summary>
    /// Runs only while _initialHP is -1. It takes the larger of HP and HPMax, so an object at 120
    /// of 100 HP measures its bar against 120.
    /// </summary>
    protected void SetupInitialHP()
    {
        if (_initialHP < 0)
        {
            _initialHP = UnityEngine.Mathf.Max(HP, HPMax);
        }
    }

    /// <summary>
    /// Sets both values directly, bypassing SetupInitialHP.
    /// </summary>
    public void SetupHP(int initialHP, int currentHP)
    {
        _initialHP = initialHP;
        HP = currentHP;
    }
    #endregion

    #region HpBubble
    /// <summary>
    /// Milliseconds of server time a bubble stays after its last update.
    /// </summary>
    private static readonly long HITPOINTS_BUBBLE_TIME = 3000L;

    private string _bubbleCode = string.Empty;
    protected UnityEngine.GameObject _hitpointsBubble;

    private int _initialHP = -1;

    private Job _hitpointsBubbleJob = null;
    private long _disableHitpointsTimer;

    /// <summary>
    /// Kills the timeout job first so it cannot return a bubble again later, then detaches the
    /// badge and returns the bubble under its stored code.
    /// </summary>
    public void ReturnBubbleToPool()
    {
        StopDisableHistpointsBubbleJob();
        if (_hitpointsBubble != null)
        {
            HitpointsBubble bubble = _hitpointsBubble.GetComponent<HitpointsBubble>();
            bubble.RemoveBadgeSubwidget();
            ObjectsPool.instance.disable_obj(_hitpointsBubble, _bubbleCode, "1", ObjectPrefabType.Bubble);
        }
        _hitpointsBubble = null;
        _bubbleCode = string.Empty;
    }

    private void StopDisableHistpointsBubbleJob()
    {
        JobHelper.kill_job(_hitpointsBubbleJob);
    }

    /// <summary>
    /// Fraction of the initial HP left, clamped to 0..1. While _initialHP is -1, a positive HP
    /// gives 0.
    /// </summary>
    public float GetLeftHpPart()
    {
        return UnityEngine.Mathf.Clamp01((float)HP / (float)_initialHP);
    }

    public bool ForArena;
    public bool Enemy;


    /// <summary>
    /// Skipped in builder or visit mode unless forced, and dropped when the object has no
    /// transform. A new bubble uses the hero or regular pool code, gets a squad badge for squad
    /// units, and sits at BubbleOffset lowered by the unit's height offset. Each call refreshes the
    /// timeout: a hit at server time 10000 hides it at 13000, and another hit at 12000 moves that
    /// to 15000. Only one job runs at a time.
    /// </summary>
    public void UpdateHitpointsBubble(bool force = false)
    {
        if (NoHitpointsBubble())
        {
            return;
        }

        if (!force && MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BuilderOrVisit())
        {
            return;
        }

        if (ObjectTransform == null)
        {
            ReturnBubbleToPool();
            return;
        }

        Unit unit = this as Unit;
        HitpointsBubble bubble = null;

        if (_hitpointsBubble == null)
        {
            _bubbleCode = unit != null && unit.IsHero() ? "800007" : "800000";

            _hitpointsBubble = ObjectsPool.instance.request_obj_instance(
                _bubbleCode,
                "1",
                GameObject.transform.position,
                UnityEngine.Quaternion.identity,
                ObjectPrefabType.Bubble);

            // When the pool has no bubble, nothing is shown and the code is cleared so a later
            // call can retry.
            if (_hitpointsBubble == null)
            {
                _bubbleCode = string.Empty;
                return;
            }

            SetupInitialHP();

            UIFormManager.Instance.AttachBubble(_hitpointsBubble, "MainBubbles");

            UnityEngine.Vector3 customHeightOffset = UnityEngine.Vector3.zero;
            if (unit != null)
            {
                customHeightOffset.y = unit.PositionOffset.y;

                bubble = _hitpointsBubble.GetComponent<HitpointsBubble>();
                if (bubble != null)
                {
                    bubble.ResetBadge();
                    if (unit.DefenderSquadUnit || unit.SquadUnit)
                    {
                        bubble.AddBadgeSubwidget(unit.SquadUnit ?
                            ClassSingleton<LibModel>.get.GetAttakerSquadBadge() :
                            ClassSingleton<LibModel>.get.GetDefenderSquadBadge());
                    }
                }
            }

            SetBubbleRotationScript(_hitpointsBubble, BubbleOffset - customHeightOffset);
        }

        if (bubble == null)
        {
            bubble = _hitpointsBubble.GetComponent<HitpointsBubble>();
        }

        // Counts as this world's player in builder or visit mode, or for the attacker hero.
        bool playerFromThisWorld = MonoSingleton<App>.get.BuilderOrVisit() || (unit != null && unit.AttackerHero);

        bubble.UpdateProgress(GetLeftHpPart(), unit != null && !unit.DefenderSquadUnit && !unit.DefenderUnit, GetHeroLevel(), playerFromThisWorld, GetForceColor());

        if (CanAutoremoveHitpointBubbleOnTimeout())
        {
            ResetHitpointsBubbleTimer();

            if (_hitpointsBubbleJob == null || !_hitpointsBubbleJob.running)
            {
                _hitpointsBubbleJob = new Job(DisableHitpointsBubbleRoutine());
            }
        }
    }

    public UnityEngine.Color ArenaBubble()
    {
        return !Enemy ? UnityEngine.Color.blue : UnityEngine.Color.red;
    }

    /// <summary>
    /// Arena objects use blue for their own side and red for the enemy. Otherwise a UnitHPColor
    /// component on the model may supply a color, and null means no forced color.
    /// </summary>
    protected virtual System.Nullable<UnityEngine.Color> GetForceColor()
    {
        if (ForArena)
        {
            return ArenaBubble();
        }
        if (GameObject != null)
        {
            UnitHPColor unitHPColorScript = GameObject.GetComponent<UnitHPColor>();

            if (unitHPColorScript != null)
            {
                return unitHPColorScript.HPColor;
            }
        }

        return null;
    }

    protected virtual bool NoHitpointsBubble()
    {
        return false;
    }

    protected virtual bool CanAutoremoveHitpointBubbleOnTimeout()
    {
        return true;
    }
    /// <summary>
    /// Polls each frame until HITPOINTS_BUBBLE_TIME has passed since _disableHitpointsTimer, which
    /// later updates push forward.
    /// </summary>
    private System.Collections.IEnumerator DisableHitpointsBubbleRoutine()
    {
        while (MonoSingleton<SyncQueue>.get.serverTime - _disableHitpointsTimer < HITPOINTS_BUBBLE_TIME)
        {
            yield return null;
        }
        ReturnBubbleToPool();
    }

    private void ResetHitpointsBubbleTimer()
    {
        _disableHitpointsTimer = MonoSingleton<SyncQueue>.get.serverTime;
    }
    #endregion

    #region Destroy

    /// <summary>
    /// Runs once per object. It logs the death (units that log and are not heroes, or buildings),
    /// finishes a pending bullet action, and frees a defender's cell (its next point while moving).
    /// It then enters DeadState before calling OnDestroyed.
    /// </summary>
    private void Destroy(long time)
    {
        if (IsDestroyed)
        {
            return;
        }

        IsDestroyed = true;

        ReleaseDmgHPBubble();

        if (GetObjectType() == MapObjectType.Unit)
        {
            //logging
            if ((this as Unit).ShouldLog() && !(this as Unit).IsHero())
            {
                BattleLogBuilder.Instance().AddEntryUnit(
                    Code,
                    (this as Unit).UnitIndex,
                    time,
                    UnitLogAction.De,
                    (this as Unit).IsHero(),
                    !NotDeployIgnoreAndDefender(),
                    Position,
                    false,
                    null,
                    0,
                    0,
                    0,
                    false,
                    0,
                    string.Empty);
            }
        }
        else
        {
            BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.De);
        }

        CheckFinishLastAction();

        Unit defUnit = this as Unit;
        if (defUnit != null && defUnit.IsDefender())
        {
            Int2 curPos = Position;
            if (ObjState is MovingState)
            {
                curPos = defUnit.NextPoint;
            }
            defUnit.OnLeavingPosition(curPos);
        }
        SetState(new DeadState(this));
        OnDestroyed(time);
    }

    /// <summary>
    /// Marks the queued NextAction as the last action to finish.
    /// </summary>
    protected void CheckFinishLastAction()
    {
        if (NeedFinishLastAction())
        {
            FinishLastAction = true;
            LastAction = NextAction;
        }
    }

    /// <summary>
    /// The loop body returns on its first pass, so it works as a single test: an attacker with
    /// bullets (by class or against air) whose state allows finishing and whose next action is
    /// later than LastActionAt.
    /// </summary>
    public virtual bool NeedFinishLastAction()
    {
        while ((this is AttackerBattleMapObject) &&
            (GlobalConstants.ClassesWithBullets.Contains(ClassId) ||
                UseBulletsVsAir()) &&
            ObjState.FinishLastAction &&
            NextAction != null &&
            NextAction.At > LastActionAt)
        {
            return true;
        }

        return false;
    }

    protected virtual bool UseBulletsVsAir()
    {
        return false;
    }

    #endregion

    /// <summary>
    /// Dead objects pick a die animation, normal ones an idle animation, and other states nothing.
    /// Without any animation component the result is empty.
    /// </summary>
    public override string GetAnimationForCurrentState()
    {
        string animationName = string.Empty;

        if (ObjState is DeadState)
        {
            animationName = SelectRandomAnimation(DieAnimationsList);
        }
        else if (ObjState is NormalState)
        {
            animationName = SelectRandomAnimation(IdleAnimationsList);
        }

        if (AnimationItem != null || BasicAnimationItem != null)
        {
            return animationName;
        }

        return string.Empty;
    }

    /// <summary>
    /// Freeze transforms are enabled first, then disabled again only for states other than dead and
    /// self-destroy.
    /// </summary>
    public override void EnableCurrentStateEffects()
    {
        EnableFreezeTransformsIfNeeded();

        if (ObjState is DeadState)
        {
            ApplyDestroyEffect();
        }
        else if (ObjState is SelfDestroyState)
        {
            ApplySelfDestroyEffect();
        }
        else
        {
            DisableFreezeTransformsIfNeeded();
        }
    }

    public override MapObjectType GetObjectType()
    {
        return MapObjectType.OtherBuilding;
    }

    /// <summary>
    /// Returns the debug bubble, the hitpoints bubble and the damage controller before the base
    /// cleanup.
    /// </summary>
    public override void Clear()
    {
        ReleaseDmgHPBubble();

        ReturnBubbleToPool();
        ClearUniversalDamageController();

        base.Clear();
    }
}
