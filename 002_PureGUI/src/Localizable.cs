/// <summary>
/// Attribute holding one localization key; GetLocalizedValue passes that key, or the key plus
/// _genetive, to L10N.GetLocalizedL10NInfo.
/// </summary>
public class Localizable : System.Attribute
{
    public Localizable(string localizationKey)
    {
        LocalizationKey = localizationKey;
    }

    public string GetLocalizedValue(bool genetive = false)
    {
        return L10N.GetLocalizedL10NInfo(!genetive ? this.LocalizationKey : this.LocalizationKey + "_genetive", false);
    }

    public string LocalizationKey;
}
