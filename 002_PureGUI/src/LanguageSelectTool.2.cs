using System;
using System.Collections.Generic;

/// <summary>
/// Класс LanguageSelectTool.
/// </summary>
public class LanguageSelectTool : ToolBase
{
    #region C-tor

    public LanguageSelectTool(MapView view)
        : base(view)
    {
    }

    #endregion

    #region Methods

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
        // Unlike the laboratory tool, this tool sets up and shows the form as soon as it is added.
        if (type == typeof(UIFormLanguageSelect).Name)
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormLanguageSelect));
            AddFormProxy(proxy);
            SetupUIFormAndSetModal<UIFormLanguageSelect>(SetupFormLanguageSelect, null, true, false);
            proxy.ShowOrHide(true);
        }
    }

    #region Form setups

    private void SetupFormLanguageSelect(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormLanguageSelect form = proxy.GetFormInstance<UIFormLanguageSelect>();
        if (form == null)
            return;

        Subscribe(form.ItemClickEvent, LanguageItemClickedHandler);
        Subscribe(form.BackEvent, FormBackHandler);
        form.InitForm();
    }

    private void SetupFormMessageBoxYesNo(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form == null)
            return;

        // The clicked LanguageSelectItem is passed in as the box's parameter; with no item the box
        // keeps its default text.
        var objParam = param as UIEventArgsWithObj;
        if (objParam != null)
        {
            var langItem = objParam.param as LanguageSelectItem;
            if (langItem != null)
            {
                form.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo,
                                GlobalConstants.DialogStrings.ChangeLocaleTitle,
                                string.Format(GlobalConstants.DialogStrings.ChangeLocalePrompt,
                                              langItem.LanguageName),
                                langItem.LocaleName,
                                null, UIFormMessageBox.WindowMode.Normal, ResourceType.none, null, false);
            }
        }
    }

    #endregion

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormLanguageSelect).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormLanguageSelect>();
    }

    #region Event Handlers

    /// <summary>
    /// A translator entry opens the volunteer form in place of the confirmation box; any other
    /// click asks before changing the language.
    /// </summary>
    private void LanguageItemClickedHandler(UIEventArgs args)
    {
        var objParam = args as UIEventArgsWithObj;
        if (objParam == null)
            return;

        var langItem = objParam.param as LanguageSelectItem;
        if (langItem != null && langItem.Translator) {
            OpenTranslatorURL();
            return;
        }

        AddMessageBoxTool(true, SetupFormMessageBoxYesNo, args, YesClickHandler, null, null);
    }

    private void OpenTranslatorURL() {
        var appSettings = LibProcessor.GetConfigUrlsByName("settings");
        // The configured URL may hold a {0} slot that takes the current locale; with no
        // "translator" entry the built-in form address is used.
        var url = string.Format((string)appSettings.GetValueOrDefault("translator", "https://forms.example/translators/viewform?c=0&w=1"), App.Instance.GetCurrentLocaleNotSafe());
        if (!String.IsNullOrEmpty(url)) {
            Etcetera.showWebView(url);
        } else {
            zalleZo.Warn(this, "translator url is empty");
        }
    }

    private void YesClickHandler(UIEventArgs args)
    {
        var objParam = args as UIEventArgsWithObj;
        if (objParam != null)
        {
            // The parameter is turned into a string with ToString and sent as the locale code; the
            // app reloads that locale and restarts.
            string locale = objParam.param.ToString();
            zalleZo.Info(this, "Changing language to: " + locale);

            App.Instance.ForceReloadLocaleAndRestart(locale);
        }
    }

    private void FormBackHandler(UIEventArgs args)
    {
        Destroy();
    }

    #endregion

    #endregion
}
