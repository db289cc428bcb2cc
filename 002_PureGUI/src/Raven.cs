/// <summary>
/// An attacking unit that rechecks rage damage after each attack, path step, external path step and
/// deploy. Its splash damage comes from GetRavenDamage, ally checks use RavenCheckAlly, and attack
/// animations play in sequence.
/// </summary>
public class Raven : Unit
{
    public override void Attack(long time) {
        base.Attack(time);
        CheckRageDamage();
    }

    public override void MoveToNextExternalPoint(long time) {
        base.MoveToNextExternalPoint(time);
        CheckRageDamage();
    }

    public override void MoveToNextPoint(long time) {
        base.MoveToNextPoint(time);
        CheckRageDamage();
    }

    public override void Deploy(long time) {
        base.Deploy(time);
        CheckRageDamage();
    }

    protected override int GetDamageForSplash() {
        return GetRavenDamage();
    }

    protected override bool CheckAlly(Unit unit) {
        return RavenCheckAlly(unit);
    }

    protected override bool IsSequentialAttackAnimationUse() {
        return true;
    }
}
