/*
 * Requests clipboard text from an Android Java plugin by getting its static instance and calling
 * GetCopyBufferString. The text is handed to _gotClipboard, which logs it and raises NewClipboard
 * for subscribers.
 */
using System;
using UnityEngine;
using Prime31;

public class ClipboardManager : MonoSingleton<ClipboardManager>
{
	public static event Action<string> NewClipboard = null;

	public void GetClipboard()
	{
		using (var klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
		{
			if (klass != null)
			{
				using (var instance = klass.CallStatic<AndroidJavaObject>("instance"))
				{
					if (instance != null)
					{
						// The call's result is not read here; clipboard text reaches listeners
						// only through _gotClipboard and the NewClipboard event.
						instance.Call("GetCopyBufferString");
					}
					else
					{
						zalleZo.Error(new System.Exception("instance is null!"));
					}
				}
			}
			else
			{
				zalleZo.Error(new System.Exception("klass is null!"));
			}
		}
		return;
	}

	void _gotClipboard(string message)
	{
		zalleZo.Info(this, "New clipboard: " + message);
		NewClipboard.fire(message);
	}
}
