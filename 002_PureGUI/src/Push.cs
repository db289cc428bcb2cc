using System;
using System.Collections.Generic;
using UnityEngine;

public class Push : MonoSingleton<Push>
{
    private PushImplInterface _pushImpl;

	private List<int> _idsGotInThisSession = new List<int>();
	
	public class IncomingPush
	{
		public string type = "unknown";
		public int id = -1;
	}

    void Awake()
    {
#if UNITY_IPHONE && !UNITY_EDITOR
		_pushImpl = this.gameObject.AddComponent<PushImpl_iOS>();
		
#elif UNITY_ANDROID && !UNITY_EDITOR
		_pushImpl = this.gameObject.AddComponent<PushImpl_Android>();
#else
		// No platform's pushes here: the Android one, whose platform calls are compiled out, answers with none.
		_pushImpl = this.gameObject.AddComponent<PushImpl_Android>();
#endif
    }

    public void registerLocalPush(PushMessage push)
    {
        _pushImpl.registerLocalPush(push);
        zalleZo.Debug(this, string.Concat("Scheduled local notification: ", push.ToString()));
    }

	public void registerMultiplePushes(List<PushMessage> pushes)
	{
        _pushImpl.registerMultiplePushes(pushes);
        zalleZo.Debug(this, "Scheduled local notifications: " + LogUtils.ToPrettyString(pushes));
	}

	public void removeAllLocalPushes()
    {
        zalleZo.Debug(this, "Removing all local pushes");
        _pushImpl.removeAllLocalPushes();
    }

    public void checkPushes()
	{
        zalleZo.Debug(this, "Checking pushes");
        _pushImpl.checkForLocalNotifications();
        _pushImpl.checkForRemoteNotifications();
	}

    public void registerForRemotePushes()
    {
        zalleZo.Debug(this, "Registering for remote pushes");
        _pushImpl.registerForRemotePushes(_onRemotePushes);
    }

    private void _onRemotePushes(string token)
    {
        if(string.IsNullOrEmpty(token))
        {
            zalleZo.Debug(this, "Error registering for remote pushes");
            return;
        }
        zalleZo.Debug(this, "Got token to send to server: " + token);

#if UNITY_IPHONE
        string token_ios = token;
        string token_android = null;
#else
        string token_ios = null;
        string token_android = token;
#endif
        string token_amazon = null;
        string token_windows = null;
		string token_fb_instant_games = null;

		if(!string.IsNullOrEmpty(token_ios)
           || !string.IsNullOrEmpty(token_android)
           || !string.IsNullOrEmpty(token_amazon)
           || !string.IsNullOrEmpty(token_windows)
           || !string.IsNullOrEmpty(token_fb_instant_games))
        {
			SocialTokens token_updater = new SocialTokens(
                token_ios, 
                token_android, 
                null, 
                token_amazon,
                token_windows,
				token_fb_instant_games);
			token_updater.ExecuteImmediatelyIfChanges();
        }
        else
        {
            zalleZo.Error(this, "Not a ios or android or amazon or wp8 token! " + token);
        }
    }

	public void processIncomingPush(IncomingPush push, bool remote = false)
	{
		try
		{
			if(push.id != -1)
			{
				if(_idsGotInThisSession.IndexOf(push.id) == -1)
				{
					_idsGotInThisSession.Add(push.id);
                    if(remote)
                    {
                        MonoSingleton<StatUtils>.get.pushRemoteOfType(push.type);
                    }
                    else
                    {
                        MonoSingleton<StatUtils>.get.pushLocalOfType(push.type, string.Empty);
                    }
				}
				else
				{
					zalleZo.Debug(this, "Duplicate push with id: " + push.id);
				}
			}
			else
			{
                if(remote)
                {
                    MonoSingleton<StatUtils>.get.pushRemoteOfType("old_" + push.type);
                }
                else
                {
                    MonoSingleton<StatUtils>.get.pushLocalOfType("old_" + push.type, string.Empty);
                }
			}

            if(push.type[0] == 'x')
            {
                zalleZo.Debug(this, "Push campaing for push type: " + push.type);
                var p_types = push.type.Split('x');
                string campaign_action = "push_campaign_" + p_types[1];
                zalleZo.Debug(this, "Executing campaign action: " + campaign_action);
                MonoSingleton<Config>.get.waitForConfigOrExecuteImmediately(() => {
                    // Since we are executing our run simply in delegate we need to create new one and execute immediately.
                    BasicAction action = new BasicAction(40101, 1, -1, null, campaign_action);
                    action.ExecuteImmediatelyIfChanges();
                });
            }
		}
		catch(Exception e)
		{
            zalleZo.Error(e);
		}
	}
}
