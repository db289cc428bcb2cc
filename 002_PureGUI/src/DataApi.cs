/// <summary>
/// Keys of the user's data in the world model.
/// </summary>
public static class DataApi
{
	public const string USER_UPGRADES = "upgrades";
}
