/*
 * Shows the replay end screen: each enable sets its labels from GlobalConstants and shows the
 * checker group only when the FPS counter is enabled. It also shows the share and return-home
 * buttons, which OnDisable hides again. The click methods only raise ReplayCallback,
 * ReturnHomeCallback and ShareCallback for listeners.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class UIFormPlayAgain : UIForm
{

	public UIForm.UIAction ReplayCallback = new UIAction();
    public UIForm.UIAction ReturnHomeCallback = new UIAction();
    public UIForm.UIAction ShareCallback = new UIAction();

    [SerializeField]
    public FX_Btn ShareReplayButton;
    [SerializeField]
    public FX_Btn ReturnHomeButton;
    [SerializeField]
    public FxText PlayAgainButtonTextSprite;
    [SerializeField]
    public GameObject CheckerGroup;
    [SerializeField]
    public FxText CheckerText;

    protected override void OnEnable()
    {
        base.OnEnable();
        ShareReplayButton.FxTextProp.text = GlobalConstants.DialogStrings.ShareReplay;
        ReturnHomeButton.FxTextProp.text = GlobalConstants.FormPlayingReplayConstants.ReturnHomeButtonText;
        PlayAgainButtonTextSprite.text = GlobalConstants.FormPlayingReplayConstants.PlayAgainButtonText;
        CheckerGroup.SetActive(FpsCounter.FPSEnabled);
        ActivateButtons(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        ActivateButtons(false);
    }

    /// <summary>
    /// The text is visible only while CheckerGroup is active, which depends on FPSEnabled at the
    /// last enable.
    /// </summary>
    public void SetCheckerText(string text)
    {
        CheckerText.text = text;
    }

    private void ActivateButtons(bool value)
    {
        ShareReplayButton.gameObject.SetActive(value);
        ReturnHomeButton.gameObject.SetActive(value);
    }

	public void ReplayButtonClicked()
	{
        InvokeUIAction(ReplayCallback);
        
    }
	

    public void ReturnHomeButtonClicked()
    {
        InvokeUIAction(ReturnHomeCallback);

    }

    public void Share()
    {
        InvokeUIAction(ShareCallback);
    }
}
