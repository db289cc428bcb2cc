/// <summary>
/// Wraps a Unity Ads helper with logging and an extra readiness check. IsReady refuses while a
/// stored "dont_show_video" time lies in the future by server time, and also when the video-reward
/// action reports an error. The finished, skipped and failed events only log, and they are
/// subscribed only when the platform supports ads.
/// </summary>
public static class fxUnityAds
{
	public static void Initialize()
	{
		if (!UnityAdsHelper.isSupported)
		{
			zalleZo.Debug("fxUnityAds", "UnityAds not supported");
		}
		else
		{
			// Each call to Initialize adds another set of handlers.
			UnityAdsHelper.onFinished += onFinishedEvent;
			UnityAdsHelper.onSkipped += onSkippedEvent;
			UnityAdsHelper.onFailed += onFailedEvent;
		}
	}

	public static bool IsReady(string zoneId = null)
	{
		int num = 0;
		if (PlayerPrefsManager.HasKey("dont_show_video"))
		{
			num = PlayerPrefsManager.GetInt("dont_show_video");
			// The stored value is compared with the server time in seconds; while it is ahead, the
			// helper is never asked.
			if (MonoSingleton<SyncQueue>.get.serverTimeSec < num)
			{
				return false;
			}
		}
		bool flag = UnityAdsHelper.IsReady(zoneId);
		string text = "IsReady(" + ((!string.IsNullOrEmpty(zoneId)) ? zoneId : "null") + "): " + flag;
		zalleZo.Info("fxUnityAds", text);
		GetVideoReward getVideoReward = new GetVideoReward();
		// A non-empty result is treated as an error message and forces false even when an ad is
		// ready.
		string text2 = getVideoReward.Execute(true, true, true, true);
		if (!string.IsNullOrEmpty(text2))
		{
			zalleZo.Info("fxUnityAds", "IsReady -> videoRewardAction -> err: " + text2);
			flag = false;
		}
		return flag;
	}

	public static void ShowAd(string zoneId = null)
	{
		// A null zone id adds nothing to the logged text, because C# concatenates null as an empty
		// string.
		string message = "Showing ad for zoneId: " + zoneId;
		zalleZo.Info("fxUnityAds", message);
		UnityAdsHelper.ShowAd(zoneId);
	}

	private static void onFinishedEvent()
	{
		string message = "UnityAd finished";
		zalleZo.Info("fxUnityAds", message);
	}

	private static void onSkippedEvent()
	{
		string message = "UnityAd skipped";
		zalleZo.Info("fxUnityAds", message);
	}

	private static void onFailedEvent()
	{
		string message = "UnityAd failed";
		zalleZo.Info("fxUnityAds", message);
	}
}
