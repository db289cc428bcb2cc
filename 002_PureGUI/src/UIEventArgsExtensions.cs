/// <summary>
/// The UIEventArgsWithObj and UIEventArgsWithObjects readers called as extension methods.
/// </summary>
public static class UIEventArgsExtensions
{
    /// <summary>
    /// Each method forwards to the static reader of the same name, so the bool and the out value
    /// are that reader's own.
    /// </summary>
    public static bool GetParamInt(this UIEventArgs args, out int result)
    {
        return UIEventArgsWithObj.GetParamInt(args, out result);
    }

    public static bool GetParamString(this UIEventArgs args, out string result)
    {
        return UIEventArgsWithObj.GetParamString(args, out result);
    }

    public static bool GetParamT<T>(this UIEventArgs args, out T result) where T : class
    {
        return UIEventArgsWithObj.GetParamT(args, out result);
    }

    /// <summary>
    /// The two-value read goes to UIEventArgsWithObjects, unlike the single reads, which go to
    /// UIEventArgsWithObj.
    /// </summary>
    public static bool GetTwoTArguments<T>(this UIEventArgs args, out T p1, out T p2) where T : class
    {
        return UIEventArgsWithObjects.GetTwoTArguments(args, out p1, out p2);
    }
}
