/// <summary>
/// The roundings a modifier's "round" parameter names.
/// </summary>
public enum RoundOperators
{
	_ceil,
	_floor
}
