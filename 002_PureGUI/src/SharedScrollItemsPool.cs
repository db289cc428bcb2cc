/*
 * Keeps one static queue of reusable scroll item instances per concrete UIScrollItem type, keyed
 * by runtime type. A pool is created lazily from a template item, either one passed in or the
 * prefab loaded from Resources at Forms/Items/<TypeName>. DequeueItem reuses a queued instance or
 * clones the template, and EnqueueItem detaches an instance and queues it again. Clear destroys
 * the queued GameObjects and drops every pool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SharedScrollItemsPool
{
	private static Dictionary<Type, ScrollItemsPool> _sharedPool = new Dictionary<Type, ScrollItemsPool>();

	public static ScrollItemsPool GetPool(UIScrollItem item)
	{
		var itemType = item.GetType();

		if (!_sharedPool.ContainsKey(itemType))
		{
			// The first item passed for a type becomes the template every later clone copies;
			// items passed later for the same type are not stored.
			_sharedPool.Add(itemType, new ScrollItemsPool(item));
		}

		return _sharedPool[itemType];
	}

	private const string PREWARM_WIDGETS_PATH = "Forms/Items";

	public static bool PrewarmWidget<T>(Int32 count)
		where T : UIScrollItem
	{
		Type type = typeof(T);

		var directory = string.Format("{0}/{1}", PREWARM_WIDGETS_PATH, type.Name);

		var widgetPrefab = Resources.Load(directory) as GameObject;
		if (widgetPrefab != null)
		{
			// If a pool for T already exists it keeps its old template but still receives count
			// new clones.
			var pool = GetPool(widgetPrefab.GetComponent(type) as T);
			if(pool != null)
				pool.AddToPool(count);
			return true;
		}
		return false;
	}

	public static ScrollItemsPool GetPool<T>(int countOfPrewarmWidgets = 1) where T : UIScrollItem
	{
		if (!_sharedPool.ContainsKey(typeof(T)))
		{
			// A missing prefab yields null instead of a pool.
			if(!PrewarmWidget<T>(countOfPrewarmWidgets))
				return null;
		}
		return _sharedPool[typeof(T)];
	}

	public static void Clear()
	{
		foreach (var item in _sharedPool)
		{
			if (item.Value == null)
				continue;

			foreach (var pool_item in item.Value)
			{
				if (pool_item == null || pool_item.gameObject == null)
					continue;

				UnityEngine.Object.Destroy(pool_item.gameObject);
			}
			item.Value.Clear();
		}

		_sharedPool.Clear();
	}

	public class ScrollItemsPool : Queue<UIScrollItem>
	{
		private UIScrollItem _item;

		public ScrollItemsPool(UIScrollItem item)
			: base()
		{
			_item = item;
		}

		public UIScrollItem DequeueItem()
		{
			if (Count > 0)
			{
				var item =  Dequeue();
				// Only reused instances are flagged; fresh clones from CreateItem keep their
				// default flag.
				item.fromPool = true;
				return item;
			}

			return CreateItem();
		}

		private UIScrollItem CreateItem()
		{
			return UnityEngine.Object.Instantiate(_item);
		}	

		public void AddToPool(int count)
		{
			for (int i = 0; i < count; i++)
			{
				EnqueueItem(CreateItem());
			}
		}

		public void EnqueueItem(UIScrollItem item)
		{
			item.rectTransform.SetParent(null, false);
			Enqueue(item);
		}
	}
}
