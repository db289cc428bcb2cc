using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Mono class that wraps all the plugin functionality in easy to use methods
/// </summary>
public class Etcetera
{

	#region Android
    /// <summary>
    /// Opens the webview browser with an URL of your choosing
    /// </summary>
    /// @param string showWebView	URL to open
    public static void inlineWebViewShow( string url, int x, int y, int width, int hieght )
    {
        EtceteraAndroid.inlineWebViewShow(url, x, y, width, hieght);
    }

    /// <summary>
    /// Call this from Unity when the application has fully loaded.
    /// </summary>
    public static void SetApplicationLoaded()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("gl.fx.unity_android_library.fxActivity"))
        {
            jc.CallStatic("SetApplicationLoaded");
        }
    }

    /// <summary>
    /// Opens the webview browser with an URL of your choosing
    /// </summary>
    /// @param string showWebView	URL to open
    public static void showWebView( string url )
    {
        EtceteraAndroid.showWebView( url );
    }

    #endregion

#if UNITY_IOS
	[DllImport("__Internal")]
	private static extern bool _canOpenURL( string url );
#endif


    /// <summary>
    /// Checks to see if an app is installed for the URL sceme passed in
    /// Will skip this test if it is not on iOS since we don't have a nice way to test it yet
    /// </summary>
    /// @param string url	the url scheme to check for (ie. twitter://)
    /// @return bool (will always be true for non-iOS platforms)
    public static bool canOpenURL( string url )
    {
#if UNITY_IOS
		return _canOpenURL( url );
#else
        return true;
#endif
    }


    /// <summary>
    /// Checks how many bytes of disk space are left.
    /// </summary>
    /// @return free diskspace in bytes (Android only so far)
    #region Diskspace

    public static int? GetFreeDiskSpace()
    {
        int? free = null;

        using (var jc = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
        {
            free = jc.CallStatic<int>("getFreeDiskSpace");

            if( free != null )
                zalleZo.Debug("Etcetera -> GetFreeDiskSpace", "Freed disk space: " + free);
        }

        return free;
    }

	#endregion



	#region Push Notifications
#if UNITY_IOS
	[DllImport("__Internal")]
	private static extern bool _isRemoteNotificationsEnabled();
#endif


    /// <summary>
    /// Checks whether remote notifications are enabled (always true for non-iOS platforms).
    /// </summary>
    public static bool isRemoteNotificationsEnabled()
    {
#if UNITY_IOS
		return _isRemoteNotificationsEnabled();
#else
        return true;
#endif
    }
    #endregion
}
