/*
 * Runs a defending hero that waits at its heroplace until it is damaged or a target comes close,
 * then switches to ActivationState. In the waiting state, SetTarget only accepts a target that is
 * inside the radius of a HeroplaceBattleMapObject heroplace and is not rejected by FilterTarget.
 * The first time damage drops HP below half, a HeroPerk unit is created and cast on the hero, and
 * class-specific effects are enabled for two class ids. The perk effect is switched off in two
 * ways once _disablePerkAt is reached: a coroutine job that polls server time, and a check at the
 * start of each move and attack. Clear kills that job.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Defending hero which waits at its heroplace and becomes active when damaged or when a target comes into range
/// </summary>
public class HeroDefender : UnitTargeted
{
    /// <summary>
    /// HP is compared as an integer percent. For HPMax 100, HP 49 gives 4900/100 = 49, which is
    /// below 50, so the perk fires; HP 50 does not. Division truncates, so HP 99 of 199 gives 49
    /// and fires.
    /// </summary>
    private const int HP_PERCENT_TO_CAST_ABILITY = 50;
    /// <summary>
    /// Class ids checked by every ClassId switch below. Any other class id makes those switches do
    /// nothing.
    /// </summary>
    private const int ATLAS_CLASS_ID = 6000;
    private const int KRATOS_CLASS_ID = 6100;

    public MapObject Heroplace;
    private HeroPerk _heroPerk;
    /// <summary>
    /// Time at which the active perk effect ends. It is set when the perk is cast and compared with
    /// battle time and with server time.
    /// </summary>
    private long _disablePerkAt;
    private Job _disableHeroPerkEffectJob;

    public override void SetStateAfterDeployed()
    {
        SetState(new DefenderHeroWaitingState(this));
    }

    /// <summary>
    /// Marks the unit deployed and numbers it from the battle log's defender counter, so the first
    /// defender deployed gets UnitIndex 1. It then places the model, enters the waiting state and
    /// faces the model toward the next path point.
    /// </summary>
    public override void Deploy(long time)
    {
        IsDeployed = true;
        LastActionAt = time;
        _deployTime = time;
        OnUnitMoved();

        BattleLogBuilder.Instance().DefendersDeployed++;
        UnitIndex = BattleLogBuilder.Instance().DefendersDeployed;

        UpdatePositionOffset(true);
        SyncModelPositionWithPositionOnce();        // model position has to be in sync with position to correctly find forward point
        OnMovingToPosition(Position);

        SetStateAfterDeployed();

        // If NextPoint is not initialised, the model is rotated toward the world origin.
        Vector3 forwardPoint = Vector3.zero;
        if (NextPoint.Inited)
            forwardPoint = NextPoint.ToVector3_XZ();
        if (!IgnoreEffectsAndAnimationLogic)
            RotateModel(forwardPoint);
    }

    /// <summary>
    /// In the waiting state a rejected target is dropped silently and the hero stays waiting. In
    /// every other state the base targeting is used.
    /// </summary>
    public override void SetTarget(MapObject target, long time)
    {
        if (ObjState is DefenderHeroWaitingState)
        {
            if (!(Heroplace is HeroplaceBattleMapObject)) return;
            var heroplaceObject = Heroplace as HeroplaceBattleMapObject;
            var isTargetObjectInObjectRadius = heroplaceObject.CheckDistanceToPosition(target.Position.ToVector2());
            if (!isTargetObjectInObjectRadius) return;

            // A true result from FilterTarget means the target is excluded.
            var isFilterTargetverbose = FilterTarget(target);
            if (isFilterTargetverbose) return;
            
            SetTargetAndSplashCoord(target);
            ActivateHero(time);
        }
        else
            base.SetTarget(target, time);
    }

    private void ActivateHero(long time)
    {
        // Keeps LastActionAt from moving backwards when activation comes with an older time.
        LastActionAt = Math.Max(LastActionAt, time);
        SetState(new ActivationState(this));
    }

    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();
        ResetHeroController();
    }

    /// <summary>
    /// Called both after instantiation and when the view controller is reset, so per-class
    /// controller state starts fresh each time.
    /// </summary>
    private void ResetHeroController()
    {
        switch (ClassId)
        {
            case ATLAS_CLASS_ID:
                ResetAtlasController();
                break;

            case KRATOS_CLASS_ID:
                ResetKratosController();
                break;
        }
    }

    private void DisableHeroPerkEffect()
    {
        switch (ClassId)
        {
            case ATLAS_CLASS_ID:
                DisableAtlasPerkEffect(_heroPerk);
                break;

            case KRATOS_CLASS_ID:
                DisableKratosPerkEffect(_heroPerk);
                break;
        }
    }

    protected override void ResetViewController()
    {
        ResetHeroController();
        // Dropping the perk reference stops CheckAndResetHeroPerk from resetting a perk that
        // belonged to the previous view.
        _heroPerk = null;
    }

    public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker, bool perk, Vector3 damageCenterPos)
    {
        base.ReceiveDamage(damage, time, splash, attackerCode, attacker, perk, damageCenterPos);

        // HeroPerkUsed is set before the perk is created, so the cast is tried at most once even
        // if the perk cannot be created. In that case the method returns here, before the
        // waiting-state activation below.
        if (!HeroPerkUsed && !IsDestroyed &&
            DeployedAndAlive() && GetHeroPerkCode() > 0 &&
            HP * 100 / HPMax < HP_PERCENT_TO_CAST_ABILITY)
        {
            HeroPerkUsed = true;

            _heroPerk = CreateUnit(GetHeroPerkCode(), string.Empty) as HeroPerk;
            if (_heroPerk == null) return;
            _heroPerk.CastPerkOnHero(this, time);
            // For example, time 10000 and a perk AttackSpeed of 5000 give _disablePerkAt = 15000.
            _disablePerkAt = time + _heroPerk.AttackSpeed;
            CastDefenderHeroPerk(time);
            StartDisablePerkEffectJob();
            UpdateHitpointsBubble(false);
        }

        // if damage is done to hero and hero is in waiting state - activate hero and start attack
        if (ObjState is DefenderHeroWaitingState)
            ActivateHero(time);
    }

    private void CastDefenderHeroPerk(long time)
    {
        switch (ClassId)
        {
            case ATLAS_CLASS_ID:
                CastPerkAtlas(true, time);
                EnableAtlasPerkEffect(_heroPerk);
                break;

            case KRATOS_CLASS_ID:
                CastPerkKratos(true, time);
                EnableKratosPerkEffect(_heroPerk);
                break;
        }
    }

    public override void MoveToNextPoint(long time)
    {
        CheckAndResetHeroPerk(time);
        base.MoveToNextPoint(time);
    }

    public override void Attack(long time)
    {
        CheckAndResetHeroPerk(time);
        base.Attack(time);
    }

    /// <summary>
    /// Runs before each move and attack. Once the time is at or past _disablePerkAt, it undoes the
    /// perk on the hero and disables the class effect.
    /// </summary>
    private void CheckAndResetHeroPerk(long time)
    {
        if (time >= _disablePerkAt && _heroPerk != null)
        {
            _heroPerk.ResetPerkOnHero(this, time);
            DisableHeroPerkEffect();
        }
    }

    public override void Clear()
    {
        // Killing the job first stops the coroutine from later disabling effects on an object that
        // has been cleared.
        JobHelper.kill_job(_disableHeroPerkEffectJob);
        base.Clear();
    }

    private void StartDisablePerkEffectJob()
    {
        // Any earlier routine is killed, so only one pending disable job exists at a time.
        JobHelper.kill_job(_disableHeroPerkEffectJob);
        _disableHeroPerkEffectJob = new Job(DisablePerkEffectRoutine());
    }

    private IEnumerator DisablePerkEffectRoutine()
    {
        // Waits one frame at a time until the SyncQueue server time reaches _disablePerkAt.
        while (MonoSingleton<SyncQueue>.get.serverTime < _disablePerkAt)
            yield return null;

        DisableHeroPerkEffect();
    }
}
