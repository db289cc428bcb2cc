
/// <summary>
/// Hero variant that sends perk casting (with false), perk effect toggles and view controller
/// resets to the Atlas helpers of its base, and plays its deploy sound as a 2D sound keyed by
/// ClassId.
/// </summary>
public class AtlasHero : Hero
{
    public AtlasHero() : base()
    {
    }

    public override void CastPerk()
    {
        CastPerkAtlas(false);
    }

    protected override void PlayDeploySound()
    {
        MapView.PlaySound2D(ClassId.ToString(), "deploy");
    }

    public override void EnablePerkEffect(HeroPerk perk)
    {
        EnableAtlasPerkEffect(perk);
    }

    public override void DisablePerkEffect(HeroPerk perk)
    {
        DisableAtlasPerkEffect(perk);
    }

    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();
        ResetAtlasController();
    }

    protected override void ResetViewController()
    {
        ResetAtlasController();
    }
}
