/*
 * Shows a scrolling list of selectable languages, built once from the configured locales with the
 * device's language moved to the top and an optional translator entry at the end. A loading text
 * is shown while the list refreshes and hidden when the scroll reports it has been populated.
 * Clicks on an item or the back button are only raised as UIActions for a listener.
 */
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class UIFormLanguageSelect : UIForm
{
    /// <summary>
    /// Used when ConfigConstants.supported_languages is null or empty.
    /// </summary>
    private static string[] DefaultLanguagesSet = new string[]{"en"};

    public UIAction ItemClickEvent = new UIAction();
    public UIAction BackEvent = new UIAction();

    public Text WindowTitle;
    public FxText loadingText;

    public UIScrollList Scroll;

    protected override void OnEnable()
    {
        base.OnEnable();
        Setup();
    }

    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();
        Scroll.gameObject.SetActive(true);
    }

    protected override void Start()
    {
        // Wires the populated event that hides the loading text shown by UpdateScrollList.
        Scroll.ScrollPopulated += OnScrollPopulated;
    }

    private void Setup()
    {
        WindowTitle.text = GlobalConstants.DialogStrings.SelectLanguageButtonText;
    }

    public override void FormClosed()
    {
        base.FormClosed();
        // Drops the scroll widgets that are not in view once the form closes.
        Scroll.RemoveInvisibleWidgets();
    }

    public void SetLoadingMessage()
    {
        loadingText.text = GlobalConstants.DialogStrings.Loading;
        loadingText.gameObject.SetActive(true);
    }

    public void HideLoadingText()
    {
        loadingText.gameObject.SetActive(false);
    }

    private void OnScrollPopulated(UIScrollList scrollList)
    {
        HideLoadingText();
    }

    private bool _inited;
    /// <summary>
    /// Builds and shows the list only on the first call; later calls return at once, so the order
    /// stays as first built.
    /// </summary>
    public void InitForm()
    {
        if (_inited)
            return;
        
        CreateScrollItems();
        UpdateScrollList();
        _inited = true;
    }

    private void UpdateScrollList()
    {
        SetLoadingMessage();
        Scroll.Refresh(_scrollData);
    }

    private List<IScrollItemData> _scrollData = new List<IScrollItemData>();
    /// <summary>
    /// Looks up the language's own name under the "lang_" key and its flag icon index, which is -1
    /// when the locale has no map entry.
    /// </summary>
    private IScrollItemData PopulateScrollItem(string locale, int number)
    {
        string ltkey = string.Format("lang_{0}", locale);
        string nativeString = L10N.GetLocalizedL10NInfo(ltkey, false);

        int iconNumber = DictionaryUtils.GetValueOrDefault<string, int>(GlobalConstants.LanguageFlagIcons.LanguageToIconsMap, locale, -1);

        LanguageSelectItem info = new LanguageSelectItem(locale, nativeString, iconNumber, number);

        return info;
    }

    /// <summary>
    /// An English entry flagged as Translator, so the item can be told apart from the normal
    /// English row.
    /// </summary>
    private IScrollItemData GetTranslatorItem(int number)
    {
        var item = PopulateScrollItem("en", number) as LanguageSelectItem;
        item.Translator = true;
        return item;
    }

    void CreateScrollItems()
    {
        try
        {
            _scrollData.Clear();

            // In debug mode, true fills DebugTool.scrollItemsCount English rows without pooling
            // and false fills 1000 with pooling; either way the real list is skipped.
            if (DebugTool.debugScroll.HasValue)
            {
                if (DebugTool.debugScroll == true)
                {
                    Scroll.usePool = false;
                    for (var i = 0; i < DebugTool.scrollItemsCount; i++)
                    {
                        _scrollData.Add(PopulateScrollItem("en", i));
                    }
                }
                else
                {
                    Scroll.usePool = true;
                    for (int i = 0; i < 1000; i++)
                    {
                        _scrollData.Add(PopulateScrollItem("en", i));
                    }
                }
                return;
            }

            string[] languages = ConfigConstants.supported_languages;
            if (languages == null || languages.Length == 0)
            {
                languages = DefaultLanguagesSet;
            }

            string systemLang = DictionaryUtils.GetValueOrDefault(GlobalConstants.languageMap, SystemLanguageHelper.CurrentLanguage(), string.Empty);
            // Moves the system language to the front by shifting earlier entries right. Example:
            // en, de, fr with system fr gives fr, en, de. If it is not found, the order stays as
            // configured.
            int systemLangIndex = Array.FindIndex(languages, (string i) => i == systemLang);
            if (systemLangIndex != -1)
            {
                for (int i = systemLangIndex; i > 0; i--)
                    languages[i] = languages[i - 1];
                languages[0] = systemLang;
            }

            for (int i = 0; i < languages.Length; ++ i)
            {
                var lang = languages[i];
                _scrollData.Add(PopulateScrollItem(lang, i));
            }

            if (Feature.TranslatorItem())
                _scrollData.Add(GetTranslatorItem(languages.Length));
        }
        catch (Exception ex)
        {
            zalleZo.Error(this, ex.ToString());
        }
    }

    public void OnScrollItemClick(object item)
    {
        UIScrollItem widget = item as UIScrollItem;
        // The clicked widget's data item is what listeners get, not the widget itself.
        InvokeUIAction(ItemClickEvent, new UIEventArgsWithObj(this, widget.ScrollItemData));
    }

    public void OnBackClick()
    {
        InvokeUIAction(BackEvent);
    }
}
