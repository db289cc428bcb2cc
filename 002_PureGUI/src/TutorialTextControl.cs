/*
 * Shows a text label as a rendered-to-texture sprite that slides and fades in along PositionCurve
 * and AlphaCurve. Hide plays the curves backwards and then destroys both objects. SetupFromAnother
 * must run before Show. Update advances the animation every frame. While enabled, the object
 * listens for pause and lost-device events so it can rebuild the sprite texture.
 */
using UnityEngine;
using PureGUI;
using FormTutorial = UIFormTutorial;

public class TutorialTextControl : MonoBehaviour 
{
    PureLORLEBEXLabelWidget TextWidget;

    [HideInInspector]
    public AnimationCurve PositionCurve;
    [HideInInspector]
    public AnimationCurve AlphaCurve;

    private float startTime = 0;
    /// <summary>
    /// Starts true so Update does nothing until Show or Hide.
    /// </summary>
    private bool completed = true;
    private bool fadeOut = false;
    private Color spriteColor = new Color();
    private PureTransform spriteTransform;
    private PureTransform spriteParent;
    private bool _subscribedToLostDeviceCheckerMgr;
    

    /// <summary>
    /// The flag keeps repeated enables from adding the handlers twice.
    /// </summary>
    void SubscribeToLostDeviceCheckerMgr()
    {
        if (_subscribedToLostDeviceCheckerMgr)
        {
            return;
        }
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.CheckValidResourcesAfterPause += this.RestoreMessage;
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.RestoreAfterLostDevice += this.RestoreMessage;
        _subscribedToLostDeviceCheckerMgr = true;
        
    }

    void UnsubscribeFromLostDeviceCheckerMgr()
    {

        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.CheckValidResourcesAfterPause -= RestoreMessage;
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.RestoreAfterLostDevice -= RestoreMessage;
        _subscribedToLostDeviceCheckerMgr = false;
    }

    void OnEnable()
    {
        SubscribeToLostDeviceCheckerMgr();
    }

    void OnDisable()
    {
        UnsubscribeFromLostDeviceCheckerMgr();
    }

    public void SetupFromAnother(PureLORLEBEXLabelWidget sprite, PureTransform parent)
    {
        spriteTransform = sprite.Transform;
        spriteParent = spriteTransform.Parent;
        TextWidget = sprite;
        // Parenting beside the source label lets the generated sprite share its coordinate space.
        this.gameObject.transform.parent = sprite.transform.parent;
    }

    public void Show()
    {
        startTime = Time.realtimeSinceStartup;
        completed = false;
        fadeOut = false;
        Setup();
        // Calling UpdateCurve at once places the sprite at the curve start before the first
        // Update.
        UpdateCurve();
    }

    void Setup()
    {
        // The label is switched on only while it is rendered into the texture, then hidden again
        // below.
        TextWidget.Active = true;
        RenderedToTextureObject rttObject = new RenderedToTextureObject();

        rttObject.SetRTT_POT_Type(RTT_POT_RENDER_TYPE.POT_NONE);
        rttObject.RenderGameObjectToTexture (TextWidget.gameObject);
        var texture = rttObject.GetRTT();

        _spriteMessage = new GameObject("_RTTSpriteMessage(generated)").AddComponent<PureSprite>();
        BadgeWidgetHelper.SetCustomTextureToSpriteResize(_spriteMessage.NormalState, texture, 1f);
        _spriteMessage.transform.parent = this.gameObject.transform.parent;
        
        float spriteWith = _spriteMessage.NormalState.Sprite.width;

        float textWith = TextWidget.Transform.Width;
        // Centers the wider sprite over the text. For example, sprite 300 and text 200 give dx 50,
        // which is mirrored when the avatar is on the right.
        float dx = (spriteWith - textWith)*0.5f;
        if (FormTutorial.AvatarPosition == FormTutorial.AvatarPositions.right)
        {
            dx *= -1;
        }
        _spriteMessage.Transform.X = TextWidget.Transform.X + dx;
        
        float textHeight = PureTextHelper.TextHeight (TextWidget);
        float spriteHeight = _spriteMessage.NormalState.Sprite.height;
        // Наша текстура состоит только из текста -> без дельты возникает вертикальный сдвиг.
        float dy = (spriteHeight - textHeight)*0.5f;
        // Example: text height 40 and sprite height 60 give dy 10, so Y becomes 25.
        _spriteMessage.Transform.Y = (PureTextHelper.TextHeight (TextWidget)+ dy)*0.5f;
        _spriteMessage.Transform.Depth = TextWidget.Transform.Depth;

        // Curve offsets are added to this base Y, and Setup refreshes it when RestoreMessage
        // rebuilds the sprite.
        startPosition = _spriteMessage.Transform.Y;
        spriteColor = _spriteMessage.Color;
        TextWidget.Active = false;
        gameObject.SetActive (true);
    }

    /// <summary>
    /// Only a sprite already built by Show is rebuilt. startTime is untouched, so the animation
    /// continues from where it was.
    /// </summary>
    void RestoreMessage()
    {
	    if(_spriteMessage != null)
	    {
            Destroy(_spriteMessage.gameObject);
            Setup ();
	    }
    }
    public void Hide()
    {
        // Restarts the clock so the reverse pass runs the full curve length.
        startTime = Time.realtimeSinceStartup;
        completed = false;
        fadeOut = true;
    }

    public void HideImmediately()
    {
        Destroy(this.gameObject);
		Destroy(_spriteMessage.gameObject);
        UnsubscribeFromLostDeviceCheckerMgr();
    }

    void Update()
    {
        UpdateCurve();
    }

    float startPosition = 0;
    PureSprite _spriteMessage = null;

    public void UpdateCurve()
    {
        if(!completed)
        {
            if(!fadeOut)
            {
                float endTime = PositionCurve[PositionCurve.length - 1].time;
                
                // Clamping makes delta reach endTime exactly, which the completion test below
                // relies on.
                float delta = Mathf.Clamp(Time.realtimeSinceStartup - startTime, 0, endTime);

                float offset = PositionCurve.Evaluate(delta);
                                
                if(_spriteMessage != null)
                {
                    _spriteMessage.Transform.Y = startPosition + offset;
                    float alpha = AlphaCurve.Evaluate(delta);
                    spriteColor.a = alpha;
                    _spriteMessage.Color = spriteColor;
                }
                
                if(Mathf.Abs(delta - endTime) < float.Epsilon)
                {
                    completed = true;
                }
            }
            else
            {
                float endTime = PositionCurve[PositionCurve.length - 1].time;
                
                float delta = Mathf.Clamp(Time.realtimeSinceStartup - startTime, 0, endTime);

                // Sampling at endTime minus delta plays both curves backwards, and the offset is
                // subtracted instead of added.
                float offset = PositionCurve.Evaluate(endTime - delta);
                
                if(_spriteMessage != null)
                {
                    _spriteMessage.Transform.Y = startPosition - offset;
                    float alpha = AlphaCurve.Evaluate(endTime - delta);
                    spriteColor.a = alpha;
                    _spriteMessage.Color = spriteColor;
                    _spriteMessage.Transform.UpdateTransform();
                }
                
                if(Mathf.Abs(delta - endTime) < float.Epsilon)
                {
                    completed = true;
                }
            }
        }
        
        // The finished fade-out destroys this object and the sprite and drops the event handlers.
        if(fadeOut && completed)
        {
            HideImmediately();
        }
    }
}
