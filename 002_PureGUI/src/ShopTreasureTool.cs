/*
 * Handles the Supply shop category. Items priced in real-money currency go through the store
 * purchase flow, and all other items go through a resource purchase action. It sends analytics
 * "seen" and "click" offer events for two redmin quests, storing in PlayerPrefs the last
 * availability deadline it reported so that "seen" is sent once per deadline. It works on the form
 * proxy handed in by its creator, and its AddForm, AddAllForms and RemoveAllForms do nothing.
 * _current_object_code holds the single purchase in progress: it is set on click, read by
 * _onItemPurchased, and set back to -1 afterwards.
 */
using System;
using System.Collections.Generic;

public class ShopTreasureTool : ToolBase
{
    /// <summary>
    /// Chooses the message box content in SetupMessageBoxUI.
    /// </summary>
    private enum MessageBoxType
    {
        PurchaseProcess = 0,
        PurchaseError
    }
    
    /// <summary>
    /// PlayerPrefs keys that hold the last availability deadline reported for each quest.
    /// </summary>
    private const string SPECIAL_REDMIN_AT = "spec_redm";
    private const string BONUS_REDMIN_AT = "bonus_redm";

    private UIFormProxy _proxy;
    /// <summary>
    /// -1 means no currency purchase is pending.
    /// </summary>
    private int _current_object_code = -1;
    
    public ShopTreasureTool(MapView view, Dictionary<ShopCategory, List<ShopItemDetails>> shopItems, UIFormProxy proxy) : base(view) {
        this.shopItems = shopItems;
        _proxy = proxy;
    }

    /// <summary>
    /// Stores the quest's current deadline, but only while the quest is started.
    /// </summary>
    private void SaveSpecialRedminAt()
    {
        if (!LibModel.SpecialRedminQuestIsStarted())
        {
            return;
        }
        
        PlayerPrefsManager.SetInt(SPECIAL_REDMIN_AT, LibModel.SpecialRedminAvailableTill());
    }

    private void SaveBonusRedminAt()
    {
        if (!LibModel.BonusRedminQuestIsStarted())
        {
            return;
        }
        
        PlayerPrefsManager.SetInt(BONUS_REDMIN_AT, LibModel.BonusRedminAvailableTill());
    }

    private int GetSpecialRedminAtSeen()
    {
        return PlayerPrefsManager.GetInt(SPECIAL_REDMIN_AT);
    }

    private int GetBonusRedminAtSeen()
    {
        return PlayerPrefsManager.GetInt(BONUS_REDMIN_AT);
    }

    /// <summary>
    /// Returns early when the quest is not started or its deadline equals the stored one. Otherwise
    /// it scans the Supply items and sends one "seen" event for the first item that is
    /// special-available and has a product id. It then saves the deadline even if no item matched.
    /// Example: stored 1000, current 1000 → nothing is sent; current 2000 → one event is sent and
    /// 2000 is stored.
    /// </summary>
    private void SendSeenSpecial()
    {
        if (!LibModel.SpecialRedminQuestIsStarted())
        {
            return;
        }
        
        if (LibModel.SpecialRedminAvailableTill() == GetSpecialRedminAtSeen())
        {
            return;
        }
        
        var supply_items = shopItems != null ? shopItems.GetValueOrDefault(ShopCategory.Supply) : null;
        if (supply_items != null)
        {
            foreach (ShopItemDetails item in supply_items)
            {
                if (LibModel.IsSpecialRedminAvailableByCode(item.ItemCode.ToString()))
                {
                    var config_item = LibProcessor.GetConfigItemByCode(item.ItemCode);
                    if (config_item == null)
                    {
                        continue;
                    }
                    // A missing key yields an empty string, so that item is skipped.
                    string real_money_product_id = config_item.GetValueOrDefault("IapItemCode", string.Empty).ToString();
                    if (String.IsNullOrEmpty(real_money_product_id))
                    {
                        continue;
                    }
                    MonoSingleton<StatUtils>.@get.sendOfferEvent(real_money_product_id, "seen", item.GetBonusPercent());
                    break;
                }
            }
        }

        SaveSpecialRedminAt();
    }
    
    /// <summary>
    /// Same deadline check as the special quest, but it sends one fixed "reactivation_offer" event
    /// carrying the quest's bonus value instead of scanning items.
    /// </summary>
    private void SendSeenBonus()
    {
        if (!LibModel.BonusRedminQuestIsStarted())
        {
            return;
        }
        
        if (LibModel.BonusRedminAvailableTill() == GetBonusRedminAtSeen())
        {
            return;
        }

        MonoSingleton<StatUtils>.@get.sendOfferEvent("reactivation_offer", "seen", LibModel.BonusRedminValue());

        SaveBonusRedminAt();
    }

