/*
 * Holds an AES key and IV in static fields that are filled once per run by a coroutine started
 * from Awake. Init drives GetKey, which loads a bundled text asset asynchronously, derives a
 * string from its first 96 characters and hands that string back through a callback. Init then
 * splits the first 64 hex characters into the key and the next 32 into the IV, and sets
 * initialized. Callers should go through waitForProtocolOrExecuteImmediately before using Encrypt
 * or Decrypt. Those four methods report every exception by logging it and passing null to their
 * callback.
 */
using System;
using System.Collections;
using System.Text;
using System.Linq;
using UnityEngine;

public class ProtocolCipher : MonoSingleton<ProtocolCipher>
{
  private static byte[] _key;

  private static byte[] _iv;

  public static bool initialized = false;

  private IEnumerator GetKey(char a, char b, Action<string> cb)
  {
    string key = null;

    zalleZo.Debug(this, "UNITY_ANDROID");
    TextAsset bindata = Resources.Load("PTextureA") as TextAsset;
                
    zalleZo.Debug(this, "Asset bundle loaded");
                
    // The loop below checks isDone once per frame, so key loading spreads over several frames
    // instead of blocking.
    AssetBundleCreateRequest request = AssetBundle.LoadFromMemoryAsync(bindata.bytes);
                
    request.priority = (int) ThreadPriority.BelowNormal;

    bool isDone = request.isDone;
    while (!isDone)
    {
      isDone = request.isDone;
      yield return null;
    }

    AssetBundle bundle = request.assetBundle;

    TextAsset text = bundle.LoadAsset<TextAsset>("Crypt");
    var enc = new UTF8Encoding();
    key = enc.GetString(text.bytes, 0, 96);

    int ax = b - 89;
        
    string res = String.Join(String.Empty, Enumerable.Range(0, key.Length)
      .Where(x => x % (ax >> 0x04) == 0x00)
      .Select(x => (Convert.ToInt32(key.Substring(x, ax << (a - 0x08) >> 0x0C), a) ^ b).ToString(
        new string(Convert.ToChar(0x58), 0x01))).ToArray());
                
    cb.Invoke(res);
    yield return null;
  }

  private IEnumerator Init()
  {
    // The loop runs until the callback from GetKey clears wait. The callback also stores the
    // derived string in data.
    bool wait = true;
    string data = null;

    while (wait)
      yield return StartCoroutine(GetKey('\u0010', 'y', (res) =>
        {
          data = res;

          wait = false;
        }));

    // Fewer than 96 characters cannot fill both slices below, so Init logs a fatal error and
    // stops. In that case initialized stays false and queued callbacks keep waiting.
    if ((data == null) || (data.Length < 96))
    {
      zalleZo.Fatal(this, "Can't get key");
      yield break;
    }

    _key = StringUtils.HexToByteArray(data.Substring(0, 64));
    _iv = StringUtils.HexToByteArray(data.Substring(64, 32));

    initialized = true;
  }

  private void Awake()
  {
    StartCoroutine(Init());
  }

  private IEnumerator waitForProtocolInitialization(Action cb)
  {
    zalleZo.Debug(this, "Wating for secure protocol to initialize");

    bool protocolInitialized = initialized;

    while (!protocolInitialized)
    {
      protocolInitialized = initialized;

      yield return null;
    }

    cb.Invoke();
  }

  /// <summary>
  /// The callback runs synchronously when the cipher is ready. Otherwise a coroutine polls the
  /// initialized flag once per frame and runs the callback on the first frame where it is true.
  /// </summary>
  public void waitForProtocolOrExecuteImmediately(Action cb)
  {
    if (initialized)
      cb.Invoke();
    else
    {
      zalleZo.Debug(this, "Waiting for cipher to initialze");
      StartCoroutine(waitForProtocolInitialization(cb));
    }
  }

  /// <summary>
  /// The result is delivered through the callback on the calling thread. Any exception is logged
  /// and turns into a null argument, so callers must check for null.
  /// </summary>
  public void Encrypt(string plaintext, Action<byte[]> ciphertext)
  {
    try
    {
      ciphertext(CryptoUtils.EncryptStringToBytes_Aes(plaintext, _key, _iv));
    }
    catch (Exception ex)
    {
      zalleZo.Error(ex);
      ciphertext(null);
    }
  }

  public void Encrypt(byte[] plaintext, Action<byte[]> ciphertext)
  {
    try
    {
      ciphertext(CryptoUtils.EncryptBytesToBytes_Aes(plaintext, _key, _iv));
    }
    catch (Exception ex)
    {
      zalleZo.Error(ex);
      ciphertext(null);
    }
  }

  public void Decrypt(byte[] data, Action<string> cb)
  {
    try
    {
      cb(CryptoUtils.DecryptStringFromBytes_Aes(data, _key, _iv));
    }
    catch (Exception ex)
    {
      zalleZo.Error(ex);
      cb(null);
    }
  }

  public void Decrypt(byte[] data, Action<byte[]> cb)
  {
    try
    {
      cb(CryptoUtils.DecryptBytesFromBytes_Aes(data, _key, _iv));
    }
    catch (Exception ex)
    {
      zalleZo.Error(ex);
      cb(null);
    }
  }
}
