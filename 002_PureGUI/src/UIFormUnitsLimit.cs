/*
 * Status panel for army and ship capacity. UpdateWidgets writes the built-units and energy
 * counters, the two indicator setters light one colored image per group, and the button methods
 * switch the label, font style and visibility of the two reinforcement buttons. Clicks become
 * UIActions. The border and ship clicks fire only in the Builder app state and carry a dictionary
 * built by the static GetParams helpers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIFormUnitsLimit : UIForm
{
	public FxText     LabelSprite;
	public FxText     ShipLabelSprite;

	public FxText     UnitsLimitCounter;
	public Image      IndicatorGreen;
	public Image      IndicatorRed;
	public Image      IndicatorYellow;
	public Image      ShipIndicatorGreen;
	public Image      ShipIndicatorRed;
	public Image      ShipIndicatorYellow;
	public FxText     ShipEnegryCounter;

	/// <summary>
	/// Not set anywhere in this form; UpdateWidgets only reads them.
	/// </summary>
	[HideInInspector]
	public int        UnitsBuilt;
	[HideInInspector]
	public int        MaxEnergy;
			
	public UIForm.UIAction ReinforceAllEvent       = new UIForm.UIAction();
	public UIForm.UIAction EnergyReinforceAllEvent = new UIForm.UIAction();
	public UIForm.UIAction ShipInfoEvent           = new UIForm.UIAction();
	public UIForm.UIAction ArmyInfoEvent           = new UIForm.UIAction();

	public FX_Btn          ReinforcementButton;
	public FX_Btn          EnergyReinforcementButton;

	public FxFontStyle     ButtonAvailableFontStyle;
	public FxFontStyle     ButtonUnavailableFontStyle;

	protected override void OnEnable()
	{
		base.OnEnable();
		LabelSprite.text = GlobalConstants.GuiButtons.ArmyText;
		ShipLabelSprite.text = GlobalConstants.GuiButtons.ShipText;
	}

	/// <summary>
	/// Counters read "built/limit" and "energy/max", so 12 units built with a limit of 20 shows
	/// "12/20". The units limit is read from LibModel's user limits entry on each call.
	/// </summary>
	public void UpdateWidgets()
	{
		var unitsLimit = ClassSingleton<LibModel>.get.Get("user", "limits", "units");
		UnitsLimitCounter.text = string.Format("{0}/{1}", UnitsBuilt, unitsLimit);
		ShipEnegryCounter.text = string.Format("{0}/{1}", MonoSingleton<UserInfo>.get.energy, MaxEnergy);
	}

	/// <summary>
	/// A click raises ArmyInfoEvent only in the Builder state, carrying the default army hint
	/// parameters with a Show button.
	/// </summary>
	private void UnitsLimitBorderClicked(object sender)
	{
		if (MonoSingleton<App>.get.AppState == AppState.Builder)
		{
			this.InvokeUIAction(ArmyInfoEvent, new UIEventArgsWithObj(this, GetDefaultUnitsParams()));
		}
	}

	public static Dictionary<string, object> GetDefaultUnitsParams()
	{
		return GetParams(GlobalConstants.GuiButtons.ArmyText, GlobalConstants.GuiHintsButtons.HintArmy, GlobalConstants.DialogStrings.Show);
	}

	public static Dictionary<string, object> GetUnitsParamsWithOkButton()
	{
		return GetParams(GlobalConstants.GuiButtons.ArmyText, GlobalConstants.GuiHintsButtons.HintArmy, GlobalConstants.DialogStrings.Ok);
	}

	public void ReinforceAllClicked()
	{
		this.InvokeUIAction(ReinforceAllEvent);
	}
	
	public void EnergyReinforceAllClicked()
	{
		this.InvokeUIAction(EnergyReinforceAllEvent);
	}

	/// <summary>
	/// All three images are hidden first so only the matching one stays on; a color other than red,
	/// green or yellow leaves them all hidden.
	/// </summary>
	public void SetupReinforceAllIndicator(ColorsValues color)
	{
		IndicatorGreen.gameObject.SetActive(false);
		IndicatorRed.gameObject.SetActive(false);
		IndicatorYellow.gameObject.SetActive(false);

		switch(color)
		{
			case ColorsValues.Red:
				IndicatorRed.gameObject.SetActive(true);
				break;
			case ColorsValues.Green:
				IndicatorGreen.gameObject.SetActive(true);
				break;
			case ColorsValues.Yellow:
				IndicatorYellow.gameObject.SetActive(true);
				break;
		}
	}

	/// <summary>
	/// Same rule as the army indicator, applied to the ship images.
	/// </summary>
	public void SetupShipIndicator(ColorsValues color)
	{
		ShipIndicatorGreen.gameObject.SetActive(false);
		ShipIndicatorRed.gameObject.SetActive(false);
		ShipIndicatorYellow.gameObject.SetActive(false);

		switch(color)
		{
			case ColorsValues.Red:
				ShipIndicatorRed.gameObject.SetActive(true);
				break;
			case ColorsValues.Green:
				ShipIndicatorGreen.gameObject.SetActive(true);
				break;
			case ColorsValues.Yellow:
				ShipIndicatorYellow.gameObject.SetActive(true);
				break;
		}
	}

	private void ShipClicked(object sender)
	{
		if (MonoSingleton<App>.get.AppState == AppState.Builder)
		{
			this.InvokeUIAction(ShipInfoEvent, new UIEventArgsWithObj(this, GetDefaultShipParams()));
		}
	}

	/// <summary>
	/// Builds a dictionary under the keys title, message_code and buttonText; the four static
	/// wrappers differ only in army or ship text and in a Show or Ok button label.
	/// </summary>
	public static Dictionary<string, object> GetParams(string title, string messageCode, string buttonText)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("title", title);
		parameters.Add("message_code", messageCode);
		parameters.Add("buttonText", buttonText);
		
		return parameters;
	}

	public static Dictionary<string, object> GetDefaultShipParams()
	{
		return GetParams(GlobalConstants.GuiButtons.ShipText, GlobalConstants.GuiHintsButtons.HintShip, GlobalConstants.DialogStrings.Show);
	}

	public static Dictionary<string, object> GetShipParamsWithOkButton()
	{
		return GetParams(GlobalConstants.GuiButtons.ShipText, GlobalConstants.GuiHintsButtons.HintShip, GlobalConstants.DialogStrings.Ok);
	}

	/// <summary>
	/// Changes only the label; visibility and font style stay as they were.
	/// </summary>
	public void SetFinishProductionText()
	{
		ReinforcementButton.FxTextProp.text = GlobalConstants.GuiButtons.FinishProductionText;
	}
	
	public void SetFinishEnergyProductionText()
	{
		EnergyReinforcementButton.FxTextProp.text = GlobalConstants.GuiButtons.FinishProductionText;
	}

	/// <summary>
	/// Resets the label, replacing any finish-production text, before showing the button.
	/// </summary>
	public void ShowReinforcementButton()
	{
		ReinforcementButton.FxTextProp.text = GlobalConstants.GuiButtons.ReinforceAllText;
		ReinforcementButton.gameObject.SetActive(true);
	}

	public void HideReinforcementButton()
	{
		ReinforcementButton.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Restores the available font style and full color before showing the charge label.
	/// </summary>
	public void ShowEnergyReinforcementButton()
	{
		EnergyReinforcementButton.FxTextProp.text = GlobalConstants.DialogStrings.Charge;
		EnergyReinforcementButton.FxTextProp.FxFontStyle = ButtonAvailableFontStyle;
		EnergyReinforcementButton.SetGrayScale(false);
		EnergyReinforcementButton.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Unlike ShowEnergyReinforcementButton, this leaves the grayscale state unchanged.
	/// </summary>
	public void ShowActivateButton()
	{
		EnergyReinforcementButton.FxTextProp.text = GlobalConstants.DialogStrings.ActivationCaps;
		EnergyReinforcementButton.FxTextProp.FxFontStyle = ButtonAvailableFontStyle;
		EnergyReinforcementButton.gameObject.SetActive(true);
	}

	public void HideEnergyReinforcementButton()
	{
		EnergyReinforcementButton.gameObject.SetActive(false);
	}
}
