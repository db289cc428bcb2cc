/// <summary>
/// Server commands by number, as the Android quest inbox names them.
/// </summary>
public enum ServerCommands
{
	InvokeToolMethodNoParams
}
