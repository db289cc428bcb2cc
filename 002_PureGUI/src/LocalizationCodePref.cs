/// <summary>
/// Marks a dictionary that L10N fills with the localized names of an enum's values: value name to
/// the text of the key CodePref + value name.
/// </summary>
public class LocalizationCodePref : System.Attribute
{
    public LocalizationCodePref(System.Type enumTypeToLocalize, string codePref)
    {
        EnumTypeToLocalize = enumTypeToLocalize;
        CodePref = codePref;
    }

    public System.Type EnumTypeToLocalize;
    public string CodePref;
}
