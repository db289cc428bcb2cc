
/// <summary>
/// Holds three integer counts: a total limit, built units and production units.
/// </summary>
public class FactoriesData
{
	public int TotalLimit;
	public int BuiltUnits;
	public int ProductionUnits;
}
