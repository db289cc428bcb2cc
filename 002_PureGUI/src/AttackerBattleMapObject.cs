using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// This is a base class for every unit or building that is able to attack or deal damage.
/// </summary>
public class AttackerBattleMapObject : BattleMapObject
{

	/// <summary>
	/// Percentage of damage kept per ring of distance from the splash centre in FillSplashCoords.
	/// Attack passes it explicitly, and it is also that method's default argument. With 75, a
	/// ring-1 cell keeps 75% and a ring-2 cell keeps 75*75/(100*100) = 56.25%, truncated after
	/// multiplying by the damage.
	/// </summary>
	protected const int DAMAGE_REDUCTION_COEFF = 75;
	protected const int ID_ADD_FOR_MILITARY_BUILDINGS = 10000;

	/// <summary>
	/// Every attacker reports itself as active in battle, whatever its current state.
	/// </summary>
	public override bool ActiveInBattle()
	{
		return true;
	}

	/// <summary>
	/// Gets or sets the target, every attacker must have at least one target to battle
	/// </summary>
	public new MapObject Target
	{
		get {
			return _target;
		}
		// Assigning a non-null target re-selects the air or ground attack info from the target's
		// IsFlying. Bullet code, shot points and effect codes read afterwards then follow the new
		// target. Assigning null keeps whichever attack info was chosen last.
		set {
			_target = value;
			if (_target != null)
			{
				SetupCurrentAttackInfo(_target.IsFlying);
			}
		}
	}
	
	/// <summary>
	/// Backing field for Target. CreateBullets and TrySetupCurrentAttackInfo read it directly
	/// instead of going through the property.
	/// </summary>
	private MapObject _target;

	public int AttackSpeed
	{
		get
		{
			// -1 marks "not loaded yet". The first read caches the buffed value. ResetAttackSpeed
			// restores the marker so the next read picks up changed buffs. A negative value passed
			// to SetAttackSpeed is discarded on the next read in favour of the property.
			if (_attackSpeed >= 0)
			{
				return _attackSpeed;
			}
			_attackSpeed = this.GetBuffedProperty("AttackSpeed", 0);
			return _attackSpeed;
		}
	}

	public int BurstSpeed {
		get {
			// Read through the buff lookup on every access; unlike AttackSpeed it is not cached.
			return this.GetBuffedProperty("BurstSpeed", 0);
		}
	}

	/// <summary>
	/// Toggled by Attack. On a burst attacker, a call that finds this false only arms the burst and
	/// deals no damage.
	/// </summary>
	protected bool _burstActive;
	public void SetBurstActive(bool burstActive) {
		_burstActive = burstActive;
	}
	
	public bool BurstActive {
		get {
			return _burstActive;
		}
	}

	public int BurstCount {
		get {
			// Not cached. Zero means no burst, so Attack increments AttacksCounter on every
			// damaging call.
			return this.GetBuffedProperty("BurstCount", 0);
		}
	}
    
    public int FixedSplashDamage
    {
        get
        {
            // When positive, FillSplashCoords gives this flat value to every non-centre splash
            // cell instead of the distance falloff.
            return this.GetBuffedValAsForProperty("fixed_splash_damage", "Damage", 0);
        }
    }

	private int _attackSpeed = -1;
	/// <summary>
	/// Clears both cached timings, so the next reads of AttackSpeed and AttackDelay go back to the
	/// buffed properties.
	/// </summary>
	public void ResetAttackSpeed() {
		_attackSpeed = -1;
		_attackDelay = -1;
	}

	public void SetAttackSpeed(int attackSpeed) {
		_attackSpeed = attackSpeed;
	}

	public void SetAttackDelay(int attackDelay) {
		_attackDelay = attackDelay;
	}

	/// <summary>
	/// Same -1 caching scheme as _attackSpeed. SetAttackDelay overrides it until ResetAttackSpeed
	/// is called.
	/// </summary>
	private int _attackDelay = -1;
	public int AttackDelay
	{
		get
		{
			if (_attackDelay >= 0)
			{
				return _attackDelay;
			}
			_attackDelay = this.GetBuffedProperty("AttackDelay", 0);
			return _attackDelay;
		}
	}

	/// <summary>
	/// Set at the start of every damaging Attack call and cleared by DelayAttackEnd. Burst-arming
	/// calls leave it unchanged.
	/// </summary>
	private bool _delayAttack;
	/// <summary>
	/// Are we able to attack right now or our objetc is in the delay between two attacks?
	/// </summary>
	public bool DelayAttack
	{
		get
		{
			return _delayAttack;
		}
	}
	
	/// <summary>
	/// Event handler when the delay for attack is ended
	/// </summary>
	public void DelayAttackEnd(long time)
	{
		// The time argument is ignored. Any call re-enables attacking at once.
		_delayAttack = false;
	}
	
	/// <summary>
	/// Event handler to turn on the delay for attack
	/// </summary>
	public void DelayAttackBegin()
	{
		_delayAttack = true;
	}
	
	private int _switchDelay = -1;
	public int SwitchDelay
	{
		get
		{
			// Cached after the first read, with -1 as the "not loaded" marker.
			if (_switchDelay >= 0)
			{
				return _switchDelay;
			}
			_switchDelay = this.GetBuffedProperty("SwitchDelay", 0);
			return _switchDelay;
		}
	}
	
	/// <summary>
	/// Set by DelaySwitchBegin and cleared by DelaySwitchEnd, which the base Switch also calls.
	/// </summary>
	private bool _delaySwitch;
	/// <summary>
	/// Are we able to switch to another target right now or our objects is in the delay between two switches?
	/// </summary>
	public bool DelaySwitch
	{
		get
		{
			return _delaySwitch;
		}
	}
	
	/// <summary>
	/// Event handler when the delay for switch is ended
	/// </summary>
	public virtual void DelaySwitchEnd(long time)
	{
		_delaySwitch = false;
	}
	
	/// <summary>
	/// Event handler to turn on the delay for switch
	/// </summary>
	public virtual void DelaySwitchBegin(long time)
	{
		_delaySwitch = true;
	}
	
	/// <summary>
	/// Protected so subclasses and SetRange can overwrite it. -1 marks "not loaded".
	/// </summary>
	protected int _attackRange = -1;
    private int _realAttackRange = -1;

	public virtual int AttackRange
	{
		get
		{
			if (_attackRange >= 0)
			{
				return _attackRange;
			}
			// The raw buffed value is integer-divided by 40 and cached. For example, 200 gives 5,
			// 79 gives 1, and anything below 40 gives 0.
			_attackRange = this.GetBuffedProperty("AttackRange", 0) / 40;
			return _attackRange;
		}
	}

    /// <summary>
    /// Uses its own cache of the same property. After SetRange changes AttackRange, this still
    /// reports the property-derived value.
    /// </summary>
    public int RealAttackRange
    {
        get
        {
            if (_realAttackRange >= 0)
            {
                return _realAttackRange;
            }
            _realAttackRange = this.GetBuffedProperty("AttackRange", 0) / 40;
            return _realAttackRange;
        }
    }

	/// <summary>
	/// GetAttackRangePow2 caches the squared range on its first call and nothing here clears that
	/// cache. A range set after that point does not change CheckDistanceToPosition.
	/// </summary>
	public void SetRange(int range) {
		_attackRange = range;
	}

	private int _activationTime = -1;

	public int ActivationTime
	{
		get
		{
			if (_activationTime >= 0)
			{
				return _activationTime;
			}
			// The value comes through the virtual GetActivationTime, so subclasses can change its
			// source. It is fixed after the first read.
			_activationTime = GetActivationTime();
			return _activationTime;
		}
	}

    protected virtual int GetActivationTime()
    {
        // Unboxing the stored object to int requires a boxed int. Any other boxed numeric type
        // throws InvalidCastException, and the 0 default unboxes fine.
        return (int)this.Properties.GetValueOrDefault<string, object>("activate_time", 0);
    }

	private int _triggerTime = -1;
	public int TriggerTime
	{
		get
		{
			if (_triggerTime >= 0)
			{
				return _triggerTime;
			}
			// Raw property value, not divided by 40. It is cached after the first read, with -1 as
			// the marker.
			_triggerTime = (int)this.Properties.GetValueOrDefault<string, object>("trigger_time", 0);
			return _triggerTime;
		}

	}

	private int _triggerRadius = -1;
	public int TriggerRadius
	{
		get
		{
			if (_triggerRadius >= 0)
			{
				return _triggerRadius;
			}
			// The cast binds before the division, so the unboxed int is divided by 40: 120 gives
			// 3.
			_triggerRadius = (int)this.Properties.GetValueOrDefault<string, object>("trigger_radius", 0) / 40;
			return _triggerRadius;
		}
	}

	/// <summary>
	/// Backing flag for Triggered. Only the setter raises ObjectTriggered.
	/// </summary>
	private bool _triggered;
	
	/// <summary>
	/// Callback invoked with this object when Triggered turns from false to true.
	/// </summary>
	public CallbackMapObject ObjectTriggered;

	protected void OnTriggered()
	{
		if (ObjectTriggered != null)
		{
			ObjectTriggered(this);
		}
	}
	
	public bool Triggered {
		get {
			return _triggered;
		}
		set {
			bool oldValue = _triggered;
			_triggered = value;
			// Fires only on a false-to-true change. Setting true twice raises once, and true,
			// false, true raises twice.
			if (_triggered && !oldValue)
			{
				OnTriggered();
			}
		}
	}
	
	public virtual void Trigger(long time)
	{
		// Moves into ActivationState, while Activate moves into AttackState. Both ignore the time
		// argument.
		this.SetState(new ActivationState(this));
	}
	
	public virtual void Activate(long time)
	{
		this.SetState(new AttackState(this));
	}

	public int SwitchPeriod
	{
		get 
		{
			// Read through the buff lookup on every access, without caching.
			return this.GetBuffedProperty("SwitchPeriod", 0);
		}
	}

	public virtual void Switch(long time)
	{
		// In the base class, switching only ends the switch delay. Subclasses override it to
		// change target.
		this.DelaySwitchEnd(time);
	}
	
	private int _minAttackRange = -1;
	public int MinAttackRange
	{
		get
		{
			if (_minAttackRange >= 0)
			{
				return _minAttackRange;
			}
			// Not buffed. The raw value is divided by 40 and cached, and GetMinAttackRangePow2
			// later squares it.
			_minAttackRange = (int)this.Properties.GetValueOrDefault<string, object>("MinAttackRange", 0) / 40;
			return _minAttackRange;
		}
	}

	/// <summary>
	/// int.MaxValue is the "not loaded" marker, so zero and negative damage can be cached. Passing
	/// int.MaxValue to SetDamage would make the next read reload the property.
	/// </summary>
	private int _damage = int.MaxValue;
	public int Damage
	{
		get
		{
			if (_damage != int.MaxValue)
			{
				return _damage;
			}
			_damage = this.GetBuffedProperty("Damage", 0);
			return _damage;
		}
	}
	
	public void SetDamage(int dmg)
	{
		// The override holds until ResetDamage restores the marker, which makes the next read use
		// the buffed property.
		_damage = dmg;
	}

	public void ResetDamage()
	{
		_damage = int.MaxValue;
	}

	internal override int GetAuraDmgIncreaseVal() {
		// Percentage of current Damage with integer truncation. Damage 200 and _auraDmgIncrease 15
		// give 30; Damage 7 and 15 give 1.
		return Damage * _auraDmgIncrease / 100;
	}

	public int BurstAttacksCounter {
		get {
			// Hits made in the current burst. Only ResetBurstAttacks sets it back to zero.
			return _burstAttacksCounter;
		}
	}

	/// <summary>
	/// Incremented once per damaging Attack call on a burst attacker. Attack compares it against
	/// BurstCount to end the burst.
	/// </summary>
	protected int _burstAttacksCounter = 0;

	/// <summary>
	/// Shows how much times the attacker had attacked. It is needed to determine how much 
	/// attacks the destructable object can bear before it will be destroyed.
	/// </summary>
	protected int AttacksCounter;

	public int AttacksCounterProp {
		get {
			// Read-only view of AttacksCounter. CheckAttackSelfDestruction compares that counter
			// with AttacksBeforeDie.
			return AttacksCounter;
		}
	}

	/// <summary>
	/// Int32.MinValue marks "not loaded". A loaded value of zero or less never triggers
	/// self-destruction in CheckAttackSelfDestruction.
	/// </summary>
	private int _attacksBeforeDie = Int32.MinValue;

