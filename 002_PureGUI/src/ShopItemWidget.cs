/*
 * Fills one shop scroll entry from a ShopItemDetails record and keeps its 3D icon turning. Refresh
 * is the single entry point: it takes the data from the scroll list, works out the lock flags,
 * chooses which widget groups are visible for the opened category, sets the texts and prices, and
 * then loads the icon under IconRoot. Update turns that icon every frame using the rotation base
 * that UpdateIcon stores. OnEnable calls Refresh again when a loaded item has no icon object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using PureGUI;

[AddComponentMenu("PureGUI/Widgets/ShopItemWidget")]
public class ShopItemWidget : PureScrollItem
{
	/// <summary>
	/// Starts empty and is never assigned in this class.
	/// </summary>
	public static string WidgetName = string.Empty;

	/// <summary>
	/// Copied from the 3D renderer layer in Start. Until then it is 0, so the steady spin stays
	/// still.
	/// </summary>
	private float iconTurnSpeed = 0;
	
	public PureWidget NormalItemsGroup;

	public PureWidget LockedItemsGroup;

	public PureWidget InfoItemsGroup;
	
	public PureWidget BilletGroup;

	public PureWidget CounterNewGroup;
	
	public PureLORLEBEXLabelWidget CounterNew;

	public PureWidget AvailableCostGroup;

	public PureWidget UnavailableCostGroup;

	public PureWidget PriceGroup;
	
	public SmoothTextCounter Cost;

	public SmoothTextCounter CostUnavailable;
	
	public PureLORLEBEXLabelWidget TitleNormal;

	public PureLORLEBEXLabelWidget TitleLocked;

	public PureLORLEBEXLabelWidget TitleInfo;
	
	public PureLORLEBEXLabelWidget CostLocalized;	

	
	public PureLORLEBEXLabelWidget Time;
	
	public PureWidget TimerGroup;

	

	public PureWidget CooldownGroup;
	
	public PureLORLEBEXLabelWidget CooldownCounter;
	
	public PureLORLEBEXLabelWidget CooldownText;

	
	public PureWidget ExpLevelGroup;

	public PureLORLEBEXLabelWidget ExpLevelCounter;


	
	public PureSprite Icon;
	

	public PureButton ShopButton;

	public PureButton InfoButton;

	public PureButton InfoButtonLockedGroup;
	
	public PureButton InfoBackButton;

	public PureLORLEBEXLabelWidget InfoText;
	
	public PureSprite CostGreyBack;

	public PureSprite CostRedBack;
	
	public PureSprite GemsAmountBack;
	
	public PureWidget AvailableGroup;

	public PureLORLEBEXLabelWidget AvailableText;

	public PureLORLEBEXLabelWidget AvailableCounter;

	public PureLORLEBEXLabelWidget LockedText1;

	public PureLORLEBEXLabelWidget LockedText2;
	
	public PureSprite IconMinerals;

	public PureSprite IconUranium;

	public PureSprite IconGems;

	public PureSprite IconGoldOre;
	
	public PureWidget BuyGemsGroup;
	
	public SmoothTextCounter CounterGems;
	
	public PureWidget CounterGemsGroupNotSale;

	public PureWidget CounterGemsSaleOldGroup;
	
	public SmoothTextCounter CounterGemsSaleOld;
	
	public PureLORLEBEXLabelWidget CounterGemsSaleNew;
	
	public PureSprite RedLineSale;
	
	public PureSprite SaleSprite;
 
	/// <summary>
	/// Extra width added to the strike-through line beyond the old-price background.
	/// </summary>
	public int RedLineOversize = 0;
	
	public exSpriteFontStyle FBSaleNewPriceFontStyle;
	
	public exSpriteFontStyle HalloweenSaleNewPriceFontStyle;
		
	public Color FBSaleLineColor;	
	
	public Color HalloweenSaleLineColor;

	public PureLORLEBEXLabelWidget CounterBuyResources;
	
	public GameObject IconRoot;

	public float PingPongRotationSpeed = 5.0f; // Скорость колебания
	public float PingPongRotationAngle = 30.0f; // Амплитуда колебания
	
	
	private Quaternion m_localAngleRotation = Quaternion.identity; //поворот по локальным координатам, для монетных магазов
	
	public bool EnablePingPongRotation = false;
	
	/// <summary>
	/// Icon scale used when the renderer config is missing or its IconSize is not positive.
	/// </summary>
	private float _defaultIconSize = 40;
	
	/// <summary>
	/// Downward tilt, in degrees about X, for icons outside the Shield category.
	/// </summary>
	private float _iconXAngle = 45;

	/// <summary>
	/// Ping-pong speed factor used instead of PingPongRotationSpeed for Shield items.
	/// </summary>
	private float _rotationSpeedOverride = 0.5f;

	/// <summary>
	/// IconRoot sits at local Z of minus this value, which is -250. Locked items are mirrored to
	/// +250.
	/// </summary>
	private float _modelOffsetZ = 250;
	/// <summary>
	/// True when any lock condition in Refresh holds. UpdateIcon reads it, so Refresh sets it
	/// before calling UpdateIcon.
	/// </summary>
	public bool IsLocked;
	/// <summary>
	/// Built count has reached the limit for the current level.
	/// </summary>
	private bool _limitReached = false;
	/// <summary>
	/// Built count has reached the limit for the highest level.
	/// </summary>
	private bool _maxLimitReached = false;
	private bool _insufficientUserLevel = false;
	/// <summary>
	/// The data last passed to Refresh. Rotation is skipped while it is null.
	/// </summary>
	private ShopItemDetails _item;
	/// <summary>
	/// Original X of the "Available" label, cached once so the shift in Refresh never builds up
	/// across refreshes.
	/// </summary>
	private float _availableTextPosX;

	protected override void Start ()
	{
		base.Start();
 		// Steady spin rate for the icon when ping-pong rotation is off.
 		iconTurnSpeed = PureCamera.Renderer3DLayer.ObjectRotationSpeed;	
	}

	protected override void Awake()
	{
		_availableTextPosX = AvailableText.Transform.X;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		CooldownText.Text = GlobalConstants.ShopStrings.CooldownText;
		AvailableText.Text = GlobalConstants.ShopStrings.AvailableText;

		// An item whose icon object is gone is refreshed again so UpdateIcon can reload it.
		if ((_item != null) && (_item.ItemObject == null))
		{
			Refresh(_item);
		}
	}
	protected override void OnDisable()
	{
		base.OnDisable();
	}

	public override void Refresh(IScrollItemData data)
	{
		// Hides the previous item's icon only if it is still parented under this IconRoot, so an
		// object that now sits elsewhere is left as it is.
		if ((_item != null) && (_item.ItemObject != null))
		{
			if (IconRoot.transform == _item.ItemObject.transform.parent) 
			{
				_item.ItemObject.SetActive(false);
			}
		}
		
		_item = data as ShopItemDetails;

		// The badge shows whenever the last-seen limit differs from the current limit, whether it
		// went up or down.
		CounterNewGroup.Active = _item.LastSeenMaxBuildings != _item.MaxBuildingsCurrentLevel; // New buildings of this type are available

		if (_item.LastSeenMaxBuildings <= 0)
		{
			CounterNew.Text = GlobalConstants.ShopStrings.NewText;
		}
		else
		{
			// For example, a last-seen limit of 3 and a current limit of 5 show "+2". A last-seen
			// value of 0 or less shows the "new" text instead.
			CounterNew.Text = string.Format("+{0}", _item.MaxBuildingsCurrentLevel - _item.LastSeenMaxBuildings);
		}

		if (_item.CostUpdate != null)
		{
			// Optional callback that lets the data update its own cost before the cost is read
			// below.
			_item.CostUpdate(_item);
		}

		_limitReached = _item.BuildingsCount >= _item.MaxBuildingsCurrentLevel;
		_maxLimitReached = _item.BuildingsCount >= _item.MaxBuildingsMaxLevel;
		_insufficientUserLevel = _item.RequiredUserLevel > MonoSingleton<UserInfo>.get.level;

		var isItemLocked = !ClassSingleton<LibModel>.get.ItemEnabled(_item.ItemCode.ToString());

		// Locked if the model disables the item code, the command center level is too low, the
		// user level is too low, either limit is reached, or the item is flagged Disabled.
		IsLocked = isItemLocked || ((_item.RequiredLevel > _item.CurrentCommandCenterLevel) || _insufficientUserLevel || _limitReached || _maxLimitReached || _item.Disabled);


		TitleNormal.Text = _item.ItemName;
		TitleLocked.Text = _item.ItemName;
		TitleInfo.Text = _item.ItemName;

		{
			ExpLevelGroup.Active = _item.Experience > 0;
			ExpLevelCounter.Text =
				string.Format(GlobalConstants.FormBuildingUpgradeConstants.ExperienceCounterFormat.TrimStart(),
					PureTextHelper.ToDigitNumber(_item.Experience));
		}


		// Determine which state the groups are in
		NormalItemsGroup.Active = true;
		InfoItemsGroup.Active = false;
		LockedItemsGroup.Active = false;

		// The info button is hidden in the Decorations, Resources and Shield categories.
		var isInfoButtonVisible = (_item.OpenedShopCategory != ShopCategory.Decorations) && (_item.OpenedShopCategory != ShopCategory.Resources) && (_item.OpenedShopCategory != ShopCategory.Shield);
		
		InfoButton.Active = isInfoButtonVisible;
		InfoButtonLockedGroup.Active = isInfoButtonVisible;
		
		AvailableGroup.Active = true;
		TimerGroup.Active = true;
		PriceGroup.Active = true;
		CooldownGroup.Active = true;
		BuyGemsGroup.Active = false;
		CostLocalized.Active = false;
		CounterBuyResources.Active = false;
		
		// Any non-empty sale type turns on the sale layout for currency packs.
		var isSaleIAP = !string.IsNullOrEmpty(DeviceFeatures.SaleType); 

		if (_item.OpenedShopCategory == ShopCategory.Shield)
		{
			AvailableGroup.Active = false;
			TimerGroup.Active = false;
			CooldownGroup.Active = false;
		}
		else if (_item.OpenedShopCategory == ShopCategory.Resources)
		{
			AvailableGroup.Active = false;
			TimerGroup.Active = false;
			PriceGroup.Active = false;
			CooldownGroup.Active = false;
			if (_item.ItemCost.Type == ResourceType.currency)
			{
				BuyGemsGroup.Active = true;
				GemsAmountBack.Active = true;
				CounterGemsGroupNotSale.Active = !isSaleIAP;
				CounterGems.CounterValue = _item.ResourceAmount;
				CounterGemsSaleOldGroup.Active = isSaleIAP;

				if (isSaleIAP)
				{
					// The sale type string selects the sale badge image, the new-price font and
					// the line colour. Any value other than "fb" uses the second option.
					FormUtility.SetImageFromAtlas(SaleSprite.NormalState.Sprite, DeviceFeatures.SaleType == "fb" ? "fb_sale_sml": "icon_shop_sale_helloween");
					CounterGemsSaleNew.FontStyle = DeviceFeatures.SaleType == "fb"? FBSaleNewPriceFontStyle :  HalloweenSaleNewPriceFontStyle;
					CounterGemsSaleNew.Text = PureTextHelper.ToDigitNumber(_item.ResourceAmount);
					CounterGemsSaleOld.CounterValue = _item.ResourceAmountOld;
					RedLineSale.Color = DeviceFeatures.SaleType == "fb" ? FBSaleLineColor : HalloweenSaleLineColor;
					// The strike-through line covers the old-price background plus
					// RedLineOversize. UpdateTransform applies the new width.
					RedLineSale.Transform.Width = CounterGemsSaleOld.Back.Transform.Width + RedLineOversize;
					RedLineSale.Transform.UpdateTransform();
				}
			}
			else
			{
				BuyGemsGroup.Active = false;
				PriceGroup.Active = true;
				CounterBuyResources.Active = true;
				if (_item.ItemCost.Type == ResourceType.minerals)
				{
					// Minerals and uranium use pluralized localized strings. Spice uses the bare
					// number.
					CounterBuyResources.Text = L10N.GetPluralized(GlobalConstants.ShopStrings.MineralsCount, new string[] {PureTextHelper.ToDigitNumber(_item.ResourceAmount)});	
				}
				else if (_item.ItemCost.Type == ResourceType.uranium)
				{
					CounterBuyResources.Text = L10N.GetPluralized(GlobalConstants.ShopStrings.UraniumsCount, new string[] {PureTextHelper.ToDigitNumber(_item.ResourceAmount)});	
				}
				else if (_item.ItemCost.Type == ResourceType.spice)
				{
					CounterBuyResources.Text = string.Format("{0}", PureTextHelper.ToDigitNumber(_item.ResourceAmount));
				}
			}
			GemsAmountBack.Active = false;
			// Centres the gems group. For example, a background width of 100 with a sale badge of
			// width 40 gives X = -(100 - 20) / 2 = -40. Without a sale, X = -50.
			BuyGemsGroup.Transform.X = -(GemsAmountBack.Transform.Width - (isSaleIAP ? SaleSprite.Transform.Width / 2 : 0)) / 2;
			
			if (_item.ItemCost.Type == ResourceType.currency)
			{
				CostLocalized.Active = true;
			}
			else
			{
				CostLocalized.Active = false;
			}
			
			// Without a localized price, the cost is read as cents. For example, 499 shows
			// "$4.99".
			if (!_item.HasLocalizedCost)
			{
				CostLocalized.Text = string.Format("${0:N2}", _item.ItemCost.Value / 100.0f);
			}
			else
			{	
				CostLocalized.Text = _item.TextCost;
			}
		}
		else
		{		
			TimerGroup.Active = true;
			CooldownGroup.Active = false;
		}

		// When a text cost exists, the numeric counters show 0.
		Cost.CounterValue = !string.IsNullOrEmpty(_item.TextCost) ? 0 : _item.ItemCost.Value;
		CostUnavailable.CounterValue = !string.IsNullOrEmpty(_item.TextCost) ? 0 : _item.ItemCost.Value;

		var time = FormUtility.FormatSecondsWithoutZeros(_item.BuildTime, true, false);
		// An empty formatted build time shows the "none" text.
		Time.Text = (time == string.Empty)
			? GlobalConstants.ShopStrings.NoneText
			: time;

		// At most one cost icon is shown. A currency cost shows none of them.
		IconMinerals.Active = _item.ItemCost.Type == ResourceType.minerals;
		IconUranium.Active = _item.ItemCost.Type == ResourceType.uranium;
		IconGems.Active = _item.ItemCost.Type == ResourceType.spice;
		IconGoldOre.Active = _item.ItemCost.Type == ResourceType.gold_ore;

		InfoButton.Content.ContentString = _item.ItemCode.ToString();
		InfoBackButton.Content.ContentString = _item.ItemCode.ToString();
		
		// A flipped item shows only the info side. Otherwise the locked or the normal group is
		// shown, depending on IsLocked.
		if (_item.Flipped)
		{
			NormalItemsGroup.Active = false;
			LockedItemsGroup.Active = false;
			InfoItemsGroup.Active = true;

			SetInfoText();
		}
		else 
		{
			InfoItemsGroup.Active = false;

			NormalItemsGroup.Active = !IsLocked;
			LockedItemsGroup.Active = IsLocked;
		}
		
		// The locked texts are always filled, but they are only seen when LockedItemsGroup is
		// active. The checks run in priority order: disabled in the model first, then the Disabled
		// flag, then the highest-level limit, then the current limit, then the user level, and the
		// command center level last.
		if (isItemLocked)
		{
			LockedText1.Text = GlobalConstants.ShopStrings.NotAvailable;
			LockedText2.Text = GlobalConstants.ShopStrings.ItemIsLockedNow;
		}
		else if (_item.Disabled)
		{
			if (_insufficientUserLevel)
			{
				LockedText1.Text = GlobalConstants.ShopStrings.NotAvailable;
				LockedText2.Text = string.Format(GlobalConstants.ShopStrings.RiseUserLevelFormat, _item.RequiredUserLevel);
			}
			else if (_item.OpenedShopCategory == ShopCategory.Shield)
			{
				LockedText1.SetEmptyTimerStrings();
				
				// Clears the timer strings, then sets the item cooldown plus the value the model
				// holds for this shield code, wrapped in the label's markup.
				LockedText1.TextWithColor = string.Format ("#@{0}##", _item.Cooldown  + (  ClassSingleton<LibModel>.get.Get ("user", "shield", _item.ItemCode.ToString())));
				
				LockedText2.Text = GlobalConstants.ShopStrings.WaitForCooldown;	
			}
			else if (_item.OpenedShopCategory == ShopCategory.Resources)
			{
				// The item's config "Resource" entry decides the message. A missing config counts
				// as an empty resource.
				var itemData = LibProcessor.GetConfigItemByCode (_item.ItemCode); 
				var resource = ((itemData!=null) ? (string)itemData.GetValueOrDefault("Resource", string.Empty) : string.Empty);
				if (resource == ResourceType.gold_ore.ToString())
				{
					LockedText1.Text = string.Empty;
					// For gold ore, the text depends on whether any buildings with code 30600
					// exist.
					LockedText2.Text = ClassSingleton<LibModel>.get.GetBuildingsCount(30600.ToString()) > 0 ?
						GlobalConstants.ShopStrings.StoragesAreFilled :
						GlobalConstants.ShopStrings.OreStorageNeededText;
				}
				else
				{
					LockedText1.Text = string.Empty;
					LockedText2.Text = GlobalConstants.ShopStrings.StoragesAreFilled;
				}
			}
			else
			{
				LockedText1.Text = GlobalConstants.ShopStrings.LimitReached;
				LockedText2.Text = GlobalConstants.ShopStrings.CantGetMoreThanLimit;
			}
		}
		else if (_maxLimitReached)
		{
			if (_item.OpenedShopCategory == ShopCategory.Decorations)
			{
				LockedText1.Text = GlobalConstants.ShopStrings.LimitReached;	
				LockedText2.Text = string.Empty;
			}
			else
			{
				LockedText1.Text = GlobalConstants.ShopStrings.LimitReached;	
				LockedText2.Text = GlobalConstants.ShopStrings.LimitReachedFull;	
			}
		}
		else if (_limitReached && (_item.BuildingsCount > 0))
		{
			LockedText1.Text = GlobalConstants.ShopStrings.LimitReached;
			LockedText2.Text = string.Format(GlobalConstants.ShopStrings.BuildMoreCommandCenterLevelFormat, _item.CommandCenterToIncreaseLimit);
		}
		else if (_insufficientUserLevel)
		{
			LockedText1.Text = GlobalConstants.ShopStrings.NotAvailable;
			LockedText2.Text = string.Format(GlobalConstants.ShopStrings.RiseUserLevelFormat, _item.RequiredUserLevel);
		}
		else
		{
			LockedText1.Text = GlobalConstants.ShopStrings.NotAvailable;
			LockedText2.Text = string.Format(GlobalConstants.ShopStrings.UnlockCommandCenterLevelFormat, _item.RequiredLevel);
		}

		// For example, 2 built out of a limit of 5 shows "2/5".
		AvailableCounter.Text = string.Format("{0}/{1}", _item.BuildingsCount, _item.MaxBuildingsCurrentLevel);

		// Shift the "Available:" label by the width of the counter text so it does not overlap the resource bubbles
		AvailableText.Transform.X = _availableTextPosX - PureTextHelper.GetTextWidth(AvailableCounter) - 10;
		AvailableText.Transform.UpdateTransform();

	

		// All other resources
		if (_item.ItemCost.Type != ResourceType.currency)
		{
			// Chooses the grey (affordable) or red (unaffordable) cost group from the user's
			// balance.
			SetResourcesEnough(_item.ItemCost.Value, AvailableCostGroup, UnavailableCostGroup, _item.ItemCost.Type);

			// Centres the price group. For example, a red background of width 60 gives a width of
			// 80 and X = -40.
			var groupWidth = 20 + CostRedBack.Transform.Width;

			PriceGroup.Transform.X = -groupWidth / 2;
		}
		


		ShopButton.Content.ContentString = _item.ItemCode.ToString();
		
		// The icon is loaded only when shop icons are enabled, so in that case IconRoot keeps its
		// previous content.
		if (GlobalConstants.ShowShopIcons)
		{
			UpdateIcon(_item);
		}
	}

	public void SetInfoText()
	{
		InfoText.Text = _item.InfoText;
	}
	
	/// <summary>
	/// Loads the item's icon model, parents it under IconRoot, and sets its pose, scale and layer.
	/// The IconRoot is created under RootWidget if it is not assigned. It also stores ItemObject
	/// back into the data, which OnEnable and Refresh check.
	/// </summary>
	void UpdateIcon(ShopItemDetails in_item)
	{
		if (IconRoot == null)
		{
			IconRoot = new GameObject("IconRoot");
			IconRoot.transform.parent = RootWidget.transform;
		}
		IconRoot.transform.localPosition = new Vector3(0,0,-_modelOffsetZ);


		in_item.ItemObject = MonoSingleton<ShopItemIconCollection>.get.Load(in_item.ItemCode.ToString(), in_item.OpenedShopCategory, "1");
		    
		if (in_item.ItemObject != null)
		{
			
			var rendererConfig = in_item.ItemObject.GetComponent<PureRendererConfig>();
			
			in_item.ItemObject.transform.parent = IconRoot.transform;
			// Models whose config asks for it are turned 180 degrees about Y. Scale comes from the
			// config's positive IconSize, or else from _defaultIconSize.
			in_item.ItemObject.transform.localRotation = (rendererConfig != null && rendererConfig.NeedRotate180) ?
				Quaternion.Euler(0, 180, 0) : Quaternion.identity;
			in_item.ItemObject.transform.localPosition =  Vector3.zero ;
			in_item.ItemObject.transform.localScale = Vector3.one * (rendererConfig != null && rendererConfig.IconSize > 0.0f ? rendererConfig.IconSize : _defaultIconSize);
			in_item.ItemObject.SetActive(true);
			ObjectLayer.SetLayerMask(_item.ItemObject, gameObject.layer, true);
			// The icon is hidden while the info side is shown.
			IconRoot.SetActive(!_item.Flipped);
			// Shield icons face backwards with no tilt. All other icons are tilted by _iconXAngle
			// about X.
			if (in_item.OpenedShopCategory == ShopCategory.Shield)
			{
				m_localAngleRotation = Quaternion.Euler(0, 180, 0);	
			}	
			else
			{
				m_localAngleRotation = Quaternion.Euler(-_iconXAngle, 0, 0);
			}
			
			// Applies the rotation at once, without waiting for the next Update.
			UpdateItemRotation();
			
			//fixed position
			Vector3 pos = IconRoot.transform.localPosition;
			// Adds the config's vertical offset to IconRoot's position. Locked items also get the
			// opposite Z.
			IconRoot.transform.localPosition = new Vector3(pos.x, pos.y  + ((rendererConfig != null) ? rendererConfig.OffsetY : 0), pos.z);
		
		
			
			if (IsLocked)
			{
				IconRoot.transform.localPosition = new Vector3(pos.x, pos.y  + ((rendererConfig != null) ? rendererConfig.OffsetY : 0), -pos.z);
				
			}
		}
	}

	
	
	void Update()
	{
 		// Runs every frame. It does nothing until Refresh has set an item.
 		UpdateItemRotation();
	}

	/// <summary>
	/// Builds the yaw from real time since startup, wrapped at 360. With ping-pong on, the sine of
	/// the scaled value times the amplitude swings between plus and minus PingPongRotationAngle.
	/// For example, at 400 s the value is 40, times 5 gives 200, and the angle is sin(200) * 30.
	/// Otherwise the yaw is the value times iconTurnSpeed.
	/// </summary>
	private void UpdateItemRotation()
	{
		if (_item != null)
		{
			float eulerAngle = 0.0f;

			float degree = UnityEngine.Time.realtimeSinceStartup % 360.0f;
			if (EnablePingPongRotation)
			{
				if (_item.OpenedShopCategory == ShopCategory.Shield)
				{
					degree *= _rotationSpeedOverride;
				}
				else
				{
					degree *= PingPongRotationSpeed;
				}
				eulerAngle = Mathf.Sin(degree) * PingPongRotationAngle; 

			}
			else
			{
				eulerAngle = degree * iconTurnSpeed;
			}
			
			Quaternion worldAngleRotation = Quaternion.Euler(0.0f, eulerAngle, 0.0f);
			
			// The yaw is applied first, so the icon spins about the Y axis of the tilted frame.
			Quaternion localInvert = m_localAngleRotation * worldAngleRotation;
			IconRoot.transform.localRotation = localInvert;
		}
	}



	/// <summary>
	/// Shows grey when the user's balance of that resource covers the cost, and red otherwise. It
	/// returns the grey state. For a type that is not listed, grey keeps its current state and red
	/// is set to its opposite.
	/// </summary>
	bool SetResourcesEnough(int cost, PureWidget grey, PureWidget red, ResourceType resource)
	{
		switch (resource)
		{
		case ResourceType.minerals:
			grey.Active = MonoSingleton<UserInfo>.get.minerals >= cost;
			break;
		
		case ResourceType.uranium:
			grey.Active = MonoSingleton<UserInfo>.get.uranium >= cost;
			break;
				
		case ResourceType.spice:
			grey.Active = MonoSingleton<UserInfo>.get.spice >= cost;
			break;
				
		case ResourceType.gold_ore:
			grey.Active = MonoSingleton<UserInfo>.get.gold_ore >= cost;
			break;
		}

		red.Active = !grey.Active;

		return grey.Active;
	}
}
