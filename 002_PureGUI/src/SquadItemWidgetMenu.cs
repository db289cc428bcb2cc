/*
 * Shows a vertical column of text buttons next to a target widget and places them relative to it.
 * Each public Setup method records the target, then calls Clear to reset the replay ident, buttons
 * and icons. It then fills buttons from the content strings and, if the list is non-empty, hands
 * it to a SetupBtns overload that writes each button's local Y. _activeContent holds the filled
 * buttons in reverse content order and is what the positioning code walks. Show and Hide toggle
 * the menu's Widget and the target's Selected flag, and Hide also drops the list and the target.
 */
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class SquadItemWidgetMenu :  PureWidget
{
    public enum VerticalAlingmentMode
    {
        Top,
        Center,
        Bottom
    }

    /// <summary>
    /// Icon widgets matched against a key by their Content.ContentString; a match is reparented
    /// under a button and activated.
    /// </summary>
    public PureWidget[] Icons;
    public PureButton[] Buttons;
    /// <summary>
    /// Second button pool, drawn from instead of Buttons by the ButtonSetupInfo path when Gray is
    /// set.
    /// </summary>
    public PureButton[] ButtonsGray;
    PureWidget _target;
    /// <summary>
    /// First non-empty ReplayIdent found while filling from ButtonSetupInfo entries; every Clear
    /// resets it to null.
    /// </summary>
    string _replayIdend;
    /// <summary>
    /// Buttons filled by the latest setup, last content string first because each is inserted at
    /// index 0. SetupBtns reads the button height from element 0, so each setup calls it only after
    /// checking the list is non-empty.
    /// </summary>
    List<PureButton> _activeContent = new List<PureButton>();

    /// <summary>
    /// When false, Show and Hide leave the target's Selected flag untouched.
    /// </summary>
    public bool TargetItemSelectable = true;
    public PureWidget Target { get { return _target; } }
    public string ReplayIdend { get { return _replayIdend; } }

    /// <summary>
    /// SetupBtns picks Top, Center or Bottom from the item's world Y and the scroll's edges.
    /// </summary>
    public void SetupButtonsWithAutoAlignment(PureWidget item, PureScrollList scroll,params string[] content)
    {
        _target = item;
        Clear(true);
        AddContentToButtons(content);
        if (_activeContent.Count == 0) return;
        SetupBtns(item, scroll);
    }

        /// <summary>
        /// Like the auto-aligned setup, but the alignment test uses the given Y in place of the
        /// item's position. The flag makes Top and Bottom placements start from the distance to the
        /// scroll's edges.
        /// </summary>
        public void SetupButtonsWidgetCustomCenter(PureWidget item, float calculateTypeOfAlignmentFromY,bool positionButtonsShurpFromScrollUpBottomEdges, PureScrollList scroll, params string[] content)
        {
            _target = item;
            Clear(true);
            AddContentToButtons(content); 
            if (_activeContent.Count == 0) return; 
            SetupBtns(item, scroll,calculateTypeOfAlignmentFromY: calculateTypeOfAlignmentFromY, positionButtonsShurpFromScrollUpBottomEdges: positionButtonsShurpFromScrollUpBottomEdges);
        }

        /// <summary>
        /// Always centers the column on Y 0, and no scroll edges are consulted.
        /// </summary>
        public void SetupButtonsWithoutAutoAlignment(PureWidget item, params string[] content)
    {
       _target = item;
        Clear(true);
        AddContentToButtons(content);
        if (_activeContent.Count == 0) return;
            SetupBtns(item);
    }

        /// <summary>
        /// Uses the given alignment as is; the scroll is still passed because SetupBtns reads its
        /// height and edges.
        /// </summary>
        public void SetupButtons(VerticalAlingmentMode alignment, PureWidget item, PureScrollList scroll,params string[] content)
    {
        _target = item;
        Clear(true);
        AddContentToButtons(content);
        if (_activeContent.Count == 0) return;
        SetupBtns(item,scroll,alignment,false);
    }

    /// <summary>
    /// Per-content-string options for the dictionary-driven setups: the icon key to attach, the
    /// pool to draw from, the replay ident to record, and whether the button is clickable.
    /// </summary>
    public class ButtonSetupInfo
    {
        public string IconContentStringKey;
        public bool Gray;
        public string ReplayIdent;
        public bool Enabled;

        public ButtonSetupInfo(string iconContentStringKey, bool gray = false, string replayIdent = "",bool enabled = true)
        {
            IconContentStringKey = iconContentStringKey;
            Gray = gray;
            ReplayIdent = replayIdent;
            Enabled = enabled;
        }

        /// <summary>
        /// Builds options with no icon key.
        /// </summary>
        public ButtonSetupInfo(bool gray, string replayIdent = "", bool enabled = true)
        {
            IconContentStringKey = string.Empty;
            Gray = gray;
            ReplayIdent = replayIdent;
            Enabled = enabled;
        }
    }

    /// <summary>
    /// Buttons come from the pools through the per-string options, and the alignment is fixed
    /// rather than computed.
    /// </summary>
    public void SetupButtonsCustomButtonsSetup(VerticalAlingmentMode alignment, PureWidget item, PureScrollList scroll, Dictionary<string, ButtonSetupInfo> customButtonsSetup, params string[] content)
    {
        _target = item;
        Clear(true);
        AddContentToButtons(content, customButtonsSetup);
        if (_activeContent.Count == 0) return;
        SetupBtns(item, scroll, alignment, false);
    }

    public void SetupButtonsWithAutoAlignmentCustomButtonsSetup(PureWidget item, PureScrollList scroll, Dictionary<string, ButtonSetupInfo> customButtonsSetup, params string[] content)
    {
        _target = item;
        Clear(true);
        AddContentToButtons(content, customButtonsSetup);
        if (_activeContent.Count == 0) return;
        SetupBtns(item, scroll);
    }

    /// <summary>
    /// Passing true empties every ContentString, which is what marks a button as free for
    /// GetButtonFormPool.
    /// </summary>
    void Clear(bool clearContentString = false)
    {
        _replayIdend = null;
        ClearButtons(clearContentString);
        ClearIcons();
    }

    /// <summary>
    /// Sets each active button's local Y. float.MinValue as calculateTypeOfAlignmentFromY means use
    /// the item's world Y. requiredHeightCenter works out to half the column height. With btnHeight
    /// 40 and three buttons, countHalf 1 and offset 0 give 0 + 40 + 20 = 60. With two buttons,
    /// offset -20 gives -20 + 40 + 20 = 40.
    /// </summary>
    void SetupBtns(PureWidget item,PureWidget scroll, VerticalAlingmentMode alignment = VerticalAlingmentMode.Center, bool calculateAlignment = true,float calculateTypeOfAlignmentFromY = float.MinValue, bool positionButtonsShurpFromScrollUpBottomEdges = false)
    {
        float itemY = calculateTypeOfAlignmentFromY == float.MinValue ? item.transform.position.y : calculateTypeOfAlignmentFromY;

        float scrollHeight = scroll.Transform.Height;
        float btnHeight = _activeContent[0].Transform.Height;
        float onhalfBtnHeight = btnHeight / 2;
        int countHalf = _activeContent.Count/2;
        // Even counts shift by half a button so the column straddles Y 0 evenly: two buttons of
        // height 40 land at 20 and -20.
        float offset = (_activeContent.Count & 1) == 0 ? -onhalfBtnHeight : 0;
        VerticalAlingmentMode actualAlingment = alignment;
        float requiredHeightCenter = offset + btnHeight * countHalf + onhalfBtnHeight;
        // The scroll's edges in world Y are its position plus or minus half its height.
        float scrollTopEdge = scroll.transform.position.y + scroll.Transform.Height / 2;
        float scrollBottomEdge = scroll.transform.position.y - scroll.Transform.Height / 2;
        if (calculateAlignment)
        {
            // Center wins when the whole column fits between the edges around itemY. Otherwise
            // Bottom is chosen if a column of all buttons running down from itemY would pass the
            // bottom edge, and Top in every other case.
            if (itemY - requiredHeightCenter >= scrollBottomEdge && (itemY + requiredHeightCenter <= scrollTopEdge))
            {
                actualAlingment = VerticalAlingmentMode.Center;
            }
            else if (itemY - btnHeight * (_activeContent.Count - 1) - onhalfBtnHeight < scrollBottomEdge)
            {
                actualAlingment = VerticalAlingmentMode.Bottom;
            }
            else
            {
                actualAlingment = VerticalAlingmentMode.Top;
            }
        }
        // These distances are used only when the edge flag is set; the top one is negative while
        // itemY is more than half a button below the top edge.
        float screenBottomEdgeDistanseToItem = itemY - scrollBottomEdge-onhalfBtnHeight;
        float screenTopEdgeDistanseToItem = itemY- scrollTopEdge+onhalfBtnHeight;
        switch (actualAlingment)
        {
            case VerticalAlingmentMode.Top:	
                for (int i = 0; i < _activeContent.Count; i++)
                { 
                    // Top fills from the end of the list: the last entry, which is the first
                    // content string, sits at 0 and each earlier entry one button higher.
                    _activeContent[_activeContent.Count - 1 - i].Transform.Y = positionButtonsShurpFromScrollUpBottomEdges ? screenTopEdgeDistanseToItem+btnHeight * i : btnHeight * i;
                }
                break;
            case VerticalAlingmentMode.Center:
                for (int i = 0;i < _activeContent.Count;i++)
                {
                    // Element 0, the last content string, gets the highest Y: three buttons of
                    // height 40 land at 40, 0 and -40.
                    _activeContent[i].Transform.Y = offset + btnHeight * (countHalf - i);
                }
                break;
            case VerticalAlingmentMode.Bottom:
                for (int i = 0; i < _activeContent.Count; i++)
                {
                    // Element 0 sits at 0, or at the bottom-edge distance when the flag is set,
                    // and each following entry one button lower.
                    _activeContent[i].Transform.Y = positionButtonsShurpFromScrollUpBottomEdges ? screenBottomEdgeDistanseToItem - btnHeight * i : -btnHeight * i;
                }
                break;
        }
    }

    /// <summary>
    /// Center-only variant giving the same Y values as the Center branch, with no scroll involved.
    /// </summary>
    void SetupBtns(PureWidget item)
    {
        float btnHeight = _activeContent[0].Transform.Height;
        float onhalfBtnHeight = btnHeight / 2;
        int countHalf = _activeContent.Count / 2;
        float offset = (_activeContent.Count & 1) == 0 ? -onhalfBtnHeight : 0;
        for (int i = 0; i < _activeContent.Count; i++)
        {
            _activeContent[i].Transform.Y = offset + btnHeight * (countHalf - i);
        }
    }

    /// <summary>
    /// Fills Buttons by index, so content beyond Buttons.Length is dropped. Null or empty content
    /// returns before _activeContent is touched.
    /// </summary>
    void AddContentToButtons(string[] content)
    {
        if (content == null|| content.Length == 0) return;
         _activeContent.Clear();
        PureButton btn;
        string s;
        for (int i = 0; i < content.Length; i++)
        {
            s = content[i];
            if (i < this.Buttons.Length)
            {
                btn = Buttons[i];
                btn.Content.ContentString = s;
                // The label child is optional; when present, its text mirrors the content string.
                if (btn.Content.ContentObject != null)
                {
                    btn.Content.ContentObject.GetComponent<PureLORLEBEXLabelWidget>().Text = s;
                }
                btn.Active = true;
                // Inserting at the front reverses the order, so the positioning code sees the last
                // string first.
                _activeContent.Insert(0, btn);
            }
        }
    }

    /// <summary>
    /// Same index-based fill as above, plus one icon per string. The dictionary maps a content
    /// string to an icon key, and an icon found by that key is moved under the button.
    /// </summary>
    void AddContentToButtons(string[] content, Dictionary<string, string> customIconsSetup)
    {
        if (content == null || content.Length == 0) return;
        _activeContent.Clear();
        PureButton btn;
        string s;
        for (int i = 0; i < content.Length; i++)
        {
           s = content[i];
            if (i < this.Buttons.Length)
            {
                btn = Buttons[i];
                btn.Content.ContentString = s;
                if (btn.Content.ContentObject != null)
                {
                    btn.Content.ContentObject.GetComponent<PureLORLEBEXLabelWidget>().Text = s;
                }
                btn.Active = true;
                if (customIconsSetup.ContainsKey(s))
                {
                    var icon = FindIconByCustomIconContentString(customIconsSetup[s]);
                    if (icon != null)
                    {
                        icon.Transform.Parent = btn.Transform;
                        icon.Active = true;
                    }
                }
                _activeContent.Insert(0, btn);
            }
        }
    }

    /// <summary>
    /// Draws buttons from the pools instead of by index, so gray and normal buttons can share one
    /// column. Strings without an entry get a normal, enabled button. When the chosen pool has no
    /// free button the string is skipped, so the list can end up shorter than the content.
    /// </summary>
    void AddContentToButtons(string[] content, Dictionary<string, ButtonSetupInfo> customButtonsSetup)
    {
        if (content == null || content.Length == 0) return;
        _activeContent.Clear();
        PureButton btn;
        ButtonSetupInfo currentButtonSetup;
        string s;
        for (int i = 0; i < content.Length; i++)
        {
            s = content[i];
            if (customButtonsSetup.ContainsKey(s))
            {
                currentButtonSetup = customButtonsSetup[s];
            }
            else
            {
                currentButtonSetup = null;
            }
            // Only the first non-empty ReplayIdent in content order is kept, since later ones find
            // _replayIdend already set.
            if (currentButtonSetup != null && !string.IsNullOrEmpty(currentButtonSetup.ReplayIdent) && string.IsNullOrEmpty(_replayIdend))
            {
                _replayIdend = currentButtonSetup.ReplayIdent;
            }
            btn = GetButtonFormPool(currentButtonSetup == null ? false : currentButtonSetup.Gray);
            if (btn == null)
            {
                continue;
            }
            // Setting ContentString claims the button, so the next pool lookup passes over it.
            btn.Content.ContentString = s;
            btn.Active = true;
            btn.Enabled = currentButtonSetup == null ? true : currentButtonSetup.Enabled;
            if (btn.Content.ContentObject != null)
            {
                btn.Content.ContentObject.GetComponent<PureLORLEBEXLabelWidget>().Text = s;
            }
            if (currentButtonSetup != null)
            {
                var icon = FindIconByCustomIconContentString(currentButtonSetup.IconContentStringKey);
                if (icon != null)
                {
                    icon.Transform.Parent = btn.Transform;
                    icon.Active = true;
                    icon.Transform.UpdateTransform();
                }
            }
            _activeContent.Insert(0, btn);
        }
    }

    /// <summary>
    /// Returns the first button in the chosen pool whose ContentString is empty, or null when all
    /// are taken. This relies on Clear(true) having emptied them before the fill.
    /// </summary>
    PureButton GetButtonFormPool(bool gray)
    {
        PureButton[] buttons = gray ? ButtonsGray : Buttons;
        foreach (PureButton btn in buttons)
        {
            if (string.IsNullOrEmpty(btn.Content.ContentString))
            {
                return btn;
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search returning the first icon whose ContentString equals the key, or null.
    /// </summary>
    PureWidget FindIconByCustomIconContentString(string key)
    {
        if (Icons == null)
        {
            return null;
        }
        PureWidget icon;
        for (int i = 0;i< Icons.Length;i++)
        {
            icon = Icons[i];
            if (icon.Content.ContentString == key)
            {
                return icon;
            }
        }  
        return null;
    }

    /// <summary>
    /// Only a SquadItemWidget target is marked selected.
    /// </summary>
    public void Show()
    {
        Widget.Active = true;
        if (_target != null && _target is SquadItemWidget && TargetItemSelectable) (_target as SquadItemWidget).Selected = true;
    }
    /// <summary>
    /// Clears the list and the target but calls ClearButtons with false, so each button keeps its
    /// ContentString until the next setup's Clear(true).
    /// </summary>
    public void Hide()
    {
        if (_activeContent != null)
        {
            _activeContent.Clear();
        }
        Widget.Active = false;
        if (_target != null && _target is SquadItemWidget && TargetItemSelectable) (_target as SquadItemWidget).Selected = false;
        _target = null;
        ClearButtons(false);
    }

    /// <summary>
    /// Deactivates every button in both pools and blanks their labels; ContentString is emptied
    /// only when asked.
    /// </summary>
    void ClearButtons(bool clearContentString = false)
    {
        PureButton btn;
        if (Buttons != null)
        {
			for (int i = 0;i<Buttons.Length;i++)
			{
                btn = Buttons[i];
                if (clearContentString) btn.Content.ContentString = string.Empty;
                if (btn.Content.ContentObject != null)
                {
                    btn.Content.ContentObject.GetComponent<PureLORLEBEXLabelWidget>().Text = string.Empty;
                }
                btn.Active = false;
            }
        }
        if (ButtonsGray != null)
        {
			for (int i = 0;i<ButtonsGray.Length;i++)
			{
				btn = ButtonsGray[i];
				if (clearContentString)     btn.Content.ContentString =  string.Empty;
				if (btn.Content.ContentObject != null)
				{
					btn.Content.ContentObject.GetComponent<PureLORLEBEXLabelWidget>().Text =  string.Empty;
				}
				btn.Active = false;
			}
        }
    }

    /// <summary>
    /// Icons are only deactivated; each keeps whatever parent an earlier setup gave it.
    /// </summary>
    void ClearIcons()
    {
        if (Icons == null)
        {
            return;
        }
        PureWidget icon;
        for (int i = 0; i < Icons.Length; i++)
        {
			icon = Icons[i];
            icon.Active = false;
        }
    }

    /// <summary>
    /// Walks up from the widget's transform until it reaches one whose widget is a SquadItemWidget,
    /// or one with no parent, and returns that transform. If no SquadItemWidget is found, the root
    /// transform comes back; a null starting transform returns null.
    /// </summary>
    static PureTransform FindParentPlayerItem(PureWidget senderAsWidget)
    {
        PureTransform senParrentTransform = senderAsWidget.Transform;
        if (senParrentTransform != null )
        while (senParrentTransform.Parent != null && !(senParrentTransform.Widget is SquadItemWidget))
        {
            senParrentTransform = senParrentTransform.Parent;
        }
        return senParrentTransform;
    }

    /// <summary>
    /// Recursively assigns the layer to the object and its whole child hierarchy, depth first.
    /// </summary>
    public static void SetLayer(int layer, GameObject _gameObject)
    {
        _gameObject.layer = layer;
        Transform child;
        for (int i = 0; i < _gameObject.transform.childCount; i++)
        {
            child = _gameObject.transform.GetChild(i);
            child.gameObject.layer = layer;
            SetLayer(layer, child.gameObject);
        }
    }
}
