/// <summary>
/// The comparisons a modifier's "operator" parameter names.
/// </summary>
public enum CheckParamOperators
{
	_equal,
	_not_equal,
	_more,
	_less,
	_more_equal,
	_less_equal
}
