/*
 * Builds a support email with an encrypted log attachment and hands it to an Android Java plugin
 * to compose. composeZenDeskSupportEmail stores an optional screenshot as base64 in _tex64, then
 * createEncryptedB64Logs joins the log lines and the screenshot into one string. That string is
 * gzip-compressed, base64-encoded, encrypted and base64-encoded again through chained callbacks.
 * The final string becomes the attachment passed to composeEmail.
 */
using System;
using System.Text;
using UnityEngine;

public class EmailManager : MonoSingleton<EmailManager>
{
	/// <summary>
	/// Per-request screenshot in base64, reset at the start of each support request and read when
	/// the log text is built.
	/// </summary>
	private string _tex64 = string.Empty;

	public void composeEmail(string to, string subject, string body, string attachment, string title, bool withoutDialog = false)
	{
		// The attachment must not be null, because its Length is read for this log line.
		zalleZo.Debug(this, string.Format("Composing email. To: {0}, Subject: {1}, Body: {2}, Attachment size:{3}", to, subject, body, attachment.Length));

		using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
		{
			if (klass != null)
			{
				using (AndroidJavaObject instance = klass.CallStatic<AndroidJavaObject>("instance"))
				{
					if (instance != null)
					{
						instance.Call("composeEmail", title, to, subject, body, attachment);
					}
					else
					{
						zalleZo.Error(new Exception("instance is null!"));
					}
				}
			}
			else
			{
				zalleZo.Error(new Exception("klass is null!"));	
			}
		}
	}

	void createEncryptedB64Logs(Action<string> cb)
	{
		StringBuilder logs = new StringBuilder();
		foreach (var log in zalleZoHolder.Logs())
		{
			logs.Append(log+"\n");
		}

		// The screenshot section is appended only when a screenshot was supplied.
		if (_tex64 != string.Empty)
		{
			logs.Append("----SCREENSHOT----\n");
			logs.Append(_tex64 + "\n");
		}

		// The whole pipeline waits until the protocol cipher is ready, then runs asynchronously.
		// Each failure branch calls cb with null, so the caller has to handle a null result.
		MonoSingleton<ProtocolCipher>.instance.waitForProtocolOrExecuteImmediately(()=>
		{
			MonoSingleton<GZipHelper>.get.Compress(System.Text.Encoding.UTF8.GetBytes(logs.ToString()), (res) =>
			{
				if (res != null)
				{
					MonoSingleton<ProtocolCipher>.instance.Encrypt(System.Convert.ToBase64String(res), (obj) =>
					{
                        if (obj != null)
						{
							cb(System.Convert.ToBase64String(obj));
						}
						else 
						{
							zalleZo.Warn(this, "Failed to encrypt logs");
							cb(null);
						}
	                });
				}
				else 
				{
					zalleZo.Warn(this, "Failed to compress logs");
					cb(null);
				}
			}, true);
		});
	}

	public void composeZenDeskSupportEmail(byte[] _jpg = null, Action cb = null, bool withoutDialog = false)
	{
		try
		{
			string mail = "support@studio.example";
			_tex64 = string.Empty;
			if (_jpg != null)
			{
				_tex64 = System.Convert.ToBase64String(_jpg);
			}
			// The callback cb runs after the email attempt whether or not the logs were produced.
			createEncryptedB64Logs((logs)=>
			{
				if (logs != null)
				{
					MonoSingleton<EmailManager>.get.composeEmail(mail, String.Format(GlobalConstants.ShareStrings.SendIssueEmailDialogSubject,   
						Feature.IsItBeta() ? "[BETA] " : string.Empty,
						BuildSettings.VERSION), 
						GlobalConstants.ShareStrings.SendIssueEmailDialogBody, logs,
						GlobalConstants.ShareStrings.SendIssueEmailDialogTitle, withoutDialog);
				}
				else
				{
					zalleZo.Warn(this, "Failed to compose support email - logs are null");
				}
				if (cb!=null)
				{
					cb();
				}
			}
			);
		}
		catch(Exception e)
		{
			// The callback still runs on an exception, so the caller is not left waiting.
			zalleZo.Error(e);
			if (cb!=null)
			{
				cb();
			}
		}
	}
}
