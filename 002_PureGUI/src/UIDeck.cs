/*
 * Shows a single item inside a ScrollRect. The first Refresh call creates the item from the prefab
 * under this object and makes it the scroll content, and each call passes the data to that item.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class UIDeck : MonoBehaviour
{
	private ScrollRect _scrollRect;
	private RectTransform _rectTransform;
	public UIScrollItem prefab;
	private UIScrollItem _widget;

	// Methods
	private void Awake()
	{
		_scrollRect = base.gameObject.GetComponent<ScrollRect>();
		_rectTransform = base.gameObject.GetComponent<RectTransform>();
	}

	public void Refresh(List<IScrollItemData> data)
	{
	}

	public void Refresh(IScrollItemData data)
	{
		if (_widget == null)
		{
			// Created once; later calls reuse the same instance.
			_widget = (UIScrollItem)UnityEngine.Object.Instantiate(this.prefab);
			// Passing false keeps the prefab's local layout values instead of preserving its world
			// position.
			_widget.transform.SetParent(this._rectTransform, false);
			_scrollRect.content = _widget.rectTransform;
		}
		_widget.RefreshBase(data);
	}
}
