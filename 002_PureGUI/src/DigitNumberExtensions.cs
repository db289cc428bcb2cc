/// <summary>
/// TextHelper.ToDigitNumber as extension methods.
/// </summary>
public static class DigitNumberExtensions
{
    /// <summary>
    /// Lets an int call ToDigitNumber directly, for example count.ToDigitNumber().
    /// </summary>
    public static string ToDigitNumber(this int number)
    {
        return TextHelper.ToDigitNumber(number);
    }

    public static string ToDigitNumber(this float number)
    {
        return TextHelper.ToDigitNumber(number);
    }

    /// <summary>
    /// The string is handed on as it is, and nothing parses it here.
    /// </summary>
    public static string ToDigitNumber(this string number)
    {
        return TextHelper.ToDigitNumber(number);
    }
}
