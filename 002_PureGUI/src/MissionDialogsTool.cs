/*
 * A tool that shows the FormTutorial dialogs listed under "dialogs" in its parameters. The
 * constructor destroys the tool when the parameters or the list are missing or empty; otherwise it
 * passes each dialog to ShowGUIHandler. AddForm subscribes the form's close, force-close and OK
 * callbacks, and RemoveAllForms unsubscribes them. A force close or a close message destroys the
 * tool.
 */
using System.Collections.Generic;

public class MissionDialogsTool : ToolBase
{
private Dictionary<string, object> _dialogsParams;

public MissionDialogsTool(MapView view, Dictionary<string, object> dialogsParams) : base(view, true)
{
CameraCallbacksHere = true;
_dialogsParams = dialogsParams;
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
form.OnCloseClickedCallback += CloseFormWithParamsHandler;
form.OnForceCloseClickedCallback += OnForceCloseClickedHandler;
form.OnOkCallback += OkFormWithParamsHandler;
Forms.Add(form);
ShowForm(form);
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
form.OnCloseClickedCallback -= CloseFormWithParamsHandler;
form.OnForceCloseClickedCallback -= OnForceCloseClickedHandler;
form.OnOkCallback -= OkFormWithParamsHandler;
}
}

private void InitForm()
{
if (_dialogsParams == null)
{
Destroy(false);
return;
}
// The value must be a Dictionary<string, object>[]; any other type becomes null through 'as' and
// destroys the tool.
Dictionary<string, object>[] dialogs = DictionaryUtils.GetValueOrDefault(_dialogsParams, "dialogs", null) as Dictionary<string, object>[];
if (dialogs == null || dialogs.Length == 0)
{
Destroy(false);
return;
}
var formType = typeof(FormTutorial).Name;
for (var i = 0; i < dialogs.Length; i++)
{
// Dialogs are handed over in array order, all under the FormTutorial type name.
ShowGUIHandler(formType, dialogs[i]);
}
}

private void OnForceCloseClickedHandler()
{
Destroy(false);
}

protected override void OnCloseMessage()
{
Destroy(false);
}
}
