/// <summary>
/// The platforms the client runs on; the name is sent to the server.
/// </summary>
public enum Platforms
{
	unknown,
	iphone,
	android,
	amazon,
	samsung,
	tstore,
	win8,
	canvas,
	steam,
	editor
}
