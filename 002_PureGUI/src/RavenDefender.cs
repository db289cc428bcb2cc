/// <summary>
/// Mirrors Raven on a UnitTargeted base. It rechecks rage damage after attacking, after moving
/// along either path and after deploying, takes splash damage from GetRavenDamage, tests allies
/// with RavenCheckAlly, and plays attack animations in sequence.
/// </summary>
public class RavenDefender : UnitTargeted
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
