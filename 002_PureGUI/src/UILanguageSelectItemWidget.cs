/*
 * Fills one row of a language picker with the item's flag and name, using RTL formatting for
 * right-to-left locales. The row gets the selected or unselected look depending on whether its
 * locale is the app's current one. Clicks go to a parent through the OnScrollItemClick message.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILanguageSelectItemWidget : UIScrollItem
{	
	private const string HANDLER_NAME = "OnScrollItemClick";

	public Image flag;
	public FxText languageText;
	public GameObject selected;
	public GameObject unselected;
	public Transform unselectedBorder;
	public GameObject unselectedImage;

	protected override void Refresh( IScrollItemData data )
	{
		base.Refresh(data);
		LanguageSelectItem item = data as LanguageSelectItem;
		if ( item == null )
		{
			return;
		}
		flag.gameObject.SetActive(FormUtility.SetImageFromAtlas(flag, item.LocaleName));
		if (Config.RtlLocale( item.LocaleName ))
		{
			// While the debug scroll is active, the scroll index is appended to the name, for
			// example "English 3".
			languageText.SetTextRTLFormat(DebugTool.debugScroll != null ? string.Format("{0} {1}", item.LanguageName, item.ScrollIndex) : item.LanguageName);
		}
		else
		{
			languageText.text = DebugTool.debugScroll != null ? string.Format("{0} {1}", item.LanguageName, item.ScrollIndex) : item.LanguageName;
		}

		var isSelected = item.LocaleName == MonoSingleton<App>.get.GetCurrentLocaleNotSafe();
		selected.SetActive(isSelected);
		unselected.SetActive( !isSelected );
		if ( isSelected )
		{
			// Flag and text move under whichever container is active; worldPositionStays false
			// keeps their local layout values.
			flag.transform.SetParent( selected.transform, false );
			languageText.transform.SetParent( selected.transform, false );
		}
		else
		{
			flag.transform.SetParent(unselectedBorder, false);
			languageText.transform.SetParent(unselectedBorder, false);
		}
		ControlTranslatorItem(item);
	}

	public void OnClick()
	{
		SendMessageUpwards( HANDLER_NAME, this );
	}

	private void ControlTranslatorItem(LanguageSelectItem item)
	{
		// Runs after the steps above, so translator rows override the name with a fixed text and
		// hide the flag.
		if (item.Translator)
		{
			flag.gameObject.SetActive(false);
			languageText.text = GlobalConstants.DialogStrings.TranslatorText;
		}
		unselectedImage.SetActive( item.Translator );
	}
}
