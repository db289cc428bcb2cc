/*
 * Runs the shop window, switching it between a list of main categories and one category's view,
 * and hands each opened category to a child tool. _mainCategories picks which view a form rebuild
 * produces, and _initialized keeps UpdateFormShop from acting until SetupTool has run. AddForm
 * fetches and registers the form proxy, subscribes the close, open-category and back handlers, and
 * shows the form. Opening a category either refreshes a child tool of the matching type already
 * attached or builds a new one. Back removes the child and rebuilds the main list.
 */
using UnityEngine;


public class ShopTool : ToolBase {
    private bool _mainCategories;
    private bool _initialized;
    
    public ShopTool(MapView view) : base(view) {
    }
    
    /// <summary>
    /// Only this constructor sets CameraCallbacksHere and chooses the starting view; the
    /// one-argument constructor leaves both at their defaults.
    /// </summary>
    public ShopTool(MapView view, bool mainCategories) : base(view) {
        CameraCallbacksHere = true;
        _mainCategories = mainCategories;
    }
    
    /// <summary>
    /// The base setup runs first, then the flag is raised; UpdateFormShop returns early until that
    /// flag is set, so calls before SetupTool do nothing.
    /// </summary>
    public override void SetupTool () {
        base.SetupTool ();
        _initialized = true;
        UpdateFormShop();
    }
    
    /// <summary>
    /// Rebuild callback for SetupUIForm. Main mode clears the scroll list, hands the per-category
    /// counts to the form, rebuilds the main categories and enables the back button check;
    /// sub-category mode only rebuilds the sub-categories.
    /// </summary>
    void UpdateFormShopSetup(UIFormProxy proxy, UIEventArgs args)
    {
        var form = proxy.GetFormInstance<UIFormShop> ();
        if (form != null) {
            if (_mainCategories) {
                form.scroll.Clear();
                form.AvailableItemsPerCategory = _numberOfAvailableBuildingsPerCategory;
                form.InitMainCategories();
                form.CheckBackButton(true);
            } else {
                form.InitSubCategories();
            }
        }
    }
    
    void UpdateFormShop() {
        if (!_initialized) {
            return;
        }
        
        SetupUIForm<UIFormShop>(UpdateFormShopSetup);
    }
    
    public override void AddForm(string type)
    {
        // The type is matched against the class name string, and any other name is ignored.
        if (type == typeof(UIFormShop).Name) {
            var proxy = UIFormManager.Instance.GetFormProxy (typeof(UIFormShop));
            AddFormProxy(proxy);
            
            // Order: the setup callback is registered with a null parameter, the form is set up,
            // and then it is shown with InitShop passed as the ShowOrHide callback.
            proxy.SetupWithNullParam (SetupFormShop);
            proxy.SetupForm (true);
            proxy.ShowOrHide (true, string.Empty, InitShop);
        }
    }
    
    /// <summary>
    /// Clears old shop items before the form is initialised, then rechecks the count of new
    /// buildings.
    /// </summary>
    private void InitShop() {
        ClearShopItems();
        InitShopForm();
        CheckNewShopBuildingsCount();
    }
    
    /// <summary>
    /// First-time setup: subscribes the three form events, then builds the same view
    /// UpdateFormShopSetup builds, but without clearing the scroll or touching the back button.
    /// </summary>
    private void SetupFormShop (UIFormProxy proxy, UIEventArgs param) {
        var form = proxy.GetFormInstance<UIFormShop> ();
        if (form != null) {
            Subscribe(form.CloseFormEvent, CloseHandler);
            Subscribe(form.OpenShopCategoryEvent, OpenCategoryHandler);
            Subscribe(form.BackClickEvent, OnCategoryBackClicked);
            if (_mainCategories) {
                form.AvailableItemsPerCategory = _numberOfAvailableBuildingsPerCategory;
                form.InitMainCategories();
            } else {
                form.InitSubCategories();
            }
        }
    }
    
    public override void AddAllForms () {
        AddForm(typeof(UIFormShop).Name);
    }

    public override void RemoveAllForms () {
        CloseFormProxy<UIFormShop>();
    }

    protected override void Initialize () {
    }

    protected override void UnsubscribeToEvents () {
    }
    
