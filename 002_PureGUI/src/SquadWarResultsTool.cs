/// <summary>
/// Shows the squad war results form, asks for squad data on setup and fills the form once loading
/// completes. The form offers closing, switching to the squad war map, and starting a new war
/// through a StartSquadWarTool; any squad war state change closes the tool. Destroying it also
/// clears the squad war button's exclamation mark on a parent MainBuilderTool.
/// </summary>
public class SquadWarResultsTool : ToolBase
{
    public SquadWarResultsTool(MapView view) : base(view)
    {
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        // Guards against a second teardown so the parent is only updated once.
        if(_isDestroying) return;
        var parentTool = ParentTool as MainBuilderTool;
        if(parentTool != null)
            parentTool.ShowExclamationOnSquadWarButton(false);
        base.Destroy(stopAllJobs);
    }

    public override void SetupTool()
    {
        base.SetupTool();
        // The load request is issued after base setup; its completion event drives
        // SquadInfoLoaded.
        SquadDataLoaderHelper.Instance.GetSquadInfo(false);
    }

    private void SquadInfoLoaded()
    {
        this.SetupUIForm<UIFormSquadWarResult>((p, a) =>
        {
            var formSquadResult = p.GetFormInstance<UIFormSquadWarResult>();
            // Until squad data exists the form keeps its loading state.
            if(formSquadResult == null || ClassSingleton<LibModel>.get.OurSquadInfo == null) return;

            // The start war button state is set from whether our squad role equals 0.
            formSquadResult.SetStartWarButtonState(ClassSingleton<LibModel>.get.OurSquadBasicInfo.role == 0);
            formSquadResult.ShowContentHideLoadingMessage();
            formSquadResult.UpdateResultsFromModel();
            formSquadResult.UpdateWidgets();
        });
    }

    protected override void Initialize()
    {
        var builderView = View as BuilderMapView;
        if(builderView != null)
        {
            builderView.SquadWarStateChangedCallback += SquadWarStateChangedHandler;
        }
        SquadDataLoaderHelper.Instance.SquadDataLoadingComplete += SquadInfoLoaded;
    }

    protected override void UnsubscribeToEvents()
    {
        var builderView = View as BuilderMapView;
        if(builderView != null)
        {
            builderView.SquadWarStateChangedCallback -= SquadWarStateChangedHandler;
        }
        SquadDataLoaderHelper.Instance.SquadDataLoadingComplete -= SquadInfoLoaded;
    }

    protected override void SquadWarStateChangedHandler()
    {
        base.SquadWarStateChangedHandler();
        // Base handling runs before the tool closes.
        Destroy();
    }

    public override void AddForm(string type)
    {
        if (type == typeof(UIFormSquadWarResult).Name)
        {
            var formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSquadWarResult));
            AddFormProxy(formProxy);
            this.SetupUIFormAndSetModal<UIFormSquadWarResult>(InitResultsForm);
            formProxy.ShowOrHide();
        }
    }

    private void InitResultsForm(UIFormProxy proxy, UIEventArgs args)
    {
        var formSquadResult = proxy.GetFormInstance<UIFormSquadWarResult>();
        if (formSquadResult == null) return;

        Subscribe(formSquadResult.CloseEvent, CloseHandler);
        Subscribe(formSquadResult.ViewMapEvent, GoToMapHandler);
        Subscribe(formSquadResult.StartWarEvent, StartWarHandler);
    }

    private void StartWarHandler(UIEventArgs args)
    {
        // Any existing child tool is removed first, and the new tool is attached to the view's
        // active tool rather than necessarily to this one.
        RemoveChildTool();

        var tool = new StartSquadWarTool(View);
        tool.SetupTool();
        View.ActiveTool.AddChildTool(tool);
    }

    private void GoToMapHandler(UIEventArgs args)
    {
        // The tool is torn down before switching views.
        Destroy();
        SwitchToSquadWar();
    }

    private void CloseHandler(UIEventArgs args)
    {
        Destroy();
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormSquadWarResult).Name);
    }

    public override void RemoveAllForms()
    {
        this.CloseFormProxy<UIFormSquadWarResult>();
    }
}
