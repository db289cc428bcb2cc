/*
 * Builds the display setup for object info and upgrade panels. Two lookup tables, filled by the
 * constructor, map scale-line kinds and field kinds to shared LineScaleInfoData and FieldInfoData
 * records. InitializeClassesInfo runs a fixed sequence of setup methods, and each one appends Info
 * objects to ClassesInfo. Most setups add two entries: one named by a class id followed by "info",
 * and one named by the id alone. Setups fetch records through Get and build each entry's lists
 * through getter delegates; some then find the entries they just added by ClassName and swap,
 * remove or insert lines. An _initialized flag turns repeat calls into no-ops until
 * ReinitializeClassesInfo clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Derives from MonoSingleton, so callers share one instance. Its tables are ready once the
/// constructor finishes, but ClassesInfo stays empty until InitializeClassesInfo has run.
/// </summary>
public class InfoUpgradeSetup : MonoSingleton<InfoUpgradeSetup>
{
    /// <summary>
    /// The gap passed to OffsetBetweenFieldInfoWidgets. Only SetHerculesCustomInfo,
    /// SetSeeresCustomInfo and SetMorosCustomInfo use it. Each of those setups also turns on the
    /// under-fields button and is paired with a six-entry field list.
    /// </summary>
    private const int OffsetBetween6FieldsInfoWidgetsWithButton = 10;
    
    /// <summary>
    /// Keys of LineScalesSettingsDic. Each value picks one scale line: its config property, icon,
    /// label and the colour pair for the value and its increase. The values Damage, Uranium,
    /// Minerals and GoldOre get no table entry in the constructor, so Get returns null for them.
    /// </summary>
    public enum ScalesSettingType
    {
        DamagePerShort,
        DamagePerSeconds,
        RepairsPerSecond,
        Damage,
        DamageRadius,
        
        /// <summary>
        /// Both hitpoint kinds read "Hitpoints" and differ in colour. Only HitpointsRed also
        /// carries the three upgrade text formats.
        /// </summary>
        HitpointsRed,
        HitpointsBlue,
        
        /// <summary>
        /// These three read "MaxStored". The reactor and extractor kinds below read "ResourceMax"
        /// with the same icons and colours, so which one a setup picks decides the config property
        /// the line reads.
        /// </summary>
        CapacityUranium,
        CapacityMinerals,
        CapacityGoldOre,
        
        CapacityUraniumReactor,
        CapacityMineralsExtractor,
        CapacityGoldOreExtractor,
        
        /// <summary>
        /// No table entry is built for these three, so a list that included them through Get would
        /// hold a null element.
        /// </summary>
        Uranium,
        Minerals,
        GoldOre,
        
        OnlineUnitsLimit,
        /// <summary>
        /// All three production-rate lines read "ResourcePerHour" and are tagged
        /// BoostedResourcePerHour. They differ only in icon and colour pair.
        /// </summary>
        ProductionRateUranium,
        ProductionRateMinerals,
        ProductionRateGoldOre,
        /// <summary>
        /// Reads "RearmCost". It is used by the default bomb scale list, the electronic-warfare
        /// bomb list and the trap-with-units list.
        /// </summary>
        Rearm,
        
        EnergyCapacityInfo,
        EnergyCapacity,
        
        /// <summary>
        /// UnitsCapacity reads "MaxLimit". UnitsCapacitySquad has no config property and depends
        /// only on its SquadUnitsCapacity tag, as do UnitsInsideSquad and UnitsReady.
        /// </summary>
        UnitsCapacity,
        UnitsCapacitySquad,
        UnitsInsideSquad,
        UnitsReady,
        
        MaxStatues,
        /// <summary>
        /// Both loading-cost kinds read "attack_cost" and share the LoadingCost tag.
        /// LoadingCostGoldOre swaps in the GoldOre icon and yellow colours. SetupPrismatic uses it,
        /// while the ion cannon and devastator use the plain LoadingCost.
        /// </summary>
        LoadingCost,
	    LoadingCostGoldOre,
        
        /// <summary>
        /// AirStrikeAndSpotDamage and NuclearTotalDamage have identical entries: TotalPerkDamage
        /// tag, "Damage" property, the same icon and label. TotalHealing shares the tag and
        /// property but uses the hitpoint icon and a repairs label.
        /// </summary>
        AirStrikeAndSpotDamage,
        NuclearTotalDamage,
        DamageInPercents,
        DamageIncreaseInPercents,
        MoveIncreaseInPercents,
        TotalHealing,
        Duration,
        /// <summary>
        /// Its table entry sets no ConfigPropertyName, so its value can come only through the
        /// TotalAttacksTimePerks tag.
        /// </summary>
        TotalAttacksTimePerks,
        MapSensingRadius,
        Cost,
        CostGoldOre,
	    /// <summary>
	    /// PrismaticDamage carries its own PrismaticDamage tag. DevastatorDamage reads the same
	    /// "Damage" property with no tag, so it shows the raw value.
	    /// </summary>
	    PrismaticDamage,
	    DevastatorDamage,
	    DamageAfterDeath,
		HeroRegenTime,
	    HeroPerkDPSIncrease,
	    HeroPerkHeal,
	    HeroPerkMoveSpeedIncrease,
	    MoveSpeedIncrease,
	    HeroPerkDeployedUnits,
	    TrapUnitsCount,
        /// <summary>
        /// Differs from HeroPerkDeployedUnits only in its icon. Both read "summoned_units_count"
        /// with yellow colours.
        /// </summary>
        HeroPerkDeployedUnitsKratos,
	    DefencePerkDuration,
	    SeeresSpheres,
        MorosSpheres,
	    HeroControlUseCount,
	    MoveSpeedDecrease,
	    AttackSpeedDecrease,
	    RangeOfMotion,
	    ResourcesCapacityUnderAttack,
	    AuraDmgReductionInPercents,
	    AuraDmgIncreaseInPercents,
	    PerkCooldown,
        MaxDmgLimit,
        /// <summary>
        /// Reads "BulletItemCode" and is tagged TargetsCount. Only GetBouncerScaleList uses it.
        /// </summary>
        TargetsCount,
    }
    
    /// <summary>
    /// Keys of FieldsInfoSettingsDic. Each value selects a label, an icon and a FieldsInfoValueType
    /// for one info field. Every value except None gets a table entry, so Get(None) returns null.
    /// </summary>
    public enum FieldsSetups
    {
        None,
        
        /// <summary>
        /// Pairs the FavoriteTarget value type with the TriggerRadius label. The key chooses the
        /// label and icon, while the value type is set separately, so keys may share value types.
        /// </summary>
        FavoriteTargetTriggerRadius,
        RangeDroneBay,
        Range,
        RangeLength,
        IonCannonRange,
        /// <summary>
        /// Uses the Range value type, not TriggerRadius, so it shows the same value as the Range
        /// field under a trigger-radius label.
        /// </summary>
        TriggerRadius,
        IncreaseHPDroneBay,
        
        DamageType,
        DamageTypeSplash,
        Targets,
        FavoriteTarget,
        DamageRadiusBombs,
        MovementSpeed,
        HousingSpace,
        TrainingTime,
        /// <summary>
        /// Uses the DamageType value type under the EffectType label. EffectTypeSingle and
        /// EffectTypeSplash use their own value types instead.
        /// </summary>
        EffectType,
        EffectTypeSingle,
        EffectTypeSplash,
        EnergyCost,
        
        /// <summary>
        /// Uses the Targets value type under the AffectTargets label. The AffectTarget* keys below
        /// map to the more specific AffectTargets* value types.
        /// </summary>
        AffectTarget,
        AffectTargetGround,
        AffectTargetGroundAndAir,
        AffectTargetPerkAffectsExplosives,
        AffectTargetsWallsAndBuildings,
        AffectTargetsWalls,
        HeroPerkUnitType,
        RagePerkDuration,
        TargetsIonCannon,
        TargetsTrapWithUnits,
        DamageTypePrismatic,
        TotalAttacksTimePerks,
        FavoriteTargetTurrelsDefence,
        /// <summary>
        /// Shown with the RangeLength label but backed by the AuraRadius value type.
        /// </summary>
        AuraRadius,
	    /// <summary>
	    /// The only entry with a CustomFormatStringCode, "fbu_damage_x_param_format". Only
	    /// GetRavenFieldList includes it.
	    /// </summary>
	    Transformation
    }
    
    /// <summary>
    /// Value kinds stored in FieldInfoData.type. Several FieldsSetups keys map to the same kind;
    /// for example Range, RangeLength and TriggerRadius all use Range. SetupBallisticMissile and
    /// SetupBombshell search field lists by this value.
    /// </summary>
    public enum FieldsInfoValueType
    {
        None,
        
        FavoriteTarget,
        FavoriteTargetTurrelsDefence,
        EffectTypeSingle,
        EffectTypeSplash,
        AffectTargetsGround,
        AffectTargetsExplosives,
        AffectTargetsAll,
        AffectTargetsWallsAndBuildings,
        AffectTargetsWalls,
        
        Range,
        RangeLength,
        IonCannonRange,
        Targets,
        TriggerRadius,
        
        DamageType,
        DamageRadiusBombs,
        EnergyCost,
        HousingSpace,
        MovementSpeed,
        DroneBayRange,
        TrainingTime,
        IncreaseHP,
        HeroPerkUnitType,
        RagePerkDuration,
        TargetsIonCannon,
        TargetsTrapWithUnits,
        DamageTypePrismatic,
        TotalAttacksTimePerks,
        AuraRadius,
	    Transformation
    }
    
    /// <summary>
    /// Filled once by the constructor and only read after that. Get hands out the stored instances,
    /// so every Info that lists a kind holds the same object.
    /// </summary>
    private Dictionary<ScalesSettingType, LineScaleInfoData> LineScalesSettingsDic;
    /// <summary>
    /// Filled once by the constructor. Records are shared by reference across entries, which is
    /// what lets ReplaceFieldInfoOrAdd find a record with IndexOf.
    /// </summary>
    private Dictionary<FieldsSetups, FieldInfoData> FieldsInfoSettingsDic;
    
    /// <summary>
    /// Builds both lookup tables and the empty ClassesInfo list. This has to finish before
    /// InitializeClassesInfo, because every setup method reads the tables through Get.
    /// </summary>
    public InfoUpgradeSetup()
    {
        // An entry either names a ConfigPropertyName, sets a UniqType tag, or both. Entries with
        // only a tag, such as UnitsReady or EnergyCapacityInfo, name no property. Each colour pair
        // puts a base colour with its matching Increase colour.
        LineScalesSettingsDic =  new Dictionary<ScalesSettingType, LineScaleInfoData>()
        {
            {ScalesSettingType.DamagePerShort, new LineScaleInfoData()
            {
                ConfigPropertyName = "Damage",
                DamagePerShot = true,
                Icon = LineScaleInfoData.IconType.DamagePerShotOrSeconds,
                NameType = LineScaleInfoData.LabelType.DamagePerShot,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
            {ScalesSettingType.DamagePerSeconds, new LineScaleInfoData()
            {
                ConfigPropertyName = "Damage",
                Icon = LineScaleInfoData.IconType.DamagePerShotOrSeconds,
                NameType = LineScaleInfoData.LabelType.DamagePerSeconds,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
            {ScalesSettingType.RepairsPerSecond, new LineScaleInfoData()
            {
                ConfigPropertyName = "Damage",
                Icon = LineScaleInfoData.IconType.DamagePerShotOrSeconds,
                NameType = LineScaleInfoData.LabelType.RepairsPerSecond,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
            {ScalesSettingType.DamageInPercents, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.FieldValueInPercents,
                ConfigPropertyName = "Damage",
                Icon = LineScaleInfoData.IconType.Damage,
                NameType = LineScaleInfoData.LabelType.Damage,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
            {ScalesSettingType.DamageRadius, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.DividedByCellSize,
                ConfigPropertyName = "SplashRadius",
                Icon = LineScaleInfoData.IconType.DamageRadius,
                NameType = LineScaleInfoData.LabelType.DamageRadius,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
            {ScalesSettingType.HitpointsRed, new LineScaleInfoData()
            {
                ConfigPropertyName = "Hitpoints",
                Icon = LineScaleInfoData.IconType.Hitpoints,
                NameType = LineScaleInfoData.LabelType.Hitpoints,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease,
                
                infoUpgradeTextFormat = "{0}",
                infoUpgradeOneBuffTextFormat = "{0}#G+{1}##",
                infoUpgradeTwoBuffTextFormat = "{0}#G+{1}+{2}##",
            }},
            {ScalesSettingType.HitpointsBlue, new LineScaleInfoData()
            {
                ConfigPropertyName = "Hitpoints",
                Icon = LineScaleInfoData.IconType.Hitpoints,
                NameType = LineScaleInfoData.LabelType.Hitpoints,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease,
            }},
            {ScalesSettingType.CapacityUraniumReactor, new LineScaleInfoData()
            {
                ConfigPropertyName = "ResourceMax",
                Icon = LineScaleInfoData.IconType.Uranium,
                NameType = LineScaleInfoData.LabelType.Capacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
            {ScalesSettingType.CapacityUranium, new LineScaleInfoData()
            {
                ConfigPropertyName = "MaxStored",
                Icon = LineScaleInfoData.IconType.Uranium,
                NameType = LineScaleInfoData.LabelType.Capacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
            {ScalesSettingType.CapacityMineralsExtractor, new LineScaleInfoData()
            {
                ConfigPropertyName = "ResourceMax",
                Icon = LineScaleInfoData.IconType.Minerals,
                NameType = LineScaleInfoData.LabelType.Capacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Minerals,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.MineralsIncrease
            }},
            {ScalesSettingType.CapacityMinerals, new LineScaleInfoData()
            {
                ConfigPropertyName = "MaxStored",
                Icon = LineScaleInfoData.IconType.Minerals,
                NameType = LineScaleInfoData.LabelType.Capacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Minerals,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.MineralsIncrease
            }},
            {ScalesSettingType.CapacityGoldOreExtractor, new LineScaleInfoData()
            {
                ConfigPropertyName = "ResourceMax",
                Icon = LineScaleInfoData.IconType.GoldOre,
                NameType = LineScaleInfoData.LabelType.Capacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Yellow,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.YellowIncrease
            }},
            {ScalesSettingType.CapacityGoldOre, new LineScaleInfoData()
            {
                ConfigPropertyName = "MaxStored",
                Icon = LineScaleInfoData.IconType.GoldOre,
                NameType = LineScaleInfoData.LabelType.Capacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Yellow,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.YellowIncrease
            }},
            {ScalesSettingType.ProductionRateUranium, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.BoostedResourcePerHour,
                ConfigPropertyName = "ResourcePerHour",
                Icon = LineScaleInfoData.IconType.ProductionRateUranium,
                NameType = LineScaleInfoData.LabelType.ProductionRate,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
            {ScalesSettingType.ProductionRateMinerals, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.BoostedResourcePerHour,
                ConfigPropertyName = "ResourcePerHour",
                Icon = LineScaleInfoData.IconType.ProductionRateMinerals,
                NameType = LineScaleInfoData.LabelType.ProductionRate,
                CounterValueColor = LineScaleInfoData.ScaleColor.Minerals,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.MineralsIncrease
            }},
            {ScalesSettingType.ProductionRateGoldOre, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.BoostedResourcePerHour,
                ConfigPropertyName = "ResourcePerHour",
                Icon = LineScaleInfoData.IconType.ProductionRateGoldOre,
                NameType = LineScaleInfoData.LabelType.ProductionRate,
                CounterValueColor = LineScaleInfoData.ScaleColor.Yellow,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.YellowIncrease
            }},
            {ScalesSettingType.UnitsCapacitySquad, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.SquadUnitsCapacity,
                Icon = LineScaleInfoData.IconType.Units,
                NameType = LineScaleInfoData.LabelType.UnitsCapacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
            {ScalesSettingType.UnitsInsideSquad, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.SquadUnitsInside,
                Icon = LineScaleInfoData.IconType.Units,
                NameType = LineScaleInfoData.LabelType.UnitsInside,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
             {ScalesSettingType.MaxStatues, new LineScaleInfoData()
            {
                ConfigPropertyName = "MaxStatues",
                Icon = LineScaleInfoData.IconType.Statue,
                NameType = LineScaleInfoData.LabelType.MaxStatues,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
            {ScalesSettingType.EnergyCapacityInfo, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.EnergyCapacityInfo,
                Icon = LineScaleInfoData.IconType.EnergyInfo,
                NameType = LineScaleInfoData.LabelType.EnergyCapacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
             {ScalesSettingType.EnergyCapacity, new LineScaleInfoData()
            {
                ConfigPropertyName = "energy_limit",
                Icon = LineScaleInfoData.IconType.EnergyInfo,
                NameType = LineScaleInfoData.LabelType.EnergyCapacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
            {ScalesSettingType.UnitsReady, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.UnitsReady,
                Icon = LineScaleInfoData.IconType.Units,
                NameType = LineScaleInfoData.LabelType.UnitsReady,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
            {ScalesSettingType.UnitsCapacity, new LineScaleInfoData()
            {
                ConfigPropertyName = "MaxLimit",
                Icon = LineScaleInfoData.IconType.Units,
                NameType = LineScaleInfoData.LabelType.UnitsCapacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
            {ScalesSettingType.OnlineUnitsLimit, new LineScaleInfoData()
            {
                ConfigPropertyName = "online_units_limit",
                Icon = LineScaleInfoData.IconType.OnlineUnitsLimit,
                NameType = LineScaleInfoData.LabelType.OnlineUnitsLimit,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
            {ScalesSettingType.LoadingCost, new LineScaleInfoData()
            {
                ConfigPropertyName = "attack_cost",
                UniqType = LineScaleInfoData.LineScaleUniq.LoadingCost,
                Icon = LineScaleInfoData.IconType.Uranium,
                NameType = LineScaleInfoData.LabelType.LoadingCost,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
            {ScalesSettingType.LoadingCostGoldOre, new LineScaleInfoData()
            {
                ConfigPropertyName = "attack_cost",
                UniqType = LineScaleInfoData.LineScaleUniq.LoadingCost,
                Icon = LineScaleInfoData.IconType.GoldOre,
                NameType = LineScaleInfoData.LabelType.LoadingCost,
                CounterValueColor = LineScaleInfoData.ScaleColor.Yellow,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.YellowIncrease
            }},
            {ScalesSettingType.Rearm, new LineScaleInfoData()
            {
                ConfigPropertyName = "RearmCost",
                Icon = LineScaleInfoData.IconType.Rearm,
                NameType = LineScaleInfoData.LabelType.Rearm,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
            {ScalesSettingType.AirStrikeAndSpotDamage, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.TotalPerkDamage,
                ConfigPropertyName = "Damage",
                Icon = LineScaleInfoData.IconType.Damage,
                NameType = LineScaleInfoData.LabelType.TotalDamageAirStrike,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
            {ScalesSettingType.NuclearTotalDamage, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.TotalPerkDamage,
                ConfigPropertyName = "Damage",
                Icon = LineScaleInfoData.IconType.Damage,
                NameType = LineScaleInfoData.LabelType.TotalDamageAirStrike,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
            {ScalesSettingType.TotalHealing, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.TotalPerkDamage,
                ConfigPropertyName = "Damage",
                Icon = LineScaleInfoData.IconType.Hitpoints,
                NameType = LineScaleInfoData.LabelType.TotalRepairs,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
            {ScalesSettingType.Duration, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.PerkDuration,
                ConfigPropertyName = "FreezeTime",
                Icon = LineScaleInfoData.IconType.Duration,
                NameType = LineScaleInfoData.LabelType.Duration,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
            {ScalesSettingType.TotalAttacksTimePerks, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.TotalAttacksTimePerks,
                Icon = LineScaleInfoData.IconType.Duration,
                NameType = LineScaleInfoData.LabelType.Duration,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
            {ScalesSettingType.MapSensingRadius, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.DividedByCellSize,
                ConfigPropertyName = "SplashRadius",
                Icon = LineScaleInfoData.IconType.DamageRadius,
                NameType = LineScaleInfoData.LabelType.PerkRadius,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
            {ScalesSettingType.Cost, new LineScaleInfoData()
            {
                ConfigPropertyName = "Cost",
                Icon = LineScaleInfoData.IconType.Uranium,
                NameType = LineScaleInfoData.LabelType.Cost,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
            {ScalesSettingType.CostGoldOre, new LineScaleInfoData()
            {
                ConfigPropertyName = "Cost",
                Icon = LineScaleInfoData.IconType.GoldOre,
                NameType = LineScaleInfoData.LabelType.Cost,
                CounterValueColor = LineScaleInfoData.ScaleColor.Yellow,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.YellowIncrease
            }},
		    {ScalesSettingType.PrismaticDamage, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.PrismaticDamage,
                ConfigPropertyName = "Damage",
                Icon = LineScaleInfoData.IconType.Damage,
                NameType = LineScaleInfoData.LabelType.DamagePerSeconds,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
		    {ScalesSettingType.DevastatorDamage, new LineScaleInfoData()
            {
                ConfigPropertyName = "Damage",
                Icon = LineScaleInfoData.IconType.Damage,
                NameType = LineScaleInfoData.LabelType.DamagePerSeconds,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
		    {ScalesSettingType.HeroRegenTime, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.HeroRegenTime,
                ConfigPropertyName = "FullRegenTime",
                Icon = LineScaleInfoData.IconType.HeroRegenTime,
                NameType = LineScaleInfoData.LabelType.HeroRegenTime,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
		    {ScalesSettingType.HeroPerkDPSIncrease, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.HeroPerkDPSIncrease,
                ConfigPropertyName = "damage_increase",
                Icon = LineScaleInfoData.IconType.Damage,
                NameType = LineScaleInfoData.LabelType.HeroPerkDPSIncrease,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
		    {ScalesSettingType.HeroPerkHeal, new LineScaleInfoData()
            {
                ConfigPropertyName = "hp_restore",
                Icon = LineScaleInfoData.IconType.Heal,
                NameType = LineScaleInfoData.LabelType.HeroPerkHeal,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
		    {ScalesSettingType.HeroPerkMoveSpeedIncrease, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.HeroPerkMoveSpeedIncrease,
                ConfigPropertyName = "new_speed",
                Icon = LineScaleInfoData.IconType.HeroPerkMoveSpeedIncrease,
                NameType = LineScaleInfoData.LabelType.HeroPerkMoveSpeedIncrease,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
		    {ScalesSettingType.TrapUnitsCount, new LineScaleInfoData()
            {
                ConfigPropertyName = "AttacksBeforeDie",
                Icon = LineScaleInfoData.IconType.Units,
                NameType = LineScaleInfoData.LabelType.UnitsCapacity,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
		    {ScalesSettingType.HeroPerkDeployedUnits, new LineScaleInfoData()
            {
                ConfigPropertyName = "summoned_units_count",
                Icon = LineScaleInfoData.IconType.HeroPerkDeployedUnits,
                NameType = LineScaleInfoData.LabelType.HeroPerkDeployedUnits,
                CounterValueColor = LineScaleInfoData.ScaleColor.Yellow,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.YellowIncrease
            }},
		    {ScalesSettingType.HeroPerkDeployedUnitsKratos, new LineScaleInfoData()
            {
                ConfigPropertyName = "summoned_units_count",
                Icon = LineScaleInfoData.IconType.HeroPerkDeployedUnitsKratos,
                NameType = LineScaleInfoData.LabelType.HeroPerkDeployedUnits,
                CounterValueColor = LineScaleInfoData.ScaleColor.Yellow,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.YellowIncrease
            }},
		    {ScalesSettingType.DefencePerkDuration, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.DefencePerkDuration,
                ConfigPropertyName = "AttackSpeed",
                Icon = LineScaleInfoData.IconType.AbilityDuration,
                NameType = LineScaleInfoData.LabelType.DefencePerkDuration,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
		    {ScalesSettingType.DamageIncreaseInPercents, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.FieldValueInPercents,
                ConfigPropertyName = "DamageIncrease",
                Icon = LineScaleInfoData.IconType.DamageIncrease,
                NameType = LineScaleInfoData.LabelType.HeroPerkDPSIncrease,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
		    {ScalesSettingType.MoveIncreaseInPercents, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.FieldValueInPercents,
                ConfigPropertyName = "MoveSpeedIncrease",
                Icon = LineScaleInfoData.IconType.HeroPerkMoveSpeedIncrease,
                NameType = LineScaleInfoData.LabelType.HeroPerkMoveSpeedIncrease,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
		    {ScalesSettingType.MoveSpeedIncrease, new LineScaleInfoData()
            {
                ConfigPropertyName = "MoveSpeedIncrease",
                Icon = LineScaleInfoData.IconType.HeroPerkMoveSpeedIncrease,
                CounterTextValuePrefNotUniqType = "#G+##",
                NameType = LineScaleInfoData.LabelType.HeroPerkMoveSpeedIncrease,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
		    {ScalesSettingType.DamageAfterDeath, new LineScaleInfoData()
            {
                ConfigPropertyName = "DmgOnDeath",
                Icon = LineScaleInfoData.IconType.DeathDamage,
                NameType = LineScaleInfoData.LabelType.DamageAfterDeath,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
		    {ScalesSettingType.SeeresSpheres, new LineScaleInfoData()
            {
                ConfigPropertyName = "units_count_max",
                Icon = LineScaleInfoData.IconType.SeeresSpheres,
                NameType = LineScaleInfoData.LabelType.MaxSpheres,
                CounterValueColor = LineScaleInfoData.ScaleColor.Purple,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.PurpleIncrease
            }},
		    {ScalesSettingType.MorosSpheres, new LineScaleInfoData()
            {
                ConfigPropertyName = "units_on_death",
                Icon = LineScaleInfoData.IconType.MorosMinions,
                NameType = LineScaleInfoData.LabelType.MorosSpheres,
                CounterValueColor = LineScaleInfoData.ScaleColor.Purple,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.PurpleIncrease
            }},
		    {ScalesSettingType.HeroControlUseCount, new LineScaleInfoData()
            {
                ConfigPropertyName = "user_controls",
                Icon = LineScaleInfoData.IconType.HeroControlUseCount,
                NameType = LineScaleInfoData.LabelType.HeroControlUseCount,
                CounterValueColor = LineScaleInfoData.ScaleColor.Yellow,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.YellowIncrease
            }},
		    {ScalesSettingType.MoveSpeedDecrease, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.FieldValueInPercents,
                ConfigPropertyName = "MoveSpeedDecrease",
                Icon = LineScaleInfoData.IconType.HeroPerkMoveSpeedIncrease,
                NameType = LineScaleInfoData.LabelType.MoveSpeedDecrease,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
            {ScalesSettingType.AttackSpeedDecrease, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.FieldValueInPercents,
                ConfigPropertyName = "AttackSpeedDecrease",
                Icon = LineScaleInfoData.IconType.DamageIncrease,
                NameType = LineScaleInfoData.LabelType.AttackSpeedDecrease,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
		    {ScalesSettingType.RangeOfMotion, new LineScaleInfoData()
            {
                ConfigPropertyName = "disrupt_distance",
                Icon = LineScaleInfoData.IconType.DisruptDistance,
                NameType = LineScaleInfoData.LabelType.RangeOfMotion,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
		    {ScalesSettingType.ResourcesCapacityUnderAttack, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.FieldValueInPercents,
                ConfigPropertyName = "resource_percent",
                Icon = LineScaleInfoData.IconType.ResourcesCapacityUnderAttack,
                NameType = LineScaleInfoData.LabelType.ResourcesCapacityUnderAttack,
                CounterValueColor = LineScaleInfoData.ScaleColor.Yellow,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.YellowIncrease
            }},
		    {ScalesSettingType.AuraDmgReductionInPercents, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.FieldValueInPercents,
                ConfigPropertyName = "AuraDmgReduction",
                Icon = LineScaleInfoData.IconType.Damage,
                NameType = LineScaleInfoData.LabelType.DpsDecreaseText,
                CounterValueColor = LineScaleInfoData.ScaleColor.Red,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.RedIncrease
            }},
		    {ScalesSettingType.AuraDmgIncreaseInPercents, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.FieldValueInPercents,
                ConfigPropertyName = "AuraDmgIncrease",
                Icon = LineScaleInfoData.IconType.DamageIncrease,
                NameType = LineScaleInfoData.LabelType.DefenceDpsIncreaseText,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
		    {ScalesSettingType.PerkCooldown, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.PerkCooldown,
                ConfigPropertyName = "PerkCooldown",
                Icon = LineScaleInfoData.IconType.Duration,
                NameType = LineScaleInfoData.LabelType.PerkCooldown,
                CounterValueColor = LineScaleInfoData.ScaleColor.Blue,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.BlueIncrease
            }},
            {ScalesSettingType.MaxDmgLimit, new LineScaleInfoData()
            {
                ConfigPropertyName = "MaxDmgLimit",
                Icon = LineScaleInfoData.IconType.DeathDamage,
                NameType = LineScaleInfoData.LabelType.MaxDmgLimit,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
            {ScalesSettingType.TargetsCount, new LineScaleInfoData()
            {
                UniqType = LineScaleInfoData.LineScaleUniq.TargetsCount,
                ConfigPropertyName = "BulletItemCode",
                Icon = LineScaleInfoData.IconType.DeathDamage,
                NameType = LineScaleInfoData.LabelType.TargetsCount,
                CounterValueColor = LineScaleInfoData.ScaleColor.Green,
                CounterIncreaseValueColor = LineScaleInfoData.ScaleColor.GreenIncrease
            }},
        };
        
        // Each record pairs a value type with a label and an icon. IncreaseHPDroneBay, for
        // example, shows IncreaseHP with the DamageArea icon. A key appears once, so Get always
        // returns the same record for it.
        FieldsInfoSettingsDic = new Dictionary<FieldsSetups, FieldInfoData>()
        {
            {FieldsSetups.RangeDroneBay, new FieldInfoData()
            {
                    type = FieldsInfoValueType.DroneBayRange,
                    Label = FieldInfoData.LabelType.Range,
                    Icon = FieldInfoData.IconType.MovementSpeed,
            }},
            {FieldsSetups.IncreaseHPDroneBay, new FieldInfoData()
            {
                    type = FieldsInfoValueType.IncreaseHP,
                    Label = FieldInfoData.LabelType.IncreaseHP,
                    Icon = FieldInfoData.IconType.DamageArea
            }},
            {FieldsSetups.TriggerRadius, new FieldInfoData()
            {
                    type = FieldsInfoValueType.Range,
                    Label = FieldInfoData.LabelType.TriggerRadius,
                    Icon = FieldInfoData.IconType.MovementSpeed
            }},
            {FieldsSetups.FavoriteTargetTriggerRadius, new FieldInfoData()
            {
                    type = FieldsInfoValueType.FavoriteTarget,
                    Label = FieldInfoData.LabelType.TriggerRadius,
                    Icon = FieldInfoData.IconType.FavoriteTarget
            }},
            {FieldsSetups.Range, new FieldInfoData()
            {
                    type = FieldsInfoValueType.Range,
                    Label = FieldInfoData.LabelType.Range,
                    Icon = FieldInfoData.IconType.MovementSpeed
            }},
            {FieldsSetups.RangeLength, new FieldInfoData()
            {
                    type = FieldsInfoValueType.Range,
                    Label = FieldInfoData.LabelType.RangeLength,
                    Icon = FieldInfoData.IconType.MovementSpeed
            }},
            {FieldsSetups.IonCannonRange, new FieldInfoData()
            {
                type = FieldsInfoValueType.IonCannonRange,
                Label = FieldInfoData.LabelType.Range,
                Icon = FieldInfoData.IconType.MovementSpeed,
            }},
            {FieldsSetups.DamageType, new FieldInfoData()
            {
                type = FieldsInfoValueType.DamageType,
                Label = FieldInfoData.LabelType.DamageType,
                Icon = FieldInfoData.IconType.DamageType
            }},
            {FieldsSetups.DamageTypeSplash, new FieldInfoData()
            {
                type = FieldsInfoValueType.EffectTypeSplash,
                Label = FieldInfoData.LabelType.DamageType,
                Icon = FieldInfoData.IconType.DamageType
            }},
            {FieldsSetups.DamageTypePrismatic, new FieldInfoData()
            {
                type = FieldsInfoValueType.DamageTypePrismatic,
                Label = FieldInfoData.LabelType.DamageType,
                Icon = FieldInfoData.IconType.DamageType
            }}, 
            {FieldsSetups.Targets, new FieldInfoData()
            {
                type = FieldsInfoValueType.Targets,
                Label = FieldInfoData.LabelType.Targets,
                Icon = FieldInfoData.IconType.Target
            }},
            {FieldsSetups.TargetsIonCannon, new FieldInfoData()
            {
                type = FieldsInfoValueType.TargetsIonCannon,
                Label = FieldInfoData.LabelType.Targets,
                Icon = FieldInfoData.IconType.Target
            }},
            {FieldsSetups.TargetsTrapWithUnits, new FieldInfoData()
            {
                type = FieldsInfoValueType.TargetsTrapWithUnits,
                Label = FieldInfoData.LabelType.Targets,
                Icon = FieldInfoData.IconType.Target
            }},
            {FieldsSetups.FavoriteTarget, new FieldInfoData()
            {
                type = FieldsInfoValueType.FavoriteTarget,
                Label = FieldInfoData.LabelType.FavoriteTarget,
                Icon = FieldInfoData.IconType.FavoriteTarget
            }},
            {FieldsSetups.DamageRadiusBombs, new FieldInfoData()
            {
                type = FieldsInfoValueType.DamageRadiusBombs,
                Label = FieldInfoData.LabelType.DamageRadius,
                Icon = FieldInfoData.IconType.DamageArea
            }},
            {FieldsSetups.MovementSpeed, new FieldInfoData()
            {
                type = FieldsInfoValueType.MovementSpeed,
                Label = FieldInfoData.LabelType.MovementSpeed,
                Icon = FieldInfoData.IconType.MovementSpeed
            }},
            {FieldsSetups.HousingSpace, new FieldInfoData()
            {
                type = FieldsInfoValueType.HousingSpace,
                Label = FieldInfoData.LabelType.HousingSpace,
                Icon = FieldInfoData.IconType.HousingSpace
            }},
            {FieldsSetups.TrainingTime, new FieldInfoData()
            {
                type = FieldsInfoValueType.TrainingTime,
                Label = FieldInfoData.LabelType.TrainingTime,
                Icon = FieldInfoData.IconType.TrainingTime
            }},
            {FieldsSetups.EffectType, new FieldInfoData()
            {
                type = FieldsInfoValueType.DamageType,
                Label = FieldInfoData.LabelType.EffectType,
                Icon = FieldInfoData.IconType.DamageType
            }},
            {FieldsSetups.EffectTypeSingle, new FieldInfoData()
            {
                type = FieldsInfoValueType.EffectTypeSingle,
                Label = FieldInfoData.LabelType.EffectType,
                Icon = FieldInfoData.IconType.DamageType
            }},
            {FieldsSetups.EffectTypeSplash, new FieldInfoData()
            {
                type = FieldsInfoValueType.EffectTypeSplash,
                Label = FieldInfoData.LabelType.EffectType,
                Icon = FieldInfoData.IconType.DamageType
            }},
            {FieldsSetups.EnergyCost, new FieldInfoData()
            {
                type = FieldsInfoValueType.EnergyCost,
                Label = FieldInfoData.LabelType.EnergyCost,
                Icon = FieldInfoData.IconType.Energy
            }},
            {FieldsSetups.AffectTarget, new FieldInfoData()
            {
                type = FieldsInfoValueType.Targets,
                Label = FieldInfoData.LabelType.AffectTargets,
                Icon = FieldInfoData.IconType.Target
            }},
            {FieldsSetups.AffectTargetGround, new FieldInfoData()
            {
                type = FieldsInfoValueType.AffectTargetsGround,
                Label = FieldInfoData.LabelType.AffectTargets,
                Icon = FieldInfoData.IconType.Target
            }},
            {FieldsSetups.AffectTargetGroundAndAir, new FieldInfoData()
            {
                type = FieldsInfoValueType.AffectTargetsAll,
                Label = FieldInfoData.LabelType.AffectTargets,
                Icon = FieldInfoData.IconType.Target
            }},
            {FieldsSetups.AffectTargetPerkAffectsExplosives, new FieldInfoData()
            {
                type = FieldsInfoValueType.AffectTargetsExplosives,
                Label = FieldInfoData.LabelType.AffectTargets,
                Icon = FieldInfoData.IconType.Target
            }},
            {FieldsSetups.AffectTargetsWallsAndBuildings, new FieldInfoData()
            {
                type = FieldsInfoValueType.AffectTargetsWallsAndBuildings,
                Label = FieldInfoData.LabelType.AffectTargets,
                Icon = FieldInfoData.IconType.Target
            }},
            {FieldsSetups.AffectTargetsWalls, new FieldInfoData()
            {
                type = FieldsInfoValueType.AffectTargetsWalls,
                Label = FieldInfoData.LabelType.AffectTargets,
                Icon = FieldInfoData.IconType.Target
            }},
            {FieldsSetups.HeroPerkUnitType, new FieldInfoData()
            {
                type = FieldsInfoValueType.HeroPerkUnitType,
                Label = FieldInfoData.LabelType.HeroPerkUnitType,
                Icon = FieldInfoData.IconType.Unit
            }},
            {FieldsSetups.RagePerkDuration, new FieldInfoData()
            {
                type = FieldsInfoValueType.RagePerkDuration,
                Label = FieldInfoData.LabelType.HeroPerkDuration,
                Icon = FieldInfoData.IconType.TrainingTime
            }},
            {FieldsSetups.TotalAttacksTimePerks, new FieldInfoData()
            {
                type = FieldsInfoValueType.TotalAttacksTimePerks,
                Label = FieldInfoData.LabelType.TotalAttacksTimePerks,
                Icon = FieldInfoData.IconType.TrainingTime
            }},
		    {FieldsSetups.FavoriteTargetTurrelsDefence, new FieldInfoData()
            {
                type = FieldsInfoValueType.FavoriteTargetTurrelsDefence,
                Label = FieldInfoData.LabelType.FavoriteTarget,
                Icon = FieldInfoData.IconType.FavoriteTarget
            }},
            {FieldsSetups.AuraRadius, new FieldInfoData()
            {
                type = FieldsInfoValueType.AuraRadius,
                Label = FieldInfoData.LabelType.RangeLength,
                Icon = FieldInfoData.IconType.MovementSpeed
            }},
            {FieldsSetups.Transformation, new FieldInfoData()
            {
					    type = FieldsInfoValueType.Transformation,
					    Label = FieldInfoData.LabelType.Transformation,
					    Icon = FieldInfoData.IconType.Unit,
                        CustomFormatStringCode = "fbu_damage_x_param_format"
            }},
        };

        // Starts empty. InitializeClassesInfo clears and refills it, so readers see entries only
        // after that call.
        ClassesInfo = new List<Info>();
    }

    /// <summary>
    /// Returns the shared scale record for a kind, or null if the constructor built no entry.
    /// Get(ScalesSettingType.Uranium), for example, yields null.
    /// </summary>
    private LineScaleInfoData Get(ScalesSettingType scalesSettingType)
    {
        // Checks ContainsKey before indexing, because the Dictionary indexer would throw
        // KeyNotFoundException for a missing key.
        if (!LineScalesSettingsDic.ContainsKey(scalesSettingType))
        {
            return null;
        }

        return LineScalesSettingsDic[scalesSettingType];
    }

    /// <summary>
    /// Field counterpart of the scale Get. Returns the shared record, or null for a key without an
    /// entry such as None.
    /// </summary>
    private FieldInfoData Get(FieldsSetups fieldsSetup)
    {
        if (!FieldsInfoSettingsDic.ContainsKey(fieldsSetup))
        {
            return null;
        }

        return FieldsInfoSettingsDic[fieldsSetup];
    }

    /// <summary>
    /// Swaps one field record for another in place, keeping its position. If the target is absent,
    /// it appends the replacement instead. It does nothing when the replacement key has no record.
    /// </summary>
    private void ReplaceFieldInfoOrAdd(List<FieldInfoData> fieldsInfo, FieldsSetups target, FieldsSetups replacement)
    {
        // Looked up first so that a missing replacement leaves the list unchanged instead of
        // inserting null.
        var replacementInfo = Get(replacement);
        if (replacementInfo == null)
        {
            return;
        }

        // IndexOf finds the target through the shared instance held in the table. If Get(target)
        // returned null, the search would look for a null element instead.
        var index = fieldsInfo.IndexOf(Get(target));
        if (index == -1)
        {
            // Target not present: the replacement goes at the end of the list, so the caller still
            // gets it.
            fieldsInfo.Add(replacementInfo);
        }
        else
        {
            // RemoveAt and then Insert at the same index keep the order. A tower list [Range,
            // DamageType, Targets, FavoriteTarget] with target DamageType becomes [Range,
            // DamageTypePrismatic, Targets, FavoriteTarget].
            fieldsInfo.RemoveAt(index);
            fieldsInfo.Insert(index, replacementInfo);
        }
    }

    /// <summary>
    /// Simple holder for a Cost and an optional upgrade-time string.
    /// </summary>
    public class UnitUpgradingInfo
    {
        public Cost Cost;
        public string TimeUpgradeIn;
        
        /// <summary>
        /// timeUpgradeIn defaults to null, so callers may pass only a cost.
        /// </summary>
        public UnitUpgradingInfo(Cost cost, string timeUpgradeIn = null)
        {
            this.Cost = cost;
            TimeUpgradeIn = timeUpgradeIn;
        }
    }
    
    /// <summary>
    /// Public result list, written by the setup methods in the order InitializeClassesInfo calls
    /// them. Entries are told apart only by ClassName.
    /// </summary>
    public List<Info> ClassesInfo;

    /// <summary>
    /// Set at the end of InitializeClassesInfo and cleared by ReinitializeClassesInfo. While it is
    /// true, further initialize calls return at once.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Forces a rebuild by dropping the flag first. ClassesInfo is cleared and every setup runs
    /// again, which picks up changed results such as Feature.EnableCinemaDirector.
    /// </summary>
    public void ReinitializeClassesInfo()
    {
        _initialized = false;
        InitializeClassesInfo();
    }

    /// <summary>
    /// Builds every Info entry once. The guard keeps repeat calls from re-running the setups, which
    /// all append, and ending up with duplicate entries.
    /// </summary>
    public void InitializeClassesInfo()
    {
        if (_initialized)
        {
            return;
        }
        
        // Clearing first means a forced rebuild replaces the old entries instead of adding a
        // second copy of each.
        ClassesInfo.Clear();

        // The three resource producers each add an "info" entry and a plain entry with hitpoints,
        // capacity and production-rate lines.
        UraniumReactorInit();
        MineralExtractorInit();
        GoldOreExtractorInit();
        // The same setup is called for two ids, so each id gets its own pair of entries built from
        // identical lists.
        UraniumCollectorInit(30200.ToString());
        UraniumCollectorInit(31200.ToString());
        MineralStorageInit(30400.ToString());
        MineralStorageInit(31300.ToString());
        GoldOreStorageInit(30600.ToString());
        GoldOreStorageInit(31400.ToString());

        // Building setups follow. Some add only one entry: DroneBayInit adds only the "info" entry
        // and FactoryInit only the plain one.
        DroneBayInit();
        SquadInit();
        LaboratoryInit();
        TechLabInit();
        FactoryInit();
        UnitsLabInit();
        AuroraInit();
        WallInit();
        ShipInit();
        MilitaryBaseInit();
        CommandCenterInit();
        // Towers without getters fall back to GetTowerFieldList and GetTowerScaleList.
        SetupTower(10100.ToString());
        SetupTower(10200.ToString());
        SetupTower(10400.ToString());
        SetupTower(10300.ToString());
        SetupTower(10500.ToString());
        SetupTower(10600.ToString());
        // Passing method groups as getters replaces the default lists. The getters are called
        // separately for each entry, so the two entries never share a list.
        SetupTower(10800.ToString(), GetIonCannonFieldList, GetIonCannonScaleList);
        SetupTower(10900.ToString(), GetAirDisruptorFieldList, GetAirDisruptorScaleList);
        // Null for the field getter keeps the default tower fields, while the scale list is
        // replaced.
        SetupTower(19100.ToString(), null, GetBouncerScaleList);
        // These two call SetupTower themselves and then edit the entries it produced, so they must
        // not be replaced by a plain SetupTower call.
        SetupPrismatic();
        SetupDevastator();
        // Bombs use GetBombFieldList and GetBombScaleList unless a getter is given. Ids 16100 and
        // 17100 swap only the scale list.
        SetupBomb(12100.ToString());
        SetupBomb(16100.ToString(), null, GetElectronicWarfareScaleList);
        SetupBomb(14100.ToString());
        // SetupBallisticMissile and SetupBombshell both build on SetupBomb and then drop the
        // DamageRadiusBombs field. SetupBombshell also inserts a DamageRadius scale line.
        SetupBallisticMissile();
        SetupBombshell();
        SetupBomb(17100.ToString(), null, GetHalloweenBombScaleList);
        SetupTrapWithUnits();
        // Statues get only an "info" entry, with no lists assigned here.
        SetupStatue(5000.ToString());
        SetupStatue(5100.ToString());
        SetupStatue(5200.ToString());
        SetupStatue(5300.ToString());
        // Units default to damage per second, hitpoints and cost, plus the six-field unit list.
        // The optional getters replace either list.
        SetupUnit(100.ToString());
        SetupUnit(200.ToString());
        SetupUnit(300.ToString());
        SetupUnit(400.ToString());
        SetupUnit(500.ToString());
        SetupUnit(600.ToString());
        SetupUnit(700.ToString());
        SetupUnit(800.ToString(), null, GetUnitHealerScaleList);
        SetupUnit(900.ToString());
        SetupUnit(1000.ToString());
        SetupUnit(1700.ToString(), GetRavenFieldList);
        SetupUnit(1800.ToString());
        // These units swap the cost line for CostGoldOre but keep the default fields. Id 1600 also
        // swaps its fields for GeBlastFieldList.
        SetupUnit(1100.ToString(), null, GetUnitGoldOreCostScaleList);
        SetupUnit(1200.ToString(), null, GetUnitGoldOreCostScaleList);
        SetupUnit(1150.ToString(), null, GetUnitGoldOreCostScaleList);
        SetupUnit(1600.ToString(), GeBlastFieldList, GetUnitGoldOreCostScaleList);
        SetupHercules();
        // The fourth argument is applied to both entries before their lists are set. Here it hides
        // the upgrade button and time and installs the standard title.
        SetupUnit(18200.ToString(), GetTrapUnitsFieldList, GetTrapUnitsScaleList, TrapUnitsCustomInfo);
        SetupUnit(18300.ToString(), GetTrapUnitsFieldList, GetTrapUnitsScaleList, TrapUnitsCustomInfo);
        SetupSeeres();
        SetupMoros();
        // Perk entries show their model only when Feature.EnableCinemaDirector() is true at setup
        // time.
        SetupAirStrikeAndSpotPerk(2000.ToString());
        SetupAirStrikeAndSpotPerk(2200.ToString());
        SetupHealingPerk();
        SetupFreezeBombPerk();
        SetupMapSensingPerk();
        SetupSteamPerk();
        SetupAcceleratorPerk();
        SetupNuclearStrikePerk();
        SetupDestabilizePerk();
        SetupFocusPerk();
        // Each hero pair is followed by its perk pair. The perk's ClassForModel is set to the id
        // of the hero just registered: 7000 gets 6000, 7100 gets 6100, 7200 gets 6200.
        SetupHero(6000.ToString());
        SetupRagePerk();
        SetupHero(6100.ToString());
        SetupDefencePerk();
        SetupHero(6200.ToString());
        SetupPolarizationPerk();

        // Set only after every setup has run.
        _initialized = true;
    }
    
    /// <summary>
    /// Adds two entries with the same three scale lines. The "info" name and the plain id name are
    /// the two forms that lookups by ClassName can match.
    /// </summary>
    private void UraniumReactorInit()
    {
        // Each entry gets its own new list, even though the records inside are the shared table
        // instances.
        ClassesInfo.Add(new Info
        {
            ClassName = 30100 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityUraniumReactor),
                Get(ScalesSettingType.ProductionRateUranium),
            }
        });
        
        // Same content as the "info" entry. The ClassName uses the id's ToString() form, with no
        // suffix.
        ClassesInfo.Add(new Info
        {
            ClassName = 30100.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityUraniumReactor),
                Get(ScalesSettingType.ProductionRateUranium),
            }
        });
    }
    
    /// <summary>
    /// Same structure as UraniumReactorInit, using the minerals extractor capacity and production
    /// lines.
    /// </summary>
    private void MineralExtractorInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 30300 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityMineralsExtractor),
                Get(ScalesSettingType.ProductionRateMinerals),
            }
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = 30300.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityMineralsExtractor),
                Get(ScalesSettingType.ProductionRateMinerals),
            }
        });
    }

    /// <summary>
    /// Same structure again, using the gold ore extractor capacity and production lines.
    /// </summary>
    private void GoldOreExtractorInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 30500 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityGoldOreExtractor),
                Get(ScalesSettingType.ProductionRateGoldOre),
            }
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = 30500.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityGoldOreExtractor),
                Get(ScalesSettingType.ProductionRateGoldOre),
            }
        });
    }
    
    /// <summary>
    /// Storage pairs carry only hitpoints and the MaxStored-based capacity line. They also set
    /// FillPathForModelForStorages as the model path callback.
    /// </summary>
    private void UraniumCollectorInit(string classId)
    {
        ClassesInfo.Add(new Info
        {
            ClassName = classId + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityUranium),
            },
            FillPathForModelDelegate = FillPathForModelForStorages
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = classId,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityUranium),
            },
            FillPathForModelDelegate = FillPathForModelForStorages
        });
    }
    
    /// <summary>
    /// Mirror of UraniumCollectorInit using CapacityMinerals. Called once for each of two ids.
    /// </summary>
    private void MineralStorageInit(string classId)
    {
        ClassesInfo.Add(new Info
        {
            ClassName = classId + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityMinerals),
            },
            FillPathForModelDelegate = FillPathForModelForStorages
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = classId,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityMinerals),
            },
            FillPathForModelDelegate = FillPathForModelForStorages
        });
    }
    
    /// <summary>
    /// Mirror of UraniumCollectorInit using CapacityGoldOre. Called once for each of two ids.
    /// </summary>
    private void GoldOreStorageInit(string classId)
    {
        ClassesInfo.Add(new Info
        {
            ClassName = classId + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityGoldOre),
            },
            FillPathForModelDelegate = FillPathForModelForStorages
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = classId,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.CapacityGoldOre),
            },
            FillPathForModelDelegate = FillPathForModelForStorages
        });
    }
    
    /// <summary>
    /// Adds only an "info" entry. Its custom description lambda ignores both of its arguments and
    /// always asks L10N for the key built from the id followed by "r8".
    /// </summary>
    private void DroneBayInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 80100 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.RangeDroneBay),
                Get(FieldsSetups.IncreaseHPDroneBay),
            },
            GetCustomDescription = (obj, currentObjectData) => 
                L10N.GetLocalizedL10NInfo($"{80100}r8", false)
        });
    }
    
    /// <summary>
    /// The "info" entry shows the units inside the squad in a removable scroll with Cancel and
    /// Remove buttons. The plain entry shows capacity instead. Both use TriggerRadius, which
    /// displays the Range value type.
    /// </summary>
    private void SquadInit()
    {
        // DescriptionType is None here, unlike the UnderBorders plain entry, and
        // RemoveAvailableTechnologyItemsMode turns the scroll into a list of removable items.
        ClassesInfo.Add(new Info
        {
            ClassName = 45200 + "info",
            DescriptionType = Info.Description.None,
            ShowModel = true,
            LineScalesIsShort = true,
            ScrollType = Info.InfoScroll.UnitsAndTechnologies,
            ScrollLabel = Info.ScrollLabelType.UnitsInside,
            RemoveAvailableTechnologyItemsMode = true,
            CancelButtonText = Info.CustomLabelType.Cancel,
            YesButtonText = Info.CustomLabelType.Remove,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.UnitsInsideSquad),
                Get(ScalesSettingType.HitpointsRed),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.TriggerRadius),
            }
        });
        
        // Uses UnitsCapacitySquad instead of UnitsInsideSquad.
        ClassesInfo.Add(new Info
        {
            ClassName = 45200.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.UnitsCapacitySquad),
                Get(ScalesSettingType.HitpointsRed),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.TriggerRadius),
            }
        });
    }
    
    /// <summary>
    /// Both entries show a single hitpoints line.
    /// </summary>
    private void LaboratoryInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 70100 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
            }
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = 70100.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
            }
        });
    }
    
    /// <summary>
    /// Only the "info" entry sets ShowCrystalsInfoPanel. Both entries list hitpoints and
    /// MaxStatues.
    /// </summary>
    private void TechLabInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 75100 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            ShowCrystalsInfoPanel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.MaxStatues),
            }
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = 75100.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.MaxStatues),
            }
        });
    }
    
    /// <summary>
    /// Registers only the plain id, with no scale lines or fields: a centred description and a
    /// scroll labelled AvailableTechnology.
    /// </summary>
    private void FactoryInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 50100.ToString(),
            DescriptionType = Info.Description.InsideBorderCenter,
            ShowModel = true,
            ScrollType = Info.InfoScroll.UnitsAndTechnologies,
            ScrollLabel = Info.ScrollLabelType.AvailableTechnology
        });
    }

    /// <summary>
    /// Both entries show the LabUnits scroll. The labels differ: AvailableTechnology on the "info"
    /// entry, NewTechnology on the plain entry.
    /// </summary>
    private void UnitsLabInit()
    {
        // Only the "info" entry sets GetCodeForRendererFromObject.
        ClassesInfo.Add(new Info
        {
            ClassName = 50200.ToString() + "info",
            DescriptionType = Info.Description.InsideBorderCenter,
            ShowModel = true,
            GetCodeForRendererFromObject = true,
            ScrollType = Info.InfoScroll.LabUnits,
            ScrollLabel = Info.ScrollLabelType.AvailableTechnology
        });
        
        // The plain entry's title callback returns BuildToTitleText only for an object of the lab
        // builder type that is not yet upgraded. In every other case it returns an empty string.
        ClassesInfo.Add(new Info
        {
            ClassName = 50200.ToString(),
            DescriptionType = Info.Description.InsideBorderCenter,
            ShowModel = true,
            ScrollType = Info.InfoScroll.LabUnits,
            ScrollLabel = Info.ScrollLabelType.NewTechnology,
            GetCustomTitle = (obj, currentObjectData, localizedObjName) =>
            {
                // An empty string is the default result, used when the object is of another type
                // or already upgraded.
                var custom = "";
                // "is var" always matches, so the null check after it does the real type test: a
                // failed cast gives null and skips the branch.
                if ((obj as UnitsLabBuilderMapObject) is var labBuilderMapObject &&
                    labBuilderMapObject != null &&
                    labBuilderMapObject.IsUpgraded() == false)
                {
                    custom = GlobalConstants.FormBuildingUpgradeConstants.BuildToTitleText;
                }

                return custom;
            }
        });
    }

    /// <summary>
    /// Same layout as UnitsLabInit, with the AuroraPerks scroll and a title callback that checks
    /// the aurora builder type.
    /// </summary>
    private void AuroraInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 90300.ToString() + "info",
            DescriptionType = Info.Description.InsideBorderCenter,
            ShowModel = true,
            GetCodeForRendererFromObject = true,
            ScrollType = Info.InfoScroll.AuroraPerks,
            ScrollLabel = Info.ScrollLabelType.AvailableTechnology
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = 90300.ToString(),
            DescriptionType = Info.Description.InsideBorderCenter,
            ShowModel = true,
            ScrollType = Info.InfoScroll.AuroraPerks,
            ScrollLabel = Info.ScrollLabelType.NewTechnology,
            GetCustomTitle = (obj, currentObjectData, localizedObjName) =>
            {
                var custom = "";
                // As in UnitsLabInit, "is var" always matches, and the null check after it rejects
                // objects of any other type.
                if ((obj as AuroraBuilderMapObject) is var auroraBuilderMapObject &&
                    auroraBuilderMapObject != null &&
                    auroraBuilderMapObject.IsUpgraded() == false)
                {
                    custom = GlobalConstants.FormBuildingUpgradeConstants.BuildToTitleText;
                }

                return custom;
            }
        });
    }

    /// <summary>
    /// Both entries show a single hitpoints line.
    /// </summary>
    private void WallInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 20100 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
            }
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = 20100.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
            }
        });
    }
    
    /// <summary>
    /// Both entries use the Perks scroll and a bottom-of-border description. The "info" entry shows
    /// EnergyCapacityInfo and the plain entry shows EnergyCapacity.
    /// </summary>
    private void ShipInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 90100 + "info",
            DescriptionType = Info.Description.InsideBorderBottom,
            ShowModel = true,
            ScrollType = Info.InfoScroll.Perks,
            ScrollLabel = Info.ScrollLabelType.AvailableTechnology,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.EnergyCapacityInfo),
            }
        });
        
        // EnergyCapacity reads "energy_limit". The "info" entry's EnergyCapacityInfo has no
        // property and relies on its tag.
        ClassesInfo.Add(new Info
        {
            ClassName = 90100.ToString(),
            DescriptionType = Info.Description.InsideBorderBottom,
            ShowModel = true,
            ScrollType = Info.InfoScroll.Perks,
            ScrollLabel = Info.ScrollLabelType.NewTechnology,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.EnergyCapacity),
            }
        });
    }
    
    /// <summary>
    /// The "info" entry sets no DescriptionType. It lists built units in a removable scroll and
    /// shows UnitsReady. The plain entry shows UnitsCapacity, which reads "MaxLimit".
    /// </summary>
    private void MilitaryBaseInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 60100 + "info",
            ShowModel = true,
            ScrollType = Info.InfoScroll.UnitsAndTechnologies,
            ScrollLabel = Info.ScrollLabelType.UnitsBuilt,
            RemoveAvailableTechnologyItemsMode = true,
            CancelButtonText = Info.CustomLabelType.Cancel,
            YesButtonText = Info.CustomLabelType.Remove,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.UnitsReady),
            }
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = 60100.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.UnitsCapacity),
            }
        });
    }
    
    /// <summary>
    /// The plain entry sets no DescriptionType and adds a NewTechnology scroll. Both entries show
    /// hitpoints and the percentage line for resources under attack.
    /// </summary>
    private void CommandCenterInit()
    {
        ClassesInfo.Add(new Info
        {
            ClassName = 40100 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.ResourcesCapacityUnderAttack),
            }
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = 40100.ToString(),
            ShowModel = true,
            ScrollType = Info.InfoScroll.UnitsAndTechnologies,
            ScrollLabel = Info.ScrollLabelType.NewTechnology,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.HitpointsRed),
                Get(ScalesSettingType.ResourcesCapacityUnderAttack),
            }
        });
    }
    
    
    /// <summary>
    /// Replaces the default tower fields: IonCannonRange takes the place of Range, and
    /// TargetsIonCannon takes the place of Targets.
    /// </summary>
    private List<FieldInfoData> GetIonCannonFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.IonCannonRange));
        fieldsInfo.Add(Get(FieldsSetups.DamageType));
        fieldsInfo.Add(Get(FieldsSetups.TargetsIonCannon));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));

        return fieldsInfo;
    }
    
    /// <summary>
    /// Keeps the two default tower lines and adds LoadingCost as a third.
    /// </summary>
    private List<LineScaleInfoData> GetIonCannonScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));
        lineScales.Add(Get(ScalesSettingType.LoadingCost));

        return lineScales;
    }
    
    /// <summary>
    /// Keeps the two default tower lines and adds TargetsCount.
    /// </summary>
    private List<LineScaleInfoData> GetBouncerScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));
        lineScales.Add(Get(ScalesSettingType.TargetsCount));

        return lineScales;
    }
    
    /// <summary>
    /// Three fields: RangeLength, which shows the Range value type, then Targets and
    /// FavoriteTarget. The list has no DamageType field.
    /// </summary>
    private List<FieldInfoData> GetAirDisruptorFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.RangeLength));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));

        return fieldsInfo;
    }
    
    /// <summary>
    /// Replaces the damage line with RangeOfMotion, which reads "disrupt_distance", and keeps
    /// hitpoints.
    /// </summary>
    private List<LineScaleInfoData> GetAirDisruptorScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.RangeOfMotion));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));

        return lineScales;
    }

    /// <summary>
    /// Default tower fields, in the order they are displayed. SetupPrismatic relies on DamageType
    /// being present here so that it is replaced in place.
    /// </summary>
    private List<FieldInfoData> GetTowerFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.Range));
        fieldsInfo.Add(Get(FieldsSetups.DamageType));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));

        return fieldsInfo;
    }
    
    /// <summary>
    /// Default tower scales: damage per second, then hitpoints.
    /// </summary>
    private List<LineScaleInfoData> GetTowerScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));

        return lineScales;
    }
    
    /// <summary>
    /// Adds an "info" entry and a plain entry. Each getter, or the default list builder, is called
    /// once per entry, so later edits to one entry's list do not affect the other.
    /// </summary>
    private void SetupTower(string classId,
        FieldListGetter fieldListGetter = null, ScaleListGetter scaleListGetter = null)
    {
        // Each getter call here builds a new list for the "info" entry.
        ClassesInfo.Add(new Info
        {
            ClassName = classId + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScalesIsShort = true, 
            LineScaleInfoDataList = scaleListGetter != null ? scaleListGetter() : GetTowerScaleList(),
            FieldInfoDataList = fieldListGetter != null ? fieldListGetter() : GetTowerFieldList()
        });
        
        // A second call builds another new list for the plain entry. This is why SetupBombshell's
        // Insert adds one line to each entry rather than two to a single shared list.
        ClassesInfo.Add(new Info
        {
            ClassName = classId,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScalesIsShort = true,
            LineScaleInfoDataList = scaleListGetter != null ? scaleListGetter() : GetTowerScaleList(),
            FieldInfoDataList = fieldListGetter != null ? fieldListGetter() : GetTowerFieldList()
        });
    }
    
    /// <summary>
    /// Registers the tower with default lists, then edits both entries: the scales become
    /// PrismaticDamage, HitpointsBlue and LoadingCostGoldOre, and DamageType is swapped for
    /// DamageTypePrismatic.
    /// </summary>
    private void SetupPrismatic()
    {
        var turretId = 10700;
        
        var classId = turretId.ToString();
        var classIdInfo = turretId + "info";
        
        // Must come first, because the Find calls below look up the entries this call creates.
        SetupTower(classId);
        
        // Find returns the first entry with a matching name. That is the one just added, as long
        // as no earlier setup registered the same name.
        var prismaticTowerInfo = ClassesInfo.Find((el) => el.ClassName == classIdInfo);

        if (prismaticTowerInfo != null)
        {
            // The old list came from GetTowerScaleList and belongs to this entry alone. It is
            // emptied and then replaced by a new list.
            prismaticTowerInfo.LineScaleInfoDataList?.Clear();
            prismaticTowerInfo.LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.PrismaticDamage),
                Get(ScalesSettingType.HitpointsBlue),
                Get(ScalesSettingType.LoadingCostGoldOre)
            };

            // Guarded because ReplaceFieldInfoOrAdd would throw on a null list. SetupTower always
            // assigns one here.
            if (prismaticTowerInfo.FieldInfoDataList != null)
            {
                // With the default tower fields, DamageType sits at index 1 and is replaced there,
                // so the order Range, type, Targets, FavoriteTarget stays the same.
                ReplaceFieldInfoOrAdd(
                    prismaticTowerInfo.FieldInfoDataList,
                    FieldsSetups.DamageType,
                    FieldsSetups.DamageTypePrismatic
                );
            }
        }
        
        // The same edits are repeated for the plain-id entry, which has its own list objects.
        var prismaticTower = ClassesInfo.Find((el) => el.ClassName == classId);
        
        if (prismaticTower != null)
        {
            prismaticTower.LineScaleInfoDataList?.Clear();
            prismaticTower.LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.PrismaticDamage),
                Get(ScalesSettingType.HitpointsBlue),
                Get(ScalesSettingType.LoadingCostGoldOre)
            };
            
            if (prismaticTower.FieldInfoDataList != null)
            {
                ReplaceFieldInfoOrAdd(
                    prismaticTower.FieldInfoDataList,
                    FieldsSetups.DamageType,
                    FieldsSetups.DamageTypePrismatic
                );
            }
        }
    }

    /// <summary>
    /// Same pattern as SetupPrismatic, using DevastatorDamage and the uranium LoadingCost. It
    /// leaves the default field list, DamageType included, unchanged.
    /// </summary>
    private void SetupDevastator()
    {
        var turretId = 11000;
        
        var classId = turretId.ToString();
        var classIdInfo = turretId + "info";
        
        SetupTower(classId);
        
        var devastatorTowerInfo = ClassesInfo.Find((el) => el.ClassName == classIdInfo);

        if (devastatorTowerInfo != null)
        {
            devastatorTowerInfo.LineScaleInfoDataList?.Clear();
            devastatorTowerInfo.LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.DevastatorDamage),
                Get(ScalesSettingType.HitpointsBlue),
                Get(ScalesSettingType.LoadingCost)
            };
        }
        
        var devastatorTower = ClassesInfo.Find((el) => el.ClassName == classId);
        
        if (devastatorTower != null)
        {
            devastatorTower.LineScaleInfoDataList?.Clear();
            devastatorTower.LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.DevastatorDamage),
                Get(ScalesSettingType.HitpointsBlue),
                Get(ScalesSettingType.LoadingCost)
            };
        }
    }
    
    /// <summary>
    /// Default bomb fields. DamageRadiusBombs is second, and SetupBallisticMissile and
    /// SetupBombshell remove it by its value type.
    /// </summary>
    private List<FieldInfoData> GetBombFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.TriggerRadius));
        fieldsInfo.Add(Get(FieldsSetups.DamageRadiusBombs));
        fieldsInfo.Add(Get(FieldsSetups.DamageType));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));

        return fieldsInfo;
    }
    
    /// <summary>
    /// Default bomb scales: damage per shot, then rearm cost. SetupBombshell inserts DamageRadius
    /// between these two.
    /// </summary>
    private List<LineScaleInfoData> GetBombScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerShort));
        lineScales.Add(Get(ScalesSettingType.Rearm));

        return lineScales;
    }
    
    /// <summary>
    /// The default bomb scales with MaxDmgLimit appended.
    /// </summary>
    private List<LineScaleInfoData> GetElectronicWarfareScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerShort));
        lineScales.Add(Get(ScalesSettingType.Rearm));
        lineScales.Add(Get(ScalesSettingType.MaxDmgLimit));

        return lineScales;
    }
    
    /// <summary>
    /// A single damage-per-shot line, with no rearm line.
    /// </summary>
    private List<LineScaleInfoData> GetHalloweenBombScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerShort));

        return lineScales;
    }

    /// <summary>
    /// Applied by SetupUnit before the lists are set. It hides the upgrade button and upgrade time,
    /// and takes the title from the localized name or the object's "Name" value.
    /// </summary>
    private void TrapUnitsCustomInfo(Info setup)
    {
        setup.DontShowUpgradeButton = true;
        setup.DontShowUpgradeTime = true;
        setup.GetCustomTitle = GetStandartInfoTitle;
    }

    /// <summary>
    /// Sets only the under-fields button and its TrapUnits label, so the assignments that follow in
    /// SetupTrapWithUnits do not overwrite it.
    /// </summary>
    private void SetTrapWithUnitsCustomInfo(Info setup)
    {
        setup.ShowUnderFieldsInfoButton = true;
        setup.UnderFieldsInfoButtonText = Info.CustomLabelType.TrapUnits;
    }

    /// <summary>
    /// Trap fields: TriggerRadius, shown with the Range value type, then TargetsTrapWithUnits and
    /// FavoriteTarget.
    /// </summary>
    private List<FieldInfoData> GetTrapWithUnitsFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.TriggerRadius));
        fieldsInfo.Add(Get(FieldsSetups.TargetsTrapWithUnits));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));

        return fieldsInfo;
    }

    /// <summary>
    /// TrapUnitsCount reads "AttacksBeforeDie", followed by the rearm cost.
    /// </summary>
    private List<LineScaleInfoData> GetTrapWithUnitsScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.TrapUnitsCount));
        lineScales.Add(Get(ScalesSettingType.Rearm));

        return lineScales;
    }
    
    /// <summary>
    /// Builds the pair one property at a time, not with an initializer. The custom setter runs
    /// first and the remaining fields are assigned after it.
    /// </summary>
    private void SetupTrapWithUnits()
    {
        // Read once, so both entries agree on ShowModel even if the feature result changes during
        // the call.
        var cinemaEnable = Feature.EnableCinemaDirector();

        var setup = new Info();
        SetTrapWithUnitsCustomInfo(setup);
        setup.ClassName = 18100 + "info";
        setup.DescriptionType = Info.Description.UnderBorders;
        setup.ShowModel = cinemaEnable;
        setup.LineScalesIsShort = true;
        setup.LineScaleInfoDataList = GetTrapWithUnitsScaleList();
        setup.FieldInfoDataList = GetTrapWithUnitsFieldList();
        // The model path is filled per object by the callback below, so the path is not fixed
        // here.
        setup.FillPathForModelDelegate = FillPathForModelTrapWithUnits;
        ClassesInfo.Add(setup);
        
        // A new Info is created for the plain entry. Reusing the first object would make both list
        // slots point to one entry.
        setup = new Info();
        SetTrapWithUnitsCustomInfo(setup);
        setup.ClassName = 18100.ToString();
        setup.DescriptionType = Info.Description.UnderBorders;
        setup.ShowModel = cinemaEnable;
        setup.LineScalesIsShort = true;
        setup.LineScaleInfoDataList = GetTrapWithUnitsScaleList();
        setup.FieldInfoDataList = GetTrapWithUnitsFieldList();
        setup.FillPathForModelDelegate = FillPathForModelTrapWithUnits;
        ClassesInfo.Add(setup);
    }

    /// <summary>
    /// Picks the cutscene model path from the live object. It leaves setup unchanged when obj is
    /// not a TrapWithUnitsBattleMapObject.
    /// </summary>
    private void FillPathForModelTrapWithUnits(MapObject obj, Info setup)
    {
        // "is var" always matches, so trapObj is null exactly when the cast fails, and the method
        // returns before dereferencing it.
        if (((obj as TrapWithUnitsBattleMapObject) is var trapObj &&
            trapObj == null))
        {
            return;
        }

        // For an object whose ClassId is 18100, the path becomes "Cutscenes/18100.Air" when it can
        // attack air, and "Cutscenes/18100.Ground" otherwise.
        if (trapObj.CanAttackAir())
        {
            setup.PathForModel = $"Cutscenes/{obj.ClassId}.Air";
        }
        else
        {
            setup.PathForModel = $"Cutscenes/{obj.ClassId}.Ground";
        }
    }

    /// <summary>
    /// Same two-entry pattern as SetupTower, using the bomb defaults. Each entry gets its own lists
    /// from a separate getter call.
    /// </summary>
    private void SetupBomb(string classId,
        FieldListGetter fieldListGetter = null, ScaleListGetter scaleListGetter = null)
    {
        ClassesInfo.Add(new Info
        {
            ClassName = classId + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScalesIsShort = true, 
            LineScaleInfoDataList =
                scaleListGetter != null ? scaleListGetter() : GetBombScaleList(),
            FieldInfoDataList =
                fieldListGetter != null ? fieldListGetter() : GetBombFieldList()
        });
        
        ClassesInfo.Add(new Info
        {
            ClassName = classId,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true, 
            LineScalesIsShort = true,
            LineScaleInfoDataList =
                scaleListGetter != null ? scaleListGetter() : GetBombScaleList(),
            FieldInfoDataList =
                fieldListGetter != null ? fieldListGetter() : GetBombFieldList()
        });
    }
    
    /// <summary>
    /// Registers a default bomb and then removes the DamageRadiusBombs field from both entries.
    /// What remains is TriggerRadius, DamageType, Targets and FavoriteTarget.
    /// </summary>
    private void SetupBallisticMissile()
    {
        var classId = 15100.ToString();
        var classIdInfo = classId + "info";
        
        SetupBomb(classId);
        
        var missileInfo = ClassesInfo.Find((el) => el.ClassName == classIdInfo);

        if (missileInfo != null)
        {
            // Matches on the value type, not on the record reference. The lambda reads el.type, so
            // it relies on the list holding no null records, which is true for GetBombFieldList.
            var scaleRadius = missileInfo.FieldInfoDataList.Find((el) => (el.type == FieldsInfoValueType.DamageRadiusBombs));
            
            if (scaleRadius != null)
                missileInfo.FieldInfoDataList.Remove(scaleRadius);
        }
        
        // The same removal is applied to the plain entry's separate list.
        missileInfo = ClassesInfo.Find((el) => el.ClassName == classId);

        if (missileInfo != null)
        {
            var scaleRadius = missileInfo.FieldInfoDataList.Find((el) => (el.type == FieldsInfoValueType.DamageRadiusBombs));
            
            if (scaleRadius != null)
                missileInfo.FieldInfoDataList.Remove(scaleRadius);
        }
    }
    
    /// <summary>
    /// Like SetupBallisticMissile, it drops the radius field. It also adds the DamageRadius scale
    /// line, so the radius appears as a scale rather than a field.
    /// </summary>
    private void SetupBombshell()
    {
        var classId = 13100.ToString();
        var classIdInfo = classId + "info";
        
        SetupBomb(classId);
        
        var missileInfo = ClassesInfo.Find((el) => el.ClassName == classIdInfo);

        if (missileInfo != null)
        {
            var scaleRadius = missileInfo.FieldInfoDataList.Find((el) => (el.type == FieldsInfoValueType.DamageRadiusBombs));
            
            if (scaleRadius != null)
                missileInfo.FieldInfoDataList.Remove(scaleRadius);
            
            
            // Insert at index 1 turns [DamagePerShort, Rearm] into [DamagePerShort, DamageRadius,
            // Rearm]. It needs at least one existing element, which the default bomb list has.
            missileInfo.LineScaleInfoDataList.Insert(1, Get(ScalesSettingType.DamageRadius));
        }
        
        missileInfo = ClassesInfo.Find((el) => el.ClassName == classId);

        if (missileInfo != null)
        {
            var scaleRadius = missileInfo.FieldInfoDataList.Find((el) => (el.type == FieldsInfoValueType.DamageRadiusBombs));
            
            if (scaleRadius != null)
                missileInfo.FieldInfoDataList.Remove(scaleRadius);

            
            // Repeated for the plain entry, whose list is separate, so each list gains exactly one
            // line.
            missileInfo.LineScaleInfoDataList.Insert(1, Get(ScalesSettingType.DamageRadius));

        }
    }
    
    
    
    /// <summary>
    /// Default unit scales: damage per second, hitpoints, uranium-icon cost.
    /// </summary>
    private List<LineScaleInfoData> GetUnitScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));
        lineScales.Add(Get(ScalesSettingType.Cost));

        return lineScales;
    }
    
    /// <summary>
    /// The unit scales without a cost line.
    /// </summary>
    private List<LineScaleInfoData> GetTrapUnitsScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));

        return lineScales;
    }
    
    /// <summary>
    /// The unit scales with RepairsPerSecond in place of the damage line. It reads the same
    /// "Damage" property under a repairs label.
    /// </summary>
    private List<LineScaleInfoData> GetUnitHealerScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.RepairsPerSecond));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));
        lineScales.Add(Get(ScalesSettingType.Cost));

        return lineScales;
    }
    
    /// <summary>
    /// The unit scales with CostGoldOre in place of Cost.
    /// </summary>
    private List<LineScaleInfoData> GetUnitGoldOreCostScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));
        lineScales.Add(Get(ScalesSettingType.CostGoldOre));

        return lineScales;
    }
    
    /// <summary>
    /// Adds DamageAfterDeath, which reads "DmgOnDeath", ahead of the gold ore cost.
    /// </summary>
    private List<LineScaleInfoData> GetHerculesScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));
        lineScales.Add(Get(ScalesSettingType.DamageAfterDeath));
        lineScales.Add(Get(ScalesSettingType.CostGoldOre));

        return lineScales;
    }
    
    /// <summary>
    /// Hercules lines without any cost line, used for the second Hercules pair.
    /// </summary>
    private List<LineScaleInfoData> GetHerculesSpecialScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));
	    lineScales.Add(Get(ScalesSettingType.DamageAfterDeath));

        return lineScales;
    }
    
    /// <summary>
    /// Turns on the under-fields button with the WithoutShield label and sets the narrower widget
    /// gap. Hercules uses the default six-entry unit field list.
    /// </summary>
    private void SetHerculesCustomInfo(Info setup)
    {
        setup.ShowUnderFieldsInfoButton = true;
        setup.UnderFieldsInfoButtonText = Info.CustomLabelType.WithoutShield;
        setup.OffsetBetweenFieldInfoWidgets = OffsetBetween6FieldsInfoWidgetsWithButton;
    }

    /// <summary>
    /// Default six fields for units. The order here is the display order.
    /// </summary>
    private List<FieldInfoData> GetUnitFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.MovementSpeed));
        fieldsInfo.Add(Get(FieldsSetups.DamageType));
        fieldsInfo.Add(Get(FieldsSetups.HousingSpace));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));
        fieldsInfo.Add(Get(FieldsSetups.TrainingTime));
        
        return fieldsInfo;
    }
    
    /// <summary>
    /// The default unit fields with Transformation inserted before TrainingTime, giving seven
    /// entries.
    /// </summary>
    private List<FieldInfoData> GetRavenFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.MovementSpeed));
        fieldsInfo.Add(Get(FieldsSetups.DamageType));
        fieldsInfo.Add(Get(FieldsSetups.HousingSpace));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));
	    fieldsInfo.Add(Get(FieldsSetups.Transformation));
        fieldsInfo.Add(Get(FieldsSetups.TrainingTime));
        
        return fieldsInfo;
    }
    
    /// <summary>
    /// The default unit fields with DamageTypeSplash in place of DamageType.
    /// </summary>
    private List<FieldInfoData> GeBlastFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.MovementSpeed));
        fieldsInfo.Add(Get(FieldsSetups.DamageTypeSplash));
        fieldsInfo.Add(Get(FieldsSetups.HousingSpace));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));
        fieldsInfo.Add(Get(FieldsSetups.TrainingTime));
        
        return fieldsInfo;
    }
    /// <summary>
    /// The default unit fields without TrainingTime, five entries in all.
    /// </summary>
    private List<FieldInfoData> GetTrapUnitsFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.MovementSpeed));
        fieldsInfo.Add(Get(FieldsSetups.DamageType));
        fieldsInfo.Add(Get(FieldsSetups.HousingSpace));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));

        return fieldsInfo;
    }

    /// <summary>
    /// Used as the infoCustomSetter for the second Hercules pair, so it runs on both entries. It
    /// hides the upgrade button only on the one whose ClassName lacks "info".
    /// </summary>
    private void HerculesSpecialInfoSetter(Info info)
    {
        // "1350info" contains "info" and keeps the button, while "1350" does not and gets
        // DontShowUpgradeButton.
        if (info.ClassName.Contains("info") == false)
        {
            info.DontShowUpgradeButton = true;
        }
    }

    /// <summary>
    /// Adds an "info" entry and a plain entry and returns both in a pair, so callers can attach
    /// extra settings afterwards as SetupHercules does.
    /// </summary>
    private InfoUpgradeDeskPair SetupUnit(string classId,
        FieldListGetter fieldListGetter = null, ScaleListGetter scaleListGetter = null,
        InfoCustomGetter infoCustomSetter = null)
    {
        var unit = new InfoUpgradeDeskPair();
        
        unit.infoPart = new Info
        {
            ClassName = classId + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScalesIsShort = true, 
            
        };
        
        // The custom setter runs before the lists are assigned. If it set the lists, the
        // assignments below would overwrite them.
        if (infoCustomSetter != null)
        {
            infoCustomSetter(unit.infoPart);
        }
        
        // The list getters are called here and again for the upgrade part, so the two entries get
        // separate lists.
        unit.infoPart.LineScaleInfoDataList = scaleListGetter != null ? scaleListGetter() : GetUnitScaleList();
        unit.infoPart.FieldInfoDataList = fieldListGetter != null ? fieldListGetter() : GetUnitFieldList();
        ClassesInfo.Add(unit.infoPart);
        
        // The plain-id entry is built the same way and gets the same setter.
        unit.upgradePart = new Info
        {
            ClassName = classId,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true, 
            LineScalesIsShort = true,
            
        };
        
        if (infoCustomSetter != null)
        {
            infoCustomSetter(unit.upgradePart);
        }
        
        unit.upgradePart.LineScaleInfoDataList = scaleListGetter != null ? scaleListGetter() : GetUnitScaleList();
        unit.upgradePart.FieldInfoDataList = fieldListGetter != null ? fieldListGetter() : GetUnitFieldList();
        ClassesInfo.Add(unit.upgradePart);

        // InfoUpgradeDeskPair is a struct, but its fields hold references to the Info objects
        // already added to ClassesInfo, so changes made through it reach those entries.
        return unit;
    }
    
    /// <summary>
    /// Both entries show one total-damage line and three fields. ShowModel follows the cinema
    /// feature, and PathForModel is "Cutscenes/" plus the id, for example "Cutscenes/2000".
    /// </summary>
    private void SetupAirStrikeAndSpotPerk(string classId)
    {
        // Read once, so both entries of the pair agree.
        var cinemaEnable = Feature.EnableCinemaDirector();

        var setup = new Info
        {
            ClassName = classId + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + classId,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.AirStrikeAndSpotDamage),
            },
            FieldInfoDataList = new List<FieldInfoData>()
                    {
                        Get(FieldsSetups.EffectTypeSplash),
                        Get(FieldsSetups.EnergyCost),
                        Get(FieldsSetups.AffectTarget),
                    }
        };
        ClassesInfo.Add(setup);
        
        setup = new Info
        {
            ClassName = classId,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + classId,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.AirStrikeAndSpotDamage),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTarget),
            }
        };
        ClassesInfo.Add(setup);
    }
    
    /// <summary>
    /// Both entries show TotalHealing and four fields, including TotalAttacksTimePerks. The model
    /// path is "Cutscenes/2100".
    /// </summary>
    private void SetupHealingPerk()
    {
        var cinemaEnable = Feature.EnableCinemaDirector();
        
        var setup = new Info
        {
            ClassName = 2100 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + 2100,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.TotalHealing),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectType),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTarget),
                Get(FieldsSetups.TotalAttacksTimePerks),
            }
        };
        ClassesInfo.Add(setup);
        
        setup = new Info
        {
            ClassName = 2100.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + 2100,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.TotalHealing),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectType),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTarget),
                Get(FieldsSetups.TotalAttacksTimePerks),
            }
        };
        ClassesInfo.Add(setup);
    }
    
    /// <summary>
    /// Both entries show Duration, which reads "FreezeTime" under the PerkDuration tag. The targets
    /// field is AffectTargetGround.
    /// </summary>
    private void SetupFreezeBombPerk()
    {
        var cinemaEnable = Feature.EnableCinemaDirector();
        
        var setup = new Info
        {
            ClassName = 2400 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + 2400,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.Duration),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTargetGround),
            }
        };
        ClassesInfo.Add(setup);
        
        setup = new Info
        {
            ClassName = 2400.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + 2400,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.Duration),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTargetGround),
            }
        };
        ClassesInfo.Add(setup);
    }
    
    /// <summary>
    /// Both entries show MapSensingRadius, which reads "SplashRadius" tagged DividedByCellSize. The
    /// targets field is AffectTargetPerkAffectsExplosives.
    /// </summary>
    private void SetupMapSensingPerk()
    {
        var cinemaEnable = Feature.EnableCinemaDirector();
        
        var setup = new Info
        {
            ClassName = 2300 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + 2300,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.MapSensingRadius),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTargetPerkAffectsExplosives),
            }
        };
        ClassesInfo.Add(setup);
        
        setup = new Info
        {
            ClassName = 2300.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + 2300,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.MapSensingRadius),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTargetPerkAffectsExplosives),
            }
        };
        ClassesInfo.Add(setup);
    }
    
    /// <summary>
    /// Both entries show two percentage lines, for damage increase and move increase, and four
    /// fields ending in TotalAttacksTimePerks.
    /// </summary>
    private void SetupSteamPerk()
    {
        var classId = 2500.ToString();
        var cinemaEnable = Feature.EnableCinemaDirector();
        
        var setup = new Info
        {
            ClassName = classId + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + 2500,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.DamageIncreaseInPercents),
                Get(ScalesSettingType.MoveIncreaseInPercents),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTarget),
                Get(FieldsSetups.TotalAttacksTimePerks),
            }
        };
        ClassesInfo.Add(setup);
        
        setup = new Info
        {
            ClassName = classId,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + 2500,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.DamageIncreaseInPercents),
                Get(ScalesSettingType.MoveIncreaseInPercents),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTarget),
                Get(FieldsSetups.TotalAttacksTimePerks),
            }
        };
        ClassesInfo.Add(setup);
    }
    
    /// <summary>
    /// MoveSpeedIncrease carries the CounterTextValuePrefNotUniqType string and has no tag.
    /// TotalAttacksTimePerks has no property and relies on its tag.
    /// </summary>
    private void SetupAcceleratorPerk()
    {
        var perkIdStr = 2800.ToString();
        var cinemaEnable = Feature.EnableCinemaDirector();
        
        var setup = new Info
        {
            ClassName = perkIdStr + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + perkIdStr,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.MoveSpeedIncrease),
                Get(ScalesSettingType.TotalAttacksTimePerks),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTarget),
            }
        };
        ClassesInfo.Add(setup);
        
        setup = new Info
        {
            ClassName = perkIdStr,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + perkIdStr,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.MoveSpeedIncrease),
                Get(ScalesSettingType.TotalAttacksTimePerks),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTarget),
            }
        };
        ClassesInfo.Add(setup);
    }
    
    /// <summary>
    /// Three scale lines: total damage, then the attack-speed decrease and move-speed decrease,
    /// both shown in percents.
    /// </summary>
    private void SetupNuclearStrikePerk()
    {
        var perkIdStr = 2600.ToString();
        var cinemaEnable = Feature.EnableCinemaDirector();
        
        var setup = new Info
        {
            ClassName = perkIdStr + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + perkIdStr,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.NuclearTotalDamage),
                Get(ScalesSettingType.AttackSpeedDecrease),
                Get(ScalesSettingType.MoveSpeedDecrease),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTarget),
            }
        };
        ClassesInfo.Add(setup);
        
        setup = new Info
        {
            ClassName = perkIdStr,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + perkIdStr,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.NuclearTotalDamage),
                Get(ScalesSettingType.AttackSpeedDecrease),
                Get(ScalesSettingType.MoveSpeedDecrease),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTarget),
            }
        };
        ClassesInfo.Add(setup);
    }
    
    /// <summary>
    /// One percentage damage line. The targets field is AffectTargetsWalls.
    /// </summary>
    private void SetupDestabilizePerk()
    {
        var perkIdStr = 2700.ToString();
        var cinemaEnable = Feature.EnableCinemaDirector();
        
        var setup = new Info
        {
            ClassName = perkIdStr + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + perkIdStr,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.DamageInPercents),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTargetsWalls),
            }
        };
        ClassesInfo.Add(setup);
        
        setup = new Info
        {
            ClassName = perkIdStr,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + perkIdStr,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.DamageInPercents),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.EffectTypeSplash),
                Get(FieldsSetups.EnergyCost),
                Get(FieldsSetups.AffectTargetsWalls),
            }
        };
        ClassesInfo.Add(setup);
    }

    
    /// <summary>
    /// Unlike the other perks, LineScalesIsShort is false and no fields are set. Both entries show
    /// only PerkCooldown.
    /// </summary>
    private void SetupFocusPerk()
    {
        var perkIdStr = 7960.ToString();
        var cinemaEnable = Feature.EnableCinemaDirector();
        var setup = new Info
        {
            ClassName = perkIdStr + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + perkIdStr,
            LineScalesIsShort = false,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.PerkCooldown),
            }
        };
        ClassesInfo.Add(setup);
        
        setup = new Info
        {
            ClassName = perkIdStr,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = cinemaEnable,
            PathForModel = "Cutscenes/" + perkIdStr,
            LineScalesIsShort = false,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.PerkCooldown),
            }
        };
        ClassesInfo.Add(setup);
    }
    
    /// <summary>
    /// Both entries show damage, hitpoints, regen time and control use count, plus four fields
    /// without HousingSpace or TrainingTime. The under-fields button uses the Ability label.
    /// </summary>
    private void SetupHero(string classId)
    {
        var setup = new Info
        {
            ClassName = classId + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScalesIsShort = true,
            ShowUnderFieldsInfoButton = true,
            UnderFieldsInfoButtonText = Info.CustomLabelType.Ability, 
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.DamagePerSeconds),
                Get(ScalesSettingType.HitpointsBlue),
                Get(ScalesSettingType.HeroRegenTime),
                Get(ScalesSettingType.HeroControlUseCount),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.MovementSpeed),
                Get(FieldsSetups.DamageType),
                Get(FieldsSetups.Targets),
                Get(FieldsSetups.FavoriteTarget),
            }
        };
        ClassesInfo.Add(setup);
        
        setup = new Info
        {
            ClassName = classId,
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            LineScalesIsShort = true,
            ShowUnderFieldsInfoButton = true,
            UnderFieldsInfoButtonText = Info.CustomLabelType.Ability,
            LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.DamagePerSeconds),
                Get(ScalesSettingType.HitpointsBlue),
                Get(ScalesSettingType.HeroRegenTime),
                Get(ScalesSettingType.HeroControlUseCount),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.MovementSpeed),
                Get(FieldsSetups.DamageType),
                Get(FieldsSetups.Targets),
                Get(FieldsSetups.FavoriteTarget),
            }
        };
        ClassesInfo.Add(setup);
    }
    
    /// <summary>
    /// The Seeres line, reading "units_count_max", is placed before the gold ore cost.
    /// </summary>
    private List<LineScaleInfoData> GetSeeresScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));
        lineScales.Add(Get(ScalesSettingType.SeeresSpheres));
        lineScales.Add(Get(ScalesSettingType.CostGoldOre));

        return lineScales;
    }
    
    /// <summary>
    /// Same six fields as GetUnitFieldList, so the offset set in SetSeeresCustomInfo applies to six
    /// widgets.
    /// </summary>
    private List<FieldInfoData> GetSeeresFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.MovementSpeed));
        fieldsInfo.Add(Get(FieldsSetups.DamageType));
        fieldsInfo.Add(Get(FieldsSetups.HousingSpace));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));
        fieldsInfo.Add(Get(FieldsSetups.TrainingTime));
        
        return fieldsInfo;
    }

    /// <summary>
    /// Under-fields button with the Spheres label and the six-field gap.
    /// </summary>
    private void SetSeeresCustomInfo(Info setup)
    {
        setup.ShowUnderFieldsInfoButton = true;
        setup.UnderFieldsInfoButtonText = Info.CustomLabelType.Spheres;
        setup.OffsetBetweenFieldInfoWidgets = OffsetBetween6FieldsInfoWidgetsWithButton;
    }
    
    /// <summary>
    /// Registers the main id, then its second pair.
    /// </summary>
    private void SetupSeeres()
    {
        SetupUnit(1400.ToString(),
            GetSeeresFieldList, GetSeeresScaleList, SetSeeresCustomInfo);
        
        SetupSeeresSpecial();
    }
    
    /// <summary>
    /// Damage and hitpoints only, with no cost or sphere line.
    /// </summary>
    private List<LineScaleInfoData> GetSeeresSpecialScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));

        return lineScales;
    }
    
    /// <summary>
    /// Four fields, without HousingSpace and TrainingTime.
    /// </summary>
    private List<FieldInfoData> GetSeeresSpecialFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.MovementSpeed));
        fieldsInfo.Add(Get(FieldsSetups.DamageType));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));
        
        return fieldsInfo;
    }
    
    /// <summary>
    /// Applied to both entries of the second pair, hiding the upgrade time and button on each.
    /// </summary>
    private void SetSeeresSpecialCustomInfo(Info setup)
    {
        setup.DontShowUpgradeTime = true;
        setup.DontShowUpgradeButton = true;
    }
    
    /// <summary>
    /// The second Seeres pair, registered with its own reduced lists.
    /// </summary>
    private void SetupSeeresSpecial()
    {
        SetupUnit(1450.ToString(), GetSeeresSpecialFieldList,
            GetSeeresSpecialScaleList, SetSeeresSpecialCustomInfo);
    }
    
    /// <summary>
    /// Same structure as SetupSeeres, with Moros lists and setters.
    /// </summary>
    private void SetupMoros()
    {
        SetupUnit(1500.ToString(), GetMorosFieldList,
            GetMorosScaleList, SetMorosCustomInfo);
        
        SetupMorosSpecial();
    }
    
    /// <summary>
    /// Under-fields button with the MorosSpheres label and the six-field gap.
    /// </summary>
    private void SetMorosCustomInfo(Info setup)
    {
        setup.ShowUnderFieldsInfoButton = true;
        setup.UnderFieldsInfoButtonText = Info.CustomLabelType.MorosSpheres;
        setup.OffsetBetweenFieldInfoWidgets = OffsetBetween6FieldsInfoWidgetsWithButton;
    }
    
    /// <summary>
    /// MorosSpheres reads "units_on_death" and sits before the gold ore cost.
    /// </summary>
    private List<LineScaleInfoData> GetMorosScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));
        lineScales.Add(Get(ScalesSettingType.MorosSpheres));
        lineScales.Add(Get(ScalesSettingType.CostGoldOre));

        return lineScales;
    }
    
    /// <summary>
    /// Six fields, with FavoriteTargetTurrelsDefence in place of FavoriteTarget.
    /// </summary>
    private List<FieldInfoData> GetMorosFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.MovementSpeed));
        fieldsInfo.Add(Get(FieldsSetups.DamageType));
        fieldsInfo.Add(Get(FieldsSetups.HousingSpace));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTargetTurrelsDefence));
        fieldsInfo.Add(Get(FieldsSetups.TrainingTime));
        
        return fieldsInfo;
    }

    /// <summary>
    /// The second Moros pair, with reduced lists and hidden upgrade controls.
    /// </summary>
    private void SetupMorosSpecial()
    {
        SetupUnit(1550.ToString(), GetMorosSpecialFieldList,
            GetMorosSpecialScaleList, SetMorosSpecialCustomInfo);
    }
    
    /// <summary>
    /// Damage and hitpoints only.
    /// </summary>
    private List<LineScaleInfoData> GetMorosSpecialScaleList()
    {
        var lineScales = new List<LineScaleInfoData>();

        lineScales.Add(Get(ScalesSettingType.DamagePerSeconds));
        lineScales.Add(Get(ScalesSettingType.HitpointsBlue));

        return lineScales;
    }
    
    /// <summary>
    /// Four fields using plain FavoriteTarget, not the turrels-defence variant.
    /// </summary>
    private List<FieldInfoData> GetMorosSpecialFieldList()
    {
        var fieldsInfo = new List<FieldInfoData>();

        fieldsInfo.Add(Get(FieldsSetups.MovementSpeed));
        fieldsInfo.Add(Get(FieldsSetups.DamageType));
        fieldsInfo.Add(Get(FieldsSetups.Targets));
        fieldsInfo.Add(Get(FieldsSetups.FavoriteTarget));
        
        return fieldsInfo;
    }
    
    /// <summary>
    /// Hides the upgrade time and button on both entries of the second Moros pair.
    /// </summary>
    private void SetMorosSpecialCustomInfo(Info setup)
    {
        setup.DontShowUpgradeTime = true;
        setup.DontShowUpgradeButton = true;
    }
    
    /// <summary>
    /// Registers two unit pairs. The second pair is pointed at the first pair's id through
    /// ClassForModel, and each pair gets its own model callback.
    /// </summary>
    private void SetupHercules()
    {
        var results = SetupUnit(1300.ToString(),
            null, GetHerculesScaleList, SetHerculesCustomInfo);
        // Both entries of the first pair get the with-shield callback.
        results.infoPart.SetupModelDelegate = SetupHerculesWithShieldModel;
        results.upgradePart.SetupModelDelegate = SetupHerculesWithShieldModel;
        
        // The second pair keeps the default unit fields and uses the cost-free scale list.
        results = SetupUnit(1350.ToString(),
            null, GetHerculesSpecialScaleList, HerculesSpecialInfoSetter);
        results.infoPart.SetupModelDelegate = SetupHerculesWithoutShieldModel;
        results.upgradePart.SetupModelDelegate = SetupHerculesWithoutShieldModel;

        // Set on both parts after SetupUnit returns, which the pair's shared references allow.
        results.infoPart.ClassForModel = 1300;
        results.upgradePart.ClassForModel = 1300;
    }
    
    /// <summary>
    /// Runs only when the renderer already has an object and it carries a HerculesViewController.
    /// It then restores the original material and sets up the shield for rendering.
    /// </summary>
    private void SetupHerculesWithShieldModel(UIRenderer3D renderer, MapObject selectedObj)
    {
        if (renderer.ObjectToRender != null)
        {
            var herculesViewController = renderer.ObjectToRender.GetComponent<HerculesViewController>();
            if (herculesViewController != null)
            {
                herculesViewController.SetOriginMaterial();
                herculesViewController.SetupShieldForPureRender();
            }
        }
    }
    
    /// <summary>
    /// Same guards as the with-shield callback. It applies the damage material and hides the
    /// shield.
    /// </summary>
    private void SetupHerculesWithoutShieldModel(UIRenderer3D renderer, MapObject selectedObj)
    {
        if (renderer.ObjectToRender != null)
        {
            var herculesViewController = renderer.ObjectToRender.GetComponent<HerculesViewController>();
            if (herculesViewController != null)
            {
                herculesViewController.SetDamageMaterial();
                herculesViewController.HideShield();
            }
        }
    }
    
    /// <summary>
    /// The "info" entry leaves upgrade time and button visible and has no title callback. The plain
    /// entry hides both and uses GetStandartInfoTitle. Both render model class 6000 through
    /// SetupRagePerkHeroModel.
    /// </summary>
    private void SetupRagePerk()
    {
        var custom = new Info
        {
            ClassName = 7000 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            ClassForModel = 6000,
            SetupModelDelegate = SetupRagePerkHeroModel,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>
            {
                Get(ScalesSettingType.HeroPerkDPSIncrease),
                Get(ScalesSettingType.HeroPerkHeal),
                Get(ScalesSettingType.HeroPerkMoveSpeedIncrease),
                Get(ScalesSettingType.HeroPerkDeployedUnits)
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.HeroPerkUnitType),
                Get(FieldsSetups.RagePerkDuration)
            }
        };
        ClassesInfo.Add(custom);
        
        custom = new Info
        {
            ClassName = 7000.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            ClassForModel = 6000,
            SetupModelDelegate = SetupRagePerkHeroModel,
            DontShowUpgradeTime = true,
            DontShowUpgradeButton = true,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>
            {
                Get(ScalesSettingType.HeroPerkDPSIncrease),
                Get(ScalesSettingType.HeroPerkHeal),
                Get(ScalesSettingType.HeroPerkMoveSpeedIncrease),
                Get(ScalesSettingType.HeroPerkDeployedUnits)
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.HeroPerkUnitType),
                Get(FieldsSetups.RagePerkDuration)
            }
        };
        // Assigned after the initializer, which sets the same property as an initializer entry
        // would.
        custom.GetCustomTitle = GetStandartInfoTitle;
        ClassesInfo.Add(custom);
    }
    
    /// <summary>
    /// Unlike the rage perk, both entries hide the upgrade controls, and only the plain entry gets
    /// the standard title. DefencePerkDuration reads "AttackSpeed" under its own tag.
    /// </summary>
    private void SetupDefencePerk()
    {
        var custom = new Info
        {
            ClassName = 7100 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            ClassForModel = 6100,
            SetupModelDelegate = SetupDefencePerkHeroModel,
            DontShowUpgradeTime = true,
            DontShowUpgradeButton = true,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>
            {
                Get(ScalesSettingType.HeroPerkDPSIncrease),
                Get(ScalesSettingType.HeroPerkHeal),
                Get(ScalesSettingType.DefencePerkDuration),
                Get(ScalesSettingType.HeroPerkDeployedUnitsKratos),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.HeroPerkUnitType)
            }
        };
        ClassesInfo.Add(custom);
        
        custom = new Info
        {
            ClassName = 7100.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            ClassForModel = 6100,
            SetupModelDelegate = SetupDefencePerkHeroModel,
            DontShowUpgradeTime = true,
            DontShowUpgradeButton = true,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>
            {
                Get(ScalesSettingType.HeroPerkDPSIncrease),
                Get(ScalesSettingType.HeroPerkHeal),
                Get(ScalesSettingType.DefencePerkDuration),
                Get(ScalesSettingType.HeroPerkDeployedUnitsKratos),
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.HeroPerkUnitType)
            }
        };
        custom.GetCustomTitle = GetStandartInfoTitle;
        ClassesInfo.Add(custom);
    }
    
    /// <summary>
    /// Follows the rage perk layout: only the plain entry hides the upgrade controls and uses the
    /// standard title. It reuses DefencePerkDuration with the two aura percentage lines.
    /// </summary>
    private void SetupPolarizationPerk()
    {
        var custom = new Info
        {
            ClassName = 7200 + "info",
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            ClassForModel = 6200,
            SetupModelDelegate = SetupPolarizationPerkHeroModel,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>
            {
                Get(ScalesSettingType.AuraDmgReductionInPercents),
                Get(ScalesSettingType.AuraDmgIncreaseInPercents),
                Get(ScalesSettingType.DefencePerkDuration)
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.AuraRadius)
            }
        };
        ClassesInfo.Add(custom);
        
        custom = new Info
        {
            ClassName = 7200.ToString(),
            DescriptionType = Info.Description.UnderBorders,
            ShowModel = true,
            ClassForModel = 6200,
            SetupModelDelegate = SetupPolarizationPerkHeroModel,
            DontShowUpgradeTime = true,
            DontShowUpgradeButton = true,
            LineScalesIsShort = true,
            LineScaleInfoDataList = new List<LineScaleInfoData>
            {
                Get(ScalesSettingType.AuraDmgReductionInPercents),
                Get(ScalesSettingType.AuraDmgIncreaseInPercents),
                Get(ScalesSettingType.DefencePerkDuration)
            },
            FieldInfoDataList = new List<FieldInfoData>()
            {
                Get(FieldsSetups.AuraRadius)
            }
        };
        custom.GetCustomTitle = GetStandartInfoTitle;
        ClassesInfo.Add(custom);
    }

    /// <summary>
    /// Prefers the localized name. If that is null or empty, it falls back to the "Name" value in
    /// currentObjectData and defaults to an empty string when the key is missing.
    /// </summary>
    private string GetStandartInfoTitle(MapObject obj, Dictionary<string, object> currentObjectData, string localizedObjName)
    {
        // With localizedObjName "" and a "Name" entry holding "Tower", the result is "Tower". With
        // neither, it returns string.Empty.
        return string.IsNullOrEmpty(localizedObjName) 
            ? DictionaryUtils.GetValueOrDefault(currentObjectData, "Name", string.Empty).ToString() 
            : localizedObjName;
    }

    /// <summary>
    /// Adds only the "info" entry, with a statue-buff description. No scale or field lists are
    /// assigned here.
    /// </summary>
    private void SetupStatue(string classId)
    {
        ClassesInfo.Add(new Info
        {
            ClassName = classId + "info",
            DescriptionType = Info.Description.StatueBuffWithUnderBorders,
            ShowModel = true
        });
    }
    
    /// <summary>
    /// The body is empty, so entries that use it as FillPathForModelDelegate get no PathForModel
    /// set by this callback.
    /// </summary>
    private void FillPathForModelForStorages(MapObject obj, Info setup)
    {

    }
    
    /// <summary>
    /// If the rendered object has an AtlasHeroViewController, it switches on the wrath state for
    /// rendering. Without an object or controller it does nothing.
    /// </summary>
    private void SetupRagePerkHeroModel(UIRenderer3D renderer, MapObject selectedObj)
    {
        if (renderer.ObjectToRender != null)
        {
            var atlasHeroViewController = renderer.ObjectToRender.GetComponent<AtlasHeroViewController>();
            if (atlasHeroViewController != null)
            {
                atlasHeroViewController.SetWrathStateForPureRender(true);
            }
        }
    }
    
    /// <summary>
    /// Same guard pattern, calling SetWrathStateForGuiRender on a KratosHeroViewController.
    /// </summary>
    private void SetupDefencePerkHeroModel(UIRenderer3D renderer, MapObject selectedObj)
    {
        if (renderer.ObjectToRender != null)
        {
            var kratosHeroViewController = renderer.ObjectToRender.GetComponent<KratosHeroViewController>();

            if (kratosHeroViewController != null)
            {
                kratosHeroViewController.SetWrathStateForGuiRender(true);
            }
        }
    }
    
    /// <summary>
    /// Same guard pattern, calling SetWrathStateForGuiRender on a CriusHeroViewController.
    /// </summary>
    private void SetupPolarizationPerkHeroModel(UIRenderer3D renderer, MapObject selectedObj)
    {
        if (renderer.ObjectToRender != null)
        {
            var criusHeroViewController = renderer.ObjectToRender.GetComponent<CriusHeroViewController>();
            if (criusHeroViewController != null)
            {
                criusHeroViewController.SetWrathStateForGuiRender(true);
            }
        }
    }

    /// <summary>
    /// A fresh field list per call. SetupTower, SetupBomb and SetupUnit call it once per entry.
    /// </summary>
    private delegate List<FieldInfoData> FieldListGetter();
    
    /// <summary>
    /// A fresh scale list per call. It is used the same way as FieldListGetter.
    /// </summary>
    private delegate List<LineScaleInfoData> ScaleListGetter();
    
    /// <summary>
    /// Adjusts one Info. SetupUnit calls it on each part before setting that part's lists.
    /// </summary>
    private delegate void InfoCustomGetter(Info info);

    /// <summary>
    /// Returned by SetupUnit so callers can reach both entries it added.
    /// </summary>
    public struct InfoUpgradeDeskPair
    {
        public Info infoPart;
        public Info upgradePart;
    }
}
