/*
 * Drives a text entry field on top of an FxInputManager component: it subscribes to the manager's
 * input events, filters each typed string, writes the result into the Target text and draws a
 * blinking caret after the last character. Typing flows through OnInputStringChanged, which cleans
 * the text, stores it in Message and repositions the caret. Completion callbacks clear or keep the
 * text, stop the blink job and relay public events. Caret placement adds a marker character to the
 * text, re-renders it, reads the marker glyph's vertices and then restores the real text.
 * InputFieldFilter assigns localized regex filters, found by reflection, to input fields.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The required FxInputManager supplies the InputInterface that Manager returns, and every input
/// operation goes through it.
/// </summary>
[RequireComponent(typeof(FxInputManager))]
public class FxTextInput : UIBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Extra horizontal gap added after half the caret width when the caret is placed.
    /// </summary>
    private const float CURSOR_X_OFFSET = 0.1f;
    /// <summary>
    /// Caret width in pixels, applied in SetupCursor; the caret height is fontSize plus
    /// lineSpacing.
    /// </summary>
    private const float CURSOR_WIDTH = 3.0f;
    public Action<FxTextInput> OnNotEnglishSymbolsEnteredEvent;
    public Action<FxTextInput> OnInputStartEvent;
    public Action<FxTextInput> OnInputStopEvent;
    public Action<FxTextInput, string> InputCompletedEvent;
    public Action<FxTextInput, string> InputCompletedByBreakOrWasCanceledEvent;
    public Action<FxTextInput, string, bool> InputCompletedByEnterKeyEvent;
    public Action<FxTextInput, string> EnterKeyPressedEvent;
    public Action<FxTextInput, string, string> TextFilteredEvent;
    /// <summary>
    /// Optional owner hook that receives the already filtered string and returns the text actually
    /// kept.
    /// </summary>
    public InputOwnerTextControl InputOwnerTextControlEvent;
    public FxText Target;
    public FxText PromptText;
    /// <summary>
    /// Last seen width of SizeToControlFromTransform, so LateUpdate writes minWidth only when that
    /// width changes.
    /// </summary>
    private float _lastSizeToControlFromTransformWidth = 0f;
    private bool _subscribeToScreenDimensionChange = false;
    public bool DontRemoveTextOnEnterKeyPressed = false;
    public bool GenerateNotEnglishSymbolsEnteredEvent = false;
    /// <summary>
    /// Polled by the manager through CheckStopInput; set by StopManually and cleared by BeginInput.
    /// </summary>
    private bool _completeInput = false;
    /// <summary>
    /// True while this component's handlers are attached to the manager; guards against adding them
    /// twice, and makes GetInputState report dontwork when false.
    /// </summary>
    private bool _subscribedToEvets = false;
    public Image Cursor;
    private Job _cursorJob;
    public float CursorActivitySecondsInterval = 0.5f;
    /// <summary>
    /// Time of the last caret visibility change; ShowCursor toggles once
    /// CursorActivitySecondsInterval has passed since it.
    /// </summary>
    private float _lastActiveChangeTime = 0f;
    /// <summary>
    /// Character count at the last caret measurement; int.MinValue means there is none, which
    /// forces a fresh measurement.
    /// </summary>
    private int _lastCursorPositionControlCharCount = int.MinValue;
    /// <summary>
    /// Cached caret local position, reused while the character count is unchanged.
    /// </summary>
    private Vector3 _cursorPosition = Vector2.zero;
    /// <summary>
    /// Line count of the real text before the marker is added, recorded only in wrap mode.
    /// </summary>
    private int _linesCount;
    /// <summary>
    /// Reference vertex of the last glyph (left to right) or of the last line's first glyph (right
    /// to left), used to keep the caret on the current line when the marker wraps.
    /// </summary>
    private Vector3 _lastSymRightTopPoint = Vector3.zero;
    /// <summary>
    /// Caret Y keyed by generator line count, so a caret kept on an earlier line can reuse that
    /// line's Y.
    /// </summary>
    private Dictionary<int, float> _linesCountCursorsY = new Dictionary<int, float>();
    private bool _lastSymIsSpace = false;
    /// <summary>
    /// Text seen at the previous measurement; a shorter current text in wrap mode counts as a
    /// deletion.
    /// </summary>
    private string _previousControlledText = null;
    /// <summary>
    /// Regex whose matches are removed, ignoring case, from each typed string; empty disables it.
    /// </summary>
    [HideInInspector()]
    public string FxTextInputFilter = string.Empty;
    /// <summary>
    /// When false, the string-changed handler is never attached, so typed text skips all filtering
    /// here.
    /// </summary>
    [HideInInspector()]
    public bool SubscribeToInputStringChangedEvent = true;
    private string _message = string.Empty;
    /// <summary>
    /// Line count at the previous measurement, compared with the current one to detect a deletion
    /// that removed a line.
    /// </summary>
    private int _previousGeneratorLinesCount = int.MinValue;
    /// <summary>
    /// When true, LateUpdate keeps SizeToControlElement.minWidth equal to the source width plus
    /// SizeToControlWidthDifference.
    /// </summary>
    public bool CanResizeWidth = false;
    public LayoutElement SizeToControlElement;
    public RectTransform SizeToControlFromTransform;
    public int SizeToControlWidthDifference = 0;
    public string OnPointerClickHandlerName = string.Empty;
    /// <summary>
    /// The caret is anchored at the parent's centre with a bottom-centre pivot, so a measured glyph
    /// bottom becomes the caret's bottom.
    /// </summary>
    private Vector2 _cursorPositioningAnchorPreset = new Vector2(0.5f, 0.5f);
    private Vector2 _cursorPivot = new Vector2(0.5f, 0.0f);
    /// <summary>
    /// Pivot x of these is set to 0 in right-to-left locales and 1 otherwise; the X1 list gets the
    /// opposite.
    /// </summary>
    public RectTransform[] ChangePivotX0ForRtlObjects;
    public RectTransform[] ChangePivotX1ForRtlObjects;
    public TextAnchor TextAlignmentForRtl = TextAnchor.MiddleRight;
    /// <summary>
    /// Target's alignment captured on the first SetupForRtl and restored in left-to-right locales.
    /// </summary>
    private TextAnchor? _textAlignment = null;

    /// <summary>
    /// Subscription does nothing yet if Target or the manager is missing; BeginInput tries it
    /// again.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        SubscribeToInputManagerEvents();
        SubscribeToScreenDimensionChange();
        SetupForRtl();
    }

    /// <summary>
    /// Stops input at once, then detaches from the manager and the screen-size callback; the
    /// cleared flags let OnEnable attach again.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        InstantBreakInput();
        UnsubscribeFromInputManagerEvents();
        UnsubscribeFromScreenDimensionChange();
    }

    void LateUpdate()
    {
        // Example: a source width of 200 and a difference of 20 give a minWidth of 220.
        if (CanResizeWidth)
        {
            if (_lastSizeToControlFromTransformWidth != SizeToControlFromTransform.rect.width)
            {
                SizeToControlElement.minWidth = SizeToControlFromTransform.rect.width + SizeToControlWidthDifference;
                _lastSizeToControlFromTransformWidth = SizeToControlFromTransform.rect.width;
            }
        }
    }

    /// <summary>
    /// Going to the background ends input immediately; returning only refreshes the prompt and does
    /// not restart input.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        zalleZo.Debug(this,"OnApplicationPause: " + pause);
        if (pause)
        {
            InstantBreakInput();
        }
        else
        {
            ControlPromptText();
        }
    }

    private void SubscribeToScreenDimensionChange()
    {
        // The flag prevents adding the handler twice across repeated enables.
        if (_subscribeToScreenDimensionChange == true) return;
        UICamera.get.OnScreenDimensionChangeCallback += OnScreenDimensionChangeHandler;
        _subscribeToScreenDimensionChange = true;
    }

    private void UnsubscribeFromScreenDimensionChange()
    {
        // The camera singleton is touched only if it exists; the flag is reset either way so the
        // next enable subscribes again.
        if (UICamera.isInstantinated)
        {
            UICamera.get.OnScreenDimensionChangeCallback -= OnScreenDimensionChangeHandler;
        }
        _subscribeToScreenDimensionChange = false;
    }

    /// <summary>
    /// Forwards clicks to the method named by OnPointerClickHandlerName on this object or its
    /// ancestors, passing this component.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!string.IsNullOrEmpty(OnPointerClickHandlerName))
        {
            gameObject.SendMessageUpwards(OnPointerClickHandlerName, this);
        }
    }

    public string Message
    {
        get
        {
            return _message;
        }
        set
        {
            // A different value is copied into Target, and exactly one of Target and the prompt
            // stays visible; an equal value changes nothing.
            if (_message != value)
            {
                _message = value;
                if (Target != null)
                {
                    Target.text = _message;
                    bool promptTextIsActive = ControlPromptText();
                    Target.gameObject.SetActive(!promptTextIsActive);
                }
            }
        }
    }

    /// <summary>
    /// Also pushes the value into the manager so its current string matches the displayed one.
    /// </summary>
    public void SetMessageAndUpdateManager(string value) {
        Message = value;
        this.Manager.SetCurrentString(value);   
    }

    /// <summary>
    /// Looked up on each access; null when the component or its manager is absent.
    /// </summary>
    public InputInterface Manager
    {
        get
        {
            FxInputManager managerScript = GetComponent<FxInputManager>();
            return (managerScript == null) ? null : managerScript.manager;
        }
    }

    /// <summary>
    /// Clearing _completeInput first keeps the CheckStopInput poll from ending the new input;
    /// subscribing here covers an OnEnable that ran before Target was set. Input restarts from the
    /// current Message.
    /// </summary>
    public void BeginInput()
    {
        if (Target == null) return;
        _completeInput = false;
        if (Manager == null) return;
        SubscribeToInputManagerEvents();
        RestoreTargetWidth();
        Manager.InputRestart(Message, 0.2f);
    }

    /// <summary>
    /// Only an empty field resets Target's width, to this object's own width, keeping Target's
    /// height.
    /// </summary>
    private void RestoreTargetWidth()
    {
        if (string.IsNullOrEmpty(Message))
        {
            Target.rectTransform.sizeDelta = new Vector2(
                GetComponent<RectTransform>().sizeDelta.x,
                Target.rectTransform.sizeDelta.y);
        }
    }

    public void BreakInput(bool hideKeyboard = true)
    {
        // The caret is stopped even when there is no manager.
        StopCursor();
        if (Manager == null) return;
        Manager.Stop(hideKeyboard);
    }

    private void InstantBreakInput()
    {
        StopCursor();
        if (Manager == null) return;
        Manager.InstantStop();
    }

    /// <summary>
    /// Does not stop input by itself; the manager ends input when it next calls OnCheckStopInput.
    /// </summary>
    public void StopManually()
    {
        _completeInput = true;
    }

    public State GetInputState()
    {
        // Reports dontwork unless the manager, Target and the event subscription are all in place.
        if (Manager == null || Target == null || !_subscribedToEvets)
        {
            return State.dontwork;
        }
        return Manager.GetState();
    }

    public InputType GetInputType()
    {
        var inter = Manager;
        // Without a manager, the type comes from the platform: Mobile on mobile platforms, PC
        // otherwise.
        return inter == null ? (PlatformHelper.IsMobilePlatform ? InputType.Mobile: InputType.PC) : Manager.GetInputType();
    }

    private void SubscribeToInputManagerEvents()
    {
        if (Target == null) return;
        InputInterface managerInterface = Manager;
        if (managerInterface == null) return;
        if (!_subscribedToEvets)
        {
            managerInterface.InputStarted += OnInputStarted;
            managerInterface.CheckStopInput += OnCheckStopInput;
            if(SubscribeToInputStringChangedEvent)
            {
                managerInterface.InputStringChanged += OnInputStringChanged;
            }
            managerInterface.InputCompleted += OnInputCompleted;
            managerInterface.InputCompletedByBreakOrWasCanceled += OnInputCompletedByBreakOrWasCanceled;
            managerInterface.InputCompletedByEnterKey += OnInputCompletedByEnterKey;
            managerInterface.EnterKeyPressed += OnEnterKeyPressedUpdateVoidCatched;
            _subscribedToEvets = true;
        }
    }

    /// <summary>
    /// Removes every handler regardless of the flag; in C# removing a delegate that was never added
    /// has no effect.
    /// </summary>
    private void UnsubscribeFromInputManagerEvents()
    {
        InputInterface managerInterface = Manager;
        if (managerInterface == null) return;
        managerInterface.InputStarted -= OnInputStarted;
        managerInterface.CheckStopInput -= OnCheckStopInput;
        managerInterface.InputStringChanged -= OnInputStringChanged;
        managerInterface.InputCompleted -= OnInputCompleted;
        managerInterface.InputCompletedByBreakOrWasCanceled -= OnInputCompletedByBreakOrWasCanceled;
        managerInterface.InputCompletedByEnterKey -= OnInputCompletedByEnterKey;
        managerInterface.EnterKeyPressed -= OnEnterKeyPressedUpdateVoidCatched;
        _subscribedToEvets = false;
    }

    /// <summary>
    /// Caret blinking starts and the prompt hides as soon as the manager reports the start.
    /// </summary>
    void OnInputStarted()
    {
        StartCursor();
        HidePromptText();
        if (OnInputStartEvent != null)
        {
            OnInputStartEvent(this);
        }
    }

    private bool OnCheckStopInput()
    {
        return _completeInput;
    }

    /// <summary>
    /// Runs on every change the manager reports and returns the string the manager keeps. Tagged
    /// text is wiped first, then the regex filter, then text-element and control-character
    /// stripping, then the owner hook, each step working on the previous result. TextFilteredEvent
    /// fires only when the final text differs from the raw input.
    /// </summary>
    private string OnInputStringChanged(string text)
    {
        // Typing counts as user activity for TouchControl.
        TouchControl.get.LastTouchTime = Time.realtimeSinceStartup;
        // Any text matching the closing-tag pattern is discarded entirely; for example "<b>x</b>"
        // becomes empty.
        if (ContainsTextFormatHtmlTags(text))
        {
            text = string.Empty;
        }
        if (!SubscribeToInputStringChangedEvent)
        {
            this.Message = text;
            Cursor.gameObject.SetActive(true);
            _lastActiveChangeTime = Time.realtimeSinceStartup;
            return text;
        }
        if (GenerateNotEnglishSymbolsEnteredEvent)
        {
            // Takes the first run of word characters and reports it when it holds anything besides
            // ASCII letters, digits or underscore; in .NET \w also matches non-Latin letters,
            // which is what sets this flag.
            bool hasNotEnglishSymbols = Regex.IsMatch(Regex.Match(text, @"((\w+)(?=(.*?)))+").Value, @"[^\dA-Za-z_]");
            if (hasNotEnglishSymbols && this.OnNotEnglishSymbolsEnteredEvent != null)
            {
                OnNotEnglishSymbolsEnteredEvent(this);
            }

        }
        string filteredString = text;
        if (Target != null && !string.IsNullOrEmpty(FxTextInputFilter))
        {
            filteredString = Regex.Replace(filteredString, FxTextInputFilter, string.Empty, RegexOptions.IgnoreCase);
        }
        filteredString = FilterFromStringUtf32CharsAndControlChars(filteredString); 

        if (InputOwnerTextControlEvent != null)
        {
            filteredString = InputOwnerTextControlEvent(this, filteredString);
        }
        if (TextFilteredEvent != null && !string.Equals(filteredString, text))
        {
            TextFilteredEvent(this, text, filteredString);
        }
        this.Message = filteredString;
        // Forced repositioning because the text just changed; the caret is shown and the blink
        // timer reset so it stays lit while typing.
        SetPositionToCursor(true);
        Cursor.gameObject.SetActive(true);
        _lastActiveChangeTime = Time.realtimeSinceStartup;
        return filteredString;
    }

    /// <summary>
    /// Asks the manager to send an enter key-up message as if the key had been released.
    /// </summary>
    public void SimulateEnterKeyPressed() {
        Manager.SendEnterKeyUpMessage();
    }

    /// <summary>
    /// Clears the field before relaying, so listeners get the finished text only through result.
    /// </summary>
    void OnInputCompleted(string result)
    {
        this.Message = string.Empty;
        StopCursor();
        if (InputCompletedEvent != null)
        {
            InputCompletedEvent(this, result);
        }
        if (OnInputStopEvent != null)
        {
            OnInputStopEvent(this);
        }
        ControlPromptText();
    }

    /// <summary>
    /// If input not in progress and string message is empty sets prompt text active
    /// </summary>
    public bool ControlPromptText(bool ignoreInputState = false)
    {
        // Returns true when the prompt is shown; with ignoreInputState the prompt appears for
        // empty text even while input is running.
        bool ret = false;
        if (PromptText != null)
        {
            ret = string.IsNullOrEmpty(_message) && (Manager.GetState() == State.dontwork || ignoreInputState) ; 
            PromptText.gameObject.SetActive(ret);
        }
        return ret;
    }

    void HidePromptText()
    {
        if (PromptText != null)
        {
            PromptText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike normal completion, the field text is kept.
    /// </summary>
    void OnInputCompletedByBreakOrWasCanceled(string result)
    {
        if (InputCompletedByBreakOrWasCanceledEvent != null)
        {
            InputCompletedByBreakOrWasCanceledEvent(this, result);
        }
        if (OnInputStopEvent != null)
        {
            OnInputStopEvent(this);
        }
        ControlPromptText();
        StopCursor();
    }

    /// <summary>
    /// The returned Message goes back to the manager: empty unless DontRemoveTextOnEnterKeyPressed
    /// is set. The manager stops, hiding the keyboard, before listeners run.
    /// </summary>
    string OnInputCompletedByEnterKey(string result, bool enterKeyPressedEmulation)
    {
        if (!DontRemoveTextOnEnterKeyPressed)
        {
            this.Message = string.Empty;
        }
        Manager.Stop(true);
        StopCursor();
        if (InputCompletedByEnterKeyEvent != null)
        {
            InputCompletedByEnterKeyEvent(this, result, enterKeyPressedEmulation);
        }
        if (OnInputStopEvent != null)
        {
            OnInputStopEvent(this);
        }
        ControlPromptText();
        return this.Message;
    }

    /// <summary>
    /// Relays an enter press without ending input, passing the current Message.
    /// </summary>
    private void OnEnterKeyPressedUpdateVoidCatched()
    {
        if (EnterKeyPressedEvent != null)
        {
            EnterKeyPressedEvent(this, Message);
        }
    }

    private void StartCursor()
    {
        // Resets the measurement cache so the first placement is fresh.
        _lastCursorPositionControlCharCount = int.MinValue;
        StopCursor();
        if (Target == null)
        {
            return;
        }
        SetupCursor();
        SetPositionToCursor();
        Cursor.gameObject.SetActive(false);
        // Backdating the change time by one interval makes the first blink tick show the hidden
        // caret at once.
        _lastActiveChangeTime = Time.realtimeSinceStartup - CursorActivitySecondsInterval;
        _cursorJob = new Job(ShowCursor(), true);
    }

    public void StopCursor()
    {
        // Skipped while the App singleton is missing or quitting.
        if (!App.isInstantinated || App.get.isQuit)
        {
            return;
        }
        JobHelper.kill_job(_cursorJob);
        Cursor.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits one frame, then each frame places the caret (reusing the cache when the text is
    /// unchanged) and flips its visibility once an interval has passed.
    /// </summary>
    private IEnumerator ShowCursor()
    {
        yield return null;
        while (true)
        {
            SetPositionToCursor();
            yield return null;
            if (Time.realtimeSinceStartup - _lastActiveChangeTime >= CursorActivitySecondsInterval)
            {
                Cursor.gameObject.SetActive(!Cursor.gameObject.activeSelf);
                _lastActiveChangeTime = Time.realtimeSinceStartup;
            }
        }
    }

    void SetPositionToCursor(bool force = false)
    {
        // The layout path is chosen by locale, not by the direction of the typed text.
        if (Config.get.IsRtlLocale)
        {
            SetPositionToCursorRTL(force);
        }
        else
        {
            SetPositionToCursorLTR(force);
        }
    }
    /// <summary>
    /// Measures where the next character would go: "j" is appended to Target.text, the generator is
    /// repopulated, the marker glyph's quad gives the caret spot and the real text is restored at
    /// the end. Without force, an unchanged generator character count reuses the cached position.
    /// </summary>
    void SetPositionToCursorLTR(bool force)
    {
        TextGenerator gen = Target.cachedTextGenerator;
        if (_lastCursorPositionControlCharCount == gen.characters.Count && force == false)
        {
            Cursor.transform.localPosition = _cursorPosition;
            return;
        }
        // A deletion is detected only in wrap mode, when the text became shorter since the last
        // measurement.
        bool deleteCharEvent = this.Target.horizontalOverflow == HorizontalWrapMode.Wrap && (_previousControlledText != null) && (_previousControlledText.Length > this.Target.text.Length);
        _previousControlledText = Target.text;
        // Measures the unmodified text first, so line count and reference vertex describe the real
        // text.
        RememberParametersForWrapModeCursorControlPositioning(gen);
        this.Target.text += "j";
        // When a deletion also removed a line, the measured string is trimmed and cut by three
        // characters (emptied if two or fewer remain) before the marker is appended again.
        if(deleteCharEvent && _previousGeneratorLinesCount > gen.lineCount)
            {
                Target.text = Target.text.Trim();
                if(Target.text.Length >2)
                    {
                        Target.text = Target.text.Remove(Target.text.Length - 3, 3);
                    }
                else
                    {
                        Target.text = Target.text.Remove(0, Target.text.Length);
                    }
                Target.text += "j";
            }
        _previousGeneratorLinesCount = gen.lineCount;
        gen.Populate(Target.text,Target.GetGenerationSettings(Target.rectTransform.rect.size));
        // Stored so later frames reuse this position until the text changes.
        _lastCursorPositionControlCharCount = gen.characterCount - 1;
        IList<UIVertex> verts = gen.verts;
        int forCursorControllerVertIndex = 0;
        // Each glyph has four vertices; a single quad is used directly, otherwise the quad
        // starting eight vertices before the end is taken as the marker.
        if (verts.Count == 4)
        {
            forCursorControllerVertIndex = 0;
        }
        else
        {
            forCursorControllerVertIndex = verts.Count - 8;
        }
        SetupCursor();
        var vert = verts[forCursorControllerVertIndex];
        Vector3 topLeft = vert.position;
        vert = verts[forCursorControllerVertIndex + 1];
        Vector3 topRight = vert.position;
        vert = verts[forCursorControllerVertIndex + 2];
        Vector3 downRight = vert.position;
        Vector3 downLeft = verts[forCursorControllerVertIndex + 3].position;
        Rect symbolRect = new Rect(topLeft.x, topLeft.y, Mathf.Abs(topRight.x - topLeft.x), Mathf.Abs(topRight.y - downRight.y));
        // Caret x is the glyph's right edge for right-aligned text and left edge otherwise, plus
        // half the caret width; y is the glyph's bottom. Both are divided by pixelsPerUnit into
        // local units.
        float posX = ((IsRightAlignment() ? symbolRect.xMax : symbolRect.xMin) + Cursor.rectTransform.sizeDelta.x / 2);
        float posY = downRight.y;
        posX /= Target.pixelsPerUnit;
        posY /= Target.pixelsPerUnit;
        if (Target.horizontalOverflow == HorizontalWrapMode.Wrap)
        {
            _linesCountCursorsY[gen.lineCount] = posY;
            if (gen.lineCount != _linesCount || deleteCharEvent)
            {
                posX = _lastSymRightTopPoint.x + (_lastSymIsSpace ? symbolRect.width : 0);
                posX /= Target.pixelsPerUnit;
                posY = _linesCountCursorsY[_linesCountCursorsY.ContainsKey(_linesCount) ? _linesCount : gen.lineCount];
            }
        }
        // Final shift of half the caret width plus CURSOR_X_OFFSET; a width of 3 gives 1.6.
        float cursorWidth = Cursor.rectTransform.sizeDelta.x / 2 + CURSOR_X_OFFSET;
        posX += cursorWidth;
        _cursorPosition = new Vector3(posX, posY, Cursor.transform.localPosition.z);
        Cursor.transform.localPosition = _cursorPosition;
        // Restores the real text so the marker is never displayed.
        Target.text = _previousControlledText;
    }
    /// <summary>
    /// Right-to-left counterpart: the marker is inserted by AddFakeSymbol, text is set without RTL
    /// reformatting, the glyph read is the first one of the last line, and the caret shifts left
    /// instead of right.
    /// </summary>
    void SetPositionToCursorRTL(bool force)
    {
        TextGenerator gen = Target.cachedTextGenerator;
        if (_lastCursorPositionControlCharCount == gen.characters.Count && force == false)
        {
            Cursor.transform.localPosition = _cursorPosition;
            return;
        }
        // Unlike the left-to-right path, the cache count is taken before the marker is added.
        _lastCursorPositionControlCharCount = gen.characterCount;
        bool deleteCharEvent = this.Target.horizontalOverflow == HorizontalWrapMode.Wrap && (_previousControlledText != null) && (_previousControlledText.Length > this.Target.text.Length);
        _previousControlledText = Target.text;

        RememberParametersForWrapModeCursorControlPositioning(gen, true);
        string fakeSym = "j";
        AddFakeSymbol(gen, fakeSym);
        if (deleteCharEvent && _previousGeneratorLinesCount > gen.lineCount)
        {
            Target.SetTextNoRtlFormat(Target.text.Trim());
            if (Target.text.Length > 2)
            {
                Target.SetTextNoRtlFormat(Target.text.Remove(Target.text.Length - 3, 3));
            }
            else
            {
                Target.SetTextNoRtlFormat(Target.text.Remove(0, Target.text.Length));
            }
            AddFakeSymbol(gen, fakeSym);
        }
        _previousGeneratorLinesCount = gen.lineCount;
        gen.Populate(Target.text, Target.GetGenerationSettings(Target.rectTransform.rect.size));
        IList<UIVertex> verts = gen.verts;
        int forCursorControllerVertIndex = 0;
        // With several lines, the first glyph of the last line is used: its startCharIdx times
        // four vertices per glyph.
        if (gen.lineCount > 1)
        {
            UILineInfo[] lines = gen.GetLinesArray();
            UILineInfo lastLine = lines[gen.lineCount - 1];
            forCursorControllerVertIndex = lastLine.startCharIdx * 4;
        }
        SetupCursor();
        var vert = verts[forCursorControllerVertIndex];
        Vector3 topLeft = vert.position;
        vert = verts[forCursorControllerVertIndex + 1];
        Vector3 topRight = vert.position;
        vert = verts[forCursorControllerVertIndex + 2];
        Vector3 downRight = vert.position;
        Vector3 downLeft = verts[forCursorControllerVertIndex + 3].position;
        Rect symbolRect = new Rect(topLeft.x, topLeft.y, Mathf.Abs(topRight.x - topLeft.x), Mathf.Abs(topRight.y - downRight.y));
        float posX = ((IsRightAlignment() ? symbolRect.xMax : symbolRect.xMin) + Cursor.rectTransform.sizeDelta.x / 2);
        float posY = downRight.y;
        posX /= Target.pixelsPerUnit;
        posY /= Target.pixelsPerUnit;
        if (Target.horizontalOverflow == HorizontalWrapMode.Wrap)
        {
            _linesCountCursorsY[gen.lineCount] = posY;
            if (gen.lineCount != _linesCount || deleteCharEvent)
            {
                posX = _lastSymRightTopPoint.x + (_lastSymIsSpace ? symbolRect.width : 0);
                posX /= Target.pixelsPerUnit;
                posY = _linesCountCursorsY[_linesCountCursorsY.ContainsKey(_linesCount) ? _linesCount : gen.lineCount];
            }
        }
        float cursorWidth = Cursor.rectTransform.sizeDelta.x / 2 + CURSOR_X_OFFSET;
        posX -= cursorWidth;
        _cursorPosition = new Vector3(posX, posY, Cursor.transform.localPosition.z);
        Cursor.transform.localPosition = _cursorPosition;
        Target.SetTextNoRtlFormat(_previousControlledText);
    }

    /// <summary>
    /// Single-line text gets the marker in front. Multi-line text gets it before each character
    /// that directly follows a newline, because the Singleline lookbehind only needs a preceding
    /// newline; lines made by wrapping alone get no marker.
    /// </summary>
    private void AddFakeSymbol(TextGenerator gen, string fakeSym) {
        if (gen.lineCount <= 1)
        {
            Target.SetTextNoRtlFormat(fakeSym + Target.text);
        }
        else
        {
            string fakeText = Regex.Replace(Target.text, @"(?<=(^.*(\n)))(?<a>(.))", fakeSym + "${a}", RegexOptions.Singleline);
            Target.SetTextNoRtlFormat(fakeText);
        }
    }

    /// <summary>
    /// Wrap mode only: repopulates the generator with the real text and records its line count, a
    /// reference vertex and whether it ends in a space. Left to right uses the vertex seven from
    /// the end, the second vertex of the quad starting eight from the end; right to left uses the
    /// first vertex of the last line's first glyph. Fewer than eight vertices give zero.
    /// </summary>
    private void RememberParametersForWrapModeCursorControlPositioning(TextGenerator gen, bool rtl = false)
    {
        if (Target.horizontalOverflow != HorizontalWrapMode.Wrap) {
            return;
        }
        gen.Populate(Target.text, Target.GetGenerationSettings(Target.rectTransform.rect.size));
        _linesCount = gen.lineCount;
        if (!rtl)
        {
            _lastSymRightTopPoint = gen.vertexCount < 8 ? Vector3.zero : gen.verts[gen.vertexCount - 7].position;
            _lastSymIsSpace = !string.IsNullOrEmpty(Target.text) && Target.text.EndsWith(" ");
        }
        else
        {
            int forCursorControllerVertIndex = 0;
            if (gen.lineCount > 1)
            {
                UILineInfo[] lines = gen.GetLinesArray();
                UILineInfo lastLine = lines[gen.lineCount - 1];
                forCursorControllerVertIndex = lastLine.startCharIdx * 4;
            }
            _lastSymRightTopPoint = gen.vertexCount < 8 ? Vector3.zero : gen.verts[forCursorControllerVertIndex].position;
            _lastSymIsSpace = !string.IsNullOrEmpty(Target.text) && Target.text.EndsWith(" ");
        }
    }


    /// <summary>
    /// Re-applied before each measurement so anchors, pivot and size match what the position math
    /// assumes; for example fontSize 30 and lineSpacing 1 give a height of 31.
    /// </summary>
    void SetupCursor()
    {
        Cursor.rectTransform.anchorMin = _cursorPositioningAnchorPreset;
        Cursor.rectTransform.anchorMax = _cursorPositioningAnchorPreset;
        Cursor.rectTransform.pivot = _cursorPivot;
        Cursor.rectTransform.sizeDelta = new Vector2(CURSOR_WIDTH, Target.fontSize + Target.lineSpacing);
    }

    bool IsRightAlignment()
    {
        // Only the three right-hand anchors count as right aligned.
        return Target.alignment == TextAnchor.MiddleRight
            || Target.alignment == TextAnchor.LowerRight
            || Target.alignment == TextAnchor.UpperRight;
    }

    public static float GetScaleValue()
    {
        int screenWidth = UnityEngine.Screen.width;
        int screenHeight = UnityEngine.Screen.height;
        float screenAspect = (float)screenWidth / screenHeight;
        float scaleValue = 1;
        // Screens wider than the reference aspect scale by height, others by width, so the
        // limiting dimension sets the scale.
        if (screenAspect > GlobalConstants.REFERENCE_RATIO)
        {
            scaleValue = screenHeight / GlobalConstants.REFERENCE_HEIGHT;
        }
        else
        {
            scaleValue = screenWidth / GlobalConstants.REFERENCE_WIDTH;
        }
        return scaleValue;
    }

    private void OnScreenDimensionChangeHandler()
    {
        // Screen size changes reposition the caret only while its blink job runs.
        if (JobHelper.is_running(_cursorJob))
        {
            SetPositionToCursor(true);
        }
    }

    public static bool ContainsTextFormatHtmlTags(string in_string)
    {
        bool is_match = Regex.IsMatch(in_string, @"[>].*?[<][/]");
        return is_match;
    }

    /// <summary>
    /// Walks text elements, not chars: any element longer than one UTF-16 unit, such as a surrogate
    /// pair or a letter with a combining mark, is dropped whole, as are control characters.
    /// Example: "a\tb" becomes "ab". Null or empty input is returned as is.
    /// </summary>
    public static string FilterFromStringUtf32CharsAndControlChars(string in_string)
    {
        if(string.IsNullOrEmpty(in_string))
            return in_string;
        StringBuilder stringBuilder = new StringBuilder(in_string.Length);
        TextElementEnumerator enumerator = StringInfo.GetTextElementEnumerator(in_string);
        while (enumerator.MoveNext())
        {
            string str = enumerator.GetTextElement();
            if (str.Length > 1)
            {
                continue;
            }
            else
            {
                if(CharIsControl(str[0]))
                    continue;
                else
                    stringBuilder.Append(str);
            }
        }
        return stringBuilder.ToString();
    }

    static bool CharIsControl(char in_char) {
        int charInt = (int)in_char;
        // Only the range below 0x20 and 0x7F count; other control characters pass.
        return (charInt < 0x0020 || charInt == 0x007F);
    }

    /// <summary>
    /// Pivots change while offsets are saved and restored, so each rect stays in place and only its
    /// pivot point moves. Target's alignment is captured before PromptText reads _textAlignment, so
    /// this order must hold; outside RTL, PromptText takes Target's original alignment.
    /// </summary>
    public void SetupForRtl() {
        bool rtl = Config.get.IsRtlLocale;
        foreach(RectTransform rt in ChangePivotX0ForRtlObjects) {
            Vector2 offsetMin = rt.offsetMin;
            Vector2 offsetMax = rt.offsetMax;
            rt.pivot =  new Vector2(rtl ? 0.0f : 1.0f, rt.pivot.y);
            rt.offsetMin = offsetMin;
            rt.offsetMax = offsetMax;
        }
        foreach(RectTransform rt in ChangePivotX1ForRtlObjects) {
            Vector2 offsetMin = rt.offsetMin;
            Vector2 offsetMax = rt.offsetMax;
            rt.pivot =  new Vector2(rtl ? 1.0f : 0.0f, rt.pivot.y);
            rt.offsetMin = offsetMin;
            rt.offsetMax = offsetMax;
        }
        ControlTextAlignmentForRtl(rtl);
        if (PromptText != null) {
            PromptText.alignment = rtl ? TextAlignmentForRtl : _textAlignment.Value;
        }
    }

    void ControlTextAlignmentForRtl(bool rtl) {
        // The first call stores Target's alignment as the left-to-right value; later calls never
        // overwrite it.
        if (!_textAlignment.HasValue) {
            _textAlignment = Target.alignment;
        }
        Target.alignment = rtl ? TextAlignmentForRtl : _textAlignment.Value;
    }
}
/// <summary>
/// Marks an FxTextInput field with a localization key whose text is the regex filter for that
/// field.
/// </summary>
public class InputFieldFilter : Attribute
{
    private string _confgKey;

    public InputFieldFilter(string filterConfgKey)
    {
        _confgKey = filterConfgKey;
    }

    /// <summary>
    /// Reflects over certainType's fields and, for each one carrying this attribute with a
    /// non-empty key and localized value, sets that filter on the FxTextInput read from the field
    /// on form.
    /// </summary>
    public static void InitializeFilter(Type certainType, UIForm form)
    {
        var fields = certainType.GetFieldsWsa();
        foreach(var field in fields)
            {
                var atributes = field.GetCustomAttributes(typeof(InputFieldFilter), false) as InputFieldFilter[];
                if(atributes == null || atributes.Length == 0)
                    continue;
                InputFieldFilter fieldFilterAttribute = atributes[0];
                string l10nKey = fieldFilterAttribute._confgKey;
                if(string.IsNullOrEmpty(l10nKey))
                    continue;
                string filter = L10N.GetLocalizedL10NInfo(l10nKey, false);
                if(string.IsNullOrEmpty(filter))
                    continue;
                FxTextInput inputField = field.GetValue(form) as FxTextInput;
                if (inputField == null)
                    return;
                inputField.FxTextInputFilter = filter;
            }
    }
}
