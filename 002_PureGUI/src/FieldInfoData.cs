/// <summary>
/// Describes one labelled info field on an upgrade form: a counter text, a value type, a label
/// kind, an icon kind and a custom format code. Callers set Label to a kind and read the display
/// text back through GetName, which looks it up in the upgrade-form constants instead of storing
/// the text on the instance.
/// </summary>
public class FieldInfoData
{
    /// <summary>
    /// Starts as an empty string rather than null, so it can be shown or joined into other text
    /// before any value is assigned.
    /// </summary>
    public string CounterValue = string.Empty;
    public InfoUpgradeSetup.FieldsInfoValueType type;
    public FieldInfoData.LabelType Label;
    public FieldInfoData.IconType Icon;
    public string CustomFormatStringCode;

    /// <summary>
    /// Maps Label to its text through the constants table. None falls through to the empty string
    /// at the end, and so does any value with no case, such as an integer cast to LabelType outside
    /// the declared members. Range and RangeLength read two different constants.
    /// </summary>
    public string GetName()
    {
        switch (this.Label)
        {
            case FieldInfoData.LabelType.None:
                break;
            case FieldInfoData.LabelType.Range:
                return GlobalConstants.FormBuildingUpgradeConstants.RangeLabelText;
            case FieldInfoData.LabelType.RangeLength:
                return GlobalConstants.FormBuildingUpgradeConstants.Range;
            case FieldInfoData.LabelType.FavoriteTarget:
                return GlobalConstants.FormBuildingUpgradeConstants.FavouriteTargetText;
            case FieldInfoData.LabelType.EffectType:
                return GlobalConstants.FormBuildingUpgradeConstants.EffectTypeLabelText;
            case FieldInfoData.LabelType.AffectTargets:
                return GlobalConstants.FormBuildingUpgradeConstants.AffectsTargetsLabelText;
            case FieldInfoData.LabelType.Targets:
                return GlobalConstants.FormBuildingUpgradeConstants.TargetsText;
            case FieldInfoData.LabelType.TriggerRadius:
                return GlobalConstants.FormBuildingUpgradeConstants.TriggerRadiusText;
            case FieldInfoData.LabelType.DamageType:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageTypeText;
            case FieldInfoData.LabelType.EnergyCost:
                return GlobalConstants.FormBuildingUpgradeConstants.PerkEnergyCostText;
            case FieldInfoData.LabelType.HousingSpace:
                return GlobalConstants.FormBuildingUpgradeConstants.HousingSpaceText;
            case FieldInfoData.LabelType.MovementSpeed:
                return GlobalConstants.FormBuildingUpgradeConstants.MovementSpeedText;
            case FieldInfoData.LabelType.TrainingTime:
                return GlobalConstants.FormBuildingUpgradeConstants.TraningTimeText;
            case FieldInfoData.LabelType.IncreaseHP:
                return GlobalConstants.FormBuildingUpgradeConstants.BuffLabelText;
            case FieldInfoData.LabelType.DamageRadius:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageRadiusText;
            case FieldInfoData.LabelType.HeroPerkUnitType:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkUnitTypeText;
            case FieldInfoData.LabelType.HeroPerkDuration:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkDurationText;
            case FieldInfoData.LabelType.TotalAttacksTimePerks:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkDurationText;
            case FieldInfoData.LabelType.Transformation:
                return GlobalConstants.FormBuildingUpgradeConstants.TransformationText;
        }
        return string.Empty;
    }

    /// <summary>
    /// None is the first member, so a new FieldInfoData has no label and GetName returns an empty
    /// string until Label is set.
    /// </summary>
    public enum LabelType
    {
        None,
        FavoriteTarget,
        EffectType,
        AffectTargets,
        Range,
        RangeLength,
        Targets,
        TriggerRadius,
        DamageType,
        EnergyCost,
        HousingSpace,
        MovementSpeed,
        TrainingTime,
        IncreaseHP,
        DamageRadius,
        HeroPerkUnitType,
        HeroPerkDuration,
        TotalAttacksTimePerks,
        Transformation
    }

    /// <summary>
    /// FavoriteTarget is the first member, so it is the value of Icon on a new instance until
    /// another kind is assigned.
    /// </summary>
    public enum IconType
    {
        FavoriteTarget,
        Target,
        DamageArea,
        DamageType,
        Energy,
        HousingSpace,
        MovementSpeed,
        TrainingTime,
        Unit
    }
}
