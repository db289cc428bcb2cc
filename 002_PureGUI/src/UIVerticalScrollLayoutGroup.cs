/*
 * Stacks children top to bottom. Unity's layout pass runs CalculateLayoutInputHorizontal first, so
 * UpdateRectChildren has run before the other methods read RectChildren. The vertical input sums
 * heights, spacing and margins into contentSize and resizes the group. Each child is then placed
 * at the full padded width.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The top-to-bottom counterpart of UIHorizontalScrollLayoutGroup: children stack with Spacing and
/// their margins, each as wide as the padded group.
/// </summary>
public class UIVerticalScrollLayoutGroup : UIScrollLayoutGroup
{
    public override void CalculateLayoutInputHorizontal()
    {
        UpdateRectChildren();
    }

    public override void CalculateLayoutInputVertical()
    {
        // Starting one Spacing short cancels the Spacing added after the last child: padding 20,
        // Spacing 5 and two children 40 and 60 high with no margin give 15+45+65 = 125.
        float totalMin = RectChildren.Count != 0 ? padding.vertical - Spacing : padding.vertical;

        foreach (RectTransform child in RectChildren)
        {
            Margin childMargin = GetChildMargin(child);
            float childSize = GetChildSizeAlongAxis(child, 1);
            totalMin += childSize + Spacing + (child.gameObject.activeSelf ? childMargin.vertical : 0);
        }

        SetLayoutInputForAxis(totalMin, totalMin, 0, 1);
        contentSize = totalMin;
        contentSizeWithoutPadding = contentSize - padding.vertical;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentSize);
    }

    public override void SetLayoutHorizontal()
    {
        float width = rectTransform.rect.size[0] - padding.horizontal;
        foreach (RectTransform child in RectChildren)
        {
            Margin childMargin = GetChildMargin(child);
            float size = width - (child.gameObject.activeSelf ? childMargin.horizontal : 0);
            SetChildAlongAxis(child, 0, padding.left + (child.gameObject.activeSelf ? childMargin.left : 0), size);
        }
    }

    public override void SetLayoutVertical()
    {
        float pos = padding.top;
        foreach (RectTransform child in RectChildren)
        {
            Margin childMargin = GetChildMargin(child);
            float size = GetChildSizeAlongAxis(child, 1);
            // The top margin moves the child down and its bottom margin comes after it, so two
            // neighbours are parted by bottom margin, Spacing and top margin.
            pos += child.gameObject.activeSelf ? childMargin.top : 0;
            SetChildAlongAxis(child, 1, pos, size);
            pos += size + Spacing + (child.gameObject.activeSelf ? childMargin.bottom : 0);
        }
    }
}
