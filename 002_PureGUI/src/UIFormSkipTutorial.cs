/*
 * A skip-tutorial form grays its button once at Awake, sets the button and social-info texts on
 * each enable, and raises SkipTutorialEvent on click.
 */
using UnityEngine.UI;

public class UIFormSkipTutorial : UIForm
{
	public FX_Btn SkipTutorialButton;
	public FxText SocialInfoText;

	public UIAction SkipTutorialEvent = new UIAction();

	public void SkipTutorialClicked()
	{
		InvokeUIAction(SkipTutorialEvent);
	}

	protected override void Awake()
	{
		base.Awake();
		SkipTutorialButton.SetGrayScale(true);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		SkipTutorialButton.FxTextProp.text = GlobalConstants.FormSkipTutorialConstants.SkipTutorial;
		SocialInfoText.text = GlobalConstants.DialogStrings.SkipTutorAndEnterSocialNet;
	}
}