    /// <summary>
    /// Click events are not deduplicated, so each click on a special-available item with a product
    /// id sends one.
    /// </summary>
    private void SendClickSpecial(ShopItemDetails item)
    {
        if (!LibModel.SpecialRedminQuestIsStarted())
        {
            return;
        }
        
        if (LibModel.IsSpecialRedminAvailableByCode(item.ItemCode.ToString()))
        {
            var config_item = LibProcessor.GetConfigItemByCode(item.ItemCode);
            if (config_item == null)
            { 
                return;
            }
            string real_money_product_id = config_item.GetValueOrDefault("IapItemCode", string.Empty).ToString();
            if (String.IsNullOrEmpty(real_money_product_id))
            {
                return;
            }
            MonoSingleton<StatUtils>.@get.sendOfferEvent(real_money_product_id, "click", item.GetBonusPercent());
        }
    }
    
    /// <summary>
    /// Sent only when the item has a positive bonus value; item code 42 gives the id
    /// "reactivation_42".
    /// </summary>
    private void SendClickBonus(ShopItemDetails item)
    {
        if (!LibModel.BonusRedminQuestIsStarted())
        {
            return;
        }
        
        int bonus_value = LibModel.BonusRedminValueByCode(item.ItemCode);
        if (bonus_value > 0) {
            MonoSingleton<StatUtils>.@get.sendOfferEvent(string.Format("reactivation_{0}", item.ItemCode), "click", bonus_value);
        }
    }

    /// <summary>
    /// "Seen" analytics run before the proxy is registered. CostRefreshed is reset on every Supply
    /// item, and then the form is wired and refreshed.
    /// </summary>
    public override void SetupTool () {
        base.SetupTool ();

        SendSeenSpecial();
        SendSeenBonus();
        
        AddFormProxy (_proxy);
        var supply_items = shopItems != null ? shopItems.GetValueOrDefault(ShopCategory.Supply) : null;
        if (supply_items != null)
        {
            foreach (ShopItemDetails item in supply_items)
            {
                item.CostRefreshed = false;
            }
        }
        
        SetupUIForm<UIFormShop>(SetupFormShop);
        
    }
    
    /// <summary>
    /// Subscribes the item and special-offer events, then draws the Supply list.
    /// </summary>
    private void SetupFormShop (UIFormProxy proxy, UIEventArgs args) {
        var form = proxy.GetFormInstance<UIFormShop> ();
        if (form != null) {
            Subscribe(form.ItemClickEvent, ItemClickHandler);
            Subscribe(form.SpecialOffersEvent, SpecialOffersClickHandler);
            form.Refresh(ShopCategory.Supply, shopItems);
        }
    }
    
    /// <summary>
    /// Form lifecycle is left to the owner of the proxy passed to the constructor.
    /// </summary>
    public override void AddForm(string type) {
    }

    public override void AddAllForms () {
    }

    public override void RemoveAllForms () {
    }

    //Overrides interface-----------------------------------------------
    protected override void Initialize () {
        // Paired with UnsubscribeToEvents so that the resource handler is detached when the tool
        // is torn down.
        View.ResourcesChanged += ResourcesChangedHandlerInternal;
    }

    protected override void UnsubscribeToEvents () {
        View.ResourcesChanged -= ResourcesChangedHandlerInternal;
    }
    
    /// <summary>
    /// Redraws the Supply list and the resource display whenever the view's resources change.
    /// </summary>
    private void ResourcesChangedHandlerInternal () {
        SetupUIForm<UIFormShop>((p, a) => {
            var form = p.GetFormInstance<UIFormShop> ();
            if (form != null) {
                form.Refresh(ShopCategory.Supply, shopItems);
                form.UpdateResources();
            }
        });
    }
    //End settings ------------------------------------------------------
    
    //Events -----------------------------------------------------------

    void SpecialOffersClickHandler(UIEventArgs args) {
        AddMessageBoxTool(true, SetupSpecialOffersDescriptionMessage, args);
    }

