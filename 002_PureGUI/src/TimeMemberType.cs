/// <summary>
/// A part of a time span.
/// </summary>
public enum TimeMemberType
{
	day,
	hour,
	minute,
	second
}
