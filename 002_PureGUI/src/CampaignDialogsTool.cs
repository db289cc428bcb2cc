/*
 * A tool that opens a FormTutorial dialog for one campaign, showing its title and description with
 * an attack button and an all-missions button. AddForm subscribes the tool to the form's callbacks
 * and RemoveAllForms unsubscribes it. Closing or force-closing the form destroys the tool. OK runs
 * the campaign, and the second button destroys the tool and opens the mission list on a parent
 * MainBuilderTool.
 */
using System.Collections.Generic;

public class CampaignDialogsTool : ToolBase
{
private QuestDetails _activeCampaign;
private bool _clickAllowed = true;

public CampaignDialogsTool(MapView view, QuestDetails activeCampaign) : base(view, true)
{
CameraCallbacksHere = true;
_activeCampaign = activeCampaign;
// The form may not be in Forms yet, in which case InitForm returns early; it runs again once
// AddForm adds the form.
InitForm();
}

protected override void Initialize()
{
}

protected override void UnsubscribeToEvents()
{
}

public override void AddForm(string type)
{
if (type == typeof(FormTutorial).Name)
{
FormTutorial form = MonoSingleton<GUIBehaviour>.get.FindForm<FormTutorial>();
form.OnCloseClickedCallback += OnCloseHandler;
form.OnForceCloseClickedCallback += OnForceCloseClickedHandler;
form.OnOkCallback += OnStartMissionHandler;
form.OnSecondButtonCallback += ShowAllCampaignHandler;
Forms.Add(form);
ShowForm(form);
InitForm();
}
}

public override void AddAllForms()
{
AddForm(typeof(FormTutorial).Name);
}

public override void RemoveAllForms()
{
FormTutorial form = this.FindForm<FormTutorial>();
if (form != null)
{
form.OnCloseClickedCallback -= OnCloseHandler;
form.OnForceCloseClickedCallback -= OnForceCloseClickedHandler;
form.OnOkCallback -= OnStartMissionHandler;
form.OnSecondButtonCallback -= ShowAllCampaignHandler;
}
}

private void InitForm()
{
// With no campaign, the form keeps whatever content it already had.
if (_activeCampaign == null) return;
FormTutorial form = this.FindForm<FormTutorial>();
if (form == null) return;
form.Avatar = FormTutorial.Avatars.ally;
form.ShowCloseButton();
form.ShowSecondButton();
form.SetMessage(_activeCampaign.Title, _activeCampaign.Description, GlobalConstants.DialogStrings.AttackMission, GlobalConstants.DialogStrings.AllMissions);
}

private void OnCloseHandler(PureGUI.PureForm form)
{
Destroy(false);
}

private void OnForceCloseClickedHandler()
{
Destroy(false);
}

private void OnStartMissionHandler(string className, Dictionary<string, object> params_)
{
// Without a campaign there is nothing to start, so the dialog just closes.
if (_activeCampaign == null)
{
Destroy(false);
return;
}
ExecuteCampaign(_activeCampaign.Id);
}

private void ShowAllCampaignHandler()
{
// The parent is read before Destroy runs, and the list is opened only if that parent is a
// MainBuilderTool.
MainBuilderTool mbt = ParentTool as MainBuilderTool;
Destroy(false);
if (mbt != null) mbt.OpenAllMissions();
}

protected override void OnCloseMessage()
{
Destroy(false);
}
}
