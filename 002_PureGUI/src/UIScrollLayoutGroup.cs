/*
 * Abstract LayoutGroup base with a spacing value and a reusable list of direct RectTransform
 * children. Recalculate runs the LayoutGroup passes on demand, horizontal before vertical.
 * GetChildMargin returns a child's Margin component, adding one when it is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public abstract class UIScrollLayoutGroup : LayoutGroup
{
    [SerializeField]
    private float _spacing;

    [HideInInspector]
    public float contentSize;
    [HideInInspector]
    public float contentSizeWithoutPadding;

    /// <summary>
    /// SetProperty stores the value and marks the layout dirty when it changes.
    /// </summary>
    public float Spacing { get { return _spacing; } set { SetProperty(ref _spacing, value); } } 

    public void Recalculate()
    {
        CalculateLayoutInputHorizontal();
        SetLayoutHorizontal();
        CalculateLayoutInputVertical();
        SetLayoutVertical();
    }

    private List<RectTransform> _rectChildren = new List<RectTransform>();
    public List<RectTransform> RectChildren
    {
        get { return _rectChildren; }
    }

    protected void UpdateRectChildren()
    {
        _rectChildren.Clear();
        // Every direct child is included, even inactive ones.
        foreach (RectTransform child in transform)
        {
            _rectChildren.Add(child);
        }
    }

    protected float GetChildSizeAlongAxis(RectTransform child, int axis)
    {
        float minSize = LayoutUtility.GetMinSize(child, axis);
        float preferredSize = LayoutUtility.GetPreferredSize(child, axis);
        // The child's size is whichever is larger, its min or preferred size.
        return Mathf.Max(minSize, preferredSize);
    }

    protected Margin GetChildMargin(RectTransform child)
    {
        Margin margin = child.GetComponent<Margin>();
        // Adds a Margin component to the child as a side effect.
        if (margin == null) margin = child.gameObject.AddComponent<Margin>();
        return margin;
    }
}
