/*
 * A stationary unit that deploys once, then acts through attack cycles that subclasses fill in
 * through PerformAttack. Deploy first checks a static cooldown table keyed by unit code and shared
 * by every perk. If the perk is still on cooldown, it destroys itself at once. Otherwise it seeds
 * its random generator from the deploy offset, logs deploy and death entries, spawns visuals,
 * enters ActivationState, sets local and optional global cooldowns, and raises PerkDeployed. The
 * protected helpers let subclasses list the cells in a radius, splash defenders, or hit defenders
 * standing on one cell. A perk never takes damage, moves or picks targets on its own.
 */
using System;
using System.Collections.Generic;
using LibPVP;
using UnityEngine;

public class Perk : Unit
{
    /// <summary>
    /// Maps a perk code to the absolute time it becomes usable again. The table is static, so one
    /// perk's deploy affects later instances with the same code until ClearCooldowns runs.
    /// </summary>
    static protected Dictionary<int, long> _cooldownsByCode = new Dictionary<int, long>();
    /// <summary>
    /// Created only in Deploy, and only if it is still null, so a later deploy keeps the first
    /// seed.
    /// </summary>
    protected MersenneTwister Rnd;
    public CallbackMapObject PerkDeployed;
    /// <summary>
    /// Rebuilt by FillAffectedPositions; index 0 always holds the perk's own position.
    /// </summary>
    protected List<Int2> _affectedPositions = new List<Int2>();

    public override MapObjectType GetObjectType() {
        return MapObjectType.Perk;
    }

    public int PerkPriority
    {
        get
        {
            // Falls back to GetAISortId() when the key is absent. The unboxing cast needs the
            // stored value to be a boxed int. GlobalCooldown and PerkCooldown use the same
            // fallback.
            return (int)Properties.GetValueOrDefault("PerkPriority", GetAISortId());
        }
    }

    public bool PerkStackable
    {
        get
        {
            return (bool)Properties.GetValueOrDefault("PerkStackable", false);
        }
    }

    public int GlobalCooldown
    {
        get
        {
            return (int)Properties.GetValueOrDefault("GlobalCooldown", GetAISortId());
        }
    }

    public bool SetGlobalCooldown
    {
        get
        {
            return (bool)Properties.GetValueOrDefault("SetGlobalCooldown", false);
        }
    }

    public bool AffectedByGlobalCooldown
    {
        get
        {
            return (bool)Properties.GetValueOrDefault("AffectedByGlobalCooldown", false);
        }
    }

    public int PerkCooldown
    {
        get
        {
            return (int) Properties.GetValueOrDefault("PerkCooldown", GetAISortId());
        }
    }

    /// <summary>
    /// Time from battle start to deploy, in the same units as the time arguments; -1 until Deploy
    /// sets it.
    /// </summary>
    public int DeployOffsetTime = -1;
    
    public static void ClearCooldowns() {
        _cooldownsByCode.Clear();
    }

    /// <summary>
    /// Reads the configured PerkCooldown for a code without looking at the runtime table. An
    /// unknown code gives 0.
    /// </summary>
    public static int CooldownByCode(int code) {
        var config = LibProcessor.GetConfigAllUnitsByCode(code);
        if (config == null) {
            return 0;
        }
        return (int)config.GetValueOrDefault("PerkCooldown", 0);
    }
    
    public static long PerkIsAvailableAtTime(int perkCode, long time) {
        // Returns the wait that remains, clamped at zero. If the perk is available at 1000, time
        // 700 gives 300 and time 1200 gives 0.
        return Math.Max(PerkAvailableAt(perkCode) - time, 0);
    }

    public static long PerkAvailableAt(int perkCode) {
        // A code never deployed gives 0, so it counts as available for any time of 0 or more.
        return _cooldownsByCode.GetValueOrDefault(perkCode, 0);
    }

    public static bool PerkIsAvailable(int perkCode, long time) {
        return PerkIsAvailableAtTime(perkCode, time) <= 0;
    }

