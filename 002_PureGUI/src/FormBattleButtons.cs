/*
 * Holds the scan, end-battle and retreat buttons shown during a battle. OnEnable sets their
 * localized labels. Scan and end-battle messages are passed to owner callbacks. UpdateWidgets
 * writes ScanCost, which the owner sets and the inspector hides, into the cost label. HideButtons
 * deactivates all three buttons.
 */
using PureGUI;
using UnityEngine;

public class FormBattleButtons : PureForm {
	
	public PureButton ScanButton;
	public PureButton EndBattleButton;
	public PureButton RetreatButton;
	
	public PureLORLEBEXLabelWidget EndBattleText;
	public PureLORLEBEXLabelWidget RetreatText;
	
	public PureLORLEBEXLabelWidget ScanButtonText;
	public PureLORLEBEXLabelWidget ScanCostSprite;
	
	[HideInInspector]
	public int ScanCost;

	public Callback OnScanCallback;
	public Callback OnEndBattleCallback;
	
	public FormBattleButtons() : base() {
	}
	
	protected override void OnEnable() {
		base.OnEnable();
		RetreatText.Text = GlobalConstants.FormBattleButtonsConstants.RetreatText;
		EndBattleText.Text = GlobalConstants.FormBattleButtonsConstants.EndBattleText;
		ScanButtonText.Text = GlobalConstants.FormBattleButtonsConstants.ScanText;
	}
	
	public void SetButtonState(PureButton button, bool state) {
		button.Active = state;
	}
	
	public void HideButtons() {
		ScanButton.Active = false;
		EndBattleButton.Active = false;
		RetreatButton.Active = false;
	}
	
	private void Scan_PureMessage(object sender) {
		if(OnScanCallback != null) {
			OnScanCallback();
		}
	}
	
	private void EndBattle_PureMessage(object sender) {
		if(OnEndBattleCallback != null) {
			OnEndBattleCallback();
		}
	}
	
	public override void UpdateWidgets() {
		// The cost label is optional; without it, the cost is not shown.
		if(ScanCostSprite != null) {
			ScanCostSprite.Text = ScanCost.ToString();
		}
	}
}
