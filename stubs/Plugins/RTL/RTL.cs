// Stands in for the right-to-left text plugin: lays a right-to-left text out for a left-to-right renderer by reversing it, with runs of digits kept in reading order.
using System.Text;

public static class RTL
{
    public enum NumberFormat
    {
        English
    }

    /// <summary>
    /// English keeps the digits as they are. The last argument, false at every caller, changes nothing here.
    /// </summary>
    public static string Convert(string text, NumberFormat numberFormat, bool option)
    {
        StringBuilder result = new StringBuilder(text.Length);
        int i = text.Length - 1;
        while (i >= 0)
        {
            if (char.IsDigit(text[i]))
            {
                int end = i;
                while (i >= 0 && char.IsDigit(text[i]))
                    i--;
                result.Append(text, i + 1, end - i);
            }
            else
            {
                result.Append(text[i]);
                i--;
            }
        }
        return result.ToString();
    }
}
