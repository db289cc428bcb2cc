/// <summary>
/// Holds one value, JustCreated, which is zero and so the default.
/// </summary>
public enum SpFlag
{
	JustCreated
}
