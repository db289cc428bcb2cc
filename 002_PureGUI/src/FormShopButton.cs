/*
 * A button that opens the shop, shows a badge counting new buildings and passes itself to
 * ShopHandler when clicked. Awake records the resting Y of the text and the badge, and the
 * state-change handler, subscribed only while the form is enabled, repositions both relative to
 * those values.
 */
using UnityEngine;
using PureGUI;

public class FormShopButton : PureForm
{

	public PureWidget CounterNewItemsGroup;
	public PureLORLEBEXLabelWidget CounterNewItems;
	
	public PureButton Button;
	public PureLORLEBEXLabelWidget ButtonText;

	public CallbackObject ShopHandler;
	
	private float _buttonTextInitialY;
	private float _counterGroupInitialY;

	protected override void OnEnable() 
	{
		base.OnEnable();
		
		ButtonText.Text = GlobalConstants.GuiButtons.BuildText;
		
		Button.PureWidgetStateChange+= OnButtonStateChange;
	}

	protected override void OnDisable() 
	{		
		base.OnDisable();
		
		Button.PureWidgetStateChange-= OnButtonStateChange;
	}

	private void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
	{
		GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(ButtonText, _buttonTextInitialY, CounterNewItemsGroup, _counterGroupInitialY, in_toState);
	}

	void Awake()
	{
		_buttonTextInitialY = ButtonText.Transform.Y;
		_counterGroupInitialY = CounterNewItemsGroup.Transform.Y;
	}

	public void SetNumberOfAvailableShopBuildings(int number)
	{
		// The badge is hidden for zero or negative counts, but its text is still updated.
		CounterNewItemsGroup.Active = number>0;
		CounterNewItems.Text = number.ToString();
	}
	
	void OpenDialog_PureMessage(object sender)
	{
		if(ShopHandler!=null)
			ShopHandler(this);
	}
}
