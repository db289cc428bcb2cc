/*
 * Shows the shop as two views: a grid of main category buttons and a scroll list of the items in
 * one category. InitMainCategories fills category titles, new-item badges and icon dimming from
 * AvailableItemsPerCategory. A category click parses the button's content string into a
 * ShopCategory and passes it to ClickedCategoryCallback, and InitSubCategories and Refresh switch
 * to and fill the item list. Info buttons on an item card run a coroutine that squashes the card,
 * swaps its visible side, grows it back and records the flip in the item data. UpdateWidgets
 * copies the player's resource amounts from UserInfo into the counters.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using System.Linq;
using PureGUI;

public class FormShop : PureForm
{
	public PureWidget MainCategories;
	/// <summary>
	/// Each entry's position is cast to ShopCategory and also indexes CategoriesIcons, so both
	/// arrays must follow the enum order and CategoriesIcons needs at least as many entries.
	/// </summary>
	public PureWidget[] Categories;
	public PureWidget[] NewBuildingsSpriteGroups;
	/// <summary>
	/// Parallel to NewBuildingsSpriteGroups: the counter at position i belongs to the sprite group
	/// at position i.
	/// </summary>
	public PureLORLEBEXLabelWidget[] NewBuildingsSpriteCounters_;
	public PureSprite[] CategoriesIcons;
	public PureLORLEBEXLabelWidget[] CategoryTitles_;
     
	public PureWidget SubCategory;
	public PureWidget MineralsGroup;
	public PureWidget UraniumGroup;
	public PureWidget GoldOreGroup;
	public PureWidget GemsGroup;
	/// <summary>
	/// X positions used when gold ore is hidden: component 0 for minerals, 1 for uranium, 2 for
	/// gems.
	/// </summary>
	public Vector3 ThreeResourcesGroupsX;
	/// <summary>
	/// X positions used when gold ore is shown: components 0 to 3 for minerals, uranium, gold ore
	/// and gems.
	/// </summary>
	public Vector4 FourResourcesGroupsX;
	public PureScrollList SubCategoryScroll;
 

	private ShopCategory currentCategory;
	public PureLORLEBEXLabelWidget TitleText;

	/// <summary>
	/// Each flag is passed with its counter's text to FormUtility.ControlFormatedDigitsText.
	/// </summary>
	public bool MineralsCounterToDigitNumber = true;
	public bool UraniumCounterToDigitNumber = true;
	public bool GoldOreCounterToDigitNumber = true;
	public bool GemsCounterToDigitNumber = true;

	public PureLORLEBEXLabelWidget MineralsCounter;
	public PureLORLEBEXLabelWidget UraniumCounter;
	public PureLORLEBEXLabelWidget GoldOreCounter;
	public PureLORLEBEXLabelWidget GemsCounter;
	

	public PureButton BackButton;

	public PureLORLEBEXLabelWidget BackText;
	
	public CallbackObject ClickedCategoryCallback;
	public Callback CloseClickedCallback;
	public Callback BackClickedCallback;
	public CallbackObject ItemClickedCallback;
	
	/// <summary>
	/// When a category holds exactly this many items, the scroll springs back to the centre instead
	/// of the beginning.
	/// </summary>
	public int ItemCountForCenterScrollSwitch = 3;

	/// <summary>
	/// Change in localScale.x per smoothed second, so at 10 each half of a flip takes about 0.1
	/// seconds.
	/// </summary>
	private float _flipSpeed = 10;
	
	/// <summary>
	/// Read with a default of 0, so a category missing from the dictionary shows no new-item badge.
	/// </summary>
	public Dictionary<ShopCategory,int> AvailableItemsPerCategory;

	public exSpriteFontStyle BackButtonTextNormalStyle;
	public exSpriteFontStyle BackButtonTextDisabledStyle;
	public PureLORLEBEXLabelWidget LoadingText;

	protected override void OnEnable() 
	{
		 
		base.OnEnable();
		
		LoadingText.Text = GlobalConstants.DialogStrings.Loading;

		BackText.Text = GlobalConstants.ShopStrings.BackText;
		// Runs on every enable, so the group layout follows the current result of
		// Feature.GoldOreGUI.
		ControlResourcesGroupsXByGoldOreVisibility();
	}

	private void ControlResourcesGroupsXByGoldOreVisibility()
	{
		bool isGoldOreFeatureVisible = Feature.GoldOreGUI();

		GoldOreGroup.Active = isGoldOreFeatureVisible;

		if(isGoldOreFeatureVisible)
		{
			MineralsGroup.Transform.X = FourResourcesGroupsX[0];
			MineralsGroup.Transform.UpdateTransform();
			UraniumGroup.Transform.X = FourResourcesGroupsX[1];
			UraniumGroup.Transform.UpdateTransform();
			GoldOreGroup.Transform.X = FourResourcesGroupsX[2];
			GoldOreGroup.Transform.UpdateTransform();
			GemsGroup.Transform.X = FourResourcesGroupsX[3];
			GemsGroup.Transform.UpdateTransform();
		}
		else
		{
			MineralsGroup.Transform.X = ThreeResourcesGroupsX[0];
			MineralsGroup.Transform.UpdateTransform();
			UraniumGroup.Transform.X = ThreeResourcesGroupsX[1];
			UraniumGroup.Transform.UpdateTransform();
			GemsGroup.Transform.X = ThreeResourcesGroupsX[2];
			GemsGroup.Transform.UpdateTransform();
		}
	}

	protected override void OnDisable() 
	{
		// The check keeps Clear from running when no ShopItemIconCollection instance exists.
		if(MonoSingleton<ShopItemIconCollection>.isInstantinated)
		{
			MonoSingleton<ShopItemIconCollection>.get.Clear();
		}
		
		base.OnDisable();
	}
	
	
	/// <summary>
	/// Refresh subscribes ScrollListInitizalized only while this is 0 and then sets it to 1, and
	/// the handler sets it back and unsubscribes, so these two methods never stack more than one
	/// subscription.
	/// </summary>
	int _refreshCounter;


	/// <summary>
	/// Runs when the scroll list reports it has initialized, hiding the loading text that Refresh
	/// turned on.
	/// </summary>
	void ScrollListInitizalized(System.Object obj)
	{		
		LoadingText.Active = false;
		_refreshCounter--;
		SubCategoryScroll.ScrollInitializedCallback-= ScrollListInitizalized;
	}

	
	private void SetBackButtonAvailability(bool enabled)
	{
		BackButton.Enabled = enabled;
		if (!enabled)
		{
			BackText.FontStyle = BackButtonTextDisabledStyle;
		}
		else
		{
			BackText.FontStyle = BackButtonTextNormalStyle;
		}
	}
	
	public void InitMainCategories()
	{
#region Main Categories
		SetBackButtonAvailability(false);

		MainCategories.Active = true;
		var index = 0;

		foreach (var localizedText in CategoryTitles_)
		{
			localizedText.Text = L10N.GetLocalizedEnumTypeValueShopCategory(localizedText.Content.ContentString);
		}

		foreach (var category in Categories)
		{
			// The loop position is cast to ShopCategory, so the third Categories entry reads the
			// count stored for enum value 2.
			var itemsInCategory = AvailableItemsPerCategory.GetValueOrDefault((ShopCategory)index, 0);

			int counterIndex = 0;

			// Linear search by content string, with counterIndex tracking the position so the
			// matching counter label is used; if no group matches, no badge changes.
			foreach (var spriteGroup in NewBuildingsSpriteGroups)
			{
				if(category.Content.ContentString == spriteGroup.Content.ContentString)
				{
					spriteGroup.Active = (itemsInCategory > 0);
					NewBuildingsSpriteCounters_[counterIndex].Text = itemsInCategory.ToString();
					break;
				}
				counterIndex++;
			}

			// A disabled category keeps its icon colour but at alpha 0.25, and an enabled one is
			// set back to 1.0, so a category enabled later turns opaque again.
			category.Enabled = ClassSingleton<LibModel>.get.CategoryEnabled(category.Content.ContentString);
			var normalColor = CategoriesIcons[index].Color;
			if (category.Enabled == false)
			{				
				CategoriesIcons[index].Color = new Color(normalColor.r, normalColor.g, normalColor.b, 0.25f);
			}
			else
			{				
				CategoriesIcons[index].Color = new Color(normalColor.r, normalColor.g, normalColor.b, 1.0f);
			}
			index++;
		}
		SubCategory.Active = false;
		TitleText.Text = GlobalConstants.ShopStrings.ShopTitle;
#endregion
	}

	public void InitSubCategories()
	{
		MainCategories.Active = false;
		SubCategory.Active = true;
		
		SetBackButtonAvailability(true);
	}

	public void Refresh(ShopCategory shopCategory, Dictionary<ShopCategory, List<ShopItemDetails>> shopItems)
	{
		if(_refreshCounter == 0)
		{
			SubCategoryScroll.ScrollInitializedCallback+= ScrollListInitizalized;
			_refreshCounter++;
		}
		
		// A null dictionary only logs a warning and leaves the list as it was.
		if(shopItems == null)
		{
			zalleZo.Warn(this,"ShopItems is null");
			return;
		}

		// With no entry for the category the list is emptied and reset, and the loading text stays
		// up until the scroll reports it has initialized.
		if(!shopItems.ContainsKey(shopCategory))
		{
			zalleZo.Warn(this,"FormShop.ShopItems: key \"" + shopCategory.ToString() + "\" not found");
			LoadingText.Active = true;
			
			SubCategoryScroll.ResetScrollPosAndBaseItem();
			SubCategoryScroll.Refresh(new List<ShopItemDetails>().Cast<IScrollItemData>().ToList());
			return;
		}
		
		// Compared before currentCategory is overwritten: switching categories resets the scroll,
		// while refreshing the same one keeps its position.
		bool needResetScrollAndBaseItem = currentCategory != shopCategory;
		
		currentCategory = shopCategory;
		TitleText.Text = L10N.GetLocalizedEnumTypeValueShopCategory(currentCategory);
		
		foreach(var value in shopItems[shopCategory])
		{
			// Disabled is recomputed on every refresh from DisableAction, and items without one
			// are enabled.
			value.Disabled = value.DisableAction!=null?value.DisableAction(value):false;
		}
		
		if(needResetScrollAndBaseItem)
			SubCategoryScroll.ResetScrollPosAndBaseItem();
		
		LoadingText.Active = true;
		SubCategoryScroll.Refresh(new List<IScrollItemData>(shopItems[shopCategory].ToArray()));
		
		// With ItemCountForCenterScrollSwitch at 3, a list of three items gets TO_CENTER, and
		// lists of two or four get TO_BEGIN.
		if (shopItems[shopCategory].Count == ItemCountForCenterScrollSwitch)
			SubCategoryScroll.LimitBackMoveType = PureScrollLimitBackMoveEnum.TO_CENTER;
		else
			SubCategoryScroll.LimitBackMoveType = PureScrollLimitBackMoveEnum.TO_BEGIN;
	}
	
	void ResourcesCountersUpdate()
	{		
		if (!MonoSingleton<UserInfo>.isInstantinated)
			return;
		
		FormUtility.ControlFormatedDigitsText(MineralsCounter, MonoSingleton<UserInfo>.get.minerals.ToString(), MineralsCounterToDigitNumber);
		FormUtility.ControlFormatedDigitsText(UraniumCounter, MonoSingleton<UserInfo>.get.uranium.ToString(), UraniumCounterToDigitNumber);
		FormUtility.ControlFormatedDigitsText(GoldOreCounter, MonoSingleton<UserInfo>.get.gold_ore.ToString(), GoldOreCounterToDigitNumber);
		// The gems counter reads the spice field of UserInfo.
		FormUtility.ControlFormatedDigitsText(GemsCounter, MonoSingleton<UserInfo>.get.spice.ToString(), GemsCounterToDigitNumber);
	}

	public override void UpdateWidgets()
	{	
		ResourcesCountersUpdate();		
	}
			
	
	void CloseDialog_PureMessage(object sender)
	{
		if(CloseClickedCallback!=null)	
			CloseClickedCallback();
		
	}
	
	void BackDialog_PureMessage(object sender)
	{
		// Every flipped card is turned back to its front before leaving, so the list shows front
		// sides when it is opened again.
		foreach(IScrollItemData scrollItemData in SubCategoryScroll.ItemsData)
		{
			var data = scrollItemData as ShopItemDetails;
			if(data.Flipped)
				data.Flipped = false;
		}
		if(BackClickedCallback!=null)	
			BackClickedCallback();
	}
	

	void OpenShopCategory_PureMessage(object sender)
	{
		var btn = sender as PureButton;
		var widget = btn.Transform.Widget;
		// Case-insensitive parse: the button's content string must name a ShopCategory member, or
		// Parse throws.
		var addr = (ShopCategory)System.Enum.Parse(typeof(ShopCategory), widget.Content.ContentString, true);
		
		if (ClickedCategoryCallback!=null)
		{
			// The back button is enabled only when a category callback is assigned.
			SetBackButtonAvailability(true);
			ClickedCategoryCallback(addr);
		}
	}
		
	/// <summary>
	/// Walks up the parent chain from the clicked transform to the first transform whose widget is
	/// a ShopItemWidget, and returns null if the root is passed without a match.
	/// </summary>
	ShopItemWidget FindShopItemWidget(PureTransform child)
	{
		PureTransform current = child;
		while (current!=null)
		{
			if((current.Widget as ShopItemWidget)!=null)
			{
				return current.Widget as ShopItemWidget;
			}
			else
				current = current.Parent;
		}
		return null;
	}
	
	void InfoClicked_PureMessage(object sender)
	{
		var widget = sender as PureWidget;
		
		var itemWidget = FindShopItemWidget(widget.Transform);
		
		if(itemWidget!=null)
		{
			// The info and info-back handlers both start the same routine, and it toggles the side
			// shown, so either button flips the card.
			StartCoroutine("FlipBilletRoutine",itemWidget);
		}
	}
	
	void InfoBackClicked_PureMessage(object sender)
	{
		var widget = sender as PureWidget;
			
		var itemWidget = FindShopItemWidget(widget.Transform);
		
		if(itemWidget!=null)
		{
			StartCoroutine("FlipBilletRoutine",itemWidget);
		}
	}
	
	/// <summary>
	/// First shrinks BilletGroup's X scale from its current value to 0, then swaps the visible
	/// group, then grows it back to 1. The icon is hidden during the flip while a front group is
	/// active and is shown again only if a front group is active at the end.
	/// </summary>
	IEnumerator FlipBilletRoutine(ShopItemWidget widget)
	{
		widget.SetInfoText();
		
		if (widget.IconRoot != null)
		{
			if (widget.NormalItemsGroup.Active || widget.LockedItemsGroup.Active)
			{
				widget.IconRoot.SetActive(false);
			}
		}
		
		float scale = widget.BilletGroup.transform.localScale.x;
		
		while(scale > 0)
		{
			scale -= PureTimer.SmoothDeltaTime * _flipSpeed;
			if(scale<0) scale = 0;
			widget.BilletGroup.transform.localScale = new Vector3(scale,1,1);
			yield return null;
		}
		// Locked items alternate between the locked group and the info group, and all other items
		// alternate between the normal group and the info group.
		if (widget.IsLocked)
		{
			if (widget.LockedItemsGroup.Active)
			{
				widget.LockedItemsGroup.Active = false;
				widget.InfoItemsGroup.Active = true;
			}
			else
			{
				widget.LockedItemsGroup.Active = true;
				widget.InfoItemsGroup.Active = false;
			}
		}
		else
		{
			if (widget.NormalItemsGroup.Active)
			{
				widget.NormalItemsGroup.Active = false;
				widget.InfoItemsGroup.Active = true;
			}
			else
			{
				widget.NormalItemsGroup.Active = true;
				widget.InfoItemsGroup.Active = false;
			}
		}
		
		scale = widget.BilletGroup.transform.localScale.x;
		
		while(scale < 1)
		{
			scale += PureTimer.SmoothDeltaTime * _flipSpeed;
			if(scale > 1) scale = 1;
			widget.BilletGroup.transform.localScale = new Vector3(scale,1,1);
			yield return null;
		}
		
		if (widget.IconRoot != null)
		{
			if (widget.NormalItemsGroup.Active || widget.LockedItemsGroup.Active)
			{
				widget.IconRoot.SetActive(true);
			}
		}
		
		var scrollData = widget.ScrollItemData as ShopItemDetails;
		// Flipped is true when the info side is showing, and it is written back so the flipped
		// state stays with the item data.
		scrollData.Flipped = widget.InfoItemsGroup.Active;
		widget.ScrollItemData = scrollData;
	}

	void ItemClicked_PureMessage(object sender)
	{
		var widget = sender as PureWidget;
		
		if (ItemClickedCallback!=null)
			ItemClickedCallback(widget.Content.ContentString);
	}

	public void ResetScrollPosition()
	{
		SubCategoryScroll.ResetScrollPosAndBaseItem();
	}
}
