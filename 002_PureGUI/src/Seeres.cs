/// <summary>
/// A unit that calls SeeresSummonUnits after every attack and every path step.
/// </summary>
public class Seeres : Unit
{
    public override void Attack(long time) {
        base.Attack(time);
        SeeresSummonUnits(time);
    }

    public override void MoveToNextPoint(long time) {
        base.MoveToNextPoint(time);
        SeeresSummonUnits(time);
    }
}
