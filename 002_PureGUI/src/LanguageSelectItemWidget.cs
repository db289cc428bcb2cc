/*
 * Shows one entry in a language picker list, with a flag, the language name, and a checked or
 * unchecked state.
 */
using UnityEngine;

using PureGUI;

public class LanguageSelectItemWidget : PureScrollItem
{
    public int Index                        = -1;

    public PureWidget SelectedGroup;
    public PureWidget UnselectedGroup;

    public PureResourceSprite LanguageIcon;
    public PureLORLEBEXLabelWidget LanguageName;
    public PureSprite CheckBox;

    public string LanguageNameString		= string.Empty;
    public string LocaleName                = string.Empty;

    private PureScrollList _ownerScroll;

	public override void Refresh(IScrollItemData data)
	{
		LanguageSelectItem item = data as LanguageSelectItem;

        Index = item.ScrollIndex;
        // A FlagId of -1 hides the flag; the resource path is built from the locale name either
        // way.
        LanguageIcon.Active = item.FlagId != -1;
        LanguageIcon.ResourceUri = string.Format(ConfigConstants.flags_pics_path_format, item.LocaleName);

        LanguageName.Text = item.LanguageName;
        LanguageNameString = item.LanguageName;
        LocaleName = item.LocaleName;

        // ставим галочку если язык является выбранным
        if (_ownerScroll == null)
            _ownerScroll = FormUtility.FindParentWidgetItem<PureScrollList>(Transform.Widget);

        // The parent scroll list is looked up once and cached; the row counts as selected when the
        // list's ContentString equals this locale.
        bool currentLocale = _ownerScroll.Content.ContentString == item.LocaleName;
        SelectedGroup.Active = currentLocale;
        UnselectedGroup.Active = !currentLocale;

        Transform.UpdateTransform();
	}
}
