/// <summary>
/// Forwards a user id, a currency string, and named events with revenue to a Java singleton through
/// Unity's Java bridge. Each of the three methods repeats the same steps: return at once unless the
/// platform is Android or iPhone player, load the Java class, fetch its static instance, then call
/// one instance method with the caller's strings. No state is kept between calls, since every call
/// creates and disposes its own Java handles, so the methods can be called in any order. A null
/// class or instance is reported by passing a new exception to zalleZo.Error.
/// </summary>
public static class AppsFlyerWrapper
{
    public static void setUserId(string user_id)
    {
        // In the editor or on desktop builds this returns before any Java handle is created, so
        // callers need no platform check of their own.
        if ((UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android) && (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer))
        {
            return;
        }
        // The using block disposes the class handle when the block ends, on every path.
        using (UnityEngine.AndroidJavaClass klass = new UnityEngine.AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
        {
            if (klass == null)
            {
                zalleZo.Error(new System.Exception("klass is null!"));
            }
            else
            {
                // The instance is fetched anew on every call through the static method "instance"
                // with no arguments, and disposed right after the single call on it.
                using (UnityEngine.AndroidJavaObject instance = (UnityEngine.AndroidJavaObject)klass.CallStatic<UnityEngine.AndroidJavaObject>("instance", new object[0]))
                {
                    if (instance == null)
                    {
                        zalleZo.Error(new System.Exception("instance is null!"));
                    }
                    else
                    {
                        // user_id is passed unchanged as the only argument.
                        instance.Call("setAppsFlyerUserId", new object[] { user_id });
                    }
                }
            }
        }
    }
    
    public static void setCurrency(string currency)
    {
        if ((UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android) && (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer))
        {
            return;
        }
        using (UnityEngine.AndroidJavaClass klass = new UnityEngine.AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
        {
            if (klass == null)
            {
                zalleZo.Error(new System.Exception("klass is null!"));
            }
            else
            {
                using (UnityEngine.AndroidJavaObject instance = (UnityEngine.AndroidJavaObject)klass.CallStatic<UnityEngine.AndroidJavaObject>("instance", new object[0]))
                {
                    if (instance == null)
                    {
                        zalleZo.Error(new System.Exception("instance is null!"));
                    }
                    else
                    {
                        // The currency is passed unchanged, with no check of its format.
                        instance.Call("setAppsFlyerCurrency", new object[] { currency });
                    }
                }
            }
        }
    }

    public static void sendEvent(string name, string revenue)
    {
        if ((UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android) && (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.IPhonePlayer))
        {
            return;
        }
        using (UnityEngine.AndroidJavaClass klass = new UnityEngine.AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
        {
            if (klass == null)
            {
                zalleZo.Error(new System.Exception("klass is null!"));
            }
            else
            {
                using (UnityEngine.AndroidJavaObject instance = (UnityEngine.AndroidJavaObject)klass.CallStatic<UnityEngine.AndroidJavaObject>("instance", new object[0]))
                {
                    if (instance == null)
                    {
                        zalleZo.Error(new System.Exception("instance is null!"));
                    }
                    else
                    {
                        // Revenue stays a string, so the Java side receives two strings, in the
                        // order name, then revenue.
                        instance.Call("sendAppsFlyerEvent", new object[] { name, revenue });
                    }
                }
            }
        }
    }
}
