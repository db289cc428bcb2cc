/// <summary>
/// Stages of the preloader, declared from Initializing through to Final.
/// </summary>
public enum PreloaderState
{
	Initializing,
	InitializingGUI,
	WaitingForServerData,
	UpdatingConfig,
	DownloadingAssets,
	LoadingScene,
	Final
}