	/// <summary>
	/// Gets or sets the number of attacks before the dying. Used, for example, for trap attacks which
	/// are die after the first attack.
	/// </summary>
	public int AttacksBeforeDie
	{
		get
		{
			if (_attacksBeforeDie != Int32.MinValue)
			{
				return _attacksBeforeDie;
			}
			_attacksBeforeDie = (int)this.Properties.GetValueOrDefault<string, object>("AttacksBeforeDie", 0);
			return _attacksBeforeDie;
		}
	}

	/// <summary>
	/// Multiplier used by GetDamage and GetDamageForFavouriteTarget. Because the property defaults
	/// to 0, a favourite-target hit without it set multiplies damage to 0. Negative loaded values
	/// are re-read on every access.
	/// </summary>
	private int _preferedTargetDamageMod = -1;
	/// <summary>
	/// This property shows the damage modification (multiplier) for unit when the 
	/// target is in the favourite class for attacker.
	/// </summary>
	public int PreferedTargetDamageMod
	{
		get
		{
			if (_preferedTargetDamageMod >= 0)
			{
				return _preferedTargetDamageMod;
			}
			_preferedTargetDamageMod = (int)this.Properties.GetValueOrDefault<string, object>("PreferedTargetDamageMod", 0);
			return _preferedTargetDamageMod;
		}
	}

	private string[] _preferedTargetBuilding;
	/// <summary>
	/// A separate flag is needed because null is a valid cached result. A missing property, or a
	/// value that is not a string[], is cached as null through the as cast.
	/// </summary>
	private bool _preferedTargetBuildingChecked = false;
	public string[] PreferedTargetBuilding {
		get {
			if (_preferedTargetBuildingChecked)
				return _preferedTargetBuilding;

			_preferedTargetBuilding = this.Properties.GetValueOrDefault<string, object>("PreferedTargetBuilding", null) as string[];
			_preferedTargetBuildingChecked = true;
			return _preferedTargetBuilding;
		}
	}

	public int FavouriteClass
	{
		get
		{
			// Read and unboxed from the properties on every access, without caching.
			return (int)this.Properties.GetValueOrDefault<string, object>("FavouriteClass", 0);
		}
	}

	public bool EffectOnGround {
		get {
			// This accessor and the three below return fixed defaults when the object has no
			// common properties component: false for the flags and -1 for the marker code and
			// version.
			if (GOPropertiesCommon == null)
				return false;

			return GOPropertiesCommon.EffectOnGround;
		}
	}

	public int MarkerOnGroundEffectCode {
		get {
			if (GOPropertiesCommon == null)
				return -1;

			return GOPropertiesCommon.MarkerOnGroundEffectCode;
		}
	}

	public int MarkerOnGroundEffectVersion {
		get {
			if (GOPropertiesCommon == null)
				return -1;

			return GOPropertiesCommon.MarkerOnGroundEffectVersion;
		}
	}

	public bool GroundEffectOnActivation {
		get {
			if (GOPropertiesCommon == null)
				return false;

			return GOPropertiesCommon.GroundEffectOnActivation;
		}
	}

	#region Targets properties

	/// <summary>
	/// Each target-kind capability keeps a value field plus a "cached" flag, because false is a
	/// legitimate cached value.
	/// </summary>
	protected bool _canAttackAirTargets;
	protected bool _canAttackAirTargetsCached;

	public virtual bool CanAttackAirTargets
	{
		get
		{
			if (_canAttackAirTargetsCached)
			{
				return _canAttackAirTargets;
			}
			// Unboxing requires a stored bool. The false default means an object without the
			// property cannot hit air targets.
			_canAttackAirTargets = (bool)this.Properties.GetValueOrDefault<string, object>("AirTargets", false);
			_canAttackAirTargetsCached = true;
			return _canAttackAirTargets;
		}
	}

	protected bool _canAttackGroundTargets;
	protected bool _canAttackGroundTargetsCached;

	public virtual bool CanAttackGroundTargets
	{
		get
		{
			if (_canAttackGroundTargetsCached)
			{
				return _canAttackGroundTargets;
			}
			// Same scheme as CanAttackAirTargets. A missing property means ground targets are not
			// attackable.
			_canAttackGroundTargets = (bool)this.Properties.GetValueOrDefault<string, object>("GroundTargets", false);
			_canAttackGroundTargetsCached = true;
			return _canAttackGroundTargets;
		}
	}

	public bool CanAttackTargetflyingOrGround(MapObject target) {
		// The target must be non-null. Flying targets need the air capability and all others need
		// the ground capability.
		return (target.IsFlying && CanAttackAirTargets) || (!target.IsFlying && CanAttackGroundTargets);
	}

	#endregion // Targets properties

	#region Targets

	/// <summary>
	/// All the enemy targets for the attacker.
	/// </summary>
	public List<MapObject> Targets = new List<MapObject>();
	
	/// <summary>
	/// Copies only the targets and doesn't copy the target itself
	/// </summary>
	public void CopyTargets(AttackerBattleMapObject receiver) {
		// Only references are copied, so the receiver and this object share the same dictionaries
		// and lists, and later changes to them show in both. Target and the Targets list are not
		// copied.
		receiver.UnitsTargets = UnitsTargets;
		receiver.SquadUnitsTargets = SquadUnitsTargets;
		receiver.DefendersUnitsTargets = DefendersUnitsTargets;
		receiver.BuildingsTargets = BuildingsTargets;
		receiver.AttackerHeroes = AttackerHeroes;
		receiver.DefenderHeroes = DefenderHeroes;
	}

	/// <summary>
	/// Each value is a list of objects under an int key. The splash fill walks every key's list in
	/// key order.
	/// </summary>
	public SortedDictionary<int, List<MapObject>> UnitsTargets;
	public SortedDictionary<int, List<MapObject>> SquadUnitsTargets;
	public SortedDictionary<int, List<MapObject>> DefendersUnitsTargets;

	/// <summary>
	/// Hero lists read directly by the splash fills: attacker heroes for buildings, defender heroes
	/// for units.
	/// </summary>
	public List<MapObject> AttackerHeroes;
	public List<MapObject> DefenderHeroes; 
	public SortedDictionary<int, MapObject> BuildingsTargets;

	#endregion // Targets

	/// <summary>
	/// Centre cell of the splash. ResetTargetAndCoord stores a default Int2 here, and Attack treats
	/// a coordinate whose Inited is false as having no splash point.
	/// </summary>
	protected Int2 splashCoord;
	/// <summary>
	/// null means not computed yet. Unknown means computed, with no usable favourite.
	/// GetFavouriteTarget caches the result here permanently.
	/// </summary>
	private MapObjectType? _favouriteTarget = null;
	private bool _splashCoordToTarget;
	private bool _splashCoordToTargetCached;
	/// <summary>
	/// Squared splash radius plus one, built once from the SplashRadius property on the first
	/// FillSplashCoords call and reused afterwards.
	/// </summary>
	protected int? _squareRadius = null;
	/// <summary>
	/// World position of the last splash centre chosen by GetSplashCoordFixed. DealSplashDamage
	/// passes it to ReceiveDamage as the damage origin.
	/// </summary>
	protected Vector3 _lastSplashCoord;

	public Int2 SplashCoord
	{
		get
		{
			return this.splashCoord;
		}
	}

	private int _splashRadius = -1;

	public int SplashRadius
	{
		get
		{
			if (_splashRadius >= 0)
			{
				return _splashRadius;
			}
			// Divided by 40 like the other ranges: 80 gives a 2-cell radius, and values below 40
			// give 0, which makes Attack take the single-target path.
			_splashRadius = this.GetBuffedProperty("SplashRadius", 0) / 40;
			return _splashRadius;
		}
	}

	/// <summary>
	/// Bullet code the current particle holder was built for. -1 means no holder exists.
	/// </summary>
	private int m_bulletLifeParticleCode = -1;

	private BulletLifeParticle m_bulletLifeParticle = null;

	#region Bullets

	/// <summary>
	/// Index of the last shot point used. CreateBullets continues round-robin from here on each
	/// call, starting at index 0 on the first call.
	/// </summary>
	private int _lastShotPoint = -1;

	public ModelMovementAlgorithm GetBulletMovementAlgorithm()
	{
		// A new algorithm instance is created per call. Only parabolic ones receive the bullet
		// height from the common properties, and only when those properties exist.
		ModelMovementAlgorithm resultMovementAlgorithm = MovementAlgorithmsCreator.Create(BulletMovementAlgortihmName);
		if (resultMovementAlgorithm is ParabolicMovementAlgorithm && GOPropertiesCommon != null)
		    (resultMovementAlgorithm as ParabolicMovementAlgorithm).Height = GOPropertiesCommon.ParabolicBulletMaxHeight;
		return resultMovementAlgorithm;
	}

	#endregion // Bullets

	/// <summary>
	/// Each call performs one attack step. It handles burst arming and counters, then either splash
	/// damage around the splash coordinate or direct damage to Target. Both paths play the damage
	/// effect and check self-destruction or clear a dead target.
	/// </summary>
	public virtual void Attack(long time)
	{
        // On a burst attacker, a call with no active burst only arms it and returns. No delay,
        // damage or counter change happens on that call.
        if (this.BurstCount > 0 && !this.BurstActive)
        {
            this.SetBurstActive(true);
            return;
        }

		DelayAttackBegin();
		// Non-burst attackers count every damaging call. Burst attackers count once per completed
		// burst.
		if (BurstCount == 0)
		{
			AttacksCounter++;
		}

		if (BurstCount > 0)
		{
			_burstAttacksCounter++;
			// With BurstCount 3, the first call arms, the next three deal damage and raise the
			// counter to 3, and the burst deactivates while AttacksCounter grows by one. Until
			// ResetBurstAttacks zeroes the counter, later calls alternate between arming and
			// single hits.
			SetBurstActive(BurstAttacksCounter < BurstCount);
			if (this.BurstAttacksCounter >= this.BurstCount)
			{
				this.AttacksCounter++;
			}
		}

		// Counts every damaging call, bursts included, until ResetAttacksInOneState.
		_attacksInOneStateCounter++;
		// Computed once per object and cached. Both damage paths receive it.
		var favouriteTarget = this.GetFavouriteTarget();
		if (SplashRadius > 0)
		{
            // Units log only when ShouldLog allows it. Buildings log on every splash attack, with
            // the target's unit index, or -1 when the target is not a unit.
            if (this.GetObjectType() == MapObjectType.Unit)
            {
                if ((this as Unit).ShouldLog())
                {
                    BattleLogBuilder.Instance().AddEntryUnit(this.Code, (this as Unit).UnitIndex, time, UnitLogAction.A, (this as Unit).IsHero(), !this.NotDeployIgnoreAndDefender());
                }
            }
            else
            {
                BattleLogBuilder.Instance().AddEntryBuilding(this.ObjectId, time, BuildingLogAction.A, !(Target is Unit) ? -1 : (Target as Unit).UnitIndex);
            }
		    // A splash needs both an initialised centre and a live Target. Otherwise only the
		    // effect plays, the target is cleared, and self-destruction is checked, since
		    // AttacksCounter may already have been increased above.
		    if (!splashCoord.Inited || Target == null)
		    {
		        DamageEffectOnAttack();
		        this.ResetTargetAndCoord();
		        CheckAttackSelfDestruction(time);
		        return;
		    }
		    // Re-centres the splash on the target's current cell, so a moving target is hit where
		    // it stands now.
		    if (SplashCoordToTarget)
		        SetNewSplashCoord(Target.Position);

		    // The order matters. FillSplashCoords builds per-cell damage first, ClearSplashData
		    // drops the previous target maps, and the fill step then reads _splashCoords to find
		    // buildings.
		    FillSplashCoords(DAMAGE_REDUCTION_COEFF);
		    ClearSplashData();
		    // Units collect buildings on splash cells plus defender units and heroes. Buildings
		    // collect attacker units, squad units and attacker heroes.
		    if (this.GetObjectType() == MapObjectType.Unit)
		        FillTargetsForUnitsSplash();
		    else
		        FillTargetsForBuildingsSplash();

		    DamageEffectOnAttack();
            DealSplashDamage(time, favouriteTarget);

		    CheckAttackSelfDestruction(time);
		    // The splash may have killed the main target, so it is dropped once it can no longer
		    // be targeted.
		    if (!Target.CanBeTarget())
		        this.ResetTargetAndCoord();
		}
		else if (Target != null)
		{
            if (this.GetObjectType() == MapObjectType.Unit)
            {
                if ((this as Unit).ShouldLog())
                {
                    // Unit targets are logged by unit index and other targets by object id.
                    int id = !(Target is Unit) ? Target.ObjectId : (Target as Unit).UnitIndex;
                    BattleLogBuilder.Instance().AddEntryUnit(this.Code, (this as Unit).UnitIndex, time, UnitLogAction.A, (this as Unit).IsHero(), !this.NotDeployIgnoreAndDefender(), id);
                }
            }
            else
            {
                BattleLogBuilder.Instance().AddEntryBuilding(this.ObjectId, time, BuildingLogAction.A, (Target as Unit).UnitIndex);
            }

		    // A target that died since it was chosen takes no damage, but the effect still plays
		    // and self-destruction is still checked.
		    if (!this.Target.CanBeTarget())
		    {
		        DamageEffectOnAttack();
		        this.ResetTargetAndCoord();
		        CheckAttackSelfDestruction(time);
		        return;
		    }

		    DamageEffectOnAttack();
            DealDamage(time, favouriteTarget);
		}
	}
	
