/*
 * Shows the builder count against its limit and a drones icon; clicking the icon hands popup
 * parameters to OnIconDronClicked. The Y position of a group switches between its scene position
 * and YWithoutGoldOre, depending on Feature.GoldOreGUI().
 */
using UnityEngine;
using System.Collections.Generic;

using PureGUI;

public class FormDron : PureForm
{
	public PureLORLEBEXLabelWidget BuildersCounter;	
	public PureSprite IconDronSprite;
	public PureLORLEBEXLabelWidget LabelSprite;
	
	public Callback OnMoreDronesCallback;
	
	public OnClickedForPopup OnIconDronClicked;

	public PureWidget YControlableGroup;
	private float? _initialY;
	public float YWithoutGoldOre;
	
	protected override void OnEnable ()
	{
		base.OnEnable();
		
		LabelSprite.Text = GlobalConstants.GuiButtons.DronesText;
		
		IconDronSprite.Clicked += IconDronSpriteClicked;
		
		UpdateWidgets();
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable();
		
		IconDronSprite.Clicked -= IconDronSpriteClicked;
	}
	
	public override void UpdateWidgets()
	{
		BuildersCounter.Text = string.Format("{0}/{1}", MonoSingleton<UserInfo>.get.builders, MonoSingleton<UserInfo>.get.buildersLimit);
		
		ControlElementsYByGoldOreVisibility();
	}
	
	private void ControlElementsYByGoldOreVisibility()
	{
		// The first call records the group's scene Y; later calls reuse it, so switching back
		// restores the original position.
		var controlableYValue = _initialY == null ? (_initialY = YControlableGroup.Transform.Y).Value : _initialY.Value;
		
		var resultYValue = Feature.GoldOreGUI() ? controlableYValue : YWithoutGoldOre;
		
		// The transform is updated only when the target Y differs.
		if (resultYValue != YControlableGroup.Transform.Y)
		{
			YControlableGroup.Transform.Y = resultYValue;
			YControlableGroup.Transform.UpdateTransform();
		}
	}
	
	private void MoreDrones_PureMessage(object sender)
	{
		if (OnMoreDronesCallback != null)
		{
			OnMoreDronesCallback();
		}
	}
	
	private void IconDronSpriteClicked(object obj)
	{
		if (OnIconDronClicked != null)
		{
			// A new dictionary is built on each click, holding the title, hint code and button
			// text.
			var param = new Dictionary<string, object>();
			param.Add("title", GlobalConstants.GuiButtons.DronesText);
			param.Add("message_code", GlobalConstants.GuiHintsButtons.HintDrons);
			param.Add("buttonText", GlobalConstants.DialogStrings.Ok);
			OnIconDronClicked(param);
		}
	}
}
