/*
 * Base for items shown in a UIScrollList. It forwards pointer-down to the list and sends click
 * messages up the hierarchy by a configured method name. It refreshes in a fixed before, refresh,
 * after order. Item sizes are cached in the parent list under a key built from the data's hash
 * code and the screen width. A cache hit sets sizeDelta directly; a miss either forces a canvas
 * update and stores the size or recalculates nested UIScrollLayoutGroups.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;

public abstract class UIScrollItem : UIBase, IPointerDownHandler, IPointerClickHandler
{
    public bool useSharedPool;
    
    /// <summary>
    /// Message name sent upwards with this item as argument; empty means clicks are ignored.
    /// </summary>
    public string OnPointerClickHandlerName = string.Empty;
    public int index = -1;
    public bool first;
    public bool last;
    public static Action<UIScrollItem> OnClick;
    /// <summary>
    /// Static switch: when true, sizes are read or stored only after a forced canvas update.
    /// </summary>
    public static bool CashSizeOnlyAfterForceUpdateCanvases;
    
    protected bool allowSendClickedMessage = true;
    

    public bool FixedSize;

    [HideInInspector]
    public bool fromPool;

    public bool populateOutOfScroll;
    
    public bool controlVelocity;
    public float velocityThreshold = 100;
    public CanvasGroup locker;

    private bool? _visible;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!allowSendClickedMessage) return;

        if (!string.IsNullOrEmpty(OnPointerClickHandlerName))
        {
            var scrollList = transform.GetComponentInParent<UIScrollList>();
            if (scrollList == null)
            {
                gameObject.SendMessageUpwards(OnPointerClickHandlerName, this, SendMessageOptions.DontRequireReceiver);
                RaiseOnClickEvent();
            }
            else
            {
                // Inside a list, the click is dropped while the list reports widget clicks
                // unavailable.
                if (!scrollList.WidgetClickNotAvailable())
                {
                    gameObject.SendMessageUpwards(OnPointerClickHandlerName, this, SendMessageOptions.DontRequireReceiver);
                    RaiseOnClickEvent();
                }
            }
        }
    }

    private void RaiseOnClickEvent()
    {
        if (OnClick != null)
        {
            OnClick(this);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        var sl = transform.GetComponentInParent<UIScrollList>();
        if (sl != null)
        {
            sl.OnPointerClick(eventData);
        }
    }

    public IScrollItemData ScrollItemData { get; protected set; }

    public virtual void BeforeRefresh()
    {
    }

    public virtual void AfterRefresh()
    {
        if (FixedSize)
        {
            return;
        }
        // A cached size for the current data replaces any layout work.
        if (TryToSetSizeByCache()) return;
        if (populateOutOfScroll)
        {
            Canvas.ForceUpdateCanvases();
            CashItemsSizeByData();
        }
        else
        {
            var cps = GetComponentsInChildren<UIScrollLayoutGroup>();
            // Iterating from the end lays out nested groups before the groups that contain them.
            for (var i = cps.Length - 1; i >= 0; i--)
            {
                cps[i].Recalculate();
            }
        }
    }

    private bool TryToSetSizeByCache()
    {
        if (CashSizeOnlyAfterForceUpdateCanvases) return false;
        var scrollList = transform.GetComponentInParent<UIScrollList>();
        if (scrollList != null && scrollList.CashItemsSizeByData)
        {
            // The same data gets different keys at different screen widths: hash 1000 at width
            // 1080 gives 1,080,000.
            var uid = ScrollItemData.GetHashCode() * Screen.width;
            if (scrollList.CashedItemsSizesByData.ContainsKey(uid))
            {
                var size = scrollList.CashedItemsSizesByData[uid];
                rectTransform.sizeDelta = size;
                return true;
            }
        }
        return false;
    }

    public virtual void RefreshBase(IScrollItemData data)
    {
        BeforeRefresh();
        Refresh(data);
        AfterRefresh();
        if (!string.IsNullOrEmpty(data.Name)) gameObject.name = data.Name;
    }

    protected virtual void Refresh(IScrollItemData data)
    {
        if (!CashSizeOnlyAfterForceUpdateCanvases)
        {
            // Stores the size under the data shown so far, before ScrollItemData switches to the
            // new data.
            CashItemsSizeByData();
        }
        ScrollItemData = data;
    }

    private void CashItemsSizeByData()
    {
        if (ScrollItemData != null)
        {
            var scrollList = transform.GetComponentInParent<UIScrollList>();
            if (scrollList != null && scrollList.CashItemsSizeByData)
            {
                var uid = ScrollItemData.GetHashCode() * Screen.width;
                scrollList.CashedItemsSizesByData[uid] = rectTransform.sizeDelta;
            }
        }
    }

    public virtual void OnWidgetBecomeVisible() { }
    public virtual void OnWidgetBecomeInvisible() { }


    public void VelocityChanged(float velocity)
    {
        // Raycasts are blocked only while the speed exceeds the threshold: 150 with the default
        // 100 blocks, -50 does not.
        locker.blocksRaycasts = Mathf.Abs(velocity) > velocityThreshold;
    }

    public bool Visible
    {
        get { return _visible.Value; }
        set
        {
            // Callbacks fire only on a change, and always on the first assignment.
            if (_visible.HasValue && _visible.Value == value)
                return;
            _visible = value;
            if (_visible.Value)
                OnWidgetBecomeVisible();
            else OnWidgetBecomeInvisible();
        }
    }
}
