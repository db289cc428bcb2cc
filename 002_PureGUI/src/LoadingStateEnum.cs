/// <summary>
/// Where an asset is in its loading.
/// </summary>
public enum LoadingStateEnum
{
	EMPTY,
	// Nothing loaded (what a reset leaves), under each name the loaders ask for.
	NOT_LOADED = EMPTY,
	NOTLOADED = EMPTY,
	LOADING,
	LOADED,
	UNLOADED = EMPTY
}
