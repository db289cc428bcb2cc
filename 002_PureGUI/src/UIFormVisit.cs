/*
 * Visit-mode form whose return button, on each enable, reads ReturnToMap during a squad war visit
 * and ReturnHome otherwise; a click raises ReturnHomeEvent.
 */
using UnityEngine.UI;

public class UIFormVisit : UIForm
{
	public FX_Btn ReturnHomeButton;
		
	public UIForm.UIAction ReturnHomeEvent = new UIForm.UIAction();

	protected override void OnEnable()
	{
		base.OnEnable();
		ReturnHomeButton.FxTextProp.text = (ClassSingleton<LibModel>.get.IsSquadWarVisit ? GlobalConstants.FormVisitConstants.ReturnToMap : GlobalConstants.FormVisitConstants.ReturnHome);
	}

	public void ReturnHomeButtonClicked()
	{
		this.InvokeUIAction(ReturnHomeEvent);
	}
}
