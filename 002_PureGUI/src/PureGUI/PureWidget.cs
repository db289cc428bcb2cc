/*
 * Drives a GUI element's pointer behaviour and appearance from a few logical flags: whether it is
 * pressed, enabled, toggled, released or hovered. The input receiver methods update those flags
 * and fire per-instance and static callbacks. They also send string messages to the root and to
 * parent widgets, then call SetupVisualState. SetupVisualState picks one of six child PureState
 * objects, which are found once by child name, and activates only that one. The class also manages
 * an optional trigger BoxCollider with a debug overlay, and optional highlight and grayscale
 * effects that swap shaders on the state materials.
 */
using UnityEngine;
using System;
using System.Collections;
using PureGUI;
using System.Collections.Generic;

namespace PureGUI
{
  /// <summary>
  /// The widget is base PureGUI element.
  /// This class working with GUI logic events.
  /// Also widget can change it state by function.
  /// For more information look into snapshot.
  /// </summary>
  [AddComponentMenu("PureGUI/Widget"), ExecuteInEditMode, RequireComponent(typeof(PureTransform)), Serializable, RequireComponent(typeof(PureContent))]
  public class PureWidget : PureComponent
  {
    /// <summary>
    /// The static count goes up on every construction and down only in OnDestroy, so it counts
    /// instances built through this constructor and not yet destroyed.
    /// </summary>
    public PureWidget(){
        m_widgetCounter++;
    }
    /// <summary>
    /// Init moves a widget from the layer with this name onto the PureGUI layer; widgets already on
    /// any other layer are left where they are.
    /// </summary>
    protected const string DEFAULT_LAYER_NAME = "Default";
    protected const string PURE_GUI_LAYER_NAME = "PureGUI";

    #region Forms
    /// <summary>
    /// On a click that reaches the root, SendClickedMessage sends this to the root object with
    /// "_PureMessage" appended, so "Play" becomes "Play_PureMessage". Unlike the other message
    /// fields it is sent even when empty.
    /// </summary>
    [SerializeField]
    public string ClickedMessage;
    /// <summary>
    /// This message broadcast to this widget parents when this widget actived
    /// This message ignored when this widget has false in IsEnabled [R|W] field.
    /// </summary>
    [SerializeField]
    public string ActivedMessage;
    /// <summary>
    /// This message broadcast to this widget root when pointer leaves this widget
    /// This message ignored when this widget has false in IsEnabled [R|W] field.
    /// </summary>
    [SerializeField]
    public string OutMessage;

    /// <summary>
    /// This message broadcast to this widget parents when this widget released
    /// </summary>
    [SerializeField]
    public string ReleasedMessage;
    #endregion

    #region Final defines

    /// <summary>
    /// In this message widgets sending message about click event
    /// </summary>
    public const string OnChildClickedInternalMethod = "OnChildClicked_PureMessageInternal";
    /// <summary>
    /// In this message widgets sending message about release event
    /// </summary>
    public const string OnChildReleasedInternalMethod = "OnChildReleased_PureMessageInternal";
    /// <summary>
    /// In this message widgets sending message about activate event
    /// </summary>
    public const string OnChildActivedInternalMethod = "OnChildActived_PureMessageInternal";
    /// <summary>
    /// In this message widgets sending message about mouse wheel event
    /// </summary>
    public const string OnChildMouseWheelInternalMethod = "OnMouseWheel_PureMessageInternal";
    /// <summary>
    /// This postfix added to each message from widget on activate, click or etc
    /// </summary>
    public const string MessagePostfix = "PureMessage";
    /// <summary>
    /// Message sent to the GI App object on click
    /// </summary>
    public const string ButtonClicked = "ButtonClicked";
    /// <summary>
    /// GI App object to recieve messages
    /// </summary>
    private static GameObject App;
    #endregion

    #region Statics
    /// <summary>
    /// Static counter for widgets
    /// </summary>
    private static int m_widgetCounter = 0;

    public static string WidgetName = "Widget";
    /// <summary>
    /// Get all widgets count
    /// </summary>
    public static int GetWidgetCount()
    {
      return m_widgetCounter;
    }

    /// <summary>
    /// Static hooks shared by every widget; each fires after the widget's own per-instance callback
    /// of the same kind.
    /// </summary>
    public static OnPureWidgetClicked OnWidgetClicked;
    public static OnPureWidgetClicked OnWidgetActived;
    public static OnPureWidgetClicked OnWidgetReleased;
    public static OnPureWidgetClicked OnWidgetHover;
    public static OnPureWidgetClicked OnWidgetOut;
    /// <summary>
    /// Read in OnEnable and OnDisable only while playing, to create or destroy the trigger debug
    /// overlay.
    /// </summary>
    public static bool DebugTriggers = false;

  #endregion

    #region MONO API
    protected virtual void Awake()
    {
      // InitContent runs here, before Start, so the matching state child is already shown when the
      // first frame renders.
      InitContent();
    }

    protected virtual void Start()
    {
      // Start and Reset both call Init, so the layer move happens at runtime and when the script
      // is attached in the editor.
      Init();
    }

    void OnLevelWasLoaded()
    {
    }

    protected virtual void OnDestroy()
    {
      m_widgetCounter--;
    }

