/*
 * Drives one shop cell in a scrolling list. Refresh takes a ShopItemDetails and lets its
 * CostUpdate callback adjust it, then caches lock, limit and level flags. It uses these to switch
 * the price, timer, cooldown, gems, sale and subscription groups and to pick the two lock-reason
 * texts. EnableGroup hides all logical groups, shows one of normal, locked or info, and sets the
 * icon alpha that ControlAlpha re-applies on enable and visibility. FlippClick runs a coroutine
 * job that squashes root to zero width, swaps the shown face, stretches it back and only then
 * toggles item.Flipped. Selection highlighting is deferred from Refresh to the next LateUpdate
 * through a flag.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIShopItem : UIScrollItem
{
    /// <summary>
    /// Names must match logical group names, because EnableGroup passes the enum's ToString() to
    /// EnableLogicalGroup; locked also dims the icon to a quarter alpha.
    /// </summary>
    private enum Groups
    {
        normal,
        locked,
        info
    }

    #region Constants

    /// <summary>
    /// Method name that Click passes to SendMessageUpwards; a parent that handles the click needs a
    /// method with exactly this name that takes the item.
    /// </summary>
    private const string _clickHandelr = "ItemClick";

    #endregion

    #region Headers

    public FxText NormalTitle;
    public FxText LockedTitle;
    public FxText InfoTitle;

    public FxText AdditionalLocalizedCostText;

    public GameObject counter;
    public FxText counterText;
    public GameObject expLevelGroup;
    public FxText expLevelCounter;
    public FxText counterBuyResources;
    public FxText costLocalized;
    public FxText availableText;
    public FxText availableCounter;
    public FxText timerText;
    public FxText cooldownText;
    public FxText cooldownCounter;
    public FxText lockedText1;
    public FxText lockedText2;
    public FxText infoText;
    public FxText subscriptionText;
    public FxText saleText;
    public FxText hotText;
    public UISmoothTextCounter counterOld;
    public UISmoothTextCounter counterNew;
    public Button infoButton;
    public GameObject priceGroup;
    public GameObject buyGemsGroup;
    public GameObject availableGroup;
    public GameObject timerGroup;
    public GameObject cooldownGroup;
    public GameObject availableCostGroup;
    public GameObject unavailableCostGroup;
    public GameObject saleGroup;
    public GameObject hotGroup;
    public GameObject subscriptionGroup;
    public GameObject root;
    public GameObject BonusGroup;
    public FxText BonusPercentsText;
    public FxText BonusTimeText;
    public UISmoothTextCounter cost;
    public UISmoothTextCounter costUnavailable;
    public UISmoothTextCounter counterGems;
    public UIRenderer3D iconRenderer;

    #endregion

    /// <summary>
    /// Data from the last Refresh, null before the first one (ControlSelection checks for that);
    /// shared with the flip coroutine, Click and SetInfoText.
    /// </summary>
    private ShopItemDetails item;

    #region Constructors

    public UIShopItem()
    {
    }

    #endregion

    #region Public properties

    public GameObject selectionImage;
    public CounterSpriteAnimation pulse;
    /// <summary>
    /// Flags cached from the item during Refresh and read later, both by the lock-text cascade and
    /// by LockedReasonOrMaxLimit.
    /// </summary>
    private bool _limitReached;
    private bool _maxLimitReached;
    private bool _insufficientUserLevel;
    /// <summary>
    /// Set in Refresh; besides blocking clicks, the flip coroutine reads it to decide whether the
    /// front face is the locked or the normal group.
    /// </summary>
    public bool IsLocked;
    /// <summary>
    /// Raised by every Refresh and consumed once by LateUpdate, so ControlSelection runs at most
    /// once per frame after the data changes.
    /// </summary>
    private bool _needToControlSelection;

    public FX_Btn ItemButton;

    #endregion

    #region Public methods

    /// <summary>
    /// Hides root while the cell is out of view; OnWidgetBecomeVisible shows it again and
    /// re-applies the icon alpha.
    /// </summary>
    public override void OnWidgetBecomeInvisible()
    {
        base.OnWidgetBecomeInvisible();
        root.SetActive(false);
    }

    public override void OnWidgetBecomeVisible()
    {
        base.OnWidgetBecomeVisible();
        root.SetActive(true);
        ControlAlpha();
    }

    /// <summary>
    /// Fills the fixed labels, which don't depend on the item, and re-applies whatever icon alpha
    /// EnableGroup last chose.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        cooldownText.text = GlobalConstants.ShopStrings.CooldownText;
        availableText.text = GlobalConstants.ShopStrings.AvailableText;

        ControlAlpha();
    }

    private void LateUpdate()
    {
        if (_needToControlSelection)
        {
            ControlSelection();
            _needToControlSelection = false;
        }
    }

    /// <summary>
    /// Rebuilds the whole cell from data. Order matters: CostUpdate may change the item before the
    /// flags and costs are read, and the lock-text cascade near the end depends on the flags cached
    /// here.
    /// </summary>
    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);
        // Best-fit text sizing is turned off only when the Config singleton exists and reports a
        // hieroglyph locale; without Config it stays on.
        infoText.resizeTextForBestFit = !MonoSingleton<Config>.isInstantinated || !MonoSingleton<Config>.instance.IsHieroglyphLocale;
        
        cooldownText.text = GlobalConstants.ShopStrings.CooldownText;
        availableText.text = GlobalConstants.ShopStrings.AvailableText;
        saleText.text = GlobalConstants.ShopStrings.SaleText;
        hotText.text = GlobalConstants.ShopStrings.HotText;

        item = data as ShopItemDetails;
        _needToControlSelection = true;

        // The badge appears only when the maximum building count has changed since it was last
        // seen. For example, last seen 0 shows the New text, and last seen 2 with a maximum of 5
        // shows "+3".
        counter.SetActive(item.LastSeenMaxBuildings != item.MaxBuildingsCurrentLevel);

        if (item.LastSeenMaxBuildings <= 0)
            counterText.text = GlobalConstants.ShopStrings.NewText;
        else
            counterText.text = string.Format("+{0}", item.MaxBuildingsCurrentLevel - item.LastSeenMaxBuildings);

        // Lets the item recompute its cost before anything below reads ItemCost or TextCost.
        if (item.CostUpdate != null)
            item.CostUpdate(item);

        _limitReached = item.LimitReached();
        _maxLimitReached = item.MaxLimitReached();
        _insufficientUserLevel = item.InsufficientUserLevel();
        var lockedModel = item.LockedInModel();
        IsLocked = item.IsLocked();
        // A locked item neither sends the scroll-item click message nor accepts button presses.
        allowSendClickedMessage = !IsLocked;
        ItemButton.interactable = !IsLocked;
        NormalTitle.text = item.ItemName;
        LockedTitle.text = item.ItemName;
        InfoTitle.text = item.ItemName;
        expLevelGroup.SetActive(item.Experience > 0);
        // TrimStart strips leading whitespace from the shared format before the experience value
        // is inserted; the group shows only for positive experience.
        expLevelCounter.text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.ExperienceCounterFormat.TrimStart(), TextHelper.ToDigitNumber(item.Experience));
        // Normal is enabled first so groups start from a known state; the final group is chosen
        // again after all texts are filled.
        EnableGroup(Groups.normal);
        
        // Decorations, Gems and Shield cells hide the info button.
        var needEnableInfoButton = !(item.OpenedShopCategory == ShopCategory.Decorations
                                     || item.OpenedShopCategory == ShopCategory.Gems
                                     || item.OpenedShopCategory == ShopCategory.Shield);
        
        infoButton.gameObject.SetActive(needEnableInfoButton);

        // Default visibility for every category; the branches below switch off or on only what
        // differs.
        availableGroup.SetActive(true);
        timerGroup.SetActive(true);
        priceGroup.SetActive(true);
        cooldownGroup.SetActive(true);
        buyGemsGroup.SetActive(false);
        costLocalized.gameObject.SetActive(false);
        counterBuyResources.gameObject.SetActive(false);
        // A sale counts as active when the last server response carries a non-empty sale type; it
        // affects only gems bought with real currency.
        var hasSale = !string.IsNullOrEmpty(MonoSingleton<App>.instance.LastResponse.GetSaleType());

        // Of the four default groups, Shield cells keep only the price group.
        if (item.OpenedShopCategory == ShopCategory.Shield)
        {
            availableGroup.SetActive(false);
            timerGroup.SetActive(false);
            cooldownGroup.SetActive(false);
        }
        else if (item.OpenedShopCategory == ShopCategory.Gems)
        {
            availableGroup.SetActive(false);
            timerGroup.SetActive(false);
            priceGroup.SetActive(false);
            cooldownGroup.SetActive(false);

            // A currency cost shows the gems block; any other cost type means the cell sells a
            // resource for gems and shows that amount instead.
            if (item.ItemCost.Type == ResourceType.currency)
            {
                buyGemsGroup.SetActive(true);

                // The bonus comes from LibModel by item code. A positive value such as 20 shows
                // the bonus group with "+20%" and the time left, and it hides the plain gems
                // counter.
                var bonusRedmins = LibModel.BonusRedminValueByCode(item.ItemCode);
                var hasBonus = bonusRedmins > 0;
                // The plain counter shows only with no sale, no subscription and no bonus;
                // counterNew and counterOld below hold the sale figures.
                counterGems.gameObject.SetActive(!hasSale && !item.IsSubscription && !hasBonus);
                counterGems.CounterValue = item.ResourceAmount;

                // Subscriptions never show the sale badge; otherwise a sale or a bonus shows it,
                // labelled with the Bonus text when a bonus exists.
                var sale = (hasSale || hasBonus) && !item.IsSubscription;
                saleGroup.SetActive(sale);
                saleText.text = hasBonus ? GlobalConstants.ShopStrings.BonusText : GlobalConstants.ShopStrings.SaleText;

                BonusGroup.SetActive(hasBonus);
                BonusPercentsText.text = string.Format("+{0}%", bonusRedmins);
                BonusTimeText.SetEmptyTimeFormatStrings();
                BonusTimeText.text = !hasBonus
                    ? string.Empty
                    : L10N.Format(GlobalConstants.ShopStrings.TimeTillText, LibModel.BonusRedminAvailableTill());

                counterNew.CounterValue = item.ResourceAmount;
                counterOld.CounterValue = item.ResourceAmountOld;

                hotGroup.SetActive(item.ShowHot);
                subscriptionGroup.SetActive(item.IsSubscription);
                // The daily reward is the pluralized value, and the number of days is passed as
                // the second argument.
                subscriptionText.text = L10N.GetPluralized(GlobalConstants.ShopStrings.SubscriptionEverydayRewardText,
                                                           item.SubscriptionEverydayReward.ToString(),
                                                           item.SubscriptionDays.ToString());
            }
            else
            {
                buyGemsGroup.SetActive(false);
                priceGroup.SetActive(true);
                counterBuyResources.gameObject.SetActive(true);
                // Minerals and uranium use pluralized templates and spice a bare number; any other
                // type leaves the previous text in place.
                if (item.ItemCost.Type == ResourceType.minerals)
                    counterBuyResources.text =
                        L10N.GetPluralized(GlobalConstants.ShopStrings.MineralsCount,
                                           TextHelper.ToDigitNumber(item.ResourceAmount));
                else if (item.ItemCost.Type == ResourceType.uranium)
                    counterBuyResources.text =
                        L10N.GetPluralized(GlobalConstants.ShopStrings.UraniumsCount,
                                           TextHelper.ToDigitNumber(item.ResourceAmount));
                else if (item.ItemCost.Type == ResourceType.spice)
                    counterBuyResources.text = string.Format("{0}",
                                                             TextHelper.ToDigitNumber(item.ResourceAmount));
            }

            // The localized price line appears only for real-currency items.
            if (item.ItemCost.Type == ResourceType.currency)
                costLocalized.gameObject.SetActive(true);
            else
                costLocalized.gameObject.SetActive(false);

            // An active subscription replaces the price with the days left and shows how many gems
            // of the total have been claimed.
            var hasSubscriptionActive = item.IsSubscription && item.SubscriptionIsActive;

            AdditionalLocalizedCostText.gameObject.SetActive(hasSubscriptionActive);
            // Without an active subscription, the price is TextCost when the item has a localized
            // cost. Otherwise it is ItemCost.Value read as cents, so 499 gives $4.99 under the
            // current culture's N2 format.
            if (hasSubscriptionActive)
            {
                costLocalized.text = L10N.Format(GlobalConstants.ShopStrings.SubscriptionIsActiveDaysLeft,
                                                 item.SubscriptionDaysLeft);

                AdditionalLocalizedCostText.text = string.Format(GlobalConstants.DialogStrings.RedminsGotCurrentTotal,
                                                                 ClassSingleton<LibModel>.instance.ActiveSubscriptionRedminClaimed(),
                                                                 ClassSingleton<LibModel>.instance.ActiveSubscriptionRedminTotal());

            }
            else
                if (!item.HasLocalizedCost)
                    costLocalized.text = string.Format("${0:N2}", item.ItemCost.Value / 100.0f);
                else
                    costLocalized.text = item.TextCost;
        }
        else
        {
            // Every category other than Shield and Gems shows the build timer but not the
            // cooldown.
            timerGroup.SetActive(true);
            cooldownGroup.SetActive(false);
        }

        // A text cost overrides the numeric one, so both counters get 0 whenever TextCost is
        // non-empty; the cost type is kept either way.
        cost.CostValue = new CostValueType(string.IsNullOrEmpty(item.TextCost) ? item.ItemCost.Value : 0, item.ItemCost.Type);

        costUnavailable.CostValue = new CostValueType(string.IsNullOrEmpty(item.TextCost) ? item.ItemCost.Value : 0, item.ItemCost.Type);

        // When formatting yields an empty string, the None text is shown instead.
        var time = FormUtility.FormatSecondsWithoutZeros(item.BuildTime, true);
        timerText.text = time != string.Empty ? time : GlobalConstants.ShopStrings.NoneText;
        SetInfoText();
        // The back face wins over lock state: a flipped item stays on its info face even when
        // locked.
        if (item.Flipped)
            EnableGroup(Groups.info);
        else if (IsLocked)
            EnableGroup(Groups.locked);
        else
            EnableGroup(Groups.normal);

        // Lock texts follow a fixed priority: locked model, then disabled with its own sub-cases,
        // max limit, current limit with at least one built, user level, and finally the command
        // center level. They are filled even for unlocked items, whose locked group is hidden.
        if (lockedModel)
        {
            lockedText1.text = GlobalConstants.ShopStrings.NotAvailable;
            lockedText2.text = GlobalConstants.ShopStrings.ItemIsLockedNow;
        }
        else if (item.Disabled)
        {
            // Inside the disabled branch, a too-low user level overrides the category-specific
            // reasons.
            if (_insufficientUserLevel)
            {
                lockedText1.text = GlobalConstants.ShopStrings.NotAvailable;
                lockedText2.text = string.Format(GlobalConstants.ShopStrings.RiseUserLevelFormat,
                                                 item.RequiredUserLevel);
            }
            else
            {
                switch (item.OpenedShopCategory)
                {
                    case ShopCategory.Shield:
                        // Time format strings are emptied first. The text then wraps, in markers,
                        // a value built from item.Cooldown and the LibModel entry under user,
                        // shield and the item code.
                        lockedText1.SetEmptyTimeFormatStrings();
                        lockedText1.text = string.Format("#@{0}##", 
                            item.Cooldown + ClassSingleton<LibModel>.instance.Get("user", "shield", item.ItemCode.ToString()));
                        lockedText2.text = GlobalConstants.ShopStrings.WaitForCooldown;
                        break;

                    case ShopCategory.Gems:
                        // The resource name comes from the config item's Resource entry, or an
                        // empty string when the config item or entry is missing.
                        var configItem = LibProcessor.GetConfigItemByCode(item.ItemCode);
                        var resource = configItem == null ? 
                            string.Empty :
                            (string)DictionaryUtils.GetValueOrDefault<string, object>(configItem, "Resource", string.Empty);

                        // For gold ore the message depends on whether any building with that code
                        // exists: none asks for a storage, otherwise the storages are reported
                        // full.
                        if (resource == ResourceType.gold_ore.ToString())
                        {
                            lockedText1.text = string.Empty;
                            lockedText2.text = ClassSingleton<LibModel>.
                                instance.GetBuildingsCount(30600.ToString()) <= 0
                                                   ? GlobalConstants.ShopStrings.OreStorageNeededText
                                                   : GlobalConstants.ShopStrings.StoragesAreFilled;
                        }
                        else
                        {
                            lockedText1.text = string.Empty;
                            lockedText2.text = GlobalConstants.ShopStrings.StoragesAreFilled;
                        }
                        break;
                    default:
                        // Only these four item classes use the item's own lock reasons, and only
                        // when both reasons are non-empty; otherwise the generic limit texts are
                        // used.
                        if ((item.ItemClass == 50200       || 
                             item.ItemClass == 31300       || 
                             item.ItemClass == 31200       || 
                             item.ItemClass == 31400)
                            && !string.IsNullOrEmpty(item.LockedReason1) && !string.IsNullOrEmpty(item.LockedReason2))
                        {
                            LockedReasonOrMaxLimit();
                        }
                        else
                        {
                            lockedText1.text = GlobalConstants.ShopStrings.LimitReached;
                            lockedText2.text = GlobalConstants.ShopStrings.CantGetMoreThanLimit;                            
                        }
                        break;
                }
            }
        }
        else if (_maxLimitReached)
        {
            // Decorations show the limit title without a second line.
            if (item.OpenedShopCategory == ShopCategory.Decorations)
            {
                lockedText1.text = GlobalConstants.ShopStrings.LimitReached;
                lockedText2.text = string.Empty;
            }
            else
            {
                lockedText1.text = GlobalConstants.ShopStrings.LimitReached;
                lockedText2.text = GlobalConstants.ShopStrings.LimitReachedFull;
            }
        }
        else if (_limitReached && item.BuildingsCount > 0)
        {
            // Reached only with at least one building; a reached limit with none built falls
            // through to the user-level or command-center texts.
            lockedText1.text = GlobalConstants.ShopStrings.LimitReached;
            lockedText2.text = string.Format(GlobalConstants.ShopStrings.BuildMoreCommandCenterLevelFormat,
                                             item.CommandCenterToIncreaseLimit);

        }
        else if (_insufficientUserLevel)
        {
            lockedText1.text = GlobalConstants.ShopStrings.NotAvailable;
            lockedText2.text = string.Format(GlobalConstants.ShopStrings.RiseUserLevelFormat,
                                             item.RequiredUserLevel);
        }
        else
        {
            lockedText1.text = GlobalConstants.ShopStrings.NotAvailable;
            lockedText2.text = string.Format(GlobalConstants.ShopStrings.UnlockCommandCenterLevelFormat,
                                             item.RequiredLevel);
        }

        // Built count against the current level's maximum, e.g. 2/5.
        availableCounter.text = string.Format("{0}/{1}",
                                               item.BuildingsCount,
                                               item.MaxBuildingsCurrentLevel);
        // Real-currency prices skip the affordability check, leaving both cost groups as they
        // were.
        if (item.ItemCost.Type != ResourceType.currency)
            SetResourcesEnough(item.ItemCost.Value, availableCostGroup, unavailableCostGroup, item.ItemCost.Type);

        UpdateIcon(item);
    }

    public void SetInfoText()
    {
        infoText.text = item.InfoText;
    }

    /// <summary>
    /// Loads the icon object for the item code and category, passing "1" as the third argument,
    /// stores it on the item and hands it to the 3D renderer. A null result changes nothing else.
    /// </summary>
    private void UpdateIcon(ShopItemDetails item)
    {
        item.ItemObject = MonoSingleton<ShopItemIconCollection>.instance.Load(item.ItemCode.ToString(), item.OpenedShopCategory, "1");
        if (item.ItemObject == null)
            return;

        iconRenderer.SetObjectToRender(item.ItemObject);
        item.ItemObject.SetActive(true);
    }

    #endregion

    #region Internal logic

    /// <summary>
    /// The max limit takes precedence over the item's own lock reasons.
    /// </summary>
    private void LockedReasonOrMaxLimit()
    {
        if(_maxLimitReached)
        {
            lockedText1.text = GlobalConstants.ShopStrings.LimitReached;
            lockedText2.text = GlobalConstants.ShopStrings.LimitReachedFull;
        }
        else
        {
            lockedText1.text = item.LockedReason1;
            lockedText2.text = item.LockedReason2;
        }        
    }

    /// <summary>
    /// Shows the selection image and runs the pulse animation only while the item is highlighted;
    /// it does nothing before the first Refresh.
    /// </summary>
    private void ControlSelection()
    {
        if (item == null)
            return;

        selectionImage.SetActive(item.Highlight);

        if (item.Highlight)
            pulse.StartAnimation();
        else
            pulse.StopAnimation();
    }

    /// <summary>
    /// Shows grey when the user holds at least cost of the resource and red otherwise; for example,
    /// 100 minerals against a cost of 150 shows red. For an unlisted type grey keeps its state and
    /// red becomes its opposite. Returns whether grey is shown.
    /// </summary>
    private bool SetResourcesEnough(int cost, GameObject grey, GameObject red, ResourceType resource)
    {
        switch (resource)
        {
            case ResourceType.minerals:
                grey.SetActive(MonoSingleton<UserInfo>.instance.minerals >= cost);
                break;

            case ResourceType.uranium:
                grey.SetActive(MonoSingleton<UserInfo>.instance.uranium >= cost);
                break;

            case ResourceType.spice:
                grey.SetActive(MonoSingleton<UserInfo>.instance.spice >= cost);
                break;
            case ResourceType.gold_ore:
                grey.SetActive(MonoSingleton<UserInfo>.instance.gold_ore >= cost);
                break;
        }

        red.SetActive(!grey.activeSelf);
        return grey.activeSelf;
    }

    #endregion

    #region Job for flipping

    /// <summary>
    /// The current flip job, or null when none has started or the last one has completed.
    /// </summary>
    private Job _flippJob;

    /// <summary>
    /// A click during a running flip is ignored. Otherwise any earlier job is released before a new
    /// one starts, so at most one completion handler stays attached.
    /// </summary>
    public void FlippClick()
    {
        if (JobHelper.is_running(_flippJob))
        {
            return;
        }

        ReleaseFlippJob();

        _flippJob = Job.make(Flipp());
        _flippJob.jobComplete += FlippJobCompleted;
        _flippJob.start();
    }

    private void FlippJobCompleted(bool obj)
    {
        ReleaseFlippJob();
    }

    /// <summary>
    /// Unsubscribes the completion handler, kills the job and clears the field; runs both on
    /// completion and before each new flip.
    /// </summary>
    private void ReleaseFlippJob()
    {
        if (_flippJob != null)
        {
            _flippJob.jobComplete -= FlippJobCompleted;
        }

        JobHelper.kill_job(_flippJob);
        _flippJob = null;
    }

    /// <summary>
    /// Shrinks root's X scale to 0 at _flipSpeed per unscaled second, so at speed 10 each half
    /// takes about 0.1 s regardless of time scale. It then swaps groups and grows the scale back to
    /// 1.
    /// </summary>
    IEnumerator Flipp()
    {
        var scale = root.transform.localScale.x;

        while (scale > 0)
        {
            scale -= Time.unscaledDeltaTime * _flipSpeed;
            scale = Mathf.Clamp01(scale);
            root.transform.localScale = new Vector3(scale, 1, 1);
            yield return null;
        }

        // item.Flipped still holds the pre-flip value here, so the opposite face is chosen. A
        // flipped locked item returns to locked, and an unflipped one goes to info.
        if (IsLocked)
        {
            if (item.Flipped)
                EnableGroup(Groups.locked);
            else
                EnableGroup(Groups.info);
        }
        else
        {
            if (item.Flipped)
                EnableGroup(Groups.normal);
            else
                EnableGroup(Groups.info);
        }

        scale = root.transform.localScale.x;

        while (scale < 1)
        {
            scale += Time.unscaledDeltaTime * _flipSpeed;
            scale = Mathf.Clamp01(scale);
            root.transform.localScale = new Vector3(scale, 1, 1);
            yield return null;
        }

        // Toggled only after both halves have finished, which is why the checks above read the old
        // value.
        item.Flipped = !item.Flipped;
    }

    /// <summary>
    /// Hides every logical group, shows the requested one and applies an icon alpha of 0.25 for
    /// locked and 1 otherwise.
    /// </summary>
    void EnableGroup(Groups group)
    {
        DisableAllLogicalGroups();
        EnableLogicalGroup(group.ToString());
        if (group == Groups.locked)
            _currentAlpha = 0.25f;
        else
            _currentAlpha = 1f;
        ControlAlpha();
    }

    #endregion

    #region Flipp and alpha control

    /// <summary>
    /// The alpha last chosen by EnableGroup, re-applied on enable and whenever the widget becomes
    /// visible.
    /// </summary>
    private float _currentAlpha;

    private void ControlAlpha()
    {
        iconRenderer.SetAlpha(_currentAlpha);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Sends the click upward with the current item as the argument.
    /// </summary>
    public void Click()
    {
        if (!string.IsNullOrEmpty(_clickHandelr))
            gameObject.SendMessageUpwards(_clickHandelr, item);
    }

    /// <summary>
    /// Tries the item's IconPath, then the manual icon id, then the item code as atlas keys,
    /// stopping at the first that sets up the image. Returns false for a null target or data, or
    /// when all three fail.
    /// </summary>
    public static bool SetImageFromAtlas(Image target, ShopItemDetails data, string manualMappedIconId = null, bool resizeTargetByNativeSize = false, bool applyCustomPivot = false)
    {
        if (target == null || data == null)
            return false;

        var result = false;

        if (!string.IsNullOrEmpty(data.IconPath))
            result = MonoSingleton<App>.instance.AtlasesList.SetupImage(data.IconPath,
                                                                        target,
                                                                        resizeTargetByNativeSize,
                                                                        applyCustomPivot);

        if (!result && !string.IsNullOrEmpty(manualMappedIconId))
            result = MonoSingleton<App>.instance.AtlasesList.SetupImage(manualMappedIconId,
                                                                        target,
                                                                        resizeTargetByNativeSize,
                                                                        applyCustomPivot);

        if (!result)
            result = MonoSingleton<App>.instance.AtlasesList.SetupImage(data.ItemCode.ToString(),
                                                                        target,
                                                                        resizeTargetByNativeSize,
                                                                        applyCustomPivot);

        return result;
    }

    #endregion

    /// <summary>
    /// Scale units per unscaled second, used by both halves of the flip.
    /// </summary>
    private float _flipSpeed = 10;
}
