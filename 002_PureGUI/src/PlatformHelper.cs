/*
 * Static queries on Application.platform. currentPlatform maps the runtime platform onto the
 * game's Platforms enum, and the boolean properties group runtime platforms into Android, Windows,
 * mobile and DirectX sets. IsDXRender computes its answer once and caches it in two static flags;
 * the other properties re-read the platform on every call. Log forwards a message to the host
 * page's console.log through ExternalCall.
 */
using UnityEngine;

public sealed class PlatformHelper
{
	public static void Log(string message)
	{
		Application.ExternalCall("console.log", message);
	}

	private static bool m_isDXRenderInit = false;
	private static bool m_isDXRender = false;

	static PlatformHelper()
	{
	}

	public static Platforms currentPlatform()
	{
		// Only iPhone, Android, Windows Phone 8 and the three WSA players are mapped; editor,
		// desktop and all others give unknown. WP8 and WSA both give win8.
		Platforms current_platform = Platforms.unknown;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			current_platform = Platforms.iphone;
		}
        else if (Application.platform == RuntimePlatform.Android)
		{
			current_platform = Platforms.android;
		}
        else if (Application.platform == RuntimePlatform.WP8Player)
		{
			current_platform = Platforms.win8;
		}
		else if( Application.platform == RuntimePlatform.WSAPlayerARM ||
				Application.platform == RuntimePlatform.WSAPlayerX64||
				Application.platform == RuntimePlatform.WSAPlayerX86)
		{
			current_platform = Platforms.win8;
		}

		return current_platform;
	}

	public static bool IsAmazonOrAndroid
	{
		get
		{
			// currentPlatform maps every Android runtime to android, so this is true on any
			// Android device.
			return currentPlatform() == Platforms.amazon || currentPlatform() == Platforms.android;
		}
	}

	public static bool IsGpgsEnabledPlatform
	{
		get
		{
			return currentPlatform() == Platforms.android ||
					currentPlatform() == Platforms.samsung ||
					currentPlatform() == Platforms.tstore;
		}
	}

	public static bool IsAnyAndroid
	{
		get
		{
			return Application.platform == RuntimePlatform.Android;
		}
	}

	public static bool IsWindowsPlatform
	{
		get
		{
			// Covers desktop, editor, web player and WSA x86/x64. WSA ARM is excluded and counted
			// by IsMobilePlatform instead.
			return Application.platform == RuntimePlatform.WindowsPlayer ||
					Application.platform == RuntimePlatform.WindowsEditor ||
					Application.platform == RuntimePlatform.WindowsWebPlayer ||
					Application.platform == RuntimePlatform.WSAPlayerX86 ||
					Application.platform == RuntimePlatform.WSAPlayerX64;
		}
	}

	public static bool IsMobilePlatform
	{
		get
		{
			return Application.platform == RuntimePlatform.Android ||
					Application.platform == RuntimePlatform.IPhonePlayer ||
					Application.platform == RuntimePlatform.WP8Player ||
					Application.platform == RuntimePlatform.WSAPlayerARM;
		}
	}

	public static bool IsWsaMobilePlatform
	{
		get
		{
			return (Application.platform == RuntimePlatform.WSAPlayerARM);
		}
	}

	public static bool IsDXRender
	{
		get
		{
			// m_isDXRenderInit marks that m_isDXRender already holds the answer, since the
			// platform cannot change while running.
			if (!m_isDXRenderInit)
			{
				m_isDXRenderInit = true;
				m_isDXRender = 
					Application.platform == RuntimePlatform.WSAPlayerX64 ||
					Application.platform == RuntimePlatform.WSAPlayerX86 ||
					Application.platform == RuntimePlatform.WindowsWebPlayer ||
					Application.platform == RuntimePlatform.XBOX360 ||
					Application.platform == RuntimePlatform.WSAPlayerARM ||
					Application.platform == RuntimePlatform.WindowsEditor ||
					Application.platform == RuntimePlatform.WindowsPlayer ||
					Application.platform == RuntimePlatform.WP8Player;
			}

			return m_isDXRender;
		}
	}

	public static string currentPlatformWithSuffics()
	{
		// Returns only the enum name, e.g. "android".
		return currentPlatform().ToString();
	}
}
