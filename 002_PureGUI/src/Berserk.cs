/// <summary>
/// Splash misses a cell whose squared distance exceeds the set squared radius.
/// </summary>
public class Berserk : Unit
{
    protected override bool CheckIfSplashDoesntReachCoord(int x, int y)
    {
        return _squareRadius != null && (int)_squareRadius < (x * x + y * y);
    }
}
