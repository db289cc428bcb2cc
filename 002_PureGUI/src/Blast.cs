/// <summary>
/// Every attack is delivered as a blast shot, whatever the favourite target.
/// </summary>
public class Blast : Unit
{
    protected override void DealDamage(long time, MapObjectType favouriteTarget)
    {
        BlastShot(time, false);
    }
}