    protected void InstantiateAttackEffectPerk()
    {
        // The effect class id and code are both offset by PerkEffectCodeOffset. The first request
        // uses the unit Code, and the retry below uses ClassId when the pool returns no object.
        string effectClassId = (ClassId + GlobalConstants.PerkEffectCodeOffset).ToString();
        int effectCode = Code + GlobalConstants.PerkEffectCodeOffset;
        GameObject impact = ObjectsPool.instance.request_effect_instantiation(effectCode.ToString(), "1",
            Position.ToVector3_XZ(), Quaternion.identity,
            UnitIndex, null,
            effectClassId,
            0,
            false, false);

        if (impact == null) {
            effectCode = ClassId + GlobalConstants.PerkEffectCodeOffset;
            impact = ObjectsPool.instance.request_effect_instantiation(effectCode.ToString(), "1",
                               Position.ToVector3_XZ(), Quaternion.identity,
                               UnitIndex, null,
                               effectClassId,
                               0,
                               false, false);
        }
    }

    /// <summary>
    /// Adds the perk's own position first, then each cell of the square spanned by SplashRadius,
    /// keeping only cells inside the circle unless square is true. For SplashRadius 1, after the
    /// first entry the circle gives the 5 cells of a plus shape and square gives all 9.
    /// </summary>
    protected virtual void FillAffectedPositions(bool square = false) {
        _affectedPositions.Clear();

        _affectedPositions.Add(new Int2(Position));
        var squareSplashRadius = SplashRadius * SplashRadius;

        for (var x = -SplashRadius; x <= SplashRadius; x++) {
            for (var y = -SplashRadius; y <= SplashRadius; y++) {
                if (!square && ((x * x) + (y * y)) > squareSplashRadius)
                    continue;

                _affectedPositions.Add(new Int2(Position.x + x, Position.y + y, true));
            }
        }
    }

    /// <summary>
    /// Damages whatever Target already holds, so callers must set Target first. The effect is drawn
    /// at pos.
    /// </summary>
    protected void AttackCurrentTarget(long time, int index, Int2 pos) {
        var favoriteTargetType = GetFavouriteTarget();

        DealDamage(time, favoriteTargetType);

        InstantiateDamageEffect(pos.ToVector3_XZ(), 1.0f, index, null, 0);
    }

    private int _randomRadius = -1;
    public int RandomRadius
    {
        get
        {
            if (_randomRadius >= 0)
                return _randomRadius;

            // Loaded once and cached, with -1 meaning not yet read. Integer division truncates, so
            // a configured 100 becomes 2.
            _randomRadius = (int)Properties.GetValueOrDefault("RandomRadius", 0) / 40;
            return _randomRadius;
        }
    }

    /// <summary>
    /// The order matters: set the splash centre, compute the splash cells, clear the previous
    /// splash data, collect targets, then deal damage. In campaign defence the perk hits the
    /// attacking units, squads and heroes; otherwise it hits the defenders' units and heroes.
    /// </summary>
    protected void DealSplashDamageForDefenders(long time, Int2 pos)
    {
        SetNewSplashCoord(pos);
        FillSplashCoords();
        ClearSplashData();

        if (LibModel.get.CampaignDefence) {
            FillTargetsForBuildingsSplashForTargets(UnitsTargets);
            FillTargetsForBuildingsSplashForTargets(SquadUnitsTargets);
            FillTargetsForBuildingsSplashForTargetsLIST(AttackerHeroes);

        } else {
            FillTargetsForBuildingsSplashForTargets(DefendersUnitsTargets);
            FillTargetsForBuildingsSplashForTargetsLIST(DefenderHeroes);
        }

        var favoriteTargetType = GetFavouriteTarget();
        DealSplashDamage(time, favoriteTargetType);
    }

    /// <summary>
    /// Collects defender units and heroes standing exactly on pos and strikes each one in turn.
    /// Target is left on the last one struck.
    /// </summary>
    protected void AttackDefendersAtPosition(long time, Int2 pos) {
        var targets = new List<MapObject>();

        foreach (var unit in DefendersUnitsTargets) {
            AddTargetsListAtPosition(unit.Value, pos, targets);
        }

        AddTargetsListAtPosition(DefenderHeroes, pos, targets);
        
        for (var i = 0; i < targets.Count; i++) {
            Target = targets[i];
            AttackCurrentTarget(time, UnitIndex, pos);
        }
    }

