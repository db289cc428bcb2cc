/*
 * Owns one lazily created AssetsDownloadManager in a static field and routes start, shutdown and
 * reload through it.
 */
using System;

public class AssetsDownloadManagerSysManager : SubsystemMgrBase<AssetsDownloadManagerSysManager>
{
	private static AssetsDownloadManager _manager_instance;

	private Job ReloadAndStartApplyingAssetsJob;

	private AssetsDownloadManager GetManager()
	{
		if (_manager_instance == null)
		{
			zalleZo.Debug(this, "Creating new AssetsDownloadManager");
			_manager_instance = new AssetsDownloadManager();
		}
		return _manager_instance;
	}

	public void StartDownload(Action finishAction = null)
	{
		AssetsDownloadManager manager = GetManager();
		// Starting is refused while the manager reports shutdown mode.
		if (manager.InShutdownMode)
		{
			zalleZo.Error(this, "Manager is shutting down. Doing nothing");
		}
		else
		{
			manager.StartDownload(finishAction);
		}
	}

	public static void ShutDown()
	{
		if (_manager_instance != null)
		{
			_manager_instance.ShutDown();
			_manager_instance = null;
		}
	}

	/// <summary>
	/// Shuts down and drops the current manager, so the StartDownload below lazily creates a fresh
	/// one. When that download finishes, the callback lets whichever manager is current apply its
	/// assets, and does nothing if ShutDown has cleared it in the meantime.
	/// </summary>
	public void ReloadAndStartApplyingAssets()
	{
		zalleZo.Debug(this, "Started ReloadAndStartApplyingAssets ...");
		AssetsDownloadManager manager = GetManager();
		manager.ShutDown();
		_manager_instance = null;
		StartDownload(delegate
		{
			if (_manager_instance != null)
			{
				_manager_instance.AllowAssetsApplicationAndApplyDownloaded();
			}
		});
	}
}
