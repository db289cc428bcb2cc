/*
 * Uses the same event wiring and delayed recheck as the lost-requests pointer, but for a scroll
 * list that can be swapped at runtime through ResetupScroll. A check only asks whether the first
 * and last data items have a widget among the visible ones. When the first item has none, the up
 * group is shown and its click scrolls to index 0; the down target is always set to -1, so the
 * down group stays hidden after a check. The button labels are refreshed from dialog strings each
 * time the component is enabled, and Locked starts false but is forced true by the config flag
 * being 0.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Object = System.Object;

public class UIScrollUpDownController : MonoBehaviour
{
    /// <summary>
    /// Measured in real-time seconds; see NeedToCheckInvisibleRequestsWithDelay.
    /// </summary>
    private const int CheckInvisibleRequestsDelay = 3; // Simple unit - "second"
    
    public FX_Btn UpButton;
    public FX_Btn DownButton;

    public GameObject UpButtonGroup;
    public GameObject DownButtonGroup;

    public FxText UpButtonLabel;
    public FxText DownButtonLabel;
    
    public UIScrollList ScrollToControll;

    public CounterSpriteAnimation ButtonsAlphaAnimation;
    public CounterSpriteAnimation FadeInAnimation;

    private int _scrollUpToCurrentIndex;
    private int _scrollDownToCurrentIndex;

    private bool _locked = false;
    
    private bool _subscribedToScroll;
    
    private float _targetUpdateTimeAfterScrollPopulated;
    private bool _needToCheckInvisibleRequestsWithDelay;

    private void Awake()
    {
        HideButtons();
        SubscribeToScroll();
    }

    private void LateUpdate()
    {
        if (Locked)
            return;
        
        if(NeedToCheckInvisibleRequestsWithDelay)
            if (_targetUpdateTimeAfterScrollPopulated < Time.realtimeSinceStartup)
            {
                NeedToCheckInvisibleRequestsWithDelay = false;
                CheckUpDownInvisibleScrollToItems();
            }
    }

    private void OnEnable()
    {
        // Set on every enable, so the labels pick up the current dialog strings.
        UpButtonLabel.text = GlobalConstants.DialogStrings.ScrollUpText;
        DownButtonLabel.text = GlobalConstants.DialogStrings.ScrollDownText;
    }

    private void OnDestroy()
    {
        UnsubscribeFromScroll();
        StopAnimations();
    }

    public bool Locked
    {
        get
        {
            return _locked
                || ConfigConstants.show_chat_scroll_up_down_buttons == 0;
        }

        set
        {
            this._locked = value;
            
            if (_locked)
                HideButtons();
        }
    }

    /// <summary>
    /// The old list is unsubscribed before the swap, so its events stop reaching this controller;
    /// the handlers are then added to the new list.
    /// </summary>
    public void ResetupScroll(UIScrollList scroll)
    {
        UnsubscribeFromScroll();
        ScrollToControll = scroll;
        SubscribeToScroll();
    }

    void StopAnimations()
    {
        ButtonsAlphaAnimation.StopAnimation();
        FadeInAnimation.StopAnimation();
    }
    
    public void CheckUpDownInvisibleScrollToItems()
    {
        if (Locked)
            return;
        
        if (!this.isActiveAndEnabled)
            return;

        if (ScrollToControll == null || ScrollToControll.ItemsData == null || ScrollToControll.ItemsData.Count == 0)
            return;

        var dataMessages = ScrollToControll.ItemsData.Cast<SyncData.ChatMessage>().ToList();
        var visibleWidgets = ScrollToControll.GetVisibleWidgets();

        int firstInvisibleIndex;
        int lastInvisibleIndex;
        CheckInvisibleFirstLastItemsIndexes(visibleWidgets, out firstInvisibleIndex, out lastInvisibleIndex);

        // Only the top matters: if item 0 has no visible widget, the up target is index 0. For
        // example, in a list of 20 items scrolled down, the up button scrolls back to the start.
        _scrollUpToCurrentIndex = firstInvisibleIndex < 0 ? -1 : 0;
        _scrollDownToCurrentIndex = -1;
        
        var showUpButton = _scrollUpToCurrentIndex >= 0; 
        var showDownButton = _scrollDownToCurrentIndex >= 0;
        
        UpButtonGroup.SetActive(showUpButton);
        DownButtonGroup.SetActive(showDownButton);

        if (showUpButton || showDownButton)
        {
            // Only FadeInAnimation is started here; a running animation is left as it is.
            if (FadeInAnimation.Running || ButtonsAlphaAnimation.Running)
                return;
            
            StopAnimations();

            FadeInAnimation.StartAnimation();
        }
        else
            StopAnimations();
    }

    /// <summary>
    /// Here "visible" means having a widget in the visible list, with no full-visibility test; the
    /// caller guarantees a non-empty list, so both ends can be indexed.
    /// </summary>
    void CheckInvisibleFirstLastItemsIndexes(List<UIScrollItem> visibleWidgets, out int fInd, out int lInd)
    {
        fInd = -1;
        lInd = -1;

        if (ScrollToControll == null)
            return;
        
        IScrollItemData item = ScrollToControll.ItemsData[0];
        var visibleRequest = visibleWidgets.Find(el => el.ScrollItemData == item);
        if (visibleRequest == null)
            fInd = 0;

        item = ScrollToControll.ItemsData[ScrollToControll.ItemsData.Count - 1];
        visibleRequest = visibleWidgets.Find(el => el.ScrollItemData == item);
        if (visibleRequest == null)
            lInd = ScrollToControll.ItemsData.Count - 1;
    }

    private void SubscribeToScroll()
    {
        // A null list clears the flag, so that a later call with a list attached can subscribe.
        if (ScrollToControll == null)
            _subscribedToScroll = false;
            
        if (_subscribedToScroll)
            return;
        
        if (ScrollToControll != null)
        {
            ScrollToControll.ScrollPopulated += ScrollPopulatedHandler;
            ScrollToControll.ScrollMoved += ScrollMovedHandler;
            ScrollToControll.MouseWheelHappend += MouseWheelHappendHandler;
            ScrollToControll.ScrollMoveFinished += OnScrollMoveFinishedHandler;
        }

        _subscribedToScroll = true;
    }

    private void UnsubscribeFromScroll()
    {
        // A null list has nothing to detach from, but the flag is still cleared.
        if (ScrollToControll != null)
        {
            ScrollToControll.ScrollPopulated -= ScrollPopulatedHandler;
            ScrollToControll.ScrollMoved -= ScrollMovedHandler;
            ScrollToControll.MouseWheelHappend -= MouseWheelHappendHandler;
            ScrollToControll.ScrollMoveFinished -= OnScrollMoveFinishedHandler;
        }

        _subscribedToScroll = false;
    }

    private void MouseWheelHappendHandler(UIScrollList obj)
        => HideButtons();
    
    private void ScrollMovedHandler(UIScrollList obj)
    {
        HideButtons();
    }

    void OnScrollMoveFinishedHandler(UIScrollList obj)
    {
        CheckUpDownInvisibleScrollToItems();
    }
    
    public bool NeedToCheckInvisibleRequestsWithDelay
    {
        get { return _needToCheckInvisibleRequestsWithDelay; }
        set
        {
            _needToCheckInvisibleRequestsWithDelay = value;

            // Setting this to true moves the deadline three seconds past the current real time,
            // and LateUpdate runs the check once after it.
            if (_needToCheckInvisibleRequestsWithDelay)
                _targetUpdateTimeAfterScrollPopulated = Time.realtimeSinceStartup + CheckInvisibleRequestsDelay;
        }
    }
    
    void ScrollPopulatedHandler(UIScrollList obj)
    {
        NeedToCheckInvisibleRequestsWithDelay = true;
    }

    public void ScrollUpButtonClickedHandler()
    {
        // The list can be swapped or set to null through ResetupScroll, so it is checked again at
        // click time.
        if(_scrollUpToCurrentIndex == -1 || ScrollToControll == null)
            return;
        
        ScrollToControll.ScrollTo(_scrollUpToCurrentIndex, true);
    }

    public void ScrollDownButtonClickedHandler()
    {
        if(_scrollDownToCurrentIndex == -1 || ScrollToControll == null)
            return;
        
        ScrollToControll.ScrollTo(_scrollDownToCurrentIndex, true);
    }

    public void HideButtons()
    {
        StopAnimations();
        
        UpButtonGroup.SetActive(false);
        DownButtonGroup.SetActive(false);
    }
}
