/*
 * Holds the data for one shop entry in a scroll list: its localized name and info text, cost,
 * building counts and limits, level requirements, and subscription and special-offer fields. The
 * constructor resolves the localized strings through L10N and wraps the cost and resource type in
 * a CostValueType. Fields such as CostOld, LastSeenMaxBuildings, the special-offer list and the
 * subscription state are left at their defaults and set by callers afterwards. IsLocked combines
 * the model's enabled flag, the command center level, the user level, both building limits and the
 * Disabled flag. The user level and the model are read from global singletons on each call, so the
 * result can change while this object stays the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class ShopItemDetails : IScrollItemData
{
    public bool Flipped;
    
    public ShopCategory OpenedShopCategory;
    public bool CostRefreshed;
    public bool Disabled;
    public int InventoryFillPercent;
    public string InfoTextFormatted;

    /// <summary>
    /// One reward line of a special offer; when not passed, count defaults to 1 and days to 0.
    /// </summary>
    public struct SpecialOfferItem
    {
        public ResourceType resource;
        public int amount;
        public string name;
        public int count;
        public int days;

        public SpecialOfferItem(ResourceType resource, int amount, string name, int count = 1, int days = 0)
        {
            this.resource = resource;
            this.amount = amount;
            this.name = name;
            this.count = count;
            this.days = days;
        }
    }
    
    public bool IsSubscription;
    public bool IsSpecialOffers;
    public List<SpecialOfferItem> SpecialOfferItems;
    public bool SubscriptionIsActive;
    /// <summary>
    /// Starts as an empty string, not null, so callers can read it before it is assigned.
    /// </summary>
    public string SubName = string.Empty;
    public bool ShowHot;
    public int SubscriptionDays;
    public int SubscriptionDaysLeft;
    public int SubscriptionEverydayReward;
    public string IconPath = string.Empty;
    public ResourceType resourceType;

    public ShopItemDetails(int code, int class_, string name, int cost, ResourceType resourceType, ShopCategory shopCategory, int resourceAmount = 0, int buildingsCount = 0, int maxBuildings = 1, int maxBuildingsMaxLevel = 1, int buildTime = 0, int requiredLevel = 1, int commandCenterLevel = 1, int commandCenterToIncreaseLimit = 1, string description = "", string infoText = "", int cooldown = 0, int requiredUserLevel = 1, int experience = 0, int sortId = 0, int resourceAmountOld = 0, bool isSubscription = false, int subscriptionDays = 0, int subscriptionEverydayReward = 0, object[] nameParams = null)
    {
        ItemCode = code;
        ItemClass = class_;
        // The lookup key is "shop_item_" plus the class, or plus the code when the class is -1.
        // For example, code 5 with class -1 gives "shop_item_5", and class 300 gives
        // "shop_item_300".
        ItemName = L10N.GetLocalizedL10NInfo("shop_item_" + (class_ == -1 ? code.ToString() : class_.ToString()), false);
        NameParams = nameParams;
        // Parameters are applied only when given; they fill the placeholders of the already
        // localized name.
        if (NameParams != null)
        {
            ItemName = L10N.Format(ItemName, NameParams);
        }
        ItemCost = new CostValueType(cost, resourceType);
        ResourceAmount = resourceAmount;
        OpenedShopCategory = shopCategory;
        BuildingsCount = buildingsCount;
        MaxBuildingsCurrentLevel = maxBuildings;
        MaxBuildingsMaxLevel = maxBuildingsMaxLevel;

        BuildTime = buildTime;
        Description = description;
        RequiredLevel = requiredLevel;
        RequiredUserLevel = requiredUserLevel;

        IsSubscription = isSubscription;
        SubscriptionDays = subscriptionDays;
        SubscriptionEverydayReward = subscriptionEverydayReward;

        // Class 80100 looks up the key "80100r8"; every other class looks up its class number as
        // plain text.
        if (class_ == 80100)
        {
            InfoText = L10N.GetLocalizedL10NInfo(string.Format("{0}r8", class_),false);
        }
        else
        {
            InfoText = L10N.GetLocalizedL10NInfo(class_ + "",false);
        }

        CurrentCommandCenterLevel = commandCenterLevel;
        CommandCenterToIncreaseLimit = commandCenterToIncreaseLimit;

        Cooldown = cooldown;
        // Cost text, the localized-cost flag and the disable callback start cleared, so a new item
        // shows its numeric ItemCost until a caller sets them.
        TextCost = null;
        HasLocalizedCost = false;
        DisableAction = null;
        ResourceAmountOld = resourceAmountOld;
        Experience = experience;
        
        
        SortId = sortId;
    }

    public int ItemCode { get; private set; }
    public int ItemClass { get; private set; }
    public string ItemName { get; private set; }
    public object[] NameParams { get; set; }
    public CostValueType ItemCost { get; set; }
    public int CostOld { get; set; }
    public int ResourceAmount { get; set; }

    public int ResourceAmountOld { get; set; }

    public int BuildingsCount { get; private set; }
    public int LastSeenMaxBuildings { get; set; }

    public int MaxBuildingsCurrentLevel { get; private set; }
    public int MaxBuildingsMaxLevel { get; private set; }
    public int BuildTime { get; private set; }
    public string Description { get; private set; }
    public int RequiredLevel { get; private set; }
    public int RequiredUserLevel { get; private set; }
    public int Cooldown { get; private set; }
    public int CurrentCommandCenterLevel { get; private set; }
    public int CommandCenterToIncreaseLimit { get; private set; }
    public string InfoText { get; private set; }
    public int Experience { get; private set; }
    public string TextCost { get; set; }
    public bool HasLocalizedCost { get; set; }

    internal int GetBonusPercent()
    {
        // Percent by which CostOld exceeds ResourceAmount, in integer arithmetic and never below
        // 1. For example, CostOld 150 and ResourceAmount 100 give 50, while CostOld 100 gives 0,
        // which is raised to 1. A ResourceAmount of 0 raises DivideByZeroException.
        return Mathf.Max((CostOld - ResourceAmount) * 100 / ResourceAmount, 1);
    }

    public GameObject ItemObject { get;  set; }

    public int SortId { get; private set; }

    public BoolCallbackShop DisableAction { get; set; }
    public CostUpdateDelegate CostUpdate { get; set; }

    public string LockedReason1 { get; set; }
    public string LockedReason2 { get; set; }

    public bool IsLocked()
    {
        // The checks short-circuit in this order, so the later singleton lookups run only when the
        // earlier checks pass. This method does not fill LockedReason1 or LockedReason2.
        return LockedInModel()
               || RequiredLevel > CurrentCommandCenterLevel
               || InsufficientUserLevel()
               || LimitReached()
               || MaxLimitReached()
               || Disabled;
    }

    public bool LimitReached()
    {
        // Compares against the limit for the current command center level; MaxLimitReached below
        // compares against the limit at the highest level. For example, 2 buildings with a current
        // limit of 2 and a maximum of 4 reach only this limit.
        return BuildingsCount >= MaxBuildingsCurrentLevel;
    }

    public bool MaxLimitReached()
    {
        return BuildingsCount >= MaxBuildingsMaxLevel;
    }

    public bool InsufficientUserLevel()
    {
        // The user's level is read at call time, so the answer follows level-ups with no change to
        // this object.
        return RequiredUserLevel > MonoSingleton<UserInfo>.get.level;
    }

    public bool LockedInModel()
    {
        // The model is asked about the item code in string form; the item is locked when the model
        // reports it as not enabled.
        return !ClassSingleton<LibModel>.get.ItemEnabled(ItemCode.ToString());
    }

    public override string ToString()
    {
        return string.Format("[ShopItemDetails: ItemCode={0}, ItemName={1}, ItemCost={2}, BuildingsCount={3}, MaxBuildingsCurrentLevel={4}, MaxBuildingsMaxLevel={5}, BuildTime={6}, Description={7}, RequiredLevel={8}, CurrentCommandCenterLevel={9}, InfoText={10}, TextCost={11}, HasLocalizedCost={12}, RequiredUserLevel={13}]", ItemCode, ItemName, ItemCost, BuildingsCount, MaxBuildingsCurrentLevel, MaxBuildingsMaxLevel, BuildTime, Description, RequiredLevel, CurrentCommandCenterLevel, InfoText, TextCost, HasLocalizedCost, RequiredUserLevel);
    }

    public bool Highlight { get; set; }

    public string Name { get {
        // Returns the item class as text, not the localized ItemName; class 300 gives "300".
        return "" + ItemClass;
    } }
}
