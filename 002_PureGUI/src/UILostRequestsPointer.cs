/*
 * Shows up and down buttons over a chat scroll list. They point to donation requests from other
 * users that can still be donated to and that lie above or below the fully visible messages, and
 * each carries a count. Awake subscribes to the list's events: a move or a mouse wheel hides the
 * buttons, a finished move rechecks at once, and population schedules a recheck three real-time
 * seconds later, which LateUpdate performs. A check scans outward from the first and last fully
 * visible items, stores the nearest match on each side as the click target, and starts both
 * animations when a button appears. Nothing runs while Locked is true, which is its starting state
 * and also the case whenever the config flag is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UILostRequestsPointer : MonoBehaviour
{
    /// <summary>
    /// Measured against Time.realtimeSinceStartup, so the delay is not affected by Time.timeScale.
    /// </summary>
    private const int CheckInvisibleRequestsDelay = 3; // Simple unit - "second"
    
    public FX_Btn UpButton;
    public FX_Btn DownButton;

    public UIScrollList ScrollToControll;

    public CounterSpriteAnimation ButtonsAlphaAnimation;
    public CounterSpriteAnimation FadeInAnimation;
    
    public FxText UpCounter;
    public FxText DownCounter;

    /// <summary>
    /// Set to -1 when no request lies on that side; the click handlers then do nothing.
    /// </summary>
    private int _scrollUpToCurrentIndex;
    private int _scrollDownToCurrentIndex;

    /// <summary>
    /// Starts locked, so no check runs and no button appears until something sets Locked to false.
    /// </summary>
    private bool _locked = true;
    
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
        
        // The flag is cleared before the check, so each population triggers exactly one delayed
        // check.
        if(NeedToCheckInvisibleRequestsWithDelay)
            if (_targetUpdateTimeAfterScrollPopulated < Time.realtimeSinceStartup)
            {
                NeedToCheckInvisibleRequestsWithDelay = false;
                CheckInvisibleRequests();
            }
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
            // A config value of 0 keeps the pointer locked whatever _locked holds.
            return _locked
                || ConfigConstants.show_lost_donate_requests_buttons == 0;
        }

        set
        {
            this._locked = value;
            
            // Unlocking does not show anything by itself; the buttons reappear only on the next
            // check.
            if (_locked)
                HideButtons();
        }
    }

    void StopAnimations()
    {
        ButtonsAlphaAnimation.StopAnimation();
        FadeInAnimation.StopAnimation();
    }
    
    public void CheckInvisibleRequests()
    {
        if (Locked)
            return;
        
        if (!this.isActiveAndEnabled)
            return;
        
        if(ScrollToControll == null || ScrollToControll.ItemsData == null || ScrollToControll.ItemsData.Count == 0)
            return;

        // Cast throws if any item is not a ChatMessage, so this list must only hold chat messages.
        var dataMessages = ScrollToControll.ItemsData.Cast<SyncData.ChatMessage>().ToList();
        var visibleWidgets = ScrollToControll.GetVisibleWidgets();

        int first;
        int last;
        GetFirstLastVisibleItemsIndexes(visibleWidgets, out first, out last);

        int scrollUpLostCount;
        // The upward scan starts just above the first visible item and walks toward 0, so the
        // first hit is the nearest. For example, with first = 5 and requests at 3 and 1, the
        // target is 3 and the count is 2.
        GetFirstRequestMessagesByIndex(dataMessages, first, true, out _scrollUpToCurrentIndex, out scrollUpLostCount);
        
        int scrollDownLostCount;
        GetFirstRequestMessagesByIndex(dataMessages, last, false, out _scrollDownToCurrentIndex, out scrollDownLostCount);
        
        UpCounter.text = scrollUpLostCount.ToString();
        DownCounter.text = scrollDownLostCount.ToString();

        // If no item is fully visible, first and last are -1: the up scan then finds nothing, and
        // the down scan starts at 0 and covers the whole list.
        var showUpButton = _scrollUpToCurrentIndex >= 0 && !(_scrollUpToCurrentIndex == first); 
        var showDownButton = _scrollDownToCurrentIndex >= 0 && !(_scrollDownToCurrentIndex == last);
        
        UpButton.gameObject.SetActive(showUpButton);
        DownButton.gameObject.SetActive(showDownButton);

        if (showUpButton || showDownButton)
        {
            // Animations already running are left alone, so repeated checks do not restart the
            // fade.
            if (FadeInAnimation.Running || ButtonsAlphaAnimation.Running)
                return;
            
            StopAnimations();

            FadeInAnimation.StartAnimation();
            ButtonsAlphaAnimation.StartAnimation();
        }
        else
            StopAnimations();
    }

    void GetFirstRequestMessagesByIndex(List<SyncData.ChatMessage> messages, int index, bool formTopSearching, out int firstRequestIndex, out int lostRequestsCount)
    {
        firstRequestIndex = -1;
        lostRequestsCount = 0;
        
        if (formTopSearching)
        {
            for (int i = index - 1; i >= 0; i--)
            {
                var message = messages[i];
                // A match must be a donate message, report CanDonate, and come from a sender other
                // than the current user.
                if (message.type == ChatMessageMode.DonateMessage && message.CanDonate() && message.sender_name != UserInfo.get.userName)
                {
                    if (firstRequestIndex == -1)
                        firstRequestIndex = i;
                    
                    lostRequestsCount++;
                }
            }   
        }
        else
        {
            for (int i = index + 1; i < messages.Count; i++)
            {
                var message = messages[i];
                if (message.type == ChatMessageMode.DonateMessage && message.CanDonate() && message.sender_name != UserInfo.get.userName)
                {
                    if (firstRequestIndex == -1)
                        firstRequestIndex = i;
                    
                    lostRequestsCount++;
                }
            }   
        }
    }

    /// <summary>
    /// Only items whose widget is fully inside the viewport count, so a request in a half-visible
    /// row is still reported as lost.
    /// </summary>
    void GetFirstLastVisibleItemsIndexes(List<UIScrollItem> visibleWidgets, out int fInd, out int lInd)
    {
        fInd = -1;
        lInd = -1;
        
        IScrollItemData item;
        for (int i = 0; i < ScrollToControll.ItemsData.Count; i++)
        {
            item = ScrollToControll.ItemsData[i];
            // Widgets are matched to data by reference equality on the item object.
            var visibleRequest = visibleWidgets.Find(el => el.ScrollItemData == item);
            if (visibleRequest == null)
                continue;
                
            if (!ScrollToControll.ChildRectFullVisible(visibleRequest.rectTransform))
                continue;
                
            if (fInd == -1)
                fInd = i;

            lInd = i;
        }
    }
    
    private void SubscribeToScroll()
    {
        // Guards against adding the handlers twice, which would make each event fire its handler
        // twice.
        if (_subscribedToScroll)
            return;
        
        ScrollToControll.ScrollPopulated += ScrollPopulatedHandler;
        ScrollToControll.ScrollMoved += ScrollMovedHandler;
        ScrollToControll.MouseWheelHappend += MouseWheelHappendHandler;
        ScrollToControll.ScrollMoveFinished += OnScrollMoveFinishedHandler;
        
        _subscribedToScroll = true;
    }

    private void UnsubscribeFromScroll()
    {
        ScrollToControll.ScrollPopulated -= ScrollPopulatedHandler;
        ScrollToControll.ScrollMoved -= ScrollMovedHandler;
        ScrollToControll.MouseWheelHappend -= MouseWheelHappendHandler;
        ScrollToControll.ScrollMoveFinished -= OnScrollMoveFinishedHandler;
        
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
        CheckInvisibleRequests();
    }
    
    /// <summary>
    /// Each set to true pushes the deadline to now plus three seconds, so repeated populations
    /// postpone the check; populations at 10 s and 12 s lead to one check after 15 s.
    /// </summary>
    public bool NeedToCheckInvisibleRequestsWithDelay
    {
        get { return _needToCheckInvisibleRequestsWithDelay; }
        set
        {
            _needToCheckInvisibleRequestsWithDelay = value;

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
        if(_scrollUpToCurrentIndex == -1)
            return;
        
        ScrollToControll.ScrollTo(_scrollUpToCurrentIndex, true);
    }

    public void ScrollDownButtonClickedHandler()
    {
        if(_scrollDownToCurrentIndex == -1)
            return;
        
        ScrollToControll.ScrollTo(_scrollDownToCurrentIndex, true);
    }

    public void HideButtons()
    {
        StopAnimations();
        
        UpButton.gameObject.SetActive(false);
        DownButton.gameObject.SetActive(false);
    }
}
