/// <summary>
/// Three overheat levels; no_over_heat is the zero default, then overheat1, overheat2.
/// </summary>
public enum OverheatLevel
{
	no_over_heat,
	overheat1,
	overheat2
}
