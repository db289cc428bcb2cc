/// <summary>
/// Unit class IDs, spaced in steps of hundreds.
/// </summary>
public enum UnitClasses
{
    Marine         = 100,
    Thor           = 400,
    Ghost          = 700,
    Devastator     = 900
}