	protected void DamageEffectOnAttack() {
		// Plays the impact effect here only for attackers without bullets whose effect is not
		// already shown on entering the attack state.
		if (NumberOfBullets == 0 && !DamageEffectOnEnterAttack) {
			InstantiateDamageEffectAnyway(false, Vector3.zero) ;
		}
	}

	public virtual bool CheckTarget()
	{
        // Returns false when the current target is null, dead or out of range (removing it from
        // Targets). It also returns false when the current target is not a favourite-class unit
        // but another entry in Targets is, which asks the caller to retarget.
        bool targetRemoved = RemoveFromTargetsIfTargetIsNotReacheableOrNotOk(Target);
        if(targetRemoved)
            return false;

        MapObjectType favouriteTarget = GetFavouriteTarget();

        bool targetIsUnitAndFavourite = this.TargetIsUnitAndFavourite(Target, favouriteTarget);
        // With no favourite configured, TargetIsUnitAndFavourite returns false for every
        // candidate, so the loop finds nothing and the method returns true.
        if(!targetIsUnitAndFavourite)
	    {
	        for(int i = 0; i < Targets.Count; ++i)
	        {
	            MapObject target = Targets[i];
	            if(this.TargetIsUnitAndFavourite(target, favouriteTarget))
	                return false;
	        }
	    }
		return true;
	}

	protected bool RemoveFromTargetsIfTargetIsNotReacheableOrNotOk(MapObject target)
    {
        bool notTargetReacheable = this.IsNotTargetReacheable(target);
        // Unreachable non-null targets are removed from Targets. A null target only reports true.
        if (notTargetReacheable && target != null)
	        Targets.Remove(target);

	    return notTargetReacheable;
	}
	
	protected virtual bool IsNotTargetReacheable(MapObject target)
	{
		// Only unit targets are range-checked, against the band between the minimum and maximum
		// attack range. Buildings are never rejected for distance here.
		return target == null || !target.CanBeTarget() || (target is Unit && !CheckDistanceToPosition(GetTrueDistance(target as Unit)));
	}

	public void ResetTargetAndCoord()
	{
	    // Assigning null through the setter leaves the current attack info as it was.
	    Target = null;
        this.SetNewSplashCoord(new Int2());
	}

	protected MapObjectType GetFavouriteTarget()
	{
		if (_favouriteTarget.HasValue)
		{
			return _favouriteTarget.Value;
		}
		_favouriteTarget = MapObjectType.Unknown;
		MapObjectType result;
		// Only the first entry of PreferedTargetBuilding is parsed. A missing or empty array, or a
		// failed parse, leaves Unknown, which is cached for the object's lifetime.
		if (PreferedTargetBuilding != null && PreferedTargetBuilding.Length > 0 && EnumUtils.TryParse(PreferedTargetBuilding[0], out result))
		{
			_favouriteTarget = result;
		}
		return _favouriteTarget.Value;
	}
	
	protected virtual void DealDamage(long time, MapObjectType favouriteTarget)
	{
	    // Guards the direct path. Attack already checks for a null Target before calling this, but
	    // overrides or other callers may not.
	    if (Target == null)
	    {
	        zalleZo.Warn(this, "WARN: Trying to deal damage without having a target");
	        return;
	    }

	    int dmg = this.GetDamage(favouriteTarget);

        // A target that is not a BattleMapObject cannot take damage. A warning is logged, but the
        // self-destruction check and the dead-target reset below still run.
        if(!(Target is BattleMapObject))
        {
            zalleZo.Warn(this, string.Format("Target is not BattleMapObject. Target is {0}. Attacker is {1}. Attacker ObjId {2}", Target, this, this.ObjectId));
        }
        else
        {
            (Target as BattleMapObject).ReceiveDamage(dmg, time, false, this.Code, IsItAttacker(), this is Perk, GetFixedPosition());
        }
		this.CheckAttackSelfDestruction(time);
		if (!Target.CanBeTarget())
			ResetTargetAndCoord();
	}

	protected virtual int GetDamage(MapObjectType favouriteTarget) {
		var dmg = Damage;
		// Damage 50 with PreferedTargetDamageMod 3 gives 150 when the target's object type equals
		// the favourite, or when it is a unit whose class id equals it. Requires a non-null
		// Target.
		if (favouriteTarget == Target.GetObjectType() || TargetIsUnitAndFavourite(Target, favouriteTarget)) {
			dmg *= PreferedTargetDamageMod;
		}
		return dmg;
	}

    protected bool TargetIsUnitAndFavourite(MapObject target, MapObjectType favouriteTarget)
    {
        // Any and Unknown never match. Otherwise the favourite enum's integer value is compared
        // with the unit's ClassId.
        if (target == null || favouriteTarget == MapObjectType.Any || favouriteTarget == MapObjectType.Unknown)
            return false;
        return target is Unit && (int) favouriteTarget == target.ClassId;

    }
	/// <summary>
	/// Maps each splashed building to the cell it is currently assigned to, so
	/// FillSplashBuildingsTargets can move it to a higher-damage cell.
	/// </summary>
	private Dictionary<MapObject, Int2> _addedObjectsForSplash = new Dictionary<MapObject, Int2>();

	/// <summary>
	/// Cell to the objects that take that cell's damage. Filled by the splash fill methods and
	/// emptied by ClearSplashData.
	/// </summary>
	protected Dictionary<Int2, List<MapObject>> _targetsCoords = new Dictionary<Int2, List<MapObject>>();
	/// <summary>
	/// Ensures each object is hit at most once per splash. Contains is a linear search over this
	/// list.
	/// </summary>
	protected List<MapObject> _addedObjects = new List<MapObject>();

	/// <summary>
	/// Cell to damage for the current splash. FillSplashCoords clears and rebuilds it;
	/// ClearSplashData does not touch it.
	/// </summary>
	protected Dictionary<Int2, int> _splashCoords = new Dictionary<Int2, int>();
	protected void ClearSplashData()
	{
		_targetsCoords.Clear();
		_addedObjects.Clear();
		_addedObjectsForSplash.Clear();
	}
	
	protected virtual void DealSplashDamage(long time, MapObjectType favouriteTarget)
	{
		// Unit targets are added for every deployed unit wherever it stands. The ContainsKey check
		// is what limits damage to cells inside the splash, so out-of-range units are skipped
		// here.
		foreach (var coord in _targetsCoords.Keys)
		{
			if (!_splashCoords.ContainsKey(coord))
				continue;
			for (var i = 0; i < _targetsCoords[coord].Count; i++)
			{
				var target = _targetsCoords[coord][i];
				var casted = target as BattleMapObject;
				var dmg = _splashCoords[coord];
				// The FavouriteClasses array is read and passed on, but the base
				// GetDamageForFavouriteTarget ignores it; overrides may use it.
				dmg = GetDamageForFavouriteTarget(dmg, target, favouriteTarget, DictionaryUtils.GetValueOrDefault<string, object>(Properties, "FavouriteClasses", null) as string[]);

	            casted.ReceiveDamage(dmg, time, true, this.Code, IsItAttacker(), this is Perk, _lastSplashCoord);
			}
		}
	}

	protected virtual int GetDamageForFavouriteTarget(int dmg, MapObject target, MapObjectType favouriteTarget, string[] favouriteClasses) {
		// Compares only object types. The class-id match that GetDamage also accepts does not
		// apply to splash damage.
		if (favouriteTarget == target.GetObjectType()) {
			dmg *= PreferedTargetDamageMod;
		}
		return dmg;
	}

    /// <summary>
    /// Instantiates the damage effect with corresponding properties.
    /// </summary>
    public virtual void InstantiateDamageEffectAnyway(bool useInPos = false, Vector3 inPos = default(Vector3), Transform targetTransform = null, bool prolongEffect = false) {

		// Position priority: the splash centre when initialised, otherwise inPos, and useInPos
		// forces inPos back regardless.
		Vector3 pos = inPos;
		if (splashCoord.Inited) {
			pos = splashCoord.ToVector3_XZ();
		}

		float width = 1f;
		// Sort id and width default to this attacker's own and switch to the target's when there
		// is one.
		int id = GetAISortId();
		bool targetIsFlying = Target != null && Target.IsFlying;
        if (Target != null)
        {
            id = Target.GetAISortId();
            width = Target.Width;
        }

		if (useInPos) {
			pos = inPos;
		}

		bool closestSplashCoord = ClosestSplashCoord();
		if(!closestSplashCoord && targetTransform == null)
		{
			bool damagePointUsed = false;
			// Direct hits and target-following splashes use the target's damage point. With radius
			// 0 the effect is also parented to that transform so it follows the target.
			if (SplashCoordToTarget || SplashRadius == 0) {
				if (Target != null) {
					if (Target.DamagePoint != null) {
						pos = Target.DamagePoint.position;
						if (SplashRadius == 0) {
							targetTransform = Target.DamagePoint;
						}
		                damagePointUsed = true;
					}
				}
			}
            // For a flying target whose damage point was not used above, only the height is lifted
            // to the damage point, keeping the splash cell's x and z.
            if (!damagePointUsed && targetIsFlying && Target != null) {
                if (Target.DamagePoint != null) {
                    pos.y = Target.DamagePoint.position.y;
                }
            }
		}

		// Ground effects against non-flying targets sit at height 0 and are detached from any
		// transform.
		if (EffectOnGround && !targetIsFlying) {
			pos.y = 0f;
			targetTransform = null;
		}

		// Closest-cell splashes place the effect on a fixed cell, so it is never attached to a
		// transform.
		if (closestSplashCoord) {
			targetTransform = null;
		}

		InstantiateDamageEffect(pos, width, id, targetTransform, prolongEffect:prolongEffect);
	}

    /// <summary>
    /// Instantiates the damage effect with corresponding properties.
    /// </summary>
    /// <param name='targetPos'>
    /// Target position.
    /// </param>
    /// <param name='width'>
    /// Width of the target object.
    /// </param>
    /// <param name='id'>
    /// AI sort id.
    /// </param>
    protected void InstantiateDamageEffect(
            Vector3 targetPos,
            float width,
            int id,
            Transform ownerTransform = null,
            float time_to_live_external = 0.0f,
            bool prolongEffect = false)
    {
		
        // The effects controller is notified even when no effect code is configured.
        EffectsControllerBaseHelper.OnInstantiateDamageEffect(EffectsController);
		// With neither code set there is no effect to request.
		if (DamageEffectCode == -1 && GroundDamageEffectCode == -1) {
			return;
		}

		// Ground codes are the default. A flying target that has a game object switches to the air
		// codes.
		var strCode = GroundDamageEffectCode.ToString();
		var strCodeVersion = GroundDamageEffectCodeVersion.ToString();
		
		// The effect faces along the vector from the attacker's cell to the effect position.
		var dir = targetPos - Position.ToVector3_XZ();
		var quaternion = GetDamageEffectRotation(dir);

		if (Target != null &&  Target.GameObject != null && Target.IsFlying) {
			strCode = DamageEffectCode.ToString();
			strCodeVersion = DamageEffectCodeVersion.ToString();
		}

		// The request also passes strCode + ".explosion" as an extra name argument alongside the
		// position, rotation, sort id and owner transform.
		ObjectsPool.instance.request_effect_instantiation(strCode, strCodeVersion, targetPos, quaternion, id, ownerTransform, strCode + ".explosion", time_to_live_external, false, prolongEffect);
    }
	
