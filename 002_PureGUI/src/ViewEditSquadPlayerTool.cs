/// <summary>
/// Every override and the private method have empty bodies, so the tool subscribes to nothing and
/// opens or closes no forms.
/// </summary>
public class ViewEditSquadPlayerTool : ToolBase
{
    public ViewEditSquadPlayerTool(MapView view) : base(view) { }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
    }

    public override void AddAllForms()
    {
    }

    public override void RemoveAllForms()
    {
    }

    private void RemoveUnitFromSquad()
    {
    }
}
