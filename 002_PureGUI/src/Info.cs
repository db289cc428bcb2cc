/*
 * Holds the settings that decide how an info form shows one object: whether and how to show its 3D
 * model, which description layout, scrolls and buttons to use, and the field and line-scale
 * entries to list. The constructor fills in the defaults that differ from the C# zero values. The
 * label helpers turn the enum choices into text from the global string constants. Callback fields
 * let a caller supply the model setup, the model path, the title and the description for each
 * object.
 */
using System;
using System.Collections.Generic;

public class Info
{
    public const string InfoPostFix = "info";
    public string PathForModel = string.Empty;
    public string ClassName;
    public Info.Description DescriptionType;
    public bool ShowModel;
    /// <summary>
    /// Takes the 3D renderer and the map object and stays null unless assigned, so invoking it
    /// unset throws.
    /// </summary>
    public Action<UIRenderer3D, MapObject> SetupModelDelegate;
    public int ClassForModel;
    public bool GetCodeForRendererFromObject;
    public bool ShowTechnologyScroll;
    public bool ShowPerksScroll;
    public bool ShowDescriptionUnderIcon;
    public Info.CustomLabelType CancelButtonText;
    public Info.CustomLabelType YesButtonText;
    /// <summary>
    /// Marks the text for the 3D model rather than for the form. Both lists below are created by
    /// the constructor, so entries can be added to them directly.
    /// </summary>
    public bool LineScalesIsShort;
    public List<FieldInfoData> FieldInfoDataList;
    public bool ShowUnderFieldsInfoButton;
    /// <summary>
    /// This and the other nullable offsets stay null until set, so code that reads them can tell an
    /// unset value apart from an explicit zero.
    /// </summary>
    public int? UnderFieldsInfoButtonYOffset;
    public List<LineScaleInfoData> LineScaleInfoDataList;
    public int? OffsetBetweenFieldInfoWidgets;
    /// <summary>
    /// Unlike the Cancel and Yes button texts, this one gets no default in the constructor, so it
    /// starts at Ability, the first CustomLabelType member.
    /// </summary>
    public Info.CustomLabelType UnderFieldsInfoButtonText;
    public bool DontShowUpgradeTime;
    public bool DontShowUpgradeButton;
    public bool ShowCrystalsInfoPanel;
    public int? FieldsInfoGroupFromTopOffset;
    public bool RemoveAvailableTechnologyItemsMode;
    public Info.ScrollLabelType ScrollLabel;
    public Info.InfoScroll ScrollType;
    public CallbackMapObjectSetup FillPathForModelDelegate;
    public CallbackInfoCustomTitle GetCustomTitle;
    public CallbackInfoCustomDescription GetCustomDescription;

    /// <summary>
    /// Maps ScrollLabel to text. None takes the default branch and returns an empty string.
    /// </summary>
    public string GetScrollLabelText()
    {
        switch (this.ScrollLabel)
        {
            case Info.ScrollLabelType.AvailableTechnology:
                return GlobalConstants.FormBuildingUpgradeConstants.AvailableTechnologyLabelText;
            case Info.ScrollLabelType.NewTechnology:
                return GlobalConstants.FormBuildingUpgradeConstants.NewTechnologyLabelText;
            case Info.ScrollLabelType.UnitsBuilt:
                return GlobalConstants.FormBuildingUpgradeConstants.UnitsBuiltLabelText;
            case Info.ScrollLabelType.UnitsInside:
                return GlobalConstants.FormBuildingUpgradeConstants.UnitsInsideLabelText;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Works like a switch over all eight CustomLabelType members: each != test removes one value,
    /// and Ability, which fails the first test, reaches the final return. A value outside the
    /// declared members passes every test and returns the empty string.
    /// </summary>
    public static string GetCustomLabelText(Info.CustomLabelType value)
    {
        Info.CustomLabelType customLabelType = value;
        if (customLabelType != Info.CustomLabelType.Ability)
        {
            if (customLabelType != Info.CustomLabelType.MorosSpheres)
            {
                if (customLabelType != Info.CustomLabelType.WithoutShield)
                {
                    if (customLabelType != Info.CustomLabelType.Spheres)
                    {
                        if (customLabelType != Info.CustomLabelType.TrapUnits)
                        {
                            if (customLabelType != Info.CustomLabelType.Cancel)
                            {
                                if (customLabelType != Info.CustomLabelType.Remove)
                                {
                                    if (customLabelType != Info.CustomLabelType.Yes)
                                    {
                                        return string.Empty;
                                    }
                                    return GlobalConstants.DialogStrings.Yes;
                                }
                                else
                                {
                                    return GlobalConstants.DialogStrings.Remove;
                                }
                            }
                            else
                            {
                                return GlobalConstants.DialogStrings.Cancel;
                            }
                        }
                        else
                        {
                            return GlobalConstants.DialogStrings.TrapUnits;
                        }
                    }
                    else
                    {
                        return GlobalConstants.DialogStrings.Spheres;
                    }
                }
                else
                {
                    return GlobalConstants.DialogStrings.WithoutShield;
                }
            }
            else
            {
                return GlobalConstants.DialogStrings.MorosSpheres;
            }
        }
        return GlobalConstants.DialogStrings.Ability;
    }

    /// <summary>
    /// Cancel and Yes are set here because the enum's zero value would be Ability. Both lists are
    /// created so that callers can add entries without a null check.
    /// </summary>
    public Info()
    {
        this.PathForModel = string.Empty;
        this.CancelButtonText = Info.CustomLabelType.Cancel;
        this.YesButtonText = Info.CustomLabelType.Yes;
        this.FieldInfoDataList = new List<FieldInfoData>();
        this.LineScaleInfoDataList = new List<LineScaleInfoData>();
    }

    /// <summary>
    /// None is the first member, so a new Info has no description layout until one is chosen.
    /// </summary>
    public enum Description
    {
        None,
        InsideBorderBottom,
        InsideBorderCenter,
        UnderBorders,
        StatueBuffWithUnderBorders
    }

   public enum CustomLabelType
    {
        Ability,
        WithoutShield,
        Spheres,
        MorosSpheres,
        TrapUnits,
        Cancel,
        Remove,
        Yes
    }

    public enum ScrollLabelType
    {
        None,
        AvailableTechnology,
        NewTechnology,
        UnitsInside,
        UnitsBuilt
    }

    public enum InfoScroll
    {
        None,
        Perks,
        AuroraPerks,
        LabUnits,
        UnitsAndTechnologies
    }
}
