/// <summary>
/// Five values named only by one or two letters, numbered zero to four in declared order.
/// </summary>
public enum UnitLogAction
{
	D,
	M,
	A,
	De,
	Sq
}
