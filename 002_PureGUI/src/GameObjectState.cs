/*
 * Runs a per-object state machine for map objects. Each class derived from GameObjectState
 * supplies UpdateAction, which plans the object's next timed AIAction. The base class drives the
 * cycle: Enter applies buffs, plays sound, may clear external actions and calls SetAction.
 * SetAction clears NextAction, asks UpdateAction for a new one and enqueues it with AI only if the
 * state is still current. Update runs the action once its At time has passed, then plans again
 * unless the action switched state. States switch through _obj.SetState, directly or through a Msg
 * passed to Message.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Repeats a heal action while the target stays valid and reachable, and falls back to
/// ActivationState otherwise.
/// </summary>
public class HealingState : DefendHealingBaseState {
	public HealingState (MapObject obj) : base(obj) {
	}

	public override void UpdateAction () {
		UnitTargeted healer = _obj as UnitTargeted;
		// A destroyed healer gets no NextAction, so SetAction enqueues nothing and the cycle
		// stops.
		if (healer.IsDestroyed) {
			healer.NextAction = null;
			return;
		}
				
		if (healer.TargetIsOkAndReachable()) {
			if (healer.DamageEffectOnEnterAttack) {
				healer.InstantiateDamageEffectAnyway ();
			}
			// AttackSpeed is used both as the delay and as the period. Example: LastActionAt 1000
			// and AttackSpeed 500 give an action at 1500 with period 500.
			long healSpeed = healer.AttackSpeed;
			var position = healer.GetPositionWithOffset ();
			// With no target, rotateTo stays Vector3.one, yet useRotateTo is still passed as true
			// below.
			var rotateTo = UnityEngine.Vector3.one;
			if (healer.Target != null) {
				healer.UnitCheckMovementRotation ();
				rotateTo = healer.GetRotateTo ();
			}
			_obj.NextAction = new AIAction (_obj.LastActionAt + healSpeed, position, healer.Attack, healSpeed, rotateTo: rotateTo, useRotateTo: true);
			healer.CreateBullets ();
		} else {
			// ActivationState.Enter searches for a target again and decides whether to search,
			// move or stay.
			healer.SetState(new ActivationState(healer));
		}
	}
	
	public override string SoundPostfixOnEnter { get { return "repair"; } }

	public override bool FinishLastAction {
		get {
			return true;
		}
	}
}
/// <summary>
/// Plans an activation delay before attacking. Enter also decides whether the object can stay here,
/// must search or must move.
/// </summary>
public class ActivationState : GameObjectState {
	public ActivationState(MapObject obj) : base(obj) {
	}

	public override void Enter()
	{
		MapObjectType type = _obj.GetObjectType();
		// Military objects turn their turret over time; bombs are notified only when the cast to
		// BombBattleMapObject succeeds.
		if (type == MapObjectType.Military)
		{
			AttackerBattleMapObject attacker = _obj as AttackerBattleMapObject;
			attacker.RotateTurretForTime(attacker.GetRotateAt());
            attacker.OnEnterActivationState();
        } else if (type == MapObjectType.Bomb) {
			var attacker = _obj as BombBattleMapObject;
			if (attacker != null) {
				attacker.OnEnterActivationState ();
			}
		}
		if (_obj as Unit != null) {
			(_obj as Unit).UnitCheckMovementRotation ();
		}

        // Targeted units handle their own branch and return early, so base.Enter runs at most
        // once.
        if (_obj as UnitTargeted != null)
        {
            UnitTargeted ut = _obj as UnitTargeted;
            if (ut.TargetIsOkAndReachable())
            {
                //Change for all autoshooters
                ut.LastActionAt = Math.Max(ut.Target.LastActionAt, ut.LastActionAt);
                base.Enter();
            }
            else
            {
                // A second chance: search once and test the new target before falling through the
                // ladder below.
                ut.SearchForTarget();
                if (ut.TargetIsOkAndReachable())
                {
                    //Change for all autoshooters
                    ut.LastActionAt = Math.Max(ut.Target.LastActionAt, ut.LastActionAt);
                    base.Enter();
                }
                else
                {
                    // Fallback order: no target means search; a unit that can move in battle
                    // moves; an invalid target is reset and searched again; otherwise the object
                    // stays and activates.
                    if (!ut.HasTarget())
                    {
						_obj.SetState(new SearchingForTargetState(_obj));
                    }
                    else if (ut.CanMoveBattle())
                    {
                        _obj.SetState(new MovingState(_obj));
                    }
                    else if (!ut.IsTargetOk())
                    {
                        ut.ResetTargetAndCoord();
                        _obj.SetState(new SearchingForTargetState(_obj));
                    }
                    else
                    {
                        base.Enter();
                    }
                }
            }
            return;
        }

		base.Enter ();
	}

	/// <summary>
	/// Undoes the turret rotation and the activation hooks that Enter started for military objects.
	/// </summary>
	public override void Leave()
	{
		if (_obj.GetObjectType () == MapObjectType.Military) {
			AttackerBattleMapObject attacker = _obj as AttackerBattleMapObject;
			attacker.StopRotating ();
            attacker.OnLeaveActivationState();
        }

		base.Leave ();
	}

	/// <summary>
	/// Schedules Activate ActivationTime after LastActionAt. Objects that are not
	/// AttackerBattleMapObject get no action, because SetAction has already set NextAction to null.
	/// </summary>
	public override void UpdateAction() {
		AttackerBattleMapObject obj = _obj as AttackerBattleMapObject;
        if (obj!= null)
        {
            UnityEngine.Vector3 position;
            UnityEngine.Vector3 rotateTo = UnityEngine.Vector3.zero;
            Unit unit = obj as Unit;
            if (unit != null)
            {
                unit.UnitCheckMovementRotation();
                position = unit.GetPositionWithOffset();
                rotateTo = unit.GetRotateTo();
            }
            else
            {
                // Non-unit attackers use their grid position on the XZ plane, and rotateTo stays
                // zero.
                position = obj.Position.ToVector3_XZ();
            }            
            _obj.NextAction = new AIAction(obj.LastActionAt + obj.ActivationTime, position, obj.Activate, obj.ActivationTime, rotateTo: rotateTo, useRotateTo: true);

            // The ground effect is created here when GroundEffectOnActivation is set. AttackState
            // creates it per shot only when that flag is clear.
            if (obj.GroundEffectOnActivation)
            {
                obj.CreateGroundEffect();
            }
        }
	}

	public override string SoundPostfixOnEnter { get { return "activation"; } }
}


/// <summary>
/// Fires repeated attacks, bursts and delayed attacks at the current target, and switches state
/// when the target is lost.
/// </summary>
public class AttackState : GameObjectState {
	/// <summary>
	/// Cached in Enter and reused by UpdateAction and Leave.
	/// </summary>
	private MapObjectType _type; //to improve performance
	/// <summary>
	/// Set in Enter; the fallback branch compares a newly found target against it to decide whether
	/// to restart.
	/// </summary>
	private MapObject _previousTarget; //to improve performance
	/// <summary>
	/// Kept between plans because delay and burst-less steps may not refresh it, so the object
	/// keeps its last facing.
	/// </summary>
	private UnityEngine.Vector3 _lastRotateTo = UnityEngine.Vector3.zero;
	public AttackState(MapObject obj) : base(obj) {
	}

	public override bool FinishLastAction {
		get {
			return true;
		}
	}

	/// <summary>
	/// Calls DelayAttackEnd directly with the current LastActionAt, the same callback the delay
	/// branch schedules. It then resets the burst and per-state attack counters before base.Enter
	/// plans the first action.
	/// </summary>
	public override void Enter()
	{
		_type = _obj.GetObjectType ();
        AttackerBattleMapObject att = _obj as AttackerBattleMapObject;
        att.DelayAttackEnd (att.LastActionAt);
        att.OnEnterAttackState();

        att.ResetBurstAttacks();

		att.ResetAttacksInOneState ();

		if (_type == MapObjectType.Military) {
			att.StartRotatingToTarget();
		}
		_previousTarget = (_obj as AttackerBattleMapObject).Target;
		base.Enter();
	}


	/// <summary>
	/// Skips sound, repeatable effects and animation while a pending attack delay is being waited
	/// out.
	/// </summary>
	protected override void ApplyEffectsAndSound ()
	{
		var attacker = _obj as AttackerBattleMapObject;
		if (attacker.AttackDelay > 0 && attacker.DelayAttack) {
			return;
		}
		base.ApplyEffectsAndSound ();

	}
	public override void UpdateAction() {
		var attacker = _obj as AttackerBattleMapObject;

		if (attacker.IsDestroyed) {
			attacker.NextAction = null;
			return;
		}

		// While a delay is pending, the next action is DelayAttackEnd after AttackDelay ms, and
		// its period is the delay itself.
		if (attacker.AttackDelay > 0 && attacker.DelayAttack) {
			PlanNextAttackOrDelay (attacker, attacker.AttackDelay, attacker.DelayAttackEnd, attacker.AttackDelay);
			return;
		}

		// Burst counters are cleared whenever no burst is in progress, so each new attack starts a
		// fresh burst.
		if (!attacker.BurstActive) {
			attacker.ResetBurstAttacks ();
		}

		// Military objects and squads check their target on every cycle, before any attack is
		// planned.
		if ((_type == MapObjectType.Military) || _obj as SquadBattleMapObject != null)
        {
			if (!attacker.CheckTarget ())
            {
				attacker.SearchForTarget();
				if (attacker.Target != null)
                {
					
					// UpdateAction calls itself to plan an attack on the new target without
					// leaving the state. The return that follows prevents a second plan.
					if (attacker.ShouldStayInAttackStateIfStillHasTarget()) {
						attacker.ResetBurstAttacks ();
						attacker.StartRotatingToTarget();
						UpdateAction ();
						return;
					} 
					_obj.SetState(new ActivationState(_obj));
                }
                else
                {
					_obj.SetState(new SearchingForTargetState(_obj));
                }
				return;
			}
        }

		// Attack when the target exists and is still targetable, or the attacker is a bomb, or a
		// burst is running. Perks attack even without a target.
		if ((attacker.Target != null && (attacker.Target.CanBeTarget() || _type == MapObjectType.Bomb || attacker.BurstActive)) || _type == MapObjectType.Perk)
		{
			if (attacker.BurstActive) {
				// Burst shots are spaced by BurstSpeed and do not create bullets or ground effects
				// here.
				PlanNextAttackOrDelay (attacker, attacker.BurstSpeed, attacker.Attack, attacker.BurstSpeed, updateRotateTo: true);
				return;
			}
			
			attacker.SetTargetAndSplashCoord (attacker.Target);
			if (attacker.DamageEffectOnEnterAttack) {
				attacker.InstantiateDamageEffectAnyway ();
			}
			// Example: AttackSpeed 800, AttackDelay 200, BurstCount 3, BurstSpeed 100 give a
			// period of 1300, while the attack itself fires 800 after LastActionAt.
			long sumOfPeriods = attacker.AttackSpeed + attacker.AttackDelay;
            if (attacker.BurstCount > 0)
            {
				sumOfPeriods += attacker.BurstCount * attacker.BurstSpeed;
            }
			PlanNextAttackOrDelay (attacker, attacker.AttackSpeed, attacker.Attack, sumOfPeriods, updateRotateTo: true);
			attacker.CreateBullets ();	
			if (!attacker.GroundEffectOnActivation) {		
				attacker.CreateGroundEffect ();
			}
			return;
		} else {
			// No valid target. Units first try to engage defenders; otherwise paths are refreshed
			// and a new target is searched for.
			var unit = _obj as Unit;
			if (unit != null && unit.CheckDefendersAndAttackIfPossible ()) {
				return;
			}
			CheckPaths();
			attacker.SearchForTarget();

			// A different target restarts the attack cycle: directly in AttackState if the unit
			// has no activation time, otherwise through ActivationState. Non-units that find no
			// new target leave NextAction null.
			if (attacker.Target != null && attacker.Target != _previousTarget)
            {               
				if(unit != null && unit.ActivationTime == 0){
					_obj.SetState (new AttackState (_obj));
                }
				else {
					_obj.SetState (new ActivationState (_obj));
                }
			}
            else if(unit != null)
            {
				unit.LeaveAttackState();
			}
        }
    }

	/// <summary>
	/// Builds the next action from LastActionAt plus actionlength. Units use their offset position
	/// and refresh _lastRotateTo only when asked; other attackers use their XZ grid position.
	/// </summary>
	private void PlanNextAttackOrDelay(AttackerBattleMapObject attacker, long actionlength, CallbackL action, long actionPeriod, bool updateRotateTo = false){
		var unit = attacker as Unit;
		UnityEngine.Vector3 position;
		if (unit != null) {
			unit.UnitCheckMovementRotation ();
			position = unit.GetPositionWithOffset ();
			if (updateRotateTo) {
				_lastRotateTo = unit.GetRotateTo ();
			}
		} else {
            position = attacker.Position.ToVector3_XZ();
		}			
		_obj.NextAction = new AIAction (_obj.LastActionAt + actionlength, position, action, actionPeriod, rotateTo: _lastRotateTo, useRotateTo: true);
	}

	/// <summary>
	/// Mirrors Enter: it calls DelayAttackEnd again, clears the per-state counters, stops turret
	/// rotation for military objects and adds the stacking offset for units.
	/// </summary>
	public override void Leave()
	{
		AttackerBattleMapObject attacker = _obj as AttackerBattleMapObject;
		attacker.DelayAttackEnd (attacker.LastActionAt);
        attacker.OnLeaveAttackState();
		attacker.ResetAttacksInOneState ();
		if (_type == MapObjectType.Military) {	
			attacker.StopRotating();		
		}    
		if (_type == MapObjectType.Unit) {
			(_obj as Unit).AddStackingOffsetToPosition ();
		}

		base.Leave();
	}

	public override string SoundPostfixOnEnter { get { return "shot"; } }
}

/// <summary>
/// Attacks like AttackState but for targeted units without bursts. When the target is no longer
/// valid and reachable, it leaves through LeaveAttackState.
/// </summary>
public class DefendState : DefendHealingBaseState {
	private UnityEngine.Vector3 _lastRotateTo = UnityEngine.Vector3.zero;
	public DefendState (MapObject obj) : base(obj) {
	}

	public override bool FinishLastAction {
		get {
			return true;
		}
	}

	/// <summary>
	/// Suppresses sound, effects and animation while an attack delay is pending, as in AttackState.
	/// </summary>
	protected override void ApplyEffectsAndSound ()
	{
		var defender = _obj as AttackerBattleMapObject;
		if (defender.AttackDelay > 0 && defender.DelayAttack) {
			return;
		}
		base.ApplyEffectsAndSound ();
	}

	public override void Enter()
	{
		AttackerBattleMapObject defender = _obj as AttackerBattleMapObject;
        defender.DelayAttackEnd(defender.LastActionAt);
		base.Enter();
	}

	public override void UpdateAction() {
		UnitTargeted defender = _obj as UnitTargeted;
		if (defender.IsDestroyed) {
			defender.NextAction = null;
			return;
		}
		
		// A pending delay schedules DelayAttackEnd AttackDelay ms after LastActionAt instead of an
		// attack.
		if (defender.AttackDelay > 0 && defender.DelayAttack) {
			PlanNextAttackOrDelay (defender, defender.AttackDelay, defender.DelayAttackEnd, defender.AttackDelay);
			return;
		}
		 		
		if (defender.TargetIsOkAndReachable())
        {
       		if (defender.DamageEffectOnEnterAttack)
            {
				defender.InstantiateDamageEffectAnyway ();
       		}
			// Example: AttackSpeed 600 and AttackDelay 150 give a period of 750, with the attack
			// due 600 after LastActionAt.
			long sumOfPeriods = defender.AttackSpeed + defender.AttackDelay;
			PlanNextAttackOrDelay (defender, defender.AttackSpeed, defender.Attack, sumOfPeriods, updateRotateTo:true);
			defender.CreateBullets();
		}
		else
		{
			defender.LeaveAttackState();
		}
	}

	/// <summary>
	/// Rotation is checked only while a target exists; _lastRotateTo is refreshed only for real
	/// attacks, so delay steps keep the previous facing.
	/// </summary>
	private void PlanNextAttackOrDelay(UnitTargeted defender, long actionlength, CallbackL action, long actionPeriod, bool updateRotateTo = false){
		UnityEngine.Vector3 position = defender.GetPositionWithOffset ();

		if (defender.Target != null) {
			defender.UnitCheckMovementRotation ();
			if (updateRotateTo) {
				_lastRotateTo = defender.GetRotateTo ();
			}
		}		
		_obj.NextAction = new AIAction (_obj.LastActionAt + actionlength, position, action, actionPeriod, rotateTo: _lastRotateTo, useRotateTo: true);
	}

	/// <summary>
	/// Ends any attack delay at LastActionAt and adds the unit's stacking offset before the base
	/// cleanup.
	/// </summary>
	public override void Leave()
	{
        AttackerBattleMapObject att = _obj as AttackerBattleMapObject;
        att.DelayAttackEnd (att.LastActionAt);
		(_obj as Unit).AddStackingOffsetToPosition ();
		base.Leave();
	}

	public override string SoundPostfixOnEnter { get { return "shot"; } }
}


/// <summary>
/// Shared entry for defend and heal states. UpdateAction is empty here, so subclasses must plan
/// actions.
/// </summary>
public class DefendHealingBaseState: GameObjectState {
	public DefendHealingBaseState (MapObject obj) : base(obj) {
	}
	
	public override bool FinishLastAction {
		get {
			return true;
		}
	}

	/// <summary>
	/// Targeted objects get ResetNextPoint, and the damage effect is shown on entry if configured,
	/// before base.Enter plans the first action.
	/// </summary>
	public override void Enter()
	{
		var defender = (_obj as AttackerBattleMapObject);
		if (_obj is UnitTargeted) {
			(_obj as UnitTargeted).ResetNextPoint();
		}
		if (defender.DamageEffectOnEnterAttack) {
			defender.InstantiateDamageEffectAnyway ();
		}

		base.Enter();
	}
	
	public override void UpdateAction() {
	}
}
/// <summary>
/// Waits for a hero's cast to finish, then calls SetStateAfterCasting.
/// </summary>
public class AttackerHeroCastingState : GameObjectState {
	public AttackerHeroCastingState (MapObject obj) : base(obj) {
	}
	public override void UpdateAction() {
		Hero hero = _obj as Hero;
		if (hero != null) {
			// The cast time is the period of the action that was last dequeued. Example: a period
			// of 1500 with LastActionAt 4000 schedules the callback at 5500.
			long casteTime = _obj.LastDequeuedAction.Period;
			_obj.NextAction = new AIAction(hero.LastActionAt + casteTime, hero.GetPositionWithOffset(), hero.SetStateAfterCasting, casteTime);
		} else {
			_obj.NextAction = null;
		}
	}
}
/// <summary>
/// Idle working state for drones. Enter only turns the model, and the empty Update and UpdateAction
/// never plan or run actions.
/// </summary>
public class DroneIsInWorkingState : GameObjectState {
	public DroneIsInWorkingState (MapObject obj) : base(obj) {
	}

	public override void Enter()
	{
		Drone drone = _obj as Drone; 
		if (drone != null && drone.WorkingWithObject != null) {
			// The look-at point is the object's fixed position raised by the map height at that
			// object's grid position.
			UnityEngine.Vector3 workingwith = drone.WorkingWithObject.GetFixedPosition () + new UnityEngine.Vector3(0, MapView.GetPositionHeight(drone.WorkingWithObject.Position), 0);
			drone.RotateModel (workingwith);
		}

		base.Enter();
	}

	public override void UpdateAction() {
	}
	public override void Update() {
	}
}
/// <summary>
/// Moves a unit to a rally point at double speed, step by step, and picks the next state by app
/// mode when it can no longer move.
/// </summary>
public class HurryUpState : GameObjectState {
	private Int2 _rallyPoint;
	public HurryUpState(MapObject obj, Int2 rallyPoint): base(obj) {
		_rallyPoint = rallyPoint;
	}

	public override void Enter()
	{
		Unit unit = _obj as Unit; 
		unit.SetMoveSpeed(unit.MoveSpeed * 2);
		// An uninitialised rally point skips movement, and the unit goes straight to
		// BuilderSceneStoppedState.
		if (!_rallyPoint.Inited) {
			unit.SetState(new BuilderSceneStoppedState(unit));
			return;
		}
		unit.BuildPath(_rallyPoint);
		base.Enter();
	}

	/// <summary>
	/// Restores the normal move speed after the base cleanup.
	/// </summary>
	public override void Leave()
	{
		base.Leave ();
		Unit unit = _obj as Unit;
		unit.ResetMoveSpeed();
	}

	public override void UpdateAction() {
		Unit unit = _obj as Unit;
		if (unit != null && unit.CanMove ()) {
			unit.UnitCheckMovementRotation ();
			unit.UpdatePositionOffset (false);
			unit.OnLeavingPosition (unit.Position);
			unit.OnMovingToPosition (unit.NextPoint);
			long period = unit.GetMovePeriod ();
			// Each step is timed from Now() rather than LastActionAt, so a step always lasts one
			// full move period from planning.
			_obj.NextAction = new AIAction (Now () + period, unit.GetNextPositionWithOffset (), unit.MoveToNextPointBuilder, period);
		} else if (MonoSingleton<App>.get.BuilderOrVisit()) {
			Drone drone = _obj as Drone;
			if (drone != null && drone.Bot) {
				unit.SetState(new BuilderSceneStoppedState(unit));
			} else {
				unit.SetState(new DroneIsInWorkingState(unit));
			}
		} else if (MonoSingleton<App>.get.BattleOrReplay()) {
			unit.SetState(new DeadState(unit));
		} else {
			unit.SetState(new FreezeState(unit));
		}
	}
}
/// <summary>
/// Plays a random number of forced animations in place, then lets the unit roam again.
/// </summary>
public class BuilderSceneStoppedState : GameObjectState {
	private const int MIN_ANIMATIONS = 3;
	private const int MAX_ANIMATIONS = 7;
	
	private int _actionsPlanned = 0;
	private bool _atLeastOneActionPlanned = false;
	private int _actionsToPlan = 1;

	public BuilderSceneStoppedState (MapObject obj) : base(obj) {
	}


	/// <summary>
	/// Copied into ObjTimePair.DoNotCallInBattle by SetAction.
	/// </summary>
	protected override bool DoNotCallInBattle()
	{
		return true;
	}

	public override void UpdateAction() {
		Unit unit = _obj as Unit;
		if (unit != null) {
			// Plans until the chosen count is reached. Once it is reached, NextAction stays null
			// and nothing more is scheduled.
			if (!_atLeastOneActionPlanned || _actionsPlanned < _actionsToPlan) {
				if (unit.Position.Inited) {
					if (!_atLeastOneActionPlanned) {
						// The int overload of Random.Range excludes the maximum, so the count is 3
						// to 6.
						_actionsToPlan = UnityEngine.Random.Range(MIN_ANIMATIONS, MAX_ANIMATIONS);						
						_atLeastOneActionPlanned = true;
					}
					_actionsPlanned++;
					int forcedAnimDuration = unit.SetForcedAnimation (unit.GetBuilderStoppedStateForcedAnimation());
					UnityEngine.Vector3 rotateTo = UnityEngine.Vector3.zero;
					bool useRotateTo = false;
					Drone drone = _obj as Drone; 
					if (drone != null && drone.WorkingWithObject != null) {
						rotateTo = drone.WorkingWithObject.Position.ToVector3_XZ();
						useRotateTo = true;
                        drone.UnitCheckMovementRotation();
						// A bot drone with consuming objects stops after this animation and uses
						// half its duration. Example: 1200 becomes 600.
						if (drone.Bot && drone.HasConsumingObjects()) {
							_actionsToPlan = 1;
							forcedAnimDuration = forcedAnimDuration / 2;
						}
					}
					// Example: with _actionsToPlan 4, plans 1 to 3 run ForcedAnimationAction and
					// plan 4 runs ReadyToRoam.
					if (_actionsPlanned >= _actionsToPlan) {
						_obj.NextAction = new AIAction (Now () + forcedAnimDuration, unit.GetPositionWithOffset (), unit.ReadyToRoam, forcedAnimDuration, true, true, useRotateTo, rotateTo);
					}					
					else {
						_obj.NextAction = new AIAction (Now () + forcedAnimDuration, unit.GetPositionWithOffset (), unit.ForcedAnimationAction, forcedAnimDuration, true, true, useRotateTo, rotateTo);
					}

					return;
				}
			}
		}		
		_obj.NextAction = null;
	}
}
/// <summary>
/// Waiting state with no planned actions.
/// </summary>
public class DefenderHeroWaitingState : GameObjectState {
	public DefenderHeroWaitingState (MapObject obj) : base(obj) {
	}
	public override void UpdateAction() {
	}
}
/// <summary>
/// Halts the object: external actions are cleared on Enter, the state can be force-interrupted, and
/// the empty Update never runs a pending action.
/// </summary>
public class FreezeState : GameObjectState {
	public FreezeState (MapObject obj) : base(obj) {
	}

	public override bool ClearExternalActions ()
	{
		return true;
    }

    public override bool CanForceInterrupt ()
    {
        return true;
    }
    public override void Update() {
	}
	public override void UpdateAction() {
	}
}
/// <summary>
/// Pushes a unit along a precomputed list of timed coordinates, one action per coordinate, then
/// hands control back through SetStateAfterDeployed.
/// </summary>
public class DisruptedState : GameObjectState {
	private UnityEngine.Vector3 _attackerPosition;
	/// <summary>
	/// Becomes true only when the last coordinate has been taken, so the final move is the only
	/// interruptible point.
	/// </summary>
	private bool _canBeInterrupted = false;
	List<AtCoordPair> _coords = new List<AtCoordPair>();
	bool _canMove = true;
	UnityEngine.Vector3 _rotateTo = UnityEngine.Vector3.zero;

	public DisruptedState (MapObject obj, List<AtCoordPair> coords, UnityEngine.Vector3 attackerPosition, bool canMove, UnityEngine.Vector3 rotateTo) : base(obj) {
		_coords = coords;
        _attackerPosition = attackerPosition;
        _canMove = canMove;
        _rotateTo = rotateTo;
	}

	public override bool CanBeInterrupted ()
	{
		return _canBeInterrupted;
    }
	
	/// <summary>
	/// Empty, so the displacement steps play no sound, effects or animation.
	/// </summary>
	protected override void ApplyEffectsAndSound ()
	{
	}
	
	public override bool ClearExternalActions ()
	{
		return true;
	}

	protected override void CheckPathOnEnterIfNeeded() {
		CheckPaths ();
	}

	public override void UpdateAction() {
		Unit u = _obj as Unit;
		if (u == null) {
			return;
		}
		// With no coordinates left, the path is rebuilt before the unit returns to its post-deploy
		// state.
		if (_coords.Count == 0) {
			u.UpdatePath();
			CheckPaths ();
			u.SetStateAfterDeployed ();
		} else {
			PlanMoveAction();
		}
	}

	private void PlanMoveAction () {
		AtCoordPair nextCoord = _coords [0];
		_coords.RemoveAt (0);
		
		_canBeInterrupted = _coords.Count == 0;
		Unit u = _obj as Unit;
		u.UnitCheckMovementRotation();
		u.UpdatePositionOffset(false);
		// Defenders update the positions they leave and enter.
		if (u.IsDefender()) {
			u.OnLeavingPosition(u.Position);
			u.OnMovingToPosition(nextCoord.Coord);
		}		
		u.ExternalNextPoint = nextCoord.Coord;
		var positionWithOffset = u.GetNextPositionWithOffsetGeneral (nextCoord.Coord);
		// Faces away from the attacker. Example: attacker at (0,0,0) and next point (3,0,4) give
		// the direction (0.6,0,0.8) and a look-at point of (3.6,0,4.8).
		var rotateTo = positionWithOffset - _attackerPosition;
		rotateTo.Normalize ();
		
		rotateTo = positionWithOffset + rotateTo;
		// The rotation is applied only when the next point equals the current position. A unit
		// that cannot move always uses the rotation given to the constructor.
		bool areRotationsEqual = positionWithOffset == u.GetPositionWithOffset();
		if (!_canMove) {
			rotateTo = _rotateTo;
			areRotationsEqual = true;
		}
		_obj.NextAction = new AIAction (nextCoord.At, positionWithOffset, u.MoveToNextExternalPoint, nextCoord.Period, rotateTo: rotateTo, useRotateTo: areRotationsEqual);
	}

	public override void Leave() {
		if (_obj is UnitTargeted) {
			(_obj as UnitTargeted).ResetNextPoint ();
		}
		base.Leave ();
	}

	internal bool CanMove ()
	{
		return _canMove;
	}
}
/// <summary>
/// Waits once for a fixed deploy time, then calls Deploy at the deploy position.
/// </summary>
public class DeployWaitingState : GameObjectState {
	private long _deployTime;
	private Int2 _deployPosition;
	private bool _deployScheduled;

	public DeployWaitingState (MapObject obj, long deployTime, Int2 deployPosition) : base(obj) {
		_deployTime = deployTime;
		_deployPosition = deployPosition;
	}

	public override void UpdateAction() {
		var u = _obj as Unit;
		// _deployScheduled makes this a one-shot: later calls, or an already deployed unit, get no
		// action.
		if (u != null && !u.IsDeployed && !_deployScheduled) {
			_deployScheduled = true;
			u.Position = _deployPosition;
			u.SetDeployIndex(_deployPosition);
			
			// At is the absolute _deployTime, not an offset from LastActionAt.
			_obj.NextAction = new AIAction (_deployTime, u.UpdateDestinationWithPointHeight(_deployPosition.ToVector3_XZ(), _deployPosition), u.Deploy);
		} else {
			_obj.NextAction = null;
		}
	}
}
/// <summary>
/// Idle state: neither Update nor UpdateAction does anything.
/// </summary>
public class FullState : GameObjectState {
	public FullState (MapObject obj) : base(obj) {
	}
	public override void Update() {
	}
	public override void UpdateAction() {
	}
}
/// <summary>
/// Freezes an attacker and can schedule its reactivation at a given time.
/// </summary>
public class DeactivatedState : GameObjectState {
	private long _at, _period;
	private GameObjectState _previousState;
	/// <summary>
	/// long.MinValue for at means no reactivation is scheduled. The state captured is the one
	/// current when this object is built, before any switch.
	/// </summary>
	public DeactivatedState (MapObject obj, long at = long.MinValue, long period = long.MinValue) : base(obj) {
		_at = at; 
		_period = period;
		_previousState = _obj.ObjState;
	}

	public override void Enter ()
	{
		base.Enter ();
		// Rewinds the first attack animation when one exists; otherwise it passes an empty name.
		_obj.RewindAnimationOnKeyByName(false, (_obj.AttackAnimationsList != null && _obj.AttackAnimationsList.Length > 0) ? _obj.AttackAnimationsList[0] : string.Empty); 
		
		_obj.RegisterFreeze (true);
	}

	public override void Leave ()
	{
		base.Leave ();
		
		_obj.UnregisterFreeze (true);
	}

	public override void UpdateAction() {
		if (_at == long.MinValue) {
			return;
		}
		var attacker = _obj as AttackerBattleMapObject;
		if (attacker != null)
		{
			// A SentryCannon that was in TriggeredState resumes with Trigger; other attackers
			// resume with Activate.
			if (attacker is SentryCannon && _previousState is TriggeredState)
			{
				_obj.NextAction = new AIAction (_at, attacker.Position.ToVector3_XZ (), attacker.Trigger, _period);
            }
			else
			{
				_obj.NextAction = new AIAction (_at, attacker.Position.ToVector3_XZ (), attacker.Activate, _period);
            }
        }
	}
}
/// <summary>
/// Idle state identified by STATE_ID.
/// </summary>
public class CapturedResourceAsteroidState : GameObjectState {
    public const int STATE_ID = 8;

	public CapturedResourceAsteroidState (MapObject obj) : base(obj) {
	}
	public override void UpdateAction() {
	}
}
/// <summary>
/// Broken buildings play the building start and complete sounds from the "buildings" group, unless
/// the object asks to skip them.
/// </summary>
public class BrokenState : GameObjectState {
	public BrokenState (MapObject obj) : base(obj) {
	}

	protected override string GetSoundNameOnEnter ()
	{
		return string.Format ("{0}.{1}", "buildings", SoundPostfixOnEnter);
	}

    protected override string GetSoundNameOnLeave ()
    {
		return string.Format ("{0}.{1}", "buildings", SoundPostfixOnLeave);
    }

    public override void Update() {
	}
	public override void UpdateAction() {
	}
	public override string SoundPostfixOnEnter { get {
            // An empty postfix makes PlaySoundOnEnter skip the sound.
            if (_obj.IgnoreBrokenStateSoundOnEnter()) {
                return string.Empty;
            }
            else {
                return "building_start";
            }
	} }
	public override string SoundPostfixOnLeave { get {
            if (_obj.IgnoreBrokenStateSoundOnLeave()) {
                return string.Empty;
            }
            else {
                return "building_complete";
            }
        } }
}
/// <summary>
/// Building in progress: no updates. Sounds use fixed names in the "buildings" group, and the
/// postfixes stay non-empty so the base checks let them play.
/// </summary>
public class BuildingProcessState : GameObjectState {
	public BuildingProcessState (MapObject obj) : base(obj) {
	}
	public override void Update() {
	}
	public override void UpdateAction() {
	}

	protected override string GetSoundNameOnEnter ()
	{
		return string.Format ("{0}.{1}", "buildings", "building_start");
	}
	
	protected override string GetSoundNameOnLeave ()
	{
		return string.Format ("{0}.{1}", "buildings", "building_complete");
	}

    public override string SoundPostfixOnEnter
    {
        get { return "building_start"; }
    }

    public override string SoundPostfixOnLeave
    {
        get
        {
            return "building_complete";
        }
    }

}
/// <summary>
/// Cancelled building: neither Update nor UpdateAction does anything.
/// </summary>
public class BuildingCancelState : GameObjectState {
	public BuildingCancelState (MapObject obj) : base(obj) {
	}
	public override void Update() {
	}
	public override void UpdateAction() {
	}
}
/// <summary>
/// Flies a bullet object through timed coordinates, running BulletAttack at each one and
/// BulletNoMoves once the list is empty.
/// </summary>
public class BulletState: GameObjectState {
	List<AtCoordPair> _coords = new List<AtCoordPair>();
	bool _useRotateTo = false;
	UnityEngine.Vector3 _rotateTo = UnityEngine.Vector3.zero;
	public BulletState(MapObject obj, List<AtCoordPair> coords, bool useRotateTo, UnityEngine.Vector3 rotateTo): base(obj) {
		_coords = coords;
		_useRotateTo = useRotateTo;
		_rotateTo = rotateTo;
	}

	/// <summary>
	/// Cannot be interrupted normally, only forced.
	/// </summary>
	public override bool CanBeInterrupted ()
	{
		return false;
    }

    public override bool CanForceInterrupt()
    {
        return true;
    }

    protected override void ApplyEffectsAndSound ()
	{
	}

	public override bool ClearExternalActions ()
	{
		return true;
	}

	public override void UpdateAction() {
		if (_coords.Count == 0) {
			_obj.BulletNoMoves (_obj.LastActionAt);
		} else {
			PlanMoveAction();
		}
	}
	private void PlanMoveAction () {
		AtCoordPair nextCoord = _coords [0];
		_coords.RemoveAt (0);
		UnityEngine.Vector3 offset = UnityEngine.Vector3.zero;
		// Units add their position offset to each grid coordinate.
		if (_obj is Unit) {
			offset = (_obj as Unit).PositionOffset;
		}

		_obj.NextAction = new AIAction (nextCoord.At, nextCoord.Coord.ToVector3_XZ()+offset, _obj.BulletAttack, nextCoord.Period, rotateTo: _rotateTo, useRotateTo: _useRotateTo);
	}
}
/// <summary>
/// Stops AI scheduling and may replay the interrupted last action once before the object goes
/// silent.
/// </summary>
public class DeadState : GameObjectState {
	public DeadState (MapObject obj) : base(obj) {
	}

	protected override void ApplyEffectsAndSound ()
	{
	}

	public override bool ClearExternalActions ()
	{
		return true;
	}

    public override bool CanForceInterrupt ()
    {
        return true;
    }

    public override bool CanBeInterrupted ()
    {
        return false;
    }

	/// <summary>
	/// Set before base.Enter, so SetAction plans an action but does not enqueue it with AI.
	/// </summary>
	public override void Enter ()
	{
		_obj.IgnoreAIInStateMachine = true;
		base.Enter ();		
	}

	public override void Update ()
	{
		base.Update ();
		// Once nothing is pending, FinishLastAction is turned off, so UpdateAction stops
		// replaying.
		if (_obj.NextAction == null) {
			_obj.FinishLastAction = false;
		}
	}

	public override void UpdateAction() {
		AttackerBattleMapObject attacker = _obj as AttackerBattleMapObject;
		// Copies the last action with its original At, marks it with true, and clears LastAction
		// so it can be copied only once.
		if (attacker != null && attacker.FinishLastAction && attacker.LastAction != null) {
			AIAction oldAction = attacker.LastAction;
			attacker.NextAction = new AIAction (oldAction.At, oldAction.Destination, oldAction.Action, oldAction.Period, true, oldAction.CheckAnimations, oldAction.UseRotateTo, oldAction.RotateTo);
			attacker.LastAction = null;
		}
	}

	protected override string GetSoundNameOnEnter ()
	{
		// Objects other than units and walls use the "buildings.explosion" sound; the rest use
		// ClassId plus "death".
		if (_obj.GetObjectType () != MapObjectType.Unit && _obj.GetObjectType () != MapObjectType.Wall) {
			return string.Format ("{0}.{1}", "buildings", "explosion");
		} else {
			return base.GetSoundNameOnEnter ();
		}
	}

	public override string SoundPostfixOnEnter { get { return "death"; } }
}
/// <summary>
/// Base of all object states. It keeps the planning and execution cycle that is shared with AI
/// through the object's ObjTimePair.
/// </summary>
public abstract class GameObjectState {
	public GameObjectState (MapObject obj) {
		_obj = obj;
	}

	protected MapObject _obj;
	protected DarkTonic.MasterAudio.PlaySoundResult PlayingSound;

	public abstract void UpdateAction();

	public virtual bool FinishLastAction {
		get {
			return false;
		}
	}
	protected virtual bool DoNotCallInBattle() {
		return false;
	}
	public virtual bool CanBeInterrupted () {
		return true;
	}
    public virtual bool CanForceInterrupt()
    {
        return false;
    }

    public virtual string SoundPostfixOnEnter { get { return string.Empty; } }
	public virtual string SoundPostfixOnLeave { get { return string.Empty; } }

	/// <summary>
	/// Sound names are "ClassId.postfix".
	/// </summary>
	protected virtual string GetSoundNameOnEnter () {
		return string.Format ("{0}.{1}", _obj.ClassId, SoundPostfixOnEnter);
	}

	protected virtual string GetSoundNameOnLeave () {
		return string.Format ("{0}.{1}", _obj.ClassId, SoundPostfixOnLeave);
	}

	/// <summary>
	/// Repeats the enter sound after each executed action, but only when the object has a
	/// GameObject.
	/// </summary>
	public virtual void PlaySoundOnUpdate(){
		if (_obj.GameObject != null) 
			PlaySound (GetSoundNameOnEnter ());
	}

	/// <summary>
	/// Without a GameObject, the enter sound plays in 2D instead of at the object.
	/// </summary>
	protected virtual void PlaySoundOnEnter () {
		if (!String.IsNullOrEmpty (SoundPostfixOnEnter)) {
			if (_obj.GameObject != null) {
				PlaySound (GetSoundNameOnEnter ());
			} else {
				MapView.PlaySound2D(GetSoundNameOnEnter ());
			}
		}
    }

	protected virtual void PlaySoundOnLeave () {
		if (!String.IsNullOrEmpty (SoundPostfixOnLeave) && _obj.GameObject != null) { 
			PlaySound (GetSoundNameOnLeave ());
		}
	}

	/// <summary>
	/// Plays only when MasterAudioConstants reports the sound as enabled and existing.
	/// </summary>
	protected virtual void PlaySound(string name) {
		if (MasterAudioConstants.SoundEnabledAndExists(name))
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget (name, _obj.GameObject.transform);
	}

	public virtual bool ClearExternalActions () {
		return false;
	}

	/// <summary>
	/// Order matters: buffs are applied at LastActionAt before anything is planned, and paths are
	/// checked before SetAction calls UpdateAction.
	/// </summary>
	public virtual void Enter() {
		_obj.CheckAndAndApplyBuffsAndDebuffs (_obj.LastActionAt);
		PlaySoundOnEnter ();		
		if (ClearExternalActions ()) 
			_obj.ClearQueueExternalActions ();
		CheckPathOnEnterIfNeeded ();
        SetAction();
		_obj.StartAnimationAndStateBasedEffects ();
	}

	protected virtual void CheckPathOnEnterIfNeeded() {
        
    }

	/// <summary>
	/// ResetAction runs last so that LastActionAt takes the At of the cancelled action.
	/// </summary>
	public virtual void Leave() {
		PlaySoundOnLeave ();
        _obj.StopAnimationAndStateBasedEffects ();
		ResetAction ();
	}

	public static long Now () {
		// Battle and replay use server time; other modes use Unity time in ms. Example: Time.time
		// 12.3456 gives 12345.
		return MonoSingleton<App>.get.BattleOrReplay() ? MonoSingleton<SyncQueue>.get.serverTime : (long)(UnityEngine.Time.time * 1000);
	}

    public virtual void Update()
    {
        // States that ended with no action get a new plan on each frame.
        if (_obj.NextAction == null)
        {
            CheckPaths();
            SetAction();
        }

		if (_obj.NextAction != null && _obj.NextAction.At <= Now ()) {			
			// LastActionAt takes the scheduled At, not the current time, so later plans chain from
			// exact times without drift.
			_obj.LastActionAt = _obj.NextAction.At;
			_obj.CheckAndAndApplyBuffsAndDebuffs (_obj.NextAction.At);
			_obj.NextAction.Action (_obj.NextAction.At);
			_obj.CheckAndExecuteQueuedExternalAction ();
			CheckPaths();
			// If the action or an external action switched state, the new state has already
			// planned its own action, so this state must not plan again.
			if (_obj.ObjState == this) {
				SetAction ();
				if (_obj.ObjState == this) {
					ApplyEffectsAndSound ();
				}
			}
		} else if (_obj.NextAction == null) {
			CheckPaths();
		}
	}
   
    protected virtual void ApplyEffectsAndSound() {
		PlaySoundOnUpdate ();
		_obj.ApplyAllRepeatableEffects ();
		_obj.PlayAnimationForCurrentState ();
	}

    /// <summary>
    /// Only in battle or replay, and only for deployed units that are not UnitTargeted. It rebuilds
    /// the path and fetches a new one when NeedNewPath is set.
    /// </summary>
    protected void CheckPaths()
    {
        if (_obj.GetObjectType() == MapObjectType.Unit && MonoSingleton<App>.get.BattleOrReplay())
        {
            var unit = _obj as Unit;
            if (unit != null && !(_obj is UnitTargeted) && unit.IsDeployed)
            {
                unit.BuildPath();
                if (unit.NeedNewPath)
                {
                    unit.GetNewPath();
                }
            }
        }
    }
    /// <summary>
    /// The shared ObjTimePair is updated and enqueued only if UpdateAction left an action and did
    /// not switch state; otherwise AI would schedule a stale state.
    /// </summary>
    private void SetAction()
    {
        _obj.NextAction = null;
        UpdateAction();
        if (_obj.NextAction != null && _obj.ObjState == this)
        {
            _obj.ObjTimePair.At = _obj.NextAction.At;
            _obj.ObjTimePair.Id = _obj.GetAISortId();
            _obj.ObjTimePair.DoNotCallInBattle = DoNotCallInBattle();
			if (!_obj.IgnoreAIInStateMachine)
				AI.GetInstance().EnqueueAction(_obj.ObjTimePair);
        }
    }
    /// <summary>
    /// Records the At of the pending action as LastActionAt before dropping it, so the next state's
    /// plans start from that time.
    /// </summary>
    private void ResetAction()
    {
        if (_obj.NextAction != null)
        {
            _obj.LastActionAt = _obj.NextAction.At;
            _obj.NextAction = null;
        }
    }

	/// <summary>
	/// Switches the object to the state carried by the message.
	/// </summary>
	public virtual void Message(Msg msg) {
		_obj.SetState(msg.NewState);
	}
}
/// <summary>
/// Carries the state that Message switches to.
/// </summary>
public class Msg {

	public Msg() {}

	public GameObjectState NewState { get; set;}
}
