/*
 * Downloads, loads and applies a fixed list of Unity asset bundles, one at a time, as chained
 * coroutine jobs. StartDownload runs Download, which runs DownloadAndApplyAssets; that calls
 * GetAsset for each eligible entry, and GetAsset hands the loaded bundle to a callback that runs
 * the entry's processor when application is allowed. AllowAssetsApplicationAndApplyDownloaded
 * stops the download, applies bundles that are already downloaded, then restarts the download.
 * Once both download_completed and application_completed are set, StartRetryIfAllDone retries
 * failed bundles with growing delays. Every running job is kept in a field, so StopAllJobs and
 * ShutDown can kill the whole chain at any point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

public class AssetsDownloadManager
{
	/// <summary>
	/// Graphics plus system memory in MB, set by StartDownload and read by the AUTO quality bands
	/// in ShouldDownloadAsset. It is static, so all instances share it, and it stays 0 until
	/// StartDownload runs, which falls in the lowest band.
	/// </summary>
	private static int MEMORY_SIZE_IN_MB_ON_DEVICE;

	/// <summary>
	/// Music entries pass this as forced_version, so GetAssetBundleVersion uses it in place of
	/// BuildSettings.VERSION_NUMBER for their cache version.
	/// </summary>
	public static int MUSIC_VERSION = 1;
	public static int SOUNDS_VERSION = 1;

	/// <summary>
	/// Set by ShutDown. The download, apply and retry loops skip their remaining entries when it is
	/// set, the bundle callbacks return at once, and no retry or restarted download is scheduled.
	/// </summary>
	public bool InShutdownMode = false;

	/// <summary>
	/// The entries are handled in list order, one at a time. ShouldDownloadAsset lets through only
	/// the hires or midres entry that matches the chosen quality. A steam_download_type of None
	/// skips the entry on steam. The *_download_type fields decide in IsStreamingAssets whether a
	/// bundle loads from the local streaming assets folder instead of the network.
	/// </summary>
	private List<AssetDownloadMetadata> ASSETS_DOWNLOAD_CONFIG = new List<AssetDownloadMetadata>() {
		new AssetDownloadMetadata() {
			// Each hires entry has a midres twin that uses the same processor target, so the
			// quality filter selects which variant a device gets.
			bundle_name = "hires_ImperatorEnvAlbedo",
			processor = new AssetDownloaderMaterialManager("ImperatorEnvAlbedo"),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
		
		new AssetDownloadMetadata() {
			bundle_name = "hires_cc_diffuse",
			processor = new AssetDownloaderMaterialManager("cc_diffuse"),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
		
		new AssetDownloadMetadata() {
			bundle_name = "hires_defence_01",
			processor = new AssetDownloaderMaterialManager("defence_01"),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
	

		new AssetDownloadMetadata() {
			bundle_name = "hires_buildings_01",
			processor = new AssetDownloaderMaterialManager("buildings_01", false, true, true),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},

		new AssetDownloadMetadata() {
			bundle_name = "hires_units_01",
			processor = new AssetDownloaderMaterialManager("units_01"),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},


		new AssetDownloadMetadata() {
			bundle_name = "hires_units_02",
			processor = new AssetDownloaderMaterialManager("units_02"),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
		

		new AssetDownloadMetadata() {
			bundle_name = "hires_land",
			processor = new AssetDownloaderLandMaterialManager(),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},


		new AssetDownloadMetadata() {
			bundle_name = "midres_ImperatorEnvAlbedo",
			processor = new AssetDownloaderMaterialManager("ImperatorEnvAlbedo"),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},

		new AssetDownloadMetadata() {
			bundle_name = "midres_cc_diffuse",
			processor = new AssetDownloaderMaterialManager("cc_diffuse"),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
		
		new AssetDownloadMetadata() {
			bundle_name = "midres_defence_01",
			processor = new AssetDownloaderMaterialManager("defence_01"),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},


		new AssetDownloadMetadata() {
			bundle_name = "midres_buildings_01",
			processor = new AssetDownloaderMaterialManager("buildings_01", false, true, true),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},

		new AssetDownloadMetadata() {
			bundle_name = "midres_units_01",
			processor = new AssetDownloaderMaterialManager("units_01"),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},


		new AssetDownloadMetadata() {
			bundle_name = "midres_units_02",
			processor = new AssetDownloaderMaterialManager("units_02"),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
		

		new AssetDownloadMetadata() {
			bundle_name = "midres_land",
			processor = new AssetDownloaderLandMaterialManager(),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},


		new AssetDownloadMetadata() {
			bundle_name = "music_ambience",
			forced_version = MUSIC_VERSION,
			processor = new AssetDownloaderMusicManagerDelegate(),
			android_download_type = AssetDownloadType.StreamingAssets,
			wsa_download_type = AssetDownloadType.StreamingAssets,
			steam_download_type = AssetDownloadType.StreamingAssets,
			canvas_download_type = AssetDownloadType.StreamingAssets,
			unload_bundle_after_process_asset = false
		},


		new AssetDownloadMetadata() {
			bundle_name = "music_city",
			forced_version = MUSIC_VERSION,
			processor = new AssetDownloaderMusicManagerDelegate(),
			android_download_type = AssetDownloadType.StreamingAssets,
			wsa_download_type = AssetDownloadType.StreamingAssets,
			steam_download_type = AssetDownloadType.StreamingAssets,
			canvas_download_type = AssetDownloadType.StreamingAssets,
			unload_bundle_after_process_asset = false
		},


		new AssetDownloadMetadata() {
			bundle_name = "music_battle",
			forced_version = MUSIC_VERSION,
			processor = new AssetDownloaderMusicManagerDelegate(),
			android_download_type = AssetDownloadType.StreamingAssets,
			wsa_download_type = AssetDownloadType.StreamingAssets,
			steam_download_type = AssetDownloadType.StreamingAssets,
			canvas_download_type = AssetDownloadType.StreamingAssets,
			unload_bundle_after_process_asset = false
		},


		new AssetDownloadMetadata() {
			bundle_name = "music_defeat",
			forced_version = MUSIC_VERSION,
			processor = new AssetDownloaderMusicManagerDelegate(),
			android_download_type = AssetDownloadType.StreamingAssets,
			wsa_download_type = AssetDownloadType.StreamingAssets,
			steam_download_type = AssetDownloadType.StreamingAssets,
			canvas_download_type = AssetDownloadType.StreamingAssets,
			unload_bundle_after_process_asset = false
		},


		new AssetDownloadMetadata() {
			bundle_name = "music_victory",
			forced_version = MUSIC_VERSION,
			processor = new AssetDownloaderMusicManagerDelegate(),
			android_download_type = AssetDownloadType.StreamingAssets,
			wsa_download_type = AssetDownloadType.StreamingAssets,
			steam_download_type = AssetDownloadType.StreamingAssets,
			canvas_download_type = AssetDownloadType.StreamingAssets,
			unload_bundle_after_process_asset = false
		},


		new AssetDownloadMetadata() {
			bundle_name = "ui_Interface",
			processor = new AssetDownloaderMaterialManager("ui.Interface", false, false, false, true),
			platforms = new[]{Platforms.iphone}
		},

		
		new AssetDownloadMetadata() {
			bundle_name = "hires_land_2",
			processor = new AssetDownloaderLandMaterialManager(),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
		

		new AssetDownloadMetadata() {
			bundle_name = "hires_land_3",
			processor = new AssetDownloaderLandMaterialManager(),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
		

		new AssetDownloadMetadata() {
			bundle_name = "hires_land_4",
			processor = new AssetDownloaderLandMaterialManager(),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},

		
		new AssetDownloadMetadata() {
			bundle_name = "hires_map_diff_2048",
			processor = new AssetDownloaderMaterialManager("map_diff_2048"),
			quality = EAssetDownloaderSettingsQuality.HIGH,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},


		new AssetDownloadMetadata() {
			bundle_name = "midres_land_2",
			processor = new AssetDownloaderLandMaterialManager(),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
		

		new AssetDownloadMetadata() {
			bundle_name = "midres_land_3",
			processor = new AssetDownloaderLandMaterialManager(),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
		

		new AssetDownloadMetadata() {
			bundle_name = "midres_land_4",
			processor = new AssetDownloaderLandMaterialManager(),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},

		
		new AssetDownloadMetadata() {
			bundle_name = "midres_map_diff_2048",
			processor = new AssetDownloaderMaterialManager("map_diff_2048"),
			quality = EAssetDownloaderSettingsQuality.MEDIUM,
			steam_download_type = AssetDownloadType.None,
			wsa_download_type = AssetDownloadType.StreamingAssets
		},
		
	};

	/// <summary>
	/// retry_count is incremented before this check, so a failed bundle gets retries at counts 1 to
	/// 4, with waits of 2, 4, 6 and 8 seconds. At count 5 it is given up.
	/// </summary>
	private static int MAX_RETRIES = 5;

	/// <summary>
	/// Guards StartDownload so that only the first call starts the chain.
	/// </summary>
	private bool started = false;
	/// <summary>
	/// When true, OnDownloadAndApplyAssetsPass runs each processor as soon as its bundle arrives.
	/// When false, bundles are only marked downloaded and wait for ApplyAlreadyDownloadedAssets.
	/// </summary>
	private bool applying = false;

	/// <summary>
	/// StartRetryIfAllDone acts only once both of these flags are true, whatever order the download
	/// and apply passes finish in.
	/// </summary>
	private bool download_completed = false;
	private bool application_completed = false;

	/// <summary>
	/// Each job handle is killed and set to null by its own Release method, and StopAllJobs calls
	/// all of them.
	/// </summary>
	private Job DownloadJob;
	private Job ApplyAlreadyDownloadedAssetsJob;
	private Job StartRetryJob;
	/// <summary>
	/// Kept so that ApplyAlreadyDownloadedAssets can restart Download with the same finish action
	/// it was first given.
	/// </summary>
	private Action download_finish_action;

	/// <summary>
	/// When a finishAction is given, Download calls it in place of StartRetryIfAllDone, so retries
	/// then start only through the apply pass.
	/// </summary>
	public void StartDownload(Action finishAction = null)
	{
		if (started)
		{
			zalleZo.Warn(this, "Trying to start download when it already started");
			return;
		}
		
		// SystemInfo reports both values in MB. For example, 1024 + 3072 gives 4096, which is
		// above the 1024 band, so AUTO picks HIGH.
		MEMORY_SIZE_IN_MB_ON_DEVICE = SystemInfo.graphicsMemorySize + SystemInfo.systemMemorySize;
		started = true;
		
		zalleZo.Info(this, "Initialized. Memory: " + MEMORY_SIZE_IN_MB_ON_DEVICE);
		
		// This also kills an apply pass that is still running, because StopAllJobs releases every
		// job handle.
		StopAllJobs();
		
		download_finish_action = finishAction;
		DownloadJob = Job.make(Download(finishAction));
	}

	/// <summary>
	/// The flag is set before jobs are killed, so any coroutine step that still runs sees shutdown
	/// and exits.
	/// </summary>
	public void ShutDown()
	{
		InShutdownMode = true;
		StopAllJobs();
	}

	/// <summary>
	/// Kills every job in the chain, tells each processor to kill its jobs, and stops
	/// AssetBundleManager's current download. This leaves no stale handle behind before a new job
	/// is stored.
	/// </summary>
	private void StopAllJobs()
	{
		ReleaseDownloadJob();
		ReleaseDownloadAndApplyAssetsJob();
		ReleaseGetAssetJob();
		ReleaseProcessAssetJob();
		ReleaseDownloadAssetBundleJob();
		ReleaseGetAssetCallbackJob();
		ReleaseAssetsMetadataJobs();
		
		ReleaseStartRetryJob();
		ReleaseApplyAlreadyDownloadedAssetsJob();
		
		zalleZo.Info(this, "Stopping AssetBundleManager download");
		AssetBundleManager.StopCurrentDownload();
	}

	private void ReleaseApplyAlreadyDownloadedAssetsJob()
	{
		JobHelper.kill_job(ApplyAlreadyDownloadedAssetsJob);
		ApplyAlreadyDownloadedAssetsJob = null;
	}

	private void ReleaseDownloadJob()
	{
		JobHelper.kill_job(DownloadJob);
		DownloadJob = null;
	}

	/// <summary>
	/// Only the first call acts. Bundles that arrive after it are processed straight away in
	/// OnDownloadAndApplyAssetsPass, because applying is then true.
	/// </summary>
	public void AllowAssetsApplicationAndApplyDownloaded()
	{
		if (applying)
		{
			zalleZo.Warn(this, "Trying to start assets application when it already started");
			return;
		}

		zalleZo.Info(this, "Starting applying assets");

		applying = true;
		
		// Stops a download that is still running; ApplyAlreadyDownloadedAssets then handles only
		// bundles already marked downloaded and starts the download again afterwards.
		StopAllJobs();
		
		ApplyAlreadyDownloadedAssetsJob = Job.make(ApplyAlreadyDownloadedAssets());
	}

	/// <summary>
	/// Only sets the flag, without stopping or starting anything, so it affects only bundles whose
	/// callback runs later. Setting it to true also makes a later
	/// AllowAssetsApplicationAndApplyDownloaded return early.
	/// </summary>
	public void AllowAssetsApplication(bool allowAssetApplication)
	{
		applying = allowAssetApplication;
	}

	/// <summary>
	/// Runs DownloadAndApplyAssets as a separate job and waits for it. It then marks the download
	/// done and hands control to finishAction, or to the retry check when no action was given.
	/// </summary>
	private IEnumerator Download(Action finishAction = null)
	{
		// Waits one frame before starting the inner job.
		yield return null;
		ReleaseDownloadAndApplyAssetsJob();

		_downloadAndApplyAssetsJob = Job.make(DownloadAndApplyAssets());
		while (JobHelper.is_running(_downloadAndApplyAssetsJob))
		{
			yield return null;
		}

		// Set even when some bundles failed. Their last_error is left for StartRetryIfAllDone to
		// find.
		download_completed = true;
		
		zalleZo.Info(this, "Assets download done");

		if (finishAction != null)
		{
			finishAction();
		}
		else
		{
			StartRetryIfAllDone();
		}
	}

	private Job _downloadAndApplyAssetsJob;
	
	private void ReleaseDownloadAndApplyAssetsJob()
	{
		JobHelper.kill_job(_downloadAndApplyAssetsJob);
		_downloadAndApplyAssetsJob = null;
	}

	/// <summary>
	/// Walks the config once. Entries already downloaded are skipped, which lets a restarted
	/// Download resume where the stopped one left off. Each eligible bundle gets its own GetAsset
	/// job, awaited before the next begins.
	/// </summary>
	private IEnumerator DownloadAndApplyAssets()
	{
		zalleZo.Info(this, "Initializing download");
		ReleaseJobsGetAssets();
		
		foreach (AssetDownloadMetadata asset_metadata in ASSETS_DOWNLOAD_CONFIG)
		{
			if (asset_metadata.downloaded)
			{
				continue;
			}

			if (!ShouldDownloadAsset(asset_metadata))
			{
				continue;
			}
			
			// Skips the rest of the entries without starting jobs once shutdown has begun.
			if (InShutdownMode) continue;
			
			ReleaseJobsGetAssets();
			_getAssetJob = Job.make(GetAsset(asset_metadata, false, OnDownloadAndApplyAssetsPass)); //not cached
			while (JobHelper.is_running(_getAssetJob))
			{
				yield return null;
			}

			ReleaseJobsGetAssets();
		}
	}

	/// <summary>
	/// Kills the four nested jobs that one GetAsset run can own. Through
	/// ReleaseDownloadAssetBundleJob this also stops AssetBundleManager's current download.
	/// </summary>
	private void ReleaseJobsGetAssets()
	{
		ReleaseGetAssetJob();
		ReleaseDownloadAssetBundleJob();
		ReleaseGetAssetCallbackJob();
		ReleaseProcessAssetJob();
	}

	private Job _getAssetJob;
	private void ReleaseGetAssetJob()
	{
		JobHelper.kill_job(_getAssetJob);
		_getAssetJob = null;
	}

	/// <summary>
	/// Callback for the download and retry passes. A null bundle means the download failed, and
	/// retry statistics are reported only when this was a retry. If applying is false, the bundle
	/// stays downloaded but not applied, so ApplyAlreadyDownloadedAssets picks it up later.
	/// </summary>
	private IEnumerator OnDownloadAndApplyAssetsPass(AssetDownloadMetadata asset_metadata, AssetBundle asset_bundle)
	{
		if (InShutdownMode) yield break;

		if (asset_bundle != null)
		{
			asset_metadata.downloaded = true;
			asset_metadata.bundle = asset_bundle;
			
			if (asset_metadata.retry_count > 0)
			{
				MonoSingleton<StatUtils>.get.assetRetrySuccess(asset_metadata.retry_count, asset_metadata.bundle_url);
			}
		}
		else
		{
			if (asset_metadata.retry_count > 0)
			{
				MonoSingleton<StatUtils>.get.assetRetryFailed(asset_metadata.retry_count, asset_metadata.bundle_url);
			}
		}
		
		if (applying)
		{
			// Marked applied before processing. The processor callback sets it back to false on
			// failure, so a later apply pass tries the entry again.
			asset_metadata.applied = true;

			ReleaseProcessAssetJob();
			
			bool assetProcessed = false;
			_processAssetJob = Job.make(asset_metadata.processor.process_asset(asset_metadata, asset_bundle, (asset_processed) => {
				assetProcessed = true;

				if (asset_processed)
				{
					string bundle_url = GetAssetBundleUrl(asset_metadata);
					// Computed the same way as in GetAsset, so the Unload key matches the key the
					// bundle was downloaded under.
					int bundle_version = VersionWithUnityVersion(GetAssetBundleVersion(asset_metadata.forced_version));
				
					// Music entries set this to false, so their bundles stay loaded after
					// processing.
					if (asset_metadata.unload_bundle_after_process_asset)
					{
						AssetBundleManager.Unload(bundle_url, bundle_version, false);
					}

					MonoSingleton<StatUtils>.get.assetApplicationSuccess(asset_metadata.bundle_url);
				}
				else
				{
					asset_metadata.applied = false;
					zalleZo.Error(this, "Error processing asset for " + asset_metadata.bundle_name + " in on-download callback!");
					
					MonoSingleton<StatUtils>.get.assetApplicationFailed(asset_metadata.bundle_url);
				}
			}));
		
			// The wait ends when the processor callback fires or the processor job stops running,
			// for example when it is killed. It always yields at least one frame.
			while (!assetProcessed)
			{
				yield return null;

				if (!JobHelper.is_running(_processAssetJob))
				{
					break;
				}
			}

			ReleaseProcessAssetJob();
		}
		else
		{
			yield break;
		}
	}

	private Job _processAssetJob;
	private void ReleaseProcessAssetJob()
	{
		JobHelper.kill_job(_processAssetJob);
		_processAssetJob = null;
	}

	/// <summary>
	/// Called at the end of Download and of ApplyAlreadyDownloadedAssets, and does nothing until
	/// both have completed. A bundle counts as failed when it is not downloaded and has a
	/// last_error, which GetAsset records on a download error.
	/// </summary>
	private void StartRetryIfAllDone()
	{
		zalleZo.Info(this, "StartRetryIfAllDone");

		if (InShutdownMode) return;
		
		// Clears every job handle before a retry job is stored.
		StopAllJobs();
		
		if (download_completed && application_completed)
		{
			bool hasFailedBundles = false;

			foreach (AssetDownloadMetadata bundle in ASSETS_DOWNLOAD_CONFIG)
			{
				if (!bundle.downloaded && !string.IsNullOrEmpty(bundle.last_error))
				{
					hasFailedBundles = true;
					break;
				}
			}

			if (hasFailedBundles)
			{
				ReleaseStartRetryJob();
				StartRetryJob = Job.make(StartRetry());
			}
			else
			{
				zalleZo.Info(this, "Nothing to retry");
			}
		}
	}

	private void ReleaseStartRetryJob()
	{
		JobHelper.kill_job(StartRetryJob);
		StartRetryJob = null;
	}

	/// <summary>
	/// Makes repeated passes over the config, retrying each failed bundle after a delay of
	/// retry_count × 2 seconds. The loop ends when a pass schedules no retry, either because every
	/// failed bundle has reached MAX_RETRIES or because none failed again.
	/// </summary>
	private IEnumerator StartRetry()
	{
		zalleZo.Info(this, "Starting retry if needed");

		var failed_bundles = new List<AssetDownloadMetadata>();
			
		bool has_retries = true;
		ReleaseJobsGetAssets();

		while (has_retries)
		{
			has_retries = false;

			foreach (AssetDownloadMetadata metadata in ASSETS_DOWNLOAD_CONFIG)
			{
				// After a shutdown break, has_retries stays false unless this pass had already
				// scheduled a retry. In that case the next pass breaks on its first entry, so the
				// loop still ends.
				if (InShutdownMode) break;
				
				if (!metadata.downloaded && !string.IsNullOrEmpty(metadata.last_error))
				{
					metadata.retry_count++;
				
					if (metadata.retry_count >= MAX_RETRIES)
					{
						zalleZo.Error(this, "Bundle " + metadata.bundle_name + " has reached maximum amount of retries - " + MAX_RETRIES + ". Last error: " + metadata.last_error);
						failed_bundles.Add(metadata);
					}
					else
					{
						has_retries = true;

						// For example, the third retry has retry_count 3 and waits 6 seconds.
						var seconds_for_retry = metadata.retry_count * 2;
						zalleZo.Warn(this, "Retrying bundle: " + metadata.bundle_name + " in " + seconds_for_retry + "(" + metadata.retry_count + ")");
					
						// realtimeSinceStartup is not affected by Time.timeScale, so a paused game
						// does not stretch the delay.
						float target = Time.realtimeSinceStartup + seconds_for_retry;
						while (Time.realtimeSinceStartup < target)
						{
							yield return null;
						}
						
						MonoSingleton<StatUtils>.get.assetRetryStarted(metadata.retry_count, metadata.bundle_url);

						ReleaseJobsGetAssets();
						// Uses the same callback as the first pass, so a success sets downloaded
						// and bundle and, when allowed, applies the asset.
						_getAssetJob = Job.make(GetAsset(metadata, false, OnDownloadAndApplyAssetsPass));
						while (JobHelper.is_running(_getAssetJob))
						{
							yield return null;
						}
						
						ReleaseJobsGetAssets();
					}
				}
			}
		}
		
		zalleZo.Info(this, "Done all retries");
		
		if (failed_bundles.Count > 0)
		{
			zalleZo.Error(this, "Not all bundles has downloaded");
			
			foreach (AssetDownloadMetadata metadata in failed_bundles)
			{
				zalleZo.Error(this, "Bundle failed to download: " + metadata.bundle_name + " with error " + metadata.last_error);
			}
		}
	}

	/// <summary>
	/// Applies every eligible entry that is downloaded but not yet applied. GetAsset is called with
	/// only_if_cached set, so it reuses the held bundle or loads it from cache, and never starts a
	/// network download here.
	/// </summary>
	private IEnumerator ApplyAlreadyDownloadedAssets()
	{
		zalleZo.Info(this, "Starting applying of assets");
		// Kills leftover processor jobs from a stopped pass before processors are started again.
		ReleaseAssetsMetadataJobs();
		ReleaseJobsGetAssets();
		
		foreach (AssetDownloadMetadata asset_metadata in ASSETS_DOWNLOAD_CONFIG)
		{
			if (!ShouldDownloadAsset(asset_metadata))
			{
				continue;
			}

			if (asset_metadata.downloaded && !asset_metadata.applied)
			{
				if (InShutdownMode)
				{
					continue;
				}

				ReleaseJobsGetAssets();
				_getAssetJob = Job.make(GetAsset(asset_metadata, true, OnApplyAlreadyDownloadedAssets));
				while (JobHelper.is_running(_getAssetJob))
				{
					yield return null;
				}

				ReleaseJobsGetAssets();
			}
		}

		// Set even when some entries could not be applied.
		application_completed = true;
		
		zalleZo.Info(this, "Done application of assets");
		// If the download was cut short by AllowAssetsApplicationAndApplyDownloaded, it restarts
		// here with the saved finish action. Download then skips the entries already downloaded,
		// and its own completion reaches the retry check with application_completed already true.
		if (started && !download_completed && !InShutdownMode)
		{
			DownloadJob = Job.make(Download(download_finish_action));
			yield break;
		}
		StartRetryIfAllDone();
	}

	/// <summary>
	/// Each config entry has its own processor instance, so this cancels the processing work of
	/// every entry.
	/// </summary>
	private void ReleaseAssetsMetadataJobs()
	{
		zalleZo.Info(this, "ReleaseAssetsMetadataJobs");

		foreach (var asset in ASSETS_DOWNLOAD_CONFIG)
		{
			if (asset.processor != null)
			{
				asset.processor.KillJobs();
			}
		}
	}

	/// <summary>
	/// Callback for the apply pass. A null bundle, for example when nothing was cached, leaves
	/// applied false so the entry can be applied later.
	/// </summary>
	private IEnumerator OnApplyAlreadyDownloadedAssets(AssetDownloadMetadata asset_metadata, AssetBundle asset_bundle)
	{
		var should_process = asset_bundle != null;

		if (InShutdownMode) yield break;

		if (should_process)
		{
			asset_metadata.applied = true;

			bool assetProcessed = false;
			ReleaseProcessAssetJob();
			_processAssetJob = Job.make(asset_metadata.processor.process_asset(asset_metadata, asset_bundle, (asset_processed) => {
				if (asset_processed)
				{
					string bundle_url = GetAssetBundleUrl(asset_metadata);
					int bundle_version = VersionWithUnityVersion(GetAssetBundleVersion(asset_metadata.forced_version));
				
					if (asset_metadata.unload_bundle_after_process_asset)
					{
						AssetBundleManager.Unload(bundle_url, bundle_version, false);
					}

					MonoSingleton<StatUtils>.get.assetApplicationSuccess(asset_metadata.bundle_url);
				}
				else
				{
					asset_metadata.applied = false;
					zalleZo.Error(this, "Error processing asset for " + asset_metadata.bundle_name + " on in apply-already-downloaded callback!");
					
					MonoSingleton<StatUtils>.get.assetApplicationFailed(asset_metadata.bundle_url);
				}
			}));
			
			// Here the wait ends when the processor job stops running.
			while (!assetProcessed)
			{
				yield return null;

				if (!JobHelper.is_running(_processAssetJob))
				{
					break;
				}
			}

			ReleaseProcessAssetJob();
		}
		
		yield break;
	}

	/// <summary>
	/// Checks run in order: steam opt-out, platform list, fixed quality setting, then AUTO quality.
	/// Entries with quality AUTO pass every quality check. Under AUTO, a server quality received
	/// for a device that is not WSA mobile wins. Otherwise iPhone uses MEDIUM at 512 MB or less and
	/// HIGH above. Other platforms use LOW at 512 MB or less, MEDIUM up to 1024 MB and HIGH above,
	/// so 768 MB selects the midres entries. report_errors only controls the log line for the
	/// platform check.
	/// </summary>
	private bool ShouldDownloadAsset(AssetDownloadMetadata metadata, bool report_errors = true)
	{
		zalleZo.Info(this, "Checking metadata: " + metadata.ToFxJson());

		zalleZo.Info(this, "Checking platforms: " + metadata.platforms);

		//To skip download on steam
		if (PlatformHelper.currentPlatform() == Platforms.steam && metadata.steam_download_type == AssetDownloadType.None)
		{
			return false;
		}

		if (metadata.platforms != null && Array.IndexOf(metadata.platforms, PlatformHelper.currentPlatform()) == -1)
		{
			if (report_errors)
			{
				zalleZo.Info(this, "Skipping " + metadata.bundle_name + " because it do not want platform " + PlatformHelper.currentPlatform());	
			}

			return false;
		}

		var settings_quality = AssetDownloaderSettings.GetQuality();

		if (settings_quality == EAssetDownloaderSettingsQuality.HIGH && metadata.quality != EAssetDownloaderSettingsQuality.HIGH && metadata.quality != EAssetDownloaderSettingsQuality.AUTO)
		{
			zalleZo.Info(this, "Skipping " + metadata.bundle_name + " because it do not want HIGH quality - this bundle for " + metadata.quality.ToString());
			return false;
		}

		if (settings_quality == EAssetDownloaderSettingsQuality.MEDIUM && metadata.quality != EAssetDownloaderSettingsQuality.MEDIUM && metadata.quality != EAssetDownloaderSettingsQuality.AUTO)
		{
			zalleZo.Info(this, "Skipping " + metadata.bundle_name + " because it do not want MEDIUM quality - this bundle for " + metadata.quality.ToString());
			return false;
		}

		if (settings_quality == EAssetDownloaderSettingsQuality.LOW && metadata.quality != EAssetDownloaderSettingsQuality.LOW && metadata.quality != EAssetDownloaderSettingsQuality.AUTO)
		{
			zalleZo.Info(this, "Skipping " + metadata.bundle_name + " because it do not want LOW quality - this bundle for " + metadata.quality.ToString());
			return false;
		}

		if (settings_quality == EAssetDownloaderSettingsQuality.AUTO)
		{
			if (DeviceFeatures.DeviceStatsReceived && DeviceFeatures.AssetsQuality != EAssetDownloaderSettingsQuality.AUTO && !PlatformHelper.IsWsaMobilePlatform)
			{
				var server_quality = DeviceFeatures.AssetsQuality;
	
				if (metadata.quality != EAssetDownloaderSettingsQuality.AUTO && metadata.quality != server_quality)
				{
					zalleZo.Info(this, "Skipping " + metadata.bundle_name + " because it do not want " + server_quality + " server quality - this bundle for " + metadata.quality.ToString());
					return false;
				}
			}
			else if (PlatformHelper.currentPlatform() == Platforms.iphone)
			{
				if (MEMORY_SIZE_IN_MB_ON_DEVICE <= 512)
				{
					if (metadata.quality != EAssetDownloaderSettingsQuality.AUTO && metadata.quality != EAssetDownloaderSettingsQuality.MEDIUM)
					{
						zalleZo.Info(this, "Skipping " + metadata.bundle_name + " because it do not want MEDIUM auto client quality - this bundle for " + metadata.quality.ToString());
						return false;
					}
				}
				else
				{
					if (metadata.quality != EAssetDownloaderSettingsQuality.AUTO && metadata.quality != EAssetDownloaderSettingsQuality.HIGH)
					{
						zalleZo.Info(this, "Skipping " + metadata.bundle_name + " because it do not want HIGH auto client quality - this bundle for " + metadata.quality.ToString());
						return false;
					}
				}
			}
			else
			{
				if (MEMORY_SIZE_IN_MB_ON_DEVICE <= 512)
				{
					if (metadata.quality != EAssetDownloaderSettingsQuality.AUTO && metadata.quality != EAssetDownloaderSettingsQuality.LOW)
					{
						zalleZo.Info(this, "Skipping " + metadata.bundle_name + " because it do not want LOW auto client quality - this bundle for " + metadata.quality.ToString());
						return false;
					}
				}
				else if (MEMORY_SIZE_IN_MB_ON_DEVICE <= 1024)
				{
					if (metadata.quality != EAssetDownloaderSettingsQuality.AUTO && metadata.quality != EAssetDownloaderSettingsQuality.MEDIUM)
					{
						zalleZo.Info(this, "Skipping " + metadata.bundle_name + " because it do not want MEDIUM auto client quality - this bundle for " + metadata.quality.ToString());
						return false;
					}
				}
				else
				{
					if (metadata.quality != EAssetDownloaderSettingsQuality.AUTO && metadata.quality != EAssetDownloaderSettingsQuality.HIGH)
					{
						zalleZo.Info(this, "Skipping " + metadata.bundle_name + " because it do not want HIGH auto client quality - this bundle for " + metadata.quality.ToString());
						return false;
					}
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Static and depends only on its input and Application.unityVersion, so download, cache lookup
	/// and unload all compute the same version for one entry.
	/// </summary>
	public static int VersionWithUnityVersion(int version)
	{
		var outputVersion = version;
			
		// Appends the digits of the running Unity version to the bundle version, e.g. version 7
		// with Unity "2019.4.1f1" gives "7" + "201941" + "1" = 72019411. If the concatenation does
		// not fit in an int, TryParse fails and the input version is returned.
		if (!int.TryParse(version + StringUtils.GetNumbers(Application.unityVersion), out outputVersion))
		{
			outputVersion = version;
			zalleZo.Warn("VersionWithUnityVersion", "Failed to parse unity version for asset bundle version");
		}

		return outputVersion;
	}

	/// <summary>
	/// Resolves the URL and cache version, then reuses a bundle the entry already holds, or
	/// downloads or loads it from cache through AssetBundleManager. The callback always runs, with
	/// a null bundle when loading failed or when only_if_cached was set and nothing was cached.
	/// </summary>
	private IEnumerator GetAsset(AssetDownloadMetadata metadata, bool only_if_cached, Func<AssetDownloadMetadata, AssetBundle, IEnumerator> cb)
	{
		zalleZo.Info(this, "Getting asset " + metadata.bundle_name + ". Cache: " + only_if_cached);
		
		AssetBundle asset_bundle = null;
		
		string asset_url = GetAssetBundleUrl(metadata);
		int asset_version = VersionWithUnityVersion(GetAssetBundleVersion(metadata.forced_version));

		// Stored so that the statistics calls in the callbacks can report the URL.
		metadata.bundle_url = asset_url;

		if (metadata.downloaded && metadata.bundle != null)
		{
			asset_bundle = metadata.bundle;
		}
		else
		{
			bool is_cached = Caching.IsVersionCached(asset_url, asset_version);

			// Equivalent to !only_if_cached || is_cached: the download pass always loads, and the
			// apply pass loads only from cache.
			if (!only_if_cached || (only_if_cached && is_cached == true))
			{
				if (!is_cached)
				{
					MonoSingleton<StatUtils>.get.assetBeginDownload(asset_url);
				}

				ReleaseDownloadAssetBundleJob();
				_downloadAssetBundleJob = Job.make(AssetBundleManager.downloadAssetBundle(asset_url, asset_version, false));
				while (JobHelper.is_running(_downloadAssetBundleJob))
				{
					yield return null;
				}

				ReleaseDownloadAssetBundleJob();
				// Waits one more frame before reading the result from AssetBundleManager.
				yield return null;

				string old_asset_version_last_error = AssetBundleManager.GetLastError(asset_url, asset_version);

				// A non-empty error leaves asset_bundle null and records last_error, which is what
				// StartRetryIfAllDone and StartRetry look for.
				if (!string.IsNullOrEmpty(old_asset_version_last_error))
				{
					metadata.last_error = old_asset_version_last_error;

					zalleZo.Error(this, "Error while loading asset " + asset_url + ": " + old_asset_version_last_error);
					MonoSingleton<StatUtils>.get.assetDownloadFailed(asset_url, old_asset_version_last_error);
				}
				else
				{
					if (is_cached)
					{
						MonoSingleton<StatUtils>.get.assetReceivedFromCache(asset_url);
					}
					else
					{
						MonoSingleton<StatUtils>.get.assetReceivedFromWWW(asset_url);
					}
					
					asset_bundle = AssetBundleManager.getAssetBundle(asset_url, asset_version);
				}
			}
		}

		ReleaseGetAssetCallbackJob();
		
		yield return null;
		// The callback runs as its own job, so StopAllJobs can kill it through
		// _getAssetCallbackJob.
		_getAssetCallbackJob = Job.make(cb(metadata, asset_bundle));
		while (JobHelper.is_running(_getAssetCallbackJob))
		{
			yield return null;
		}

		ReleaseGetAssetCallbackJob();
	}

	private Job _downloadAssetBundleJob;
	/// <summary>
	/// Also stops AssetBundleManager's current download, so every ReleaseJobsGetAssets and
	/// StopAllJobs call cancels any transfer in progress.
	/// </summary>
	private void ReleaseDownloadAssetBundleJob()
	{
		JobHelper.kill_job(_downloadAssetBundleJob);
		_downloadAssetBundleJob = null;
		
		AssetBundleManager.StopCurrentDownload();
	}

	private Job _getAssetCallbackJob;
	private void ReleaseGetAssetCallbackJob()
	{
		JobHelper.kill_job(_getAssetCallbackJob);
		_getAssetCallbackJob = null;
	}

	/// <summary>
	/// A null forced_version falls back to the build version. Music entries therefore always get
	/// version 1 before the Unity digits are appended.
	/// </summary>
	private int GetAssetBundleVersion(int? version)
	{
		if (version != null)
		{
			return (int)version;
		}

		return BuildSettings.VERSION_NUMBER;
	}

	/// <summary>
	/// A streaming entry resolves to &lt;streamingAssetsPath&gt;/bundles/&lt;name&gt;.unity3d, so
	/// "hires_land" becomes bundles/hires_land.unity3d. Otherwise the template from config
	/// "urls"/"static" key "ota_bundles_http" is filled with the game name as {0},
	/// BuildSettings.VERSION_NUMBER as {1} and the lowercased file name as {2}. The URL uses the
	/// build version even when forced_version is set.
	/// </summary>
	private string GetAssetBundleUrl(AssetDownloadMetadata metadata)
	{
		string bundle_url;
		string bundle_name = metadata.bundle_name.ToLower();
		
		if (IsStreamingAssets(metadata))
		{
			zalleZo.Info(this, "Loading " + metadata.bundle_name + " from streaming assets");
			bundle_url = Path.Combine(Application.streamingAssetsPath, "bundles/" + bundle_name + ".unity3d");
		}
		else
		{
			string base_bundle_url = null;
			
			base_bundle_url = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("urls", "static").GetValueOrDefault("ota_bundles_http", "http://bundles.example/{0}/{1}/{2}").ToString();
			
			zalleZo.Info(this, "Loading " + metadata.bundle_name + " from net");
			bundle_url = string.Format(base_bundle_url, BuildSettings.OTA_GAME_NAME, BuildSettings.VERSION_NUMBER, bundle_name + ".unity3d");
		}
		
		return bundle_url;
	}

	/// <summary>
	/// Only Android, win8 and steam can load from streaming assets, and each needs its own platform
	/// field set to StreamingAssets. On win8 every config entry loads locally, while on iPhone
	/// every bundle comes from the network.
	/// </summary>
	private bool IsStreamingAssets(AssetDownloadMetadata metadata)
	{
		if (!PlatformHelper.IsAnyAndroid && PlatformHelper.currentPlatform() != Platforms.win8 && PlatformHelper.currentPlatform() != Platforms.steam)
			return false;
		
		if (PlatformHelper.IsAnyAndroid && metadata.android_download_type != AssetDownloadType.StreamingAssets)
			return false;

		if (PlatformHelper.currentPlatform() == Platforms.win8 && metadata.wsa_download_type != AssetDownloadType.StreamingAssets)
			return false;

		if (PlatformHelper.currentPlatform() == Platforms.steam && metadata.steam_download_type != AssetDownloadType.StreamingAssets)
			return false;

		if (PlatformHelper.currentPlatform() == Platforms.canvas && metadata.steam_download_type != AssetDownloadType.StreamingAssets)
			return false;
		

		return true;
	}
}