    /// <summary>
    /// Packs the category into param1 and the scroll target into param2; -1 is the default target.
    /// </summary>
    public void OpenCategory(ShopCategory category, int scrollToRecomendedObjClassId = -1) {
        SetupUIForm<UIFormShop>(OpenCategorySetup, new UIEventArgsWithTwoObj(null, category, scrollToRecomendedObjClassId));
    }
    
    void OpenCategorySetup(UIFormProxy proxy, UIEventArgs args) {
        var tmp = args as UIEventArgsWithTwoObj;
        ShopCategory category;
        // The tool destroys itself when the arguments are not two-object args or param1 does not
        // parse as a ShopCategory.
        if (tmp == null || !EnumUtils.TryParse<ShopCategory>(tmp.param1, out category)) {
            Destroy ();
            return;
        }
        
        // A category opened through this public path never shows the back button.
        OpenCategoryInternal(category, false, (int)tmp.param2);
    }
    
    private void OpenCategoryInternal(ShopCategory category, bool showBackButton, int scrollToRecomendedObjClassId = -1) {

        // A disabled category destroys the tool instead of opening.
        if (!CategoryEnabled(category)) {
            Destroy();
            return;
        }   
        // Cleared before the form rebuild so that any later UpdateFormShop also builds
        // sub-categories.
        _mainCategories = false;

        SetupUIForm<UIFormShop>((p, a) => {
            var form = p.GetFormInstance<UIFormShop> ();
            if (form == null) {
                return;
            }
            
            form.scroll.Clear();
            form.CheckBackButton(showBackButton);
            form.InitSubCategories();
            // Six categories share ShopBuildingTool, while Shield and Supply have their own tools.
            // Any other category only gets the cleared, rebuilt sub-category form with no change
            // of child tool.
            switch (category)
            {
                case ShopCategory.Army:
                case ShopCategory.Decorations:
                case ShopCategory.Defences:
                case ShopCategory.Resources:
                case ShopCategory.Drones:
                case ShopCategory.Specials:
                    // A building child tool that is already attached is reused: its preview is
                    // ended, the form is refreshed and the list scrolls to the recommended object.
                    // Otherwise a new tool is built with the proxy and scroll target, set up, and
                    // then attached.
                    if (ChildTool != null && ChildTool is ShopBuildingTool) {
                        (ChildTool as ShopBuildingTool).EndPreviewObject(true, true);
                        form.Refresh(category, shopItems);
                        (ChildTool as ShopBuildingTool).ScrollToRecommendedObj(scrollToRecomendedObjClassId);
                    }
                    else {
                        var tool = new ShopBuildingTool(View, category, shopItems, p, scrollToRecomendedObjClassId);
                        tool.SetupTool();
                        AddChildTool(tool);   
                    }
                    break;
                case ShopCategory.Shield:
                    if (ChildTool != null && ChildTool is ShopShieldTool) {
                        form.Refresh(category, shopItems);
                    }
                    else {
                        var tool = new ShopShieldTool(View, shopItems, p);
                        tool.SetupTool();
                        AddChildTool(tool);  
                    }
                    break;
                case ShopCategory.Supply:
                    if (ChildTool != null && ChildTool is ShopTreasureTool) {
                        form.Refresh(category, shopItems);
                        // Refreshing Supply also resets the scroll to position 0.
                        form.scroll.ScrollTo(0);
                    }
                    else {
                        var tool = new ShopTreasureTool(View, shopItems, p);
                        tool.SetupTool();
                        AddChildTool(tool);
                    }
                    break;
            }
            
        });
    }
    
    void OnCategoryClicked(object category) {
        OpenCategoryInternal((ShopCategory)category, true);
    }

    /// <summary>
    /// Back sets main mode before removing the child, so that UpdateFormShop rebuilds the main
    /// list.
    /// </summary>
    void OnCategoryBackClicked(UIEventArgs args) {
        _mainCategories = true;
        RemoveChildTool();
         
        UpdateFormShop(); 
    }
    
    void CloseHandler(UIEventArgs args) {
        Destroy();
    }
    
    void OpenCategoryHandler(UIEventArgs args) {
        // Expects UIEventArgsWithObj whose param is a ShopCategory; a category opened from the
        // form shows the back button.
        ShopCategory category = (ShopCategory)((args as UIEventArgsWithObj).param);
        
        OpenCategoryInternal(category, true);
    }
}
