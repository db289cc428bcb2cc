/// <summary>
/// Stimpack variant that raises move speed by MoveSpeedIncrease and leaves damage unchanged.
/// </summary>
public class AcceleratorPerk : StimpackPerk
{
    protected override int GetBuffedSpeed(int speed)
    {
        return speed + MoveSpeedIncrease;
    }

    protected override int GetBuffedDamage(int dmg)
    {
        return dmg;
    }
}
