/*
 * Shows a modal popup built from the given parameters and closes itself on the close or bottom
 * button. For the ship and army hints, the bottom button also moves the main builder camera to the
 * ship or military base.
 */
using UnityEngine;

public class PopupInfoTool : ToolBase
{
	private PopupParameters _popupParameters;

	public PopupInfoTool (MapView view, PopupParameters popupParameters) : base(view)
	{
		_popupParameters = popupParameters;
	}

	protected override void Initialize ()
	{
	}

	protected override void UnsubscribeToEvents ()
	{
	}

	public override void AddForm (string type)
	{
		if (type == typeof(UIFormPopup).Name)
		{
			UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormPopup));
			AddFormProxy(formProxy);
			// Opened as modal.
			SetupUIFormAndSetModal<UIFormPopup>(SetupFormPopup, null, true);
			formProxy.ShowOrHide();
		}
	}

	private void SetupFormPopup (UIFormProxy proxy, UIEventArgs param)
	{
		UIFormPopup formPopup = proxy.GetFormInstance<UIFormPopup>();

		if (formPopup == null)
		{
			return;
		}

		Subscribe(formPopup.OnCloseClickedEvent, OnPopupFormClosed);
		Subscribe(formPopup.OnBottomButtonClickedEvent, OnPopupApplyClicked);
		formPopup.InitializePopup(_popupParameters);
		// Whether the Android back button is ignored is taken from the popup itself.
		IgnoreAndroidBackButton = formPopup.IgnoreBackButton();
	}
		
	public override void AddAllForms ()
	{
		AddForm(typeof(UIFormPopup).Name);
	}

	public override void RemoveAllForms ()
	{
		CloseFormProxy(GetFormProxy(typeof(UIFormPopup)));
	}

	private void OnPopupApplyClicked (UIEventArgs args)
	{
		Destroy();

		// The camera moves only when the active tool is a MainBuilderTool; the hint is told apart
		// by the description text.
		MainBuilderTool tool = View.ActiveTool as MainBuilderTool;

		if (tool != null)
		{
			if (_popupParameters.description == GlobalConstants.GuiHintsButtons.HintShip)
			{
				tool.MoveCameraToShip();
			}
			else if (_popupParameters.description == GlobalConstants.GuiHintsButtons.HintArmy)
			{
				tool.MoveCameraToMilitaryBase();
			}
		}
	}

	private void OnPopupFormClosed (UIEventArgs args)
	{
		Destroy();
	}
}