	protected virtual Quaternion GetDamageEffectRotation(Vector3 direction) {
		Quaternion result = Quaternion.identity;
		// LookRotation needs a non-zero vector, so a zero direction keeps the identity rotation.
		if (direction != Vector3.zero) {
			result = Quaternion.LookRotation(direction);
		}
		return result;
	}
	
	/// <summary>
	/// This function checks the distance and sets up the target if unit is in the radius.
	/// </summary>
	public virtual void CheckDistanceAndSetTargetForTurret(Unit unit, long time)
	{
		// A unit inside the range band is added to Targets once. While the turret is searching, it
		// also becomes the target, so the first unit reported in range wins. A unit outside the
		// band is removed.
		var distance = GetTrueDistance(unit);
		if (CheckDistanceToPosition(distance))
		{
			if (!Targets.Contains (unit)) {
				Targets.Add (unit);
			}
		
			if(this.ObjState is SearchingForTargetState)
			{
				SetTargetAndActivationState(unit, time);
			}
		} else {
			Targets.Remove(unit);
		}
	}

	public void SetTargetAndActivationState(MapObject target, long time)
	{
        // Sets the target and splash centre, notifies effects, moves to activation, and never
        // moves LastActionAt backwards.
        SetTargetAndSplashCoord(target);
        EffectsControllerBaseHelper.OnTargetChange(EffectsController, this);
		// Max keeps LastActionAt monotonic. A call with an older time keeps the later stored
		// value.
		this.LastActionAt = System.Math.Max (time, this.LastActionAt);
		SetState(new ActivationState(this));
	}

	/// <summary>
	/// This function fills the targets for splash radius for the buildings.
	/// </summary>
	protected virtual void FillTargetsForBuildingsSplash()
	{
		// Buildings collect units from both keyed collections and from attacker heroes. Defender
		// collections are not read here.
		FillTargetsForBuildingsSplashForTargets(UnitsTargets);
		FillTargetsForBuildingsSplashForTargets(SquadUnitsTargets);
		FillTargetsForBuildingsSplashForTargetsLIST(AttackerHeroes);
	}

	protected void FillTargetsForBuildingsSplashForTargets(SortedDictionary<int, List<MapObject>> targets)
	{
		// A collection that was never assigned is skipped instead of throwing.
		if (targets == null)
			return;
		foreach (var key in targets.Keys)
		{
			FillTargetsForBuildingsSplashForTargetsLIST(targets[key]);
		}
	}

	protected void FillTargetsForBuildingsSplashForTargetsLIST(List<MapObject> targets)
	{
		if (targets == null)
			return;
		for (var i = 0; i < targets.Count; i++)
		{

			var target = targets[i];
            Unit targetAsUnit = target as Unit;
            // Skips entries that are not deployed units or are perks, were already added this
            // splash, cannot be hit by this attacker's air/ground capability, or have no
            // initialised position. The rest are grouped by their own cell.
            if (targetAsUnit == null || targetAsUnit.IsDeployed == false || targetAsUnit is Perk)
				continue;
			if (_addedObjects.Contains(target))
				continue;

            bool canAttackTargetflyingOrGround = CanAttackTargetflyingOrGround(targetAsUnit);
			if (!canAttackTargetflyingOrGround) {
                continue;
            }

			if (!target.Position.Inited) {
				zalleZo.Error(this, string.Format("Target Position is not inited. Our code = {0} Target.Code = {1}", Code, target.Code));
				continue;
			}

			if (!_targetsCoords.ContainsKey(target.Position))
				_targetsCoords.Add(target.Position, new List<MapObject>());
			_targetsCoords[target.Position].Add(target);
			_addedObjects.Add(target);
		}
	}

	/// <summary>
	/// This function fills the targets for splash radius for the units.
	/// </summary>
	protected virtual void FillTargetsForUnitsSplash()
	{
		// Units look up buildings by grid cell through the path map for this attacker's code, then
		// add defender units and heroes like buildings do.
		FillSplashBuildingsTargets(UnitPath.GetPathMap(Code));
		FillTargetsForBuildingsSplashForTargets(DefendersUnitsTargets);
		FillTargetsForBuildingsSplashForTargetsLIST(DefenderHeroes);
	}

	protected void FillSplashBuildingsTargets(UnitPath unitPath)
	{
		foreach (var coord in _splashCoords.Keys)
		{
			// Cells outside the map on either axis are skipped before indexing the grid.
			if (!unitPath.IsCoordWithinMap(coord.x) || !unitPath.IsCoordWithinMap(coord.y))
				continue;
			// The grid is indexed by cell minus MapOffset, so map coordinates are shifted into
			// array indices.
			if (unitPath.OriginalMapObjectsByPosition[coord.x - unitPath.MapOffset,coord.y - unitPath.MapOffset] == null) {
                continue;
            }
            var target = unitPath.OriginalMapObjectsByPosition[coord.x - unitPath.MapOffset,coord.y - unitPath.MapOffset];
            var castedTarget = target as BattleMapObject;
            if (castedTarget == null)
                continue;
			
			Int2 oldCoord;
			int currentCoordDmg, oldCoordDmg;
			// A multi-cell building can appear under several splash cells. It keeps the cell with
			// the highest damage, and on a tie the earlier cell. For example, cells worth 75 and
			// then 100 leave it under the 100 cell.
			if (_addedObjects.Contains(target))
			{
				oldCoord = _addedObjectsForSplash [target];
				oldCoordDmg = _splashCoords[oldCoord];
				currentCoordDmg = _splashCoords[coord];

				if (oldCoordDmg >= currentCoordDmg)
				    continue;

			    // Removes the building from its old cell so it is damaged only once, at the higher
			    // value.
			    _addedObjects.Remove(target);
			    _targetsCoords[oldCoord].Remove(target);
			}

		    bool canAttackTargetflyingOrGround = CanAttackTargetflyingOrGround(target);
            if (!canAttackTargetflyingOrGround) {
                continue;
            }

			if (!_targetsCoords.ContainsKey(coord))
				_targetsCoords.Add(coord, new List<MapObject>());
			_targetsCoords[coord].Add(target);

			// Records the current cell so later cells of the same building can be compared against
			// it.
			_addedObjectsForSplash[target] = coord;
			_addedObjects.Add(target);
		}
	}

	#region Set Splash coord

    /// <summary>
    /// Defines whether object splashCoord should be moved to the Target position.
    /// </summary>
	public bool SplashCoordToTarget {
		get {
            // Cached with a separate flag because false is a valid value. The property is unboxed
            // as bool.
            if (_splashCoordToTargetCached)
                return _splashCoordToTarget;

            _splashCoordToTarget = (bool)this.Properties.GetValueOrDefault<string, object>("splash_coord_to_target", false);
            _splashCoordToTargetCached = true;
            return _splashCoordToTarget;
		}
	}

	/// <summary>
	/// Sets the splash coord.
	/// </summary>
	public void SetNewSplashCoord(Int2 newSplashCoord)
	{
		// Does not update _lastSplashCoord, which only GetSplashCoordFixed sets.
		this.splashCoord = newSplashCoord;
	}

	#endregion

    /// <summary>
    /// Damaging attacks since the last ResetAttacksInOneState, counted by Attack.
    /// </summary>
    private int _attacksInOneStateCounter;
    public int AttacksInOneState
    {
        get { return _attacksInOneStateCounter; }
    }

    public virtual void ResetAttacksInOneState()
    {
        _attacksInOneStateCounter = 0;
    }

    /// <summary>
    /// Zeroes the burst counter and disarms the burst, so the next Attack call arms a fresh full
    /// burst.
    /// </summary>
    public virtual void ResetBurstAttacks() {
        _burstAttacksCounter = 0;
        _burstActive = false;
    }

	protected virtual void FillSplashCoords(int reductionCoeff = DAMAGE_REDUCTION_COEFF, int splashRadius = -1, int damage = -1)
	{
		// A -1 argument falls back to the SplashRadius property. For damage, -1 falls back to
		// GetDamageForSplash.
		if (splashRadius == -1)
			splashRadius = SplashRadius;
		if (damage == -1)
			damage = GetDamageForSplash();
		
		_splashCoords.Clear();
		// The circle mask is built once from the SplashRadius property. Later calls reuse it even
		// when they pass a different splashRadius.
		if (!_squareRadius.HasValue)
			_squareRadius = SplashRadius * SplashRadius + 1;
		var splashCoords = GetSplashCoordFixed();
		// Radius 2 scans a 5x5 square. The mask r²+1 = 5 keeps cells with dx²+dy² < 5, giving 13
		// cells: (2,1) at 5 is cut while (2,0) and (1,1) stay.
		for (var dx = -splashRadius; dx <= splashRadius; dx++) {
			for (int dy = -splashRadius; dy <= splashRadius; dy++) {
				var numerator = 1;
				var denominator = 1;
				if (CheckIfSplashDoesntReachCoord(dx, dy)) {
					continue;
				}
				int dmg = damage;
				var targetCoords = new Int2(splashCoords.x + dx, splashCoords.y + dy, true);
				// The centre cell, or a coefficient of 1, takes full damage.
				if (targetCoords == splashCoords || reductionCoeff == 1) {
					dmg = damage;
				} else {
                    if (this.FixedSplashDamage > 0)
                    {
                        dmg = this.FixedSplashDamage;
                    } else {
						// The falloff ring is the larger of |dx| and |dy|. Damage 100 gives 75 on
						// ring 1 and 100*5625/10000 = 56 on ring 2, with the division truncating.
						var maxDiff = Math.Max(Math.Abs(dx), Math.Abs(dy));
                        for (int i = 0; i < maxDiff; ++i) {
                            numerator *= reductionCoeff;
                            denominator *= 100;
                        }

                        dmg = (dmg * numerator) / denominator;
                    }
				}
				// The dictionary was cleared above and each dx, dy pair is visited once, so each
				// cell is added once per call.
				_splashCoords.Add(targetCoords, dmg);
			}
		}
	}

    protected virtual int GetDamageForSplash()
    {
        // Hook for subclasses to change the base splash damage. By default it is the cached
        // Damage.
        return Damage;
    }

	public Int2 GetSplashCoordFixed()
	{
		var result = splashCoord;
		// With closest_splash_coord, the centre becomes the target cell nearest to this attacker.
		// Either way the chosen cell is recorded as _lastSplashCoord.
		if (ClosestSplashCoord()) {
			result = GetClosestCoordToSplashCoord();
		}
		_lastSplashCoord = result.ToVector3_XZ ();
		return result;
	}

	protected virtual bool CheckIfSplashDoesntReachCoord(int x, int y) {
		// A cell is excluded when x²+y² reaches the squared-radius bound. Before the bound is set,
		// no cell is excluded.
		return _squareRadius.HasValue && !(_squareRadius.Value > (x * x + y * y));
	}

	protected Int2 GetClosestCoordToSplashCoord()
	{
	    return GetClosestCoordFromTargetToPos(Target, splashCoord);
    }

	/// <summary>
	/// For multi-cell targets whose cells include defaultResult, returns the target cell nearest to
	/// this attacker's Position by squared distance, skipping a cell equal to Position. Ties keep
	/// the first found.
	/// </summary>
	public Int2 GetClosestCoordFromTargetToPos(MapObject target, Int2 defaultResult)
	{
        Int2 result = defaultResult;

        // && binds tighter than ||, so a null target or a 1x1 target returns the default
        // unchanged.
        if (target == null || target.Width == 1 && target.Height == 1)
            return result;

	    var objectCoords = target.GetObjectCoords();
        // A default that is not one of the target's cells is returned unchanged.
        if (!objectCoords.Contains(defaultResult))
            return result;

        var dx = defaultResult.x - Position.x;
        var dy = defaultResult.y - Position.y;

        int dist, minDist;
	    int i;
        // The default starts as the best candidate. With the attacker at (5,10), a default at
        // (11,11) scores 37, and a 2x2 target's (10,10) cell scores 25 and replaces it.
        minDist = dx * dx + dy * dy;
	    for (i = 0; i < objectCoords.Count; ++i)
	    {
            if (objectCoords[i] == Position)
                continue;
            dx = objectCoords[i].x - Position.x;
	        dy = objectCoords[i].y - Position.y;
	        dist = dx*dx + dy*dy;
            if (dist < minDist)
            {
                minDist = dist;
                result.x = objectCoords[i].x;
                result.y = objectCoords[i].y;
            }
	    }

        return result;
    }

