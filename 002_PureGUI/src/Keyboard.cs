/*
 * Binds a text label to the shared input manager. While enabled it subscribes to the manager's
 * events. Each change of the typed string is filtered, written to the label through Message and
 * reported to owner callbacks. ResetTarget moves input to another label: it restores the old
 * label's clip and alignment, records whether the new one is multiline, attaches the cursor and
 * can restart input. Input ends by plain completion, by break or cancel, or by the Enter key, and
 * each path fires OnInputStop. Stop sets a flag that the manager polls through CheckStopInput.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PureGUI;
using UnityEngine;

public partial class Keyboard : MonoBehaviour
{
    public delegate void Callback();
    public delegate void CallbackLORLEBEXLabelWidget(PureLORLEBEXLabelWidget l);
    public delegate void CallbackS(string s);
    public delegate void CallbackSB(string s, bool pressedEmulation);
    public delegate void CallbackSS(string s_old, string s_new);
    /// <summary>
    /// Lets the owner rewrite the already-filtered text; its return value becomes the label text.
    /// </summary>
    public delegate string CustomStringControl(string s, PureLORLEBEXLabelWidget widget);
    public Callback OnInputStart;
    public Callback OnInputStop;
    public Callback OnNotEnglishSymbolsEntered;
    public CallbackSB InputCompletedByEnterKey;
    public CallbackS InputCompleted;
    public CallbackS InputCompletedByBreakOrWasCanceled;
    public CallbackSS TextFiltered;
    public CallbackS EnterKeyPressed;
    public CallbackLORLEBEXLabelWidget TargetTextWidgetLeaved;
    public CallbackLORLEBEXLabelWidget NewTargetTextWidgetWasSet;
    public CustomStringControl KeyboardOwnerTextControl;
    public FormLoginInputCursor Cursor;
    public PureLORLEBEXLabelWidget MessageLbl;
    /// <summary>
    /// Character filters applied in FilterInputStringByKeyboardFlags; only control-character
    /// filtering is on by default.
    /// </summary>
    public bool FilterWhiteSpace;
    public bool FilterControlChar = true;
    public bool FilterNonASCII;
    public bool DontRemoveTextOnEnterKeyPressed;
    /// <summary>
    /// Refreshed on every Manager read; the Enter-key completion handler reaches the manager
    /// through it.
    /// </summary>
    private InputString _input;
    /// <summary>
    /// Set only after all seven manager events are hooked. It prevents double subscription and
    /// makes GetInputState report dontwork until then.
    /// </summary>
    private bool _subscribedToEvets;
    /// <summary>
    /// Returned to the manager by OnCheckStopInput; Stop sets it and BeginInput clears it.
    /// </summary>
    private bool _completeInput;
    private string _message;
    private bool m_useOneLineWhileImput;
    /// <summary>
    /// Recorded by SetupLabel from the label's clip mode. RestoreLabel uses it to put back a
    /// multiline or one-line clip after typing switched the label to NO_CLIP.
    /// </summary>
    bool m_currentLabelIsMultiline;

    /// <summary>
    /// The setter writes the label only when the value changes, so assigning the same text leaves
    /// MessageLbl alone.
    /// </summary>
    public string Message
    {
        get { return _message; }
        set
        {
            if (_message != value)
            {
                _message = value;
                if (MessageLbl != null)
                    MessageLbl.Text = _message;
            }
        }
    }

    public InputInterface Manager
    {
        get
        {
            // Yields null when no input singleton exists and the application is quitting, or when
            // InputString.get is null.
            if (!InputString.isInstantinated && InputString.applicationIsQuitting)
                return null;
            _input = InputString.get;
            if (_input == null)
                return null;
            return _input.manager;
        }
    }

    #region MonoBehaviour Functions

    void Awake()
    {
        // Records the multiline state of a label assigned in the inspector and parents the cursor
        // to it before any input starts.
        SetupLabel(MessageLbl);
        AttachCursorToLabel(MessageLbl);
    }

    void OnEnable()
    {
        SubscribeToInputManagerEvents();
    }

    void OnDisable()
    {
        // Unhooks the events and undoes the NO_CLIP and alignment changes made while typing.
        UnsubscribeFromInputManagerEvents();
        if (MessageLbl != null)
            RestoreLabel(MessageLbl);
    }

    #endregion

    #region Functions

    public void BeginInput()
    {
        if (!GUIBehaviour.isInstantinated)
            return;
        if (!GUIBehaviour.get.Initialized)
            return;
        if (MessageLbl == null)
            return;
        // The stop flag must be cleared before restarting, otherwise OnCheckStopInput would end
        // the new input at once.
        _completeInput = false;
        if (Manager == null)
            return;
        AttachCursorToLabel(MessageLbl);
        Manager.InputRestart(Message, 0.2f);
    }

    public void BreakInput(bool forceStopCursor = false)
    {
        if (!GUIBehaviour.isInstantinated)
            return;
        if (!GUIBehaviour.get.Initialized)
            return;
        if (Manager == null)
            return;
        Manager.Stop();
        // ResetTarget passes true here when the target is cleared.
        Cursor.StopCursor(forceStopCursor);
    }

    public State GetInputState()
    {
        if (!GUIBehaviour.isInstantinated)
            return State.dontwork;
        if (!GUIBehaviour.get.Initialized)
            return State.dontwork;
        // Reports dontwork unless a manager and label exist and events are subscribed; otherwise
        // the manager's own state is returned.
        if (Manager == null || MessageLbl == null || _subscribedToEvets == false)
            return State.dontwork;
        return _input.manager.GetState();
    }

    public InputString.InputType GetInputType()
    {
        // Falls back to Mobile when no manager is available.
        if (Manager == null)
            return InputString.InputType.Mobile;
        return Manager.GetInputType();
    }

    private void SubscribeToInputManagerEvents()
    {
        if (MessageLbl == null)
            return;
        var curInput = Manager;
        if (curInput == null)
            return;
        // Because of this flag, OnEnable after ResetTarget does not add duplicate handlers.
        if (_subscribedToEvets == false)
        {
            curInput.InputStarted += OnInputStarted;
            curInput.InputStringChanged += OnInputStringChanged;
            curInput.InputCompleted += OnInputCompleted;
            curInput.InputCompletedByBreakOrWasCanceled += OnInputCompletedByBreakOrWasCanceled;
            curInput.InputCompletedByEnterKey += OnInputCompletedByEnterKey;
            curInput.EnterKeyPressed += OnEnterKeyPressedUpdateVoidCatched;
            curInput.CheckStopInput += OnCheckStopInput;
            _subscribedToEvets = true;
        }
    }

    private void UnsubscribeFromInputManagerEvents()
    {
        var curInput = Manager;
        if (curInput == null)
            return;
        curInput.InputStarted -= OnInputStarted;
        curInput.InputStringChanged -= OnInputStringChanged;
        curInput.InputCompleted -= OnInputCompleted;
        curInput.InputCompletedByBreakOrWasCanceled -= OnInputCompletedByBreakOrWasCanceled;
        curInput.InputCompletedByEnterKey -= OnInputCompletedByEnterKey;
        curInput.EnterKeyPressed -= OnEnterKeyPressedUpdateVoidCatched;
        curInput.CheckStopInput -= OnCheckStopInput;
        // The flag is cleared so a later subscribe hooks the handlers again.
        _subscribedToEvets = false;
    }

    #region Manager Events

    void OnInputStarted()
    {
        ControlTextPosition();
        StartCursor();
        if (OnInputStart != null)
            OnInputStart();
    }

    bool OnCheckStopInput()
    {
        // Polled by the manager; true after Stop has asked it to finish input.
        return _completeInput;
    }

    /// <summary>
    /// Runs on each change of the typed string and returns the text the manager keeps. It first
    /// checks the raw text for non-English characters, then removes the label's Filter regex
    /// (ignoring case), applies the keyboard flags and finally the owner's control. TextFiltered
    /// fires only if the result differs from the raw text. Example: with FilterWhiteSpace on, "a b"
    /// becomes "ab", TextFiltered("a b", "ab") fires and the label shows "ab".
    /// </summary>
    string OnInputStringChanged(string text)
    {
        TouchControl.get.LastTouchTime = Time.realtimeSinceStartup;

        // Only the first run of word characters is examined, and it is flagged if any character is
        // not a digit, ASCII letter or underscore. "aé" is flagged, while "hi привет" is not,
        // because its first run is "hi".
        bool notEnglishInput = Regex.IsMatch(Regex.Match(text, @"((\w+)(?=(.*?)))+").Value, @"[^\dA-Za-z_]");

        var oldText = text;

        if (MessageLbl != null && !string.IsNullOrEmpty(MessageLbl.Filter))
            text = Regex.Replace(text, MessageLbl.Filter, string.Empty, RegexOptions.IgnoreCase);

        text = FilterTextSymbolsByKeyboardSettings(text);

        if (KeyboardOwnerTextControl != null)
            text = KeyboardOwnerTextControl(text, MessageLbl);
        
        if (string.Equals(oldText, text) == false)
            if (TextFiltered != null)
                TextFiltered(oldText, text);

        Message = text;

        if (notEnglishInput == true && OnNotEnglishSymbolsEntered != null)
            OnNotEnglishSymbolsEntered();

        ControlTextPosition();
        return text;
    }

    public void SimulateEnterKeyPressed()
    {
        Manager.SendEnterKeyUpMessage();
    }

    void OnInputCompleted(string result)
    {
        // Plain completion clears the text and stops the cursor without force, then notifies
        // InputCompleted and OnInputStop in that order.
        Message = string.Empty;
        Cursor.StopCursor(false);
        if (InputCompleted != null)
            InputCompleted(result);
        if (OnInputStop != null)
            OnInputStop();
    }

    void OnInputCompletedByBreakOrWasCanceled(string result)
    {
        // Break or cancel keeps the typed text and only restores the label's clip and alignment.
        if (MessageLbl != null)
            RestoreLabel(MessageLbl);
        if (InputCompletedByBreakOrWasCanceled != null)
            InputCompletedByBreakOrWasCanceled(result);
        if (OnInputStop != null)
            OnInputStop();
    }

    string OnInputCompletedByEnterKey(string result, bool enterKeyPressedEmulation)
    {
        // With DontRemoveTextOnEnterKeyPressed off the text is cleared; with it on the text is
        // kept and the label restored. The returned Message is therefore empty or the kept text.
        if (!DontRemoveTextOnEnterKeyPressed)
            Message = string.Empty;
        if (MessageLbl != null && DontRemoveTextOnEnterKeyPressed)
            RestoreLabel(MessageLbl);
        _input.manager.Stop();
        Cursor.StopCursor(false);
        if (InputCompletedByEnterKey != null)
            InputCompletedByEnterKey(result, enterKeyPressedEmulation);
        if (OnInputStop != null)
            OnInputStop();
        return Message;
    }

    void OnEnterKeyPressedUpdateVoidCatched()
    {
        // Forwards the current text without ending input.
        if (EnterKeyPressed != null)
            EnterKeyPressed(Message);
    }

    #endregion

    // Function to use from keyboard's owner.
    public void ResetTarget(PureLORLEBEXLabelWidget in_labelWidget, bool beginInput = true)
    {
        // Passing null tears input down: handlers are removed, input is broken with a forced
        // cursor stop, the cursor is detached and the cancel callbacks get the current text.
        if (in_labelWidget == null)
        {
            UnsubscribeFromInputManagerEvents();
            BreakInput(true);
            AttachCursorToLabel(null);

            if (InputCompletedByBreakOrWasCanceled != null)
                InputCompletedByBreakOrWasCanceled(Message);
            if (OnInputStop != null)
                OnInputStop();
        }
        // The previous label is restored and reported only when TargetTextWidgetLeaved has a
        // listener.
        if (TargetTextWidgetLeaved != null && MessageLbl != null)
        {
            RestoreLabel(MessageLbl);
            TargetTextWidgetLeaved(MessageLbl);
        }
        // Records the new label's multiline state; a null label leaves the previous flag as it
        // was.
        SetupLabel(in_labelWidget);
        MessageLbl = in_labelWidget;
        if (in_labelWidget == null)
        {
            Message = string.Empty;
            return;
        }
        // For a real label: hook the events if not yet hooked, take its text as Message, notify,
        // attach the cursor, sync the manager's string and optionally begin input.
        SubscribeToInputManagerEvents();
        Message = in_labelWidget.Text;
        if (NewTargetTextWidgetWasSet != null)
            NewTargetTextWidgetWasSet(in_labelWidget);
        AttachCursorToLabel(in_labelWidget);
        ControlTextPosition();
        if (Manager != null)
            Manager.SetCurrentString(Message);
        if (beginInput)
            BeginInput();
    }

    private void ControlTextPosition()
    {
        if (MessageLbl != null)
        {
            // On mobile, or for single-line labels, clipping is turned off. The text aligns right
            // once its width reaches the field width, so the typed end stays visible. Example:
            // text 120 wide in a 100-wide field aligns right, and 80 wide aligns left. Multiline
            // labels on other platforms keep their layout.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WP8Player || m_currentLabelIsMultiline == false)
            {
                LORLEBEX_Text l_uiLabel = MessageLbl.GetLORLEBEXText();
                l_uiLabel.ClipLimit = TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP;
                if (l_uiLabel.GetTextDimension(false).x >= l_uiLabel.TextFieldSize.x)
                    l_uiLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT;
                else
                    l_uiLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
            }

            Cursor.ControlCursorPosition(true);
        }
    }

    public void Stop()
    {
        _completeInput = true;
    }

    public void StartCursor()
    {
        ControlTextPosition();
        Cursor.StartCursor(true);
    }

    public void StopCursor(bool force = true)
    {
        // Only a running cursor is stopped.
        if (Cursor.state == State.work)
            Cursor.StopCursor(force);
    }

    private void AttachCursorToLabel(PureLORLEBEXLabelWidget in_label)
    {
        if (Cursor == null)
            return;
        // Null only clears the cursor's target. A label becomes the cursor's parent, and both
        // transforms are refreshed so the cursor follows it.
        if (in_label == null)
        {
            Cursor.SpriteToControl = null;
            return;
        }
        if (in_label != null)
        {
            Cursor.Transform.Parent = in_label.Transform;
            Cursor.SpriteToControl = in_label;
            Cursor.Transform.UpdateTransform();
            in_label.Transform.UpdateTransform();
        }
    }

    void SetupLabel(PureLORLEBEXLabelWidget in_label)
    {
        if (in_label != null)
        {
            var l_text = in_label.GetLORLEBEXText();
            m_currentLabelIsMultiline = l_text.ClipLimit == TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_CLIP || l_text.ClipLimit == TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_NO_CLIP;
        }
    }

    void RestoreLabel(PureLORLEBEXLabelWidget in_label)
    {
        if (in_label != null)
        {
            var l_text = MessageLbl.GetLORLEBEXText();

            // Undoes ControlTextPosition by restoring a multiline or one-line clip from the
            // recorded flag and left alignment.
            if (m_currentLabelIsMultiline == true)
                l_text.ClipLimit = TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_CLIP;
            else
                l_text.ClipLimit = TEXT_CLIP_BY_LIMIT_ENUM.ONE_LINE_CLIP;

            l_text.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
        }
    }

    private string FilterTextSymbolsByKeyboardSettings(string text)
    {
        text = FilterInputStringByKeyboardFlags(text);
        return text;
    }

    // Секция фильтра символов при вводе текста
    private string FilterInputStringByKeyboardFlags(string in_string)
    {
        // With all three flags off the string is returned as is. Otherwise each enabled filter
        // removes its characters in turn. Example: all on, "a\tb é" loses the space, the tab and
        // é, giving "ab".
        if (FilterWhiteSpace == false && FilterControlChar == false && FilterNonASCII == false)
            return in_string;

        var l_list_ch = new List<char>(in_string.ToCharArray());

        if (FilterWhiteSpace == true)
            l_list_ch.RemoveAll(CharIsWhiteSpace);
        if (FilterControlChar == true)
            l_list_ch.RemoveAll(CharIsControl);
        if (FilterNonASCII == true)
            l_list_ch.RemoveAll(CharIsNoASCII);

        return new string(l_list_ch.ToArray());
    }

    // Поиск в строке пробелов.
    static private bool CharIsWhiteSpace(char in_char)
    {
        // Only the space counts; tabs and newlines are caught by the control filter instead.
        return (int)in_char == (int)' ';
    }

    // Поиск в строке управляющих символов
    static private bool CharIsControl(char in_char)
    {
        int l_intChar = (int)in_char;
        // Codes below 32 plus DEL, 127.
        return (l_intChar < (int)' ' || l_intChar == (int)'\u007f');
    }

    // Поиск в строке всего, что не из английского алфавита
    static private bool CharIsNoASCII(char in_char)
    {
        // Anything above 127 is removed, including accented and non-Latin letters.
        return in_char > 0x7f;
    }

    #endregion
}
