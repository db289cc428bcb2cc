/*
 * A tool for the FormCampaign mission list. It passes the missions to the form, selects the active
 * mission and shows loot totals summed over all missions. AddForm hooks up the form's close and
 * attack callbacks and RemoveAllForms removes them. While a child tool is open, the marker form is
 * closed; when the child is removed, CheckMarker turns the form's highlight back on. Destroy also
 * closes the marker form.
 */
using System.Collections.Generic;
using PureGUI;

public class CampaignTool : ToolBase
{
public static System.Boolean CampaignClicked = false;
public static System.Type[] ToolForms = new[] { typeof(FormCampaign) };
List<QuestDetails> _campaign;
bool _closeFormClicked;
/// <summary>
/// Stays 0 when no active campaign was given, and is passed to SelectMission as is.
/// </summary>
int _activeMissionId;

public CampaignTool(MapView view, List<QuestDetails> campaign, QuestDetails activeCampaign) : base(view, true)
{
if (activeCampaign != null)
{
_activeMissionId = activeCampaign.Id;
}
_campaign = campaign;
UpdateFormCampaign();
}

void CalculateTotalAvailableLootAndUpdateTotalLootText()
{
// With no missions, the counters keep their previous text.
if (_campaign == null) return;
int totalMinerals = 0;
int totalElixir = 0;
int totalCrystal = 0;
foreach (var mission in _campaign)
{
totalMinerals += mission.available_loot_minerals;
totalElixir += mission.available_loot_uranium;
// A crystal counts only for missions that have a crystal type and whose "crystal_earned" state is
// 0. For example, three crystal missions with one already earned gives a total of 2.
if (mission.available_loot_crystal != CrystalType.none)
{
var state = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("pve", mission.Id.ToString(), "crystal_earned");
if (state == 0)
{
totalCrystal++;
}
}
}
FormCampaign campaignForm = this.FindForm<FormCampaign>();
if (campaignForm != null)
{
campaignForm.TotalMineralsCounter.Text = PureTextHelper.ToDigitNumber(totalMinerals);
campaignForm.TotalUraniumsCounter.Text = PureTextHelper.ToDigitNumber(totalElixir);
campaignForm.TotalCrystalsCounter.Text = PureTextHelper.ToDigitNumber(totalCrystal);
campaignForm.UpdateWidgets();
}
}

void UpdateFormCampaign()
{
FormCampaign campaignForm = this.FindForm<FormCampaign>();
if (campaignForm != null)
{
campaignForm.Campaign = _campaign;
campaignForm.SelectMission(_activeMissionId);
}
CalculateTotalAvailableLootAndUpdateTotalLootText();
}

public override void AddForm(string type)
{
if (type == typeof(FormCampaign).Name)
{
FormCampaign campaignForm = MonoSingleton<GUIBehaviour>.get.FindForm<FormCampaign>();
campaignForm.OnCloseClickedCallback += OnCloseForm;
campaignForm.AttackCallback += ExecuteCampaign;
Forms.Add(campaignForm);
ShowForm(campaignForm);
}
}

public override void AddAllForms()
{
AddForm(typeof(FormCampaign).Name);
}

public override void RemoveAllForms()
{
FormCampaign campaignForm = this.FindForm<FormCampaign>();
if (campaignForm != null)
{
campaignForm.OnCloseClickedCallback -= OnCloseForm;
campaignForm.AttackCallback -= ExecuteCampaign;
}
}

protected override void Initialize()
{
}

protected override void UnsubscribeToEvents()
{
}

void OnCloseForm()
{
// Repeated close clicks destroy the tool only once.
if (_closeFormClicked) return;
_closeFormClicked = true;
Destroy(false);
}

public override void CheckMarker()
{
// No highlight change while the tool is being destroyed.
if (_isDestroying) return;
EnableHighlight(this.FindForm<FormCampaign>(), false);
}

public override void AddChildTool(ToolBase nextTool)
{
base.AddChildTool(nextTool);
CloseMarkerForm();
// Once the marker form is closed, the child tool decides its own marker state.
nextTool.CheckMarker();
}

protected override void OnChildRemoved()
{
CheckMarker();
base.OnChildRemoved();
}

public override void Destroy(bool stopAllJobs = false)
{
CloseMarkerForm();
// The stopAllJobs argument is not passed on; the base always gets false.
base.Destroy(false);
}
}
