/// <summary>
/// Button form that sets its label to the chart text when enabled and raises RanksCallback on
/// click.
/// </summary>
public class UIFormRanksButton : UIForm
{
	public UIAction RanksCallback = new UIAction();

	public FxText ButtonText;

	protected override void OnEnable()
	{
		base.OnEnable();
		ButtonText.text = GlobalConstants.GuiButtons.ChartText;
	}

	public void ButtonClicked()
	{
		InvokeUIAction(RanksCallback);
	}
}
