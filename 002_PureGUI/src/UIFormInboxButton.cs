using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

/// <summary>
/// Inbox button showing an unread count. It pulses when the count changes to a new positive value.
/// </summary>
public class UIFormInboxButton : UIForm {
    #region public references

    public CounterSpriteAnimation Pulse;

    public FX_Btn InboxButton;
    public FxText ButtonText;

    public GameObject MessagesCounterGroup;
    public FxText CounterMessages;

    public float ButtonY;
    public float ButtonYWebMode;

    public int OneWordTextHeight;
    public int MoreOneWordTextHeight;

    #endregion

    #region private fields

    private int messagesCounter;

    private float _buttonInitialY;

    #endregion

    protected override void Awake() {
        base.Awake();

        // The Y position is fixed from ButtonY once on Awake. ButtonYWebMode is not applied here.
        this.rectTransform.anchoredPosition = new Vector2(this.rectTransform.anchoredPosition.x, this.ButtonY);
    }

    protected override void OnEnable() {
        base.OnEnable();

        ButtonText.text = GlobalConstants.GuiButtons.InboxText;

        ControlHeightOfButtonText();
    }

    protected override void OnDisable() {
        base.OnDisable();

        StopPulse();
    }

    #region button pulse start stop

    public void StartPulse() {
        // No pulse is shown before the tutorial is completed.
        if (ClassSingleton<LibModel>.get.TutorialCompleted()) {
            Pulse.StartAnimation();
        }
    }

    public void StopPulse() {
        Pulse.StopAnimation();
    }

    #endregion

    #region UIAction

    #region callbacks

    public UIAction InboxCallback = new UIAction();

    #endregion

    #region button clicked

    public void ButtonClicked() {
        StopPulse();

        InvokeUIAction(InboxCallback);
    }

    #endregion

    #endregion

    #region unread messages counter

    public void UpdateMessagesCounter(int counter) {
        if (counter <= 0) {
            DisableMessagesCounter();
            StopPulse();

            return;
        }

        // The pulse runs only when the count changes. Reporting the same count again, for example
        // 3 then 3, stops it.
        if (counter > 0 && counter != messagesCounter) {
            StartPulse();
        } else {
            StopPulse();
        }

        messagesCounter = counter;

        MessagesCounterGroup.SetActive(true);
        // Counts above 19 show the exclamation sign instead of a number, for example 20 shows "!"
        // and 19 shows "19".
        CounterMessages.text = counter > 19 ? GlobalConstants.DialogStrings.SignExclamation : counter.ToString();
    }

    private void DisableMessagesCounter() {
        messagesCounter = 0;

        StopPulse();

        MessagesCounterGroup.SetActive(false);
    }

    #endregion

    #region private/protected

    private void ControlHeightOfButtonText() {
        // A null or empty label counts as one word. Any non-word character, such as a space,
        // selects the taller multi-line height.
        var isOneWord = !string.IsNullOrEmpty(GlobalConstants.GuiButtons.InboxText) ? Regex.IsMatch(GlobalConstants.GuiButtons.InboxText, "^\\w+$") : true;

        ButtonText.rectTransform.sizeDelta = new Vector2(ButtonText.rectTransform.sizeDelta.x, isOneWord ? OneWordTextHeight : MoreOneWordTextHeight);
    }

    #endregion
}
