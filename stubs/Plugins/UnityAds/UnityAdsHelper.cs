// Stands in for the Unity Ads helper (an ad service that can't be had here): not supported, no ad is ever ready or shown.
using System;

public static class UnityAdsHelper
{
    public static event Action onFinished;
    public static event Action onSkipped;
    public static event Action onFailed;

    public static bool isSupported
    {
        get { return false; }
    }

    public static bool IsReady(string zoneId)
    {
        return false;
    }

    public static void ShowAd(string zoneId)
    {
    }

    public static void SetGamerSID(string sid)
    {
    }
}
