/// <summary>
/// Behaves like Seeres on a UnitTargeted base, but passes true to SeeresSummonUnits after each
/// attack and path step.
/// </summary>
public class SeeresDefender : UnitTargeted
{
    public override void Attack(long time) {
        base.Attack(time);
        SeeresSummonUnits(time, true);
    }

    public override void MoveToNextPoint(long time) {
        base.MoveToNextPoint(time);
        SeeresSummonUnits(time, true);
    }
}
