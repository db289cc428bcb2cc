// Stand-in for the Android keyboard plug-in: there is no Android device here, so no keyboard opens.
public static class AndroidKeyboard
{
	public static string Text = string.Empty;
	public static bool Active;
	public static bool IsTextSet { get { return false; } }
	public static bool IsDone { get { return false; } }
	public static bool IsCanceled { get { return false; } }
	public static bool IsVisible { get { return false; } }

	public static void Open(string text)
	{
		Text = text;
	}

	public static string GetCurrentIME()
	{
		return string.Empty;
	}
}
