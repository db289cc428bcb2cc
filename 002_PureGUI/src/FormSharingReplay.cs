/*
 * Dialog for sharing a replay to Squad, Facebook or Google. Owner code calls Init, which localizes
 * the three labels, measures their widths and then lays out the groups in PlaceButtons. On Android
 * all three groups are shown and the window width is derived from the measured text. On other
 * platforms only Squad and Facebook appear in a window of _minWindowWidth. A service the user is
 * not linked to has its button greyed rather than hidden, and clicks are forwarded to the share
 * and close callbacks.
 */
using PureGUI;
using UnityEngine;

[System.Serializable]
public class FormSharingReplay : PureForm
{
	public Callback CloseCallback;
	public BorderedWindowSizeManager SizeManager;
	public PureWidget ButtonsGroup;
	public PureWidget SquadGroup;
	public PureWidget FacebookGroup;
    public PureWidget GoogleGroup;
	public PureButton SquadButton;
	public PureButton FacebookButton;
    public PureButton GoogleButton;
    public PureSprite RedminIcon;
	public PureLORLEBEXLabelWidget TitleText;
	public PureLORLEBEXLabelWidget TextSquad;
	public PureLORLEBEXLabelWidget TextFacebook;
    public PureLORLEBEXLabelWidget TextGoogle;

    /// <summary>
    /// Widths measured in Init. They stay 0 until Init has run.
    /// </summary>
    public float TextSquadWidth { get { return _textSquadWidth; } }
    public float TextFacebookWidth { get { return _textFacebookWidth; } }
    public float TextGoogleWidth { get { return _textGoogleWidth; } }

    private float _textSquadWidth;
    private float _textFacebookWidth;
    private float _textGoogleWidth;

    private float _totalTextWidth;

    public Callback ShareToSquadCallback;
    public Callback ShareToFacebookCallback;
    public Callback ShareToGoogleCallback;

    private int _squadWeight = 1;
    private int _facebookWeight = 2;
    private int _googleWeight = 4;
    private float _distanceBetweenText = 20.0f;
    private float _minWindowWidth = 400.0f;
    private float _borderOffset = 10.0f;

    #region Подписка на события

    #region Обработка кнопок
    #region Закрытие формы
    void CloseShareReplayForm_PureMessage(object sender)
    {
        if (CloseCallback != null)
            CloseCallback();
    }
    #endregion
    #region Шаринг в squad
    void ShareToSquadClicked_PureMessage(object sender)
    {
        if (ShareToSquadCallback != null)
            ShareToSquadCallback();
    }
    #endregion
    #region Шаринг в Facebook
    void ShareToFacebookClicked_PureMessage(object sender)
    {
        if (ShareToFacebookCallback != null)
            ShareToFacebookCallback();
    }
    #endregion
    #region Шаринг в Google
    void ShareToGoogleClicked_PureMessage(object sender)
    {
        if (ShareToGoogleCallback != null)
            ShareToGoogleCallback();
    }
    #endregion
    #endregion
    #endregion

    #region Public
    private void LocalizeLocalizableSpritesTexts()
	{
		TitleText.Text = GlobalConstants.FormSharingReplayConstants.TitleText;
		TextSquad.Text = GlobalConstants.FormSharingReplayConstants.ShareToSquadText;
		TextFacebook.Text = GlobalConstants.FormSharingReplayConstants.ShareToFacebookText;
		TextGoogle.Text = GlobalConstants.FormSharingReplayConstants.ShareToGoogleText;
	}

