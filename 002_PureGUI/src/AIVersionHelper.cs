public static class AIVersion19Helper
{
    public static int SUPPORT_MIN_AI_VERSION = 19;
}

public static class AIVersion20Helper
{
    public static int SUPPORT_MIN_AI_VERSION = 20;
}

/// <summary>
/// Selects rule behaviour by AI version: replays use the version they were recorded with,
/// everything else uses 20.
/// </summary>
public static class AIVersionHelper
{
    private static int GetAIVersion()
    {
        int ai_version = 20;
        // Replays with ReplayAIVersion of 0 or less fall back to the default 20.
        if (App.isInstantinated && ClassSingleton<LibModel>.isInstantinated &&
            App.Instance.AppState == AppState.Replay && ClassSingleton<LibModel>.Instance.ReplayAIVersion > 0)
            ai_version = ClassSingleton<LibModel>.Instance.ReplayAIVersion;

        return ai_version;
    }

    /// <summary>
    /// Checks if retreat is saved in logs for the current AI version.
    /// </summary>
    public static bool RetreatSavedInLogs()
    {
        int ai_version = GetAIVersion();

        // Example: a replay recorded at version 18 returns false; 19 and above return true.
        if (ai_version >= AIVersion19Helper.SUPPORT_MIN_AI_VERSION)
            return true;

        return false;
    }

    /// <summary>
    /// Checks if bombs support damage limited by housing space.
    /// </summary>
    public static bool BombsSupportLimitHousingSpaceDmg()
    {
        int ai_version = GetAIVersion();

        // Example: a version 19 replay returns false, so the housing-space limit does not apply to
        // it.
        if (ai_version >= AIVersion20Helper.SUPPORT_MIN_AI_VERSION)
            return true;

        return false;
    }
}