    protected virtual void OnEnable()
    {
      // Seeds the cached Active value with true on the first enable only; after that Active keeps
      // its own value.
      CheckStateForFirstInitWithValue(true);

      // Creates the overlay only if the flag is on and no overlay was made yet, so repeated
      // enables do not make copies.
      if(DebugTriggers && !debugInfoEnabled && Application.isPlaying == true){
        UpdateDebugInfo();
      }
    }

    protected virtual void OnDisable()
    {
      CheckStateForFirstInitWithValue(false);

      // If DebugTriggers was switched off while an overlay exists, disabling the widget lets
      // UpdateDebugInfo destroy it.
      if(DebugTriggers == false && debugInfoEnabled == true && Application.isPlaying == true){
        UpdateDebugInfo();
      }
    }

    /// <summary>
    /// Script attach or changed in editor
    /// </summary>
    protected virtual void Reset()
    {
      Init();
    }


    private void Init()
    {
      if(this.gameObject.layer == LayerMask.NameToLayer(DEFAULT_LAYER_NAME)){
        this.gameObject.layer = LayerMask.NameToLayer(PURE_GUI_LAYER_NAME);
      }
    }

    #endregion

    #region UI methods to use in editor
    /// <summary>
    /// Logical active flag, which can differ from gameObject.activeSelf while a motion is running;
    /// the second field makes sure it is seeded only once.
    /// </summary>
    private bool m_isActive;
    private bool m_activeStateInited;

    /// <summary>
    /// Both accessors seed the cache first. The setter acts only on a real change, and it raises
    /// ActiveStateChange after the show or hide has started.
    /// </summary>
    public virtual bool Active
    {
      get
      {
        CheckStateForFirstInit();
        return m_isActive; 
      }
      set
      {
        CheckStateForFirstInit();
        if(m_isActive != value)
        {
          m_isActive = value;
          if(MotionBehaviour == null)
          {
            gameObject.SetActive(value);
          } else{
            // When a motion behaviour exists, the GameObject is not toggled here; the LogicShow or
            // LogicHide motion is started instead.
            MotionBehaviour._StartMotion(value ? MOTION_TYPE_ENUM.LogicShow :  MOTION_TYPE_ENUM.LogicHide);
          }

          if(ActiveStateChange != null){
            ActiveStateChange(this);
          }
        }
      }
    }

    /// <summary>
    /// Seeds from activeSelf when Active is read before any OnEnable or OnDisable has run.
    /// </summary>
    private void CheckStateForFirstInit()
    {
      if(m_activeStateInited == false){
        m_activeStateInited = true;
        m_isActive = gameObject.activeSelf;
      }
    }

    /// <summary>
    /// Seeds from a caller-given value: OnEnable passes true and OnDisable passes false.
    /// </summary>
    private void CheckStateForFirstInitWithValue(bool in_value)
    {
      if(m_activeStateInited == false){
        m_activeStateInited = true;
        m_isActive = in_value;
      }
    }    

    public string Name{
      get{return this.name;}
      set{this.name = value;}
    }

    private bool m_isVisible = true;

    /// <summary>
    /// Shows or hides the widget's renderers and its children's, leaving the widget active.
    /// </summary>
    public bool Visible
    {
      get { return m_isVisible; }
      set
      {
        m_isVisible = value;
        // Passing true includes inactive children, so state objects that are hidden now keep the
        // chosen renderer setting when they are later activated. The widget's own renderer is
        // included too.
        foreach (Renderer childRenderer in GetComponentsInChildren<Renderer>(true))
        {
          childRenderer.enabled = value;
        }
      }
    }

    private BoxCollider trigger;

    /// <summary>
    /// Reads true whenever any BoxCollider is on this object, even one not added here. Setting true
    /// reuses or adds one and marks it as a non-editable trigger. Setting false destroys it at
    /// once, which also works in edit mode. Both branches then ask the transform to update the
    /// collider.
    /// </summary>
    public bool IsTriggerEnable
    {
      get
      {
        CheckBoxCollider();

        return trigger != null;
      }
      set
      {
        CheckBoxCollider();

        if (value == true)
        {
          if (trigger == null)
          {
            trigger = gameObject.AddComponent<BoxCollider>();
          }
          trigger.isTrigger = true;
          trigger.hideFlags = HideFlags.NotEditable;
        }
        else if(trigger != null)
        {
          // After DestroyImmediate, Unity's equality treats the field as null, so the next
          // CheckBoxCollider looks the collider up again.
          DestroyImmediate(trigger);
        }
        Transform.UpdateCollider();
      }
    }

    /// <summary>
    /// Lazy lookup: a collider added by other code is picked up on the next access.
    /// </summary>
    private void CheckBoxCollider()
    {
      if(trigger == null){
        trigger = GetComponent<BoxCollider>();
      }
    }
      
    public virtual SoundTags SoundTag
    {
      get
      {
        return _soundtag;
      }
      set
      {
        _soundtag = value;
      }
    }
    /// <summary>
    /// Backing field for SoundTag, serialized so the inspector value persists.
    /// </summary>
    [SerializeField]
    private SoundTags _soundtag;

    /// <summary>
    /// The four overflow and offset setters refresh the collider only when the value really
    /// changes. The debug overlay also reads them: overflow grows the overlay and offsets place it.
    /// </summary>
    [SerializeField]
    private float triggerOverflowX = 0f;
    public float TriggerOverflowX
    {
      get{return triggerOverflowX;}
      set{
        if(triggerOverflowX != value){
          triggerOverflowX = value;

          Transform.UpdateCollider();
        }
      }
    }

