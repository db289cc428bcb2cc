/// <summary>
/// Looks up the L10N text keyed by the id's enum name.
/// </summary>
public static class LocalizeHelper
{
	public static string GetLocalizedText(Localize.id textId)
	{
		return L10N.GetLocalizedL10NInfo(textId.ToString());
	}
}
