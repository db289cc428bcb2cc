/// <summary>
/// The mode the game is in.
/// </summary>
public enum AppState
{
	Loading,
	Builder,
	Visit,
	Battle,
	Replay,
	BaseEditor,
	HijackBattle,
	HijackReplay
}
