using System;

public static class DateTimeUtils
{
	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Seconds since 1970-01-01 UTC; a local or unspecified time is taken as local time.
	/// </summary>
	public static int ConvertToTimestamp(DateTime value)
	{
		return (int)(value.ToUniversalTime() - UnixEpoch).TotalSeconds;
	}

	public static int GetCurrentUNIXTimestamp()
	{
		return ConvertToTimestamp(DateTime.UtcNow);
	}
}
