/*
 * Extends the scroll rect with a lock and its own drag flag. A drag moves content only after
 * OnBeginDrag has run while unlocked, and the pointer leaving the area ends the drag. Wheel input
 * does not scroll the content; OnScroll passes the delta to ScrollEvent instead. Each press
 * invokes onValueChanged with zero, so listeners hear of every touch.
 */
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class UIManagedScrollRect : UIScrollRect, IPointerExitHandler
{
    private bool _locked;
    private UIScrollList scroll;

    public bool dragging;

    public Action<Vector2> ScrollEvent;

    protected override void Awake()
    {
        base.Awake();
        scroll = GetComponent<UIScrollList>();
    }

    public void Lock()
    {
        _locked = true;
    }
    public void Unlock()
    {
        _locked = false;
    }

    public bool Locked { get { return _locked; } }
    #region IEventSystemHandler implementation
    public void OnPointerExit(PointerEventData eventData)
    {
        OnEndDrag(eventData);
    }
    #endregion



    public override void OnDrag(PointerEventData eventData)
    {
        // Both checks are needed: locking mid-drag stops movement, and a drag that never began, or
        // already ended on pointer exit, is ignored.
        if (_locked || !dragging)
            return;

        base.OnDrag(eventData);
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (_locked)
            return;

        dragging = true;
        
        base.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        // Runs even while locked, so the dragging flag is always cleared.
        dragging = false;
        base.OnEndDrag(eventData);
    }

    public override void OnInitializePotentialDrag(PointerEventData eventData)
    {
        base.OnInitializePotentialDrag(eventData);
        onValueChanged.Invoke(Vector2.zero);
    }

    void OnScroll(Vector2 delta)
    {
        if (ScrollEvent != null)
            ScrollEvent(delta);
    }

    public override void OnScroll(PointerEventData data)
    {
        // The base wheel scrolling is not called, so only ScrollEvent listeners see the delta.
        OnScroll(data.scrollDelta);
    }

    


}
