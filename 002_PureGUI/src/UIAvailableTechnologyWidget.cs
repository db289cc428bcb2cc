/*
 * Renders one row of a scrollable list of available technologies or units: a count or a "new"
 * label, an atlas icon, level stars, and info and remove buttons. Refresh reads an
 * AvailableTechnologyItem, switches each element on or off from its flags, then lets
 * SetupRemoveParameters append any pending removal count to the counter. OnRemove changes the same
 * item object in place by raising its ItemsToRemoveCount, re-renders the row and notifies
 * ancestors by sending the removeMessageHandlerName message. AvailableTechnologyItem derives
 * ItemsCount by parsing its Text, and it holds ItemsToRemoveCount between zero and that count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIAvailableTechnologyWidget : UIScrollItem
{
    public GameObject CounterGroup;
    public FxText Counter;
    public FxText TextNew;
    public GameObject IconContainer;
    public Image Icon;
    public GameObject StarsGroup;
    public FX_Btn RemoveButton;
    public FX_Btn InfoButton;
    public FxFontStyle NormalCounterFontStyle;
    public FxFontStyle RemoveModeCounterFontStyle;
    public Image[] Stars;
    /// <summary>
    /// Method name that OnRemove sends up the hierarchy, so a parent can handle the removal by
    /// defining a method with this name.
    /// </summary>
    public string removeMessageHandlerName = "RemoveAvailableTechnologyItem";

    protected override void OnEnable()
    {
        base.OnEnable();
        TextNew.text = LocalizeHelper.GetLocalizedText(Localize.id.NewUnit);
    }

    private void ResetStars(AvailableTechnologyItem itemData)
    {
        for (int i = 0; i < Stars.Length; ++i)
            Stars[i].gameObject.SetActive(false);

        // Shows the first min(stars, level) stars after hiding all of them: 5 stars at level 3
        // lights three, at level 7 lights five, and the default level -1 lights none.
        int starCount = Math.Min(Stars.Length, itemData.level);

        for (int i = 0; i < starCount; ++i)
            Stars[i].gameObject.SetActive(true);
    }

    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);

        AvailableTechnologyItem itemData = data as AvailableTechnologyItem;
        if (itemData == null)
            return;

        ControlBackgroundStyle();

        StarsGroup.SetActive(!itemData.isBuilding);

        // Info is offered only for non-building items with a positive code, outside remove mode,
        // and when not explicitly hidden.
        InfoButton.gameObject.SetActive((!itemData.HideInfo)&&(!itemData.RemoveMode) &&(itemData.code > 0)&&(!itemData.isBuilding));

        if (!itemData.isBuilding)
            ResetStars(itemData);

        if (itemData.isNew)
        {
            CounterGroup.SetActive(false);
            TextNew.gameObject.SetActive(true);
        }
        else
        {
            CounterGroup.SetActive(true);
            TextNew.gameObject.SetActive(false);
        }

        TextNew.text = LocalizeHelper.GetLocalizedText(Localize.id.NewUnit);
        // Counter is reset to the plain text and normal style on every refresh, because
        // SetupRemoveParameters appends to it with +=; without the reset, repeated refreshes would
        // stack the suffix.
        Counter.text = itemData.Text;
        Counter.FxFontStyle = NormalCounterFontStyle;

        SetupIcon(itemData.class_id);
        SetupRemoveParameters(itemData);
    }

    public void SetupRemoveParameters(AvailableTechnologyItem item)
    {
        // The remove button appears only when there is something to remove, remove mode is on and
        // the config switch is positive.
        RemoveButton.gameObject.SetActive(item.ItemsCount > 0 
            && item.RemoveMode 
            && ConfigConstants.remove_units_enable > 0);

        if (!item.RemoveMode)
            return;

        ControlRemoveButtonEnableValue(item);

        // With ItemsToRemoveCount 2, a counter of "10" becomes "10 (-2)", and the highlight style
        // is used; at zero nothing is appended.
        string remeovedItemsCountStr = (item.ItemsToRemoveCount <= 0)
            ? string.Empty
            : String.Format(" (-{0})", TextHelper.ToDigitNumber(item.ItemsToRemoveCount));

        Counter.text += remeovedItemsCountStr;

        Counter.FxFontStyle = (item.ItemsToRemoveCount <= 0) 
            ? NormalCounterFontStyle : RemoveModeCounterFontStyle;
    }

    public void ControlRemoveButtonEnableValue(AvailableTechnologyItem item)
    {
        // Becomes non-interactive and grayed once every item is queued, e.g. 3 of 3.
        RemoveButton.interactable = item.ItemsToRemoveCount < item.ItemsCount;
        RemoveButton.SetGrayScale(!RemoveButton.interactable);
    }

    private void SetupIcon(int unitClass)
    {
        // The atlas entry is looked up by the class id as text; if it can't be set, the whole icon
        // container is hidden rather than showing an empty image.
        bool setuped = FormUtility.SetImageFromAtlas(Icon, unitClass.ToString(), false, false);
        if (setuped)
        {
            IconContainer.SetActive(true);
            return;
        }

        IconContainer.SetActive(false);
    }

    public void OnRemove()
    {
        AvailableTechnologyItem itemData = ScrollItemData as AvailableTechnologyItem;
        // Returns early when every item is already queued, so the count never passes ItemsCount
        // here; the property setter clamps it as well.
        if ((itemData == null) || (!itemData.RemoveMode) || (itemData.ItemsToRemoveCount == itemData.ItemsCount))
            return;

        itemData.ItemsToRemoveCount++;
        // The changed item is passed back to RefreshBase before the parent is notified.
        RefreshBase(itemData);

        // Unity's SendMessageUpwards calls the named method on this object and each ancestor,
        // passing this widget so the handler can read its data.
        SendMessageUpwards(removeMessageHandlerName, this);
    }

    private void ControlBackgroundStyle()
    {
    }

}

/// <summary>
/// Data for one row; a widget changes it directly while in remove mode.
/// </summary>
public class AvailableTechnologyItem : IScrollItemData
{
    public int class_id;
    public int code;
    public int level;
    public int ItemsCount;
    private int _itemsToRemoveCount;
    /// <summary>
    /// Clamped only when assigned: with ItemsCount 4, setting 6 stores 4 and setting -1 stores 0.
    /// </summary>
    public int ItemsToRemoveCount { get { return _itemsToRemoveCount; } set {
        _itemsToRemoveCount = Mathf.Clamp(value, 0, ItemsCount);
    } }
    private string _text;
    /// <summary>
    /// Each assignment reparses ItemsCount from the new text.
    /// </summary>
    public string Text { get { return _text; } set { _text = value; SetupItemsCount(_text); } }
    public string text { get { return Text; } }
    public bool isNew = false;
    public bool isBuilding = false;
    public bool RemoveMode = false;
    public bool HideInfo = false;

    public AvailableTechnologyItem()
    {
        level = -1;
        class_id = -1;
        code = 0;
        // Text is set before ItemsToRemoveCount, so the clamp runs against the ItemsCount just
        // parsed from the empty text, which is 0.
        Text = string.Empty;
        ItemsToRemoveCount = 0;
    }

    /// <summary>
    /// Empty or non-numeric text gives 0; "12" gives 12.
    /// </summary>
    private void SetupItemsCount(string val)
    {
        ItemsCount = 0;
        if (string.IsNullOrEmpty(val))
            return;

        int itemCount;
        if (int.TryParse(val, out itemCount))
            ItemsCount = itemCount;
    }

    public string Name { get { return null; } }
}
