/*
 * Keeps a world-space bubble at a followed transform, or at a fixed fallback point, plus an
 * offset, and re-places and turns it every LateUpdate. While enabled, it registers itself with the
 * rotator obtained from UICamera. It orders itself against other bubbles by an adjusted camera
 * distance, which also drives its equality and comparison operators.
 */
using UnityEngine;

using System;

public class BubblesRotation : MonoBehaviour, IComparable
{
    [HideInInspector] 
    public int LastSortIndex;

    Transform m_parentTransform;
    /// <summary>
    /// Setting a parent refreshes the existence flag and, for a non-null value, moves the bubble at
    /// once rather than waiting for LateUpdate.
    /// </summary>
    public Transform obj_transform
    {
        get { return m_parentTransform; }
        set 
        {
            m_parentTransform = value;
            m_parentExist = value != null;
            if (m_parentExist)
                SetUIPosition();
        }
    }

    public bool m_parentExist;
    public bool ParentExist { get { return m_parentExist; } }

    public Vector3 no_obj_transform_position;
    public Vector3 bubble_offset;
    // The PureGUI widget placed by PureCamera_BubbleRotator.
    public PureGUI.PureWidget Obj;

    public float MinScale = 0.015f;
    public float MaxScale = 0.033f;

    [SerializeField] 
    private float _deltaDistance;
    private float _distanceToCamera;
    private Vector3 _initialScale = Vector3.one;

    public bool AutoScaling = true;
	public Vector3 InitialScale{get { return _initialScale; }}

    /// <summary>
    /// Records the scale set in the scene before other code changes it; InitialScale exposes it.
    /// </summary>
    void Awake()
    {
        _initialScale = transform.localScale; 
    }

    public float DistanceToCamera
    {
        get { return _distanceToCamera; }
        // Stores the distance minus _deltaDistance, e.g. 10 with a delta of 2 stores 8, so the
        // bubble sorts as if it were 2 units closer.
        set { _distanceToCamera = value - _deltaDistance; }
    }

    /// <summary>
    /// Orders larger distances first: a farther other bubble returns 1 and a nearer one returns -1.
    /// A null or non-bubble argument returns 1.
    /// </summary>
    public int CompareTo(object obj)
    {
        var item = obj as BubblesRotation;
        if (ReferenceEquals(null, item))
        {
            return 1;
        }
        if (item.DistanceToCamera > DistanceToCamera)
            return 1;
        if (item.DistanceToCamera < DistanceToCamera)
            return -1;
        return 0;
    }

    public static int Compare(BubblesRotation left, BubblesRotation right)
    {
        if (ReferenceEquals(left, right))
        {
            return 0;
        }
        // A null left side sorts first; a null right side reaches CompareTo and returns 1.
        return ReferenceEquals(left, null) ? -1 : left.CompareTo(right);
    }

    public bool Equals(BubblesRotation other)
    {
        if (ReferenceEquals(null, other))
        {
            return false;
        }
        // Two distinct bubbles at the same adjusted distance count as equal.
        return ReferenceEquals(this, other) || CompareTo(other) == 0;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        if (obj.GetType() != typeof (BubblesRotation))
        {
            return false;
        }
        return Equals((BubblesRotation) obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    

    public void OnEnable()
    {
        // Without a UICamera instance, the bubble is neither registered nor positioned here,
        // though LateUpdate still positions it.
        if (!UICamera.isInstantinated)
        {
            return;
        }

        UICamera.get.GetRotator().AddBubble(this);

        m_parentExist = m_parentTransform != null;
        SetUIPosition();
    }

    public void OnDisable()
    {
        if (!UICamera.isInstantinated)
        {
            return;
        }

        UICamera.get.GetRotator().RemoveBubble(this);

        // The parent reference is kept, and OnEnable recomputes the flag from it.
        m_parentExist = false;
    }

    void LateUpdate()
    {
        SetUIPosition();
    }

    void UpdateLookAt()
    {
        // Looks at its own position plus the offset from the main camera to the game camera
        // transform. Every bubble therefore gets the same facing, wherever it is.
        transform.LookAt(GameCamera.instance.transform.position - GameCamera.instance.viewControl.mainCamera.transform.position + transform.position);
    }

    void SetUIPosition()
    {
        UpdateUIPosition();
        UpdateLookAt();
    }

    void UpdateUIPosition()
    {
        Vector3 pos = ParentExist ? obj_transform.position : no_obj_transform_position;

        gameObject.transform.position = pos + bubble_offset;
    }

    public static bool operator ==(BubblesRotation left, BubblesRotation right)
    {
        return Compare(left, right) == 0;
    }

    public static bool operator !=(BubblesRotation left, BubblesRotation right)
    {
        return !(left == right);
    }

    public static bool operator <(BubblesRotation left, BubblesRotation right)
    {
        return Compare(left, right) < 0;
    }

    public static bool operator >(BubblesRotation left, BubblesRotation right)
    {
        return Compare(left, right) > 0;
    }
}