    /// <summary>
    /// A null list is skipped. Objects that are not Units, or whose flying or ground kind this perk
    /// cannot attack, are passed over. Positions must match exactly.
    /// </summary>
    private void AddTargetsListAtPosition(List<MapObject> units, Int2 pos, List<MapObject> targets) {
        if (units == null)
            return;

        for (var i = 0; i < units.Count; i++) {
            var obj = units[i];
            var targetUnit = obj as Unit;

            if (targetUnit == null)
                continue;
            
            if ((targetUnit.IsFlying && !CanAttackAirTargets) || (!targetUnit.IsFlying && !CanAttackGroundTargets))
                continue;

            if (obj.Position == pos)
                targets.Add(obj);
        }
    }

    /// <summary>
    /// Left empty, so perks cannot be damaged.
    /// </summary>
    public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker, bool perk, Vector3 in_damageCenterPos) { }

    public override bool CanMoveBattle() {
        return false;
    }

    public override void SearchForTarget() { }

    public override void SetTargetAndSplashCoord(MapObject enemy) { }

    /// <summary>
    /// The attack counter goes up before PerformAttack and the self-destruction check. A perk with
    /// an attack limit therefore dies after its last attack.
    /// </summary>
    public override void Attack(long time) {
        var self = this;
        DelayAttackBegin();
        AttacksCounter++;

        PerformAttack(time);

        // The log entry carries -1 in place of a position, unlike the deploy entries.
        BattleLogBuilder.Instance().AddEntryUnit(Code, self.UnitIndex, time, UnitLogAction.A, false, !NotDeployIgnoreAndDefender(), -1);
        
        CheckAttackSelfDestruction(time);
    }

    protected virtual void PerformAttack(long time) { }

    public override void Deploy(long time) {
        
        // While on cooldown the counter is pushed to AttacksBeforeDie, so the check removes the
        // perk without deploying it or touching cooldowns.
        if (!PerkIsAvailable(Code, time)) {
            zalleZo.Error(this, "Perk is not available now because cooldown is active");
            AttacksCounter = AttacksBeforeDie;
            CheckAttackSelfDestruction(time);
            return;
        }
        
        // Hero perks skip the PerksDeployHelper call.
        if (!(this is HeroPerk)) {
            PerksDeployHelper.deploy_perk(ClassId);
        }

        IsDeployed = true;
        LastActionAt = time;

        DeployOffsetTime = (int)(time - BattleLogBuilder.Instance().BattleStartedTime);

        if (Rnd == null) {

            // A deploy at exactly battle start would give seed 0, so the fixed seed 5489 is used
            // instead. The same deploy offset always yields the same random sequence.
            if (DeployOffsetTime == 0)
                DeployOffsetTime = 5489;
            
            zalleZo.Debug(this, string.Format("Perk deployed. Seed is {0}", DeployOffsetTime));
            Rnd = new MersenneTwister((uint)DeployOffsetTime);
        }
        // Taken from the log's deployed count before AddDeployEntryToLog writes this perk's
        // entries.
        UnitIndex = BattleLogBuilder.Instance().UnitsDeployed;

        AddDeployEntryToLog(time);
        UpdatePositionOffset(true);

        InstantiateUnit();

        SyncModelPositionWithPositionOnce();
        SetNewSplashCoord(Position);

        // The deploy effect is looked up under ClassId followed by ".deploy".
        var effectClassId = string.Format("{0}{1}", ClassId, ".deploy");

        ObjectsPool.instance.request_effect_instantiation(effectClassId, "1",
            Position.ToVector3_XZ(), Quaternion.identity,
            UnitIndex, null,
            null,
            0,
            false, false);

        SetState(new ActivationState(this), false);

        // Non-hero perks are added to the map view's lost units, when a map view exists.
        if (MonoSingleton<App>.get.BattleMapView != null && !IsHeroPerk())
            MonoSingleton<App>.get.BattleMapView.AddToLostUnits(this);

        // Cooldowns are set only after a deploy succeeds. PerkDeployed listeners run last.
        SetCooldowns(time);
        OnPerkDeployed();
    }

    /// <summary>
    /// When SetGlobalCooldown is on, each id in PerksClassIds is resolved to the user's upgraded
    /// perk code. Every such perk whose config sets AffectedByGlobalCooldown gets time +
    /// GlobalCooldown. The local cooldown is applied in all cases.
    /// </summary>
    protected virtual void SetCooldowns(long time) {
        if (SetGlobalCooldown) {
            var perkClassIds = new List<int>();
            for (var i = 0; i < GlobalConstants.PerksClassIds.IdsList.Count; i++) {
                perkClassIds.Add(LibModel.get.GetFromOurWorldNoDry("user", "upgrades", GlobalConstants.PerksClassIds.IdsList[i].ToString()));
            }

            for (var i = 0; i < perkClassIds.Count; i++) {
                var perkConfig = LibProcessor.GetConfigAllUnitsByCode(perkClassIds[i]);
                if (perkConfig == null) {
                    continue;
                }
                var affectedByGlobalCooldown = (bool)perkConfig.GetValueOrDefault("AffectedByGlobalCooldown", false);
                
                if (affectedByGlobalCooldown) {
                    SetGlobalCooldownFor(time, perkClassIds[i]);
                }
            }
        }

        SetLocalCooldown(time);
    }

    protected virtual void SetLocalCooldown(long time) {
        // Max keeps any longer cooldown already set. An existing 5000 with time 1000 and
        // PerkCooldown 3000 stays 5000.
        _cooldownsByCode[Code] = Math.Max(_cooldownsByCode.GetValueOrDefault(Code, 0), time + PerkCooldown);
    }

    protected virtual void SetGlobalCooldownFor(long time, int perkCode) {
        _cooldownsByCode[perkCode] = Math.Max(_cooldownsByCode.GetValueOrDefault(perkCode, 0), time + GlobalCooldown);
    }

    protected virtual void AddDeployEntryToLog(long time) {
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.D, false, !NotDeployIgnoreAndDefender(), Position);

        // Adds Unit (Perk in this case) to Battlelog.Die event id
        // This means not "Unit die", because this is perk. Perks must die even if there is no attacks on it
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.De, false, !NotDeployIgnoreAndDefender(), Position);
    }

    protected virtual void OnPerkDeployed() {
        if (PerkDeployed != null) {
            PerkDeployed(this);
        }
    }

    /// <summary>
    /// Only SelfDestroyState picks an animation; every other state returns an empty string.
    /// </summary>
    public override string GetAnimationForCurrentState() {
        if (ObjState is AttackState) {
            return string.Empty;
        }

        if (ObjState is DeadState) {
            return string.Empty;
        }

        if (ObjState is SelfDestroyState) {
            return MapObject.SelectRandomAnimation(SelfDestroyAnimationsList);
        }
        
        return string.Empty;
    }

    public virtual void ApplyPerk(MapObject target) { 
    }

    /// <summary>
    /// Feeds each list of the sorted groups to the LIST variant; a null dictionary is ignored.
    /// </summary>
    protected void FillTargetsForUnitsSplashForUnits(SortedDictionary<int, List<MapObject>> units) {
        if (units == null)
            return;

        foreach (var key in units.Keys) {
            FillTargetsForUnitsSplashForUnitsLIST(units[key]);
        }
    }

    /// <summary>
    /// Needs _splashCoords filled first. Units are grouped by cell in _targetsCoords, and
    /// _addedObjects stops a unit found in several lists from being added twice.
    /// </summary>
    protected void FillTargetsForUnitsSplashForUnitsLIST(List<MapObject> units) {
        if (units == null)
            return;

        for (var i = 0; i < units.Count; i++) {
            var targetUnit = units[i] as Unit;

            if (UnitCanNOTBeTarget(targetUnit))
                continue;

            if (_addedObjects.Contains(targetUnit))
                continue;

            var flyingOrGroundTargetAndCanWeAttackIt = CanAttackTargetflyingOrGround(targetUnit);
            if (!flyingOrGroundTargetAndCanWeAttackIt)
                continue;

            if (!_splashCoords.ContainsKey(targetUnit.Position))
                continue;

            if (!_targetsCoords.ContainsKey(targetUnit.Position))
                _targetsCoords.Add(targetUnit.Position, new List<MapObject>());

            _targetsCoords[targetUnit.Position].Add(targetUnit);
            _addedObjects.Add(targetUnit);
        }
    }

    /// <summary>
    /// Units that are not deployed, already destroyed, or ignoring all damage are excluded.
    /// </summary>
    protected virtual bool UnitCanNOTBeTarget(Unit unit) {
        return !unit.IsDeployed || unit.IsDestroyed || unit.IgnoreAllDamage();
    }
}
