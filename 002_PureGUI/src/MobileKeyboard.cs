/*
 * Wraps two keyboard back ends behind one static interface: Unity's TouchScreenKeyboard and
 * AndroidKeyboard. The static constructor picks Unity's keyboard on every platform except Android.
 * DeviceFeatures.UnityKeyboard also forces Unity's keyboard, through OpenFallback. Each property
 * asks unityKeyboard() which back end is in use and forwards to it. On the Unity path, the stored
 * TouchScreenKeyboard from the last Open is the only source of state.
 */
using UnityEngine;

public static class MobileKeyboard
{
	private static TouchScreenKeyboard _unityKeyboard;

	private static bool isUnityKeyboard;

	public static bool IsTextSet
	{
		get
		{
			// On the Unity path this is always true; only AndroidKeyboard reports whether text has
			// been set.
			return MobileKeyboard.unityKeyboard() || AndroidKeyboard.IsTextSet;
		}
	}

	static MobileKeyboard()
	{
		TouchScreenKeyboard.hideInput = true;
		if (Application.platform != RuntimePlatform.Android)
		{
			MobileKeyboard.isUnityKeyboard = true;
		}
	}

	public static void Open(string text = "")
	{
		// The feature flag wins over the platform check, so even Android uses Unity's keyboard
		// when it is set.
		if (DeviceFeatures.UnityKeyboard)
		{
			MobileKeyboard.OpenFallback(text);
			return;
		}
		if (MobileKeyboard.isUnityKeyboard)
		{
			MobileKeyboard._unityKeyboard = TouchScreenKeyboard.Open(text);
		}
		else
		{
			AndroidKeyboard.Open(text);
		}
	}

	public static void OpenFallback(string text)
	{
		// Unlike the default path, the fallback shows Unity's own input field. It opens with
		// autocorrection, multiline and secure input all off.
		TouchScreenKeyboard.hideInput = false;
		MobileKeyboard._unityKeyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, false, false, false);
	}

	public static bool Exists
	{
		get
		{
			// The Android back end always counts as existing. The Unity back end exists only after
			// Open has stored a keyboard.
			return !MobileKeyboard.unityKeyboard() || MobileKeyboard._unityKeyboard != null;
		}
	}

	private static bool unityKeyboard()
	{
		return MobileKeyboard.isUnityKeyboard || DeviceFeatures.UnityKeyboard;
	}

	public static string Text
	{
		get
		{
			if (MobileKeyboard.unityKeyboard())
			{
				if (MobileKeyboard._unityKeyboard != null)
				{
					return MobileKeyboard._unityKeyboard.text;
				}
				// Before any Open on the Unity path, reads return empty text and writes are
				// dropped.
				return string.Empty;
			}
			else
			{
				return AndroidKeyboard.Text;
			}
		}
		set
		{
			if (MobileKeyboard.unityKeyboard())
			{
				if (MobileKeyboard._unityKeyboard != null)
				{
					MobileKeyboard._unityKeyboard.text = value;
				}
			}
			else if (AndroidKeyboard.Text != value)
			{
				AndroidKeyboard.Text = value;
			}
		}
	}

	public static bool Done
	{
		get
		{
			// On the Unity path, Done, Canceled and Active read false until a keyboard has been
			// opened.
			return (!MobileKeyboard.unityKeyboard()) ? AndroidKeyboard.IsDone : (MobileKeyboard._unityKeyboard != null && MobileKeyboard._unityKeyboard.done);
		}
	}

	public static bool Canceled
	{
		get
		{
			return (!MobileKeyboard.unityKeyboard()) ? AndroidKeyboard.IsCanceled : (MobileKeyboard._unityKeyboard != null && MobileKeyboard._unityKeyboard.wasCanceled);
		}
	}

	public static bool Visible
	{
		get
		{
			return (!MobileKeyboard.unityKeyboard()) ? AndroidKeyboard.IsVisible : TouchScreenKeyboard.visible;
		}
	}

	public static bool Active
	{
		get
		{
			return (!MobileKeyboard.unityKeyboard()) ? AndroidKeyboard.Active : (MobileKeyboard._unityKeyboard != null && MobileKeyboard._unityKeyboard.active);
		}
		set
		{
			if (MobileKeyboard.unityKeyboard())
			{
				if (MobileKeyboard._unityKeyboard != null)
				{
					MobileKeyboard._unityKeyboard.active = value;
				}
			}
			else
			{
				AndroidKeyboard.Active = value;
			}
		}
	}
}
