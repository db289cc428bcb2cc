/*
 * Fills one shop row for a currency pack: its name, price, amount, and bonus or sale markers.
 * RefreshBase lets the item recompute its cost first, then decides between a bonus display and a
 * sale display, and finally resolves the icon. Some item codes are redirected to another code
 * through _map before the atlas lookup. Click sends the bound ShopItemDetails up the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRedminItemWidget : UIScrollItem
{
    private const string _clickHandelr = "ItemClick";

    public FxText title;
    public FxText redminCounter;
    public FxText oldRedminCouter;
    public FxText percent;
    public FxText oldCurrencyCost;
    public FxText currencyCost;
    public FxText time;
    public Image icon;

    public Image SaleIcon;
    public FxText SaleText;

    private ShopItemDetails _data;

    public override void RefreshBase(IScrollItemData data)
    {
        _data = data as ShopItemDetails;

        title.text = _data.ItemName;
        gameObject.name = _data.ItemName;
        // The optional callback runs before the price is read, so it can update the cost fields on
        // the item.
        if (_data.CostUpdate != null)
        {
            _data.CostUpdate(_data);
        }

        if (_data.HasLocalizedCost)
        {
            currencyCost.text = _data.TextCost;
        }
        else
        {
            // Without a localized price, the cost is taken as hundredths in a dollar format: 499
            // becomes "$4.99".
            currencyCost.text = string.Format("${0:N2}", _data.ItemCost.Value/100.0f);
        }

        int percentValue = LibModel.BonusRedminValueByCode(_data.ItemCode);
        bool hasBonus = percentValue > 0;
        // A bonus always counts as a sale. Otherwise a sale needs a non-empty sale type in the
        // last response, a positive old amount, and a new amount greater than the old one.
        bool isSale = hasBonus ||
                      (!string.IsNullOrEmpty(MonoSingleton<App>.get.LastResponse.GetSaleType()) &&
                      _data.ResourceAmountOld > 0 &&
                      _data.ResourceAmount > _data.ResourceAmountOld);

        time.SetEmptyTimeFormatStrings();
        time.text = hasBonus
            ? L10N.Format(GlobalConstants.ShopStrings.TimeTillText, LibModel.BonusRedminAvailableTill())
            : string.Empty;
        redminCounter.text = _data.ResourceAmount.ToString();
        oldRedminCouter.text = _data.ResourceAmountOld.ToString();

        // The old amount is shown crossed out only during a sale. The percent and countdown appear
        // only with a bonus.
        oldRedminCouter.gameObject.SetActive(isSale);
        percent.gameObject.SetActive(hasBonus);
        time.gameObject.SetActive(hasBonus);
        percent.text = string.Format("+{0}%", percentValue);

        // The sale icon appears only for a sale without a bonus, so it never appears alongside the
        // bonus percent.
        SaleIcon.gameObject.SetActive(!hasBonus && isSale);
        SaleText.text = GlobalConstants.ShopStrings.SaleText;

        UpdateIcon();
    }

    /// <summary>
    /// Item codes found as keys here use the mapped value as their icon id. Any other code uses its
    /// own string.
    /// </summary>
    private readonly Dictionary<string, string> _map = new Dictionary<string, string>
    {
        {"1111121", "1111111"},
        {"1111122", "1111112"},
        {"1111123", "1111113"},
        {"1111124", "1111114"},
        {"1111125", "1111115"},
        {"1111136", "1111112"},
        {"1111137", "1111112"},
        {"1111138", "1111111"},
        {"1111139", "1111111"},
        {"1111140", "1111113"},
        {"1111141", "1111113"}
    };

    private void UpdateIcon()
    {
        var img0 = _data.ItemCode.ToString();
        if (_map.ContainsKey(img0))
        {
            img0 = _map[img0];
        }
        UIShopItem.SetImageFromAtlas(icon, _data, img0, true, true);
    }

    public void Click()
    {
        // Sends the bound ShopItemDetails to the nearest ItemClick handler above this object.
        gameObject.SendMessageUpwards(_clickHandelr, _data);
    }
}
