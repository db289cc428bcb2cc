using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// A list of IScrollItemData shown through clones of the Item template. Only the elements that
	/// fit in the list's size (plus one) are made; they are laid out along the list, refilled as it
	/// scrolls, and a click on one of them selects its data.
	/// </summary>
	[AddComponentMenu("PureGUI/Scroll/ScrollList")]
	public class PureScrollList : PureWidget
	{
		/// <summary>
		/// Seconds a ScrollTo that is not instant takes to arrive.
		/// </summary>
		private const float ScrollTime = 0.3f;

		public PureScrollItem Item;
		public bool Horizontal = true;
		public bool Locked;
		public PureScrollLimitBackMoveEnum LimitBackMoveType = PureScrollLimitBackMoveEnum.TO_BEGIN;

		public PureCallback ScrollInitializedCallback;
		public PureCallback OnOffsetChanged;
		public PureCallback OnScrollActived;
		public PureCallback OnItemsUpdated;
		public PureCallback OnSelectedItemChanged;

		private List<IScrollItemData> _itemsData;
		private readonly List<PureScrollItem> _elements = new List<PureScrollItem>();
		private float _offset;
		private int _indexOffset;
		private bool _initialized;
		private Coroutine _scrollRoutine;

		public List<IScrollItemData> ItemsData
		{
			get { return _itemsData; }
			set { _itemsData = value; }
		}

		public IScrollItemData SelectedItem { get; private set; }

		/// <summary>
		/// Size of one element along the list, taken from the Item template.
		/// </summary>
		public float ElementDefaultSize
		{
			get { return Item == null ? 0f : (Horizontal ? Item.Transform.Width : Item.Transform.Height); }
		}

		/// <summary>
		/// How many whole elements the list's size shows, to the nearest one.
		/// </summary>
		public int VisibleItems
		{
			get { return ElementDefaultSize <= 0f ? 0 : (int)(ScrollSize / ElementDefaultSize + 0.5f); }
		}

		/// <summary>
		/// How far the offset lies past the first or last position (negative before the first).
		/// </summary>
		public float OverScroll
		{
			get
			{
				if (_offset < 0f) return _offset;
				float max = MaxOffset;
				return _offset > max ? _offset - max : 0f;
			}
		}

		private float ScrollSize
		{
			get { return Horizontal ? Transform.Width : Transform.Height; }
		}

		private int DataCount
		{
			get { return _itemsData == null ? 0 : _itemsData.Count; }
		}

		private float MaxOffset
		{
			get { return Mathf.Max(0f, DataCount * ElementDefaultSize - ScrollSize); }
		}

		public void Refresh(List<IScrollItemData> data)
		{
			_itemsData = data;
			// The selection is kept while its data is still in the list.
			if (SelectedItem != null && (data == null || !data.Contains(SelectedItem)))
			{
				SelectedItem = null;
			}
			SetOffset(Mathf.Clamp(_offset, 0f, MaxOffset));
			UpdateItemElements(true);
			if (!_initialized)
			{
				_initialized = true;
				if (ScrollInitializedCallback != null) ScrollInitializedCallback(this);
			}
			if (OnItemsUpdated != null) OnItemsUpdated(this);
		}

		/// <summary>
		/// Drops the elements made so far, so the next update makes them again for the current size.
		/// </summary>
		public void ResetScroll()
		{
			StopScroll();
			foreach (PureScrollItem element in _elements)
			{
				if (element != null) Destroy(element.gameObject);
			}
			_elements.Clear();
			SetOffset(0f);
		}

		public void ResetScrollPosAndBaseItem()
		{
			StopScroll();
			_indexOffset = 0;
			SetOffset(0f);
			UpdateItemElements(false);
		}

		/// <summary>
		/// Shifts the data shown in every element by count entries.
		/// </summary>
		public void ForceIndexOffsetForVisibleElements(int count)
		{
			_indexOffset = count;
		}

		public void DoStep(int steps)
		{
			ScrollTo(Mathf.RoundToInt(_offset / Mathf.Max(ElementDefaultSize, 1f)) + steps, false);
		}

		/// <summary>
		/// Brings the element of data index to the start of the list (as far as the list reaches).
		/// </summary>
		public void ScrollTo(int index, bool instantly = false, Action scrolledCallback = null)
		{
			if (Locked)
			{
				return;
			}
			StopScroll();
			if (OnScrollActived != null) OnScrollActived(this);
			float target = Mathf.Clamp(index * ElementDefaultSize, 0f, MaxOffset);
			if (instantly || !gameObject.activeInHierarchy)
			{
				SetOffset(target);
				UpdateItemElements(false);
				if (scrolledCallback != null) scrolledCallback();
				return;
			}
			_scrollRoutine = StartCoroutine(ScrollRoutine(target, scrolledCallback));
		}

		private IEnumerator ScrollRoutine(float target, Action scrolledCallback)
		{
			float start = _offset;
			float time = 0f;
			while (time < ScrollTime)
			{
				time += Time.deltaTime;
				SetOffset(Mathf.Lerp(start, target, time / ScrollTime));
				UpdateItemElements(false);
				yield return null;
			}
			_scrollRoutine = null;
			if (scrolledCallback != null) scrolledCallback();
		}

		private void StopScroll()
		{
			if (_scrollRoutine != null)
			{
				StopCoroutine(_scrollRoutine);
				_scrollRoutine = null;
			}
		}

		private void SetOffset(float offset)
		{
			if (_offset != offset)
			{
				_offset = offset;
				if (OnOffsetChanged != null) OnOffsetChanged(this);
			}
		}

		/// <summary>
		/// Lays the elements out for the current offset; with force every element is refilled from
		/// its data, otherwise only those whose data changed.
		/// </summary>
		public void UpdateItemElements(bool force)
		{
			float size = ElementDefaultSize;
			if (Item == null || size <= 0f)
			{
				return;
			}
			if (Item.gameObject.activeSelf)
			{
				Item.gameObject.SetActive(false);
			}
			int count = Mathf.Min(VisibleItems + 1, DataCount);
			while (_elements.Count < count)
			{
				PureScrollItem element = (PureScrollItem)Instantiate(Item);
				element.Transform.Parent = Transform;
				element.RootWidget = this;
				element.ScrollListOwner = this;
				_elements.Add(element);
			}
			int first = (int)(_offset / size);
			// A list shorter than its size rests at its start, or in its middle for TO_CENTER.
			float contentSize = DataCount * size;
			float start = -ScrollSize * 0.5f + size * 0.5f;
			if (LimitBackMoveType == PureScrollLimitBackMoveEnum.TO_CENTER && contentSize < ScrollSize)
			{
				start += (ScrollSize - contentSize) * 0.5f;
			}
			for (int i = 0; i < _elements.Count; i++)
			{
				PureScrollItem element = _elements[i];
				int index = first + i + _indexOffset;
				bool shown = i < count && index >= 0 && index < DataCount;
				element.gameObject.SetActive(shown);
				if (!shown)
				{
					continue;
				}
				IScrollItemData data = _itemsData[index];
				element.PositionOnScroll = (first + i) * size;
				float position = start + element.PositionOnScroll - _offset;
				element.Transform.X = Horizontal ? position : 0f;
				element.Transform.Y = Horizontal ? 0f : position;
				element.Transform.UpdateTransform();
				if (force || element.ScrollItemData != data || element.Index != index)
				{
					element.Index = index;
					element.ScrollItemData = data;
					element.Refresh(data);
				}
			}
		}

		public PureScrollItem GetUsedElementItem(IScrollItemData data)
		{
			foreach (PureScrollItem element in _elements)
			{
				if (element.gameObject.activeSelf && element.ScrollItemData == data)
				{
					return element;
				}
			}
			return null;
		}

		public List<PureScrollItem> GetUsedElementItems()
		{
			return _elements.FindAll(element => element.gameObject.activeSelf);
		}

		/// <summary>
		/// A click inside one of the elements selects that element's data.
		/// </summary>
		void OnChildClicked_PureMessageInternal(PureWidget sender)
		{
			PureTransform current = sender == null ? null : sender.Transform;
			while (current != null && !(current.Widget is PureScrollItem && _elements.Contains((PureScrollItem)current.Widget)))
			{
				current = current.Parent;
			}
			if (current == null)
			{
				return;
			}
			IScrollItemData data = ((PureScrollItem)current.Widget).ScrollItemData;
			if (SelectedItem != data)
			{
				SelectedItem = data;
				if (OnSelectedItemChanged != null) OnSelectedItemChanged(this);
			}
		}

		void OnMouseWheel_PureMessageInternal(float offset)
		{
			DoStep(offset > 0f ? -1 : 1);
		}
	}
}
