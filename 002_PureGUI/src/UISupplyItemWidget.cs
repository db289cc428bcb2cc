/*
 * Shows one resource-pack shop item. RefreshBase runs the optional cost update, then resets the
 * logical groups and enables "locked" or "normal". For locked items it disables the button and
 * dims the icon. It then fills both cost counters, the resource amount in a font styled by
 * resource type, a reason text and the icon. Click sends ItemClick upward with the data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISupplyItemWidget : UIScrollItem
{
	private const string _clickHandelr = "ItemClick";
    public FxText title;
    public FxText counter;
    public FxText reason;
    public UISmoothTextCounter cost;
    public UISmoothTextCounter costUnavailable;
	private ShopItemDetails _data;
    public Image icon;
    public FX_Btn button;
    public FxFontStyle MineralsFontStyle;
    public FxFontStyle UraniumFontStyle;
    public FxFontStyle GoldOreFontStyle;

    public float unavailable_alpha = 0.3f;
	
	public override void RefreshBase(IScrollItemData data)
	{
		_data = data as ShopItemDetails;

        this.title.text = this._data.ItemName;
		gameObject.name = _data.ItemName;
        if (this._data.CostUpdate != null)
            this._data.CostUpdate(this._data);

        // Clears every group first, so a reused widget never keeps the group from its previous
        // data.
        this.DisableAllLogicalGroups();

	    var isLocked = _data.IsLocked();

	    button.interactable = !isLocked;

		if (isLocked) { 
	        EnableLogicalGroup("locked");
			SetIconAlpha(icon, unavailable_alpha);
		} else {
         EnableLogicalGroup("normal");
	     SetIconAlpha(icon, 1);
		}

        // A non-empty text cost zeroes the numeric value but keeps the cost type.
        this.cost.CostValue = new CostValueType(!string.IsNullOrEmpty(this._data.TextCost) ? 0 : this._data.ItemCost.Value, this._data.ItemCost.Type);
        this.costUnavailable.CostValue = new CostValueType(!string.IsNullOrEmpty(this._data.TextCost) ? 0 : this._data.ItemCost.Value, this._data.ItemCost.Type);
		this.counter.text = string.Format("{0}", TextHelper.ToDigitNumber(this._data.ResourceAmount));
        // A null style keeps the counter's current font.
        if (this._data.resourceType == ResourceType.minerals && this.MineralsFontStyle != null)
            counter.FxFontStyle = MineralsFontStyle;
        if (this._data.resourceType == ResourceType.uranium && this.UraniumFontStyle != null)
            counter.FxFontStyle = UraniumFontStyle;

        if (this._data.resourceType == ResourceType.gold_ore)
        {
            // No building with that code gives the storage-needed text; one or more give the
            // storages-filled text.
            this.reason.text = ClassSingleton<LibModel>.Get().GetBuildingsCount(30600.ToString()) <= 0
                ? GlobalConstants.ShopStrings.OreStorageNeededText
                : GlobalConstants.ShopStrings.StoragesAreFilled;
            if (GoldOreFontStyle != null)
                counter.FxFontStyle = GoldOreFontStyle;
        }
	    else
	        this.reason.text = GlobalConstants.ShopStrings.StoragesAreFilled;

		UpdateIcon();
	}

	private void SetIconAlpha(Image icon, float alpha)
	{
    // Color is a struct, so it is copied, changed and assigned back.
    var color = icon.color;
    color.a = alpha;
    icon.color = color;
	}

	private void UpdateIcon()
	{
		UIShopItem.SetImageFromAtlas(icon, this._data);
    }

    public void Click()
	{
		gameObject.SendMessageUpwards(_clickHandelr, _data);
	}
}
