
/// <summary>
/// Perk applied on owner hero when perk occurs.
/// Used in defence, always for one hero.
/// </summary>
public class HeroPerk : Perk
{
    /// <summary>
    /// The hero this perk acts on. Its HeroPerkActive flag and perk effect are toggled here, and
    /// its object id is written into the deploy log.
    /// </summary>
    public MapObject PerkHero;

    public override bool IsHeroPerk()
    {
        return true;
    }

    /// <summary>
    /// The hero's perk flag and effect are turned on only after the base deploy has run.
    /// </summary>
    public override void Deploy(long time)
    {
        base.Deploy(time);
        ActivatePerkEffect();
    }

    protected virtual void ActivatePerkEffect()
    {
        (PerkHero as Hero).HeroPerkActive = true;
        (PerkHero as Hero).EnablePerkEffect(this);
    }

    /// <summary>
    /// Returns false when PerkHero is not a Hero, and also when that hero is not deployed and
    /// alive.
    /// </summary>
    protected bool HeroIsDeployedAndAlive()
    {
        var hero = PerkHero as Hero;
        if (hero == null || !hero.DeployedAndAlive())
            return false;

        return true;
    }

    /// <summary>
    /// Clears the hero's active-perk flag before the base self-destruction check runs.
    /// </summary>
    protected override void CheckAttackSelfDestruction(long time)
    {
        (PerkHero as Hero).HeroPerkActive = false;
        base.CheckAttackSelfDestruction(time);
    }

    /// <summary>
    /// Removes the perk effect from the hero before the base cleanup.
    /// </summary>
    protected override void CleanOnDestroyed()
    {
        (PerkHero as Hero).DisablePerkEffect(this);
        base.CleanOnDestroyed();
    }

    /// <summary>
    /// Writes two entries: a D entry that carries the hero's object id, then a De entry without it.
    /// </summary>
    protected override void AddDeployEntryToLog(long time)
    {
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.D, false, !NotDeployIgnoreAndDefender(),
            Position, false, null, 0, PerkHero.ObjectId);
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.De, false, !NotDeployIgnoreAndDefender(),
            Position);
    }

    // to implement in derived
    public virtual void CastPerkOnHero(Unit hero, long time)
    {
    }

    /// <summary>
    /// Hook for subclasses. HeroDefender calls CastPerkOnHero when HP crosses its threshold, and
    /// calls this one once the perk time has passed.
    /// </summary>
    public virtual void ResetPerkOnHero(Unit hero, long time)
    {
    }
}
