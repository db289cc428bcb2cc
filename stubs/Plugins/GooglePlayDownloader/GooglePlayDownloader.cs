// Stands in for Google Play's expansion-file (OBB) downloader plugin (a device service that can't be had here): not on Android, no external storage, no expansion file.
public static class GooglePlayDownloader
{
    public static int obb_version = -1;

    public static bool RunningOnAndroid()
    {
        return false;
    }

    public static void InitKey()
    {
    }

    public static string GetExpansionFilePath()
    {
        return null;
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        return null;
    }

    public static void FetchOBB()
    {
    }
}
