/*
 * Fills a special-offer cell from ShopItemDetails. After the item's CostUpdate callback runs, it
 * shows either the subscription or the resources group and sets the title, counters and prices. It
 * also enables one extra logical group for each offered resource with a positive amount. Meanwhile
 * it builds a multi-line description into ItemDescription, one line for the main gems or
 * subscription and one per bonus resource. The old price comes from scaling the number inside the
 * text cost up by the bonus percent, and clicks are forwarded upward as messages.
 */
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class UISpecialOffersItemWidget : UIScrollItem
{
    #region Constants

    private const string RESOURCES_GROUP_NAME = "resources";
    private const string SUBSCRIPTION_GROUP_NAME = "subscription";
    /// <summary>
    /// Command center level from which the Special offers title replaces the Starter title.
    /// </summary>
    private const int SPECIAL_OFFERS_CC_LEVEL = 4;
    /// <summary>
    /// Message names for SendMessageUpwards: Click passes the item data and InfoButtonClick passes
    /// this widget.
    /// </summary>
    private const string _clickHandelr = "ItemClick";
    private const string _infoButtonClickHandler = "SpecialOffersClick";

    #endregion

    #region Public properties

    public FxText title;
    public FxText spiceCounter;
    public FxText subscriptionItemDescription;
    public FxText subscriptionItemCounter;
    public FxText subscriptionDescription;
    public FxText subscriptionCounter;
    public FxText oldPrice;
    public FxText newPrice;
    public FxText procentOff;
    public FxText time;
    public FxText mineralsCounter;
    public FxText uraniumCounter;
    public FxText goldOreCounter;
    /// <summary>
    /// Filled by Refresh; ItemDescription holds each line built there, each ending in a line break.
    /// </summary>
    public string ItemTitle = string.Empty;
    public string ItemDescription = string.Empty;

    #endregion

    private ShopItemDetails _data;

    #region Public methods

    protected override void Refresh(IScrollItemData data)
    {
        var description = new StringBuilder();

        _data = data as ShopItemDetails;
        // Also renames this GameObject after the item.
        name = _data.ItemName;

        if (_data.CostUpdate != null)
            _data.CostUpdate(_data);

        // Clears every group so that only those enabled below stay on, including per-resource
        // groups left from a previous item.
        DisableAllLogicalGroups();

        if (_data.IsSubscription)
        {
            EnableLogicalGroup(SUBSCRIPTION_GROUP_NAME);

            description.AppendLine(L10N.Format(GlobalConstants.ShopStrings.ShopItemSpecialOfferSubscription,  // Subscription text
                                               _data.SubscriptionDays,
                                               TextHelper.ToDigitNumber(_data.ResourceAmount)));
        }
        else
        {
            EnableLogicalGroup(RESOURCES_GROUP_NAME);
            description.AppendLine(L10N.Format(GlobalConstants.ShopStrings.ShopItemSpecialOfferRedmin, _data.ResourceAmount));   // Redmins text
        }

        ItemTitle = ClassSingleton<LibProcessor>.instance.cc_level() >= SPECIAL_OFFERS_CC_LEVEL  // Specials/Starter pack offers title text
                        ? GlobalConstants.ShopStrings.SpecialOffersTitleText
                        : GlobalConstants.ShopStrings.StartOffersTitleText;
        title.text = ItemTitle;

        spiceCounter.text = TextHelper.ToDigitNumber(_data.ResourceAmount);                 // Redmins counter

        // Both texts are cleared first; oldPrice is then rebuilt, while procentOff is set only
        // when the discount condition holds.
        oldPrice.text = string.Empty;
        procentOff.text = string.Empty;

        int bonusPercent = _data.GetBonusPercent();
        // Rewrites each number of two or more digits in TextCost and keeps other text such as
        // currency signs. For "4.99", the whole match holds the separator and is skipped, and so
        // is the separator group. Group 1 gives 4 and group 3 gives 0.99, so a bonus of 25 yields
        // 4.99 * 125 / 100 = 6.2375, shown as 6.24. A match without a separator, such as "499",
        // hits an empty group that fails to parse and is left unchanged.
        oldPrice.text = Regex.Replace(_data.TextCost, @"([\d]+)([.|,]{0,1})([\d]+)", delegate(Match m)
        {
            var result = 0f;
            var gotFraction = 0;
            
            for (var i = 0; i < m.Groups.Count; ++i)
            {
                var g = m.Groups[i];
                
                if (g.Value.Contains(".") || g.Value.Contains(","))
                {
                    continue;
                }
                
                float number;
                if (!float.TryParse(g.Value, out number)) //If value can't be converted - skip changing current value
                {
                    return m.Value; 
                }
                
                if (gotFraction > 0)                     //If we have fractional part - make it so
                {
                    number /= 100f;
                }
                
                result += number;
                gotFraction++;
            }
            
            return ((bonusPercent + 100)* result / 100f).ToString("N2");
            
        });

        // The new price is the localized text when present, otherwise ItemCost.Value read as
        // cents, e.g. 499 as $4.99.
        newPrice.text = _data.HasLocalizedCost ? _data.TextCost : string.Format("${0:N2}", _data.ItemCost.Value / 100.0f);

        // Shown only when CostOld is positive and greater than ResourceAmount, using the same
        // bonus percent as the old price.
        if (_data.CostOld > 0 && _data.CostOld > _data.ResourceAmount)
            procentOff.text = string.Format(GlobalConstants.ShopStrings.ProcentOff, bonusPercent.ToString());

        // Every listed resource gets its counter set, but its group and description line only for
        // a positive amount; a spice entry always adds its line.
        foreach (var item in _data.SpecialOfferItems)
        {
            if (item.amount > 0)
                EnableLogicalGroup(item.resource.ToString());

            switch (item.resource)
            {
                case ResourceType.minerals:     // Minerals
                    mineralsCounter.text = TextHelper.ToDigitNumber(item.amount);
                    if (item.amount > 0)
                        description.AppendLine(L10N.Format(GlobalConstants.ShopStrings.ShopItemSpecialOfferMinerals, _data.InventoryFillPercent, item.count));
                    break;

                case ResourceType.uranium:      // Uranium
                    uraniumCounter.text = TextHelper.ToDigitNumber(item.amount);
                    if (item.amount > 0)
                        description.AppendLine(L10N.Format(GlobalConstants.ShopStrings.ShopItemSpecialOfferUranium, _data.InventoryFillPercent, item.count));
                    break;
                case ResourceType.gold_ore:      // GoldOre
                    goldOreCounter.text = TextHelper.ToDigitNumber(item.amount);
                    if (item.amount > 0)
                        description.AppendLine(L10N.Format(GlobalConstants.ShopStrings.ShopItemSpecialOfferGoldOre, _data.InventoryFillPercent, item.count));
                    break;

                case ResourceType.spice:        // Redmins
                    subscriptionItemDescription.text = item.name;
                    subscriptionItemCounter.text = TextHelper.ToDigitNumber(item.amount);

                    description.AppendLine(L10N.Format(GlobalConstants.ShopStrings.ShopItemSpecialOfferBonusSubscription, item.days, TextHelper.ToDigitNumber(item.amount)));
                    break;
            }
        }

        // SubName is used as the format string, with the subscription day count as its argument.
        subscriptionDescription.text = L10N.Format(_data.SubName, _data.SubscriptionDays.ToString());
        subscriptionCounter.text = TextHelper.ToDigitNumber(_data.ResourceAmount);

        time.SetEmptyTimeFormatStrings();
        var availableSpecialOfferTil = LibModel.SpecialRedminAvailableTill();
        // The time text stays empty when the offer's end value is zero or negative.
        time.text = availableSpecialOfferTil <= 0 ? string.Empty : L10N.Format("astbbl_next_pirates_attack", availableSpecialOfferTil);

        ItemDescription = description.ToString();
    }

    public void Click()
    {
        gameObject.SendMessageUpwards(_clickHandelr, _data);
    }

    public void InfoButtonClick()
    {
        gameObject.SendMessageUpwards(_infoButtonClickHandler, this);
    }

    #endregion
}
