/*
 * Shows one unit entry with its count, star rating, icon and remove button. Refresh accepts only
 * AvailableTechnologyItem data: it writes the count text, resets the font, and sets UnitClass,
 * which loads the matching atlas icon. It then hands the item to SetupRemoveParameters, which may
 * show the remove button and append the pending-removal count. Stars are set apart from Refresh
 * through SetStars.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[Serializable]
public class UISquadWarDonateItemWidget : UIScrollItem
{
    public FxText CountText;
    public GameObject IconContainer;
    public Image Icon;
    public List<Image> Stars;
    public FX_Btn RemoveButton;
    public FxFontStyle NormalCounterFontStyle;
    public FxFontStyle RemoveModeCounterFontStyle;

    /// <summary>
    /// Serialized but hidden, so the value is stored with the object while only the properties
    /// change it.
    /// </summary>
    [SerializeField, HideInInspector]
    private int unitClass;

    [SerializeField, HideInInspector]
    private int unitCount;

    public int UnitClass
    {
        // Every set reloads the icon, even when the class is unchanged.
        set
        {
            this.unitClass = value;
            this.SetupIcon(this.unitClass.ToString());
        }
        get
        {
            return this.unitClass;
        }
    }

    public int UnitCount
    {
        set
        {
            // An unchanged count skips the text write.
            if (this.unitCount == value)
                return;
            this.unitCount = value;
            this.CountText.text = this.unitCount.ToString();
        }
        get
        {
            return this.unitCount;
        }
    }

    /// <summary>
    /// Hides every star, then shows the first number of them after capping at the list size: 5 with
    /// three stars shows three, and zero or a negative shows none.
    /// </summary>
    public void SetStars(int number)
    {
        for (int index = 0; index < this.Stars.Count; ++index)
            this.Stars[index].gameObject.SetActive(false);
        number = Mathf.Min(this.Stars.Count, number);
        for (int index = 0; index < number; ++index)
            this.Stars[index].gameObject.SetActive(true);
    }

    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);
        AvailableTechnologyItem technologyItem = data as AvailableTechnologyItem;
        // Other data types leave the widget as the base refresh left it.
        if (technologyItem == null)
            return;
        this.CountText.text = technologyItem.Text;
        // The font goes back to normal first, so a reused widget never keeps the remove style when
        // nothing is pending.
        this.CountText.FxFontStyle = this.NormalCounterFontStyle;
        this.UnitClass = technologyItem.class_id;
        // Must run after the count text is written, because it appends to that text.
        this.SetupRemoveParameters(technologyItem);
    }

    public void SetupRemoveParameters(AvailableTechnologyItem item)
    {
        // Visible only when items exist, remove mode is on and the config value is positive.
        this.RemoveButton.gameObject.SetActive(item.ItemsCount > 0 && item.RemoveMode && ConfigConstants.remove_units_enable > 0);
        if (!item.RemoveMode)
            return;
        this.ControlRemoveButtonEnableValue(item);
        // With 3 pending this appends " (-3)", formatted by ToDigitNumber; with 0 or fewer it
        // appends nothing.
        string empty = item.ItemsToRemoveCount <= 0 ? string.Empty : string.Format(" (-{0})", (object) TextHelper.ToDigitNumber(item.ItemsToRemoveCount));
        this.CountText.text += empty;
        this.CountText.FxFontStyle = item.ItemsToRemoveCount <= 0 ? this.NormalCounterFontStyle : this.RemoveModeCounterFontStyle;
    }

    public void ControlRemoveButtonEnableValue(AvailableTechnologyItem item)
    {
        // Clickable while fewer are queued than owned: 2 of 3 allows it, 3 of 3 grays the button
        // out.
        this.RemoveButton.interactable = item.ItemsToRemoveCount < item.ItemsCount;
        this.RemoveButton.SetGrayScale(!this.RemoveButton.interactable);
    }

    private void SetupIcon(string imageId)
    {
        // The icon container is hidden whenever the atlas lookup fails.
        if (FormUtility.SetImageFromAtlas(this.Icon, imageId))
            this.IconContainer.SetActive(true);
        else
            this.IconContainer.SetActive(false);
    }
}
