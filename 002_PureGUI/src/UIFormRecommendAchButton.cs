/// <summary>
/// Pulsing button that shows the incoming-text label and raises Clicked. The pulse starts on enable
/// only if the tutorial is completed, and stops on click or disable.
/// </summary>
public class UIFormRecommendAchButton : UIForm
{
	public UIAction Clicked = new UIAction();

	public CounterSpriteAnimation Pulse;

	public FxText ButtonText;

	protected override void OnEnable()
	{
		base.OnEnable();
		StartPulse();
		ButtonText.text = GlobalConstants.GuiButtons.IncomingText;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		StopPulse();
	}

	public void ButtonClicked()
	{
		StopPulse();
		InvokeUIAction(Clicked);
	}

	public void StartPulse()
	{
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			Pulse.StartAnimation();
		}
	}

	public void StopPulse()
	{
		Pulse.StopAnimation();
	}
}
