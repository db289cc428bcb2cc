/*
 * Describes one horizontal scale line on an upgrade form: its width, label and icon kinds, current
 * and next counter values with a maximum, its colours, and the format patterns for its counter
 * text. GetName turns the label kind into text from the upgrade-form constants. Clone copies only
 * the look and layout of an entry, so a blank entry can be filled with new values. The alias on
 * this line makes LineScaleWidgetWidth a project-wide name for the nested WidthType enum, so other
 * files can use it without the class prefix. The nested enums list the label, special-case, width,
 * icon and colour choices.
 */
global using LineScaleWidgetWidth = LineScaleInfoData.WidthType;
public class LineScaleInfoData
{
    /// <summary>
    /// Long is the first member and also the value of Normal, so a new entry starts at full width.
    /// </summary>
    public LineScaleInfoData.WidthType Width;
    /// <summary>
    /// No code in this class ties CounterValue or CounterNextValue to this maximum. All three start
    /// at 0.
    /// </summary>
    public float MaxCounterValue;
    public string ConfigPropertyName;
    public LineScaleInfoData.LabelType NameType;
    public LineScaleInfoData.IconType Icon;
    public float CounterValue;
    public float CounterNextValue;
    /// <summary>
    /// Starts at None (value 0) and is not copied by Clone.
    /// </summary>
    public LineScaleInfoData.LineScaleUniq UniqType;
    public bool DamagePerShot;
    /// <summary>
    /// The text fields start empty rather than null, so a new or cloned entry can be formatted
    /// before they are filled.
    /// </summary>
    public string CounterTextValue = string.Empty;
    public string CounterTextValuePrefNotUniqType = string.Empty;
    public LineScaleInfoData.ScaleColor CounterValueColor;
    public LineScaleInfoData.ScaleColor CounterIncreaseValueColor;
    /// <summary>
    /// Defaults to true and is one of the few settings that Clone carries over.
    /// </summary>
    public bool SetCounterTextValueByScaleValues = true;
    public bool SavingSpace;
    /// <summary>
    /// The patterns below are composite-format strings: {n} is replaced by the n-th argument passed
    /// to string.Format. For this pattern, the values 40 and 12 give "40 (12)".
    /// </summary>
    public string infoUpgradeTwoParametersWithBracketForSecondTextFormat = "{0} ({1})";
    public string infoUpgradeTextFormat = "{0}";
    /// <summary>
    /// Appends the second argument after a fixed marker and a plus sign: the values 100 and 20 give
    /// "100#G+20##". The Minus variant below gives "100#G-20##" for the same values.
    /// </summary>
    public string infoUpgradeOneBuffTextFormat = "{0}#G+{1}##";
    public string infoUpgradeOneBuffMinusTextFormat = "{0}#G-{1}##";
    public string infoUpgradeTwoParametersWithBracketForSecondAndBuffTextFormat = "{0} ({1})#G+{2}##";
    /// <summary>
    /// Chains a second increase: 100, 20 and 5 give "100#G+20+5##". The bracketed variant below
    /// puts the second of its four arguments in brackets first, so 100, 50, 20 and 5 give "100
    /// (50)#G+20+5##".
    /// </summary>
    public string infoUpgradeTwoBuffTextFormat = "{0}#G+{1}+{2}##";
    /// <summary>
    /// These are instance fields, so any entry can change its patterns. Clone does not copy them,
    /// so a clone always gets the patterns as written here.
    /// </summary>
    public string infoUpgradeTwoParametersWithBracketForSecondAndTwoBuffTextFormat = "{0} ({1})#G+{2}+{3}##";

