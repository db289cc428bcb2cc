/*
 * Runs the shield shop: SetupTool registers the given form proxy, subscribes item clicks and shows
 * the shield category. A click sends a BuyShieldAction through the buy prompt, and
 * AfterBuyCallback closes the child tool once the prompt reports success. Resource changes refresh
 * the list; the form add and remove overrides do nothing.
 */
using System.Collections.Generic;

public class ShopShieldTool : ToolBase
{
    UIFormProxy _proxy;

    public ShopShieldTool(MapView view, Dictionary<ShopCategory, List<ShopItemDetails>> shopItems, UIFormProxy proxy)
        : base(view)
    {
        this.shopItems = shopItems;
        _proxy = proxy;
    }

    public override void SetupTool()
    {
        base.SetupTool();

        AddFormProxy(_proxy);
        SetupUIForm<UIFormShop>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormShop>();
            if (form != null)
            {
                Subscribe(form.ItemClickEvent,
                    ItemClickHandler);
                form.Refresh(ShopCategory.Shield, shopItems);
            }
        }, null, false);
    }

    /// <summary>
    /// Intentionally empty; the shop form comes from the proxy passed to the constructor.
    /// </summary>
    public override void AddForm(string type)
    {
    }

    public override void AddAllForms()
    {
    }

    public override void RemoveAllForms()
    {
    }

    protected override void Initialize()
    {
        View.ResourcesChanged += ResourcesChangedHandlerInternal;
    }

    protected override void UnsubscribeToEvents()
    {
        View.ResourcesChanged -= ResourcesChangedHandlerInternal;
    }

    private void ResourcesChangedHandlerInternal()
    {
        SetupUIForm<UIFormShop>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormShop>();
            if (form != null)
            {
                form.Refresh(ShopCategory.Shield, shopItems);
                form.UpdateResources();
            }
        });
    }
    
    /// <summary>
    /// Passed to ExecuteBuyShieldWithPrompt in ItemClickHandler, which calls it after the shield
    /// purchase.
    /// </summary>
    private void AfterBuyCallback(object param)
    {
        View.ActiveTool.RemoveChildTool();
    }

    private void ItemClickHandler(UIEventArgs args)
    {
        ShopItemDetails item;
        // Clicks whose argument carries no ShopItemDetails are ignored.
        if (!UIEventArgsWithObj.GetParamT(args, out item))
            return;
        var action = new BuyShieldAction(item.ItemCode);
        ExecuteBuyShieldWithPrompt(action, AfterBuyCallback, null);
    }
}
