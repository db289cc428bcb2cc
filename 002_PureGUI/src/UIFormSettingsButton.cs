/*
 * Settings button form: sets its localized label on every enable and raises OnSettings when
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UIForm класс формы кнопки настроек
/// </summary>
public class UIFormSettingsButton : UIForm
{
	public FxText ButtonText;
	public UIForm.UIAction OnSettings
		= new UIForm.UIAction();

	protected override void OnEnable()
	{
		base.OnEnable();
		ButtonText.text = GlobalConstants.GuiButtons.SettingsText;
	}

	public void ButtonClicked()
	{
		InvokeUIAction(OnSettings);
	}
}
