/*
 * Drives one selectable tile in a list of base layouts: its screenshot texture, its selection
 * highlight animation, its title and centre labels, and an arrow shown in copy mode. Static
 * delegates link every tile. Setting Selected to true broadcasts OnSelected, and every other
 * subscribed tile with the same MilitaryLayoutItem value deselects itself. Changing the static
 * CurrentMode broadcasts OnModeChanged, so each tile refreshes its arrow and labels. The arrow's
 * Idle animation time is also shared statically, so arrows shown later start in step with the
 * others.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

public class UIManageBaseItem : MonoBehaviour
{
    public enum Mode
    {
        Normal,
        Copy
    }

    /// <summary>
    /// These delegates are static and shared by all tiles; each tile subscribes once through
    /// SubscribeToEvents.
    /// </summary>
    public static Action<UIManageBaseItem> OnSelected = null;
    public static Action OnRememberIdleStateAnimationTime = null;
    public static Action OnModeChanged = null;

    static Mode _currentMode = Mode.Normal;
    public static Mode CurrentMode
    {
        get { return _currentMode; }
        set
        {
            // Listeners run only on an actual change; assigning the current mode again does
            // nothing.
            if (_currentMode != value)
            {
                _currentMode = value;
                if (OnModeChanged != null)
                {
                    OnModeChanged();
                }
            }
        }
    }

    public FX_Btn Root;
    public Image Selection;
    public Image LockedImage;
    public RawImage BaseImage;
    public Animator SelectionAnimator;
    [HideInInspector]
    public int LayoutIndex;
    [HideInInspector]
    public bool ReloadScreenshot;
    [HideInInspector]
    public int ScreenshotHash;
    public GameObject Arrow;
    public Animator ArrowAnimator;
    public FxText TitleLabel;
    public Image CenterLabelPanel;
    public FxText CenterLabel;
    public Color SelectedActiveLayoutColor;
    public Color SelectedUnactiveLayoutColor;
    public Color CopyModeSelectedColor;
    public Texture EmptyLayoutIcon;
    public FxFontStyle NormalTitleFontStyle;
    public FxFontStyle CopyModeTitleFontStyle;

    Texture2D _texure;
    bool _copyFromItem;
    public bool CopyFromItem
    {
        get { return _copyFromItem; }
        set
        {
            _copyFromItem = value;
            UpdateSelectionVisualStyle();            
        }
    }

    /// <summary>
    /// Null means never set: the getter reports false, and ControlSelectionAnimation does nothing
    /// until a value is given.
    /// </summary>
    bool? _selected = null;
    public bool Selected
    {
        get { return _selected.HasValue && _selected.Value; }
        set
        {
            // Subscribing here lets a tile whose Awake has not run yet still take part in
            // exclusive selection.
            SubscribeToEvents();
            // Notifies only when turning on from off or from unset. Other tiles are set to false,
            // so the broadcast does not recurse.
            bool notify = value && (!_selected.HasValue || _selected.Value != value) && OnSelected != null;
            _selected = value;
            // Refreshes the arrow, title and colour on every assignment, even if the value is
            // unchanged.
            OnModeChangedHandler();
            if (notify)
            {
                OnSelected(this);
            }
            ControlSelectionAnimation();
        }
    }

    bool _noImage = false;
    public bool NoImage
    {
        get
        {
            return _noImage;
        }
        set
        {
            _noImage = value;
            if (_noImage)
            {
                // Only the tile's own screenshot texture is destroyed; the shared EmptyLayoutIcon
                // takes its place.
                DestroyScreenshotTexure();
                BaseImage.texture = EmptyLayoutIcon;
            }
            RefreshCenterLabel();
        }
    }

    /// <summary>
    /// Animator state saved on disable and replayed on enable, so a tile keeps its highlight across
    /// being hidden.
    /// </summary>
    AnimatorStateInfo? _selectionAnimatorStateForResore;    
    public bool MilitaryLayoutItem = false;

    private LayoutState _itemLayoutState;
    string _arrowAnimatorState;

    /// <summary>
    /// Normalized time of the arrow's Idle state, shared by all tiles and recorded through
    /// RememberIddleStateAnimationTime.
    /// </summary>
    static float? _naTime = null;
    #region MonoBehaviour

	void Awake() 
    {
        SubscribeToEvents();
	}

    void OnEnable()
    {
        // Resumes the saved highlight state if there is one; otherwise jumps straight to the state
        // that matches Selected.
        if (!RestoreSelectionAnimatorState())
        {
            ControlSelectionAnimation(true);
        }

        if (CurrentMode == Mode.Copy)
        {
            ManageArrow(true);
        }

        // Falls back to the empty icon when nothing was loaded or the tile is marked as having no
        // image.
        if (BaseImage.texture == null || NoImage)
            BaseImage.texture = EmptyLayoutIcon;
    }
    void OnDisable()
    {
        Arrow.SetActive(false);
        SaveSelectionAnimatorState();
    }

    void OnDestroy()
    {
        UnsubscribeFromEvents();
        DestroyScreenshotTexure();
    }
    #endregion

    public void LoadTexture(byte[] data)
    {
        // The centre panel is updated before the data check, so it reflects the layout state even
        // when no bytes arrive.
        CenterLabelPanel.gameObject.SetActive(_itemLayoutState == LayoutState.Empty);

        // Null or empty data leaves the current texture in place.
        if (data == null || data.Length == 0)
            return;

        DestroyScreenshotTexure();
        
        // The new texture belongs to this tile and starts at the image's size, cut to whole
        // pixels; LoadImage then replaces its size and pixels with those of the decoded PNG or JPG
        // data.
        _texure = new Texture2D((int)BaseImage.rectTransform.rect.width, (int)BaseImage.rectTransform.rect.height);
        _texure.LoadImage(data);
        BaseImage.texture = _texure;
    }

    void DestroyScreenshotTexure()
    {
        if (_texure != null)
        {
            Destroy(_texure);
            _texure = null;
        }    
    }
    void ControlSelectionAnimation(bool immediately = false)
    {
        if (_selected == null)
            return;            

        if (!SelectionAnimatorIsOk())
        {
            // Drops any saved state when the animator cannot play, so OnEnable will not replay a
            // stale one.
            _selectionAnimatorStateForResore = null;
            return;
        }
        
        var actionName = string.Empty;
        if (_selected.Value)
            actionName = immediately ? "SelectImmediately" : "Select";
        else
            actionName = immediately ? "NormalImmediately" : "Normal";

        if (immediately)
        {
            // An immediate change plays the target state from its start on layer 0; otherwise a
            // trigger lets the animator transition to it.
            SelectionAnimator.Play(actionName, 0, 0);

        }
        else
            SelectionAnimator.SetTrigger(actionName);
    }
    /// <summary>
    /// Sets selection without the OnSelected broadcast, subscription or label refresh that the
    /// Selected setter performs.
    /// </summary>
    public void SetSelectedProperty(bool selected)
    {
        _selected = selected;
        ControlSelectionAnimation(true);
    }

    bool SelectionAnimatorIsOk()
    {
        return SelectionAnimator != null && SelectionAnimator.isActiveAndEnabled;
    }

    void SaveSelectionAnimatorState()
    {
        if (SelectionAnimatorIsOk())
        {
            _selectionAnimatorStateForResore = SelectionAnimator.GetCurrentAnimatorStateInfo(0);
        }
    }
    bool RestoreSelectionAnimatorState()
    {
        if (_selectionAnimatorStateForResore.HasValue)
        {
            // Plays the saved state at normalized time 1, so it appears in its finished pose.
            SelectionAnimator.Play(_selectionAnimatorStateForResore.Value.fullPathHash, -1, 1);
            return true;
        }

        return false;
    }

    void UpdateSelectionVisualStyle()
    {
        // The copy source gets CopyModeSelectedColor while copy mode lasts; otherwise the colour
        // depends on whether the layout is active.
        Selection.color = CurrentMode == Mode.Copy && CopyFromItem ? CopyModeSelectedColor : (ItemLayoutState == LayoutState.Active ? SelectedActiveLayoutColor : SelectedUnactiveLayoutColor);

        UpdateTitleLabel();
    }

    void UpdateTitleLabel()
    {
        TitleLabel.FxFontStyle = CurrentMode == Mode.Copy && CopyFromItem == true ? CopyModeTitleFontStyle : NormalTitleFontStyle;
        // The text is the copy label for the copy source, a current-base label (war or regular)
        // for an active layout, and empty otherwise; the label is then hidden in that last case.
        TitleLabel.text = (CurrentMode == Mode.Copy && CopyFromItem == true) ? GlobalConstants.FormManageBaseConstants.CopyBaseLabel :
            (ItemLayoutState == LayoutState.Active ? (MilitaryLayoutItem ? GlobalConstants.FormManageBaseConstants.YourCurrentWarBaseLabel : GlobalConstants.FormManageBaseConstants.YourCurrentBaseLabel) : string.Empty);

        TitleLabel.gameObject.SetActive(ItemLayoutState == LayoutState.Active || (CurrentMode == Mode.Copy && CopyFromItem == true));
    }

    public LayoutState ItemLayoutState
    {
        get { return _itemLayoutState; }
        set
        {
            _itemLayoutState = value;
            // The locked overlay shows only for layouts in the NotFinishedOrOld state.
            LockedImage.gameObject.SetActive(_itemLayoutState == LayoutState.NotFinishedOrOld);
            RefreshCenterLabel();
            UpdateTitleLabel();

            // Grayscale applies only to an active war-layout tile, while the war is active and the
            // model allows the war base to be edited.
            bool useGrayscale = (MilitaryLayoutItem && _itemLayoutState == LayoutState.Active && LibModel.GetWarState() == SyncData.SquadWarState.active && ClassSingleton<LibModel>.isInstantinated && ClassSingleton<LibModel>.@get.CanEditWarBase());
            BaseImage.SetGrayScale(useGrayscale);
        }
    }

    public void RefreshCenterLabel(bool showLoadingIfNotActive = false)
    {
        // Example: an Active layout that has an image, called with showLoadingIfNotActive true,
        // shows Loading...; an Empty layout shows the empty label whatever the flag.
        bool showCenterPanel = ItemLayoutState == LayoutState.Empty || NoImage;
        if (showLoadingIfNotActive && !showCenterPanel)
        {
            ShowLoadingText();
            return;
        }        
        CenterLabelPanel.gameObject.SetActive(showCenterPanel);                
        CenterLabel.text = ItemLayoutState == LayoutState.Empty ? GlobalConstants.FormManageBaseConstants.EmptyLabel : (NoImage ? GlobalConstants.FormManageBaseConstants.NoLayoutImageLabel : string.Empty);
    }

    private void ShowLoadingText()
    {
        CenterLabelPanel.gameObject.SetActive(true);
        CenterLabel.text = "Loading...";
    
    }
    #region Arrow
    bool ArrowAnimatorIsOk()
    {
        return ArrowAnimator != null && ArrowAnimator.isActiveAndEnabled;
    }
    void ShowArrow(bool immediately = false)
    {
        Arrow.SetActive(true);
        if (!immediately)
        {
            if (!ArrowAnimatorIsOk())
                return;

            ArrowAnimator.SetTrigger("Show");
            _arrowAnimatorState = "Show";
        }
        else
        {
            // With a remembered time, Idle plays from that point so this arrow runs in step with
            // the others; without one, a trigger shows the arrow at once.
            if(_naTime != null)
            { ArrowAnimator.Play("Idle", 0, _naTime.Value);

                _arrowAnimatorState = "Idle";
            }
            else
            { 
            if (!ArrowAnimatorIsOk())
                return;

            ArrowAnimator.SetTrigger("ShowImmediately");
            _arrowAnimatorState = "ShowImmediately";
            }
        }
               
    }
    void HideArrow()
    {        
        if (!ArrowAnimatorIsOk())
            return;

        ArrowAnimator.SetTrigger("Hide");
    }

    void RememberAnimatorStateTime()
    {
        // Records a time only while Idle is playing; an arrow in any other state leaves the shared
        // time unchanged.
        if(ArrowAnimator == null)
            return;
        
        AnimatorStateInfo info = ArrowAnimator.GetCurrentAnimatorStateInfo(0);

        if (info.IsName("Idle"))
        {
            _naTime = info.normalizedTime;
        }

    }
    #endregion

    #region PrivateMethods
    bool _subscribedToSelected = false;
    void SubscribeToEvents()
    {
        // Both Awake and the Selected setter call this, and the flag keeps the handlers from being
        // added twice.
        if(_subscribedToSelected)
            return;
        OnSelected += OnSelectedHandler;
        OnModeChanged += OnModeChangedHandler;
        OnRememberIdleStateAnimationTime += OnRememberIdleStateAnimationTimeHandler;
        _subscribedToSelected = true;
    }

    void UnsubscribeFromEvents()
    {
        // Removing the handlers stops the static delegates from calling this tile after it is
        // destroyed.
        OnSelected -= OnSelectedHandler;
        OnModeChanged -= OnModeChangedHandler;
        OnRememberIdleStateAnimationTime -= OnRememberIdleStateAnimationTimeHandler;
        _subscribedToSelected = false;
    }

    void OnSelectedHandler(UIManageBaseItem obj)
    {
        // Ignores its own broadcast and tiles of the other group, so regular and war layouts each
        // keep their own single selection.
        if (obj == this || obj.MilitaryLayoutItem != MilitaryLayoutItem)
            return;

        Selected = false;
    }

    void OnRememberIdleStateAnimationTimeHandler()
    {
        RememberAnimatorStateTime();
    }

    void OnModeChangedHandler()
    {
        ManageArrow();
        // Leaving copy mode clears the copy-source mark, and that setter also refreshes the
        // colour.
        if(CurrentMode == Mode.Normal)
            CopyFromItem = false;
        UpdateTitleLabel();
        UpdateSelectionVisualStyle();
    }

    void ManageArrow(bool immediately = false)
    {
        // In copy mode the arrow marks every tile except the copy source.
        if (CurrentMode == Mode.Copy && !CopyFromItem)
        {            
            ShowArrow(immediately);
        }
        else
        {
            HideArrow();
            
        }
    }

    public static void RememberIddleStateAnimationTime()
    {
        // Each subscribed tile writes the shared time in turn, so the last tile in the Idle state
        // sets the final value.
        if (OnRememberIdleStateAnimationTime != null)
            OnRememberIdleStateAnimationTime();
    }
    #endregion
}
