/*
 * Shows a modal support form. On confirm, it merges the entered email and message with user and
 * device identifiers into the dictionary given at construction, serializes that dictionary to JSON
 * and sends it through App. Cancelling, passing empty data or receiving no arguments from the form
 * just destroys the tool.
 */
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class CustomSupportTool : ToolBase
{
    /// <summary>
    /// Supplied by the caller and changed in place on send.
    /// </summary>
    private Dictionary<string, string> _dataToSend;

    public CustomSupportTool(MapView view, Dictionary<string, string> dataToSend) : base(view)
    {
        _dataToSend = dataToSend;
    }

    protected override void SubscribeToAllowEvents()
    {
    }

    protected override void Initialize()
    {
    }
    
    protected override void UnsubscribeToEvents() { }

    public override void AddForm(string type)
    {
        if (type == typeof(UIFormCustomSupport).Name)
        {
            UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormCustomSupport));
            AddFormProxy(proxy);

            // Opens the form as a modal, with SetupFormMessageInputYesNo as its setup callback.
            SetupUIFormAndSetModal<UIFormCustomSupport>(SetupFormMessageInputYesNo, null, true, false);

            proxy.ShowOrHide(true, "MainCanvas");
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormCustomSupport).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormCustomSupport>();
    }
    
    private void SetupFormMessageInputYesNo(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormCustomSupport form = proxy.GetFormInstance<UIFormCustomSupport>();

        if(form == null)
            return;

        // The Android back button is ignored while the form is open.
        IgnoreAndroidBackButton = true;

        Subscribe(form.OnApplyCallback, OnYesSendDataHandler);
        Subscribe(form.OnCancelCallback, OnCancelSendDataHandler);
        
        form.SetupForm(
            GlobalConstants.FormCustomSupportStrings.CustomSupportTitle, 
            GlobalConstants.FormSquadControlConstants.Send, 
            GlobalConstants.DialogStrings.Cancel,
           GlobalConstants.FormCustomSupportStrings.CustomSupportEmailLabelText,
            GlobalConstants.FormCustomSupportStrings.CustomSupportProblemDescriptionLabelText, 
           ConfigConstants.support_message_max_chars,
            ConfigConstants.support_message_max_chars,
            GlobalConstants.FormCustomSupportStrings.EmailFilter); 
    }

    private void OnCancelSendDataHandler(UIEventArgs args)
    {
        Destroy();
    }

    private void OnYesSendDataHandler(UIEventArgs args)
    {
        if(_dataToSend == null || _dataToSend.Count == 0)
        {
            Destroy();
            return;
        }
        
        // Any "to" entry is dropped before the data is sent.
        _dataToSend.Remove("to");

        string email = null;
        string message = null;

        // The form must supply both an email and a message. Otherwise nothing is sent.
        if(!UIEventArgsWithObjects.GetTwoStringArguments(args, out email, out message))
        {
            Destroy();
            return;
        }

        _dataToSend["email"] = email;
        _dataToSend["uid"] = UserInfo.get.uniqueIdentifier;
        _dataToSend["name"] = UserInfo.get.userName;
        _dataToSend["device_uid"] = SystemInfo.deviceUniqueIdentifier;

        // The message is appended to any existing body after a newline. Example: "Log" plus "Help"
        // gives "Log\nHelp". With no body it becomes "\nHelp".
        var body = DictionaryUtils.GetValueOrDefault<string, string>(_dataToSend, "body", string.Empty);

        if (body != null)
            body = body.ToString();

        body += "\n" + message;

        _dataToSend["body"] = body;

        // Serialized only after every key has been set.
        string dataToJson = JsonWriter.Serialize(_dataToSend);

        MonoSingleton<App>.get.SendSupportDataImmediately(dataToJson);

        Destroy();
    }
}
