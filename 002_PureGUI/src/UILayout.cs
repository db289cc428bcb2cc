/*
 * Positions RectTransforms in one row or column by setting their anchored positions directly. Add
 * appends after the last child and Insert prepends before the first; each works out the new
 * position from a neighbour's position, size, margins and spacing. ArrangeChildren re-places the
 * whole list from the padding start. Each of these, and Clear, ends in CalculateContentSize, which
 * resizes this object's RectTransform along the layout axis. SetPaddingOutOfScroll and
 * ResetPadding temporarily replace one padding side, and FitSize reads the totals cached between
 * the two calls.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UILayout : MonoBehaviour
{
    public enum LayoutType
    {
        horizontal,
        vertical
    }
    public LayoutType type;
    public RectOffset padding;
    public float spacing;

    public float contentSize;
    public float contentSizeWithoutPadding;
    public bool fitSize;

    /// <summary>
    /// While true, FitSize uses horizontal and vertical as cached by SetPaddingOutOfScroll, because
    /// the live padding then holds padding_offset on one side.
    /// </summary>
    private bool _paddingOutOfScroll;
    private int cached_padding;
    private const int padding_offset = -10000;
    private int horizontal;
    private int vertical;

    /// <summary>
    /// Kept in layout order, since Add, Insert and CalculateContentSize treat the first and last
    /// entries as the ends of the row or column.
    /// </summary>
    public List<RectTransform> rectChildren = new List<RectTransform>();

    /// <summary>
    /// Sizes the given rect across the layout axis to this object's size minus padding: its width
    /// for a vertical layout, its height for a horizontal one.
    /// </summary>
    public void FitSize(RectTransform rectTransform)
    {
        Rect rect = GetComponent<RectTransform>().rect;

        if (type == LayoutType.vertical)
        {
            float width = !_paddingOutOfScroll ? rect.width - padding.horizontal : rect.width - horizontal;

            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }
        else
        {
            float height = !_paddingOutOfScroll ? rect.height - padding.vertical : rect.height - vertical;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
    }
    /// <summary>
    /// Takes the largest of the minimum size, the preferred size and sizeDelta on the axis (0 for
    /// x, 1 for y); for example, min 30, preferred 40 and sizeDelta 50 give 50.
    /// </summary>
    public static float GetChildSizeAlongAxis(RectTransform child, int axis)
    {
        float min = LayoutUtility.GetMinSize(child, axis);
        float prefer = LayoutUtility.GetPreferredSize(child, axis);
        float minmax = Mathf.Max(min, prefer);
        float size = Mathf.Max(minmax, child.sizeDelta[axis]);
        
        return size;
    }
    public static float GetChildSizeAlongAxisWithMargins(RectTransform child, int axis)
    {
        float result = GetChildSizeAlongAxis(child, axis);
        Margin margin = GetChildMargin(child);
        result += axis == 0 ? margin.horizontal : margin.vertical;
        return result;
    }

    public void Add(RectTransform rectToAdd)
    {
        int axis = type == LayoutType.horizontal ? 0 : 1;
        // Vertical layouts grow downward, so y positions go negative from the top.
        int direction = axis == 0 ? 1 : -1;

        Vector2 offsetPos = Vector2.zero;
        Vector2 pos = Vector2.zero;

        Margin childMargin = GetChildMargin(rectToAdd);

        float preMargin = axis != 0 ? childMargin.top : childMargin.left;

        if (rectChildren.Count > 0)
        {
            RectTransform prevRect = rectChildren[rectChildren.Count - 1];

            Margin prevChildMargin = GetChildMargin(prevRect);

            float postMargin = axis != 0 ? prevChildMargin.bottom : prevChildMargin.right;

            // Gap from the previous child's position to the new one: the previous child's size and
            // trailing margin, the new child's leading margin, and spacing.
            offsetPos[axis] = GetChildSizeAlongAxis(prevRect, axis) + postMargin + preMargin + spacing;
            pos = prevRect.anchoredPosition + direction * offsetPos;
        }
        else
        {
            // The first child sits at the start padding plus its own leading margin, negated on y.
            // Example: a vertical layout with top padding 10 and top margin 2 gives y = -12.
            pos[axis] = axis != 0 ? -(padding.top + preMargin) : padding.left + preMargin;
        }

        // The cross-axis position is reset to the padding start in both branches.
        if (axis == 0)
            pos[1] = -padding.top;
        else
            pos[0] = padding.left;

        rectToAdd.anchoredPosition = pos;

        rectChildren.Add(rectToAdd);

        CalculateContentSize();
    }
    /// <summary>
    /// Only forgets the children; their GameObjects and positions stay as they are, and the content
    /// size drops to the padding total.
    /// </summary>
    public void Clear()
    {
        rectChildren.Clear();
        CalculateContentSize();
    }

    private void CalculateContentSize()
    {
        int axis = type == LayoutType.horizontal ? 0 : 1;

        float newSize;

        int pad = axis != 0 ? padding.vertical : padding.horizontal;

        if (rectChildren.Count > 0)
        {
            RectTransform lastRect = rectChildren[rectChildren.Count - 1];

            Margin childMargin = GetChildMargin(lastRect);

            float post = axis != 0 ? padding.bottom : padding.right;
            float postMargin = axis != 0 ? childMargin.bottom : childMargin.right;

            // Content size reaches from the origin to the far edge of the last child, plus the end
            // padding. Continuing the example with bottom padding 10, height 50 and bottom margin
            // 3: 12 + 10 + 50 + 3 = 75. A second child added with spacing 5 lands at -72 and gives
            // 135.
            newSize = Mathf.Abs(lastRect.anchoredPosition[axis]) + post;
            newSize += GetChildSizeAlongAxis(lastRect, axis) + postMargin;
        }
        else
        {
            newSize = pad;
        }

        contentSize = newSize;

        contentSizeWithoutPadding = contentSize - pad;

        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, contentSize);
    }

    public void Insert(RectTransform rectToInsert)
    {
        int axis = type == LayoutType.horizontal ? 0 : 1;
        int direction = axis == 0 ? 1 : -1;

        Vector2 offsetPos = Vector2.zero;
        Vector2 pos = Vector2.zero;

        Margin childMargin = GetChildMargin(rectToInsert);

        float postMargin = axis != 0 ? childMargin.bottom : childMargin.right;

        if (rectChildren.Count > 0)
        {
            RectTransform firstRect = rectChildren[0];

            Margin firstChildMargin = GetChildMargin(firstRect);

            float preMargin = axis != 0 ? firstChildMargin.top : firstChildMargin.left;

            // The offset uses the inserted child's own size, because its far edge must stop just
            // before the first child's leading margin.
            offsetPos[axis] = GetChildSizeAlongAxis(rectToInsert, axis) + preMargin + postMargin + spacing;
            // Steps back from the first child, leftward on x and upward on y.
            pos = firstRect.anchoredPosition - direction * offsetPos;
        }
        else
        {
            pos[axis] = axis != 0 ? -(padding.top + childMargin.top) : padding.left + childMargin.left;
        }

        if (axis == 0)
            pos[1] = -padding.top;
        else
            pos[0] = padding.left;

        rectToInsert.anchoredPosition = pos;

        rectChildren.Insert(0, rectToInsert);

        CalculateContentSize();
    }

    /// <summary>
    /// Hides the cross-axis start padding by setting it to padding_offset, after caching both
    /// padding totals for FitSize and the replaced side in cached_padding. Calls must be paired
    /// with ResetPadding; a second call before that would cache padding_offset itself.
    /// </summary>
    public void SetPaddingOutOfScroll()
    {
        _paddingOutOfScroll = true;
        horizontal = padding.horizontal;
        vertical = padding.vertical;

        if (type == LayoutType.horizontal)
        {
            cached_padding = padding.top;
            padding.top = padding_offset;
        }
        else
        {
            cached_padding = padding.left;
            padding.left = padding_offset;
        }
    }

    /// <summary>
    /// Restores only the side replaced by SetPaddingOutOfScroll; horizontal and vertical keep their
    /// cached values.
    /// </summary>
    public void ResetPadding()
    {
        _paddingOutOfScroll = false;

        if (type == LayoutType.horizontal)
        {
            padding.top = cached_padding;
        }
        else
        {
            padding.left = cached_padding;
        }
    }

    /// <summary>
    /// Recomputes every position from the padding start in list order. A child whose GameObject is
    /// inactive still takes up its size and spacing, but its margins are skipped.
    /// </summary>
    public void ArrangeChildren()
    {
        float axisPos = type == LayoutType.vertical ? padding.top : padding.left;
       
        if (type == LayoutType.vertical)
        {
            foreach (var child in rectChildren)
            {
                Margin childMargin = GetChildMargin(child);

                axisPos += child.gameObject.activeSelf ? childMargin.top : 0;
                child.anchoredPosition = new Vector2(padding.left, -axisPos);

                float size = GetChildSizeAlongAxis(child, 1) + spacing;
                axisPos += size + (child.gameObject.activeSelf ? childMargin.bottom : 0);
            }
        }
        else
        {
            foreach (var child in rectChildren)
            {
                Margin childMargin = GetChildMargin(child);

                axisPos += child.gameObject.activeSelf ? childMargin.left : 0;
                child.anchoredPosition = new Vector2(axisPos, -padding.top);

                float size = GetChildSizeAlongAxis(child, 0) + spacing;
                axisPos += size + (child.gameObject.activeSelf ? childMargin.right : 0);
            }
        }

        CalculateContentSize();
    }

    /// <summary>
    /// Attaches a Margin component when the child has none, so every child passed through here ends
    /// up with one.
    /// </summary>
    protected static Margin GetChildMargin(RectTransform child)
    {
        Margin result = child.GetComponent<Margin>();

        if (result == null)
        {
            result = child.gameObject.AddComponent<Margin>();
        }

        return result;
    }
}
