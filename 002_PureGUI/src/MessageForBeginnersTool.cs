/*
 * Shows a modal beginner help box built from the view's highlight title and message. It ends when
 * the box is closed or the view's highlight timer fires. Initialize subscribes to
 * HighlightTimerIsUp, and that handler takes the close path: reset the highlight class and action,
 * then Destroy. OK either opens the shop category that holds the highlighted class, or moves the
 * camera to the highlighted object and removes the active tool's child tool. After base teardown,
 * Destroy also calls CursorMarkerTool.Instance.Check.
 */
using System;
using Random = UnityEngine.Random;

public class MessageForBeginnersTool : ToolBase
{
	public MessageForBeginnersTool (MapView view) : base(view)
	{
	}

	public override void SetupTool ()
	{
		base.SetupTool ();

		ClearAllMessages ();
	}

	protected override void Initialize ()
	{
		View.HighlightTimerIsUp += TimerIsUpHandler;
	}

	protected override void UnsubscribeToEvents ()
	{
		View.HighlightTimerIsUp -= TimerIsUpHandler;
	}

	public override void AddForm (string type)
	{
	}

	public override void AddAllForms ()
	{
	}

	public override void RemoveAllForms ()
	{
	}

	public override void Destroy (bool stopAllJobs = false)
	{
		base.Destroy (stopAllJobs);

		CursorMarkerTool.Instance.Check ();
	}

	private void TimerIsUpHandler ()
	{
		// The close handler ignores its argument, so null is passed.
		CloseClickedHandler (null);
	}
		
	public void ShowBeginnersHelpMessage ()
	{
		View.ResetHighglightFormsAndWidgets ();

		CursorMarkerTool.Instance.Clear ();

		AddMessageBoxTool (true, SetupMessageForm, null, OkClickedHandler, null, CloseClickedHandler);
	}

	private void CloseClickedHandler (UIEventArgs obj)
	{
		View.ResetHighlightClassAndAction ();
		Destroy ();
	}

	private void OkClickedHandler (UIEventArgs obj)
	{
		// With no active tool, or when the builder search below finds no matching item, control
		// falls through to Destroy.
		if (View.ActiveTool != null)
		{
			var builderView = View as BuilderMapView;
			if (builderView != null && builderView.Mode == BuilderMode.builder && CanBuildMoreHighlightObjects())
			{
				InitShopForm ();
				// The first category holding an item of the highlighted class is opened and the
				// method returns without destroying this tool.
				foreach (var kvp in shopItems)
				{
					foreach (var item in kvp.Value)
					{
						if (item.ItemClass == View.HighlightClassId)
						{
							View.ActiveTool.OpenShopCategory (kvp.Key, View.HighlightClassId);
							View.ResetHighlightClassAndAction ();
							return;
						}
					}
				}
			}
			else
			{
				// This path is taken outside builder mode or when nothing more can be built. It
				// also returns without destroying this tool.
				View.MoveCameraToBeginnersHelpObject ();
				View.ActiveTool.RemoveChildTool (false);
				return;
			}
		}

		Destroy ();
	}
		
	public void SetupMessageForm (UIFormProxy proxy, UIEventArgs args)
	{
		var form = proxy.GetFormInstance<UIFormMessageBox> ();
		if (form != null)
		{
			form.SetMessage (UIFormMessageBox.ButtonsSetup.YesClose, View.HighlightTitle, View.HighlightMessage);
			// The yes button reads Show when a target object exists, otherwise Ok.
			form.SetupYesButtonText (View.TargetObj != null ? GlobalConstants.DialogStrings.Show : GlobalConstants.DialogStrings.Ok);
		}
	}
}
