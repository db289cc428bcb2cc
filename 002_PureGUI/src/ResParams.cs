/// <summary>
/// Keys of a resource building's config.
/// </summary>
public static class ResParams
{
	public const string Resource = "Resource";
}
