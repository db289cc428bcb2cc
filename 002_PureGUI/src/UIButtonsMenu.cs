/*
 * Positions and fills a pop-up menu of pooled buttons next to a selected list item, then shows and
 * hides it. Initialize finds the child objects once, and they form fixed pools. Each public Setup
 * method resets those pools and writes the given strings into the first pool buttons. If any
 * button became active, it then calls a SetupBtns overload that measures the active buttons, picks
 * a vertical alignment and moves the menu under the item, the scroll view or the enclosing UIForm.
 * Show and Hide toggle the object, the target widget's Selected flag and an optional
 * ItemsAnimator, and Show does nothing until a setup has run Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Deriving from VerticalLayoutGroup supplies the spacing, padding and childAlignment values that
/// the size and position math below reads.
/// </summary>
[RequireComponent(typeof(ContentSizeFitter))]
public class UIButtonsMenu : VerticalLayoutGroup
{
    public enum VerticalAlingmentMode
    {
        Top,
        Center,
        Bottom
    }

    /// <summary>
    /// Per-button options looked up by content string in AddContentToButtons: gray state,
    /// interactable flag, an icon key matched against icon object names, and a replay ident of
    /// which only the first non-empty one is kept.
    /// </summary>
    public class ButtonSetupInfo
    {
        public string IconContentStringKey;
        public bool Gray;
        public string ReplayIdent;
        public bool Enabled;

        public ButtonSetupInfo(string iconContentStringKey, bool gray = false, string replayIdent = "", bool enabled = true)
        {
            IconContentStringKey = iconContentStringKey;
            Gray = gray;
            ReplayIdent = replayIdent;
            Enabled = enabled;
        }

        public ButtonSetupInfo(bool gray, string replayIdent = "", bool enabled = true)
        {
            IconContentStringKey = string.Empty;
            Gray = gray;
            ReplayIdent = replayIdent;
            Enabled = enabled;
        }
    }

    private ItemsAnimator _menuAnimator;
    private RectTransform _target;
    public RectTransform Target
    {
        get { return _target; }
    }
    /// <summary>
    /// Filled during setup from the first matching entry with a non-empty ReplayIdent, and reset to
    /// null by every Setup call through Clear.
    /// </summary>
    private string _replayIdend;
    public string ReplayIdend
    {
        get { return _replayIdend; }
    }
    /// <summary>
    /// Buttons filled by the last setup, in reverse fill order because each is inserted at index 0;
    /// sizing and vertical alignment read only this list.
    /// </summary>
    private List<UIMenuButton> _activeButtonsContent = new List<UIMenuButton>();
    /// <summary>
    /// Stays null until Initialize runs, which makes Show and HideContent return early before the
    /// first setup.
    /// </summary>
    private GameObject _go;
    private bool _inititialized;
    private List<Image> _icons = new List<Image>();
    private List<FX_Btn> _buttons = new List<FX_Btn>();
    private List<UIMenuButton> _menuButtons = new List<UIMenuButton>();
    public bool TargetItemSelectable = true;

    /// <summary>
    /// Sorts each direct child into one pool, testing UIMenuButton first, then FX_Btn, then Image,
    /// so a child carrying several of these joins only the first matching list. Pools keep sibling
    /// order, which decides which button gets which content index. Runs once; later calls return at
    /// the guard, so children added afterwards are not picked up.
    /// </summary>
    private void Initialize()
    {
        if (_inititialized == true)
        {
            return;
        }

        _menuAnimator = GetComponent<ItemsAnimator>();

        _go = gameObject;

        foreach (Transform child in transform)
        {
            UIMenuButton menuButton = child.gameObject.GetComponent<UIMenuButton>();
            if (menuButton != null)
            {
                _menuButtons.Add(menuButton);
                continue;
            }
            var btn = child.gameObject.GetComponent<FX_Btn>();
            if (btn != null)
            {
                _buttons.Add(btn);
                continue;
            }
            Image icon = child.gameObject.GetComponent<Image>();
            if (icon != null)
            {
                _icons.Add(icon);
            }
        }

        _inititialized = true;
    }

    /// <summary>
    /// Содержимое элементов меню позиционирует автоматически
    /// </summary>
    /// <param name="item">Выбранный элемент списка</param>
    /// <param name="content">Надписи для кнопок</param>
    public void SetupButtonsWithAutoAlignment(RectTransform item, UIScrollList scroll, params string[] content)
    {
        // Every setup variant follows the same order: scan the pools, remember the target, reset
        // all buttons and icons with their content strings, fill, and stop without moving the menu
        // when nothing was filled.
        Initialize();

        _target = item;

        // Passing true also empties ContentString, which is what the pool getters treat as a free
        // button.
        Clear(true);
        AddContentToButtons(content);
        // An empty content array leaves the menu where it was; nothing is reparented here.
        if (_activeButtonsContent.Count == 0)
        {
            return;
        }

        SetupBtns(item, scroll);
    }

    /// <summary>
    /// Содержимое элементов меню позиционирует автоматически. Для кнопок меняем локальное позиционирование.
    /// </summary>
    /// <param name="item">Выбранный элемент списка</param>
    /// <param name="content">Надписи для кнопок</param>
    public void SetupButtonsWithAutoAlignment(RectTransform item, UIScrollList scroll, bool positionButtonsShurpFromScrollUpBottomEdges, params string[] content)
    {
        Initialize();

        _target = item;

        Clear(true);
        AddContentToButtons(content);
        if (_activeButtonsContent.Count == 0)
        {
            return;
        }

        // Only the sharp-edge flag differs from the first overload; alignment is still computed
        // from the scroll bounds.
        SetupBtns(item, scroll, positionButtonsShurpFromScrollUpBottomEdges: positionButtonsShurpFromScrollUpBottomEdges);
    }

    public void SetupButtonsWithAutoAlignment(RectTransform item, UIScrollList scroll, bool positionButtonsShurpFromScrollUpBottomEdges, Dictionary<string, ButtonSetupInfo> customButtonsSetup, params string[] content)
    {
        Initialize();

        _target = item;

        Clear(true);
        AddContentToButtons(content, customButtonsSetup);
        if (_activeButtonsContent.Count == 0)
        {
            return;
        }

        SetupBtns(item, scroll, positionButtonsShurpFromScrollUpBottomEdges: positionButtonsShurpFromScrollUpBottomEdges);
    }

    /// <summary>
    /// The offset shifts both the item centre used for bounds tests and the final anchored x and y.
    /// calculateAlignment is false, so the given alignment is used as is. It is recalculated only
    /// when the sharp-edge flag triggers scroll positioning.
    /// </summary>
    public void SetupButtonsWidgetCustomCenter(RectTransform item, UIScrollList scroll, Vector2 offset, bool positionButtonsShurpFromScrollUpBottomEdges, VerticalAlingmentMode alignment = VerticalAlingmentMode.Center, params string[] content)
    {
        Initialize();

        _target = item;

        Clear(true);
        AddContentToButtons(content);
        if (_activeButtonsContent.Count == 0)
        {
            return;
        }

        SetupBtns(item, scroll, alignment, false, offset, positionButtonsShurpFromScrollUpBottomEdges);
    }

    /// <summary>
    /// Содержимое элементов меню задается вручную. Позиционирование добавится автоматически относительно 0, 0 центральной оси
    /// </summary>
    /// <param name="item">Выбранный элемент списка</param>
    /// <param name="content">Надписи для кнопок</param>
    public void SetupButtonsWithoutAutoAlignment(RectTransform item, params string[] content)
    {
        Initialize();

        _target = item;

        Clear(true);
        AddContentToButtons(content);
        if (_activeButtonsContent.Count == 0)
        {
            return;
        }

        SetupBtns(item);
    }

    public void SetupButtonsWithoutAutoAlignment(RectTransform item, Dictionary<string, ButtonSetupInfo> customButtonsSetup, params string[] content)
    {
        Initialize();

        _target = item;

        Clear(true);
        AddContentToButtons(content, customButtonsSetup);
        if (_activeButtonsContent.Count == 0)
        {
            return;
        }

        SetupBtns(item);
    }

    /// <summary>
    /// Scroll-free placement: the menu is centred vertically on the item's anchor point (Center
    /// mode gives y 0), shifted sideways by half its width plus padding, and left parented to the
    /// item rather than moved to the form.
    /// </summary>
    private void SetupBtns(RectTransform item)
    {

        float height;
        float width;
        GetPanelHeightAndWidth(out height, out width);

        float halfMenuHeight = height / 2;

        float x = GetAnchoredXByAlignment(width);

        float y = GetAnchoredYByAlignment(VerticalAlingmentMode.Center, halfMenuHeight);

        rectTransform.SetParent(item);

        rectTransform.anchoredPosition = new Vector2(x, y);

    }

    /// <summary>
    /// The caller's alignment is applied directly; with the sharp-edge flag off, the scroll list
    /// only affects nothing beyond the final move under the UIForm.
    /// </summary>
    public void SetupButtons(VerticalAlingmentMode alignment, RectTransform item, UIScrollList scroll, params string[] content)
    {
        Initialize();

        _target = item;

        Clear(true);
        AddContentToButtons(content);
        if (_activeButtonsContent.Count == 0)
        {
            return;
        }

        SetupBtns(item, scroll, alignment, false);
    }

    public void SetupButtonsCustomButtonsSetup(VerticalAlingmentMode alignment, RectTransform item, UIScrollList scroll, Dictionary<string, ButtonSetupInfo> customButtonsSetup, bool positionButtonsShurpFromScrollUpBottomEdges, params string[] content)
    {
        Initialize();

        _target = item;

        Clear(true);
        AddContentToButtons(content, customButtonsSetup);
        if (_activeButtonsContent.Count == 0)
        {
            return;
        }

        SetupBtns(item, scroll, alignment, false, positionButtonsShurpFromScrollUpBottomEdges: positionButtonsShurpFromScrollUpBottomEdges);
    }

    public void SetupButtonsWithAutoAlignmentCustomButtonsSetup(RectTransform item, UIScrollList scroll, Dictionary<string, ButtonSetupInfo> customButtonsSetup, bool positionButtonsShurpFromScrollUpBottomEdges, params string[] content)
    {
        Initialize();

        _target = item;

        Clear(true);
        AddContentToButtons(content, customButtonsSetup);
        if (_activeButtonsContent.Count == 0)
        {
            return;
        }

        SetupBtns(item, scroll, positionButtonsShurpFromScrollUpBottomEdges: positionButtonsShurpFromScrollUpBottomEdges);
    }

    /// <summary>
    /// Resets the replay ident and all pooled buttons and icons but leaves _activeButtonsContent
    /// untouched; AddContentToButtons rebuilds that list only when it receives content.
    /// </summary>
    private void Clear(bool clearContentString = false)
    {
        _replayIdend = null;
        ClearButtons(clearContentString);
        ClearIcons();
    }

    /// <summary>
    /// Positions the menu in passes. Anchored coordinates are first computed relative to the item,
    /// then, if requested, rewritten relative to the scroll list. Finally the menu is moved under
    /// the nearest UIForm with its world position kept and its scale reset to one.
    /// </summary>
    private void SetupBtns(RectTransform item, UIScrollList scroll, VerticalAlingmentMode alignment = VerticalAlingmentMode.Center, bool calculateAlignment = true, Vector2? offset = null, bool positionButtonsShurpFromScrollUpBottomEdges = false)
    {
        if (_activeButtonsContent.Count == 0)
        {
            return;
        }

        Vector3[] corners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 1 gives
        // the top and index 0 the bottom.
        item.GetWorldCorners(corners);

        var top = corners[1].y;
        var bottom = corners[0].y;
        var center = bottom + (top - bottom) / 2;

        // The item's vertical centre, moved by the offset when one is given; this is the point
        // tested against the scroll bounds.
        var itemY = offset.HasValue == false ? center : center + offset.Value.y;

        VerticalAlingmentMode mode = alignment;

        float height;
        float width;
        GetPanelHeightAndWidth(out height, out width);

        float halfMenuHeight = height / 2;

        // Bounds come from the scrollRect's own transform, while the sharp-edge placement below
        // measures the UIScrollList's RectTransform.
        if (scroll != null)
        {
            scroll.scrollRect.GetComponent<RectTransform>().GetWorldCorners(corners);
            top = corners[1].y;
            bottom = corners[0].y;
        }
        // The corners are reused for the scroll view's bounds. The alignment is computed only when
        // calculateAlignment is true and a scroll list is given, otherwise the caller's mode is kept.
        mode = !calculateAlignment || scroll == null ? alignment : GetAlignment(itemY, halfMenuHeight, top, bottom);

        // With a 200 wide menu and right padding 10, x is -110; for a left-side childAlignment it
        // is 100 plus left padding instead.
        float x = GetAnchoredXByAlignment(width) + (offset.HasValue == false ? 0f : offset.Value.x);

        // Example: three 40-high buttons, spacing 10 and padding 5 top and bottom give height 150,
        // half 75; Top mode gives y 75 - 20 = 55, Bottom -55, Center 0.
        float y = GetAnchoredYByAlignment(mode, halfMenuHeight) + (offset.HasValue == false ? 0f : offset.Value.y);

        // Parenting to the item first makes the anchored position relative to it; the later
        // SetParent calls keep world position, so this placement carries over.
        rectTransform.SetParent(item);
        rectTransform.anchoredPosition = new Vector2(x, y);

        if (scroll != null)
        {
            RectTransform scrollRectTran = scroll.GetComponent<RectTransform>();

            if (positionButtonsShurpFromScrollUpBottomEdges == true)
            {
                // SetParent keeps the world position, so anchoredPosition now reads the same spot
                // in the scroll's space before y is replaced.
                rectTransform.SetParent(scrollRectTran);
                if (calculateAlignment == true)
                {
                    // The mode from the item test is reused: Center keeps the current y, Top and
                    // Bottom pin the menu to a scroll edge.
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, GetScrollAnchoredYByAlignment(mode, rectTransform.anchoredPosition.y, scroll, halfMenuHeight));
                }
                else
                {
                    // The mode is recomputed from the placed menu's own world y, so a
                    // caller-chosen alignment gives way when the menu leaves the scroll bounds.
                    mode = GetAlignment(rectTransform.transform.position.y, halfMenuHeight, top, bottom);
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, GetScrollAnchoredYByAlignment(mode, rectTransform.anchoredPosition.y, scroll, halfMenuHeight));
                }
            }
        }

        // The final parent is the UIForm found above the menu. World position is kept, and the
        // scale is reset to one under the form.
        var form = this.FindParentObject<UIForm>();

        rectTransform.SetParent(form.rectTransform, true);
        rectTransform.localScale = Vector3.one;
    }


    /// <summary>
    /// Center when the menu, centred on the widget, fits between the scroll edges; otherwise Bottom
    /// if its lower edge still clears the scroll bottom, else Top. Example with scroll top 500,
    /// bottom 100 and half height 75: widget y 300 gives Center, 450 gives Bottom (525 &gt; 500,
    /// 375 &gt; 100), 150 gives Top (75 &lt; 100).
    /// </summary>
    private VerticalAlingmentMode GetAlignment(float selectedWidgetY, float menuHalfHeight, float scrollUpY, float scrollBottomY)
    {
        VerticalAlingmentMode result;

        if (InsideBounds(selectedWidgetY, menuHalfHeight, scrollUpY, scrollBottomY))
        {
            result = VerticalAlingmentMode.Center;
        }
        else
        {
            if (selectedWidgetY - menuHalfHeight > scrollBottomY)
            {
                result = VerticalAlingmentMode.Bottom;
            }
            else
            {
                result = VerticalAlingmentMode.Top;
            }
        }

        return result;
    }
    /// <summary>
    /// Both edges are inclusive: a menu touching an edge still counts as inside.
    /// </summary>
    private bool InsideBounds(float selectedWidgetY, float menuHalfHeight, float scrollUpY, float scrollBottomY)
    {
        return selectedWidgetY + menuHalfHeight <= scrollUpY && selectedWidgetY - menuHalfHeight >= scrollBottomY;
    }

    /// <summary>
    /// Height is the sum of active button heights plus spacing between them and top and bottom
    /// padding; width is the widest button. Callers reach it only with at least one active button;
    /// with none, (0 - 1) * spacing would make the height negative.
    /// </summary>
    private void GetPanelHeightAndWidth(out float height, out float width)
    {
        height = 0f;
        width = 0f;
        RectTransform cell;
        foreach (UIMenuButton button in _activeButtonsContent)
        {
            cell = button.GetComponent<RectTransform>();
            height += cell.rect.height;
            if (cell.rect.width > width)
            {
                width = cell.rect.width;
            }
        }
        height += (_activeButtonsContent.Count - 1) * spacing + padding.top + padding.bottom;
    }

    /// <summary>
    /// Horizontal offset from the item's anchor: by default half the menu width plus right padding
    /// toward negative x, and for any left-side childAlignment half the width plus left padding
    /// toward positive x.
    /// </summary>
    private float GetAnchoredXByAlignment(float menuWidth)
    {
        float x = -menuWidth / 2 - padding.right;
        switch (childAlignment)
        {
            case TextAnchor.UpperLeft:
            case TextAnchor.MiddleLeft:
            case TextAnchor.LowerLeft:
                x = menuWidth / 2 + padding.left;
                break;
        }

        return x;
    }

    /// <summary>
    /// Center mode and an empty active list give 0. Top uses the height of element 0 and Bottom
    /// that of the last element; because the list is filled in reverse, these are the last and
    /// first filled buttons.
    /// </summary>
    private float GetAnchoredYByAlignment(VerticalAlingmentMode mode, float menuHalfHeight)
    {
        float y = 0f;

        if (_activeButtonsContent.Count > 0)
        {
            switch (mode)
            {
                case VerticalAlingmentMode.Top:
                    y = menuHalfHeight - _activeButtonsContent[0].GetComponent<RectTransform>().rect.height / 2;
                    break;
                case VerticalAlingmentMode.Bottom:
                    y = -menuHalfHeight + _activeButtonsContent[_activeButtonsContent.Count - 1].GetComponent<RectTransform>().rect.height / 2;
                    break;
                default:
                    break;
            }
        }
        return y;
    }

    /// <summary>
    /// Falls back to the centre-mode y when the scroll has no RectTransform. sizeDelta is used when
    /// positive, otherwise rect.height, since stretched anchors can leave sizeDelta at zero or
    /// below. Example: a 600 high scroll and half height 75 give -225 for Top and 225 for Bottom,
    /// half a menu height in from each edge of a centred scroll rect.
    /// </summary>
    private float GetScrollAnchoredYByAlignment(VerticalAlingmentMode mode, float centerModeMenuY, UIScrollList scroll, float menuHalfHeight)
    {
        float y = centerModeMenuY;

        RectTransform scrollTran = scroll.GetComponent<RectTransform>();

        if (scrollTran == null)
        {
            return y;
        }

        float scrollTranHeight = scrollTran.sizeDelta.y > 0 ? scrollTran.sizeDelta.y : scrollTran.rect.height;

        switch (mode)
        {
            case VerticalAlingmentMode.Top:
                y = -scrollTranHeight / 2 + menuHalfHeight;
                break;
            case VerticalAlingmentMode.Bottom:
                y = scrollTranHeight / 2 - menuHalfHeight;
                break;
        }

        return y;
    }


    /// <summary>
    /// Content index i goes to pooled menu button i, and strings beyond the pool size are dropped.
    /// Null or empty content returns before the active list is rebuilt. Each filled button is
    /// activated and inserted at index 0, so for content A, B, C the active list reads C, B, A.
    /// </summary>
    private void AddContentToButtons(string[] content)
    {
        if (content == null || content.Length == 0)
        {
            return;
        }

        _activeButtonsContent.Clear();

        if (_menuButtons.Count > 0)
        {
            UIMenuButton menuButton;
            FX_Btn btn;
            string buttonContent;

            for (var i = 0; i < content.Length; i++)
            {
                if (i >= _menuButtons.Count)
                {
                    break;
                }

                menuButton = _menuButtons[i];
                btn = menuButton.Button;
                buttonContent = content[i];
                btn.ContentString = buttonContent;
                btn.FxTextProp.text = buttonContent;
                menuButton.gameObject.SetActive(true);
                _activeButtonsContent.Insert(0, menuButton);
            }
        }
    }

    /// <summary>
    /// Same filling as the plain overload, plus an icon whose object name equals the dictionary
    /// value, moved under the button and shown. The dictionary is read without a null check, so it
    /// has to be present.
    /// </summary>
    private void AddContentToButtons(string[] content, Dictionary<string, string> customIconsSetup)
    {
        if (content == null || content.Length == 0)
        {
            return;
        }

        _activeButtonsContent.Clear();

        if (_menuButtons.Count > 0)
        {
            UIMenuButton menuButton;
            FX_Btn btn;
            Image icon;
            string buttonContent;

            for (var i = 0; i < content.Length; i++)
            {
                if (i >= _menuButtons.Count)
                {
                    break;
                }

                menuButton = _menuButtons[i];
                btn = menuButton.Button;
                buttonContent = content[i];
                btn.ContentString = buttonContent;
                btn.FxTextProp.text = buttonContent;
                menuButton.gameObject.SetActive(true);
                if (customIconsSetup.ContainsKey(buttonContent))
                {
                    icon = FindIconByCustomIconContentString(customIconsSetup[buttonContent]);
                    if (icon != null)
                    {
                        icon.rectTransform.SetParent(btn.GetComponent<RectTransform>());
                        icon.gameObject.SetActive(true);
                    }
                }
                _activeButtonsContent.Insert(0, menuButton);
            }
        }
    }

    /// <summary>
    /// Content without an entry, or a null dictionary, gets a default button: not gray and
    /// interactable. The icon is looked up by IconContentStringKey and moved under the button;
    /// unmatched icons stay hidden from Clear.
    /// </summary>
    private void AddContentToButtons(string[] content, Dictionary<string, ButtonSetupInfo> customButtonsSetup)
    {
        if (content == null || content.Length == 0)
        {
            return;
        }

        _activeButtonsContent.Clear();

        if (_menuButtons.Count > 0)
        {
            UIMenuButton menuButton;
            FX_Btn btn;
            Image icon;
            string buttonContent;

            for (var i = 0; i < content.Length; i++)
            {
                if (i >= _menuButtons.Count)
                {
                    break;
                }
                buttonContent = content[i];
                ButtonSetupInfo info;
                if (customButtonsSetup != null && customButtonsSetup.ContainsKey(buttonContent))
                {
                    info = customButtonsSetup[buttonContent];
                }
                else
                {
                    info = null;
                }

                // Only the first non-empty ident in content order is kept, because Clear reset the
                // field to null before filling.
                if (info != null && string.IsNullOrEmpty(info.ReplayIdent) == false && string.IsNullOrEmpty(_replayIdend) == true)
                {
                    _replayIdend = info.ReplayIdent;
                }

                menuButton = _menuButtons[i];
                btn = menuButton.Button;
                btn.ContentString = buttonContent;
                btn.FxTextProp.text = buttonContent;
                btn.SetGrayScale(info == null ? false : info.Gray);
                btn.interactable = info == null ? true : info.Enabled;
                menuButton.gameObject.SetActive(true);
                if (info != null)
                {
                    icon = FindIconByCustomIconContentString(info.IconContentStringKey);
                    if (icon != null)
                    {
                        icon.rectTransform.SetParent(btn.rectTransform);
                        icon.gameObject.SetActive(true);
                    }
                }
                _activeButtonsContent.Insert(0, menuButton);
            }
        }
    }

    /// <summary>
    /// An FX_Btn counts as free while its ContentString is empty; Clear(true) empties every one.
    /// </summary>
    private FX_Btn GetButtonFormPool()
    {
        FX_Btn btn;
        for (int i = 0; i < _buttons.Count; i++)
        {
            btn = _buttons[i];
            if (string.IsNullOrEmpty(btn.ContentString) == true)
            {
                return btn;
            }
        }
        return null;
    }

    /// <summary>
    /// Same free-slot rule for menu buttons. HideContent keeps content strings, so buttons filled
    /// by the last setup stay taken until the next setup clears them.
    /// </summary>
    private UIMenuButton GetMenuButtonFormPool()
    {
        UIMenuButton menuBtn;
        for (int i = 0; i < _menuButtons.Count; i++)
        {
            menuBtn = _menuButtons[i];
            if (string.IsNullOrEmpty(menuBtn.Button.ContentString) == true)
            {
                return menuBtn;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches by GameObject name exactly. The first icon in sibling order wins when names repeat,
    /// and a key with no match yields null, which callers skip.
    /// </summary>
    private Image FindIconByCustomIconContentString(string key)
    {
        if (_icons == null) { return null; }
        Image img;
        for (int i = 0; i < _icons.Count; i++)
        {
            img = _icons[i];
            if (img.name == key)
            {
                return img;
            }
        }
        return null;
    }

    /// <summary>
    /// Stops any running animation before activating. The target widget is marked selected only
    /// when TargetItemSelectable is set, and with no target the show animation is not started.
    /// </summary>
    public void Show()
    {
        if (_go == null)
        {
            return;
        }

        StopAnimator();
        _go.SetActive(true);

        if (_target == null)
        {
            return;
        }

        UITypedItemWidget uiItemWidget = _target.GetComponent<UITypedItemWidget>();
        if (uiItemWidget != null && TargetItemSelectable == true)
        {
            uiItemWidget.Selected = true;
        }

        if (_menuAnimator != null)
        {
            _menuAnimator.ShowOrHide(true);
        }
    }

    private void StopAnimator()
    {
        if (_menuAnimator != null)
        {
            _menuAnimator.Stop();
        }
    }

    /// <summary>
    /// With an animator, a call made while it is running is ignored, and the content is hidden only
    /// from the completion callback. Passing false, or having no animator, hides at once.
    /// </summary>
    public void Hide(bool animation = true)
    {
        if (_menuAnimator != null && animation == true)
        {
            if (_menuAnimator.Running == true)
            {
                return;
            }

            _menuAnimator.ShowOrHide(false, HideAnimationCompleted);
        }
        else
        {
            HideContent();
        }
    }

    private void HideAnimationCompleted()
    {
        HideContent();
    }

    /// <summary>
    /// Deselects the target the same way Show selected it, forgets the target and clears button
    /// texts. It keeps ContentString values, unlike the Clear(true) used by setup.
    /// </summary>
    public void HideContent()
    {

        if (_go == null)
        {
            return;
        }

        StopAnimator();

        if (_activeButtonsContent != null)
        {
            _activeButtonsContent.Clear();
        }
        _go.SetActive(false);

        if (_target != null)
        {
            UITypedItemWidget uiItemWidget = _target.GetComponent<UITypedItemWidget>();
            if (uiItemWidget != null && TargetItemSelectable == true)
            {
                uiItemWidget.Selected = false;
            }
        }
        _target = null;
        ClearButtons();
    }

    /// <summary>
    /// Resets both pools: text, interactable, active and gray state. ContentString is emptied only
    /// on request, which is what frees a button for the pool getters.
    /// </summary>
    private void ClearButtons(bool clearContentString = false)
    {
        if (_menuButtons.Count > 0)
        {
            UIMenuButton menuButton;
            FX_Btn btn;
            for (int i = 0; i < _menuButtons.Count; i++)
            {
                menuButton = _menuButtons[i];
                btn = menuButton.Button;
                if (clearContentString == true)
                {
                    btn.ContentString = string.Empty;
                }
                btn.FxTextProp.text = string.Empty;
                btn.interactable = true;
                menuButton.gameObject.SetActive(false);
                btn.SetGrayScale(false);
            }
        }
        if (_buttons.Count > 0)
        {
            FX_Btn button;
            for (int i = 0; i < _buttons.Count; i++)
            {
                button = _buttons[i];
                if (clearContentString == true)
                {
                    button.ContentString = string.Empty;
                }
                button.FxTextProp.text = string.Empty;
                button.interactable = true;
                button.gameObject.SetActive(false);
                button.SetGrayScale(false);
            }
        }
    }

    /// <summary>
    /// Only deactivates icons; each keeps whatever parent a previous setup gave it.
    /// </summary>
    private void ClearIcons()
    {
        if (_icons == null) { return; }

        Image img;
        for (int i = 0; i < _icons.Count; i++)
        {
            img = _icons[i];
            img.gameObject.SetActive(false);
        }
    }
}
