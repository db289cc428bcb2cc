using PureGUI;

/// <summary>
/// A row of the debug panel: a button, or a check box for toggle elements, that runs its
/// DebugPanelElement's subscription.
/// </summary>
public class DebugPanelElementItem : PureScrollItem
{
	public PureLORLEBEXLabelWidget TitleText;
	public PureButton ElemButton;
	public PureCheckBox ElemCheckBox;

	public DebugPanelElement CurrentElementScrollData
	{
		get { return ScrollItemData as DebugPanelElement; }
	}

	public override void Refresh(IScrollItemData data)
	{
		DebugPanelElement element = data as DebugPanelElement;
		if (element == null)
		{
			return;
		}
		if (TitleText != null)
		{
			TitleText.Text = element.Title;
		}
		ElemButton.Active = !element.IsCheckBox;
		ElemCheckBox.Active = element.IsCheckBox;
		ElemCheckBox.IsChecked = element.CurrentCheckState;
	}

	/// <summary>
	/// Runs the element's plain subscription, or the one that takes its argument.
	/// </summary>
	public void Call()
	{
		DebugPanelElement element = CurrentElementScrollData;
		if (element == null)
		{
			return;
		}
		if (element.Subscription != null)
		{
			element.Subscription();
		}
		else if (element.SubscriptionWithArgument != null)
		{
			element.SubscriptionWithArgument(element.Argument);
		}
	}
}
