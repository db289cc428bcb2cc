/*
 * Extends Unity's UI Text so that each assignment keeps the raw string in UnformattedText and
 * shows a formatted copy in the base text. Formatting replaces "#@stamp##" countdown markers with
 * a time relative to the server clock, replaces "digits[t]" with a duration, and turns "#x...##"
 * colour tags into <color=#RRGGBBAA> tags. In an RTL locale the text is instead split into tagged
 * blocks, wrapped by measuring it with a GUIStyle, converted and rebuilt line by line. While
 * enabled, a text that holds countdown markers is registered with SpriteTimerManager, and
 * LateUpdate raises TimeBecameInThePast after a pass that found an expired stamp. An assigned
 * FxFontStyle sets font, colour and material, and OnPopulateMesh adds copies of the glyph vertices
 * for shadow and outline.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;


using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 618

/// <summary>
/// Когда в строке есть спец символ, то обработка строки происходит так: идет поиск всех совпадения по регулярному выражению
///     Если сибвол спец символом, то FormatSpecials не делает проверки, а сразу обрабатывает его как время до события
/// </summary>
[ExecuteInEditMode]
public class FxText : Text
{
    /// <summary>
    /// Put in front of a colour tag letter when shadows or outline are enabled, and the prefixed
    /// key is used if the mapping has it. For example, a "#r...##" tag first looks up "lr".
    /// </summary>
    private const string ShadowOutlineColorTegPref = "l";

    /// <summary>
    /// Событие, срабатывает когда к текущему времени прибавилась ровно одна секунда, когда элемент связан с таймером.
    /// Каждый элемент,к которому подключен выполняющийся таймер, этот метод будет вызван ровно 1 раз.
    /// </summary>
    public static Action<FxText> TimeBecameInThePast;

    #region PRIVATE FIELDS

    /// <summary>
    /// Содержит спец символы, которые мы используем в redirector'е.
    /// Если добавится префикс, то его также необходимо вписать сюда.
    /// </summary>
    private static string SpecialSymbolsRegexString = @"([@])";
    
    /// <summary>
    /// Содержит ли строка для отображения спец символы которые мы добавляем 
    /// </summary>
    private bool _containsSpecials = false;

    /// <summary>
    /// Используется для кеширования стиля шрифта, необходимо для возможности сохранения прямо здесь.
    /// </summary>
    [HideInInspector]
    [SerializeField] 
    private FxFontStyle _fxFontStyle = null;
    
    /// <summary>
    /// Старый цвет текста, для того чтобы его можно было восстановить.
    /// </summary>
    private Color? _normalColor = null;

    /// <summary>
    /// Применится или нет grayscale
    /// </summary>
    private bool _grayScale = false;

    #endregion PRIVATE FIELDS

    #region PUBLIC FIELDS

    /// <summary>
    /// Тень включена в игре?
    /// </summary>
    [HideInInspector]
    public bool EnableShadows = true;
    
    /// <summary>
    /// Включен контур в игре?
    /// </summary>
    [HideInInspector]
    public bool EnableOutline = true;

    /// <summary>
    /// Разрешить пользоваться тегами для раскрашивания цвете?
    /// </summary>
    [HideInInspector]
    public bool CanColorByTags = true;

    /// <summary>
    /// Не отключать самостоятельно RaycastTarget, если RaycastTarget выключен а мы поставим его в true он и останется true.
    /// </summary>
    public bool DontSwitchOffRaycastTarget = false;

    /// <summary>
    /// Этот формат времени использует SpecialSymbols и tags redirector.
    /// </summary>
    [HideInInspector]
    public TimeFormatType TimeFormat = TimeFormatType.DHMSFirstTwoValuesNoZeros;

    /// <summary>
    /// Формат строки отображения таймера.
    /// </summary>
    private string _timeInPastFormatString = string.Empty;
    /// <summary>
    /// Both are used as string.Format patterns with the duration as {0}. An empty value means "not
    /// set yet", and FormatTime then calls SetupTimeStrings.
    /// </summary>
    private string _timeInFutureFormatString = string.Empty;
    /// <summary>
    /// FormatTime sets this when a stamp is at or before server time. CheckGenerateTimeInPastEvent
    /// clears it in LateUpdate, so the event fires after formatting ends and not while the text is
    /// being built.
    /// </summary>
    private bool _generateTimeBecameInThePastEvent = false;

    /// <summary>
    /// Оригинальная строка без любых форматирований.
    /// </summary>
    public string UnformattedText { get; private set; }

    //--- rtl args ---

    /// <summary>
    /// Отменить форматирование rtl/hgjj
    /// </summary>
    public bool NeverRtl = false;

    /// <summary>
    /// RtlDontSwitchOffUnityWrapping - не отключать нативный wordWarp unity, если выставить true.
    /// </summary>
    public bool RtlDontSwitchOffUnityWrapping = false; 

    /// <summary>
    /// Выключить совсем перенос WordWarp
    /// </summary>
    public bool RtlDisableWrapping = false;

    /// <summary>
    /// Ширина Rect, в который помещается строка.
    /// </summary>
    public float MaxAvailableForRtlRectTransformWidth = 0;
    /// <summary>
    /// When positive, this width is used for RTL wrapping in GetRTLText instead of the measured
    /// rect width.
    /// </summary>
    public float FixedRtlRectTransformWidth = 0;

    /// <summary>
    /// Holds the wrap mode found on the first CheckSwitchOffUnityWrapForRtl call, before RTL forces
    /// Overflow. It stays null until then, and GetRTLText reads .Value, so that check must run
    /// before any RTL formatting.
    /// </summary>
    private bool? _rtlWrapping = null;
    /// <summary>
    /// Set when the rect had no width yet at formatting time. ControlUpdateRtlText checks it every
    /// LateUpdate.
    /// </summary>
    private bool _needToUpdateRtlText = false;
    /// <summary>
    /// Last width seen while waiting. The deferred RTL update runs only once the width stops
    /// growing from one frame to the next.
    /// </summary>
    private float _previousWidthForRtl = float.MinValue;

    /// <summary>
    /// Scratch value so that SetAlphaToColor can change only the alpha channel.
    /// </summary>
    private Color _tempColor; // для временных расчетов --> для работы с цветом
    /// <summary>
    /// Alpha last set by SetAlphaToColor. OnEnable sets it again through RefreshColorAlpha.
    /// </summary>
    private float _lastAlphaColor = 1;

    /// <summary>
    /// Cached style used by RtlWordWrap to measure where lines break. The FxFontStyle setter
    /// rebuilds it when the style changes.
    /// </summary>
    private GUIStyle _guiStyle;

    #endregion PUBLIC FIELDS

    //------ rtl static ------

    public static bool SHADOWS_SWITCHED_ON = true;
    /// <summary>
    /// Global switches. OnPopulateMesh draws an effect only when the global switch, the instance
    /// flag and the style flag are all true.
    /// </summary>
    public static bool OUTLINE_SWITCHED_ON = true;

    /// <summary>
    /// Line break marker during RTL processing. SplitStringToRtlBlocks turns "\n" into it,
    /// RtlWordWrap inserts it at measured wrap points and later splits on it to rebuild the lines.
    /// </summary>
    private static string _rtlSnSym = "|$|";

    //------ rtl static end ------

    #region PROPERTIES

    public bool ContainsSpecials
    {
        // Written only by the formatting code (FormatSpecials, FormatValue, GetRTLText) and read
        // to decide whether to register with SpriteTimerManager.
        get { return _containsSpecials; }
        private set { _containsSpecials = value; }
    }

    public override string text
    {
        get { return base.text; }
        set
        {
            // The value is compared with the stored raw string, not with the formatted base text,
            // so assigning the same source again does not reformat it. UpdateText relies on this
            // by clearing UnformattedText first.
            if (UnformattedText == value) return;

            // When all three are empty there is nothing to format. The flag is still cleared,
            // which makes ControlRegistrationToSpriteTimeManager unregister the text.
            if (string.IsNullOrEmpty(UnformattedText) &&
                string.IsNullOrEmpty(value) &&
                string.IsNullOrEmpty(base.text))
            {
                ContainsSpecials = false;
                ControlRegistrationToSpriteTimeManager();
                return;
            }
            
            SetText(value);
        }
    }

    private void SetText(string value)
    {
        try
        {
            // Formatting runs first and updates ContainsSpecials. Registration is checked
            // afterwards so it sees the new flag. UnformattedText is stored only if formatting did
            // not throw, so a failed value can be assigned again and retried.
            base.text = PrepareTextForSetup(value);
            UnformattedText = value;
            ControlRegistrationToSpriteTimeManager();
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so the displayed text stays as it was
            // before.
            zalleZo.Error(this, ex.ToString());
        }
    }

    /// <summary>
    /// используется для сохранения стиля текста на объекте к которому применен компонент
    /// </summary>
    public FxFontStyle FxFontStyle
    {
        get { return  _fxFontStyle; }
        set
        {
            // "changed" is computed before the field is overwritten. ControlFontStyle applies the
            // style only when it changed and is not null.
            bool changed = _fxFontStyle != value;
            
            _fxFontStyle = value;
            ControlFontStyle(changed);

            // Runs after ControlFontStyle so the rebuilt GUIStyle takes the font and size the new
            // style has just set.
            GetStyleAsGuiStyle(changed);
        }
    }

    /// <summary>
    /// Данный метод только изменяет стиль текст, но не стиль шрифта 
    /// </summary>
    public bool GrayScale
    {
        get
        {
            return _grayScale;
        }
        set
        {
            _grayScale = value;
            // Takes effect at once. No reset is passed, so the colour captured earlier is kept as
            // the colour to restore.
            ControlGrayScale();
        }
    }

    #endregion PROPERTIES

    protected override void Awake()
    {
        base.Awake();
        // Raycast is turned off unless DontSwitchOffRaycastTarget is set, and rich text is enabled
        // so the generated <color> tags render. ControlFxFontStyle may later override
        // supportRichText from the style.
        SwitchOffRaycastTarget();
        supportRichText = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // OnDisable unregisters, so this registers again if the current text has countdown
        // markers. It then applies gray scale again and restores the last alpha.
        ControlRegistrationToSpriteTimeManager();
        ControlGrayScale();
        RefreshColorAlpha();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UnregisterFromSpriteTimeManagerTick();
    }

    private void LateUpdate()
    {
        // Polls for a deferred RTL update first, then raises any pending expired-time event.
        CheckRectTransformWidthForTextUpdate();
        CheckGenerateTimeInPastEvent();
    }

    private void EditorModeForceRefresh()
    {
    }

    public void SetColor(Color value)
    {
        // The new colour becomes the colour to restore. If gray scale is on, the gray colour is
        // still what is shown. Setting color directly does not update that stored colour.
        color = value;
        ControlGrayScale(true);
    }

    #region METHODS

    private void ControlFxFontStyle()
    {
        if (_fxFontStyle == null)
        {
            zalleZo.Warn("FontStyle == null", transform.Path());
            return;
        }

        // Copies every style value onto the Text. Gray scale is applied with reset after the
        // colour assignment, so the style colour becomes the colour that gray scale restores.
        color = _fxFontStyle.Color;
        material = _fxFontStyle.Material;
        font = _fxFontStyle.Font;
        fontStyle = _fxFontStyle.FontStyle;
        fontSize = _fxFontStyle.FontSize;
        supportRichText = _fxFontStyle.RichText;
        lineSpacing = _fxFontStyle.LineSpacing;
        ControlGrayScale(true);
        // Geometry and material are rebuilt right away, so the change shows without waiting for
        // another dirty flag.
        UpdateGeometry();
        UpdateMaterial();
    }

    //---spec symbols----------------------

    public string FormatSpecials(string text)
    {
        // Without any '#' there can be no marker, so the regex is skipped and the flag is cleared.
        if (text.IndexOf("#") == -1)
        {
            // если сроки нет таких специальных символов, то мы выходим и больше не чего не делаем
            ContainsSpecials = false;
            return text;
        }

        // для выбора в выделенной строке и группировки по groups
        string pattern = @"[#](?<special_symbol>(" + SpecialSymbolsRegexString + @"))(?<text>(.+?))[#]{2}";
        
        // Matches '#', one special symbol, the shortest text, then "##". For example, "Left
        // #@1000## ok" gives key "@" and text "1000".
        MatchCollection matches = Regex.Matches(text, pattern);
        if (matches.Count > 0)
        {
            ContainsSpecials = true;

            // Works from the last match back, so replacing a match with text of another length
            // does not move the indexes of earlier matches still to be handled.
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                Match m = matches[i];
                string key = m.Groups["special_symbol"].Value;

                if (key != null)
                {
                    switch (key)
                    {
                        case "@": // time up to event
                            // FormatTime removes the whole marker and inserts the formatted time
                            // at the same index.
                            text = FormatTime(text, m.Groups["text"].Value, m.Index, m.Length);
                            break;
                    }
                }
            }
        }
        else
        {
            // Only a real marker sets the flag. A string with '#' but no match, such as a colour
            // tag, clears it.
            ContainsSpecials = false;
        }

        return text;
    }

    public string FormatTimeParameter(string text)
    {
        if (text.IndexOf("[t]") == -1)
            return text;

        // находим цифру из времени
        string pattern = @"(?<digits>(\d*))(\[t\])";
        MatchCollection matches = Regex.Matches(text, pattern);
        if (matches.Count > 0)
        {
            // Goes backwards for the same reason as FormatSpecials: each replacement changes the
            // string length.
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                Match m = matches[i];
                text = text.Remove(m.Index, m.Length);

                int seconds;
                
                if (int.TryParse(m.Groups["digits"].Value, out seconds))
                {
                    text = text.Insert(m.Index, FormUtility.FormatSecondsTwoMaxNoZeros(seconds, false, true));
                }
            }
        }

        return text;
    }

    private string FormatTime(string text, string time, int startIndex, int length)
    {
        // The marker is removed before parsing, so a non-numeric or zero stamp simply disappears
        // from the text.
        text = text.Remove(startIndex, length);
        int serverStampInSeconds = 0;
        if (!int.TryParse(time, out serverStampInSeconds))
            return text;

        if (serverStampInSeconds == 0)
            return text;

        int currentTimeInSeconds = MonoSingleton<SyncQueue>.@get.serverTimeSec;

        // A non-negative result means the stamp is now or in the past. With now = 1000: stamp 1060
        // gives -60 and uses the future format; stamp 940 gives 60, uses the past format and sets
        // the event flag. Both show 60 seconds.
        int timeLeft = currentTimeInSeconds - serverStampInSeconds;

        // Both strings are filled again when either is empty, so a custom value passed with an
        // empty partner is replaced as well, unless it is "{0}".
        if (string.IsNullOrEmpty(_timeInPastFormatString) || string.IsNullOrEmpty(_timeInFutureFormatString))
        {
            SetupTimeStrings();
        }

        if (timeLeft >= 0) // закончилось
        {
            time = _timeInPastFormatString;
            _generateTimeBecameInThePastEvent = true;
        }
        else
        {
            time = _timeInFutureFormatString;
        }

        time = string.Format(time, GetFormattedTimeString(timeLeft));

        text = text.Insert(startIndex, time);
        return text;
    }

    private string GetFormattedTimeString(int time)
    {
        // Each format maps to a FormUtility call on the absolute value, so past and future
        // durations are written the same way. WDHMS and any value not listed use
        // FormatSecondsForShield.
        switch (TimeFormat)
        {
            case TimeFormatType.DHMSFirstTwoValuesNoZeros:
                return FormUtility.FormatSecondsTwoMaxNoZeros(Math.Abs(time));
            case TimeFormatType.DHMSFirstTwoValuesNoZerosIncludeSeconds:
                return FormUtility.FormatSecondsTwoMaxNoZeros(Math.Abs(time), false, true);
            case TimeFormatType.DHMSFirstTwoValuesNoZerosFullName:
                return FormUtility.FormatSecondsTwoMaxNoZeros(Math.Abs(time), true);
            case TimeFormatType.DHMSFirstTwoValuesNoZerosFullNameIncludeSeconds:
                return FormUtility.FormatSecondsTwoMaxNoZeros(Math.Abs(time), true, true);
            case TimeFormatType.DHMSNoZeros:
                return FormUtility.FormatSecondsWithoutZeros(Math.Abs(time));
            case TimeFormatType.DHMSNoZerosReturnThree:
                return FormUtility.FormatSecondsWithoutZeros(Math.Abs(time), true);
            case TimeFormatType.DHMSNoZerosFullName:
                return FormUtility.FormatSecondsWithoutZeros(Math.Abs(time), false, false);
            case TimeFormatType.DHMSNoZerosReturnThreeFullName:
                return FormUtility.FormatSecondsWithoutZeros(Math.Abs(time), true, false);
            case TimeFormatType.DHMS:
                return FormUtility.FormatSeconds(Math.Abs(time));
            case TimeFormatType.DHMSReturnThree:
                return FormUtility.FormatSeconds(Math.Abs(time), true);
            case TimeFormatType.DHMSFullName:
                return FormUtility.FormatSeconds(Math.Abs(time), false, false);
            case TimeFormatType.DHMSReturnThreeFullName:
                return FormUtility.FormatSeconds(Math.Abs(time), true, false);
            case TimeFormatType.WDHMS:
            default:
                return FormUtility.FormatSecondsForShield(Math.Abs(time));
        }
    }

    public void ResetTimeFormatStrings()
    {
        // After this, the next countdown format loads both global format strings again.
        _timeInPastFormatString = string.Empty;
        _timeInFutureFormatString = string.Empty;
    }

    public void SetEmptyTimeFormatStrings()
    {
        // With "{0}" a countdown shows only the duration with no text around it. Texts already
        // formatted change only when they are formatted again, for example through UpdateText.
        _timeInPastFormatString = "{0}";
        _timeInFutureFormatString = "{0}";
    }

    public void SetupTimeStrings()
    {
        // "{0}" is the marker left by SetEmptyTimeFormatStrings and is kept as it is. Any other
        // value is replaced by the global format. A countdown calls this only while a format is
        // unset, so one given to SetTimeStrings stays.
        if (_timeInPastFormatString != "{0}")
        {
            _timeInPastFormatString = GlobalConstants.DialogStrings.TimeInPastFormat;
        }

        if (_timeInFutureFormatString != "{0}")
        {
            _timeInFutureFormatString = GlobalConstants.DialogStrings.TimeInFutureFormat;
        }
    }
        
    //----colorsMatching-------------------

    private string ConvertToHtmlTagColorString(string text)
    {
        // Colour tags are left untouched when CanColorByTags is off or the text has no '#'.
        if (!CanColorByTags || text.IndexOf("#") == -1)
            return text;
        
        text = ReplaceOurColorTagsByStandartHtmlColorTags(text);

        return text;
    }

    private string ReplaceOurColorTagsByStandartHtmlColorTags(string text)
    {
        try
        {
            var value = ""; // color

            // '#', one word character that is not a digit, the shortest text, then "##".
            // Singleline lets the text span newlines. For example, "#gHi##" becomes
            // "<color=#...>Hi</color>".
            string pattern = @"[#](?<color_symbol>([^\W\d]))(?<text>(.*?))[#]{2}";
            MatchCollection matches = Regex.Matches(text, pattern, RegexOptions.Singleline);
            if (matches.Count > 0)
            {
                // Backwards again, so indexes of earlier matches stay valid after each
                // replacement.
                for (int i = matches.Count - 1; i >= 0; i--)
                {
                    Match m = matches[i];
                    value = m.Groups["color_symbol"].Value;

                    if (EnableShadows || EnableOutline)
                    {
                        var valueTest = ShadowOutlineColorTegPref + value;
                        if (GlobalConstants.FxTextTagsColorMapping.ContainsKey(valueTest))
                        {
                            value = valueTest;
                        }
                    }

                    // An unknown letter still removes the tag but colours its text white.
                    var color = GlobalConstants.FxTextTagsColorMapping.GetValueOrDefault(value, Color.white);
                    text = text.Remove(m.Index, m.Length);

                    text = text.Insert(m.Index, ConvertColorToHtmlHexCode(color) + m.Groups["text"].Value + "</color>");
                }
            }

        }
        catch (Exception e)
        {
            // Only the message is logged. The result keeps the replacements done before the
            // failure, because text is reassigned inside the loop.
            zalleZo.Error("FxText -> ReplaceOurColorTagsByStandartHtmlColorTags", e.Message);
        }

        return text;
    }

    private static string ConvertColorToHtmlHexCode(Color _color)
    {
        // Writes each channel as two hex digits, RGBA order. The value is truncated by the cast:
        // 0.5 gives 127, written "7F".
        return string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>", (int)(255 * _color.r), (int)(255 * _color.g), (int)(255 * _color.b), (int)(255 * _color.a));
    }
    
    //----ControlSpriteTimeManager--------------
    /// <summary>
    /// Можно вносить изменения при необходимости
    /// </summary>
    private void ControlRegistrationToSpriteTimeManager()
    {
        // Registers only while active and enabled, and OnEnable handles the later case. A text
        // without markers is always unregistered.
        if (ContainsSpecials)
        {
            if (isActiveAndEnabled)
            {
                RegisterToSpriteTimeManager();
            }
        }
        else
        {
            UnregisterFromSpriteTimeManagerTick();
        }
    }
    public void RegisterToSpriteTimeManager()
    {
        SpriteTimerManager.@get.RegisterSprite(this);
    }
    public void UnregisterFromSpriteTimeManagerTick()
    {
        SpriteTimerManager.@get.UnregisterSprite(this);
    }

    //------ rtl/hgjj ------

    private string GetRTLText(string value)
    {
        // The first pass expands countdowns and "[t]" but keeps colour tags as "#x...##", so
        // SplitStringToRtlBlocks can treat them as blocks. After wrapping, a second pass converts
        // only the colours.
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        value = FormatValue(value, true, true, false);

        try
        {
            if (!RtlDisableWrapping)
            {
                // _rtlWrapping.Value holds the wrap mode from before RTL forced Overflow, so a
                // text meant to wrap is still wrapped here.
                if (horizontalOverflow == HorizontalWrapMode.Wrap || _rtlWrapping.Value)
                {
                    float rtWidth = GetRectTransformWidth();
                    if (FixedRtlRectTransformWidth > 0)
                    {
                        rtWidth = FixedRtlRectTransformWidth;
                    }


                    // якобы они определяются только после того как сцена проинициализировалась
                    if (rtWidth <= 0)
                    {
                        SetNeedToUpdateRtlText();
                    }
                    else
                    {
                        // The width is known, so a text hidden by ControlStartTextVisibility is
                        // shown again.
                        SetAlphaToColor(1f);
                    }

                    Rect r = new Rect(0, 0, rtWidth, 640);

                    // If the rect is narrower than the allowed maximum (for example 200 against
                    // 300), no measured breaks are added. Otherwise the text is measured with the
                    // cached GUIStyle.
                    if (MaxAvailableForRtlRectTransformWidth > 0  && rtWidth < MaxAvailableForRtlRectTransformWidth)
                    {
                        value = ConvertToRtl(value);
                    }
                    else
                    {
                        value = ConvertToRtl(value, r, GetStyleAsGuiStyle());
                    }
                }
                else
                {
                    value = ConvertToRtl(value);
                    SetAlphaToColor(1f);
                }
            }
            else
            {
                value = ConvertToRtl(value);
                SetAlphaToColor(1f);
            }
        }
        catch (Exception e)
        {
            zalleZo.Error(this, e.ToString());
        }

        // FormatValue with formatSpecials false clears ContainsSpecials, so the value from the
        // first pass is saved and put back.
        bool containsSpecials = ContainsSpecials;
        value = FormatValue(value, false, false);
        ContainsSpecials = containsSpecials;

        value = ReplaceSpecSymbolsRightToLeftInEnglishWordsForRtl(value);

        return value;
    }

    /// <summary>
    /// Moves ':' or '!' in front of a Latin word: "Hi:" becomes ":Hi". If the first two brackets
    /// are both '(', the second becomes ')': "a(b(c" gives "a(b)c". Scanning from the end, if the
    /// last two are both ')', the earlier one becomes '(': "x)y)z" gives "x(y)z".
    /// </summary>
    private static string ReplaceSpecSymbolsRightToLeftInEnglishWordsForRtl(string value)
    {
        if (value.IndexOfAny(new[] { '!', ':' }) != -1)
        {
            value = Regex.Replace(value, "([A-Za-z]+)([:!])", "$2$1", RegexOptions.Singleline);
        }

        if (value.IndexOfAny(new[] { '(', ')' }) != -1)
        {
            value = Regex.Replace(value, @"(^[^\(\)]*[\(][^\(\)]*)([\(])", "${1})", RegexOptions.Singleline);
            value = Regex.Replace(value, @"([\)])([^\(\)]*[\)][^\(\)]*$)", "(${2}", RegexOptions.Singleline | RegexOptions.RightToLeft);
        }

        return value;
    }

    private void CheckSwitchOffUnityWrapForRtl()
    {
        // The original mode is captured only once, so later calls never record the forced Overflow
        // as the original.
        if (_rtlWrapping == null)
        {
            _rtlWrapping = horizontalOverflow == HorizontalWrapMode.Wrap;
        }

        if (MonoSingleton<Config>.isInstantinated && MonoSingleton<Config>.@get.IsRtlLocale && !RtlDontSwitchOffUnityWrapping)
        {
            // In an RTL locale, Unity's own wrapping is turned off because line breaks are
            // inserted by RtlWordWrap. Otherwise the captured mode is restored.
            horizontalOverflow = HorizontalWrapMode.Overflow;
        }
        else
        {
            horizontalOverflow = _rtlWrapping.Value ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow;
        }
    }

    private float GetRectTransformWidth()
    {
        // Takes the larger of sizeDelta and rect width. With stretched anchors sizeDelta can be
        // zero or negative while rect.width has the real size.
        return Mathf.Max(rectTransform.sizeDelta.x, rectTransform.rect.width);
    }

    private float GetRectTransformHeight()
    {
        return Mathf.Max(rectTransform.sizeDelta.y, rectTransform.rect.height);
    }

    /// <summary>
    /// Waits for a nonzero width that stops growing. For widths 0, 150, 300, 300 over four frames:
    /// the first frame returns, the next two only record the width, and the fourth runs the update.
    /// </summary>
    private void ControlUpdateRtlText()
    {
        if (!_needToUpdateRtlText)
        {
            return;
        }

        float curWidth = GetRectTransformWidth();

        if (curWidth == 0)
        {
            return;
        }

        if (_previousWidthForRtl < curWidth)
        {
            _previousWidthForRtl = curWidth;
            return;
        }

        _previousWidthForRtl = float.MinValue;
        _needToUpdateRtlText = false;

        SetAlphaToColor(1);

        // Sets a minimum width on a LayoutElement, capped by MaxAvailableForRtlRectTransformWidth
        // when that is set. The text is formatted again only when the width is above that maximum,
        // which is always the case when the maximum is 0.
        float rrwForMin = MaxAvailableForRtlRectTransformWidth > 0
            ? Mathf.Min(curWidth, MaxAvailableForRtlRectTransformWidth)
            : curWidth;
        SetupMinimumRectTransformWidth(rrwForMin);

        if (curWidth > MaxAvailableForRtlRectTransformWidth)
        {
            UpdateText(); 
        }
    }

    private void SetupMinimumRectTransformWidth(float width)
    {
        LayoutElement le = FormUtility.AddComponent<LayoutElement>(gameObject);

        // minWidth only grows here and is never lowered.
        if (width > le.minWidth)
        {
            le.minWidth = width;
        }
    } 

    private void SetNeedToUpdateRtlText()
    {
        _needToUpdateRtlText = true;
        // Resets the recorded width so the next poll only records the new value.
        _previousWidthForRtl = int.MinValue;
    }

    /// <summary>
    /// Splits a string into blocks of plain text and text inside tags. A string with no '#' becomes
    /// a single block. For "ab#Rcd##ef" the result is "ab", then "cd" with left tag "#R" and right
    /// tag "##", then "ef".
    /// </summary>
    private static List<RtlBlock> SplitStringToRtlBlocks(string value)
    {
        var res = new List<RtlBlock>();

        try
        {
            // если значение нулл или нет решетки
            if (string.IsNullOrEmpty(value) || value.LastIndexOf('#') == -1)
            {
                GetRtlBlockWithoutChanges(value, res);
                return res;
            }

            // Newlines become the marker so they survive as line breaks. Runs of two or more
            // whitespace characters become one space.
            value = Regex.Replace(value, @"\n", _rtlSnSym);
            value = Regex.Replace(value, @"\s{2,}", " ");

            if (value.IndexOf('+') != -1)
            {
                // When '+' appears, a digit run is moved after the tag that follows it: "5 #A+3##"
                // becomes "#A+3##5 ".
                value = Regex.Replace(value, @"(\d[\d\s]*)(#[A-ZА-Я][\+]?[\d\s]*\d[#]{2})", "$2$1");
            }

            // Matches an opening "#X" that has text and "##" after it, a "#X" (optionally "# X")
            // not preceded by '#', or "##". X is an uppercase Latin or Cyrillic letter.
            MatchCollection matches = Regex.Matches(value, @"(([#][A-ZА-Я])(?=([^#]+[#]{2})))|((?<!([#]))([#]\s?([A-ZА-Я])))|([#]{2})");

            //если спецсимволы не найдены
            if (matches.Count == 0)
            {
                GetRtlBlockWithoutChanges(value, res);
                return res;
            }


            // From the last match back: the text after each match becomes a block with that match,
            // without whitespace, as its left tag. The string is then cut at the match, so the
            // block for each earlier match ends where this one begins.
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                Match m = matches[i];

                string val = value.Substring(m.Index + m.Length,
                    value.Length - (m.Index + m.Length));

                string specSymbols = Regex.Replace(value.Substring(m.Index, m.Length), @"\s", string.Empty);

                if (specSymbols == "##")
                {
                    // A closing tag followed only by whitespace gets an empty value, so the block
                    // can be dropped once its "##" has moved to the previous block.
                    val = Regex.Replace(val, @"^\s+$", string.Empty);
                }

                var rb = new RtlBlock()
                {
                    Value = val,
                    SpecSymolsLeftValue = specSymbols
                };

                res.Insert(0, rb);

                value = value.Remove(m.Index, value.Length - m.Index);
            }

            // Any text before the first tag becomes a plain block at the front.
            if (!string.IsNullOrEmpty(value))
            {
                var rb = new RtlBlock()
                {
                    Value = value
                };

                res.Insert(0, rb);
            }

            // Start indexes count only the Value lengths, matching the tag-free string RtlWordWrap
            // measures. For "ab", "cd", "ef" they are 0, 2, 4.
            CalcStartIndexes(res);

            for (int i = res.Count - 1; i >= 1; i--)
            {
                // A closing "##" is moved to the right side of the tagged block before it. A block
                // left with no tags and no text is then removed.
                if (res[i].SpecSymolsLeftValue == "##" && !string.IsNullOrEmpty(res[i - 1].SpecSymolsLeftValue))
                {
                    res[i].SpecSymolsLeftValue = string.Empty;
                    res[i - 1].SpecSymolsRightValue = "##";
                }

                if (string.IsNullOrEmpty(res[i].SpecSymolsLeftValue) &&
                    string.IsNullOrEmpty(res[i].SpecSymolsRightValue) &&
                    string.IsNullOrEmpty(res[i].Value))
                {
                    res.RemoveAt(i);
                }
            }
        }
        catch (Exception ex)
        {
            // On error the blocks built so far are returned.
            zalleZo.Error("FxText", "SplitStringToRtlBlocks -> Error: " + ex.ToString());
        }

        return res;
    }

    private static RtlBlock GetRtlBlockWithoutChanges(string value, List<RtlBlock> res)
    {
        var rb = new RtlBlock()
        {
            Value = value
        };

        res.Add(rb);

        CalcStartIndexes(res);

        return rb;
    }

    private static void CalcStartIndexes(List<RtlBlock> res)
    {
        int curIndex = 0;

        foreach (var rtlBlock in res)
        {
            // Each block starts where the one before it ended, so the values laid end to end give
            // the full string.
            rtlBlock.StartIndex = curIndex;
            curIndex += rtlBlock.Value.Length;
        }
    }

    private static string RtlWordWrap(List<RtlBlock> blocks, string origValue, Rect? aRect = null, GUIStyle aStyle = null)
    {
        try
        {
            if (blocks == null || blocks.Count == 0)
            {
                return origValue;
            }

            var resList = new List<int>();

            if (aRect != null && aStyle != null)
            {
                // The tag-free string is laid out with wrapping on. Any character index j whose
                // cursor y is greater than the last y seen starts a new line and is stored as a
                // break. Wrapping on the shared style is turned off again afterwards.
                string allString = GetRtlString(blocks);
                aStyle.wordWrap = true;

                GUIContent gc = new GUIContent(allString);
                float curY = aStyle.GetCursorPixelPosition(aRect.Value, gc, 0).y;

                for (int j = 1; j < allString.Length; j++)
                {
                    float tmpY = aStyle.GetCursorPixelPosition(aRect.Value, gc, j).y;
                    if (tmpY > curY)
                    {
                        curY = tmpY;
                        resList.Add(j);
                    }
                }

                aStyle.wordWrap = false;
            }

            foreach (var blockFromFor in blocks)
            {
                if (resList.Count == 0)
                {
                    blockFromFor.Value = RTL.Convert(blockFromFor.Value, RTL.NumberFormat.English, false);
                    continue;
                }
                // Keeps the breaks that fall inside this block. Without any, the block is only
                // converted.
                var list = resList.FindAll(i => i >= blockFromFor.StartIndex && i < blockFromFor.StartIndex + blockFromFor.Value.Length);
                if (list == null || list.Count == 0)
                {
                    blockFromFor.Value = RTL.Convert(blockFromFor.Value, RTL.NumberFormat.English, false);
                    continue;
                }
                // Breaks are inserted from last to first so earlier local offsets (j minus
                // StartIndex) stay valid. In a tagged block the insert also writes the reversed
                // left tag and "##" around the marker, so each line has its own tag pair.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    int j = list[i];
                    if (j <= 0)
                    {
                        blockFromFor.Value = RTL.Convert(blockFromFor.Value, RTL.NumberFormat.English, false);
                        continue;
                    }

                    blockFromFor.Value = blockFromFor.Value.Insert(j - blockFromFor.StartIndex,
                        !string.IsNullOrEmpty(blockFromFor.SpecSymolsLeftValue)
                            ? RtlBlock.ReverseString(blockFromFor.SpecSymolsLeftValue) + _rtlSnSym + "##"
                            : _rtlSnSym);
                }

                blockFromFor.Value = RTL.Convert(blockFromFor.Value, RTL.NumberFormat.English, false);
            }

            // Reverses the block order and joins the blocks with their tags. The result is split
            // on the marker and the pieces are appended in reverse, so the last piece becomes the
            // first line. A leading newline and the final line ending added by AppendLine are
            // removed.
            List<RtlBlock> res = InvertRtlBlocks(blocks);

            string allString2 = GetRtlString(res, true);
            StringBuilder sb = new StringBuilder();
            string[] strs = SplitBySlashN(allString2, _rtlSnSym);

            for (int i = strs.Length - 1; i >= 0; i--)
            {
                sb.AppendLine(strs[i]);
            }

            allString2 = sb.ToString();
            allString2 = Regex.Replace(allString2, @"(^\n)|(\n$)|(\r\n$)", string.Empty);

            return allString2;
        }
        catch (Exception ex)
        {
            zalleZo.Error("FxText", "RtlWordWrap -> Error: " + ex.ToString());
            // On error the input is returned unchanged.
            return origValue;
        }
    }

    private static List<RtlBlock> InvertRtlBlocks(List<RtlBlock> blocks)
    {
        var res = new List<RtlBlock>();

        foreach (var rtlBlock in blocks)
        {
            res.Insert(0, rtlBlock);
        }

        return res;
    }

    /// <summary>
    /// Without a rect and a style no measured breaks are added, and only existing newlines split
    /// the lines.
    /// </summary>
    public static string ConvertToRtl(string value, Rect? elemRectForWordWrap = null, GUIStyle guiStyleForWordWrap = null)
    {
        string res;

        try
        {
            res = RtlWordWrap(SplitStringToRtlBlocks(value), value, elemRectForWordWrap, guiStyleForWordWrap);
        }
        catch (Exception ex)
        {
            zalleZo.Error("FxText", "ConvertToRtlWithWorldWrap -> Error: " + ex.ToString());
            res = value;
        }

        return res;
    }

    private static string GetRtlString(List<RtlBlock> blocks, bool insertSpecialSymbols = false)
    {
        string res = string.Empty;
        if (blocks == null || blocks.Count == 0)
        {
            return string.Empty;
        }

        foreach (RtlBlock block in blocks)
        {
            string s;

            if (insertSpecialSymbols)
            {
                // With the flag, each block is wrapped in its left and right tags, which rebuilds
                // the tag markup for the colour pass.
                s = block.SpecSymolsLeftValue +
                    block.Value +
                    block.SpecSymolsRightValue;
            }
            else
            {
                s = block.Value;
            }

            res += s;
        }

        return res;
    }

    private static string[] SplitBySlashN(string input, string splitter)
    {
        // StringSplitOptions.None keeps empty pieces, so two markers in a row give an empty line.
        return input.Split(new[] { splitter }, StringSplitOptions.None);
    }

    private void ControlStartTextVisibility()
    {
        // In an RTL locale, text is hidden with alpha 0 until the first value is stored.
        // GetRTLText or ControlUpdateRtlText shows it once the width is known.
        if (IsRtlLocal() && UnformattedText == null)
        {
            SetAlphaToColor(0f);
        }
        else
        {
            SetAlphaToColor(1f);
        }
    }

    public string PrepareTextForSetup(string value)
    {
        // Both checks run before formatting, because GetRTLText reads _rtlWrapping.Value, which
        // CheckSwitchOffUnityWrapForRtl sets.
        ControlStartTextVisibility();
        CheckSwitchOffUnityWrapForRtl();

        return !NeverRtl && MonoSingleton<Config>.isInstantinated && MonoSingleton<Config>.@get.IsRtlLocale
            ? GetRTLText(value)
            : FormatValue(value);
    }

    private bool IsRtlLocal()
    {
        return MonoSingleton<Config>.isInstantinated && MonoSingleton<Config>.@get.IsRtlLocale;
    }

    /// <summary>
    /// Uses the RTL path even if NeverRtl is set or the locale is not RTL. Unlike SetText it does
    /// not update the timer registration.
    /// </summary>
    public void SetTextRTLFormat(string value)
    {
        if (UnformattedText == value)
        {
            return;
        }

        CheckSwitchOffUnityWrapForRtl();
        UnformattedText = value;
        base.text = GetRTLText(value);
    }

    private void SetAlphaToColor(float alpha)
    {
        // Only alpha changes. RGB is read from the current colour each time.
        _lastAlphaColor = alpha;

        _tempColor.r = color.r;
        _tempColor.g = color.g;
        _tempColor.b = color.b;
        _tempColor.a = alpha;

        color = _tempColor;
    }


    private void CheckRectTransformWidthForTextUpdate()
    {
        ControlUpdateRtlText();
    }


    private void RefreshColorAlpha()
    {
        SetAlphaToColor(_lastAlphaColor);
    }

    private GUIStyle GetStyleAsGuiStyle(bool force = false)
    {
        // Built only from font, size and style. Every other GUIStyle setting keeps its default.
        if (_guiStyle != null && !force)
        {
            return _guiStyle;
        }

        _guiStyle = new GUIStyle
        {
            font = font,
            fontSize = fontSize,
            fontStyle = fontStyle,
        };

        return _guiStyle;
    }

    private void CheckGenerateTimeInPastEvent()
    {
        if (_generateTimeBecameInThePastEvent)
        {
            // The flag is cleared before invoking, so a handler that formats the text again and
            // sets it once more fires on a later LateUpdate.
            _generateTimeBecameInThePastEvent = false;

            if (TimeBecameInThePast != null)
            {
                TimeBecameInThePast(this);
            }
        }
    }

    //------ rtl/hgjj end ------

    private void SwitchOffRaycastTarget()
    {
        if (!DontSwitchOffRaycastTarget)
        {
            raycastTarget = false;
        }
    }


    /// <summary>
    /// Этот метод используется только для установки строк без формат данных и rtl
    /// </summary>
    public void SetTextNoRtlFormat(string value)
    {
        // Like the text setter but with no RTL path, no visibility or wrap setup, no registration
        // update and no exception handling.
        if (UnformattedText == value)
        {
            return;
        }

        UnformattedText = value;
        base.text = FormatValue(value);
    }

    private string FormatValue(string value, bool formatSpecials = true, bool formatTimeParameter = true, bool convertToHtmlTagColorString = true)
    {
        // A null value becomes an empty string. The steps run in order: countdown markers, then
        // "[t]", then colour tags. Skipping the first step clears ContainsSpecials.
        value = !string.IsNullOrEmpty(value) ? value : string.Empty;

        if (formatSpecials)
        {
            value = FormatSpecials(value);
        }
        else
        {
            ContainsSpecials = false;
        }

        if (formatTimeParameter)
        {
            value = FormatTimeParameter(value);
        }

        if (convertToHtmlTagColorString)
        {
            value = ConvertToHtmlTagColorString(value);
        }

        return value;
    }

    private void ControlFontStyle(bool changed, bool force = false)
    {
        // With force the style is applied even if it did not change. A null style then only logs a
        // warning in ControlFxFontStyle.
        if ((_fxFontStyle != null && changed) || force)
        {
            ControlFxFontStyle();
            EditorModeForceRefresh();
        }
    }

    public void RefreshFontStyle()
    {
        // Applies the style again, but does not rebuild the cached GUIStyle used for RTL
        // measuring.
        ControlFontStyle(false, true);
    }

    private void ControlGrayScale(bool resetColor = false)
    {
        // The normal colour is captured on first use or when a reset is passed. When gray scale is
        // off, that colour is shown again.
        if (_normalColor == null || resetColor)
        {
            _normalColor = color;
        }

        color = _grayScale ? GlobalConstants.FxTextGrayScaleColor : _normalColor.Value;
    }

    public float GetTextWidth()
    {
        //https://forum.unity.com/threads/how-to-get-the-actual-width-of-a-ui-text.1012856/
        var tGenerator = cachedTextGenerator;
        if (tGenerator == null)
            return 0;
        // Lays out the shown, already formatted text in the current rect. Glyph quads are read in
        // steps of four: vertex 0 gives the left x and vertex 1 the right x. The span is divided
        // by pixelsPerUnit. Empty text returns 0.
        tGenerator.Populate(text, GetGenerationSettings(rectTransform.rect.size));
        var verts = tGenerator.verts;
        if (verts.Count < 4)
            return 0;

        // it must be 1 character at least ( 6 vertices )
        var textWidth = verts[0].position.x;
        var helperWidth = verts[1].position.x;
        for (var i = 0; i < verts.Count - 4; i += 4)
        {
            if (verts[i].position.x < textWidth)
                textWidth = verts[i].position.x;
            if (verts[i + 1].position.x > helperWidth)
                helperWidth = verts[i + 1].position.x;
        }

        return Mathf.Abs(helperWidth - textWidth) / (pixelsPerUnit > 0 ? pixelsPerUnit : 1);
    }
    public float GetTextHeight()
    {
        //https://forum.unity.com/threads/how-to-get-the-actual-width-of-a-ui-text.1012856/
        var tGenerator = cachedTextGenerator;
        if (tGenerator == null)
            return 0;
        tGenerator.Populate(text, GetGenerationSettings(rectTransform.rect.size));
        var verts = tGenerator.verts;
        if (verts.Count < 4)
            return 0;

        // Vertex 2 gives the bottom y and vertex 0 the top y of each quad. The lowest bottom and
        // highest top give the height.
        var textHeight = verts[2].position.y;
        var helperHeight = verts[0].position.y;
        // go until 4 less because we know last character has 6 vertices
        for (var i = 0; i < verts.Count - 4; i += 4)
        {
            if (verts[i + 2].position.y < textHeight)
                textHeight = verts[i + 2].position.y;
            if (verts[i].position.y > helperHeight)
                helperHeight = verts[i].position.y;
        }

        return Mathf.Abs(helperHeight - textHeight) / (pixelsPerUnit > 0 ? pixelsPerUnit : 1);
    }

    public void UpdateText()
    {
        string unformatted = UnformattedText;
        // Clearing the stored raw string makes the setter's equality check pass. Countdowns are
        // then computed against the current server time and RTL text is wrapped again at the
        // current width.
        UnformattedText = null;
        text = unformatted;
    }

#endregion METHODS

    /// <summary>
    /// Метод генерации мешей тени и контура
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // After the base text mesh is built, extra copies of its vertices are added as shadow and
        // outline layers.
        base.OnPopulateMesh(vh);

        if (_fxFontStyle == null)
        {
            return;
        }

        bool shadow = EnableShadows && _fxFontStyle.EnableShadow && SHADOWS_SWITCHED_ON;
        bool outline = EnableOutline && _fxFontStyle.EnableOutline && OUTLINE_SWITCHED_ON;

        if (shadow || outline)
        {
            var sColor = _fxFontStyle.ShadowEffectColor;
            // Effect alphas are multiplied by the text alpha, so fading the text also fades its
            // effects.
            sColor.a *= color.a;
            Color32 shadowClr = sColor;


            var oColor = _fxFontStyle.OutlineEffectColor;
            oColor.a *= color.a;
            Color32 outlineClr = oColor;

            bool mixedColors = false;
            Color32 mixedClr = shadowClr;
            // When shadow and outline share the same RGB, no separate shadow layer is drawn. The
            // second outline copy is placed at the shadow offset, with the two alphas added and
            // capped at 255: 128 + 200 gives 255.
            if (outline)
            {
                // если цвета обводки и тени схожи применяем слияние
                if (shadowClr.r == outlineClr.r && 
                    shadowClr.g == outlineClr.g && 
                    shadowClr.b == outlineClr.b)
                {
                    mixedClr.a = (byte)Mathf.Min(shadowClr.a + outlineClr.a, byte.MaxValue);
                    mixedColors = shadow;
                    shadow = false;
                }
            }

            // The stream is a triangle list. Copies are laid out as shadow, four outline copies,
            // then text, and the text copy comes last so it draws on top. With 60 vertices, shadow
            // and outline: 360 in all, shadow 0–59, outline 60–299, text 300–359.
            List<UIVertex> currentVerticies = new List<UIVertex>(vh.currentVertCount);
            vh.GetUIVertexStream(currentVerticies);
            vh.Clear();
            
            UIVertex[] v = currentVerticies.ToArray();

            int typesCount = 1;
            if (shadow) typesCount++;
            if (outline) typesCount += 4;

            int origLen = v.Length;
            var len = v.Length * typesCount;
            UIVertex[] verts = new UIVertex[len];

            for (int vi = 0; vi < typesCount; vi++)
            {
                Array.Copy(v, 0, verts, vi * origLen, origLen);
            }


            if (shadow)
            {
                var indexOffset = (Vector3)_fxFontStyle.ShadowEffectDistance;
                for (int i = 0; i < origLen; ++i)
                {
                    verts[i].position += indexOffset;
                    verts[i].color = shadowClr;
                }
            }

            if (outline)
            {
                // The outline starts after the shadow layer. Each of the four directions moves the
                // next origLen vertices.
                var pos = shadow ? origLen : 0;

                Vector3 shadowEffectDistance = _fxFontStyle.ShadowEffectDistance;
                // Four diagonal offsets of (±x, ±y). The second is replaced by the shadow offset
                // when the colours were merged.
                Vector3[] dir = new[]
                {
                    new Vector3(_fxFontStyle.OutlineEffectDistance.x, _fxFontStyle.OutlineEffectDistance.y),
                    mixedColors
                        ? shadowEffectDistance
                        : new Vector3(_fxFontStyle.OutlineEffectDistance.x, - _fxFontStyle.OutlineEffectDistance.y),
                    new Vector3(-_fxFontStyle.OutlineEffectDistance.x, _fxFontStyle.OutlineEffectDistance.y),
                    new Vector3(-_fxFontStyle.OutlineEffectDistance.x, -_fxFontStyle.OutlineEffectDistance.y),
                };

                Color32 tmpClr = outlineClr;
                for (int i = 0; i < 4; ++i)
                {
                    int end = shadow ? origLen : 0;
                    end += origLen * (i + 1);
                    var indexOffset = dir[i];
                    if (mixedColors)
                    {
                        tmpClr = (i == 1) ? mixedClr: outlineClr;
                    }

                    for (; pos < end; ++pos)
                    {
                        verts[pos].position += indexOffset;
                        verts[pos].color = tmpClr;
                    }
                }
            }

            vh.AddUIVertexTriangleStream(new List<UIVertex>(verts));
        }
    }

    internal void SetTimeStrings(string timeInFutureString, string timeInPastString)
    {
        // The arguments are future then past. Nothing changes on screen until the text is
        // formatted again, for example through UpdateText.
        _timeInFutureFormatString = timeInFutureString;
        _timeInPastFormatString = timeInPastString;
    }
}