    [SerializeField]
    private float triggerOverflowY = 0f;
    public float TriggerOverflowY
    {
      get{return triggerOverflowY;}
      set{
        if(triggerOverflowY != value){
          triggerOverflowY = value;

          Transform.UpdateCollider();
        }
      }
    }

    [SerializeField]
    private float triggerOffsetX = 0f;
    public float TriggerOffsetX
    {
      get{return triggerOffsetX;}
      set{
        if(triggerOffsetX != value){
          triggerOffsetX = value;

          Transform.UpdateCollider();
        }
      }
    }

    [SerializeField]
    private float triggerOffsetY = 0f;
    public float TriggerOffsetY
    {
      get{return triggerOffsetY;}
      set{
        if(triggerOffsetY != value){
          triggerOffsetY = value;

          Transform.UpdateCollider();
        }
      }
    }

    public bool _setTriggerSettingsToZeroForCanvasVersion = true;
    public bool SetTriggerSettingsToZeroForCanvasVersion
    {
      get{ return _setTriggerSettingsToZeroForCanvasVersion;}
      set{
        _setTriggerSettingsToZeroForCanvasVersion = value;
      }
    }

    ////=============RectUI=========================
    public virtual Vector2 GetSizeBySpriteOrDefault()
    {
      // Takes the size from the NormalState's exSprite, or else its exSpriteBorder, as Size times
      // scale, but only when that renderer has a texture. Otherwise it uses the transform's Width
      // and Height. The result is swapped for quarter turns. Example: Size (100,40) with scale
      // (2,1) at 90 degrees gives (200,40), swapped to (40,200).
      Vector2 nativeSizeResult = new Vector2();
      Vector2 imagedefaultSize = new Vector2(Transform.Width, Transform.Height);

      
      // With no normal state the transform size is used, with this object's rotation.
      if(NormalState == null){
        nativeSizeResult = InvertSizeByRotation(imagedefaultSize, this.gameObject.transform.eulerAngles.z);
        return nativeSizeResult;
      }
      exSprite img = this.NormalState.GetComponent<exSprite>();
      
      if(img != null)
      {
        Vector2 size = new Vector2(img.Size.x * img.scale.x, img.Size.y*img.scale.y);
        if(HasTexture(img.renderer) == false){
          // With no texture, the default transform size is used, but with the sprite object's
          // rotation, not the widget's.
          nativeSizeResult = InvertSizeByRotation(imagedefaultSize, img.gameObject.transform.eulerAngles.z);
        } else {
          nativeSizeResult = InvertSizeByRotation(size, img.gameObject.transform.eulerAngles.z);
        }
      } else 
      {
        exSpriteBorder imgb = this.NormalState.GetComponent<exSpriteBorder>();
        if(imgb != null)
        {
          Vector2 size = new Vector2(imgb.Size.x*imgb.scale.x, imgb.Size.y*imgb.scale.y);
          if(HasTexture(imgb.renderer) == false){
            nativeSizeResult = InvertSizeByRotation(imagedefaultSize, imgb.gameObject.transform.eulerAngles.z);
          } else {
            nativeSizeResult = InvertSizeByRotation(size, imgb.gameObject.transform.eulerAngles.z);
          }
        } else {
          nativeSizeResult = InvertSizeByRotation(imagedefaultSize, this.gameObject.transform.eulerAngles.z);
        }
      }
      
      return nativeSizeResult;
    }