	protected bool ClosestSplashCoord()
	{
		// Applies only when the property is set and the splash centre differs from this object's
		// own cell, so a splash sitting on the attacker itself is never redirected.
		return (bool)this.Properties.GetValueOrDefault<string, object>("closest_splash_coord", false) && Position != splashCoord;
	}

	protected virtual void CheckAttackSelfDestruction(long time)
	{
		// Fires once the attack count reaches a positive AttacksBeforeDie, for example on the
		// first counted attack when the limit is 1.
		if ((AttacksBeforeDie > 0 && AttacksCounter >= AttacksBeforeDie))
		{
			// The bubble is returned and the object marked destroyed before logging, the state
			// change and OnDestroyed run.
			this.ReturnBubbleToPool();
			this.IsDestroyed = true;
            var type = this.GetObjectType();
            if (type == MapObjectType.Unit)
            {
                if ((this as Unit).ShouldLog())
                {
                    BattleLogBuilder.Instance().AddEntryUnit(this.Code, (this as Unit).UnitIndex, time, UnitLogAction.De, (this as Unit).IsHero(), !this.NotDeployIgnoreAndDefender(), this.Position);
                }
            }
            else if (type != MapObjectType.Perk)
            {
                BattleLogBuilder.Instance().AddEntryBuilding(this.ObjectId, time, BuildingLogAction.De);
			}
			this.SetState(new SelfDestroyState(this));
			OnDestroyed(time);
		}
	}

	/// <summary>
	/// Create only bullets without damage phisical side effects
	/// </summary>
	public void CreateBullets()
	{
		// Refreshes the air or ground attack info for the current target before any bullet
		// property is read.
		if (_target != null)
		{
			SetupCurrentAttackInfo(_target.IsFlying);
		}
        
		// Without a bullet code, target, game objects or scheduled action, no bullets are made,
		// but the AfterCreateBullets hook still runs.
		if (this.BulletCode <= 0 || this.Target == null || this.Target.GameObject == null || this.GameObject == null || this.NextAction == null)
        {
            this.AfterCreateBullets();
            return;
        }
        int lastShotPoint = _lastShotPoint;
        // BulletsInterval is in seconds and converted to milliseconds: 0.1 becomes 100.
        long interval = (long)(this.BulletsInterval * 1000);
        for (int i = 0; i < this.NumberOfBullets; ++i)
        {
            Vector3 fromPos;
            Vector3 toPos;
            Transform fromTransform = null;

            long at = this.NextAction.At;
            // With 3 bullets, a 100 ms interval and At 5000, staggered-after times are 5000, 5100
            // and 5200. Otherwise they are 4800, 4900 and 5000, so the last bullet lands at the
            // action time.
            if (this.DoNotCutoffBulletLifetime)
                at += interval * i;
            else
                at -= interval * (this.NumberOfBullets - i - 1);

            if (this.ShotPoints != null && this.ShotPoints.Length > 0)
            {
                // Round-robin over shot points. With 3 points and 2 bullets, the first call uses 0
                // and 1 and the next call uses 2 and 0.
                lastShotPoint = (_lastShotPoint + i + 1) % this.ShotPoints.Length;
                fromPos = this.ShotPoints[lastShotPoint].position;
                fromTransform = this.ShotPoints[lastShotPoint];
            }
            else
            {
                fromPos = this.GameObject.transform.position;
            }

            Transform toTransform = null;
            if (Target != null)
            {
                if (Target.DamagePoint != null)
                {
                    toPos = Target.DamagePoint.position;
                }
                else
                {
                    toPos = Target.Position.ToVector3_XZ();
                }
            }
            else if (splashCoord.Inited)
            {
                toPos = splashCoord.ToVector3_XZ();
            }
            else
            {
                // Without a target or splash point there is no destination. This returns without
                // storing the shot-point index and without calling AfterCreateBullets.
                return;
            }

            // Unit-versus-unit shots ignore the splash-cell placement rules below.
            bool isUnitTargetingUnit = this is Unit && Target is Unit;

            // Bullets follow the target's damage point unless it is a ground effect against a
            // non-flying target.
            if (SplashRadius == 0 || SplashCoordToTarget || isUnitTargetingUnit)
            {
                if (Target != null)
                {
                    if (Target.DamagePoint != null)
                    {
                        if (!EffectOnGround || Target.IsFlying)
                        {
                            toTransform = Target.DamagePoint;
                        }
                    }
                }
            }

            // The closest-cell rule replaces x and z, keeps the height chosen above, and stops
            // following any transform.
            if (Target != null && ClosestSplashCoord() && !isUnitTargetingUnit)
            {
                Int2 closestCoord = GetClosestCoordToSplashCoord();
                float prevHeight = toPos.y;
                toPos = closestCoord.ToVector3_XZ();
                toPos.y = prevHeight;
                toTransform = null;
            }

            // A fixed-position splash aims at the splash centre, keeping the height chosen above.
            if (SplashRadius > 0 && !SplashCoordToTarget && !ClosestSplashCoord() && !isUnitTargetingUnit)
            {
                float prevHeight = toPos.y;
                toPos = splashCoord.ToVector3_XZ();
                toPos.y = prevHeight;
            }

            if (this.RandomizeBulletsCoords)
                toPos = toPos + GlobalConstants.BulletsSpreadingOut[i % GlobalConstants.BulletsSpreadingOut.Length];

            if (this.BulletDestinationSpecial())
                toPos = GetBulletDestinationSpecial(toPos, i);

            if (this.IsParticleBullet)
            {
                // One particle holder is reused while the bullet code stays the same. A code
                // change releases the old holder before a new one is built.
                if (this.BulletCode != m_bulletLifeParticleCode)
                {
                    ReleaseParticleBullet();
                }
                if (m_bulletLifeParticle == null)
                {
                    GameObject bulletLifeParticleObj = new GameObject("BulletLifeParticleObj");
                    m_bulletLifeParticle = bulletLifeParticleObj.AddComponent<BulletLifeParticle>();
                    m_bulletLifeParticle.Initialize(this.BulletCode, this);
                    m_bulletLifeParticleCode = this.BulletCode;
                }
                // Each bullet's delay is its index times the interval plus BulletDelayMS, for
                // example 200 + 50 = 250 ms for the third bullet.
                m_bulletLifeParticle.AddBullet(i * interval + this.BulletDelayMS,
                    at,
                    fromPos,
                    fromTransform,
                    toPos,
                    toTransform);
            }
            else
            {
                // Non-particle bullets each get their own new GameObject carrying a BulletLife
                // component.
                GameObject bulletLifeObj = new GameObject("BulletLifeObj");
                BulletLife bulletLife = bulletLifeObj.AddComponent<BulletLife>();
                bulletLife.Initialize(i * interval + this.BulletDelayMS,
                    at,
                    this.BulletCode,
                    fromPos,
                    fromTransform,
                    toPos,
                    this.GetBulletMovementAlgorithm(),
                    toTransform,
                    this);
            }
        }

        // Stored once after the loop so the next call continues the round-robin.
        _lastShotPoint = lastShotPoint;

	    this.AfterCreateBullets();
	}

    /// <summary>
    /// Hook for subclasses, run after bullet creation and on the early exit for a missing bullet
    /// code or target.
    /// </summary>
    protected virtual void AfterCreateBullets()
    {

    }

    /// <summary>
    /// Used only when BulletDestinationSpecial returns true. The base returns the computed
    /// destination unchanged.
    /// </summary>
    protected virtual Vector3 GetBulletDestinationSpecial(Vector3 defaultValue, int bulletIndex)
    {
        return defaultValue;
    }

    protected virtual bool BulletDestinationSpecial()
    {
        return false;
    }

	public override void MoveModel()
	{
		// The descent for destroyed flying objects runs after the base model move, each time the
		// model is moved.
		base.MoveModel();
		LiftDownDestroy();
	}

	protected virtual bool CanLiftDownDestroy()
	{
		// Only destroyed flying objects sink.
		return IsDestroyed && IsFlying;
	}

	/// <summary>
	/// Descent state: duration in seconds, elapsed seconds, and the starting height recorded on
	/// first use.
	/// </summary>
	private float _destroyAnimationTime;
	private float _destroyDownTime;
	private float _destroyHeight;
	
	private void LiftDownDestroy()
	{
		if (CanLiftDownDestroy())
		{
			GameObject liftingObject  = null;
			// The destroy effect is preferred and the self-destroy effect is the fallback.
			if (_destroyEffect != null) {
				liftingObject = _destroyEffect;
			} else if (_selfDestroyEffect != null) {
				liftingObject = _selfDestroyEffect;
			}
			// The effect drops linearly from its recorded height to 0. With height 4 and duration
			// 0.5, y is 2 after 0.25 s. Updates stop once elapsed time passes the duration.
			if (liftingObject != null && _destroyDownTime <= _destroyAnimationTime)
			{
				if (_destroyAnimationTime == 0f) {
					var objProperties = liftingObject.GetComponent<ObjectPropertiesCommon>();
					if (objProperties != null) {
						_destroyAnimationTime = objProperties.DestroyLiftingDownTime;
					}
				}
				// A duration of 0.2 s is used when the effect has no component or reports zero.
				if (_destroyAnimationTime == 0f) {
					_destroyAnimationTime = 0.2f;
				}
				
                // A height of 0 means "not recorded", so it is read again while it stays 0.
                if (_destroyHeight == 0)
					_destroyHeight = liftingObject.gameObject.transform.position.y;
				var pos = liftingObject.gameObject.transform.position;
				pos.y = _destroyHeight - (_destroyDownTime / _destroyAnimationTime) * _destroyHeight;
				liftingObject.gameObject.transform.position = pos;
				_destroyDownTime += Time.smoothDeltaTime;
			}
		}
	}
	
	#region Search for target
	
	public virtual void SearchForTarget()
	{
	    // Clears the target and centre, then takes the first entry in Targets, if any. The effects
	    // controller is notified even when no target remains.
	    ResetTargetAndCoord();
		if (Targets.Count > 0)
		{
		    SetTargetAndSplashCoord(Targets[0]);
		}
        EffectsControllerBaseHelper.OnTargetChange(EffectsController, this);
    }
	
	#endregion
	
	#region Distance check
	
	/// <summary>
	/// Gets the true distance.
	/// </summary>
	/// <returns>
	/// The position of the enemy.
	/// </returns>
	/// <param name='enemy'>
	/// Enemy.
	/// </param>
	public Vector2 GetTrueDistance(Unit enemy)
	{
	    // Despite the name, this returns the enemy's cell position as a Vector2.
	    // CheckDistanceToPosition does the distance calculation.
	    var enemyPos = enemy.Position.ToVector2();
		return enemyPos;
	}
	
	public virtual void SetTargetAndSplashCoord(MapObject enemy)
	{
		// The enemy must be non-null because its position is read right away.
		this.Target = enemy;
	    this.SetNewSplashCoord(Target.Position);
	    // Bombs that do not follow the target keep their splash centre on their own cell.
	    if (!this.SplashCoordToTarget && this is BombBattleMapObject)
	        this.SetNewSplashCoord(this.Position);
		// Debug marker: only in stage builds, only with the visual debug option enabled, and only
		// for Military objects. One cube is reused and moved to each new target.
		if (BattleVisualDebugHelper.ShowTurretTarget && Feature.IsItStage() && GetObjectType() == MapObjectType.Military)
		{
			if (_targetCube == null)
			{
				_targetCube = BattleVisualDebugHelper.RequestDefaultCube(Target.Position.ToVector3_XZ());
			}
			if (_targetCube != null)
			{
				_targetCube.transform.position = Target.Position.ToVector3_XZ();
			}
		}
	}
	
	private GameObject _targetCube;
	private void ReleaseTargetCube()
	{
		// Called from Clear. The cube goes back to the debug helper only in stage builds.
		if (Feature.IsItStage() && _targetCube != null)
		{
			BattleVisualDebugHelper.ReleaseDefaultCube(_targetCube);
		}
	}

	private void ReleaseParticleBullet() {
		// Resets the code so CreateBullets builds a new holder on its next particle shot.
		m_bulletLifeParticleCode = -1;
		if (m_bulletLifeParticle != null) {
			m_bulletLifeParticle.Clear();
            m_bulletLifeParticle = null;
		}
	}

