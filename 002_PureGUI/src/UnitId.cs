/// <summary>
/// Unit ids that the older blur screen names; the stealth fighter's id is named in no other file and
/// stands here as a placeholder that matches no unit.
/// </summary>
public enum UnitId
{
	STEALTHFIGHTER = -1
}