    private bool HasTexture(Renderer renderer)
    {
      if(renderer == null || renderer.material == null || renderer.material.mainTexture == null)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Rounds the angle to whole degrees and swaps width and height only for 90, 270 and -90.
    /// Example: 270.3 rounds to 270 and swaps; 180 or 45 keep the order.
    /// </summary>
    private static Vector2 InvertSizeByRotation(Vector2 size, float zAngle)
    {

      if(zAngle == 0)
      {
        return new Vector2(size.x, size.y);
      }

      int angle = Mathf.RoundToInt(zAngle);
      if(angle == 90f || angle == 270 || angle == -90f)
      {
        return new Vector2(size.y, size.x);
      } else {
        return new Vector2(size.x, size.y);
      }
    }

    private void ControlTriggerOffsetsAndOverflowForCanvasVersion()
    {
    }
    ////=============RectUI=========================

    public BoxCollider TriggerCollider
    {
      // May return null when no BoxCollider exists; this getter never adds one.
      get
      {
        CheckBoxCollider();

        return trigger;
      }
    }

    [SerializeField]
    private PureAnimation animationComponent;
    public PureAnimation AnimationComponent
    {
      // Returns null whenever UseAnimation is off, even if a component is still referenced.
      get
      {
        if (useAnimation == false)
          return null;
        return animationComponent;
      }
      set
      { 
        animationComponent = value;
      }
    }

    public bool UseAnimation
    {
      get
      {
        return useAnimation;
      }
      // Turning it on reuses an existing PureAnimation or adds one. Turning it off destroys the
      // referenced component, or else the first one found on the object. Nothing happens if the
      // value is unchanged.
      set
      {
        if (useAnimation != value)
        {
          useAnimation = value;
          if (useAnimation == true)
          {
            animationComponent = this.gameObject.GetComponent<PureAnimation>();
            if (animationComponent == null)
            {
              animationComponent = this.gameObject.AddComponent<PureAnimation>();
            }
          }
          else
          {
            if (animationComponent == null)
            {
              animationComponent = this.gameObject.GetComponent<PureAnimation>();
              if (animationComponent != null)
              {
                DestroyImmediate(animationComponent);
              }
            }
            else
            {
              // Destroyed right away so the editor sees the change; Unity's equality then treats
              // the field as null.
              DestroyImmediate(animationComponent);

            }
          }
        }
      }
    }

    [SerializeField]
    private bool useAnimation;

    /// <summary>
    /// Disable widget. Widgets in this state will not react anyway for user input.
    /// </summary>
    public bool Enabled
    {
      get
      {
        return isEnabled;
      }
      // Only a real change refreshes visuals. Going false puts SetupVisualState in its disabled
      // branch, which also clears the pressed and released flags.
      set
      {
        if (isEnabled != value)
        {
          isEnabled = value;
          SetupVisualState();
        }
      }
    }
    #endregion

    #region PureGUI Logic

    #region Debug information
    /// <summary>
    /// Overlay sprite made from the camera's DebugInfoTrigger prefab; the flag records that it
    /// exists.
    /// </summary>
    PureSprite debugInfo;
    bool debugInfoEnabled = false;

    #endregion



    #region WidgetState
    /// <summary>
    /// Stays null until TryCreateEffectInfo runs; the highlight and grayscale code relies on it.
    /// </summary>
    private PureWidgetEffectInfo m_pureWidgetEffectInfo;

  	protected PureState normalState;
    /// <summary>
    /// Last value assigned through the NormalState setter, so UpdateTransform runs only when that
    /// value really changes.
    /// </summary>
    protected PureState cachedNormalState;
  	protected PureState activeState;
  	protected PureState disabledState;
  	
  	protected PureState onNormalState;
  	protected PureState onActiveState;
  	protected PureState onDisabledState;

		/// <summary>
		/// Becomes None inside DisableStates and is then set to the state just shown.
		/// </summary>
		protected WIDGET_VISUAL_STATE_ENUM m_currentVisualState;
    protected bool isEnabled = true;
    #endregion


    #region Widget logic API

    #region Properties
    /// <summary>
    /// Reads and writes only the normal state's color. With no normal state it reads black and
    /// writes are ignored.
    /// </summary>
    public Color Color
    {
      get
      {
        if(NormalState != null){
          return NormalState.Color;
        }
        return Color.black;
      }
      set
      {
        if(NormalState != null)
        NormalState.Color = value;
      }
    }

    #endregion

    /// <summary>
    /// Normal state for widget. This state used by default.
    /// If widget is IsWidgetSupportTogle():
    ///   Widget switch to OnNormalState state on first tap.
    /// If other states can not to display this state displayed.
    /// </summary>
    public PureState NormalState
    {
      get
      {
        // The first access to any state property scans the children once.
        TryFillChildStates();
        return normalState;
      }
      set
      {
        normalState = value;
        if(normalState != cachedNormalState){
          Transform.UpdateTransform();
          cachedNormalState = normalState;
        }
      }
    }

    /// <summary>
    /// State that widget must switch on click event
    /// If widget is IsWidgetSupportTogle():
    ///   Widget switch to OnActiveState state on first tap.
    /// If this state off other states will be display but not to be active.
    /// </summary>
    public PureState ActiveState
    {
      get {TryFillChildStates(); return activeState; }
      set {activeState = value; }
    }

    /// <summary>
    /// State that may widget when it disabled
    /// </summary>
    public PureState DisabledState
    {
      get {TryFillChildStates(); return disabledState; }
      set {disabledState = value; }
    }
    /// <summary>
    /// Active and selected state for widget
    /// </summary>
    public PureState OnNormalState
    {
      get {TryFillChildStates(); return onNormalState; }
      set {onNormalState = value; }
    }

    /// <summary>
    /// Active state for widget after second tap
    /// </summary>
    public PureState OnActiveState
    {
      get {TryFillChildStates(); return onActiveState; }
      set {onActiveState = value; }
    }

    /// <summary>
    /// State that widget show when selection is off but marked logic state is on
    /// </summary>
    public PureState OnDisabledState
    {
      get {TryFillChildStates(); return onDisabledState; }
      set {onDisabledState = value; }
    }

    protected void InitContent()
    {
      // States are filled first so InitContentImpl overrides can see them; then one state is
      // shown.
      TryFillChildStates();
      InitContentImpl();
      SetupVisualState();
      ControlTriggerOffsetsAndOverflowForCanvasVersion();
    }

    protected virtual void InitContentImpl()
    {

    }

  /// <summary>
  /// One-shot flag. Children added or renamed later are not found again; use the setters or
  /// SetupState for those.
  /// </summary>
  private bool needFillChildStates = true;
  protected void TryFillChildStates()
  {
    if(!needFillChildStates)
      return;
    needFillChildStates = false;

    // Scans direct children only and matches exact names. If two children share a name, the later
    // one wins. A matching child without a PureState sets that slot to null. Every child, matched
    // or not, is also passed to TryFillChildStatesImpl.
    Transform mTransform = this.transform;
    int childrenCount = mTransform.childCount;
    for (int it = 0; it < childrenCount; it++)
    {
      Transform child = mTransform.GetChild(it);
        switch(child.name)
        {
          
          case "_NormalState":
          normalState = child.GetComponent<PureState>();
          break;
          case "_ActiveState":
          activeState = child.GetComponent<PureState>();
          break;
          case "_DisabledState":
          disabledState = child.GetComponent<PureState>();
          break;
          case "_OnNormalState":
          onNormalState = child.GetComponent<PureState>();
          break;
          case "_OnActiveState":
          onActiveState = child.GetComponent<PureState>();
          break;
          case "_OnDisabledState":
          onDisabledState = child.GetComponent<PureState>();
          break;
      }    
      TryFillChildStatesImpl(child);
    }
  }

  /// <summary>
  /// Hook for subclasses to pick up their own named children during the same scan.
  /// </summary>
  protected virtual void TryFillChildStatesImpl(Transform in_childTransform)
  {

  }

//Event
    public PureCallback Clicked;
    /// <summary>
    /// Per-instance callbacks, called with this widget and invoked before the static hooks.
    /// </summary>
    public PureCallback Actived;
    public PureCallback Released;
	public PureCallback Hover;
	public PureCallback Out;
    public PureCallback ActiveStateChange;
    /// <summary>
    /// Raised with the old and new visual state before the switch; the two can be equal when the
    /// same state is shown again.
    /// </summary>
    public OnPureWidgetStateChange PureWidgetStateChange;

    /// <summary>
    /// The old value is m_currentVisualState as it was before DisableStates reset it.
    /// </summary>
    private void OnVisualStateChanged(WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
    {
      if(PureWidgetStateChange != null){
        PureWidgetStateChange(this, in_fromState, in_toState);
      }
    }

    #region Logic for visualisation
    /// <summary>
    /// Setup and runt visual state form logic field:
    ///  isActived.
    ///  isMarked.
    ///  isEnabled.
    /// </summary>
    protected void SetupVisualState(){
      // Priority is pressed, then enabled, then disabled. In each branch the marked state is used
      // only if the widget supports toggling and is toggled. A missing marked state does not fall
      // back to the unmarked one. Example: a toggled, pressed toggle with no OnActiveState leaves
      // state null, so nothing changes.
      PureState state = null;
      WIDGET_VISUAL_STATE_ENUM state_enum = m_currentVisualState;
      if( isActived )
      {
        if(IsWidgetSupportTogle() == true && isToggled == true){
          if(OnActiveState != null){
            state = OnActiveState;
            state_enum = WIDGET_VISUAL_STATE_ENUM.ActiveMarked;
          }
        } else if(ActiveState != null){
          state = ActiveState;
          state_enum = WIDGET_VISUAL_STATE_ENUM.Active;
        }
      } else if(isEnabled){
        if(IsWidgetSupportTogle() == true && isToggled == true){
          if(OnNormalState != null){
            state = OnNormalState;
            state_enum = WIDGET_VISUAL_STATE_ENUM.NormalMarked;
          }
        } else if(NormalState != null)
        {
          state = NormalState;
          state_enum = WIDGET_VISUAL_STATE_ENUM.Normal;
        }
      } else {
        // A disabled widget cannot stay pressed or released, so both flags are cleared here.
        isActived = isReleased = false;
        if(IsWidgetSupportTogle() == true && isToggled == true)
        {
          if(OnDisabledState != null)
          {
            state = OnDisabledState;
            state_enum = WIDGET_VISUAL_STATE_ENUM.DisableMarked;
          }
        } else if(DisabledState != null)
        {
          state = DisabledState;
          state_enum = WIDGET_VISUAL_STATE_ENUM.Disable;
        }
      }
      
      // If no suitable state exists, the current visuals, the recorded state and the event are all
      // left untouched.
      if(state != null){
        OnVisualStateChanged(m_currentVisualState, state_enum);

        DisableStates();
        state.gameObject.SetActive(true);

        m_currentVisualState = state_enum;
      }
    }
		
		/// <summary>
		/// Sets the three flags directly, bypassing the Enabled setter, and always re-runs
		/// SetupVisualState. The marked values have a visible effect only when IsWidgetSupportTogle
		/// returns true. None or any other value leaves the flags as they are, except that
		/// isReleased is cleared.
		/// </summary>
		public void SetWidgetLogicState(WIDGET_VISUAL_STATE_ENUM in_state)
		{
	    isReleased = false;
			switch(in_state)
			{
			case WIDGET_VISUAL_STATE_ENUM.Normal:
				isEnabled = true;
				isActived = false;
				isToggled = false;
				break;
			case WIDGET_VISUAL_STATE_ENUM.Active:
				isEnabled = true;
				isActived = true;
				isToggled = false;
				break;
			case WIDGET_VISUAL_STATE_ENUM.Disable:
				isEnabled = false;
				isActived = false;
				isToggled = false;
				break;
			case WIDGET_VISUAL_STATE_ENUM.NormalMarked:
				isEnabled = true;
				isActived = false;
				isToggled = true;
				break;
			case WIDGET_VISUAL_STATE_ENUM.ActiveMarked:
				isEnabled = true;
				isActived = true;
				isToggled = true;
				break;
			case WIDGET_VISUAL_STATE_ENUM.DisableMarked:
				isEnabled = false;
				isActived = false;
				isToggled = true;
				break;
			default:
				break;
			}
			SetupVisualState();
		}

    /// <summary>
    /// Subclasses return true to make clicks flip isToggled and to use the marked states.
    /// </summary>
    protected virtual bool IsWidgetSupportTogle(){return false;}

    /// <summary>
    /// Hides all six states so that exactly one is active afterwards.
    /// </summary>
    private void DisableStates(){
      if(NormalState != null)NormalState.gameObject.SetActive(false);
      if(ActiveState != null)ActiveState.gameObject.SetActive(false);
      if(DisabledState != null)DisabledState.gameObject.SetActive(false);
      if(OnNormalState != null)OnNormalState.gameObject.SetActive(false);
      if(OnActiveState != null)OnActiveState.gameObject.SetActive(false);
      if(OnDisabledState != null)OnDisabledState.gameObject.SetActive(false);
      m_currentVisualState = WIDGET_VISUAL_STATE_ENUM.None;
    }

    #endregion

    /// <summary>
    /// When debugging, this makes the overlay once, if a collider exists, and starts the coroutine
    /// that fits it. When not debugging, it destroys any overlay.
    /// </summary>
    private void UpdateDebugInfo()
    {
      if(DebugTriggers)
      {
        CheckBoxCollider();

        if (trigger != null)
        {
          if(debugInfo == null){
            debugInfo = (PureSprite)Instantiate(PureCamera.Instance.DebugInfoTrigger);
          debugInfo.name = "PureDebugInfo." + "DebugTrigger";
            debugInfo.hideFlags = HideFlags.HideAndDontSave;
            debugInfoEnabled = true;
          }
          this.StartCoroutine("UpdateDebugInfoRoutine");
        }
      } else {
        if(debugInfo != null){
          Destroy(debugInfo.gameObject);
        }
        debugInfoEnabled = false;
      }
    }

    /// <summary>
    /// Waits one frame, then parents the overlay under the widget. It adds the overflow to the
    /// overlay's dimension, places it at the trigger offsets, and sets its world z one unit below
    /// the widget's.
    /// </summary>
    private IEnumerator UpdateDebugInfoRoutine()
    {
      yield return null;
      if(debugInfo != null){
        debugInfo.transform.parent = transform;
        debugInfo.Transform.Dimension += new Vector2(TriggerOverflowX, TriggerOverflowY);

        Vector3 newPosition = new Vector3(triggerOffsetX, triggerOffsetY, debugInfo.Transform.Depth);
        debugInfo.Transform.PositionXYZ = newPosition;

        debugInfo.transform.position = new Vector3(debugInfo.transform.position.x, debugInfo.transform.position.y, this.transform.position.z - 1);
      }
    }

    /// <summary>
    /// Looks for a direct child with this name and takes its PureState. If the slot is still null,
    /// it creates a named child at local zero. A child found without a PureState leads to a second,
    /// new child with the same name. InitSelf runs on whatever state results.
    /// </summary>
    protected PureState SetupState(ref PureState state, string stateName)
    {
      Transform t = this.transform.FindChild(stateName);
      if(t != null)
        state = t.GetComponent<PureState>();

      if(state == null){
        state = new GameObject(stateName).AddComponent<PureState>();
        state.transform.parent = this.transform;
        state.transform.localPosition = Vector3.zero;
        if(state.transform.parent != transform){
          DestroyImmediate(state.gameObject);
        }
      }
      state.InitSelf();
      return state;
    }

    /// <summary>
    /// Returns false while a snapshot is animating. It walks up the PureTransform parents and stops
    /// at the first widget, including this one, that has BlockClickedMessage. Only on reaching the
    /// root does it fire Clicked, OnWidgetClicked, the root message, ButtonClicked and the parent
    /// notification, and return true. Example: button, then a blocking panel, then root gives false
    /// and no callbacks.
    /// </summary>
    public bool SendClickedMessage()
    {
      if(PureCamera_Snapshot.IsAnimating){
        return false;
      }
      bool bPassToRoot = false;
      PureTransform currentTransform = Transform;
      while ( currentTransform != null )
      {
        if(currentTransform.Widget.BlockClickedMessage == true)
        {
          break;
        }

        if (currentTransform.Parent == null)
        {
          if (Clicked != null)Clicked(this);
          if (OnWidgetClicked != null){
            OnWidgetClicked(this);
          }
          currentTransform.gameObject.SendMessage(ClickedMessage + "_" + MessagePostfix, this, SendMessageOptions.DontRequireReceiver);

          // The lookup result is cached statically. Until a "GIApp" object is found,
          // GameObject.Find runs again on each click.
          if(App == null)
            App = GameObject.Find("GIApp");
          if(App != null){
            App.gameObject.SendMessage(ButtonClicked, this, SendMessageOptions.DontRequireReceiver);
          }
          
          PureTransformHelper.SentMessageToParents(Transform, OnChildClickedInternalMethod);
          bPassToRoot = true;
        }
        currentTransform = currentTransform.Parent;
      }
      return bPassToRoot;
    }

    /// <summary>
    /// Ignored while disabled. The toggle flips before the click is sent, so it flips even if the
    /// click is then blocked. When the click does not reach the root, the same input is treated as
    /// a release, but OnWidgetReleased is not fired here.
    /// </summary>
    protected void OnClickedGUI_Reciever()
    {
      if(isEnabled == false)
        return;
      isActived = false;

      bool bPassToRoot = false;
      if(isReleased == false)
      {
        if(IsWidgetSupportTogle() == true)
        {
          isToggled = !isToggled;
        }

        bPassToRoot = SendClickedMessage();
      }

      if(bPassToRoot == false){
        if (Released != null)Released(this);
        if(string.IsNullOrEmpty(ReleasedMessage) == false)
        PureTransformHelper.GetRoot(Transform).gameObject.SendMessage(ReleasedMessage + "_" + MessagePostfix, this, SendMessageOptions.DontRequireReceiver);
        
        PureTransformHelper.SentMessageToParents(Transform, OnChildReleasedInternalMethod);
      }
        
      SetupVisualState();
    }

    /// <summary>
    /// Send to self and parents message on mouse wheel event
    /// </summary>
    protected void OnMouseWheel_Reciever(float offset)
    {
      if(isEnabled == false)
        return;

      PureTransformHelper.SendMessageToParents(Transform, OnChildMouseWheelInternalMethod, offset);
    }

    /// <summary>
    /// Press path: marks the widget pressed, notifies callbacks, the root when ActivedMessage is
    /// set, and the parents, then shows the active state.
    /// </summary>
    protected void OnActiveGUI_Reciever()
    {
      if(isEnabled == false)
        return;
      isActived = true;

      if (Actived != null)Actived(this);
      if (OnWidgetActived != null){
        OnWidgetActived(this);
      }

      if(string.IsNullOrEmpty(ActivedMessage) == false)
      PureTransformHelper.GetRoot(Transform).gameObject.SendMessage(ActivedMessage + "_" + MessagePostfix, this, SendMessageOptions.DontRequireReceiver);

      PureTransformHelper.SentMessageToParents(Transform, OnChildActivedInternalMethod);
      SetupVisualState();
    }

    /// <summary>
    /// Release path: clears pressed and released, notifies instance and static callbacks, the root
    /// and the parents, then refreshes visuals.
    /// </summary>
    protected void OnDeactiveGUI_Reciever()
    {
      if(isEnabled == false)
        return;
      isActived = false;
      isReleased = false;

      if (Released != null)Released(this);
      if (OnWidgetReleased != null){
        OnWidgetReleased(this);

      }

      if(string.IsNullOrEmpty(ReleasedMessage) == false)
        PureTransformHelper.GetRoot(Transform).gameObject.SendMessage(ReleasedMessage + "_" + MessagePostfix, this, SendMessageOptions.DontRequireReceiver);


      PureTransformHelper.SentMessageToParents(Transform, OnChildReleasedInternalMethod);



      SetupVisualState();
    }

    /// <summary>
    /// Hover only starts the highlight logic and fires callbacks; it sends no message and leaves
    /// the visual state as it is.
    /// </summary>
    protected void OnHoverGUI_Reciever()
    {
      if(isEnabled == false)
        return;
      isHovered = true;
      StartHoverLogicForSelf();
	    if (Hover != null)Hover(this);
      if (OnWidgetHover != null){
        OnWidgetHover(this);
      }
    }

    /// <summary>
    /// Ends hover, fires callbacks, sends OutMessage to the root when it is set, and refreshes
    /// visuals.
    /// </summary>
    protected void OnOutGUI_Reciever()
    {
      if(isEnabled == false)
        return;
      isHovered = false;
      FinishHoverLogicForSelf();
    	if (Out != null)Out(this);
      if (OnWidgetOut != null){
        OnWidgetOut(this);
      }

      if(string.IsNullOrEmpty(OutMessage) == false)
      PureTransformHelper.GetRoot(Transform).gameObject.SendMessage(OutMessage + "_" + MessagePostfix, this, SendMessageOptions.DontRequireReceiver);



      SetupVisualState();
    }

    /// <summary>
    /// Static entry point that lets outside code run the protected per-widget hover update.
    /// </summary>
    public static void UpdateHoverLogicForCamera(PureWidget in_widget)
    {
      in_widget.UpdateHoverLogicForSelf();
    }

    #endregion

    #endregion


    #region PureGUI Logic

    #region Logic fields
    /// <summary>
    /// Flags read by SetupVisualState: pressed, released, toggled, and pointer over the widget.
    /// </summary>
    protected bool isActived;
    protected bool isReleased;
    protected bool isToggled;
    protected bool isHovered;
    #endregion

    #region Logic blockers
    /// <summary>
    /// If this value TRUE widget not broadcast it ClickedMessage 
    /// </summary>
    public bool BlockClickedMessage;
    /// <summary>
    /// If Value is TRUE widget generate [and send] Clicked message even if released state not needed for widget.
    /// </summary>
    public bool GenerateClickedMessageEvenIfOutOfWidgetReleased;
    #endregion


    /// <summary>
    /// Null until TryCreateEffectInfo has run.
    /// </summary>
    public PureWidgetEffectInfo GetPureWidgetEffectInfo()
    {
      return m_pureWidgetEffectInfo;
    }

    /// <summary>
    /// The first call builds the info and collects the state materials. It stores one material's
    /// shader as the native shader to restore later. It returns false only on that first call when
    /// no materials exist; later calls see the info already exists and return true.
    /// </summary>
    protected bool TryCreateEffectInfo()
    {
      if(m_pureWidgetEffectInfo == null)
      {
        m_pureWidgetEffectInfo = new PureWidgetEffectInfo();
        ResetStateMaterialDictionary();
        if(m_pureWidgetEffectInfo.m_stateMaterialDictionary.Count > 0)
        {
          Dictionary<PureState, Material>.ValueCollection.Enumerator materialEnumerator = 
            m_pureWidgetEffectInfo.m_stateMaterialDictionary.Values.GetEnumerator();
          materialEnumerator.MoveNext();
          m_pureWidgetEffectInfo.m_nativeShader = materialEnumerator.Current.shader;
        } else {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Clear shared shaders and load from states
    /// </summary>
    private void ResetStateMaterialDictionary()
    {
      // Dictionary.Add throws if the same PureState object fills two slots.
      m_pureWidgetEffectInfo.m_stateMaterialDictionary.Clear();

      AddStateMaterialElement(NormalState);
      AddStateMaterialElement(ActiveState);
      AddStateMaterialElement(DisabledState);
      AddStateMaterialElement(OnNormalState);
      AddStateMaterialElement(OnActiveState);
      AddStateMaterialElement(OnDisabledState);
    }

    private void AddStateMaterialElement(PureState in_state)
    {
      if(in_state != null)
      {
        // Every non-null state must carry a MeshRenderer. Renderer.material gives this renderer
        // its own material instance, so the shader swaps below affect only this widget.
        Material mat = in_state.gameObject.GetComponent<MeshRenderer>().material;
        if(mat != null)
        {
          m_pureWidgetEffectInfo.m_stateMaterialDictionary.Add(in_state, mat);
        }
      }
    }

    /// <summary>
    /// Only when the highlight manager is enabled does this prepare effect info and register the
    /// widget for per-frame highlight updates.
    /// </summary>
    protected virtual void StartHoverLogicForSelf()
    {
      if(PureCamera.Instance.GetHighlightMgr().HighlightEnable == true)
      {
        TryCreateEffectInfo();
        PureCamera.Instance.GetHighlightMgr().AddWidgetForUpdateLogic(this);
      }
    }

  	protected virtual void FinishHoverLogicForSelf()
    {

    }

    /// <summary>
    /// Update self highlight value
    /// </summary>
    protected virtual void UpdateHoverLogicForSelf()
    {
    }

    /// <summary>
    /// Requires the effect info to exist already, as StartHoverLogicForSelf or the grayscale setter
    /// ensures.
    /// </summary>
    public void SetHighlightValueForStates(float in_highlightValue)
    {
      m_pureWidgetEffectInfo.m_currentHiglightValue = in_highlightValue;
      UpdateWidgetMaterialEffect();
    }

    /// <summary>
    /// Creates the effect info first, so this can be called without any prior hover.
    /// </summary>
    public virtual void SetGrayscalesValueForStates(bool in_grayscaleEnable)
    {
      TryCreateEffectInfo();

      m_pureWidgetEffectInfo.m_isGrayscaleEffectOn = in_grayscaleEnable;
      UpdateWidgetMaterialEffect();
    }

    /// <summary>
    /// The effect is on when highlight is at least 0.01 or grayscale is on. Shaders are swapped
    /// only when that on/off status changes, and values are pushed only while it is on. Example:
    /// highlight 0.3 with grayscale off uses the highlight shader with values 0.3 and 0. Highlight
    /// 0.005 with grayscale off restores the native shader.
    /// </summary>
    private void UpdateWidgetMaterialEffect()
    {
      bool effectIsWork = m_pureWidgetEffectInfo.m_currentHiglightValue >= 0.01f || m_pureWidgetEffectInfo.m_isGrayscaleEffectOn == true;

      if(m_pureWidgetEffectInfo.m_effectMaterialEnable == false)
      {
        if(effectIsWork == true)
        {
          Shader shader = PureCamera.Instance.GetHighlightMgr().GetHiglightShader();
          foreach(KeyValuePair<PureState, Material> kvp in m_pureWidgetEffectInfo.m_stateMaterialDictionary)
          {
            kvp.Value.shader = shader;
          }
          m_pureWidgetEffectInfo.m_effectMaterialEnable = true;
        }
      } else {
        if(effectIsWork == false)
        {
          foreach(KeyValuePair<PureState, Material> kvp in m_pureWidgetEffectInfo.m_stateMaterialDictionary)
          {
            kvp.Value.shader = m_pureWidgetEffectInfo.m_nativeShader;
          }
          m_pureWidgetEffectInfo.m_effectMaterialEnable = false;
        }
      }
      

      if(m_pureWidgetEffectInfo.m_effectMaterialEnable == true)
      {
        int highlightShaderPropertyID = PureCamera.Instance.GetHighlightMgr().HiglightValueShaderPropID;
        int grayscaleShaderPropertyID = PureCamera.Instance.GetHighlightMgr().GrayscaleValueShaderPropID;
        
        foreach(KeyValuePair<PureState, Material> kvp in m_pureWidgetEffectInfo.m_stateMaterialDictionary)
        {
          kvp.Value.SetFloat(highlightShaderPropertyID, m_pureWidgetEffectInfo.m_currentHiglightValue);
          kvp.Value.SetFloat(grayscaleShaderPropertyID, m_pureWidgetEffectInfo.m_isGrayscaleEffectOn == true ? 1f : 0f);
        }
      }
    }

    /// <summary>
    /// Overridable per-state flags, all true in this class.
    /// </summary>
    protected virtual bool IsNeedNormalState()
    {
      return true;
    }
    protected virtual bool IsNeedActiveState()
    {
      return true;
    }
    protected virtual bool IsNeedDisableState()
    {
      return true;
    }
    protected virtual bool IsNeedMarkedNormalState()
    {
      return true;
    }
    protected virtual bool IsNeedMarkedActiveState()
    {
      return true;
    }
    protected virtual bool IsNeedMarkedDisableState()
    {
      return true;
    }

    /// <summary>
    /// Empty hook that subclasses override to react to their own size changes.
    /// </summary>
    public virtual void OnSelfDimensionChange()
    {
    }
    #endregion
  }
}
