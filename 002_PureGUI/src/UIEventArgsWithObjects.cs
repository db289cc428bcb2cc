/// <summary>
/// Carries a variable-length array of objects with the sending form, and offers static readers that
/// unpack it by position into typed out values. Each reader first requires the args to be this
/// subclass with a non-null array of exactly its expected length. It then converts elements through
/// ToString with bool.TryParse or EnumUtils.TryParse, or through type checks, and returns false
/// when a required string is empty or a conversion fails. Callers must build the array in the order
/// and count that the matching reader expects.
/// </summary>
public class UIEventArgsWithObjects : UIEventArgs
{
    public object[] parameters;
    public UIEventArgsWithObjects(UIForm sender, params object[] parameters)
        : base(sender)
    {
        this.parameters = parameters;
    }

    /// <summary>
    /// Expects six elements in order: title, message, yes callback, no callback, button setup, yes
    /// button text; index 4 is parsed from its text into UIFormMessageBox.ButtonsSetup.
    /// </summary>
    public static bool GetMessageBoxArguments(UIEventArgs args, out string title, out string message, out string yesCallbackParam, out string noCallbackParam, out UIFormMessageBox.ButtonsSetup buttonsMode, out string yesButtonTex)
    {
        title = string.Empty;
        message = string.Empty;
        yesCallbackParam = string.Empty;
        noCallbackParam = string.Empty;
        buttonsMode = UIFormMessageBox.ButtonsSetup.YesNo;
        yesButtonTex = string.Empty;

        UIEventArgsWithObjects p = args as UIEventArgsWithObjects;
        if (p == null || p.parameters == null || p.parameters.Length != 6) return false;

        // Outputs are assigned before validation, so on a false return some out values may already
        // hold element text rather than their defaults.
        title = p.parameters[0].ToString();
        message = p.parameters[1].ToString();
        yesCallbackParam = p.parameters[2].ToString();
        noCallbackParam = p.parameters[3].ToString();
        yesButtonTex = p.parameters[5].ToString();
        // Title, message and yes button text must be non-empty; the callback strings are rejected
        // only if null, so empty callbacks pass.
        if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(message) || yesCallbackParam == null ||
            noCallbackParam == null || !EnumUtils.TryParse(p.parameters[4].ToString(), out buttonsMode) || string.IsNullOrEmpty(yesButtonTex))
            return false;
        return true;
    }

    /// <summary>
    /// Four elements: title, message and button text, all required non-empty, then a value whose
    /// text EnumUtils.TryParse turns into T.
    /// </summary>
    public static bool GetMessageBoxArguments<T>(UIEventArgs args, out string title, out string msg, out string button, out T yesParam)
    {
        title = string.Empty;
        msg = string.Empty;
        button = string.Empty;
        yesParam = default(T);

        UIEventArgsWithObjects p = args as UIEventArgsWithObjects;
        if (p == null || p.parameters == null || p.parameters.Length != 4) return false;

        title = p.parameters[0].ToString();
        msg = p.parameters[1].ToString();
        button = p.parameters[2].ToString();
        if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(msg) || string.IsNullOrEmpty(button) ||
            !EnumUtils.TryParse(p.parameters[3].ToString(), out yesParam))
            return false;
        return true;
    }

    /// <summary>
    /// Three elements: two non-empty strings and a third whose text is parsed into T.
    /// </summary>
    public static bool GetMessageBoxArguments<T>(UIEventArgs args, out string p1, out string p2, out T p3)
    {
        p1 = string.Empty;
        p2 = string.Empty;
        p3 = default(T);

        UIEventArgsWithObjects p = args as UIEventArgsWithObjects;
        if (p == null || p.parameters == null || p.parameters.Length != 3) return false;

        p1 = p.parameters[0].ToString();
        p2 = p.parameters[1].ToString();
        if (string.IsNullOrEmpty(p1) || string.IsNullOrEmpty(p2) ||
            !EnumUtils.TryParse(p.parameters[2].ToString(), out p3))
            return false;
        return true;
    }

    /// <summary>
    /// Each of the three elements must give non-empty text; for example {"a", "", "c"} returns
    /// false with p1 already "a".
    /// </summary>
    public static bool GetMessageBoxArguments(UIEventArgs args, out string p1, out string p2, out string p3)
    {
        p1 = string.Empty;
        p2 = string.Empty;
        p3 = string.Empty;

        UIEventArgsWithObjects p = args as UIEventArgsWithObjects;
        if (p == null || p.parameters == null || p.parameters.Length != 3) return false;

        p1 = p.parameters[0].ToString();
        p2 = p.parameters[1].ToString();
        p3 = p.parameters[2].ToString();
        if (string.IsNullOrEmpty(p1) || string.IsNullOrEmpty(p2) || string.IsNullOrEmpty(p3))
            return false;

        return true;
    }

    /// <summary>
    /// Five elements: three non-empty strings, a bool parsed from the fourth element's text (true
    /// and "True" both work), then an optional fifth string.
    /// </summary>
    public static bool GetMessageBoxArguments(UIEventArgs args, out string p1, out string p2, out string p3, out bool p4, out string p5)
    {
        p1 = string.Empty;
        p2 = string.Empty;
        p3 = string.Empty;
        p4 = false;
        p5 = string.Empty;

        UIEventArgsWithObjects p = args as UIEventArgsWithObjects;
        if (p == null || p.parameters == null || p.parameters.Length != 5) return false;

        p1 = p.parameters[0].ToString();
        p2 = p.parameters[1].ToString();
        p3 = p.parameters[2].ToString();
        // Only the fifth element is null-guarded, so it may be null or empty without failing the
        // read.
        p5 = p.parameters[4] == null ? string.Empty : p.parameters[4].ToString();
                         
        if (string.IsNullOrEmpty(p1) || string.IsNullOrEmpty(p2) || string.IsNullOrEmpty(p3) ||
            !bool.TryParse(p.parameters[3].ToString(), out p4))
            return false;

        return true;
    }

    /// <summary>
    /// Same as the five-element form without the trailing string, so a five-element array makes
    /// this reader return false.
    /// </summary>
    public static bool GetMessageBoxArguments(UIEventArgs args, out string p1, out string p2, out string p3, out bool p4)
    {
        p1 = string.Empty;
        p2 = string.Empty;
        p3 = string.Empty;
        p4 = false;

        UIEventArgsWithObjects p = args as UIEventArgsWithObjects;
        if (p == null || p.parameters == null || p.parameters.Length != 4) return false;

        p1 = p.parameters[0].ToString();
        p2 = p.parameters[1].ToString();
        p3 = p.parameters[2].ToString();
        if (string.IsNullOrEmpty(p1) || string.IsNullOrEmpty(p2) || string.IsNullOrEmpty(p3) ||
            !bool.TryParse(p.parameters[3].ToString(), out p4))
            return false;
        return true;
    }

    /// <summary>
    /// Two elements: a non-empty string, then a bool parsed from the second element's text.
    /// </summary>
    public static bool GetMessageBoxArguments(UIEventArgs args, out string p1, out bool p2)
    {
        p1 = string.Empty;
        p2 = false;

        UIEventArgsWithObjects p = args as UIEventArgsWithObjects;
        if (p == null || p.parameters == null || p.parameters.Length != 2) return false;

        p1 = p.parameters[0].ToString();
        if (string.IsNullOrEmpty(p1) ||
            !bool.TryParse(p.parameters[1].ToString(), out p2))
            return false;
        return true;
    }

    public static bool GetTArgument<T>(UIEventArgs args, out T p1)
    {
        p1 = default(T);

        UIEventArgsWithObjects p = args as UIEventArgsWithObjects;
        if (p == null || p.parameters == null || p.parameters.Length != 1) return false;

        // The single element's text is handed to EnumUtils.TryParse for type T.
        if (!EnumUtils.TryParse(p.parameters[0].ToString(), out p1))
            return false;

        return true;
    }

    public static bool GetTwoTArguments<T>(UIEventArgs args, out T p1, out T p2) where T : class
    {
        p1 = default(T);
        p2 = default(T);

        UIEventArgsWithObjects p = args as UIEventArgsWithObjects;
        if (p == null || p.parameters == null || p.parameters.Length != 2) return false;

        // Both elements must already be of type T, and no conversion is tried; a null element
        // fails the is test.
        if (!(p.parameters[0] is T)) return false;
        if (!(p.parameters[1] is T)) return false;

        p1 = p.parameters[0] as T;
        p2 = p.parameters[1] as T;


        return true;
    }


    /// <summary>
    /// Null elements become empty strings, and an empty string fails unless its flag allows it; for
    /// example {"a", null} with p2CanBeEmpty true returns true with p2 empty.
    /// </summary>
    public static bool GetTwoStringArguments(UIEventArgs args, out string p1, out string p2, bool p1CanBeEmpty = false, bool p2CanBeEmpty = false)
    {
        p1 = string.Empty;
        p2 = string.Empty;
        
        UIEventArgsWithObjects p = args as UIEventArgsWithObjects;
        if (p == null || p.parameters == null || p.parameters.Length != 2) return false;

        p1 = p.parameters[0] != null ? p.parameters[0].ToString() : string.Empty;
        p2 = p.parameters[1] != null ? p.parameters[1].ToString() : string.Empty;

        if ((string.IsNullOrEmpty(p1) && !p1CanBeEmpty) ||
            (string.IsNullOrEmpty(p2) && !p2CanBeEmpty))
            return false;

        return true;
    }

}
