/// <summary>
/// Marks an enum value with the localization key of its plural phrase.
/// </summary>
public class LocalizablePluralEnum : System.Attribute
{
    public LocalizablePluralEnum(string localizationKey)
    {
        LocalizationKey = localizationKey;
    }

    public string LocalizationKey;
}
