/// <summary>
/// Where an asset is in its loading.
/// </summary>
public enum LoadingStateEnum
{
	EMPTY,
	NOT_LOADED = EMPTY,
	NOTLOADED = NOT_LOADED,
	LOADING,
	LOADED,
	UNLOADED
}
