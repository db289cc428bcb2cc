/// <summary>
/// Holds the data for one entry of the deploy bar: a unit, a hero or a perk. It stores the class
/// id, count, level, widget state, an optional energy cost and factory position, and extra counters
/// that only heroes use. Setting HeroDeployed to true gives HeroState.HeroDeployed, and setting it
/// to false gives None, which also drops PerkDeployed or Died. The hero checks return false for a
/// non-hero. Controlling a target needs both UseControlCount and UseLeftCount above zero, and a
/// perk can deploy only when HeroPerkClassId &gt; 0 and HeroPerkUsed is false. The two perkCooldown
/// fields hold the cooldown moment and period, which are carried across refreshes. Name always
/// returns null.
/// </summary>
public class DeployUnitsInfo : IScrollItemData
{
    public enum HeroState
    {
        None,
        HeroDeployed,
        PerkDeployed,
        Died
    }

    //hero specific
    public int HeroPerkClassId;
    public int ClassId = -1;
    public int Count;
    public int Level = 1;
    public int UseControlCount;
    public int UseLeftCount;
    public bool IsDeployed;
    public bool HeroPerkUsed;
    public int? Energy;
    public bool Disabled;
    public DeployWidgetState State;
    public bool Hero;
    public HeroState HeroCurrentState;
    public bool HeroDeployed { get { return HeroCurrentState == HeroState.HeroDeployed; } set { HeroCurrentState = value ? HeroState.HeroDeployed : HeroState.None; } }
    public float HeroLeftHpPart = 1;
    public int? FactoryPos;

    public int Code;
    public string DeployIcon;

    public long perkCooldownPeriod;
    public long perkCooldownAt;

    public DeployUnitsInfo()
    {
    }

    public DeployUnitsInfo(int classId, int count, int level, DeployWidgetState state, int? energy = null, bool perkCooldownIsActive = false,
        bool hero = false, HeroState heroDeployed = HeroState.None, int? factoryPos = null, int code = 0)
    {
        this.ClassId = classId;
        this.Count = count;
        this.Level = level;
        this.State = state;

        this.Energy = energy;
        this.Hero = hero;
        HeroCurrentState = heroDeployed;

        this.FactoryPos = factoryPos;

        this.Code = code;
    }

    public bool HeroIsAtActiveState()
    {
        return HeroCurrentState == HeroState.HeroDeployed || HeroCurrentState == HeroState.PerkDeployed;
    }

    public bool HeroHasAbilityToControlTarget()
    {
        if (!this.Hero) return false;
        return this.UseControlCount > 0 && this.UseLeftCount > 0;
    }

    public bool HeroCanControlTargetOrHasPerkToDeploy()
    {
        return this.HeroHasAbilityToControlTarget() || this.HeroHasAndCanPerkToDeploy();
    }

    public bool HeroHasAndCanPerkToDeploy()
    {
        if (!this.Hero) return false;
        return this.HeroPerkClassId > 0 && !this.HeroPerkUsed;
    }

    public string Name
    {
        get { return null; }
    }
}