	protected virtual int GetAttackRangePow2() {
		// Cached on the first call. Range 5 gives 26, and the check compares squared distance with
		// <=, so squared distance 26 still counts as in range.
		if (_attackRangePow2 < 0) {
			_attackRangePow2 = AttackRange * AttackRange + 1;
		}

		return _attackRangePow2;
	}

    protected int GetMinAttackRangePow2() {
		if (_minAttackRangePow2 < 0) {
			// No +1 here, so range 2 gives 4, and squared distances below 4 are too close.
			_minAttackRangePow2 = MinAttackRange * MinAttackRange;
		}

		return _minAttackRangePow2;
	}

    protected virtual int GetAttackDistancePow2() {
        if (_attackDistancePow2 < 0) {
            // AttackDistance is used raw, not divided by 40. A zero or missing value falls back to
            // the attack range square.
            var attackDistance = (int)this.Properties.GetValueOrDefault<string, object>("AttackDistance", 0);
            if(attackDistance == 0) {
                _attackDistancePow2 = GetAttackRangePow2();
            } else {
                _attackDistancePow2 = attackDistance * attackDistance;
            } 
        }

        return _attackDistancePow2;
    }

    /// <summary>
    /// int.MinValue marks all three squared ranges as not computed. Nothing in this class clears
    /// them afterwards.
    /// </summary>
    protected int _attackRangePow2 = int.MinValue;
    protected int _minAttackRangePow2 = int.MinValue;
	protected int _attackDistancePow2 = int.MinValue;

	public virtual bool CheckDistanceToPosition(Vector2 pos) {
		// Measures from this object's footprint centre, using its x and z against the Vector2's x
		// and y.
		var fixedPosition = GetFixedPosition(Position, Width, Height);
		var x = fixedPosition.x - pos.x;
		var z = fixedPosition.z - pos.y;
		var dist = x * x + z * z;
        // Both ends are inclusive. With range 5 and minimum 2, squared distance 25 is in range and
        // 3 is too close.
        return dist <= GetAttackRangePow2() && dist >= GetMinAttackRangePow2();
	}

	#endregion

	#region Turret

	/// <summary>
	/// Current idle-spin heading in degrees, wrapped to [0, 360).
	/// </summary>
	private float _angle;
	protected Quaternion _upQuaternion = Quaternion.identity;

	// Rotates the turret to the target
	protected virtual IEnumerator RotateTurretFixedSpeedRoutine(Vector3 position)
	{
		// The basic rotation transform takes priority over the regular one. If neither exists the
		// routine ends at once.
		var rotation = RotationTransformBasic ?? RotationTransform;
		if (rotation == null)
			yield break;
		var targetDir = Quaternion.identity;
		// The idle spin loops forever and ends only when the job is killed, so the aiming code
		// below runs only for turrets without idle spin.
		if (TurretRotationAroundOnIdle)
		{
			_angle = rotation.rotation.eulerAngles.y;
			while (true)
			{
				// calculating target angle
				_angle = (_angle + TurretAngleSpeed * Time.deltaTime) % 360f;

				// calculating rotation
				targetDir = Quaternion.AngleAxis(_angle, Vector3.up);
				// identity means "not set yet", so the tilt is computed once and reused on later
				// frames.
				if (_upQuaternion == Quaternion.identity)
				{
					_upQuaternion = Quaternion.AngleAxis(TurretRotationAroundUpAngle, Vector3.right);
				}
				RotateWithVerticalCheckTo(targetDir, _upQuaternion);

				yield return null;
			}
		}

		// Nothing to aim at when the position coincides with the pivot.
		var look = position - rotation.transform.position;
		if (look == Vector3.zero)
			yield break;
		targetDir = Quaternion.LookRotation(look);

		if (targetDir == rotation.rotation)
			yield break;

		//Quaternions equality is so fuzzy, that this check is quite consistent    
		while (targetDir != rotation.rotation)
		{
			// Turns at TurretAngleSpeed degrees per second, horizontally only. The transform is
			// looked up again each frame because it may disappear.
			RotateHorizontalTo(Quaternion.RotateTowards(rotation.rotation, targetDir, TurretAngleSpeed * Time.smoothDeltaTime));
			yield return null;
			rotation = RotationTransformBasic ?? RotationTransform;
			if (rotation == null)
				yield break;
		}
	}
	
	// Rotates the turret to the target
	public virtual void RotateTurretTo(Vector3 position)
	{
		// Turns instantly, unlike the timed routines.
		var rotation = RotationTransformBasic ?? RotationTransform;
		if (rotation == null)
			return;
		var delta = position - rotation.transform.position;
		if (delta == Vector3.zero)
			return;

		var horizontalRotation = Quaternion.LookRotation(delta);
		// Only idle-spinning turrets refresh the fixed tilt. Others keep the last stored
		// _upQuaternion.
		if (TurretRotationAroundOnIdle) {
			_upQuaternion = Quaternion.AngleAxis(TurretRotationAroundUpAngle, Vector3.right);
		}
		RotateWithVerticalCheckTo(horizontalRotation, _upQuaternion);
	}

	#region Helper functions

	protected void RotateWithVerticalCheckTo(Quaternion targetDirHorizontal, Quaternion targetDirVertical) {
		// Without vertical transforms, both horizontal transforms take the full rotation.
		// Otherwise yaw and tilt are applied to separate transforms.
		if (VerticalRotationTransform == null && VerticalRotationTransformBasic == null) {
			if (RotationTransform != null) {
				RotationTransform.rotation = targetDirHorizontal;
			}
			if (RotationTransformBasic != null) {
				RotationTransformBasic.rotation = targetDirHorizontal;
			}
		} else {
			RotateHorizontalTo(targetDirHorizontal);
			RotateVerticalTo(targetDirVertical);
		}
	}

	protected void RotateHorizontalTo(Quaternion targetDir) {
		// Zeroing x and z keeps only the yaw part, so pitch and roll are dropped.
		targetDir.z = 0f;
		targetDir.x = 0f;
		if (RotationTransform != null) {
			RotationTransform.rotation = targetDir;
		}
		if (RotationTransformBasic != null) {
			RotationTransformBasic.rotation = targetDir;
		}
	}

	protected void RotateVerticalTo(Quaternion targetDir) {
		// Zeroing y and z keeps only the tilt part, applied in local space under the yawing
		// parent.
		targetDir.y = 0f;
		targetDir.z = 0f;
		if (VerticalRotationTransform != null) {
			VerticalRotationTransform.localRotation = targetDir;
		}
		if (VerticalRotationTransformBasic != null) {
			VerticalRotationTransformBasic.localRotation = targetDir;
		}
	}

	public void RotateTurretTo(Quaternion rotation, Quaternion previousVerticalRotation) {
		// Public entry that lets callers restore a previously captured yaw and tilt.
		RotateWithVerticalCheckTo(rotation, previousVerticalRotation);
	}

	public virtual void RotateTurret(long time)
	{
		// Restarts the fixed-speed rotation towards the scheduled action's destination. Without a
		// scheduled action, a running job is left alone.
		if(NextAction != null)
		{
			JobHelper.kill_job(_rotateTurretJob);
			_rotateTurretJob = new Job(RotateTurretFixedSpeedRoutine(NextAction.Destination));
		}
	}

    public virtual long GetRotateAt() {
        // Rotation is due once the activation time has passed since the last action.
        return this.LastActionAt + this.ActivationTime;
    }
    
	public virtual IEnumerator RotateTurretForTimeRoutine(long at, Quaternion targetRotation)
	{
		var rotation = RotationTransformBasic ?? RotationTransform;
		if (rotation == null)
			yield break;

		var angle = Quaternion.Angle(rotation.rotation, targetRotation);
		// Degrees per second from the remaining milliseconds: 90° with 500 ms left gives 180°/s.
		// If at is not after now, the loop below does not run.
		var speed = (angle * 1000) / (at - GameObjectState.Now());
		while (GameObjectState.Now() < at) {
			var horizontalRotation = Quaternion.RotateTowards(rotation.rotation, targetRotation, speed * Time.smoothDeltaTime);
			var verticalTransfrorm = VerticalRotationTransformBasic ?? VerticalRotationTransform;
			Quaternion verticalRotation;
			if (verticalTransfrorm != null) {
				// The vertical transform turns towards the same target rotation at the same speed,
				// in local space.
				verticalRotation = Quaternion.RotateTowards(verticalTransfrorm.localRotation, targetRotation, speed * Time.smoothDeltaTime);
			} else {
				verticalRotation = horizontalRotation;
			}
			RotateWithVerticalCheckTo(horizontalRotation, verticalRotation);
			yield return null;
			rotation = RotationTransformBasic ?? RotationTransform;
			if (rotation == null)
				yield break;
		}

	}

	/// <summary>
	/// When the current timed rotation was started as not stoppable, a new request leaves it
	/// running. Because it is still running, the new request is then dropped.
	/// </summary>
	private bool _rotateCanBeStopped = true;
	public virtual void RotateTurretForTimeAndPos(int timeMS, Vector3 direction, bool rotateCanBeStopped)
	{
        var rotation = RotationTransformBasic ?? RotationTransform;
		if (_rotateCanBeStopped) {
			JobHelper.kill_job(_rotateTurretJob);
		}
        if (rotation != null && !JobHelper.is_running(_rotateTurretJob))
        {
			_rotateCanBeStopped = rotateCanBeStopped;
            // Only yaw is kept from the look rotation.
            var targetRotation = Quaternion.LookRotation(direction);   
            targetRotation.x = 0; 
            targetRotation.z = 0;
            // The rotation must finish timeMS milliseconds from now.
            _rotateTurretJob = new Job(RotateTurretForTimeRoutine(GameObjectState.Now() + timeMS, targetRotation));
        }
	}

	public virtual void RotateTurretForTime(long at)
	{		
		var rot = RotationTransformBasic ?? RotationTransform;
		// Requires both a target and a rotation transform. The previous rotation job is replaced.
		if (Target != null && rot != null)
		{
			JobHelper.kill_job(_rotateTurretJob);
            _rotateTurretJob = new Job(RotateTurretForTimeRoutine(at, GetTargetRotation(rot)));
		}
	}

	protected virtual Quaternion GetTargetRotation(Transform fromTransform) {
		var start = GetPositionToRotateFrom(fromTransform);
		var targetAsUnit = Target as Unit;
		Vector3 position;
		bool useDamagePoint = false;
		// The damage point is used when allowed and the attacker is a unit, the target flies, or
		// the target stands outside this object's cells. Otherwise the aim is level at the start
		// height.
		if (RotateToTargetDamagePoint && Target.DamagePoint != null) {
            if (this is Unit || Target.IsFlying || !this.GetObjectCoords().Contains(Target.Position)) {
                    useDamagePoint = true;
            }
		}
		if (useDamagePoint) {
			position = Target.DamagePoint.position;
		} else {
			if (targetAsUnit != null) {
				// Units supply an offset position. Other targets use their footprint centre.
				position = targetAsUnit.GetPositionWithOffset();
			} else {
	            position = GetFixedPosition(Target.Position, Target.Width, Target.Height);
			}
			position.y = start.y;
		}
		var lookVec = position - start;
		return Quaternion.LookRotation(lookVec);
	}

	protected virtual Vector3 GetPositionToRotateFrom(Transform fromTransform) {
		var fromPos = Vector3.zero;
		if (fromTransform == null) {
			var rot = RotationTransformBasic ?? RotationTransform;
            // Without a transform, the start is the rotation pivot when present, otherwise this
            // unit's offset position or this object's footprint centre.
            fromPos = (rot == null ? (this is Unit ? (this as Unit).GetPositionWithOffset() : GetFixedPosition(Position, Width, Height)) : rot.position);
		} else {
			fromPos = fromTransform.position;
		}
		return fromPos;
	}

	protected virtual bool KeepTurretRotation() {
		// Shared stop condition for the tracking and laser loops: each ends once the target dies
		// or is cleared.
		return Target != null && Target.CanBeTarget();
	}

