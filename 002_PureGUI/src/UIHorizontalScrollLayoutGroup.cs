/*
 * Lays out children in a single horizontal row. CalculateLayoutInputHorizontal measures the row
 * width from child sizes, margins and Spacing, reports that width and resizes this rect to it.
 * SetLayoutHorizontal then places the children left to right, and SetLayoutVertical places each
 * one at the top padding. When childForceExpandHeight is set, SetLayoutVertical also stretches
 * each child to the available height. A child's margins count only when its GameObject is active,
 * but its size and Spacing always count.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHorizontalScrollLayoutGroup : UIScrollLayoutGroup
{
    [SerializeField]
    protected bool _childForceExpandHeight = true;
    public bool childForceExpandHeight
    {
        get { return _childForceExpandHeight; }
        set { SetProperty(ref _childForceExpandHeight, value); }
    }

    
    public override void CalculateLayoutInputHorizontal()
    {
        UpdateRectChildren();
        // Starting at padding minus one Spacing cancels the Spacing added after the last child.
        // Example: padding 20, Spacing 5 and two active children 100 wide with 8 of horizontal
        // margin give 15 + 113 + 113 = 241.
        float totalMin = RectChildren.Count != 0 ? padding.horizontal - Spacing : padding.horizontal;

        foreach (RectTransform child in RectChildren)
        {
            Margin childMargin = GetChildMargin(child);

            float childSize = GetChildSizeAlongAxis(child, 0);

            
            totalMin += childSize + Spacing + (child.gameObject.activeSelf ? childMargin.horizontal : 0);
        }

        // Minimum and preferred width are the same total, with no flexible width.
        SetLayoutInputForAxis(totalMin, totalMin, 0, 0);
        contentSize = totalMin;
        contentSizeWithoutPadding = contentSize - padding.horizontal;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentSize);
    }

    public override void CalculateLayoutInputVertical()
    {
        
    }

    public override void SetLayoutHorizontal()
    {
        float pos = padding.left;
        foreach (RectTransform child in RectChildren)
        {
            Margin childMargin = GetChildMargin(child);
            float size = GetChildSizeAlongAxis(child,0);
            pos += child.gameObject.activeSelf ? childMargin.left : 0;
            SetChildAlongAxis(child, 0, pos, size);
            pos += size + Spacing + (child.gameObject.activeSelf ? childMargin.right : 0);
        }
    }

    public override void SetLayoutVertical()
    {
        // Height available inside the vertical padding; with force-expand, a child's height is
        // this minus its vertical margin.
        float height = rectTransform.rect.size[1] - padding.vertical;
        float pos = padding.top;
        foreach (RectTransform child in RectChildren)
        {
            Margin childMargin = GetChildMargin(child);

            float size;

            if (childForceExpandHeight)
            {
                size = height - (child.gameObject.activeSelf ? childMargin.vertical : 0);
            }
            else
            {
                size = GetChildSizeAlongAxis(child, 1);
            }

            // Every child starts from the same top offset, and only its own top margin moves it
            // down.
            SetChildAlongAxis(child, 1, pos + (child.gameObject.activeSelf ? childMargin.top : 0), size);
        }
    }
}
