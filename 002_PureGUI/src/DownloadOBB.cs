/*
 * Drives the Android expansion-file step before a scene loads. Awake checks for the main OBB and
 * starts a fetch if it is missing, recording the expansion path in the static expPath. Start then
 * polls until the main OBB file exists and loads SceneToLoad. Each stage reports to StatUtils.
 * Because expPath is shared static state, WaitForOBBDownload relies on CheckAndLoadOBB having run
 * first.
 */
using UnityEngine;
using System.Collections;

public class DownloadOBB : MonoBehaviour
{
	public string SceneToLoad;
	public static string expPath;

	public void Awake()
	{
		MonoSingleton<StatUtils>.get.obbDownloaderAwake();
		CheckAndLoadOBB();
	}

	public IEnumerator Start()
	{
		MonoSingleton<StatUtils>.get.obbDownloaderStart();
		yield return StartCoroutine(WaitForOBBDownload(SceneToLoad));
	}

	public static void CheckAndLoadOBB()
	{
		// Off Android, expPath is not assigned, so the wait coroutine that follows logs an error
		// and never loads the scene.
		if (!GooglePlayDownloader.RunningOnAndroid())
		{
			MonoSingleton<StatUtils>.get.obbDownloaderNotAnAndroid();
			zalleZo.Error("DownloadOBB/CheckAndLoadOBB", "Use GooglePlayDownloader only on Android device!");
			return;
		}

		GooglePlayDownloader.InitKey();

		expPath = GooglePlayDownloader.GetExpansionFilePath();
		if (expPath == null)
		{
			MonoSingleton<StatUtils>.get.obbDownloaderNoExternalStorageFromCheck();
			zalleZo.Error("DownloadOBB/CheckAndLoadOBB", "External storage is not available!");
			return;
		}

		string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		// The path is logged relative to the expansion directory by cutting off the first
		// expPath.Length characters.
		zalleZo.Info("DownloadOBB/CheckAndLoadOBB", "Main = ..." + (mainPath == null ? " NOT AVAILABLE" : mainPath.Substring(expPath.Length)));

		if (mainPath == null)
		{
			MonoSingleton<StatUtils>.get.obbDownloaderStartFetch(GooglePlayDownloader.obb_version);
			zalleZo.Info("DownloadOBB/CheckAndLoadOBB", "Fetch OBBs");
			GooglePlayDownloader.FetchOBB();

			zalleZo.Info("DownloadOBB/CheckAndLoadOBB",  "Expansion file started downloaded successfully");
		}
		else
		{
			zalleZo.Info("DownloadOBB/CheckAndLoadOBB", "Expansion file already downloaded");
		}
	}

	public static IEnumerator WaitForOBBDownload(string scene_to_load)
	{
		if (expPath == null)
		{
			MonoSingleton<StatUtils>.get.obbDownloaderNoExternalStorageFromWait(GooglePlayDownloader.obb_version);
			zalleZo.Error("DownloadOBB/WaitForOBBDownload", "External storage is not available!");

			yield break;
		}
		
		MonoSingleton<StatUtils>.get.obbDownloaderStartWait(GooglePlayDownloader.obb_version);
		
		// Polls every half second with no timeout until the main OBB file appears.
		while(GooglePlayDownloader.GetMainOBBPath(expPath) == null)
		{
			yield return new WaitForSeconds(0.5f);
		}

		MonoSingleton<StatUtils>.get.obbDownloaderDone(GooglePlayDownloader.obb_version);
		zalleZo.Info("DownloadOBB/WaitForOBBDownload", "Expansion file downloaded successfully");

		Application.LoadLevel (scene_to_load);
	}
}
