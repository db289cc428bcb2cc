/// <summary>
/// This class contains public static members that are used during the build process.
/// </summary>
public class BuildSettings
{
	public static readonly string VERSION = "3.25.15";
	public static readonly string GIT_COMMIT = "";
	public static readonly bool DEVELOP_BUILD = false;
	public static readonly ushort POP_PORT;

	public static readonly string OTA_GAME_NAME = "gc";

	/// <summary>
	/// Feature compares this against per-feature target versions. A value of 0 lets every target
	/// version pass.
	/// </summary>
	public static readonly int VERSION_NUMBER = 32515;
	public static readonly string SERVER_URL = "http://prod-server.example";
	public static readonly string POP_URL = "";

	public const int AI_VERSION = 20;
	public const int MIN_AI_VERSION_SUPPORT = 17;

	public const int ALWAYS_LATEST_BUILD = 0;
}
