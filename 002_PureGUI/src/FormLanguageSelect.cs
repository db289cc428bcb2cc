/*
 * Shows a scrollable list of supported languages, with the device's system language moved to the
 * front, and reports the user's choice through callbacks. InitForm sets the scroll's content
 * string to the current locale, builds the item data on the first call only, and then refreshes
 * the list; later calls only refresh. Each refresh shows a loading label and subscribes once to
 * the scroll's initialized event; that handler hides the label and unsubscribes again. Disabling
 * the form also unsubscribes. A clicked item is forwarded only when its locale differs from the
 * current one.
 */
using UnityEngine;

using System;

using PureGUI;

using System.Collections.Generic;

public class FormLanguageSelect : PureForm
{
	public PureLORLEBEXLabelWidget		WindowTitle;
	public PureLORLEBEXLabelWidget		BackButtonText;
	public PureScrollList			Scroll;

	public Callback					FormCloseCallback;
	public Callback					FormBackCallback;
	public CallbackObject			LanguageItemClickedCallback;

	bool 							_subscribedToScrollInitialized;

	List<IScrollItemData>			_scrollData = new List<IScrollItemData>();

	string							_currentLocale = string.Empty;
	
	public PureLORLEBEXLabelWidget 		LoadingTextSprite;
	
	bool _inited = false;
	
	protected override void OnEnable()
	{
		base.OnEnable();

		WindowTitle.Text = GlobalConstants.DialogStrings.SelectLanguageButtonText;
		BackButtonText.Text = GlobalConstants.FormSquadControlConstants.SquadInfoBackButton;

		LoadingTextSprite.Text = GlobalConstants.DialogStrings.Loading;
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		
		UsubscribeFromScrollInitialized();
	}
	
	public override void UpdateWidgets()
	{
		UpdateScrollList();
	}

	void UpdateScrollList()
	{
		LoadingTextSprite.Active  = true;
		SubscribeToScrollInitialized();

		Scroll.Refresh(_scrollData);
	}

	void SubscribeToScrollInitialized()
	{
		// The flag stops repeated refreshes from adding the same handler twice, which would make
		// ScrollInitialized run more than once.
		if (_subscribedToScrollInitialized) return;

		Scroll.ScrollInitializedCallback += ScrollInitialized;
		_subscribedToScrollInitialized = true;
	}

	void UsubscribeFromScrollInitialized()
	{
		// Clears the flag so the next refresh subscribes again.
		Scroll.ScrollInitializedCallback -= ScrollInitialized;
		_subscribedToScrollInitialized = false;
	}

	void ScrollInitialized(object obj)
	{
		UsubscribeFromScrollInitialized();
		LoadingTextSprite.Active = false;
	}

	public void InitForm() 
	{
		UpdateLocale();
		if( !_inited) 
		{
			CreateScrollItems();
			UpdateWidgets();
			_inited = true;
		}
		else 
		{
			UpdateWidgets();
		}
	}
	
	public void UpdateLocale()
	{
		Scroll.Content.ContentString = MonoSingleton<App>.get.GetCurrentLocaleNotSafe();
	}

	void CreateScrollItems()
	{
		_scrollData.Clear();

		var systemLang = GlobalConstants.languageMap.GetValueOrDefault(Application.systemLanguage.ToString(), string.Empty);

		// Rotates the shared supported_languages array in place. Entries before the system
		// language shift one slot right, and the system language takes slot 0. For example, [en,
		// de, fr] with system language fr becomes [fr, en, de]. If the mapped name isn't in the
		// array, the order is left as is.
		var index = Array.FindIndex(ConfigConstants.supported_languages, i => i == systemLang);
		if (index != -1)
		{
			for (int i = index; i > 0; --i)
			{
				ConfigConstants.supported_languages[i] = ConfigConstants.supported_languages[i - 1];
			}

			ConfigConstants.supported_languages[0] = systemLang;
		}

		// The item's index follows the reordered array, so the system language gets index 0.
		for (int i = 0; i < ConfigConstants.supported_languages.Length; i++)
		{
			var locale = ConfigConstants.supported_languages[i];
			var localeNameKey = string.Format("lang_{0}", locale);
			var localizedName = L10N.GetLocalizedL10NInfo(localeNameKey, false);
			// A locale with no flag entry gets -1 as its icon.
			var localeIcon = GlobalConstants.LanguageFlagIcons.LanguageToIconsMap.GetValueOrDefault(locale, -1);

			var item = new LanguageSelectItem(locale, localizedName, localeIcon, i);
			_scrollData.Add(item);
		}
	}
	
	void LanguageSelectCloseClicked_PureMessage( object sender)
	{
		if(FormCloseCallback != null)
			FormCloseCallback();
	}
	
	void LanguageSelectBackClicked_PureMessage( object sender)
	{
		if(FormBackCallback != null)
			FormBackCallback();
	}
	
	void LanguageItemClicked_PureMessage( object senderButton)
	{
		LanguageSelectItemWidget	itemWidget = FormUtility.FindParentWidgetItem<LanguageSelectItemWidget> ( senderButton as PureWidget);

		// Selecting the language that is already active does nothing.
		if( itemWidget != null && LanguageItemClickedCallback != null && (MonoSingleton<App>.get.GetCurrentLocale() != itemWidget.LocaleName))
			LanguageItemClickedCallback( itemWidget);
	}
}
