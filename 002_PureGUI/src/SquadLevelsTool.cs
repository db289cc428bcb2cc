/*
 * Opens a modal squad-level perks form for one squad and fills it with the rows from
 * SquadLevelsHelper. The close button destroys the tool. The info button swaps any child tool for
 * a SquadInfoTool on the squad the form passes back.
 */
using UnityEngine;

public class SquadLevelsTool : ToolBase
{
    private SyncData.SquadInfo _squad;

    public SquadLevelsTool(MapView view, SyncData.SquadInfo squad) : base(view)
    {
        _squad = squad;
    }

    protected override void Initialize()
    {

    }

    protected override void UnsubscribeToEvents()
    {

    }

    public override void AddForm(string type)
    {
        if (type == typeof(UIFormSquadLevelPerksInfo).Name)
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSquadLevelPerksInfo));

            AddFormProxy(proxy);

            SetupUIFormAndSetModal<UIFormSquadLevelPerksInfo>(InitForm);

            proxy.ShowOrHide();
        }
    }

    private void InitForm(UIFormProxy proxy, UIEventArgs args)
    {
        var form = proxy.GetFormInstance<UIFormSquadLevelPerksInfo>();

        if (form == null)
        {
            return;
        }

        // With a null squad the form is shown without data, but its buttons are still wired.
        if (_squad != null)
        {
            form.UpdateForm(_squad, SquadLevelsHelper.GetSquadLevelsData(_squad));
        }

        Subscribe(form.OnCloseCallback, CloseClickedHandler);
        Subscribe(form.OnSquadInfoCallback, InfoButtonClickedHandler);
    }

    private void InfoButtonClickedHandler(UIEventArgs args)
    {
        SyncData.SquadInfo squadInfo;

        if (!UIEventArgsWithObj.GetParamT(args, out squadInfo))
        {
            return;
        }
        // The current child is removed first, so only one info tool is open under this one.
        RemoveChildTool();
        AddSquadInfoTool(squadInfo);
    }

    private void CloseClickedHandler(UIEventArgs args)
    {
        Destroy();
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormSquadLevelPerksInfo).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormSquadLevelPerksInfo>();
    }
}
