/*
 * Formats numbers with a space between every group of three whole-number digits, and compares such
 * strings while ignoring spaces.
 */
using System;
using System.Globalization;


public class TextHelper
{
    public static string ToDigitNumber(int number)
	{
		return ToDigitNumber(number.ToString());
	}

    public static string ToDigitNumber(float number)
	{
        // Invariant culture guarantees '.' as the separator, so 12345.5f becomes "12 345.5".
        string[] fractionalParts = number.ToString(CultureInfo.InvariantCulture).Split(new char[]{'.'});

        if (fractionalParts == null || fractionalParts.Length == 0)
            return number.ToString();

        string wholeFormatted = ToDigitNumber(fractionalParts[0]);

        return wholeFormatted + (fractionalParts.Length != 2 ? string.Empty : "." + fractionalParts[1]);
    }

	public static string ToDigitNumber(string number)
	{
        // Inserts from the right every third position, so "1234567" becomes "1 234 567".
        for (int i = number.Length - 3; i > 0; i -= 3)
            number = number.Insert(i, " ");

        return number;
    }

    public static bool CompareDigitNumber(string n1, string n2)
	{
        // "1 000" and "1000" compare equal.
        return n1 == n2 || n1.Replace(" ", string.Empty) == n2.Replace(" ", string.Empty);
    }
}