    /// <summary>
    /// The parameter must carry a UISpecialOffersItemWidget; its title and description are shown
    /// with a single Yes button labelled Ok.
    /// </summary>
    private void SetupSpecialOffersDescriptionMessage(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        UISpecialOffersItemWidget activeItem;
        if (!UIEventArgsWithObj.GetParamT(param, out activeItem))
        {
            return;
        }
        if (form == null)
        {
            return;
        }
        form.SetMessage(UIFormMessageBox.ButtonsSetup.Yes,
            activeItem.ItemTitle,
            activeItem.ItemDescription,
            null,
            null,
            UIFormMessageBox.WindowMode.Normal);
        form.SetupYesButtonText(GlobalConstants.DialogStrings.Ok);
    }
    
    /// <summary>
    /// Three paths: an active subscription claims its reward, a currency item starts a store
    /// purchase, and anything else buys with in-game resources.
    /// </summary>
    void ItemClickHandler(UIEventArgs args) {
        ShopItemDetails item;
        if (!UIEventArgsWithObj.GetParamT(args, out item))
        {
            return;
        }
        
        int objectCode = item.ItemCode;
        var config_item = LibProcessor.GetConfigItemByCode(objectCode);
        
        // An active subscription claims the quest reward instead of purchasing; the quest id comes
        // from config and is 0 when absent. An empty error string means success, which goes to the
        // main builder tool's earn handler or to a claim message; any error shows the
        // wait-next-day message.
        if (item.IsSubscription && item.SubscriptionIsActive)
        {
            var quest_id = (int)config_item.GetValueOrDefault("subscription_quest_id", 0);
            var action = new GetQuestRewardAction(quest_id);
            string error_str = action.Execute(true, true, true, true);
            if (String.IsNullOrEmpty(error_str))
            {
                var tool = View.ActiveTool as MainBuilderTool;
                if (tool != null)
                {
                    tool.OnEarnRedminsHandler(null);
                } else
                {
                    ShowMessage(GlobalConstants.ShopStrings.SubscriptionShouldClaim);
                }
            }
            else
            {
                ShowMessage(GlobalConstants.ShopStrings.SubscriptionWaitNextDay);
            }
            return;
        }
        // BuyForResource must name a ResourceType member, because Enum.Parse throws otherwise.
        ResourceType buyForResource = (ResourceType)Enum.Parse(typeof(ResourceType), config_item["BuyForResource"].ToString());
        if (buyForResource == ResourceType.currency) {
            // Only one store purchase at a time: a click while one is pending is logged and
            // ignored.
            if (_current_object_code != -1)
            {
                zalleZo.Warn(this, "Already purchasing another item: " + _current_object_code);
                return;
            }
            _current_object_code = objectCode;
            // A non-string IapItemCode aborts the purchase and clears the pending code so that
            // later clicks work.
            if (config_item["IapItemCode"] is string == false)
            {
                zalleZo.Error(this, "Item "+objectCode+" do not have key IapItemCode!");
                _current_object_code = -1;
                return;
            }
            // Order: click analytics, the save-state action, the progress box, store stats, and
            // finally purchaseProduct with _onItemPurchased as its callback.
            SendClickSpecial(item);
            SendClickBonus(item);
            ExecuteAction(new BuySpiceSaveStateAction(objectCode), false);
            
            AddMessageBoxTool(true, SetupMessageBoxUI, new UIEventArgsWithTwoObj(null, MessageBoxType.PurchaseProcess, null));
            string real_money_product_id = config_item["IapItemCode"] as string;
            MonoSingleton<StatUtils>.@get.inAppPaymentStartedImmediately(real_money_product_id);
            MonoSingleton<StatUtils>.@get.sendIAPPredict(real_money_product_id);
            MonoSingleton<Payments>.@get.purchaseProduct(objectCode, real_money_product_id, _onItemPurchased);
        } else {
            // AfterBuyCallback removes the active tool's child once the resource purchase
            // completes.
            var action = new BuyResourceAction(objectCode);
            ExecuteBuyResourceWithPrompt(action, new CallbackObject(AfterBuyCallback));
        }
    }

