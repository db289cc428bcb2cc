/*
 * Keeps a queue of inactive widgets cloned from one prefab, and fills it with five on Awake.
 * Enqueue detaches and hides a widget before it stores it. Dequeue clones a new widget when the
 * queue is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectedObjectPool : MonoSingleton<SelectedObjectPool>
{
	private const string UI_PREFAB_PATH = "UIPrefabs/UISelectedObjectWidget";
	private const int POOL_CAPACITY = 5;

	private GameObject _prefab;
	private Queue<UISelectedObjectWidget> _pool = new Queue<UISelectedObjectWidget>();

	private void Awake()
	{
		_prefab = ResourcesManager.FindPrefabForPath(UI_PREFAB_PATH);
		for (var i = 0; i < POOL_CAPACITY; i++)
		{
			AddWidget();
		}
	}
	
	private void AddWidget()
	{
		var item = Instantiate(_prefab);
		if (item != null)
		{
			var widget = item.GetComponent<UISelectedObjectWidget>();
			Enqueue(widget);
		}
	}

	public void Enqueue(UISelectedObjectWidget item)
	{
		if (item == null)
		{
			return;
		}
		item.rectTransform.SetParent(null, false);
		item.gameObject.SetActive(false);
		_pool.Enqueue(item);
	}

	public UISelectedObjectWidget Dequeue()
	{
		if (_pool.Count == 0)
		{
			AddWidget();
		}
		// The widget comes back inactive and with no parent, so the caller has to parent and
		// activate it.
		return _pool.Dequeue();
	}
}