	public virtual IEnumerator RotateTurretToTargetRoutine()
	{
		// so as it can happen that the turret gameobject is inactive
		if (RotationTransform == null && RotationTransformBasic == null)
			yield break;

		// Runs once per frame while the target stays valid.
		while (KeepTurretRotation())
		{
			// Without a vertical transform, the full look rotation goes to the horizontal
			// transforms. Otherwise yaw comes from the main transform and tilt from the vertical
			// transform's own position.
			var vertTransfrorm = VerticalRotationTransformBasic ?? VerticalRotationTransform;			
			if (vertTransfrorm == null) {
				if (RotationTransform != null) {
					RotationTransform.rotation = GetTargetRotation(RotationTransform);
			        if (RotationTransformBasic != null)
			            RotationTransformBasic.rotation = RotationTransform.rotation;
                } else if (RotationTransformBasic != null) {
			        RotationTransformBasic.rotation = GetTargetRotation(RotationTransformBasic);
                }
			} else {
				var rotationTarget = Quaternion.identity;
				if (RotationTransform != null) {
					rotationTarget = GetTargetRotation(RotationTransform);
				} else if (RotationTransformBasic != null) {
					rotationTarget = GetTargetRotation(RotationTransformBasic);
				}
				RotateHorizontalTo(rotationTarget);
				rotationTarget = GetTargetRotation(vertTransfrorm);
				RotateVerticalTo(rotationTarget);
			}
			yield return null;
		}
	}

	#region Turret lasers

	public void StartScalingContinuousLaserToTarget()
	{
		if (Target != null && LaserContinuousAttackTransforms != null)
		{
			// Any running continuous laser job is replaced by a new one.
			JobHelper.kill_job(_scalingContinuousLaserJob);
			_scalingContinuousLaserJob = new Job(ScalingContinuousLaserJob());
		}
	}

	public void StartScalingEveryAttackLaserToTarget()
	{
		if (Target != null && LaserEveryAttackTransforms != null)
		{
			JobHelper.kill_job(_scalingEveryAttackLaserJob);
			if (LaserEveryAttackTransforms != null && LaserEveryAttackTransforms.Length > 0) {
				// Advances the laser index before the job starts. With 3 lasers the index cycles
				// 1, 2, 0, so the first attack uses index 1.
				_laserIndex = (_laserIndex + 1) % LaserEveryAttackTransforms.Length;
			}
			_scalingEveryAttackLaserJob = new Job(ScalingEveryAttackLaserJob());
		}
	}

	protected Job _rotateTurretJob;
	private Job _scalingContinuousLaserJob;
	private Job _scalingEveryAttackLaserJob;

	/// <summary>
	/// Index of the laser used by the latest every-attack job when lasers are activated separately.
	/// </summary>
	private int _laserIndex = 0;

	private IEnumerator ScalingContinuousLaserJob()
	{
		// The damage point is checked once at start. Each frame, every continuous laser is
		// stretched and, if configured, turned towards the target.
		if (LaserContinuousAttackTransforms != null && Target.DamagePoint != null)
		{
			while (KeepTurretRotation())
			{
				for (var i = 0; i < LaserContinuousAttackTransforms.Length; i++) {
					ScaleAndRotateLaserToTarget(LaserContinuousAttackTransforms[i]);
				}
				yield return null;
			}
		}
	}

	private IEnumerator ScalingEveryAttackLaserJob()
	{
		if (Target.DamagePoint != null && LaserEveryAttackTransforms != null && LaserEveryAttackTransforms.Length > 0)
		{
			Transform activeLaser = null;
			// In separated mode, one laser is chosen when the job starts and stays fixed for its
			// lifetime.
			if (ActivateAttackTransformsSeparated) {
				activeLaser = LaserEveryAttackTransforms[_laserIndex];
			}
			while (KeepTurretRotation())
			{
				if (ActivateAttackTransformsSeparated) {
					ScaleAndRotateLaserToTarget(activeLaser);
				} else {
					for (var i = 0; i < LaserEveryAttackTransforms.Length; i++) {
						ScaleAndRotateLaserToTarget(LaserEveryAttackTransforms[i]);
					}
				}
				yield return null;
			}
		}
	}

	protected virtual void ScaleAndRotateLaserToTarget(Transform in_laserTransform) {
		ScaleLaserToTarget(in_laserTransform);
		// Lasers are always stretched. Turning them is optional per object.
		if (LasersRotateToTarget) {
			in_laserTransform.rotation = GetTargetRotation(in_laserTransform);
		}
	}
	
	protected void ScaleLaserToTarget(Transform laser)
	{
		if (laser == null)
			return;

		if (Target.DamagePoint != null)
		{
			var scl = laser.localScale;
			var distance = Vector3.Distance(Target.DamagePoint.position, laser.position);
			// The beam is stretched along local z to the damage point minus 0.1: a distance of 5
			// gives 4.9.
			scl.z = distance - 0.1f;
			laser.localScale = scl;
		}
	}

	#endregion // Turret lasers

	/// <summary>
	/// Starts the rotating to the target.
	/// </summary>
	public virtual void StartRotatingToTarget()
	{
	    if (Target != null)
	    {
	        // Replaces any running rotation job with continuous tracking of the current target.
	        JobHelper.kill_job(_rotateTurretJob);
	        _rotateTurretJob = new Job(RotateTurretToTargetRoutine());
	    }
	}

	public override void Clear()
	{
		// Stops all jobs and releases debug and particle objects before the base cleanup runs.
		ReleaseTargetCube();
		StopScalingContinuousLaser();
		StopScalingEveryAttackLaser();
		StopRotating();
		ReleaseParticleBullet();
		base.Clear();
	}

	public void StopScalingEveryAttackLaser()
	{
		JobHelper.kill_job(_scalingEveryAttackLaserJob);
	}

	public void StopScalingContinuousLaser()
	{
		JobHelper.kill_job(_scalingContinuousLaserJob);
	}

	public virtual void StopRotating()
	{
		JobHelper.kill_job(_rotateTurretJob);
	}

	/// <summary>
	/// Passed by reference to SelectNextAnimation, which advances it for sequential attack
	/// animations.
	/// </summary>
	protected int m_currentAttackAnimationIndex = 0;

	/// <summary>
	/// Next every-attack transform to enable when transforms are activated separately. It wraps
	/// around the array length.
	/// </summary>
	private int _lastActivatedIndex = 0;

	#endregion

	#endregion

	public override MapObjectType GetObjectType() {
		// Objects that report Unit instead switch Attack to the unit logging and splash-collection
		// branches.
		return MapObjectType.Military;
	}

	protected virtual bool IsSequentialAttackAnimationUse() {
		return false;
	}

	public override string GetAnimationForCurrentState()
	{
		string result = string.Empty;

		// Attack animations are picked in sequence or at random. Death and all other states pick
		// at random from their own lists.
		if (ObjState is AttackState) {
			if (IsSequentialAttackAnimationUse()) {
				result = SelectNextAnimation(AttackAnimationsList, ref m_currentAttackAnimationIndex);
			} else {
				result = SelectRandomAnimation(AttackAnimationsList);
			}
		} else if (ObjState is DeadState) {
			result = SelectRandomAnimation(DieAnimationsList);
		} else  {
			result = SelectRandomAnimation(IdleAnimationsList);
		}

		// Without any animation component, an empty name is returned even though a selection was
		// made above.
		if (AnimationItem != null || BasicAnimationItem != null)
		{
			return result;
		}
		return string.Empty;
	}

	#region Manage Attack EveryAttack effects with attack bullets

	public override void ApplyRepeatableEffects()
	{
		// The repeatable per-attack effects are re-applied through ApplyAttackEveryAttackEffect.
		ApplyAttackEveryAttackEffect();
	}

	protected virtual void ApplyAttackEveryAttackEffect() {

		// Repeatable effects restart only in the general attack state. The every-attack laser job
		// is restarted each time as well.
		if (IsGeneralAttackState()) {
			EffectsControllerBaseHelper.StopAttackRepeatableEffects(EffectsController);
			EffectsControllerBaseHelper.StartAttackRepeatableEffects(EffectsController);
			if (AttackTransformsEveryAttack != null) {
				if (!ActivateAttackTransformsSeparated) {
					for (var i = 0; i < AttackTransformsEveryAttack.Length; i++) {
						// Fix double animation activation problem
						DisableTransform(AttackTransformsEveryAttack[i]);
						EnableTransform(AttackTransformsEveryAttack[i]);
					}
				} else {
					// The loop acts only at the index equal to _lastActivatedIndex and then
					// breaks. It runs RestartAttackEffect once per bullet.
					for (var i = 0; i < AttackTransformsEveryAttack.Length; i++) {
						if (i == _lastActivatedIndex) {
							for (var j = 0; j < NumberOfBullets; j++) {
								RestartAttackEffect ();
							}
							break;
						}
					}
				}
			}
			StartScalingEveryAttackLaserToTarget();
		}
	}

	/// <summary>
	/// Disables the continuous transforms of both the air and the ground set, whichever is current.
	/// </summary>
	protected virtual void DisableAttackContinuousEffects() {
		EffectsControllerBaseHelper.StopAttackContinuousffects(EffectsController);
		if (m_AirAttackInfo != null) {
			DisableArrayOfTransforms(m_AirAttackInfo.AttackTransformsContinuous);
		}
		if (m_GroundAttackInfo != null) {
			DisableArrayOfTransforms(m_GroundAttackInfo.AttackTransformsContinuous);
		}
	}

	protected virtual void DisableAttackEveryAttackEffects() {
		EffectsControllerBaseHelper.StopAttackRepeatableEffects(EffectsController);
		if (m_AirAttackInfo != null) {
			DisableArrayOfTransforms(m_AirAttackInfo.AttackTransformsEveryAttack);
		}
		if (m_GroundAttackInfo != null) {
			DisableArrayOfTransforms(m_GroundAttackInfo.AttackTransformsEveryAttack);
		}
	}

	/// <summary>
	/// A missing array is ignored.
	/// </summary>
	protected void DisableArrayOfTransforms(Transform[] transforms) {
		if (transforms == null) {
			return;
		}
		for (var i = 0; i < transforms.Length; i++) {
			DisableTransform(transforms[i]);
		}
	}

	private void RestartAttackEffect() {
		// With 4 transforms and 2 bullets starting at index 0, the first call disables 2 and
		// enables 0, and the second disables 3 and enables 1. Each call leaves the next index one
		// higher.
		var prevIndex = (_lastActivatedIndex + AttackTransformsEveryAttack.Length - NumberOfBullets) % AttackTransformsEveryAttack.Length;
		DisableTransform(AttackTransformsEveryAttack[prevIndex]);
		EnableTransform(AttackTransformsEveryAttack[_lastActivatedIndex]);
		_lastActivatedIndex = (_lastActivatedIndex + 1) % AttackTransformsEveryAttack.Length;
	}

	public override void DisableRepeatableEffects()
	{
		// Outside the general attack state the repeatable effects stay as they are.
		if (IsGeneralAttackState()) {
			DisableAttackEveryAttackEffects();
			StopScalingEveryAttackLaser();
		}
	}

	#endregion

	#region Manage Attack Continuous effects

	public override void EnableCurrentStateEffects()
	{
		// Freeze transforms are handled first, then the effects for the current state are enabled.
		EnableFreezeTransformsIfNeeded();
		if (ObjState is AttackState)
		{			
			// Entering attack enables continuous transforms, starts the continuous laser and
			// starts controller effects. Dead and self-destroy states apply their destroy effects,
			// and activation enables the working transforms.
			if (AttackTransformsContinuous != null) {
				for (var i = 0; i < AttackTransformsContinuous.Length; i++) {
					EnableTransform(AttackTransformsContinuous[i]);
				}
			}

			if (LaserContinuousAttackTransforms != null) {
				StartScalingContinuousLaserToTarget();
			}
			
			EffectsControllerBaseHelper.StartAttackContinuousffects(EffectsController);
		}
		else if (ObjState is DeadState) {
			ApplyDestroyEffect();
		}
		else if (ObjState is SelfDestroyState) {
			ApplySelfDestroyEffect();
		}
		else if (ObjState is ActivationState) {
			if (WorkingTransforms != null) {
				for (var i = 0; i < WorkingTransforms.Length; i++) {
					EnableTransform(WorkingTransforms[i]);
				}
			}
		}
	}
	
	public override void DisableCurrentStateEffects()
	{
		// Only the attack and activation states have teardown here.
		if (ObjState is AttackState)
		{
			DisableAttackContinuousEffects();

			if (LaserContinuousAttackTransforms != null ) {
				StopScalingContinuousLaser();
			}
		}
		else if (ObjState is ActivationState) {
			if (WorkingTransforms != null) {
				for (var i = 0; i < WorkingTransforms.Length; i++) {
					DisableTransform(WorkingTransforms[i]);
				}
			}
		}
	}

