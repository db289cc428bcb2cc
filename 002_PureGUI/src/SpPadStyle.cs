/// <summary>
/// Has no named members; a variable of it defaults to zero.
/// </summary>
public enum SpPadStyle
{
}
