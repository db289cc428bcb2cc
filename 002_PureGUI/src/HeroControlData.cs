using System.Diagnostics;

using Debug = UnityEngine.Debug;


/// <summary>
/// Per-hero battle state for the deploy widget, covering either a control ability or a perk.
/// </summary>
public class HeroControlData
{
    public enum ItemType
    {
        TargetControl,
        PerkDeployControl
    }

    public ItemType WidgetType;

    public int HeroClassId;
    public int HeroPerkClassId;

    //remains for fixed amount
    public int UseControlCount;
    public int UseLeftCount;


    //is there is already control or perk deployed
    public bool IsDeployed;
	//only one perk per seesion(battle)
	public bool HeroPerkUsed;


    public DeployWidgetState State;

    //id there is unit to control by hero or the hero has perk to deploy
    public bool HeroHasAbilityToControlTargetOrPerk()
    {
        return UseControlCount > 0 || HeroPerkClassId > 0;
    }

    //is hero can control some unit using control ability or deploy perk
    public bool HeroCanControlTargetOrHasPerkToDeploy()
    {
        // && binds tighter than ||, so this is true when control uses remain or an unused perk
        // exists; an unused perk counts even with zero uses left.
        return (UseControlCount > 0 && UseLeftCount > 0 || HeroPerkClassId > 0 && !HeroPerkUsed);
    }
}
