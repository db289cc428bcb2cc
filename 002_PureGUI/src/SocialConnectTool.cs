/*
 * Shows a modal social-connect dialog whose content and button wiring depend on the FormType given
 * at construction. AddForm registers the proxy, sets it up as modal with SetupFormSocialConnect,
 * and shows it. Every subscribed handler calls into SocialConnectionHelper, except the close
 * handler, and then calls Destroy, so any wired button press ends the tool. Facebook kinds start
 * Facebook, the GP kinds and GCFailed start the game-centre connection, GameCenter opens it, and
 * FBPermissions grants or denies permissions.
 */
using UnityEngine; 

public class SocialConnectTool : ToolBase
{
    public enum FormType {
        FBLogin,
        FBInvite,
        FBFailed,
        GPLogin,
        GPInvite,
        GPFailed,
        GameCircle,
        GameCenter,
        GCFailed,
        FBPermissions, 
        IosFBErrorCode2
    };

    /// <summary>
    /// Fixed at construction; it decides both the form layout and the button handlers.
    /// </summary>
    private FormType _formType;

    public SocialConnectTool (MapView view, FormType formType) : base(view) {
        _formType = formType;
    }

    protected override void Initialize () {
    }

    protected override void UnsubscribeToEvents () {
    }
    
    public override void AddForm(string type)
    {
        // Any other form type name is ignored.
        if (type == typeof(UIFormSocialConnect).Name) {
            var proxy = UIFormManager.Instance.GetFormProxy (typeof(UIFormSocialConnect));
            AddFormProxy(proxy);
            // Setup is registered as modal before the form is shown.
            SetupUIFormAndSetModal<UIFormSocialConnect> (SetupFormSocialConnect, modal: true);
            proxy.ShowOrHide (true, string.Empty);
        }
    }
    
    private void SetupFormSocialConnect (UIFormProxy proxy, UIEventArgs param) {
        var form = proxy.GetFormInstance<UIFormSocialConnect> ();
        if (form == null) {
            return;
        }
        
        // The form lays itself out for the kind before any button is subscribed.
        form.Setup(_formType);
        switch (_formType) {
            case FormType.FBLogin:
                Subscribe(form.LeftButtonClickEvent, CloseFormHandler);
                Subscribe(form.RightButtonClickEvent, FbConnectHandler);
                break;
            case FormType.FBFailed:
                Subscribe(form.LeftButtonClickEvent, CloseFormHandler);
                Subscribe(form.RightButtonClickEvent, FbConnectHandler);
                break;
            case FormType.FBInvite:
                Subscribe(form.LeftButtonClickEvent, CloseFormHandler);
                Subscribe(form.RightButtonClickEvent, FbConnectHandler);
                break;
            case FormType.GPLogin:
                Subscribe(form.LeftButtonClickEvent, CloseFormHandler);
                Subscribe(form.RightButtonClickEvent, GPConnectHandler);
                break;
            case FormType.GPFailed:
                Subscribe(form.LeftButtonClickEvent, CloseFormHandler);
                Subscribe(form.RightButtonClickEvent, GPConnectHandler);
                break;
            case FormType.GPInvite:
                Subscribe(form.LeftButtonClickEvent, CloseFormHandler);
                Subscribe(form.RightButtonClickEvent, GPConnectHandler);
                break;
            // GameCircle, IosFBErrorCode2 and GameCenter subscribe only the right button.
            case FormType.GameCircle:
                Subscribe(form.RightButtonClickEvent, CloseFormHandler);
                break;
            case FormType.IosFBErrorCode2:
                Subscribe(form.RightButtonClickEvent, CloseFormHandler);
                break;
            case FormType.GameCenter:
                Subscribe(form.RightButtonClickEvent, OpenGCHandler);
                break;
            case FormType.GCFailed:
                Subscribe(form.LeftButtonClickEvent, CloseFormHandler);
                Subscribe(form.RightButtonClickEvent, GPConnectHandler);
                break;
            case FormType.FBPermissions:
                Subscribe(form.LeftButtonClickEvent, NoPermissionsHandler);
                Subscribe(form.RightButtonClickEvent, YesPermissionHandler);
                break;
        }
    }
    
    /// <summary>
    /// Closes the dialog without calling any social service.
    /// </summary>
    private void CloseFormHandler (UIEventArgs args) {
        Destroy();
    }
    
    private void GPIviteNoHandler (UIEventArgs args) {
        SocialConnectionHelper.SetGPShowed();
        Destroy();
    }
    
    /// <summary>
    /// Starts Facebook initialisation, then closes the dialog.
    /// </summary>
    private void FbConnectHandler (UIEventArgs args) {
        SocialConnectionHelper.InitializeFacebook();
        Destroy();
    }
    
    private void InitializeFB (UIFormProxy proxy) {
        SocialConnectionHelper.InitializeFacebook();
    }
    
    /// <summary>
    /// Starts the game-centre connection, then closes the dialog.
    /// </summary>
    private void GPConnectHandler (UIEventArgs args) {
        SocialConnectionHelper.InitializeGC();
        Destroy();
    }
    
    /// <summary>
    /// Records the permission denial, then closes the dialog.
    /// </summary>
    private void NoPermissionsHandler (UIEventArgs args) {
        SocialConnectionHelper.DenyFBPermissions();
        Destroy();
    }
    
    private void YesPermissionHandler (UIEventArgs args) {
        SocialConnectionHelper.GiveFBPermissions();
        Destroy();
    }
    
    private void OpenGCHandler (UIEventArgs args) {
        SocialConnectionHelper.OpenGC();
        Destroy();
    }

    public override void AddAllForms () {
        AddForm (typeof(UIFormSocialConnect).Name);
    }

    /// <summary>
    /// Looks up the tool's own proxy for the form and closes it.
    /// </summary>
    public override void RemoveAllForms () {
        var proxy = GetFormProxy (typeof(UIFormSocialConnect));
        CloseFormProxy (proxy);
    }
}
