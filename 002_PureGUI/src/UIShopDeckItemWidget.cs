/*
 * Builds one shop page in a scroll list from a ShopDeckItem. Each RefreshBase shows or hides the
 * section layouts, returns the previous page's sub-widgets to a per-type pool, then fills each
 * section by reusing pooled widgets or instantiating prefabs. Init must run before GetWidget so
 * that _prefabs maps each widget type to its prefab. The minerals, uranium and gold ore sections
 * share the UISupplyItemWidget type and therefore one pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIShopDeckItemWidget : UIScrollItem
{
	public UISpecialOffersItemWidget specialOfferPrefab;

	public UISubscriptionItemWidget subscribtionPrefab;

	public UIRedminItemWidget redminPrefab;

	public UISupplyItemWidget supplyPrefab;

	public FxText specialOfferText;

	public FxText subscriptionText;

	public FxText redminText;

	public FxText mineralsText;

	public FxText uraniumText;

	public FxText goldOreText;

	public RectTransform specialOfferLayout;

	public RectTransform subscriptionLayout;

	public RectTransform redminLayout;

	public RectTransform mineralsLayout;

	public RectTransform uraniumLayout;

	public RectTransform goldOreLayout;

	/// <summary>
	/// Hidden, reusable sub-widgets, keyed by their concrete type.
	/// </summary>
	private Dictionary<Type, Queue<UIScrollItem>> _pool = new Dictionary<Type, Queue<UIScrollItem>>();

	private bool _inited = false;

	/// <summary>
	/// Filled once by Init. GetWidget looks up the prefab here by the requested type.
	/// </summary>
	private Dictionary<Type, UIScrollItem> _prefabs = new Dictionary<Type, UIScrollItem>();

	/// <summary>
	/// Widgets currently shown; PutWidgetsToPool moves all of them into _pool.
	/// </summary>
	private List<UIScrollItem> _visibleWidgets = new List<UIScrollItem>();

	/// <summary>
	/// Sets the section headers from localized strings each time the widget is enabled.
	/// </summary>
	protected override void OnEnable()
	{
		specialOfferText.text = GlobalConstants.ShopStrings.SpecialOffersLayout;
		redminText.text = GlobalConstants.ShopStrings.RedminLayout;
		mineralsText.text = GlobalConstants.ShopStrings.MineralsLayout;
		uraniumText.text = GlobalConstants.ShopStrings.UraniumLayout;
		goldOreText.text = GlobalConstants.ShopStrings.GoldOreLayout;
	}

	private void Init()
	{
		if (!_inited)
		{
			_inited = true;
			_prefabs[typeof(UISpecialOffersItemWidget)] = specialOfferPrefab;
			_prefabs[typeof(UISubscriptionItemWidget)] = subscribtionPrefab;
			_prefabs[typeof(UIRedminItemWidget)] = redminPrefab;
			_prefabs[typeof(UISupplyItemWidget)] = supplyPrefab;
		}
	}

	/// <summary>
	/// The cast expects a ShopDeckItem; any other data yields null and the first list access
	/// throws. Pooling the old widgets before adding new entries lets the same instances be reused.
	/// </summary>
	public override void RefreshBase(IScrollItemData data)
	{
		Init();
		PutWidgetsToPool();
		ShopDeckItem shopDeckItem = data as ShopDeckItem;
		specialOfferLayout.gameObject.SetActive(shopDeckItem.specialOffers.Count > 0);
		subscriptionLayout.gameObject.SetActive(false);
		redminLayout.gameObject.SetActive(shopDeckItem.redmins.Count > 0);
		mineralsLayout.gameObject.SetActive(shopDeckItem.minerals.Count > 0);
		uraniumLayout.gameObject.SetActive(shopDeckItem.uranium.Count > 0);
		goldOreLayout.gameObject.SetActive(shopDeckItem.gold_ore.Count > 0);
		foreach (ShopItemDetails specialOffer in shopDeckItem.specialOffers)
		{
			AddSpecialOffers(specialOffer);
		}
		foreach (ShopItemDetails subscription in shopDeckItem.subscriptions)
		{
			AddSubscription(subscription);
		}
		foreach (ShopItemDetails redmin in shopDeckItem.redmins)
		{
			AddRedmin(redmin);
		}
		foreach (ShopItemDetails minerals in shopDeckItem.minerals)
		{
			AddMinerals(minerals);
		}
		foreach (ShopItemDetails uranium in shopDeckItem.uranium)
		{
			AddUranium(uranium);
		}
		foreach (ShopItemDetails goldOre in shopDeckItem.gold_ore)
		{
			AddGoldOre(goldOre);
		}
	}

	/// <summary>
	/// Dequeues a pooled instance of T when one exists, otherwise instantiates the prefab
	/// registered for T. Either way the widget is activated and tracked as visible. A type with no
	/// prefab entry throws KeyNotFoundException.
	/// </summary>
	private T GetWidget<T>() where T : UIScrollItem
	{
		Type type = typeof(T);
		if (!_pool.ContainsKey(type))
		{
			_pool[type] = new Queue<UIScrollItem>();
		}
		T widget;
		if (_pool[type].Count > 0)
		{
			widget = (_pool[type].Dequeue() as T);
		}
		else
		{
			// Instantiated with no parent. The Add methods then reparent it with
			// worldPositionStays false so it takes the layout's local space.
			widget = (UnityEngine.Object.Instantiate(_prefabs[typeof(T)]) as T);
		}
		widget.gameObject.SetActive(true);
		_visibleWidgets.Add(widget);
		return widget;
	}

	/// <summary>
	/// Destroys both the visible and the pooled sub-widgets. The pool queues themselves stay in the
	/// dictionary.
	/// </summary>
	private void DestroySubWidgets()
	{
		foreach (UIScrollItem visibleWidget in _visibleWidgets)
		{
			UnityEngine.Object.Destroy(visibleWidget.gameObject);
		}
		_visibleWidgets.Clear();
		foreach (KeyValuePair<Type, Queue<UIScrollItem>> pair in _pool)
		{
			foreach (UIScrollItem pooledWidget in pair.Value)
			{
				UnityEngine.Object.Destroy(pooledWidget.gameObject);
			}
		}
	}

	/// <summary>
	/// Relies on GetWidget having created a queue for each widget's type, so _pool[type] exists for
	/// every visible widget. Each widget is deactivated but stays under its old layout until it is
	/// reused.
	/// </summary>
	private void PutWidgetsToPool()
	{
		foreach (UIScrollItem visibleWidget in _visibleWidgets)
		{
			Type type = visibleWidget.GetType();
			_pool[type].Enqueue(visibleWidget);
			visibleWidget.gameObject.SetActive(false);
		}
		_visibleWidgets.Clear();
	}

	/// <summary>
	/// Each Add method refreshes the widget with its entry, then moves it under that section's
	/// layout.
	/// </summary>
	private void AddSpecialOffers(ShopItemDetails data)
	{
		UISpecialOffersItemWidget widget = GetWidget<UISpecialOffersItemWidget>();
		widget.RefreshBase(data);
		widget.transform.SetParent(specialOfferLayout, false);
	}

	private void AddSubscription(ShopItemDetails data)
	{
		UISubscriptionItemWidget widget = GetWidget<UISubscriptionItemWidget>();
		widget.RefreshBase(data);
		widget.transform.SetParent(redminLayout, false);
	}

	private void AddRedmin(ShopItemDetails data)
	{
		UIRedminItemWidget widget = GetWidget<UIRedminItemWidget>();
		widget.RefreshBase(data);
		widget.transform.SetParent(redminLayout, false);
	}

	private void AddMinerals(ShopItemDetails data)
	{
		UISupplyItemWidget widget = GetWidget<UISupplyItemWidget>();
		widget.RefreshBase(data);
		widget.transform.SetParent(mineralsLayout, false);
	}

	private void AddUranium(ShopItemDetails data)
	{
		UISupplyItemWidget widget = GetWidget<UISupplyItemWidget>();
		widget.RefreshBase(data);
		widget.transform.SetParent(uraniumLayout, false);
	}

	private void AddGoldOre(ShopItemDetails data)
	{
		UISupplyItemWidget widget = GetWidget<UISupplyItemWidget>();
		widget.RefreshBase(data);
		widget.transform.SetParent(goldOreLayout, false);
	}
}
