/// <summary>
/// Carries one arbitrary object alongside the sending form, and offers static helpers that read it
/// back from a plain UIEventArgs as an int, enum, string, bool or reference type. Each helper goes
/// through GetParameter, which yields null when the args are null or are not this subclass. In
/// those cases every helper returns false and leaves its out value at the preset default.
/// </summary>
public class UIEventArgsWithObj : UIEventArgs
{
	public object param;

	public UIEventArgsWithObj(UIForm sender, object param) 
		: base(sender)
	{
		this.param = param;
	}

    /// <summary>
    /// Parses the object's ToString text, so a boxed 5 and the string "5" both give 5; on failure
    /// result stays -1.
    /// </summary>
    public static bool GetParamInt(UIEventArgs args, out int result)
    {
        result = -1;
        object o = GetParameter(args);
        if (o == null) return false;

        int res;
        if (int.TryParse(o.ToString(), out res))
        {
            result = res;
            return true;
        }

        return false;
    }

    public static bool GetParamEnum<TEnum>(UIEventArgs args, out TEnum result)
    {
        result = default(TEnum);
        object o = GetParameter(args);
        if (o == null) return false;

        TEnum res;
        if (EnumUtils.TryParse<TEnum>(o, out res))
        {
            result = res;
            return true;
        }

        return false;
    }

    public static bool GetParamString(UIEventArgs args, out string result)
    {
        result = null;
        object o = GetParameter(args);
        if (o == null) return false;

        result = o.ToString();
        return true;
    }


    public static bool GetParamBool(UIEventArgs args, out bool result)
    {
        result = false;
        object o = GetParameter(args);
        if (o == null) return false;

        // bool.TryParse sets result to false on failure, so a false result can mean either a
        // parsed false or no usable value; check the return.
        return bool.TryParse(o.ToString(), out result);
    }

    public static bool GetParamT<T>(UIEventArgs args, out T result) where T : class 
    {
        result = null;
        object o = GetParameter(args);
        if (o == null)
            return false;
        // The as cast gives null for an object of another type, so a type mismatch returns false
        // instead of throwing.
        result = o as T;
        return result != null;
    }

    private static object GetParameter(UIEventArgs args)
    {
        if (args == null) return null;
        UIEventArgsWithObj obj = args as UIEventArgsWithObj;
        if (obj == null) return null;

        object o = obj.param;
        return o;
    }
}
