using System.IO;
using System.Security.Cryptography;

public static class FileUtil
{
	/// <summary>
	/// The MD5 of the file's bytes as 32 lowercase hex characters; empty when there is no file.
	/// </summary>
	public static string GetMD5HashFromFile(string path)
	{
		if (!File.Exists(path))
			return string.Empty;
		using (MD5 md5 = MD5.Create())
		{
			return md5.ComputeHash(File.ReadAllBytes(path)).ToHexString();
		}
	}
}
