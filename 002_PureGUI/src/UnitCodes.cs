/// <summary>
/// Unit codes; each value shown is a UnitClasses value plus one or two.
/// </summary>
public enum UnitCodes
{
    Marine         = 101,
    Thor           = 401,
    Ghost          = 701,
    Devastator     = 901,

    Marine2        = 102,
}