	public virtual void CreateGroundEffect() {
		// Requires a marker effect and an initialised splash centre. A bomb whose splash sits on
		// itself uses its footprint centre instead of the cell.
		if (MarkerOnGroundEffectCode != -1 && splashCoord.Inited) {
			var pos = splashCoord.ToVector3_XZ();
			if (this.GetObjectType() == MapObjectType.Bomb && this.splashCoord == Position)
			{
				pos = GetFixedPosition(Position, Width, Height);
			}

			var newEffect = ObjectsPool.instance.request_effect_instantiation(
		            MarkerOnGroundEffectCode.ToString(),
		            MarkerOnGroundEffectVersion.ToString(),
		            pos,
		            Quaternion.identity,
		            this.GetAISortId());

			SetRadiusToGroundEffect(newEffect);
		}
	}

	/// <summary>
	/// Base does nothing. Subclasses size the new marker to their radius.
	/// </summary>
	protected virtual void SetRadiusToGroundEffect(GameObject in_effect) {
		// To be overriden
	}
	#endregion //Manage Attack Continuous effects

	#region Attack info

	/// <summary>
	/// Air and ground containers are each built once, on demand. The current one points at
	/// whichever matches the last target kind.
	/// </summary>
	protected AttackInfoContainer m_currentSetAttackInfo;
	protected AttackInfoContainer m_GroundAttackInfo;
	protected AttackInfoContainer m_AirAttackInfo;

    public bool IsParticleBullet
    {
        get
        {
            // Each attack-info getter sets up the current container on demand. When none can be
            // built, it falls back to a fixed default.
            TrySetupCurrentAttackInfo();
            if (m_currentSetAttackInfo == null)
                return false;
            return m_currentSetAttackInfo.Prop.IsParticleBullet;
        }
    }

    public virtual bool SupportVerticalStacking
    {
        get
        {
            TrySetupCurrentAttackInfo();
            if (m_currentSetAttackInfo == null)
                return true;

            return m_currentSetAttackInfo.Prop.SupportVerticalStacking;
        }
    }

    public int NumberOfBullets {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return 0;
			return m_currentSetAttackInfo.Prop.NumberOfBullets;
		}
	}

    public virtual int BulletCode {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return -1;
			return m_currentSetAttackInfo.Prop.BulletCode;
		}
	}

    public virtual int BulletCodeVersion {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return -1;
            return m_currentSetAttackInfo.Prop.BulletCodeVersion;
        }
    }

    public string BulletMovementAlgortihmName {
        get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return string.Empty;
			return m_currentSetAttackInfo.Prop.BulletMovementAlgorithmName;
        }
    }

    public int BulletDelayMS {
        get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return 0;
			return m_currentSetAttackInfo.Prop.BulletDelayMS;
        }
    }

    public bool DoNotCutoffBulletLifetime {
        get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return false;
			return m_currentSetAttackInfo.Prop.DoNotCutoffBulletLifetime;
        }
    }

	public Transform[] AttackTransformsContinuous {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return null;
			return m_currentSetAttackInfo.AttackTransformsContinuous;
		}
	}

	public Transform[] AttackTransformsEveryAttack {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return null;
			return m_currentSetAttackInfo.AttackTransformsEveryAttack;
		}
	}

	public bool ActivateAttackTransformsSeparated {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return false;
			return m_currentSetAttackInfo.Prop.ActivateAttackTransformsSeparated;
		}
	}

    public int DamageEffectCode {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return -1;
			return m_currentSetAttackInfo.Prop.DamageEffectCode;
		}
	}

    public int DamageEffectCodeVersion {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return -1;
            return m_currentSetAttackInfo.Prop.DamageEffectCodeVersion;
        }
    }

    public int GroundDamageEffectCode {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return -1;
			return m_currentSetAttackInfo.Prop.DamageEffectCode;
		}
	}
	
    public int GroundDamageEffectCodeVersion {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return -1;
            return m_currentSetAttackInfo.Prop.DamageEffectCodeVersion;
        }
    }

    public float BulletsInterval {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return 0f;
			return m_currentSetAttackInfo.Prop.BulletsInterval;
		}
	}

	public bool RandomizeBulletsCoords {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return false;
			return m_currentSetAttackInfo.Prop.RandomizeBulletsCoords;
		}
	}

	public bool DamageEffectOnEnterAttack {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return false;
			return m_currentSetAttackInfo.Prop.DamageEffectOnEnterAttack;
		}
	}

	public Transform[] ShotPoints {
		get {
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
				return null;
			return m_currentSetAttackInfo.ShotPoints;
		}
	}

	private void TrySetupCurrentAttackInfo() {
		// Picks a container only when none is chosen yet. Later target changes are handled by the
		// Target setter.
		if (m_currentSetAttackInfo == null) {
			if (_target != null) {
				SetupCurrentAttackInfo(_target.IsFlying);
			} else {
				SetupCurrentAttackInfo(false);
			}
		}
	}

	private void SetupCurrentAttackInfo(bool in_isForFlyingTarget) {
		// Without a game object nothing is built or chosen, so getters return defaults and try
		// again on their next read.
		if (GameObject == null)
			return;

		if (in_isForFlyingTarget) {
			if (m_AirAttackInfo == null) {
				m_AirAttackInfo = CreateAttackInfo(in_isForFlyingTarget);
			}
			m_currentSetAttackInfo = m_AirAttackInfo;
		} else {
			if (m_GroundAttackInfo == null) {
				m_GroundAttackInfo = CreateAttackInfo(in_isForFlyingTarget);
			}
			m_currentSetAttackInfo = m_GroundAttackInfo;
		}
	}

	protected override bool UseBulletsVsAir() {
		// Bullets against air are used only in the general attack state, against a flying target,
		// by the listed classes.
		if (Target == null || !IsGeneralAttackState()) {
			return false;
		}
		return Target.IsFlying && GlobalConstants.ClassesWithBulletsVsAir.Contains(ClassId);
	}

	// Creates the attack info for air or ground targets
	private AttackInfoContainer CreateAttackInfo(bool in_isForFlyingTarget) {
		// Without common properties, no container is produced, so the field stays null and is
		// retried later.
		if (GOPropertiesCommon == null)
			return null;

		var result = new AttackInfoContainer();
		var attackTransformComponent = GameObject.GetComponent<ObjectPropertiesAttackTransform>();
		if (attackTransformComponent != null) {
			// A shared prefab may provide the air and ground attack properties. Shot points and
			// transforms come from the attack-transform component.
			if (attackTransformComponent.PrefubWithCommonAttackInfo != null) {
				var commonAttackInfo = attackTransformComponent.PrefubWithCommonAttackInfo.GetComponent<ObjectPropertiesAttackInfo>();
				if (commonAttackInfo != null) {
					result.Prop = (in_isForFlyingTarget ? commonAttackInfo.AirInfo : commonAttackInfo.GroundInfo);
				}
			}
			result.ShotPoints = (in_isForFlyingTarget ? attackTransformComponent.AirShotPoints : attackTransformComponent.GroundShotPoints);
			result.AttackTransformsContinuous = (in_isForFlyingTarget ? attackTransformComponent.AirAttackTransformsContinuous : attackTransformComponent.GroundAttackTransformsContinuous);
			result.AttackTransformsEveryAttack = (in_isForFlyingTarget ? attackTransformComponent.AirAttackTransformsEveryAttack : attackTransformComponent.GroundAttackTransformsEveryAttack);
		} else {
			result.ShotPoints = GOPropertiesCommon.ShotPoints;
			result.AttackTransformsContinuous = GOPropertiesCommon.AttackTransformsContinuous;
			result.AttackTransformsEveryAttack = GOPropertiesCommon.AttackTransformsEveryAttack;
		}
		// When no shared properties were found, a clone built from the common properties fills in.
		if (result.Prop == null) {
			result.Prop = AttackInfoPropContainer.CreateClone(GOPropertiesCommon, in_isForFlyingTarget);
		}
		return result;
	}

	#endregion // Attack info

	public virtual void OnEnterAttackState() {
		// These four methods only forward state entry and exit to the effects controller.
		// Subclasses override them to add behaviour.
		EffectsControllerBaseHelper.OnEnterAttackStateEffects(EffectsController);	
	}
	public virtual void OnLeaveAttackState() {
		EffectsControllerBaseHelper.OnLeaveAttackStateEffects(EffectsController);
	}
	public virtual void OnEnterActivationState() {
		EffectsControllerBaseHelper.OnEnterActivationStateEffects(EffectsController);
	}
	public virtual void OnLeaveActivationState() {
		EffectsControllerBaseHelper.OnLeaveActivationStateEffects(EffectsController);
	}

    public virtual bool TurretRotationAroundOnIdle {
        get {
			// False without common properties.
			return GOPropertiesCommon != null && GOPropertiesCommon.TurretRotationAroundOnIdle;
        }
    }

    internal virtual bool ShouldStayInAttackStateIfStillHasTarget() {
        // Base attackers leave the attack state when their current target is lost. Subclasses
        // return true to stay.
        return false;
    }

    internal virtual void RemoveTarget(MapObject target) {
        // List.Remove drops only the first matching entry.
        Targets.Remove(target);
    }

    /// <summary>
    /// Returns true in every case. When a pending action must finish and no child exists yet, a
    /// clone with the same code takes over the targets, target, splash centre, position and the
    /// pending action, so it can run while this object enters the disrupted state.
    /// </summary>
    public virtual bool SetToDisruptedState(List<AtCoordPair> coords, Vector3 attackerPosition, bool canMove)
    {
        var destination = Vector3.zero;
        if (ObjectForSingleAction == null) // we do not need to delay if the action has children
        {
            if (NeedFinishLastAction())
            {
                // The disrupted state receives the rotation point or destination of the pending
                // action. Otherwise it receives a zero vector.
                destination = NextAction.UseRotateTo ? NextAction.RotateTo : NextAction.Destination;

                var childObject = MapObject.CreateUnit(Code, string.Empty) as Unit;
                if (childObject != null)
                {
                    childObject.IgnoreAIInStateMachine = true;
                    CopyTargets(childObject);
                    childObject.Target = this.Target;
                    childObject.SetNewSplashCoord(this.SplashCoord);
                    childObject.Position = this.Position;
                    MethodInfo mi = childObject.GetType().GetMethodWsa(NextAction.Action.Method.Name);
                    // The pending method is rebound by name to the clone. With throwOnBindFailure
                    // false, a method that cannot bind gives a null delegate instead of an
                    // exception.
                    CallbackL action = (CallbackL)Delegate.CreateDelegate(typeof(CallbackL), childObject, mi, false);
                    childObject.NextAction = new AIAction(NextAction.At, NextAction.Destination, action, NextAction.Period, true, NextAction.CheckAnimations, NextAction.UseRotateTo, NextAction.RotateTo);
                    this.ObjectForSingleAction = childObject;
                }
            }
        }

        this.SetState(new DisruptedState(this, coords, attackerPosition, canMove, destination));
        return true;
    }

    public static List<Int2> GetPathBresenham(Int2 from, Int2 to, bool includeFrom = false)
    {
        var path = new List<Int2>();
        if (includeFrom)
            path.Add(from);
        var dx = to.x - from.x;
        var dy = to.y - from.y;
        var XSign = dx != 0 ? Math.Sign(dx) : 0;
        var YSign = dy != 0 ? Math.Sign(dy) : 0;
        if (XSign < 0)
            dx = -dx;
        if (YSign < 0)
            dy = -dy;

        var dX = 0;
        var dY = 0;
        var a = 0;
        var pixelCount = 0;
        // Equal spans take the else branch, so y is the major axis on exact diagonals.
        if (dx > dy)
        {
            dX = XSign; dY = 0; a = dy; pixelCount = dx;
        }
        else
        {
            dX = 0; dY = YSign; a = dx; pixelCount = dy;
        }
        var wsX = from.x;
        var wsY = from.y;
        // The error term starts at half the step count and rounds each diagonal step.
        var A = pixelCount / 2;
        for (var i = 0; i < pixelCount; i++)
        {
            A -= a;
            // Once the accumulated minor offset passes half a cell, the step moves diagonally and
            // the error is restored.
            if (A < 0)
            {
                A += pixelCount;
                wsX += XSign;
                wsY += YSign;
            }
            else
            {
                wsX += dX;
                wsY += dY;
            }
            path.Add(new Int2(wsX, wsY, true));
        }

        return path;
    }
}
