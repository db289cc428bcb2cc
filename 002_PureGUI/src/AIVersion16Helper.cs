/// <summary>
/// Holds the lowest supported AI version, 16, in a writable static field.
/// </summary>
public static class AIVersion16Helper
{
	public static int SUPPORT_MIN_AI_VERSION = 16;
}
