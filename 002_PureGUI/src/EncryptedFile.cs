using System;
using System.IO;

/// <summary>
/// Files kept encrypted with the protocol cipher. SaveDataInHiddenFile writes bytes that are
/// already encrypted (a config as the server sent it); SaveData encrypts text first. LoadData
/// decrypts, into bytes or text as the callback takes them.
/// </summary>
public static class EncryptedFile
{
	public static void SaveDataInHiddenFile(string path, byte[] encrypted)
	{
		File.WriteAllBytes(path, encrypted);
	}

	public static void SaveData(string path, string data, Action done)
	{
		ProtocolCipher cipher = MonoSingleton<ProtocolCipher>.get;
		cipher.waitForProtocolOrExecuteImmediately(() => {
			cipher.Encrypt(data, (encrypted) => {
				if (encrypted != null)
					File.WriteAllBytes(path, encrypted);
				done();
			});
		});
	}

	public static void LoadData(string path, Action<byte[]> cb)
	{
		byte[] encrypted = File.ReadAllBytes(path);
		ProtocolCipher cipher = MonoSingleton<ProtocolCipher>.get;
		cipher.waitForProtocolOrExecuteImmediately(() => cipher.Decrypt(encrypted, cb));
	}

	public static void LoadData(string path, Action<string> cb)
	{
		byte[] encrypted = File.ReadAllBytes(path);
		ProtocolCipher cipher = MonoSingleton<ProtocolCipher>.get;
		cipher.waitForProtocolOrExecuteImmediately(() => cipher.Decrypt(encrypted, cb));
	}
}
