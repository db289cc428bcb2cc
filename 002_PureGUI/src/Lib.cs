/// <summary>
/// The model under its short name.
/// </summary>
public static class Lib
{
	public static LibModel I
	{
		get { return ClassSingleton<LibModel>.get; }
	}
}
