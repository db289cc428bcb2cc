#if UNITY_ANDROID
using Prime31;
#endif

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PushAndroidBase : MonoBehaviour
{
    private const string PREFS_LOCAL_NOTIFICATIONS = "prefs_local_notifications";

    protected void init()
    {
#if UNITY_ANDROID
        EtceteraAndroidManager.notificationReceivedEvent += onLocalNotificationReceived;
#endif
    }

    protected void checkForLocalNotificationAndroid()
    {
		#if UNITY_ANDROID
			zalleZo.Debug(this, "Starting local pushes check");
			// Etc call
			EtceteraAndroid.checkForNotifications();
			try
			{
				using (AndroidJavaClass uni_class = new AndroidJavaClass("gl.fx.unity_android_library.fxActivity"))
				{
					if (uni_class != null)
					{
						using (AndroidJavaObject classInstance = uni_class.GetStatic<AndroidJavaObject>("currentActivity"))
						{
							if (classInstance != null)
							{
								classInstance.Call("checkForNotifications");
							}
							else
							{
								zalleZo.Error(new Exception("currentActivity is null!"));
							}
						}
					}
					else
					{
						zalleZo.Warn(this, "Klass is null");
					}
				}
			}
			catch (Exception e)
			{
				zalleZo.Error(e);
			}
		#endif
    }

    protected void registerLocalPushAndroid(PushMessage push)
    {
        if(!onPlatform())
            return;

		int id = registerAndroidPush(push);
		// save notification ids
        List<string> n_ids = new List<string>();
		n_ids.Add(id.ToString());
		appendIDS(n_ids);
    }

    protected void removeAllLocalPushesAndroid()
    {
        if(!onPlatform())
            return;

		#if UNITY_ANDROID
			try
			{
				using (AndroidJavaClass uni_class = new AndroidJavaClass("gl.fx.unity_android_library.fxActivity"))
				{
					if (uni_class != null)
					{
						using (AndroidJavaObject classInstance = uni_class.GetStatic<AndroidJavaObject>("currentActivity"))
						{
							if (classInstance != null)
							{
								classInstance.Call("cancelAllLocalNotifications", new object[] 
                                    { registeredIDS().ToArray() }
                                );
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
			catch (Exception e)
			{
				zalleZo.Error(e);
			}
		#endif
        clearIDS();
    }

    protected void registerMultiplePushesAndroid(List<PushMessage> pushes)
	{
        if(!onPlatform())
            return;


		// registering
		List<string> new_ids = new List<string>();
		foreach(PushMessage push in pushes)
		{
			int id = registerAndroidPush(push);
			new_ids.Add(id.ToString());
		}
		// saving ids
        appendIDS(new_ids);
	}

    protected bool onPlatform()
    {
        return Application.platform == RuntimePlatform.Android;
    }

    protected void appendIDS(List<string> new_ids)
    {
        List<string> ids = null;
        if(PlayerPrefsManager.HasKey(PREFS_LOCAL_NOTIFICATIONS))
        {
            ids = PlayerPrefsManager.GetString(PREFS_LOCAL_NOTIFICATIONS).Split(',').ToList();
        }
        if(ids == null)
        {
            ids = new List<string>();
        }
        ids.AddRange(new_ids);
        zalleZo.Debug(this, "Saving push ids: " + LogUtils.ToPrettyString(ids));
        PlayerPrefsManager.SetString(PREFS_LOCAL_NOTIFICATIONS, string.Join(",", ids.ToArray()));
    }

    protected void clearIDS()
    {
        zalleZo.Debug(this, "Clearing ids");
        PlayerPrefsManager.SetString(PREFS_LOCAL_NOTIFICATIONS, string.Empty);
    }

    protected List<int> registeredIDS()
    {
        List<int> ids = new List<int>();
        if(PlayerPrefsManager.HasKey(PREFS_LOCAL_NOTIFICATIONS))
        {
            string ids_string = PlayerPrefsManager.GetString(PREFS_LOCAL_NOTIFICATIONS);
            if(!string.IsNullOrEmpty(ids_string))
            {
                zalleZo.Debug(this, "Parsing string: " + ids_string);
                ids.AddRange(ids_string.Split(',').Where(x => !string.IsNullOrEmpty(x)).Select(x => int.Parse(x)).ToList());
            }
        }
        zalleZo.Debug(this, "Returning registered ids: " + LogUtils.ToPrettyString(ids));
        return ids;
    }

	protected int registerAndroidPush(PushMessage push)
	{
		long seconds = (long)Math.Truncate(push.time_at.Subtract(DateTime.Now).TotalSeconds);
        zalleZo.Debug( this, "Schelduling local notification in " + seconds );

        int id = 0;
		#if UNITY_ANDROID
			try
			{
				using (AndroidJavaClass uni_class = new AndroidJavaClass("gl.fx.unity_android_library.fxActivity"))
				{
					if (uni_class != null)
					{
						using (AndroidJavaObject classInstance = uni_class.GetStatic<AndroidJavaObject>("currentActivity"))
						{
							if (classInstance != null)
							{
                                id = classInstance.Call<int>(
									"scheduleNotification", 
									new object[] {
										seconds, 
										push.title ?? string.Empty, 
										push.subtitle ?? string.Empty, 
										push.body ?? string.Empty, 
										push.data ?? string.Empty,
										push.sound != null,
										push.vibrate,
                                        push.message_view
									}
								);
							}
							else
							{
                                zalleZo.Error(new Exception("currentActivity is null!"));
							}
						}
					}
					else
					{
                        zalleZo.Error(new Exception("klass is null!"));
					}
				}
			}
			catch (Exception e)
			{
				zalleZo.Error(e);
			}
		#endif
        return id;
	}

    void onLocalNotificationReceived(string data)
    {
        try
        {
            zalleZo.Debug(this, "Checking local push: " + data);
            Dictionary<string, System.Object> json_dict = null;
            Push.IncomingPush push = new Push.IncomingPush();
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    json_dict = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<Dictionary<string, System.Object>>(data);
                }
                catch (Exception)
                {
                    zalleZo.Warn(this, "Can't deserialize json from local push: " + data);
                }
            }
            if (json_dict != null)
            {
                if (json_dict.ContainsKey("type"))
                {
                    push.type = json_dict["type"].ToString();
                    int id;
                    if (json_dict.ContainsKey("i") && int.TryParse(json_dict["i"].ToString(), out id))
                    {
                        push.id = id;
                    }
                }
            }
            MonoSingleton<Push>.get.processIncomingPush(push, false);
        }
        catch (Exception exc)
        {
            zalleZo.Debug(this, "Error working with local pushes");
            zalleZo.Error(exc);
        }
    }
}
