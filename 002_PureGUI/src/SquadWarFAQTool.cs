/// <summary>
/// Shows the squad war FAQ form and remembers which content type it was on across tool instances.
/// AddAllForms creates the form, the setup callback restores the remembered content type and
/// subscribes to closing, and the close handler saves the form's current content type before
/// destroying the tool.
/// </summary>
public class SquadWarFAQTool : ToolBase
{
    /// <summary>
    /// Static, so it outlives each tool instance; it is written only when the form closes and read
    /// when the next form is set up.
    /// </summary>
    static private UIFormSquadWarFAQ.ContentType _lastFaqContentType;

    public SquadWarFAQTool(MapView view): base(view)
    {
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormSquadWarFAQ).Name);
    }

    public override void AddForm(string type)
    {
        if (type == typeof(UIFormSquadWarFAQ).Name)
        {
            var formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSquadWarFAQ));
            AddFormProxy(formProxy);
            formProxy.SetupWithNullParam(SetupFormSquadWarFAQ);
            formProxy.SetupForm();
            formProxy.ShowOrHide();
        }
    }

    private void SetupFormSquadWarFAQ(UIFormProxy proxy, UIEventArgs args)
    {
        var formSquadWarFAQ = proxy.GetFormInstance<UIFormSquadWarFAQ>();
        if(formSquadWarFAQ == null) return;

        formSquadWarFAQ.FaqContentType = _lastFaqContentType;
        Subscribe(formSquadWarFAQ.CloseEvent, CloseFormSquadWarFAQHandler);
    }

    private void CloseFormSquadWarFAQHandler(UIEventArgs obj)
    {
        this.SetupUIForm<UIFormSquadWarFAQ>((p, a) =>
        {
            var formSquadWarFAQ = p.GetFormInstance<UIFormSquadWarFAQ>();
            if (formSquadWarFAQ != null)
            {
                _lastFaqContentType = formSquadWarFAQ.FaqContentType;
            }
            Destroy();
        });
    }

    public override void RemoveAllForms()
    {
        this.CloseFormProxy<UIFormSquadWarFAQ>();
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }
}
