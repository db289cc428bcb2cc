/// <summary>
/// Элемент списка доступных языков
/// </summary>
public class LanguageSelectItem : IScrollItemData
{
    /// <summary>
    /// Marks the list entry that opens the translator page instead of switching locale, as
    /// LanguageSelectTool handles it.
    /// </summary>
    public bool Translator = false;
    public string LocaleName = string.Empty;
    public string LanguageName = string.Empty;

    public int IconCode = -1;
    public int ScrollIndex = -1;
    public int FlagId = -1;

    public LanguageSelectItem(string localeName, string languageName, int flagId, int scrollIndex, bool translator = false)
    {
        LanguageName = languageName;
        LocaleName = localeName;
        ScrollIndex = scrollIndex;
        FlagId = flagId;
        // The icon is looked up by locale only when a flag id is given; with flagId -1, IconCode
        // stays -1.
        if (flagId != -1)
            IconCode = GlobalConstants.LanguageFlagIcons.LanguageToIconsMap[localeName];
        Translator = translator;
    }
    
    public string Name
    {
        get { return null; }
    }
}
