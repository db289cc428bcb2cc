/// <summary>
/// Defender variant: splash misses cells beyond the squared radius, when one is set.
/// </summary>
public class BerserkDefender : UnitTargeted
{
    protected override bool CheckIfSplashDoesntReachCoord(int x, int y)
    {
        return _squareRadius != null && (int)_squareRadius < (x * x + y * y);
    }
}
