using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PushImpl_Android : PushAndroidBase, PushImplInterface
{
	private const string PREFS_LOCAL_NOTIFICATIONS = "prefs_local_notifications";

    #region PushImplInterface implementation
    public event CallbackS ChannelUriUpdated;
    #endregion
    void Awake()
    {

    #pragma warning disable
        #if PRIME31_AVAILABLE
        Prime31.GoogleCloudMessagingManager.notificationReceivedEvent += onRemoteNotificationReceived;
        #endif
    #pragma warning restore

        base.init();
    }

	#region PushImplInterface implementation

    public void checkForLocalNotifications()
    {
        base.checkForLocalNotificationAndroid();
    }

	public void checkForRemoteNotifications()
	{
        #pragma warning disable
        #if PRIME31_AVAILABLE
        Prime31.GoogleCloudMessaging.checkForNotifications();
		#endif
        #pragma warning restore
	}

    public void registerLocalPush(PushMessage push)
    {
        base.registerLocalPushAndroid(push);
    }

	public void registerMultiplePushes(List<PushMessage> pushes)
	{
        base.registerMultiplePushesAndroid(pushes);
	}

	public void removeAllLocalPushes()
	{
        base.removeAllLocalPushesAndroid();

		#pragma warning disable
        #if PRIME31_AVAILABLE
        Prime31.GoogleCloudMessaging.cancelAll();
		#endif
        #pragma warning restore
	}
    #endregion

    #region PushImplInterface implementation

    public void registerForRemotePushes(CallbackS cb)
    {
        if(!base.onPlatform())
        {
            cb(null);
            return;
        }

        StartCoroutine(_startNoficationRegistration(cb));
    }
    #endregion

    IEnumerator _startNoficationRegistration(CallbackS cb)
    {
        zalleZo.Debug(this, "Registering for Android remote pushes");

        string token = null;
        string error = null;
        bool waiting = true;

        Action<string> onToken = null;
        onToken = delegate(string obj) {
            #pragma warning disable
            #if PRIME31_AVAILABLE
            Prime31.GoogleCloudMessagingManager.registrationSucceededEvent -= onToken;
            #endif
            #pragma warning restore
            token = obj;
            waiting = false;
        };
		
        #pragma warning disable
        #if PRIME31_AVAILABLE
        Prime31.GoogleCloudMessagingManager.registrationSucceededEvent += onToken;
        #endif
        #pragma warning restore

        Action<string> onError = null;
        onError = delegate(string obj) {
            #pragma warning disable
            #if PRIME31_AVAILABLE
            Prime31.GoogleCloudMessagingManager.registrationFailedEvent -= onError;
            #endif
            #pragma warning restore
			error = obj;
			waiting = false;
		};

        #pragma warning disable
        #if PRIME31_AVAILABLE
        Prime31.GoogleCloudMessagingManager.registrationFailedEvent += onError;
		#endif
        #pragma warning restore

		#if PRIME31_AVAILABLE
        Prime31.GoogleCloudMessaging.register(GlobalConstants.GOOGLE_PLAY_GAME_SERVICES_ID);
        #endif

        while(waiting)
        {
            yield return null;
        }

        if(!string.IsNullOrEmpty(error))
        {
            zalleZo.Warn(this, "Error registering for remote pushes: " + error);
        }

        cb(token);
    }

    void onRemoteNotificationReceived(Dictionary<string, object> data)
    {
        try
        {
#if PRIME31_AVAILABLE
            if (data == null)
            {
                zalleZo.Debug(this, "Received remote notice without data");
            }
            else
            {
                zalleZo.Debug(this, "Received remote notice with data: " + Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(data));
            }
#endif
        }
        catch(Exception exc)
        {
            zalleZo.Error(exc);
        }
    }
}
