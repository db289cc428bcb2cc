/*
 * Decides when to show social-network connection and permission forms, and reacts to SocialAPI
 * events. Initialize subscribes once to the fail, initialized and account-list events, whose
 * handlers show failure forms or the FB permission form. CheckConnection records the requested
 * type and whether that connection is missing. ShowConnectionDialogIfNeeded later reads both to
 * pick a login or invite form, so the two must be called in that order. Forms are created by a
 * coroutine that attaches a SocialConnectTool under the map view's active tool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocialConnectionHelper : MonoSingleton<SocialConnectionHelper>
{
    public const string FB_PERMISSIONS = "fb_permissions";
    public const string KEY_FB_SHOWED = "FBShowed";
    public const string KEY_GP_SHOWED = "GPShowed";

    private static SocialConnectionHelper _instance;
    /// <summary>
    /// Prevents adding the handlers twice, which would make each handler run twice per event.
    /// </summary>
    private bool _subscribedToSocialAPI = false;
    /// <summary>
    /// Set by CheckConnection; cleared by ShowConnectionDialogIfNeeded or ResetConnectionFlag.
    /// </summary>
    private bool _connectionNeeded = false;
    /// <summary>
    /// The last type passed to CheckConnection, read later by ShowConnectionDialogIfNeeded and
    /// GCInitializedHandler.
    /// </summary>
    private SocialType _type;

    public static bool fbInstalled()
    {
        return true;
    }

    public void Initialize()
    {
        SubscribeToSocialAPI();
    }

    private void SubscribeToSocialAPI()
    {
        if (_subscribedToSocialAPI)
        {
            return;
        }

        SocialAPI.fbFailEvent += FacebookFailedHandler;
        SocialAPI.fbInitializedEvent += FacebookInitializedHandler;
        SocialAPI.gcFailEvent += GCFailedHandler;
        SocialAPI.gcInitializedEvent += GCInitializedHandler;
        SocialAPI.accountListReceivedEvent += SocialAPIOnAccountSelect;

        _subscribedToSocialAPI = true;
    }

    public void ResetConnectionFlag()
    {
        _connectionNeeded = false;
    }

    public bool ConnectionNeeded
    {
        get
        {
            return _connectionNeeded;
        }
    }

    private void ShowIosFBErrorForm()
    {
        CreateSocialConnectionTool(SocialConnectTool.FormType.IosFBErrorCode2);
    }

    private void ShowFBFailedForm()
    {
        CreateSocialConnectionTool(SocialConnectTool.FormType.FBFailed);
    }


    private void FacebookFailedHandler(FxError error)
    {
        zalleZo.Debug(this, string.Format("FacebookFailedHandler. Code: {0}", error != null ? error.code.ToString() : "Unknown"));

        // A form is shown only on iPhone and only for error code 2; every other FB failure is just
        // logged.
        if (PlatformHelper.currentPlatform() == Platforms.iphone)
        {
            if (error != null && error.code == 2) ShowIosFBErrorForm();
        }
    }

    private void FacebookInitializedHandler(SocialAPI.User user)
    {
		// After FB initializes, the permission form appears only when every condition in
		// FbConnectedButPermissionsNotSet holds.
		ShowPermissionFormIfNeeded();
    }

    public void SetFBShowed()
    {
        PlayerPrefsManager.SetInt(KEY_FB_SHOWED, 1);
    }

    public static void SetGPShowed()
    {
        PlayerPrefsManager.SetInt(KEY_GP_SHOWED, 1);
    }

	private void ShowPermissionsForm ()
	{
		CreateSocialConnectionTool(SocialConnectTool.FormType.FBPermissions);
	}

	public void ShowPermissionFormIfNeeded ()
	{
		if (FbConnectedButPermissionsNotSet())
		{
			ShowPermissionsForm();
		}
	}

	public void AskAgainFbPermissions()
	{
		// Deleting the stored choice lets FbConnectedButPermissionsNotSet return true again, so
		// the form can reappear.
		PlayerPrefsManager.DeleteKey(FB_PERMISSIONS);
		ShowPermissionFormIfNeeded();
	}

	// check if user has facebook automatic connection
	private bool FbConnectedButPermissionsNotSet ()
	{
		// True only when the tutorial is complete, FB is connected, no choice is stored and
		// publish permissions are absent. Storing either 1 or 0 under FB_PERMISSIONS suppresses
		// the form.
		return ClassSingleton<LibModel>.get.TutorialCompleted() && MonoSingleton<SocialAPI>.get.SocialUser.has_fb() && !PlayerPrefsManager.HasKey(FB_PERMISSIONS) && !MonoSingleton<SocialAPI>.get.fbHasPublishPermissions();
	}

	private bool ShouldRequestPermissions ()
	{
		var permissions_int = PlayerPrefsManager.GetIntValue(FB_PERMISSIONS);
		return (permissions_int == null);
	}

	private void SocialAPIOnAccountSelect(SocialAPI.SendSocialStatusResponse.UserData[] user_data)
    {
		// Receiving the account list brings up the permission form only during a battle or a
		// replay.
		if (MonoSingleton<App>.get.BattleOrReplay())
		{
			ShowPermissionFormIfNeeded();
		}
    }

    private void ShowGCFailedForm()
    {
        zalleZo.Warn(this, "ShowGCFailedForm");
        CreateSocialConnectionTool(SocialConnectTool.FormType.GCFailed);
    }

    private void ShowGPFailedForm()
    {
        zalleZo.Warn(this, "ShowGPFailedForm");
        CreateSocialConnectionTool(SocialConnectTool.FormType.GPFailed);
    }

    /// <summary>
    /// _connecting is set when a GC connection starts here and is cleared on success, on failure or
    /// by Reset. A GC failure therefore shows a form only for a connection started through this
    /// class.
    /// </summary>
    static bool _connecting = false;
    static bool _openGC = false;
    private void GCFailedHandler(string err)
    {
        if (_connecting)
        {
            _connecting = false;
            // On Android the failure is reported with the GP form; every other platform gets the
            // GC form.
            if (PlatformHelper.currentPlatform() == Platforms.android)
                ShowGPFailedForm();
            else ShowGCFailedForm();
        }
    }

    private void onPlayerAuthenticated()
    {
    }
    private void GCInitializedHandler(SocialAPI.User user)
    {
        _connecting = false;
        // A successful connection after a gc_invite check marks the GP invite as shown.
        if (_type == SocialType.gc_invite)
        {
            SetGPShowed();
        }
    }

    // Возвращает результат проверки подключения к социальным сетям
    // type = fb, gc - проверяет подключение к FB или Game_Center
    // type = fb_invite, gc_invite - проверяет подключение к FB или Game_Center и возвращает false, если требуется приглашение
    public bool CheckConnection(SocialType type)
    {
        // Reset first, so any type other than the five handled below leaves the flag false and
        // returns true.
        _connectionNeeded = false;
        _type = type;

        if (type == SocialType.fb || type == SocialType.fb_invite)
        {
            _connectionNeeded = !MonoSingleton<SocialAPI>.get.SocialUser.has_fb();
        }

        if (type == SocialType.gc || type == SocialType.gc_invite) //Proverka na GC
        {
            _connectionNeeded = !MonoSingleton<SocialAPI>.get.SocialUser.has_gc();
        }
        if (type == SocialType.twitter)
        {
            _connectionNeeded = !MonoSingleton<SocialAPI>.get.has_twitter();
        }

        // For example, CheckConnection(fb) with no FB account sets the flag and returns false, and
        // ShowConnectionDialogIfNeeded then shows the FB login form.
        return !_connectionNeeded;
    }

    private void CreateSocialConnectionTool(SocialConnectTool.FormType type)
    {
        StartCoroutine(CreateToolRoutine(type));
    }

    private IEnumerator CreateToolRoutine(SocialConnectTool.FormType type)
    {
        // The form is built at the end of the frame. If there is no map view or no active tool at
        // that point, the request is dropped and no form appears.
        yield return new WaitForEndOfFrame();
        var view = MonoSingleton<App>.get.GetCurrentMapView();
        if (view == null)
        {
            yield break;
        }

        var activeTool = view.ActiveTool;
        if (activeTool == null)
        {
            yield break;
        }

        var socialConnectionTool = new SocialConnectTool(view, type);
        // Attaching under the deepest child stacks the new form on top of whatever tool is already
        // open.
        var parentTool = activeTool.GetLatestChildOrOurself();
        parentTool.AddChildTool(socialConnectionTool);
        socialConnectionTool.SetupTool();
    }

	public void ConnectToFacebookWithoutDialog()
	{
		zalleZo.Debug(this, "ConnectToFacebookWithoutDialog");
		MonoSingleton<SocialAPI>.get.DropChosenAccountFlag();
		if (!MonoSingleton<SocialAPI>.get.SocialUser.has_fb())
		{
			InitializeFacebook();
		}
	}

    public void ConnectToTwitterWithoutDialog(Action<string> cb = null)
    {
        zalleZo.Debug(this, "ConnectToTwitterWithoutDialog");
        if (!MonoSingleton<SocialAPI>.get.has_twitter())
        {
            MonoSingleton<SocialAPI>.get.showTwitterLoginDialog(cb);
        }
    }

    public void ConnectToGCWithoutDialog()
    {
        MonoSingleton<SocialAPI>.get.DropChosenAccountFlag();
        if (!MonoSingleton<SocialAPI>.get.SocialUser.has_gc())
        {
            _connecting = true;
            InitializeGC();
        }
    }

    public void Reset()
    {
        _connecting = false;
    }


    private void ShowFBLoginForm()
    {
        CreateSocialConnectionTool(SocialConnectTool.FormType.FBLogin);
    }

    private void ShowFBInviteForm()
    {
        SetFBShowed();
        CreateSocialConnectionTool(SocialConnectTool.FormType.FBInvite);
    }

    private void ShowGPLoginForm()
    {
        CreateSocialConnectionTool(SocialConnectTool.FormType.GPLogin);
    }

    private void ShowGPInviteForm()
    {
        CreateSocialConnectionTool(SocialConnectTool.FormType.GPInvite);
    }

    private void ShowGameCircleForm()
    {
        CreateSocialConnectionTool(SocialConnectTool.FormType.GameCircle);
    }

    private void ShowGameCenterForm()
    {
        CreateSocialConnectionTool(SocialConnectTool.FormType.GameCenter);
    }

    public void ShowConnectionDialogIfNeeded()
    {
        if (ConnectionNeeded)
        {
            // Cleared before a form is chosen, so a second call does nothing until CheckConnection
            // sets the flag again.
            _connectionNeeded = false;

            if (_type == SocialType.fb)
            {
                ShowFBLoginForm();
            }

            if (_type == SocialType.fb_invite)
            {
                ShowFBInviteForm();
            }

            if (_type == SocialType.gc)
            {
                // For gc, the amazon platform gets the GameCircle form, iPhone the Game Center
                // form, and every other platform the GP login form.
                if (PlatformHelper.currentPlatform() == Platforms.amazon)
                    ShowGameCircleForm();
                else if (PlatformHelper.currentPlatform() == Platforms.iphone)
                    ShowGameCenterForm();
                else ShowGPLoginForm();
            }

            if (_type == SocialType.gc_invite)
            {
                ShowGPInviteForm();
            }
        }
    }


    public static void InitializeFacebook()
    {
        // Passes the stored choice, which is true only when FB_PERMISSIONS holds a nonzero value.
        MonoSingleton<SocialAPI>.get.initializeFacebook(Permissions);
    }

    public static void InitializeGC()
    {
        _connecting = true;
        MonoSingleton<SocialAPI>.get.initializeGC();
    }

    public static void OpenGC()
    {
    }

    public static bool Permissions
    {
        get
        {
            var intValue = PlayerPrefsManager.GetIntValue(FB_PERMISSIONS);
            // A missing key and a stored 0 both read as false.
            return intValue != null && intValue != 0;
        }
    }


    public static void GiveFBPermissions()
    {
        // The grant is stored first, so the permission form is no longer offered. FB is then
        // disconnected and reinitialized with true once the disconnect completes.
        PlayerPrefsManager.SetInt(FB_PERMISSIONS, 1);
        MonoSingleton<SocialAPI>.get.DisconnectFB(() =>
        {
            MonoSingleton<SocialAPI>.get.initializeFacebook(true);     //Reinit fb with new permissions
        });
    }

    public static void DenyFBPermissions()
    {
        // Storing 0 still counts as a choice, so the permission form stops appearing while
        // Permissions reads false.
        PlayerPrefsManager.SetInt(FB_PERMISSIONS, 0);
    }

    public bool FormIsActive()
    {
        return false;
    }

}
