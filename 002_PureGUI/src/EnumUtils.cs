using System;

public static class EnumUtils
{
	/// <summary>
	/// Reads an enum member from its name or number, as config and server data give it.
	/// </summary>
	public static bool TryParse<TEnum>(object value, out TEnum result)
	{
		result = default(TEnum);
		if (value == null)
			return false;
		if (value is TEnum)
		{
			result = (TEnum)value;
			return true;
		}
		object parsed;
		if (!typeof(TEnum).IsEnum || !Enum.TryParse(typeof(TEnum), value.ToString(), out parsed))
			return false;
		result = (TEnum)parsed;
		return true;
	}
}
