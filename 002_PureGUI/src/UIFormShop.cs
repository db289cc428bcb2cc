/*
 * Drives the shop screen. It has a main view with category buttons and count badges, and a
 * sub-category view that lists items in a scroll list or, for the None category when a deck is
 * assigned, in a deck grouped by kind. Presses are not handled here but raised as UIAction events
 * for a listener. InitMainCategories or InitSubCategories switches the logical groups and the back
 * button, then Refresh fills the view for one category. Refresh and Localize share currentCategory
 * and _mainCategoriesOpened to pick the title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIFormShop : UIForm
{
	public FxText shopTitle;
	public Image SupplyRedCornerIcon;
	public FxText SupplyRedCornerText;

	public Button[] categories;
	public FxText[] categoryTitles;

	public UIResourcesInfoPanel resourcesInfoPanel;
	public UIScrollList scroll;

	/// <summary>
	/// InitMainCategories reads this for each button's badge, and a category missing from it counts
	/// as 0.
	/// </summary>
	public Dictionary<ShopCategory, int> AvailableItemsPerCategory;

	#region properties

	/// <summary>
	/// This is static, so it applies to every shop form, and InitMainCategories copies it into the
	/// scroll list.
	/// </summary>
	public static bool usePool = true;

	#endregion

	#region members

	public UIAction CloseFormEvent = new UIAction();
	public UIAction OpenShopCategoryEvent = new UIAction();
	public UIAction ItemClickEvent = new UIAction();
	public UIAction BackClickEvent = new UIAction();
	public UIAction SpecialOffersEvent = new UIAction();

	public Button BackButton;
	public CanvasGroup BackButtonCanvasGroup;
	public FxText BackText;
	public GameObject scrollButtons;

	private ShopCategory currentCategory = ShopCategory.None;
	/// <summary>
	/// While this is true, Localize shows the generic shop title instead of the category name.
	/// </summary>
	private bool _mainCategoriesOpened = true;

	private const string mainCategoriesGroupName = "main_categories";
	private const string subCategoryGroupName = "sub_category";

	#endregion

    #region base methods

    protected override void OnEnable()
    {
        base.OnEnable();
        Localize();

    }

    protected override void Awake()
    {
        base.Awake();
        // With this handler, every fill of the scroll list updates the scroll buttons and the
        // scroll lock.
        scroll.ScrollPopulated += ScrollPopulated;
    }

    /// <summary>
    /// When the content fits inside the viewport, the scroll buttons are hidden and scrolling is
    /// locked; otherwise the buttons are shown and scrolling is unlocked.
    /// </summary>
    void ScrollPopulated(UIScrollList scrollList)
    {
      scrollButtons.SetActive(!scrollList.ContentSizeLessThenScrollSize);
        if (scrollList.ContentSizeLessThenScrollSize)
        {
            scrollList.Lock();
        }
        else
        {
            scrollList.Unlock();
        }
    }

    protected override void OnDisable()
    {
        // The icon collection is only touched if it already exists.
        if (ShopItemIconCollection.isInstantinated)
            ShopItemIconCollection.get.HideIcons();
        base.OnDisable();
    }

	public override void FormClosed()
	{
		base.FormClosed();
		scroll.RemoveInvisibleWidgets();
	}

    #endregion

    #region Localization

    private void Localize()
    {
        // With the main view open, or with no category chosen yet, this shows the generic title;
        // in the sub view with Shield it shows the localized Shield name.
        shopTitle.text = _mainCategoriesOpened || currentCategory == ShopCategory.None ? GlobalConstants.ShopStrings.ShopTitle : L10N.GetLocalizedEnumTypeValueShopCategory(currentCategory);
        BackText.text = GlobalConstants.ShopStrings.BackText;
        // The bonus text replaces the sale text while the bonus quest is running.
        SupplyRedCornerText.text = !LibModel.BonusRedminQuestIsStarted() ? GlobalConstants.ShopStrings.SaleText : GlobalConstants.ShopStrings.BonusText;
    }

    #endregion

	public void UpdateResources()
	{
		resourcesInfoPanel.Refresh();
	}

	public void Close()
	{
		InvokeUIAction(CloseFormEvent);
	}

	public void OpenShopCategory(string content)
	{
		// The parse ignores case, so "shield" yields ShopCategory.Shield; a name that is not in
		// the enum throws from Enum.Parse.
		var category = (ShopCategory)Enum.Parse(typeof(ShopCategory), content, true);
		InvokeUIAction(OpenShopCategoryEvent, new UIEventArgsWithObj(this, category));
	}

	public void InitSubCategories()
	{
		_mainCategoriesOpened = false;
		DisableAllLogicalGroups();
		EnableLogicalGroup(subCategoryGroupName);
        SetBackButtonAvailability(true);
	}


	public void InitMainCategories()
	{
		_mainCategoriesOpened = true;
		scroll.usePool = UIFormShop.usePool;
        // The corner badge shows when the bonus quest has started or when the last response
        // carries a non-empty sale type.
        SupplyRedCornerIcon.gameObject.SetActive(LibModel.BonusRedminQuestIsStarted() || !string.IsNullOrEmpty(App.get.LastResponse.GetSaleType()));
        Localize();
        SetBackButtonAvailability(false);
		DisableAllLogicalGroups();
		EnableLogicalGroup(mainCategoriesGroupName);
		foreach (var text in categoryTitles)
		{
			// Each title's GameObject name is the category key used for localization.
			text.text = L10N.GetLocalizedEnumTypeValueShopCategory(text.name);
		}
		foreach (var button in categories)
		{
			ShopCategory category;
			// Buttons are matched to categories by GameObject name, and a name that does not parse
			// leaves that button untouched.
			if (!EnumUtils.TryParse(button.name, out category))
				continue;
			var availableItemsInCategory = DictionaryUtils.GetValueOrDefault(AvailableItemsPerCategory, category, 0);
			var refHolder = button.GetComponent<ReferenceHolder>();
			if (refHolder != null && refHolder.Reference != null)
			{
				var saleIcon = refHolder.Reference;
				// With 3 available items the badge shows "3"; with 0 it is hidden. The count is
				// written only when the badge holds exactly one FxText, inactive ones included.
				saleIcon.gameObject.SetActive(availableItemsInCategory > 0);
				var texts = saleIcon.GetComponentsInChildren<FxText>(true);
				if (texts.Length == 1)
				{
                    texts[0].text = availableItemsInCategory.ToString();
				}
			}
		}
	}

    /// <summary>
    /// The button stays active and is only made invisible and non-interactive; CheckBackButton
    /// toggles its GameObject separately.
    /// </summary>
    private void SetBackButtonAvailability(bool enabled)
    {
        BackButtonCanvasGroup.alpha = enabled ? 1f : 0f;
        BackButtonCanvasGroup.interactable = enabled;
    }

    public void CheckBackButton(bool showBackButton)
    {
        BackButton.gameObject.SetActive(showBackButton);
    }

	public void Refresh(ShopCategory shopCategory, Dictionary<ShopCategory, List<ShopItemDetails>> shopItems)
	{
		// With a null dictionary the view is left exactly as it was.
		if (shopItems == null)
		{
			zalleZo.Warn(this, "ShopItems is null");
			return;
		}
		if (!shopItems.ContainsKey(shopCategory))
		{
			zalleZo.Warn(this, "FormShop.ShopItems: key \"" + shopCategory + "\" not found");
            // A missing key empties the list but leaves currentCategory and the title unchanged.
            scroll.Refresh(new List<ShopItemDetails>().Cast<IScrollItemData>().ToList());
			return;
		}
        var scrollItems = shopItems[shopCategory].Cast<IScrollItemData>().ToList();
        // This is computed before currentCategory changes, so the list jumps to the top only when
        // the category changes and keeps its position when the same category is refreshed.
        var isOtherCat = currentCategory != shopCategory;
		currentCategory = shopCategory;
		shopTitle.text = L10N.GetLocalizedEnumTypeValueShopCategory(currentCategory);
        foreach (var item in shopItems[shopCategory])
        {
            // Disabled is recomputed from each item's callback, and an item with no callback is
            // enabled.
            item.Disabled = item.DisableAction != null ? item.DisableAction(item) : false;
        }
		if (isOtherCat)
		{
			scroll.JumpTo(0);
		}
        foreach (ShopItemDetails item in scrollItems)
        {
            // Each item's icon is fetched from the collection and set inactive; items whose icon
            // comes back null are skipped.
            var icon = ShopItemIconCollection.get.Load(item.ItemCode.ToString(), item.OpenedShopCategory, "1");
            if (icon == null)
                continue;
            icon.SetActive(false);
        }
        // Without a deck the scroll list is always used. With a deck, the None category shows the
        // deck and hides the scroll list and its buttons, and any other category uses the scroll
        // list, centred only for Shield.
        if (deck == null)
        {
            scroll.Refresh(scrollItems);
            scroll.gameObject.SetActive(true);
        }
        else
        {
            if (shopCategory == ShopCategory.None) //main  
            {
                RefreshDeck(scrollItems);
                scroll.gameObject.SetActive(false);
                deck.gameObject.SetActive(true);

                scrollButtons.SetActive(false);
            }
            else
            {
                scroll.centerContent = currentCategory == ShopCategory.Shield;
                scroll.gameObject.SetActive(true);
                deck.gameObject.SetActive(false);
                scroll.Refresh(scrollItems);
            }
        }
	}

    /// <summary>
    /// The first matching check wins, so a special offer that is also a subscription goes only to
    /// specialOffers. Items of any other resource type are left out of the deck.
    /// </summary>
    void RefreshDeck(List<IScrollItemData> data)
    {
        var deckData = new ShopDeckItem();
        foreach (ShopItemDetails item in data)
        {
            if (item.IsSpecialOffers)
            {
                deckData.specialOffers.Add(item);
            }else
            if (item.IsSubscription)
            {
                deckData.subscriptions.Add(item);
            }else
            if(item.resourceType == ResourceType.spice)
            {
                deckData.redmins.Add(item);
            }else
			if (item.resourceType == ResourceType.minerals)
			{
				deckData.minerals.Add(item);
			}else
			if (item.resourceType == ResourceType.uranium)
			{
				deckData.uranium.Add(item);
			}else
            if (item.resourceType == ResourceType.gold_ore)
			{
                deckData.gold_ore.Add(item);
			}

        }
        deck.Refresh(deckData);
    }

    public UIDeck deck;

    private void ItemClick(object sender)
	{
		// If the sender is not a ShopItemDetails, the event carries null.
		var itemDetails = sender as ShopItemDetails;
		InvokeUIAction(ItemClickEvent, new UIEventArgsWithObj(this, itemDetails));
	}

	private void SpecialOffersClick(object sender)
	{
		var itemDetails = sender as UISpecialOffersItemWidget;
		InvokeUIAction(SpecialOffersEvent, new UIEventArgsWithObj(this, itemDetails));
	}

	public void BackButtonClick()
	{
		// The Flipped flag is cleared on every listed item before the back event is raised.
		if (scroll.ItemsData != null)
		{
			foreach (var data in scroll.ItemsData)
			{
				var item = data as ShopItemDetails;
				if (item.Flipped)
					item.Flipped = false;
			}
		}
		InvokeUIAction(BackClickEvent);
	}
}
