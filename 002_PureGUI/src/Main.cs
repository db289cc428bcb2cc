using PureGUI;

/// <summary>
/// The scene's main forms that the tutorial hides and shows again.
/// </summary>
public static class Main
{
	// The black form drawn over the root form; null while the scene has none.
	public static PureWidget BlackToRootForm;
}
