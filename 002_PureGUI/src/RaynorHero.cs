// ReSharper disable once RedundantUsingDirective

public class RaynorHero : Hero
{
    public override void CastPerk() {
        // Uses the shared Kratos casting routine with false instead of hero-specific logic.
        CastPerkKratos(false);
    }

    protected override void PlayDeploySound() {
        MapView.PlaySound2D(ClassId.ToString(), "deploy");
    }

    public override void EnablePerkEffect(HeroPerk perk) {
        EnableKratosPerkEffect(perk);
    }

    public override void DisablePerkEffect(HeroPerk perk) {
        DisableKratosPerkEffect(perk);
    }

    protected override void AfterInstantiate() {
        // After base instantiation the Kratos controller is reset. ResetViewController performs
        // the same reset on its own.
        base.AfterInstantiate();
        ResetKratosController();
    }

    protected override void ResetViewController() {
        ResetKratosController();
    }
}
