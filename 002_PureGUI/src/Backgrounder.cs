/*
 * Calls sendToBackground on the static instance of an Android Java plugin class, after leaving a
 * Bugsnag breadcrumb, and reports through zalleZo.Error when a handle is null.
 */
using UnityEngine;


public static class Backgrounder
{

	public static void getToBackground() {
		Bugsnag.leaveBreadcrumb("Backgrounder -> getToBackground");

		
		{
			using(
				var pluginClass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
			{
				if (pluginClass != null)
				{
					using (var instance = pluginClass.CallStatic<AndroidJavaObject>("instance"))
					{
						if (instance != null)
						{
							instance.Call("sendToBackground");
						}
						else
							zalleZo.Error(new System.Exception("instance is null!"));
					}
				}
				else
					zalleZo.Error(new System.Exception("klass is null!"));
			}
		}
	}
}
