/// <summary>
/// Three choices a form's message box can carry; ExitWithoutSaving is the default.
/// </summary>
public enum FormMessageBoxParams
{
	ExitWithoutSaving,
	SaveAndExit,
	RemoveAllObjects
}
