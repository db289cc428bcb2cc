/*
 * A share dialog offers squad, Facebook, Google and Twitter as targets for a replay and turns each
 * choice into a UI event. OnEnable and Init both load the localized texts, and Init also decides
 * which share groups are visible and whether the RedminIcon is shown. Each click passes a string
 * that is matched against the configured action strings to pick one share event. The Facebook and
 * Google buttons and labels are grayed while the user has no linked account for that network.
 */
using UnityEngine.UI;
using UnityEngine;

public class UIFormSharingReplay : UIForm
{

	public GameObject SquadGroup;
    public GameObject FacebookGroup;
    public GameObject GoogleGroup;
    public GameObject TwitterGroup;
	
	public FX_Btn SquadButton;
    public FX_Btn FacebookButton;
    public FX_Btn GoogleButton;
    public FX_Btn TwitterButton;

    public Image RedminIcon;

	public FxText TitleText;
	public FxText TextSquad;
    public FxText TextFacebook;
    public FxText TextGoogle;
    public FxText TextTwitter;
    
    public UIAction CloseEvent = new UIAction();
    public UIAction ShareToSquadEvent = new UIAction();
    public UIAction ShareToFacebookEvent = new UIAction();
    public UIAction ShareToGoogleEvent = new UIAction();
    public UIAction ShareToTwitterEvent = new UIAction();
    
    public string ActionFB;
    public string ActionGoogle;
	public string ActionSquad;
    public string ActionTwitter;

	/// <summary>
	/// This runs every time the form is shown and refreshes the texts and the Google and Facebook
	/// gray states, but not group visibility or RedminIcon, which only Init sets.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		LocalizeLocalizableSpritesTexts();
		ControlGoogleButton();
		ControlFacebookButton();
	}

	private void LocalizeLocalizableSpritesTexts()
	{
		TitleText.text = GlobalConstants.FormSharingReplayConstants.TitleText;
		TextSquad.text = GlobalConstants.FormSharingReplayConstants.ShareToSquadText;
        TextFacebook.text = GlobalConstants.FormSharingReplayConstants.ShareToFacebookText;
        TextGoogle.text = GlobalConstants.FormSharingReplayConstants.ShareToGoogleText;
        TextTwitter.text = GlobalConstants.FormSharingReplayConstants.ShareToTwitterText;
	}

    public void Init()
    {
		LocalizeLocalizableSpritesTexts();
		PlaceButtons();
		// The icon needs both a message dialog and an active configured quest; because of
		// short-circuiting, the quest list is not checked when no dialog can be presented.
		RedminIcon.gameObject.SetActive(MonoSingleton<SocialAPI>.get.CanPresentMessageDialog() && IsFBMessageQuestsActive());
		RedminIcon.SetGrayScale(!MonoSingleton<SocialAPI>.get.SocialUser.has_fb());
    }

    /// <summary>
    /// Stops at the first active quest id; a null or empty list gives false.
    /// </summary>
    bool IsFBMessageQuestsActive () {
		if(ConfigConstants.fb_messages_quests == null) {
			return false;
		}
		foreach(var questId in ConfigConstants.fb_messages_quests) {
			if(ClassSingleton<LibModel>.get.IsQuestActive(questId)) {
				return true;
			}
		}
		return false;
	}

    private void ControlGoogleButton()
    {
        // Despite the name, this is true when the user has no Google link, and the button and
        // label are grayed then.
        bool googleActive = !MonoSingleton<SocialAPI>.get.SocialUser.has_gc();
        GoogleButton.SetGrayScale(googleActive);
        TextGoogle.SetGrayScale(googleActive);
    }

    public void ControlFacebookButton()
    {
        bool facebookActive = !MonoSingleton<SocialAPI>.get.SocialUser.has_fb();
        FacebookButton.SetGrayScale(facebookActive);
        TextFacebook.SetGrayScale(facebookActive);
    }

    public void SetSquadButtonGray(bool gray)
    {
		SquadButton.SetGrayScale(gray);
		TextSquad.SetGrayScale(gray);
    }

	private void PlaceButtons()
	{
		SquadGroup.gameObject.SetActive(true);
		FacebookGroup.gameObject.SetActive(true);
		// The squad and Facebook groups are always shown, Google only on Android, and Twitter only
		// while its feature flag is on.
		GoogleGroup.gameObject.SetActive(PlatformHelper.currentPlatform() == Platforms.android);
		TwitterGroup.gameObject.SetActive(Feature.TwitterEnabled());

		ControlGoogleButton();
		ControlFacebookButton();
	}

	public void Close()
	{
		InvokeUIAction(CloseEvent);
	}

	/// <summary>
	/// The checks run in order and the first match wins, so if two action strings are equal the
	/// earlier event fires; content matching none of them does nothing.
	/// </summary>
	public void ButtonClicked(string content)
	{
		if(content == ActionFB)
		{
			InvokeUIAction(ShareToFacebookEvent);
		}
		else if(content == ActionGoogle)
		{
			InvokeUIAction(ShareToGoogleEvent);
		}
		else if(content == ActionSquad)
		{
			InvokeUIAction(ShareToSquadEvent);
		}
        else if (content == ActionTwitter)
        {
            InvokeUIAction(ShareToTwitterEvent);
        }
	}
}
