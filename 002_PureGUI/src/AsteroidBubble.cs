/*
 * Drives a bubble widget with a hint, up to two optional buttons and an avatar icon, all
 * configured from a string-keyed data dictionary. ApplyParams clears the widget and turns
 * ".param_N"-style keys into ordered format arguments. It then decides which parts are active,
 * fills the hint, button and avatar, and reapplies Selected so visibility matches. Last, it sizes
 * the hint background and lifts the avatar. Selection survives each reconfiguration, and loaded
 * sprites sit in a static cache shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

public class AsteroidBubble : MonoBehaviour
{
    #region Constants

    [SerializeField] public FxText Hint;
    [SerializeField] public RectTransform HintGroup;
    [SerializeField] public Image HintArrowImage;

    [SerializeField] public FX_Btn OptionalButton;
    [SerializeField] public FX_Btn OptionalButton2;
    [SerializeField] public RectTransform Button2Group;
    [SerializeField] public EnableDisableAnimations enableDisableAnimations;

    [SerializeField] public RectTransform AvatarGroup;
    [SerializeField] public Image AvatarImage;

    [SerializeField] public FXBtnStyle GreenOptionalButtonStyle;
    [SerializeField] public FXBtnStyle RedOptionalButtonStyle;
    [SerializeField] public FXBtnStyle BlueOptionalButtonStyle;

    /// <summary>
    /// Smallest hint background size; SetGroupsHeightsAndPositions never sizes the background below
    /// it.
    /// </summary>
    [SerializeField] public Vector2 MinHintBackSize;

    /// <summary>
    /// Padding added to the measured text width and height before the minimum is applied.
    /// </summary>
    [SerializeField] public Vector2 HintOversize;
    /// <summary>
    /// Background height that needs no avatar shift; any extra height raises the avatar by the
    /// difference.
    /// </summary>
    [SerializeField] public float OneStrHintHeight;

    [SerializeField] public Color EnemyHintColor;
    [SerializeField] public Color DefaultHintColor;

    /// <summary>
    /// Raised by OptionalButtonClicked, the first optional button's handler; Button2Clicked is
    /// raised by OptionalButton2Clicked.
    /// </summary>
    public Action AvatarButtonClicked;
    public Action Button2Clicked;

    #endregion

    #region Fields

    private bool _selected;

    private bool _optionalButtonIsActive;
    private bool _optionalButton2IsActive;
    private bool _hintIsActive;
    private bool _hintOnSelectedOnly;

    /// <summary>
    /// Captured once, on the first layout pass, so repeated ApplyParams calls offset from the
    /// original position instead of piling up shifts.
    /// </summary>
    private float? _hintDefaultY;
    private float? _avatarDefaultY;

    #endregion

    /// <summary>
    /// Keyed by resource path and shared across instances; only successful loads are stored, so a
    /// path with no sprite is looked up again on each request.
    /// </summary>
    private static Dictionary<string, Sprite> _resourcesTexuresBuffer = new Dictionary<string, Sprite>();

    public bool Selected
    {
        get { return _selected; }
        set
        {
            _selected = value;

            UpdateButtonGroup();
            // The hint shows only when it has text and, if marked selected-only, only while the
            // bubble is selected.
            HintGroup.gameObject.SetActive(_hintIsActive && (!_hintOnSelectedOnly || _selected));
        }
    }

    /// <summary>
    /// The second button's group is switched on directly, while the first button is shown or hidden
    /// through enableDisableAnimations; each needs its active flag plus selection.
    /// </summary>
    private void UpdateButtonGroup()
    {
        Button2Group.gameObject.SetActive(_optionalButton2IsActive && _selected);
        bool showReverge = _optionalButtonIsActive && _selected;
        if (showReverge)
        {
            enableDisableAnimations.Show();
        }
        else
        {
            enableDisableAnimations.Hide();
        }
    }

    /// <summary>
    /// The button counts as active when the "button.text" entry's string form is non-empty; null or
    /// empty data means inactive. AvatarIsActive and ResourceIconIsActive apply the same test to
    /// their own keys.
    /// </summary>
    private bool OptionalButtonIsActive(Dictionary<string, Object> data)
    {
        if (data == null || data.Count == 0) return false;

        return !string.IsNullOrEmpty(data.GetValueOrDefault("button.text", string.Empty).ToString());
    }

    private bool AvatarIsActive(Dictionary<string, Object> data)
    {
        if (data == null || data.Count == 0) return false;
        return !string.IsNullOrEmpty(data.GetValueOrDefault("avatar_icon_id", string.Empty).ToString());
    }

    private bool ResourceIconIsActive(Dictionary<string, Object> data)
    {
        if (data == null || data.Count == 0) return false;
        return !string.IsNullOrEmpty(data.GetValueOrDefault("resource", string.Empty).ToString());
    }

    private bool HintOnSelectedOnly(Dictionary<string, Object> data)
    {
        if (data == null || data.Count == 0) return false;
        // The stored value must be a boxed bool; any other type makes the cast throw
        // InvalidCastException.
        return (bool) data.GetValueOrDefault("hint.on_selected_only", false);
    }

    private void SetupHint(Dictionary<string, Object> data, Dictionary<string, string[]> parameters)
    {
        // The hint template is formatted with the arguments FillFormatParameters grouped under the
        // "hint" key; an empty result leaves the hint inactive.
        var hint = L10N.Format(data.GetValueOrDefault("hint", string.Empty).ToString(),
            parameters.GetValueOrDefault("hint"));

        _hintIsActive = !string.IsNullOrEmpty(hint);
        Hint.text = hint;

        SetHintColor(data);
    }

    /// <summary>
    /// Applies the colour style, the text formatted with the "button.text" arguments, and
    /// greyscale; the second button always gets a fixed label.
    /// </summary>
    public void SetupOptionalButton(Dictionary<string, Object> data, Dictionary<string, string[]> parameters)
    {
        SetOptionalButtonStyle(data);

        OptionalButton.FxTextProp.text= L10N.Format(data.GetValueOrDefault("button.text", string.Empty).ToString(),
            parameters.GetValueOrDefault("button.text"));

        OptionalButton.SetGrayScale(ButtonIsGrayscale(data));

        OptionalButton2.FxTextProp.text=GlobalConstants.AsteroidBubbleConstants.ChangePirateBase;
    }

    private bool ButtonIsGrayscale(Dictionary<string, Object> data)
    {
        // As with HintOnSelectedOnly, the value must be a boxed bool or the cast throws.
        return (bool)data.GetValueOrDefault("button.grayscale", false);
    }

    private void SetOptionalButtonStyle(Dictionary<string, Object> data)
    {
        FXBtnStyle style = BlueOptionalButtonStyle;

        // Lower-casing makes the match case-insensitive: "Red" picks the red style, "blue" the
        // blue one, and anything else, including a missing key, falls to green, so the blue
        // starting value is always overwritten.
        string color = data.GetValueOrDefault("button.color", string.Empty).ToString().ToLower();

        switch (color)
        {
            case "red":
                style = RedOptionalButtonStyle;
                break;
            case "blue":
                style = BlueOptionalButtonStyle;
                break;
            case "green":
            default:
                style = GreenOptionalButtonStyle;
                break;
        }

        OptionalButton.Style = style;
    }

    private void SetHintColor(Dictionary<string, Object> data)
    {
        var hintBack = HintGroup.gameObject.GetComponent<Image>();
        if (hintBack != null)
        {
            // Reads the same "button.color" key as the button, so a red button pairs with the
            // enemy hint colour; without an Image on HintGroup neither the background nor the
            // arrow changes.
            string color = data.GetValueOrDefault("button.color", string.Empty).ToString().ToLower();

            switch (color)
            {
                case "red":
                    hintBack.color = EnemyHintColor;
                    HintArrowImage.color = EnemyHintColor;
                    break;
                case "blue":
                case "green":
                default:
                    hintBack.color = DefaultHintColor;
                    HintArrowImage.color = DefaultHintColor;
                    break;
            }
        }
    }

    public void SetupAvatarIcon(Dictionary<string, Object> data, Dictionary<string, string[]> parameters)
    {
        // An avatar_icon_id of "7" gives the Resources path "Tutorial/Icons/ui_7".
        var uri =
            string.Format("Tutorial/Icons/ui_{0}",
                data.GetValueOrDefault("avatar_icon_id", string.Empty).ToString());
        LoadResourceImageAndSet(uri, AvatarImage);
    }

    public void LoadResourceImageAndSet(string uri, Image target)
    {
        // Returns without change on an empty path or missing target; when no sprite is found the
        // target keeps its current sprite.
        if (string.IsNullOrEmpty(uri) || target == null || _resourcesTexuresBuffer == null)
            return;

        Sprite textur;
        if (_resourcesTexuresBuffer.ContainsKey(uri))
        {
            textur = _resourcesTexuresBuffer[uri];
        }
        else
        {
            // Resources.Load returns null when no Sprite exists at the path.
            textur = Resources.Load<Sprite>(uri);
            if (textur != null)
            {
                _resourcesTexuresBuffer.Add(uri, textur);
            }
        }

        if (textur != null)
        {
            target.sprite = textur;
        }
    }

    public void ApplyParams(Dictionary<string, Object> data)
    {
        // Reset runs first so flags and text from a previous call never carry into this one.
        Reset();

        if (data == null || data.Count == 0)
        {
            // Still run so the button group hides now that both button flags are cleared.
            UpdateButtonGroup();
            return;
        }

        var formatFields = FillFormatParameters(data);

        _hintOnSelectedOnly = HintOnSelectedOnly(data);
        _optionalButtonIsActive = OptionalButtonIsActive(data);
        _optionalButton2IsActive = false;

        int optionalButton2 = 0;
        // The value's string form is parsed, so an int or a numeric string both work; a
        // non-numeric value leaves the second button off, and only values above zero turn it on.
        if (int.TryParse(data.GetValueOrDefault("base_change_allowed", 0).ToString(), out optionalButton2))
        {
            _optionalButton2IsActive = optionalButton2 > 0;
        }

        var avatarActive = AvatarIsActive(data);
        var resourceIconActive = ResourceIconIsActive(data);


        AvatarGroup.gameObject.SetActive(avatarActive);

        SetupHint(data, formatFields);

        if (_optionalButtonIsActive)
        {
            SetupOptionalButton(data, formatFields);
        }

        if (avatarActive)
        {
            SetupAvatarIcon(data, formatFields);
        }

        // Reassigning the current selection reruns the setter, applying the new flags to button
        // and hint visibility.
        Selected = _selected;

        // Must come after SetupHint, since sizing measures the hint text just set.
        SetGroupsHeightsAndPositions();
    }

    private void SetGroupsHeightsAndPositions()
    {
        RememberDefaults();

        var textWidth = Hint.GetTextWidth();
        // Example: MinHintBackSize (200, 60), HintOversize (40, 20) and text 300 wide and 30 tall
        // give a 340 x 60 background; with OneStrHintHeight 60 the avatar stays at its default Y,
        // while a 100-tall background would raise it by 40.
        float x = Mathf.Max(MinHintBackSize.x, textWidth + HintOversize.x);
        float y = Mathf.Max(MinHintBackSize.y, Hint.preferredHeight + HintOversize.y);
        HintGroup.sizeDelta = new Vector2(x, y);

        var offset = Mathf.Max(0, HintGroup.sizeDelta.y - OneStrHintHeight);
        AvatarGroup.anchoredPosition = new Vector2(AvatarGroup.anchoredPosition.x, _avatarDefaultY.Value + offset);
    }

    private void RememberDefaults()
    {
        if (!_hintDefaultY.HasValue)
            _hintDefaultY = HintGroup.anchoredPosition.y;
        if (!_avatarDefaultY.HasValue)
            _avatarDefaultY = AvatarGroup.anchoredPosition.y;
    }

    /// <summary>
    /// Falls back to defaultColor unless the string parses as an Int32.
    /// </summary>
    private static Color GetColor(string valueToParce, Color defaultColor)
    {
        Color color = defaultColor;
        int col;
        if (Int32.TryParse(valueToParce, out col))
        {
            color = BadgeGenerator.GetColorFromInt(col);
        }
        return color;
    }

    private string GetUserName()
    {
        // Falls back to GlobalConstants.GuiButtons.NoNameText when the user name is null or empty.
        return !string.IsNullOrEmpty(MonoSingleton<UserInfo>.get.userName) ? MonoSingleton<UserInfo>.get.userName : GlobalConstants.GuiButtons.NoNameText;
    }

    public void OptionalButtonClicked()
    {
        if (AvatarButtonClicked != null)
        {
            AvatarButtonClicked();
        }
    }

    public void OptionalButton2Clicked()
    {
        if (Button2Clicked != null)
        {
            Button2Clicked();
        }
    }

    /// <summary>
    /// Clears the flags, texts and hint and avatar visibility, but leaves _selected alone so
    /// selection persists across reconfiguration.
    /// </summary>
    private void Reset()
    {
        _optionalButtonIsActive = false;
        _optionalButton2IsActive = false;
        _hintIsActive = false;
        _hintOnSelectedOnly = false;

        HintGroup.gameObject.SetActive(false);

        Hint.text = string.Empty;

        OptionalButton.FxTextProp.text = string.Empty;

        AvatarGroup.gameObject.SetActive(false);
    }

    #region Params Formating Methods

    /// <summary>
    /// Turns keys such as "hint.param_1" into an argument array per base key. Example:
    /// "hint.param_1" = "5" and "hint.param_0.l" = "k" give result["hint"] = [localized "k", "5"],
    /// ordered by number through the SortedDictionary. Missing numbers are simply skipped, so
    /// param_0 and param_2 yield a two-element array.
    /// </summary>
    private Dictionary<string, string[]> FillFormatParameters(Dictionary<string, Object> data)
    {
        Dictionary<string, string[]> result = new Dictionary<string, string[]>();

        if (data == null || data.Count == 0) return result;

        Dictionary<string, SortedDictionary<int, ParamsGroup>> parameters =
            new Dictionary<string, SortedDictionary<int, ParamsGroup>>();

        Dictionary<string, SortedDictionary<int, ParamsGroup>> concateParameters =
            new Dictionary<string, SortedDictionary<int, ParamsGroup>>();

        ParseParameters(data, parameters, concateParameters);

        ParseConcateGroups(parameters, concateParameters);

        List<string> list = new List<string>();
        foreach (KeyValuePair<string, SortedDictionary<int, ParamsGroup>> pars in parameters)
        {
            list.Clear();
            foreach (ParamsGroup value in pars.Value.Values)
            {
                // A ".gl" group's joined string is localized here as a whole, after its pieces
                // were already resolved.
                list.Add(!value.Localize ? value.Value : L10N.GetLocalizedL10NInfo(value.Value));
            }

            result.Add(pars.Key, list.ToArray());
        }

        concateParameters.Clear();
        parameters.Clear();

        return result;
    }

    private static void ParseParameters(Dictionary<string, Object> data,
        Dictionary<string, SortedDictionary<int, ParamsGroup>> pars,
        Dictionary<string, SortedDictionary<int, ParamsGroup>> concPars)
    {
        int num;
        string key;
        SortedDictionary<int, ParamsGroup> parametersList;
        ParamsGroup val;
        ParamsGroup val2;

        foreach (KeyValuePair<string, Object> item in data)
        {
            // Splits a key into a lazy base "key", an optional group marker ".gN" or ".glN", the
            // ".param_N" index and an optional ".l" localize flag. "button.text.g0.param_1.l"
            // yields key "button.text", group 0 and a localized piece. Keys without ".param_" are
            // skipped.
            Match match = Regex.Match(item.Key.ToString(),
                "(?<key>(^.*?))(?<concate>(\\.g(?<concate_loc>([l]))?(?<conc_number>(\\d+))))?\\.param[_](?<number>(\\d+))(?<param_loc>(\\.l))?");
            val2 = null;
            val = null;
            if (!match.Success)
            {
                continue;
            }

            key = match.Groups["key"].ToString();
            var isConcate = !string.IsNullOrEmpty(match.Groups["concate"].Value);
            if (isConcate)
            {
                parametersList = GetParametersList(concPars, key);
                // The matched digits always parse unless they overflow Int32, which throws.
                num = int.Parse(match.Groups["conc_number"].Value);
                // Reuses an existing group so every piece with the same key and group number lands
                // in one list; a ".gl" marker on any of those keys marks the whole group
                // localized.
                val2 = !parametersList.ContainsKey(num) ? new ParamsGroup() : parametersList[num];

                if (!string.IsNullOrEmpty(match.Groups["concate_loc"].ToString()))
                {
                    val2.Localize = true;
                }

                parametersList[num] = val2;
            }

            val = new ParamsGroup();
            val.Localize = !string.IsNullOrEmpty(match.Groups["param_loc"].ToString());
            val.Value = item.Value.ToString();

            if (isConcate)
            {
                // Pieces join in the data dictionary's enumeration order; their own param number
                // plays no part here.
                val2.Params.Add(val);
            }
            else
            {
                parametersList = GetParametersList(pars, key);
                num = int.Parse(match.Groups["number"].Value);
                // A later key with the same base and number replaces an earlier one.
                parametersList[num] = val;
            }
        }
    }

    /// <summary>
    /// Each group's pieces are joined, localizing those marked ".l", and stored at the group number
    /// in the plain list, replacing any plain param with that number. Example: "hint.g2.param_0" =
    /// "a" and "hint.g2.param_1" = "b", enumerated in that order, give hint argument 2 = "ab".
    /// </summary>
    private static void ParseConcateGroups(Dictionary<string, SortedDictionary<int, ParamsGroup>> pars,
        Dictionary<string, SortedDictionary<int, ParamsGroup>> concPars)
    {
        string key;
        SortedDictionary<int, ParamsGroup> val;
        ParamsGroup val2;
        string pName;
        foreach (KeyValuePair<string, SortedDictionary<int, ParamsGroup>> concPar in concPars)
        {
            key = concPar.Key;
            if (!pars.ContainsKey(key))
            {
                pars[key] = new SortedDictionary<int, ParamsGroup>();
            }

            foreach (KeyValuePair<int, ParamsGroup> item in concPar.Value)
            {
                pName = string.Empty;
                foreach (ParamsGroup param in item.Value.Params)
                {
                    pName += !param.Localize ? param.Value : L10N.GetLocalizedL10NInfo(param.Value);
                }

                val2 = new ParamsGroup();
                val2.Localize = item.Value.Localize;
                val2.Value = pName;
                val = pars[key];
                val[item.Key] = val2;
            }
        }
    }

    /// <summary>
    /// Get-or-create for a key's ordered list; the new list is stored in the map before returning,
    /// so callers can fill it in place.
    /// </summary>
    private static SortedDictionary<int, ParamsGroup> GetParametersList(
        Dictionary<string, SortedDictionary<int, ParamsGroup>> pars, string key)
    {
        if (!pars.ContainsKey(key))
        {
            pars[key] = new SortedDictionary<int, ParamsGroup>();
        }

        return pars[key];
    }

    /// <summary>
    /// Formats an entry's value with the arguments collected under the same key.
    /// </summary>
    private string GetTextValue(KeyValuePair<string, Object> item, Dictionary<string, string[]> parameters)
    {
        return L10N.Format(item.Value.ToString(), parameters.GetValueOrDefault(item.Key));
    }

    /// <summary>
    /// One argument: Value and Localize describe a plain param; for a group, Localize applies to
    /// the joined text and Params holds the pieces.
    /// </summary>
    private class ParamsGroup
    {
        public bool Localize;
        public string Value;
        public List<ParamsGroup> Params = new List<ParamsGroup>();
    }

    #endregion
}
