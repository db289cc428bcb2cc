/*
 * Computes the MD5 of UTF-8 text as lowercase hex, converts hex text to bytes and bytes to hex,
 * and keeps only the digits of a string.
 */
using System;
using System.Linq;
using System.IO;

public static class StringUtils
{
	public static string GetMD5FromString(string strToEncrypt)
	{
		if (strToEncrypt == null)
		{
			return null;
		}

		var ue = new System.Text.UTF8Encoding();
		var bytes = ue.GetBytes(strToEncrypt);
		var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
		var hashBytes = md5.ComputeHash(bytes);
		var hashString = hashBytes.ToHexString();

		return hashString.PadLeft (32, '0');
	}

	public static byte[] HexToByteArray(this string hex)
	{
		// Each byte takes two characters, so an odd trailing character is ignored; e.g. "0aF"
		// gives the single byte 0x0A. A pair that is not hex makes Convert.ToByte throw.
		int length = hex.Length/2;
		byte[] bytes = new byte[length];
		using (var stringReader = new StringReader(hex))
		{
			for (int i = 0; i < length; i++)
				bytes[i] = Convert.ToByte(new string(new[] { (char)stringReader.Read(), (char)stringReader.Read() }), 16);
		}

		return bytes;
	}

	/// <summary>
	/// Converts the byte array to string
	/// </summary>
	/// <returns>The byte array in string format</returns>
	/// <param name="hashBytes">Hash bytes</param>
	public static string ToHexString(this byte[] hashBytes)
	{
		string hashString = string.Empty;

		if (hashBytes != null)
		{
			for (int i = 0; i < hashBytes.Length; i++)
			{
				// Each byte becomes two lowercase digits, e.g. 10 gives "a", padded to "0a"; a
				// null array yields an empty string.
				hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
			}
		}

		return hashString;
	}

	public static string GetNumbers(string input)
	{
		// Keeps the digits in their order, e.g. "a1-b2" gives "12"; a null input throws.
		return new string(input.Where(c => char.IsDigit(c)).ToArray());
	}
}
