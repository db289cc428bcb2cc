/*
 * Amazon push implementation: local notifications go through the shared Android base, while remote
 * registration waits for an ADM id. Awake subscribes to the AmazonHelper registration events
 * before starting ADM initialization. Each handler stores either the id or an "_error_"-prefixed
 * marker in adm_id, which the registration coroutine polls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PushImpl_Amazon : PushAndroidBase, PushImplInterface
{
    private string adm_id = null;
    private CallbackS _onChannelUriUpdated;
    public event CallbackS ChannelUriUpdated
    {
        add { _onChannelUriUpdated += value; }
        remove { _onChannelUriUpdated -= value; }
    }

    void Awake()
    {
        AmazonHelper.ADMRegistered += onADMRegistered;
        AmazonHelper.ADMRegistrationError += onADMRegistrationError;
        MonoSingleton<AmazonHelper>.get.InitializeADM();
        base.init();
    }

    void onADMRegistered(string id)
    {
        zalleZo.Debug(this, "ADM id received: " + id);
        this.adm_id = id;
    }

    void onADMRegistrationError(string errorId)
    {
        zalleZo.Error(this, "ADM registration error: " + errorId);
        this.adm_id = "_error_" + errorId;
    }

    public void checkForLocalNotifications()
    {
        base.checkForLocalNotificationAndroid();
    }

    /// <summary>
    /// Does nothing: only local notifications are checked for this platform.
    /// </summary>
    public void checkForRemoteNotifications()
    {
        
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
    }

    public void registerForRemotePushes(CallbackS cb)
    {
        Job.make(_startNoficationRegistration(cb), true);
    }

    private IEnumerator _startNoficationRegistration(CallbackS cb)
    {
        zalleZo.Debug(this, "Registering for Amazon remote pushes");

        // Polls once per frame with no timeout, so if neither ADM event fires, cb is never called.
        while(string.IsNullOrEmpty(adm_id))
        {
            yield return null;
        }
        // This marker is set by onADMRegistrationError. The callback is then skipped rather than
        // passed a value.
        if(adm_id.StartsWith("_error"))
        {
            zalleZo.Error(this, "Error registering for adm: " + adm_id);
            yield break;
        }

        cb(adm_id);
    }
}