    /// <summary>
    /// The parameter must be UIEventArgsWithTwoObj with a MessageBoxType in param1; PurchaseError
    /// takes an optional error code in param2.
    /// </summary>
    private void SetupMessageBoxUI (UIFormProxy proxy, UIEventArgs param)
    {
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null)
        {
            var args = param as UIEventArgsWithTwoObj;
            var type = (MessageBoxType)args.param1;

            switch (type)
            {
                case MessageBoxType.PurchaseProcess:
                    form.SetMessage(UIFormMessageBox.ButtonsSetup.NoButtons,
                        GlobalConstants.DialogStrings.PurchaseProcessTitle,
                        GlobalConstants.DialogStrings.PurchaseProcessMessage, null, null, UIFormMessageBox.WindowMode.Normal);
                    break;
                case MessageBoxType.PurchaseError:
                    // The error code is localised, and the generic purchase error message is used
                    // when the code is null or localises to null, empty or L10N.Empty.
                    var user_error_code = args.param2 != null ? args.param2.ToString() : null;
                    string localizedString = null;
                    if (user_error_code != null)
                    {
                        localizedString = L10N.GetLocalizedL10NInfo(user_error_code);
                        zalleZo.Debug("Purchase error", "user_error_code: " + user_error_code + ", error_str: " + localizedString);
                    }

                    if (string.IsNullOrEmpty(localizedString) || localizedString == L10N.Empty)
                    {
                        localizedString = GlobalConstants.DialogStrings.PurchaseProcessErrorMessage;
                    }
                    
                    form.SetMessage(UIFormMessageBox.ButtonsSetup.Yes, GlobalConstants.DialogStrings.PurchaseProcessTitle,
                        localizedString,
                        null,
                        null,
                        UIFormMessageBox.WindowMode.Error);
                    form.SetupYesButtonText(GlobalConstants.DialogStrings.Ok);
                    break;
            }
        }
    }

    private void AfterBuyCallback(object param)
    {
        View.ActiveTool.RemoveChildTool();
    }

    /// <summary>
    /// Removes the current child (the progress box) first; on failure it opens the error box in its
    /// place.
    /// </summary>
    private void ControlPurchasingProcessMessageVisibility(bool success, string user_error_code)
    {
        RemoveChildTool();
        if (success)
        {
            return;
        }
        AddMessageBoxTool(true, SetupMessageBoxUI, 
            new UIEventArgsWithTwoObj(null, MessageBoxType.PurchaseError, user_error_code));
    }
    
    /// <summary>
    /// Runs after the store responds: it closes or replaces the progress box and rewires and
    /// refreshes the form before acting on the result.
    /// </summary>
    private void _onItemPurchased(bool success, string error, string user_error_code, Payments.PurchaseTransaction transaction) {
        ControlPurchasingProcessMessageVisibility(success, user_error_code);
        SetupUIForm<UIFormShop>(SetupFormShop);
        if (success) {
            // A null transaction is logged and the method returns at once.
            if (transaction == null)
            {
                zalleZo.Error(this, string.Format("Transaction is null! error: {0}, user_error_code: {1}, _current_object_code: {2}", error, user_error_code,
                    _current_object_code));
                return;
            }
            else {
                zalleZo.Internal(this, "Creating purchase transaction with transaction_data type: " + transaction.type + "; transaction_data: " + LogUtils.ToPrettyString(transaction.transaction_data));
            }
            // If the pending code is 0 or -1, it is recovered by mapping the transaction's store
            // product code back to an item code.
            if (_current_object_code <= 0 && !String.IsNullOrEmpty(transaction.store_object_code))
            {
                _current_object_code = MonoSingleton<Payments>.@get.getItemCodeByIapCode(transaction.store_object_code);
            }
            if (_current_object_code <= 0)
            {
                zalleZo.Error(this, "Can't process with unknown product code: " + _current_object_code + 
                    " for transaction code: " + transaction.store_object_code);
                return;
            }
            // Order: record the purchase, process pending requests, update the subscription and
            // inventory inbox, refresh the GUI buttons, clear the pending code, then remove the
            // active tool's child.
            MonoSingleton<Payments>.@get.onItemPurchased(_current_object_code, transaction);
            
            ClassSingleton<LibProcessor>.@get.ProcessRequests(true);
            ClassSingleton<LibModel>.@get.CheckAndAddSubscriptionToInbox(_current_object_code, true);
            ClassSingleton<LibModel>.@get.UpdateInventoryInbox();
            View.UpdateMainGUIButtons();
            
            _current_object_code = -1;
            if (View != null && View.ActiveTool != null)
            {
                View.ActiveTool.RemoveChildTool();
            }
        } else {
            zalleZo.Warn(this, "Error purchasing item");
            // Failure reporting is wrapped so that an exception from the config lookup or the
            // stats call is only logged, and the pending code is still cleared.
            try
            {
                var config_item = LibProcessor.GetConfigItemByCode(_current_object_code);
                MonoSingleton<StatUtils>.@get.inAppPaymentErrorImmediately(config_item != null ? config_item["IapItemCode"] as string : "unknown", error);
            }
            catch (Exception exception)
            {
                zalleZo.Error(exception);
            }
            _current_object_code = -1;
        }
    }    
}