    /// <summary>
    /// Resolves NameType to text. None, and any value without a case, return the empty string.
    /// DamagePerShot and Damage both map to DamageText, and PerkCooldown maps to the recharge-time
    /// text.
    /// </summary>
    public string GetName()
    {
        switch (this.NameType)
        {
            case LineScaleInfoData.LabelType.None:
                break;
            case LineScaleInfoData.LabelType.DamagePerShot:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageText;
            case LineScaleInfoData.LabelType.DamagePerSeconds:
                return GlobalConstants.FormBuildingUpgradeConstants.DamagePerSecondsLabelText;
            case LineScaleInfoData.LabelType.RepairsPerSecond:
                return GlobalConstants.FormBuildingUpgradeConstants.RepairsPerSecondLabelText;
            case LineScaleInfoData.LabelType.Damage:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageText;
            case LineScaleInfoData.LabelType.DamageRadius:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageRadiusWithoutDoublePointsText;
            case LineScaleInfoData.LabelType.Hitpoints:
                return GlobalConstants.FormBuildingUpgradeConstants.HitpointsLabelText;
            case LineScaleInfoData.LabelType.Capacity:
                return GlobalConstants.FormBuildingUpgradeConstants.CapacityLabelText;
            case LineScaleInfoData.LabelType.OnlineUnitsLimit:
                return GlobalConstants.FormBuildingUpgradeConstants.OnlineUnitsLimitLabelText;
            case LineScaleInfoData.LabelType.ProductionRate:
                return GlobalConstants.FormBuildingUpgradeConstants.ProductionRateLabelText;
            case LineScaleInfoData.LabelType.Rearm:
                return GlobalConstants.FormBuildingUpgradeConstants.ReArmCostText;
            case LineScaleInfoData.LabelType.EnergyCapacity:
                return GlobalConstants.FormBuildingUpgradeConstants.EnergyCapacityLabelText;
            case LineScaleInfoData.LabelType.UnitsReady:
                return GlobalConstants.FormBuildingUpgradeConstants.UnitsReadyLabelText;
            case LineScaleInfoData.LabelType.UnitsCapacity:
                return GlobalConstants.FormBuildingUpgradeConstants.UnitsCapacityLabelText;
            case LineScaleInfoData.LabelType.UnitsInside:
                return GlobalConstants.FormBuildingUpgradeConstants.UnitsInsideLabelText;
            case LineScaleInfoData.LabelType.MaxStatues:
                return GlobalConstants.FormBuildingUpgradeConstants.MaxStatuesLabelText;
            case LineScaleInfoData.LabelType.LoadingCost:
                return GlobalConstants.FormBuildingUpgradeConstants.LoadingCostLabelText;
            case LineScaleInfoData.LabelType.Cost:
                return GlobalConstants.FormBuildingUpgradeConstants.CostText;
            case LineScaleInfoData.LabelType.TotalDamageAirStrike:
                return GlobalConstants.FormBuildingUpgradeConstants.TotalDamageLabelText;
            case LineScaleInfoData.LabelType.TotalRepairs:
                return GlobalConstants.FormBuildingUpgradeConstants.TotalRepairsLabelText;
            case LineScaleInfoData.LabelType.Duration:
                return GlobalConstants.FormBuildingUpgradeConstants.PerkDurationText;
            case LineScaleInfoData.LabelType.PerkRadius:
                return GlobalConstants.FormBuildingUpgradeConstants.PerkRadiusText;
            case LineScaleInfoData.LabelType.HeroRegenTime:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroRegenTimeText;
            case LineScaleInfoData.LabelType.HeroPerkDPSIncrease:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkDPSIncreaseText;
            case LineScaleInfoData.LabelType.HeroPerkHeal:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkHealText;
            case LineScaleInfoData.LabelType.HeroPerkMoveSpeedIncrease:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkMoveSpeedIncreaseText;
            case LineScaleInfoData.LabelType.HeroPerkDeployedUnits:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkDeployedUnitsText;
            case LineScaleInfoData.LabelType.DefencePerkDuration:
                return GlobalConstants.FormBuildingUpgradeConstants.DefencePerkDurationText;
            case LineScaleInfoData.LabelType.DamageAfterDeath:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageAfterDeathText;
            case LineScaleInfoData.LabelType.MaxSpheres:
                return GlobalConstants.FormBuildingUpgradeConstants.MaxSpheres;
            case LineScaleInfoData.LabelType.MorosSpheres:
                return GlobalConstants.FormBuildingUpgradeConstants.MorosSpheres;
            case LineScaleInfoData.LabelType.HeroControlUseCount:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroControlUseCount;
            case LineScaleInfoData.LabelType.MoveSpeedDecrease:
                return GlobalConstants.FormBuildingUpgradeConstants.MoveSpeedDecrease;
            case LineScaleInfoData.LabelType.AttackSpeedDecrease:
                return GlobalConstants.FormBuildingUpgradeConstants.AttackSpeedDecrease;
            case LineScaleInfoData.LabelType.RangeOfMotion:
                return GlobalConstants.FormBuildingUpgradeConstants.RangeOfMotion;
            case LineScaleInfoData.LabelType.ResourcesCapacityUnderAttack:
                return GlobalConstants.FormBuildingUpgradeConstants.ResourcesCapacityUnderAttack;
            case LineScaleInfoData.LabelType.DpsDecreaseText:
                return GlobalConstants.FormBuildingUpgradeConstants.DpsDecreaseText;
            case LineScaleInfoData.LabelType.DefenceDpsIncreaseText:
                return GlobalConstants.FormBuildingUpgradeConstants.DefenceDpsIncreaseText;
            case LineScaleInfoData.LabelType.PerkCooldown:
                return GlobalConstants.FormBuildingUpgradeConstants.RechargeTimeText;
            case LineScaleInfoData.LabelType.MaxDmgLimit:
                return GlobalConstants.FormBuildingUpgradeConstants.MaxDmgLimitText;
            case LineScaleInfoData.LabelType.TargetsCount:
                return GlobalConstants.FormBuildingUpgradeConstants.TargetsCountText;
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds a new entry that copies seven settings: icon, width, label kind, config property
    /// name, both colours and SetCounterTextValueByScaleValues. The counter values, the maximum,
    /// UniqType, DamagePerShot, SavingSpace, the text values and the format patterns take their
    /// initializer defaults, so the result is a blank scale with the same look. A null item throws
    /// NullReferenceException at the first member read.
    /// </summary>
    public static LineScaleInfoData Clone(LineScaleInfoData item)
    {
        return new LineScaleInfoData()
        {
            Icon = item.Icon,
            Width = item.Width,
            NameType = item.NameType,
            ConfigPropertyName = item.ConfigPropertyName,
            CounterValueColor = item.CounterValueColor,
            CounterIncreaseValueColor = item.CounterIncreaseValueColor,
            SetCounterTextValueByScaleValues = item.SetCounterTextValueByScaleValues
        };
    }

    /// <summary>
    /// The member order differs from the case order in GetName. This has no effect, because the
    /// switch matches enum values and not positions.
    /// </summary>
    public enum LabelType
    {
        None,
        DamagePerShot,
        DamagePerSeconds,
        RepairsPerSecond,
        Damage,
        DamageRadius,
        Hitpoints,
        Capacity,
        OnlineUnitsLimit,
        ProductionRate,
        Rearm,
        EnergyCapacity,
        UnitsReady,
        UnitsCapacity,
        UnitsInside,
        MaxStatues,
        LoadingCost,
        Cost,
        TotalDamageAirStrike,
        TotalRepairs,
        Duration,
        PerkRadius,
        HeroRegenTime,
        HeroPerkDPSIncrease,
        MoveSpeedDecrease,
        AttackSpeedDecrease,
        HeroPerkHeal,
        HeroPerkMoveSpeedIncrease,
        HeroPerkDeployedUnits,
        DefencePerkDuration,
        DamageAfterDeath,
        MaxSpheres,
        MorosSpheres,
        HeroControlUseCount,
        RangeOfMotion,
        ResourcesCapacityUnderAttack,
        DpsDecreaseText,
        DefenceDpsIncreaseText,
        PerkCooldown,
        MaxDmgLimit,
        TargetsCount
    }

    /// <summary>
    /// None, the first member, is the value that every new or cloned entry carries.
    /// </summary>
    public enum LineScaleUniq
    {
        None,
        SquadUnitsCapacity,
        SquadUnitsInside,
        EnergyCapacityInfo,
        UnitsReady,
        LoadingCost,
        DividedByCellSize,
        TotalPerkDamage,
        PerkDuration,
        PrismaticDamage,
        HeroRegenTime,
        HeroPerkDPSIncrease,
        HeroPerkMoveSpeedIncrease,
        DefencePerkDuration,
        FieldValueInPercents,
        BoostedResourcePerHour,
        TotalAttacksTimePerks,
        PerkCooldown,
        TargetsCount
    }

    public enum WidthType
    {
        /// <summary>
        /// Long is 0 and Short is 1. Normal below reuses 0, so Normal compares equal to Long.
        /// </summary>
        Long,
        Short,
        // The upgrade form's name for the full (not short) width.
        Normal = Long
    }

    /// <summary>
    /// A new entry's Icon is DamagePerShotOrSeconds, the first member.
    /// </summary>
    public enum IconType
    {
        DamagePerShotOrSeconds,
        Damage,
        DamageIncrease,
        DamageRadius,
        Hitpoints,
        Uranium,
        Minerals,
        GoldOre,
        OnlineUnitsLimit,
        ProductionRateUranium,
        ProductionRateMinerals,
        ProductionRateGoldOre,
        Rearm,
        Energy,
        EnergyInfo,
        Units,
        Statue,
        Duration,
        AbilityDuration,
        HeroRegenTime,
        HeroPerkMoveSpeedIncrease,
        HeroPerkDeployedUnits,
        HeroPerkDeployedUnitsKratos,
        DeathDamage,
        HeroControlUseCount,
        SeeresSpheres,
        MorosMinions,
        DisruptDistance,
        ResourcesCapacityUnderAttack,
        Heal
    }

    /// <summary>
    /// Each base colour is followed by a matching Increase member. Both colour fields of a new
    /// entry start at Red, the first member.
    /// </summary>
    public enum ScaleColor
    {
        Red,
        RedIncrease,
        Green,
        GreenIncrease,
        Blue,
        BlueIncrease,
        Purple,
        PurpleIncrease,
        Minerals,
        MineralsIncrease,
        Yellow,
        YellowIncrease
    }
}
