/*
 * A reusable dialog. SetMessage first wipes the form through ResetForm, then applies the window
 * mode, the button layout, the title and message, the per-button payloads, the No-button tint and
 * an optional resource icon. Optional calls made afterwards change the Yes button (plain text, a
 * numeric cost with a resource icon, or a Cost object) and fill a column of smooth counters.
 * Because SetMessage resets everything, those calls must come after it. Each click handler raises
 * its UIAction with the payload stored by the last SetMessage.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIFormMessageBox : UIForm
{
    public enum ButtonsSetup
    {
        YesNoClose,
        YesNo,
		YesClose,
		Yes,
		NoButtons
    }
    public enum WindowMode
    {
        Normal,
		Error,
		// Shown with the normal title; the caller leaves the screen behind unblurred.
		NormalWithoutBlur
    }

    public Text TitleText;
    public Text MessageText;
    public FX_Btn ButtonYes;
    public FX_Btn ButtonNo;
    public FX_Btn ButtonClose;
	public Image MessageIcon;
    public LayoutElement MessageIconLayout;
    public UIIconValueCostCounter YesButtonCounter;
    public VerticalLayoutGroup SmoothCountersLayout;
    public FxText SmoothCountersLabel;
    public UISmoothTextCounter[] SmoothCounters;
	public Image NormalModeTitleBack;
	public Image ErrorModeTitleBack;
    public FxFontStyle EnoughResourcesButtonStyle;
    public FxFontStyle NotEnoughResourcesButtonStyle;
    public FxFontStyle NormalSmoothCountersStyle;
    public FxFontStyle GreenSmoothCountersStyle;

    /// <summary>
    /// Subscribers receive a UIEventArgsWithObj whose object is the payload given to SetMessage for
    /// that button.
    /// </summary>
    public UIForm.UIAction YesClickEvent = new UIForm.UIAction();
    public UIForm.UIAction NoClickEvent = new UIForm.UIAction();
    public UIForm.UIAction CloseClickEvent = new UIForm.UIAction();

    ButtonsSetup _buttonsMode;

    /// <summary>
    /// Assigning through the private setter also updates which buttons are active. ResetForm writes
    /// the backing field directly and hides the buttons itself.
    /// </summary>
    public ButtonsSetup ButtonsMode
    {
        get { return _buttonsMode; }
        private set
        {
            _buttonsMode = value;
            SetupButtonsActivity(_buttonsMode); 
        }
    }

	WindowMode _mode;
    /// <summary>
    /// Assigning through the private setter also switches the title background to match the mode.
    /// </summary>
    public WindowMode Mode
    {
        get { return _mode; }
        private set
        {
            _mode = value;
			ControlTitleBack(_mode);
        }
    }

    /// <summary>
    /// SetMessage overwrites all three payloads on every call, so a payload never carries over from
    /// a previous message shown in the same form.
    /// </summary>
    object _yesCallbackParam;
    object _noCallbackParam;
    object _closeCallbackParam;

    /// <summary>
    /// Each handler pairs its event with the payload stored for its button, so one subscriber can
    /// tell which message it came from.
    /// </summary>
    public void YesClickHandler()
    {
        InvokeUIAction(YesClickEvent, new UIEventArgsWithObj(this, _yesCallbackParam), false);
    }
    public void NoClickHandler()
    {
        InvokeUIAction(NoClickEvent, new UIEventArgsWithObj(this, _noCallbackParam), false);
    }
    public void CloseClickHandler()
    {
        InvokeUIAction(CloseClickEvent, new UIEventArgsWithObj(this, _closeCallbackParam), false);
    }

	public void SetMessage(
        ButtonsSetup buttons, string title, string message, object yesCallbackParam = null, object noCallbackParam = null,
	    WindowMode mode = WindowMode.Normal, ResourceType messageIconType = ResourceType.none, object closeCallbackParam = null, bool redNoButtonStyle = false)
	{
		// Clears leftovers from the previous use, such as the icon, the counters, custom Yes text
		// and left-aligned text. The Normal mode it sets is replaced on the next line.
		ResetForm();

		Mode = mode;
	    ButtonsMode = buttons;

		TitleText.text = title;
		MessageText.text = message;

	    _yesCallbackParam = yesCallbackParam;
		_noCallbackParam = noCallbackParam;
	    _closeCallbackParam = closeCallbackParam;

        // By default (false) the No button is grayscale; passing true keeps it coloured.
        ButtonNo.SetGrayScale(!redNoButtonStyle);
        // Runs last because a shown icon switches the message to left alignment, after ResetForm
        // has centred it.
        ControlMessageIcon(messageIconType);
    }

    public void SetupYesButtonText(string yesButtonText, FxFontStyle fontStyle = null)
    {
        YesButtonCounter.SetupText(yesButtonText, fontStyle);
    }

    /// <summary>
    /// Text that parses as an int, such as "150", becomes CostValueType(150, type) and is styled by
    /// affordability. Other text, such as "Free", is shown with the icon and always uses the
    /// enough-resources style.
    /// </summary>
    public void SetupYesButtonCost(string yesButtonText, ResourceType type, bool iconFromRight = true, TextAnchor counterAlignment = TextAnchor.MiddleCenter,
            bool checkEnoughResourcesFontStyle = true)
    {
        int cost;
        if (int.TryParse(yesButtonText, out cost))
        {
            var costType = new CostValueType(cost, type);
            YesButtonCounter.SetupCost(costType, GetStyle(costType, checkEnoughResourcesFontStyle), iconFromRight, counterAlignment);
        }
        else
        {
            YesButtonCounter.SetupTextAndIcon(yesButtonText, type, EnoughResourcesButtonStyle, iconFromRight, counterAlignment);
        }
    }

    private FxFontStyle GetStyle(Cost cost, bool checkEnoughResourcesFontStyle)
    {
        // The not-enough style is used only when the cost is unaffordable and checking is enabled;
        // passing false forces the enough style.
        return cost.Enough() == false && checkEnoughResourcesFontStyle ? NotEnoughResourcesButtonStyle : EnoughResourcesButtonStyle;
    }

    public void SetupYesButtonCost<T>(T cost, bool iconFromRight = true, TextAnchor counterAlignment = TextAnchor.MiddleCenter, bool checkEnoughResourcesFontStyle = true)
        where T : Cost
    {
        YesButtonCounter.SetupCost(cost, GetStyle(cost, checkEnoughResourcesFontStyle), iconFromRight, counterAlignment);
    }

    /// <summary>
    /// Values are paired with counter slots up to the shorter length. For example, with 4 slots and
    /// 2 values, slots 0–1 are filled and slots 2–3 are hidden, and any values beyond the slot
    /// count are dropped. An empty array returns at once, leaving the layout hidden as ResetForm
    /// left it.
    /// </summary>
    public void SetupSmoothCounters(string smoothCountersLabel, bool grayScale, params Cost[] counterValues)
    {
        if (counterValues.Length == 0) return;

        SmoothCountersLayout.gameObject.SetActive(true);
        // The label is shown only for non-empty text.
        SmoothCountersLabel.gameObject.SetActive(false == string.IsNullOrEmpty(smoothCountersLabel));
        SmoothCountersLabel.text = smoothCountersLabel;

        var iterationLength = Mathf.Min(SmoothCounters.Length, counterValues.Length);
        for (var i = 0; i < iterationLength; i++)
        {
            var counter = SmoothCounters[i];
            var value = counterValues[i];
            counter.CostValue = value;
            if (NormalSmoothCountersStyle != null)
            {
                counter.Counter.FxFontStyle = NormalSmoothCountersStyle;
            }
            counter.gameObject.SetActive(true);
            if (counter.PlusCounter != null)
            {
                // The green plus counter appears only for a positive LootValue.
                counter.PlusCounter.gameObject.SetActive(value.LootValue > 0);
                if (GreenSmoothCountersStyle != null)
                {
                    counter.PlusCounter.Counter.FxFontStyle = GreenSmoothCountersStyle;
                }
                counter.PlusCounter.CounterValue = value.LootValue;
            }
            counter.SetGrayScale(grayScale);
        }
        for (var i = iterationLength; i < SmoothCounters.Length; i++)
        {
            SmoothCounters[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Yes text goes through YesButtonCounter, not the button's own text property as No does.
    /// </summary>
    public void SetupButtonsTexts(string yesButtonText, string noButtonText)
    {
        SetupYesButtonText(yesButtonText);
        ButtonNo.FxTextProp.text = noButtonText;
    }

    /// <summary>
    /// For none, the icon stays hidden from ResetForm. If the icon lookup fails, it also stays
    /// hidden and the message keeps centred alignment.
    /// </summary>
    void ControlMessageIcon(ResourceType type)
    {
        if (type == ResourceType.none)
        {
            return;
        }

        if (FormUtility.SetupImageToResourceIcon(type, MessageIcon, GlobalConstants.UIResourcesIconsBig))
        {
            MessageIcon.gameObject.SetActive(true);
            ControlIconSize(type);
            MessageText.alignment = TextAnchor.MiddleLeft;
        }
    }

    void ControlIconSize(ResourceType type)
    {
        // Types missing from the big-icon table get height 0.
        float height = GlobalConstants.UIResourcesIconsBig.ContainsKey(type) ? GlobalConstants.UIResourcesIconsBig[type].IconHeight : 0;
        MessageIconLayout.minHeight = MessageIconLayout.preferredHeight = height;
    }

    /// <summary>
    /// All three buttons are hidden first, so NoButtons, which matches no case, leaves every button
    /// hidden.
    /// </summary>
    void SetupButtonsActivity(ButtonsSetup buttons)
    {
        ButtonYes.gameObject.SetActive(false);
        ButtonNo.gameObject.SetActive(false);
        ButtonClose.gameObject.SetActive(false);

        switch (buttons)
        {
            case ButtonsSetup.YesNoClose:
                ButtonYes.gameObject.SetActive(true);
                ButtonNo.gameObject.SetActive(true);
                ButtonClose.gameObject.SetActive(true);
                break;
            case ButtonsSetup.YesNo:
                ButtonYes.gameObject.SetActive(true);
                ButtonNo.gameObject.SetActive(true);
                break;
			case ButtonsSetup.YesClose:
				ButtonYes.gameObject.SetActive(true);
				ButtonClose.gameObject.SetActive(true);
				break;
			case ButtonsSetup.Yes:
				ButtonYes.gameObject.SetActive(true);
				break;
        }
    }

    /// <summary>
    /// Restores defaults: Normal title, no buttons, empty texts, the default Yes/No labels,
    /// grayscale No, no icon and hidden counters.
    /// </summary>
    void ResetForm()
    {
        Mode = WindowMode.Normal;
        _buttonsMode = ButtonsSetup.NoButtons;
        TitleText.text = string.Empty;
        MessageText.text = string.Empty;
        MessageText.alignment = TextAnchor.MiddleCenter;
        ButtonYes.FxTextProp.text = string.Empty;
        ButtonNo.FxTextProp.text = GlobalConstants.DialogStrings.No;
        ButtonNo.SetGrayScale(true);

        _yesCallbackParam = null;
        _noCallbackParam = null;

        ButtonYes.gameObject.SetActive(false);
        ButtonNo.gameObject.SetActive(false);
        ButtonClose.gameObject.SetActive(false);
        MessageIcon.gameObject.SetActive(false);
        YesButtonCounter.SetupText(GlobalConstants.DialogStrings.Yes);
		SmoothCountersLayout.gameObject.SetActive(false);
		SmoothCountersLabel.text = string.Empty;
		SmoothCountersLabel.gameObject.SetActive(false);
		ResetSmoothCounters();
    }

    void ResetSmoothCounters()
    {
        foreach (var counter in SmoothCounters)
        {
            counter.ResetCounter();
            if (NormalSmoothCountersStyle != null)
            {
                counter.Counter.FxFontStyle = NormalSmoothCountersStyle;
            }
            counter.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Only Error uses the error background. Normal and NormalWithoutBlur both fall to the normal
	/// one.
	/// </summary>
	void ControlTitleBack(WindowMode mode)
	{
		NormalModeTitleBack.gameObject.SetActive(false);
		ErrorModeTitleBack.gameObject.SetActive(false);
		switch (mode)
		{
		case WindowMode.Error:
			ErrorModeTitleBack.gameObject.SetActive (true);
			break;
		default:
			NormalModeTitleBack.gameObject.SetActive (true);
			break;
		}
	}
}
