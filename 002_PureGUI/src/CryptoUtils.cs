using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES (CBC, PKCS7) for the protocol cipher, MD5 digests, and base64 that can stand in a URL.
/// </summary>
public static class CryptoUtils
{
	public static byte[] EncryptStringToBytes_Aes(string plainText, byte[] key, byte[] iv)
	{
		return EncryptBytesToBytes_Aes(Encoding.UTF8.GetBytes(plainText), key, iv);
	}

	public static byte[] EncryptBytesToBytes_Aes(byte[] plain, byte[] key, byte[] iv)
	{
		using (Aes aes = CreateAes(key, iv))
		using (ICryptoTransform encryptor = aes.CreateEncryptor())
		{
			return encryptor.TransformFinalBlock(plain, 0, plain.Length);
		}
	}

	public static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] key, byte[] iv)
	{
		return Encoding.UTF8.GetString(DecryptBytesFromBytes_Aes(cipherText, key, iv));
	}

	public static byte[] DecryptBytesFromBytes_Aes(byte[] cipherText, byte[] key, byte[] iv)
	{
		using (Aes aes = CreateAes(key, iv))
		using (ICryptoTransform decryptor = aes.CreateDecryptor())
		{
			return decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length);
		}
	}

	private static Aes CreateAes(byte[] key, byte[] iv)
	{
		Aes aes = Aes.Create();
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;
		aes.Key = key;
		aes.IV = iv;
		return aes;
	}

	public static string GetMd5FromString(string str)
	{
		return StringUtils.GetMD5FromString(str);
	}

	/// <summary>
	/// The MD5 digest of the text as URL-friendly base64, 22 characters.
	/// </summary>
	public static string GetShortBase64Md5FromStringUrlFriendly(string str)
	{
		using (MD5 md5 = MD5.Create())
		{
			return ConvertBase64ToUrlFriendly(Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(str))));
		}
	}

	/// <summary>
	/// '+' and '/' become '-' and '_', and the '=' padding is dropped.
	/// </summary>
	public static string ConvertBase64ToUrlFriendly(this string base64)
	{
		return base64.TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}

	public static string ConvertBase64FromUrlFriendly(string urlFriendly)
	{
		string base64 = urlFriendly.Replace('-', '+').Replace('_', '/');
		return base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
	}

	/// <summary>
	/// Null where the text is not base64.
	/// </summary>
	public static byte[] ConvertFromBase64Safely(string base64)
	{
		try
		{
			return Convert.FromBase64String(base64);
		}
		catch (FormatException)
		{
			return null;
		}
	}
}
