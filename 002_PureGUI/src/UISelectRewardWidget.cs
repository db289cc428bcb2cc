/*
 * Fills one choice in a reward selection list with its name, icon and cost. Refresh also checks
 * whether taking the reward would exceed the player's storage for that resource, and if so grays
 * out the button and uses the out-of-limit cost style. SelectRewardItemData is the data object the
 * widget reads.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISelectRewardWidget : UIScrollItem
{
    public FxText ItemNameText;
    public Image Background;
    public UIIconValueCostCounter Counter;
    public UIRenderer3D IconRenderer;
    public FxFontStyle InLimitCounterFontStyle;
    public FxFontStyle OutOfLimitCounterFontStyle;
    public FX_Btn GetRewardButton;
    public Image icon;

    protected override void Refresh(IScrollItemData item)
    {
        base.Refresh(item);
        var data = item as SelectRewardItemData;
        if (data == null)
        {
            return;
        }
        GetRewardButton.FxTextProp.text = GlobalConstants.FormSelectRewardConstants.GetRewardButtonText;

        ItemNameText.text = data.ItemName.CapitalizeFirstLetter();

        // Spice never counts as out of limit. For other resources, the cost is compared with free
        // capacity (limit minus current amount): with limit 1000, 800 held and cost 300, 300
        // exceeds 200, so the reward is out of limit.
        bool outOfLimit = data.Cost.Type == ResourceType.spice ? false :
                (data.Cost.Value > ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "limits", data.Cost.Type.ToString()) -
                ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "resources", data.Cost.Type.ToString()));
        // Only the look changes here: the button is grayed when the resource would overflow.
        UIExtentions.SetGrayScale(GetRewardButton, outOfLimit);

        SetupCost(data, !outOfLimit);
        UpdateIcon(data);
    }

    private void UpdateIcon(SelectRewardItemData item)
    {
        icon.SetImageFromAtlas(item.ItemCode.ToString(), true, false);
    }

    private void SetupCost(SelectRewardItemData data, bool inLimit)
    {
        Counter.SetupCost(data.Cost, !inLimit ? OutOfLimitCounterFontStyle : InLimitCounterFontStyle, true, TextAnchor.MiddleCenter);
    }
}

/// <summary>
/// This is the per-row data for the reward list. Name is always null.
/// </summary>
public class SelectRewardItemData : IScrollItemData
{
    public int ItemCode;
    public string ItemName;
    public GameObject ItemObject;
    public CostValueType Cost;

    public string Name => null;
}