    /// <summary>
    /// The text is localized before it is measured because the widths depend on the localized
    /// strings, and PlaceButtons reads the widths.
    /// </summary>
    public void Init()
    {
		LocalizeLocalizableSpritesTexts();

		_textSquadWidth = PureTextHelper.GetTextWidth(TextSquad);
        _textFacebookWidth = PureTextHelper.GetTextWidth(TextFacebook);
        _textGoogleWidth = PureTextHelper.GetTextWidth(TextGoogle);
        _totalTextWidth = _textFacebookWidth + _textGoogleWidth + _textSquadWidth;
        PlaceButtons();
	    // RedminIcon is shown only when the social API can present a message dialog and at least
	    // one configured quest is active. Its states are greyed when the user has no Facebook
	    // link.
	    RedminIcon.Active = MonoSingleton<SocialAPI>.Instance.CanPresentMessageDialog() && IsFBMessageQuestsActive();
		RedminIcon.SetGrayscalesValueForStates(!MonoSingleton<SocialAPI>.Instance.SocialUser.has_fb());

    }

	/// <summary>
	/// Returns false for a null or empty quest list, and true as soon as any listed quest is
	/// active.
	/// </summary>
	private bool IsFBMessageQuestsActive()
	{
		if (ConfigConstants.fb_messages_quests == null)
		{
			return false;
		}

		foreach (var s in ConfigConstants.fb_messages_quests)
		{
			if (ClassSingleton<LibModel>.Instance.IsQuestActive(s))
			{
				return true;
			}
		}

		return false;
	}

	public void ControlFacebookButton()
	{
		// The Facebook button is greyed while the user has no Facebook link. It stays clickable as
		// far as this form is concerned.
		FacebookButton.SetGrayscalesValueForStates(!MonoSingleton<SocialAPI>.Instance.SocialUser.has_fb());
	}

    private void PlaceButtons()
    {
        // Every group is hidden and centred first, so each layout starts from the same state
        // whatever the previous call did.
        SquadGroup.Active = false;
        FacebookGroup.Active = false;
	    GoogleGroup.Active = false;
        SquadGroup.Transform.X = 0.0f;
        FacebookGroup.Transform.X = 0.0f;
	    GoogleGroup.Transform.X = 0.0f;

	    float width = _minWindowWidth;
        SizeManager.Width = width;

        int groupWeight = 0;
        if (ClassSingleton<LibModel>.Instance.IsInSquad)
        {
            groupWeight += _squadWeight;
        }
        if (MonoSingleton<SocialAPI>.Instance.SocialUser.has_fb())
        {
            groupWeight += _facebookWeight;
        }
		if (MonoSingleton<SocialAPI>.Instance.SocialUser.has_gc() && PlatformHelper.currentPlatform() == Platforms.android)
	    {
		    groupWeight += _googleWeight;
	    }

	    ControlFacebookButton();

		if (PlatformHelper.currentPlatform() == Platforms.android)
		{
			// On Android the text-based width replaces the minimum, even when it is smaller. For
			// example, labels of 100, 120 and 80 give 300 + 80 = 380 and distance 126.67, so Squad
			// sits at -116.67, Google at 116.67 and Facebook stays at 0.
			width = _totalTextWidth + _distanceBetweenText * 4.0f;
			SizeManager.Width = width;
			float distance = width / 3.0f;
			SquadGroup.Transform.X = -distance + _borderOffset;
			GoogleGroup.Transform.X = distance - _borderOffset;
			SquadGroup.Active = true;
			FacebookGroup.Active = true;
			GoogleGroup.Active = true;
			// Unlike Facebook, which ControlFacebookButton handles, the Google button is greyed
			// here and only on Android.
			GoogleButton.SetGrayscalesValueForStates(!MonoSingleton<SocialAPI>.Instance.SocialUser.has_gc());
		}
		else
		{
			// With the 400 minimum, distance is 200, so Squad goes to -100 + 10 = -90 and Facebook
			// to 90. Google stays hidden at 0.
			float distance = width / 2.0f;
			SquadGroup.Transform.X = -distance / 2.0f + _borderOffset;
			FacebookGroup.Transform.X = distance / 2.0f - _borderOffset;
			SquadGroup.Active = true;
			FacebookGroup.Active = true;
		}

        // All three transforms are refreshed after their X is set, including a group that stays
        // hidden.
        SquadGroup.Transform.UpdateTransform();
        FacebookGroup.Transform.UpdateTransform();
	    GoogleGroup.Transform.UpdateTransform();
    }

    #endregion
}
