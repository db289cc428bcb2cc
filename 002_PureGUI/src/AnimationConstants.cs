/// <summary>
/// Names of the legacy animation clips the interface plays on models.
/// </summary>
public static class AnimationConstants
{
	// The tree holds no statue model; this is the clip name the tech lab form plays on it.
	public const string STATUE_ANIMATION_NAME = "idle";
}
