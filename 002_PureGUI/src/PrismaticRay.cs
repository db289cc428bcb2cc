/*
 * A tower with limited shots that runs in one of two modes, chosen by a "multitarget" flag in the
 * map data of the world being shown. In single-target mode, damage rises through two overheat
 * levels as AttacksInOneState passes configured counts, and resets with that counter. In
 * multitarget mode, each attack hits up to MaxTargets valid targets at the multitarget damage. A
 * view controller, found lazily on the GameObject, shows the charge level, overheat visuals,
 * attack mode and rays. Every call to it is skipped when no controller is found.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PrismaticRay : TowerWithLimitedShots
{
	private bool m_viewControllerInited;
	private PrismaticRayViewController m_viewController;
    private int _maxTargets = int.MinValue;
    private List<MapObject> _targetsToRemove = new List<MapObject>();

    /// <summary>
    /// The flag ends up true only if a controller was found, so a missing GameObject or component
    /// is looked up again on the next call.
    /// </summary>
    private void TryInitPrismaticRayViewController() {
		if (m_viewControllerInited) {
			return;
		}
		
		m_viewControllerInited = true;
		if (GameObject != null) {
			m_viewController = GameObject.GetComponent<PrismaticRayViewController>();
		}

		m_viewControllerInited = m_viewController != null;
	}

	/// <summary>
	/// Shows an empty charge while the building process state is active.
	/// </summary>
	public override float GetFillLevel() {
		var state = GetObjStateBasedOnState(true);
		var buildingTransitionState = state as BuildingProcessState;
		if (buildingTransitionState != null) {
			return 0.0f;	
		}
		
		return base.GetFillLevel();
	}

	public override void UpdateFillLevelBySelectTool() {
		UpdateFillLevel(false);
	}
	
	public override void UpdateFillLevelImpl(float in_lvl, bool in_smooth) {
		TryInitPrismaticRayViewController();
		if (m_viewController != null) {
			m_viewController.SetChargeValue(in_lvl, in_smooth);
		}
	}	
	
	protected override void AfterInstantiate() {
		base.AfterInstantiate();
		// Cleared so the controller is looked up again on the newly instantiated GameObject.
		m_viewControllerInited = false;
		UpdateFillLevel(false);
		OnSwitchAttackType();
	}
	
	protected override void AfterAttackCheck() {
        // In multitarget mode, damage does not change with attack count, so no recompute is
        // needed.
        if (IsMultitargetingEnabled())
            return;

        SetHeatDamage();
	}
	
    public int AttacksToHeat1() {
		return (int)Properties.GetValueOrDefault("overheat_1_count", 0);
	}
	
	public int AttacksToHeat2() {
		return (int)Properties.GetValueOrDefault("overheat_2_count", 0);
	}
	
	/// <summary>
	/// Level 2 is tested first, so it wins when both counts are reached. With counts 5 and 10, 7
	/// attacks give overheat1 and 12 give overheat2. If both counts are missing (0), any count of 0
	/// or more gives overheat2.
	/// </summary>
	public OverheatLevel GetOverheatLevel() {
		if (IsMultitargetingEnabled())
			return OverheatLevel.no_over_heat;

		if (AttacksInOneState >= AttacksToHeat2()) {
			return OverheatLevel.overheat2;
		}
		
		if (AttacksInOneState >= AttacksToHeat1()) {
			return OverheatLevel.overheat1;
		}

		return OverheatLevel.no_over_heat;
	}
	
	private int ApplyAuraDmgIncrease(int damage) {
		if (_auraDmgIncrease > 0) {
			// Integer percent increase: 200 damage with 15 gives 230, while 7 with 15 adds 1 after
			// truncation.
			damage += damage * _auraDmgIncrease / 100;		
		}
		
		return damage;
	}
	
	/// <summary>
	/// Each damage value is buffed through Config and then raised by the aura. Overheat visuals are
	/// updated only in single-target mode.
	/// </summary>
	public void SetHeatDamage() {
        if (IsMultitargetingEnabled())
            SetDamage(ApplyAuraDmgIncrease(Config.GetBuffedValueOfVal((int)Properties["multitarget_dmg"], ClassId, "Damage", IsOurWorldForProperty())));
        else {
            var heatLevel = GetOverheatLevel();
            if (heatLevel == OverheatLevel.overheat1)
            {
                SetDamage(ApplyAuraDmgIncrease(Config.GetBuffedValueOfVal((int)Properties["overheat_1_dmg"], ClassId, "Damage", IsOurWorldForProperty())));
            }
            else if (heatLevel == OverheatLevel.overheat2)
            {
                SetDamage(ApplyAuraDmgIncrease(Config.GetBuffedValueOfVal((int)Properties["overheat_2_dmg"], ClassId, "Damage", IsOurWorldForProperty())));
            } else {
                SetDamage(ApplyAuraDmgIncrease(GetBuffedProperty("Damage")));
            }

            TryInitPrismaticRayViewController();
            if (m_viewController != null) {
                m_viewController.SetVisualPowerEffectTargetValue(heatLevel);
            }
        }
	}

	public override void ResetAttacksInOneState() {
		base.ResetAttacksInOneState();
		// Recomputing after the reset brings damage back to the base level once the overheat
		// counter is cleared.
		SetHeatDamage();
	}
    
	protected override void ScaleAndRotateLaserToTarget(Transform in_laserTransform) {
        if (Target.DamagePoint != null && m_viewController != null) {
            m_viewController.RotateAndScaleRaysToTarget(Target.DamagePoint.position);
        }
    }
    
    public override void OnEnterAttackState() {
		TryInitPrismaticRayViewController();
		if (m_viewController != null) {
			m_viewController.SetActiveAttack(true);
		}
	}

	public override void OnLeaveAttackState() {
		TryInitPrismaticRayViewController();
		if (m_viewController != null) {
			m_viewController.SetActiveAttack(false);
		}
	}

	protected override void OnLiftUp() {
		base.OnLiftUp();
		// A lifted tower shows an empty charge, and OnLiftDown restores the real level.
		UpdateFillLevelImpl(0, true);
	}
	
	protected override void OnLiftDown() {
		base.OnLiftDown();
		UpdateFillLevel(true);
	}

	public override void OnStateChanged() {
		base.OnStateChanged();
		if (App.isInstantinated) {
			// The builder sets the level without smoothing, while battle and replay smooth it. A
			// dead tower is then forced to 0 whatever the app state.
			switch (App.get.AppState) {
				case AppState.Builder:
					UpdateFillLevel(false);
					break;

				case AppState.Battle:
				case AppState.Replay:
					UpdateFillLevel(true);
					break;
			}

			if (ObjState is DeadState) {
				UpdateFillLevelImpl(0, true);
			}
		}
	}

    public int MaxTargets
    {
        get
        {
            // int.MinValue marks "not read yet". A missing max_targets caches 0, and a multitarget
            // attack then strikes no one.
            if (_maxTargets != int.MinValue)
                return _maxTargets;

            _maxTargets = (int)Properties.GetValueOrDefault("max_targets", 0);
            return _maxTargets;
        }
    }

    public bool IsMultitargetingEnabled()
    {
        // Reads the flag from the visited world while visiting, from the opponent's world in
        // battle or replay, and from our world otherwise. It runs on every call, so each attack
        // reads the map data several times.
        var currentWorld = LibModel.get.our_world;
        if (App.isInstantinated && App.get.AppState == AppState.Visit)
            currentWorld = LibModel.get.visit_world;
        else if (App.isInstantinated && App.get.BattleOrReplay())
            currentWorld = LibModel.get.opponent;

        var multitarget = false;
        LibModel.get.ExecuteOnWorld(currentWorld, (() => {
            multitarget = LibModel.get.Get("map", ObjectId.ToString(), "multitarget") == 1;
        }));

        return multitarget;
    }

    internal override void OnSwitchAttackType() {
        TryInitPrismaticRayViewController();
        if (m_viewController != null) {
            m_viewController.SetAttackMode(IsMultitargetingEnabled());
        }
    }

    protected override bool KeepTurretRotation() {
        if (IsMultitargetingEnabled())
            return ObjState is AttackState;

        return base.KeepTurretRotation();
    }

    public override void Attack(long time) {
        DelayAttackBegin();
        if (IsMultitargetingEnabled()) {
            AttacksCounter++;
            var favoriteTargetType = GetFavouriteTarget();

            // A current target that is no longer valid is dropped first, so it is not restored as
            // Target after the loop.
            if (RemoveFromTargetsIfTargetIsNotReacheableOrNotOk(Target))
                ResetTargetAndCoord();

            MapObject attackFirstTarget = Target;

            // With 5 targets and MaxTargets 3, only indices 0 to 2 are tried.
            var maxTargetsCount = Math.Min(Targets.Count, MaxTargets);
            var attackedTargets = new HashSet<MapObject>();
            for (var i = 0; i < maxTargetsCount; i++) {
                if (Targets.Count <= i)
                    break;

                var possibleTarget = Targets[i];
                if (possibleTarget.CanBeTarget() && !IsNotTargetReacheable(possibleTarget)) {
                    var possibleTargetUnit = possibleTarget as Unit;
                    if (possibleTargetUnit != null) {
                        // Marks each hit unit as under prismatic attack for one attack interval.
                        possibleTargetUnit.PrismaticAttackActiveTill = time + AttackSpeed;
                    }

                    if (attackFirstTarget == null)
                        attackFirstTarget = possibleTarget;

                    SetTargetAndSplashCoord(possibleTarget);
                    BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.A, ((Unit) possibleTarget).UnitIndex);

                    DamageEffectOnAttack();
                    DealDamage(time, favoriteTargetType);

                    attackedTargets.Add(possibleTarget);
                }
                else if (possibleTarget != null) {
                    // Invalid targets are removed only after the loop, so the indices being read
                    // do not shift.
                    _targetsToRemove.Add(possibleTarget);
                }
            }

            for (var i = 0; i < _targetsToRemove.Count; i++) {
                Targets.Remove(_targetsToRemove[i]);
            }

            _targetsToRemove.Clear();

            // Only refreshed when the lazy lookup has already found the controller.
            if (m_viewControllerInited)
                m_viewController.RefreshMultiAttackTargets(attackedTargets);

            // Target is left on the first valid target, or on the first one hit, so targeting
            // state stays consistent between attacks.
            if (attackFirstTarget != null)
                SetTargetAndSplashCoord(attackFirstTarget);
            else
                ResetTargetAndCoord();

            CheckAttacks();
        }
        else {
            base.Attack(time);
        }
    }

    internal override bool ShouldStayInAttackStateIfStillHasTarget() {
        // In multitarget mode the tower always stays in attack state.
        return IsMultitargetingEnabled() || base.ShouldStayInAttackStateIfStillHasTarget();
    }

}
