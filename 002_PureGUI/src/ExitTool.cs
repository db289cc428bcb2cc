/*
 * Asks the player to confirm leaving the application with a yes/no message box when the tool is
 * set up; it has no forms of its own and subscribes to no events. Yes closes the tool and sends
 * the application to the background, No only closes the tool.
 */
using UnityEngine;

public class ExitTool : ToolBase
{

	public ExitTool(MapView view) : base(view)
	{
       
	}

	#region Implementing base functionality

	protected override void Initialize()
	{
		
	}

	protected override void UnsubscribeToEvents()
	{
		
	}

	public override void SetupTool()
	{
		base.SetupTool();
		ShowExitDialog(GlobalConstants.DialogStrings.AreYouSure, GlobalConstants.DialogStrings.ExitApplication);
	}

	#endregion

	#region Tooltips
	public override void AddForm(string type)
	{
		
	}

	public override void AddAllForms()
	{
		
	}

	public override void RemoveAllForms()
	{
		
	}
	#endregion

	private void ShowExitDialog(string title, string message)
	{
		AddMessageBoxTool(true, SetupMsgBox,
			new UIEventArgsWithObjects(null, title, message, GlobalConstants.DialogStrings.Yes),
			OnYesClicked, OnNoClicked);
	}

	private void SetupMsgBox(UIFormProxy proxy, UIEventArgs args)
	{
		string title, message, textForYes;
		// Returns without touching the box when the arguments don't unpack into title, message and
		// yes text.
		if (!UIEventArgsWithObjects.GetMessageBoxArguments(args, out title, out message, out textForYes))
		{
			return;
		}
		UIFormMessageBox msgBox = proxy.GetFormInstance<UIFormMessageBox>();
		if (msgBox != null)
		{
			msgBox.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo,
			title,
			message);
		}
	}

	private void OnYesClicked(UIEventArgs args)
	{
		Destroy(false);
		Backgrounder.getToBackground();
	}

	private void OnNoClicked(UIEventArgs args)
	{
		Destroy(false);
	}
}
