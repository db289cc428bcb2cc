/*
 * Keeps a scroll list that holds widgets only for a window of items around the viewport, plus up
 * to elementOutOfScrollCount hidden widgets past each edge, and recycles widgets from one end to
 * the other as the content moves. Refresh runs Populate as a job; Populate loads the data into
 * ScrollData, whose lower and upper cursors track the data indices of the first and last widget,
 * and Fill builds widgets outward from the lower cursor. While scrolling, OnValueChanged
 * recomputes visibility and tops up the hidden widgets on each side through AddItem, which shifts
 * the content by each moved widget's size so visible items stay put. Wheel steps, StepUp/StepDown
 * and ScrollTo set a target position that Update lerps toward, and JumpTo rebuilds around an index
 * in a single frame. The _populated flag makes Update, jumps and scroll-to routines wait until a
 * population has finished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UIManagedScrollRect))]
public class UIScrollList : UIBehaviour, IPointerClickHandler
{
	/// <summary>
	/// Minimum real-time seconds between two ScrollLimit events; RaiseScrollLimitEvent drops any
	/// that come sooner.
	/// </summary>
	public const float ScrollLimitInterval = 1f;
	/// <summary>
	/// Seconds without a move after which LateUpdate raises ScrollMoveFinished.
	/// </summary>
	public const float ScrollMoveFinishedDeltaTime = 0.5f;

	/// <summary>
	/// Target number of hidden widgets beyond each edge; AddItem starts recycling from one end only
	/// once that end holds more than this many.
	/// </summary>
	public int elementOutOfScrollCount = 1;
	/// <summary>
	/// When false, Fill yields a frame after each widget whose fromPool flag is set.
	/// </summary>
	public bool oneFramePupulating = true;
	/// <summary>
	/// When false, scrolling does no recycling, Fill gives every item a widget, and Clear destroys
	/// widgets instead of pooling them.
	/// </summary>
	public bool usePool;
	public Camera clippingCamera;
	public UIManagedScrollRect scrollRect;
	public UILayout ui_layout;
	ScrollData _data;
	/// <summary>
	/// Fetched once in Init from SharedScrollItemsPool for scrollItemWidget.
	/// </summary>
	SharedScrollItemsPool.ScrollItemsPool _pool;
	public UIScrollItem scrollItemWidget;
	public bool skipOneFrameInRefresh;
	public RectTransform visibilityRect;
	public GameObject spinner;
	/// <summary>
	/// Cleared on every Populate, on OnDisable and on each screen dimension change.
	/// </summary>
	public Dictionary<long, Vector2> CashedItemsSizesByData = new Dictionary<long, Vector2>();
	public bool CashItemsSizeByData;
	/// <summary>
	/// Hidden widgets at the start of the layout children, in order; _upper holds those at the end,
	/// counted from the last child backwards. FindInvisibleChildren rebuilds both.
	/// </summary>
	List<UIScrollItem> _lower = new List<UIScrollItem>();
	List<UIScrollItem> _upper = new List<UIScrollItem>();
	public bool centerContent;
	#region events
	public Action<UIScrollList> ScrollPopulated;
	public Action<UIScrollList> ScrollInitialized;
	public Action<UIScrollList> ScrollToCompleted;
	public Action<UIScrollList> ScrollMoved;
	public Action<UIScrollList> MouseWheelHappend;
	/// <summary>
	/// Set when the pool hands out a widget whose fromPool is false; reset at the start of every
	/// Fill.
	/// </summary>
	bool _hasAttachedWidget;

	void OnScrollPopulated()
	{
		if (ScrollPopulated != null)
			ScrollPopulated(this);
	}

	void OnScrollInitialized()
	{
		if (ScrollInitialized != null)
			ScrollInitialized(this);
	}

	void OnScrollToCompleted()
	{
		// Clears the overshoot memory of ReScrollToTargetSoStopped, so the next ScrollTo starts
		// with no previous direction.
		ResetPreviousOffset();
		if (ScrollToCompleted != null)
			ScrollToCompleted(this);
	}

	void OnScrollMoved()
	{
		if (ScrollMoved != null)
			ScrollMoved(this);
		// Stamps the move time; ControlIsMoving raises ScrollMoveFinished once no move has come
		// for ScrollMoveFinishedDeltaTime.
		SetScrollIsMoving();
	}

	void OnMouseWheel()
	{
		if (MouseWheelHappend != null)
			MouseWheelHappend(this);
	}
	#endregion

	public List<IScrollItemData> ItemsData
	{
		// Returns the internal ScrollData list itself, so changes a caller makes shift the items
		// that the cursors index.
		get { return _data; }
	}

	public bool Dragging
	{
		get
		{
			if (scrollRect == null) return false;
			return scrollRect.dragging;
		}
	}

	/// <summary>
	/// The item data list plus two cursors, which are the data indices of the first and last widget
	/// in the layout. The Next/Previous properties are getters with side effects: each read moves
	/// its cursor one step and returns whether it moved.
	/// </summary>
	[Serializable]
	class ScrollData : List<IScrollItemData>
	{
		LinearBounds bounds;

		public ScrollData()
		{
		}

		/// <summary>
		/// Replaces the contents and keeps the lower cursor on the same item if that item is still
		/// present, found by IndexOf. Otherwise it keeps the numeric index, or resets it to 0 when
		/// that index is past the end. Example: old [A,B,C] with lower on B, new [X,B] gives lower
		/// 1; new [B] gives lower 0; null gives an empty list with lower 0.
		/// </summary>
		public void Validate(List<IScrollItemData> data)
		{
			IScrollItemData currentLowerData = null;
			// Reads the old item before Clear, and only when the cursor was in range.
			if (bounds.lower > -1 && bounds.lower <= Count - 1) {
				currentLowerData = this [bounds.lower];
			}

			this.Clear();
			if (data != null)
				base.AddRange(data);

			if ((currentLowerData != null) && (data != null)) {
				var i = data.IndexOf(currentLowerData);
				if (i != -1)
					bounds.lower = i;
			}

			// Also covers an empty list, where Count - 1 is -1.
			if (bounds.lower > Count - 1) bounds.lower = 0;

			// Collapses the range to one item so that Fill rebuilds outward from it.
			bounds.upper = bounds.lower;
		}


		#region upper
		public IScrollItemData CurrentUpper
		{
			get
			{
				if (Count == 0) return null;
				return this [bounds.upper];
			}
		}

		/// <summary>
		/// Reading this twice advances twice; at the last index it returns false and leaves the
		/// cursor where it is.
		/// </summary>
		public bool NextUpper
		{
			get
			{
				if (Count == 0) return false;
				if (bounds.upper == Count - 1) return false;

				bounds.upper++;
				return true;
			}
		}

		public bool PreviousUpper
		{
			get
			{
				if (Count == 0) return false;
				if (bounds.upper == 0) return false;

				bounds.upper--;
				return true;
			}
		}
		#endregion

		#region lower
		public IScrollItemData CurrentLower
		{
			get
			{
				if (Count == 0) return null;
				return this [bounds.lower];
			}
		}

		public bool NextLower
		{
			get
			{
				if (Count == 0) return false;
				if (bounds.lower == Count - 1) return false;

				bounds.lower++;
				return true;
			}
		}

		public int CurrentLowerIndex
		{
			get { return bounds.lower; }
		}

		public int CurrentUpperIndex
		{
			get { return bounds.upper; }
		}

		public bool PreviousLower
		{
			get
			{
				if (Count == 0) return false;
				if (bounds.lower == 0) return false;

				bounds.lower--;
				return true;
			}
		}
		#endregion

		#region jump
		/// <summary>
		/// An out-of-range index is ignored and both cursors stay unchanged.
		/// </summary>
		public void SetToIndex(int index)
		{
			if (index < 0 || index > Count - 1) {
				return;
			}
			bounds.lower = index;
			bounds.upper = index;
		}
		#endregion
	}

	#region bounds
	struct LinearBounds
	{
		public int lower;
		public int upper;
	}
	#endregion

	#region Widgets
	/// <summary>
	/// Adds one widget for itemData, at the lower end when lower is true and otherwise at the upper
	/// end. When the opposite end holds more hidden widgets than allowed, it moves one of them
	/// across and adjusts that end's cursor; otherwise it takes a free or pooled widget. It then
	/// refreshes the hidden lists, which callers' loops read.
	/// </summary>
	UIScrollItem AddItem(IScrollItemData itemData, bool lower = false)
	{
		UIScrollItem widget = null;
		float itemSize = 0;
		if (lower) {
			// Recycles only when there are more than elementOutOfScrollCount hidden widgets past
			// the last visible one.
			if (_upper.Count > elementOutOfScrollCount) {
				// The last widget leaves the upper end, so the upper cursor steps back one.
				if (_data.PreviousUpper) {
					// _upper[0] is the last layout child, because FindInvisibleChildren fills
					// _upper from the end.
					widget = _upper [0];
					ControlItemIndex(widget, itemData);
					widget.RefreshBase(itemData);
					// Measured after RefreshBase because the new data can change the size; spacing
					// is included.
					itemSize = UILayout.GetChildSizeAlongAxisWithMargins(widget.rectTransform, _axis) + ui_layout.spacing;

					// Removed first so the rect is not listed twice after Insert.
					ui_layout.rectChildren.Remove(widget.rectTransform);
					ui_layout.Insert(widget.rectTransform);
					// Compensates for the item placed before the visible ones. Example: a vertical
					// item of 40 with spacing 10 gives -50, so _targetPosition.y rises by 50 and
					// +50 on y is passed to the scroll rect.
					ChangeContent(-itemSize);

				}
			}
			else {
				widget = GetFreeWidget();
				ControlItemIndex(widget, itemData);
				widget.RefreshBase(itemData);
				itemSize = UILayout.GetChildSizeAlongAxisWithMargins(widget.rectTransform, _axis) + ui_layout.spacing;
				if (ui_layout.fitSize) {
					ui_layout.FitSize(widget.rectTransform);
				}
				ui_layout.Insert(widget.rectTransform);
				ChangeContent(-itemSize);
			}
		}
		else {
			// Mirror case: recycles the first layout child when too many widgets are hidden before
			// the visible ones.
			if (_lower.Count > elementOutOfScrollCount) {
				if (_data.NextLower) {
					widget = _lower [0];
					// Measured before RefreshBase, since the content must shift by the size of the
					// widget that leaves the lower end, not by its new size.
					itemSize = UILayout.GetChildSizeAlongAxisWithMargins(widget.rectTransform, _axis) + ui_layout.spacing;
					ControlItemIndex(widget, itemData);
					widget.RefreshBase(itemData);

					ui_layout.rectChildren.Remove(widget.rectTransform);
					ui_layout.Add(widget.rectTransform);
					ChangeContent(itemSize);
				}
			}
			else {
				// Appending at the end calls no ChangeContent, because earlier children keep their
				// positions.
				widget = GetFreeWidget();
				ControlItemIndex(widget, itemData);
				widget.RefreshBase(itemData);
				if (ui_layout.fitSize) {
					ui_layout.FitSize(widget.rectTransform);
				}
				ui_layout.Add(widget.rectTransform);
			}
		}

		widget.Visible = !ChildRectInvisible(widget.rectTransform);

		FindInvisibleChildren(ui_layout.rectChildren, _lower, _upper);

		return widget;
	}

	/// <summary>
	/// IndexOf is a linear search; for duplicate data it yields the first match.
	/// </summary>
	private void ControlItemIndex(UIScrollItem item, IScrollItemData data)
	{
		item.index = _data.IndexOf(data);
		item.first = item.index == 0;
		item.last = item.index == _data.Count - 1;
	}

	/// <summary>
	/// Hides the widget and hands it to the pool without removing it from the layout's children;
	/// bulk callers follow with ui_layout.Clear.
	/// </summary>
	void RemoveItem(UIScrollItem item, bool lower = false)
	{
		item.Visible = false;
		_pool.EnqueueItem(item);
	}

	/// <summary>
	/// Same shift as ChangeContent but without rearranging children. On x the sign flips through
	/// multiplier -1.
	/// </summary>
	void UpdateContentPosition(float delta)
	{
		var deltaVector = Vector2.zero;
		int multiplier = _axis == 0 ? -1 : 1;
		deltaVector[_axis] = delta * multiplier;
		_targetPosition -= deltaVector;
		scrollRect.UpdateContentAchoredPosition(-deltaVector);
	}
	#endregion

	#region mouse/touches
	/// <summary>
	/// A click cancels a pending ScrollTo and any smooth step.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		if (Locked) {
			return;
		}
		_targetIndex = -1;
		_scrolling = false;
	}

	/// <summary>
	/// True while a ScrollTo target is pending.
	/// </summary>
	public bool WidgetClickNotAvailable()
	{
		return !(_targetIndex == -1);
	}

	void ControlWidgetsVisibility()
	{
		foreach (var widget in GetAllScrollWidgets()) {
			widget.Visible = !ChildRectInvisible(widget.rectTransform);
		}
	}

	void OnVelocityChanged()
	{
		// Velocity is forwarded only when the item prefab asks for it.
		if (!scrollItemWidget.controlVelocity) {
			return;
		}

		foreach (var visibleWidget in GetVisibleWidgets()) {
			visibleWidget.VelocityChanged(scrollRect.velocity[_axis]);
		}
	}

	#region events from scroll
	/// <summary>
	/// Handles scroll-rect value changes in this order: move event, velocity, visibility, then
	/// recycling and limit checks.
	/// </summary>
	public void OnValueChanged(Vector2 pos)
	{
		if (_formClosing) return;

		// Content shorter than the viewport counts as moved even at position zero.
		if (pos != Vector2.zero || ContentSizeLessThenScrollSize) {
			OnScrollMoved();
		}

		OnVelocityChanged();

		ControlWidgetsVisibility();

		// No recycling while Populate or JumpTo owns the cursors, or when pooling is off.
		if (!_populated || !usePool)
			return;

		CompleteScrollToMaxInvisibleChildren();

		RaiseScrollLimitEvent(pos);
	}

	/// <summary>
	/// Positions above 1.2 or below -0.2 along the scroll axis raise ScrollLimit; for example pos.y
	/// 1.25 raises ScrollLimit(true).
	/// </summary>
	public float ScrollLimitTopThreshold = 1.2f;
	public float ScrollLimitBottomThreshold = -0.2f;
	float _lastScrollLimitEventAt;
	public Action<bool> ScrollLimit;

	void RaiseScrollLimitEvent(Vector2 pos)
	{
		if (Time.realtimeSinceStartup - _lastScrollLimitEventAt < ScrollLimitInterval)
			return;

		bool hitTop = false;
		bool raiseEvent = false;
		// Every layout type other than horizontal reads y.
		float data = (ui_layout.type != UILayout.LayoutType.horizontal) ? pos.y : pos.x;
		hitTop = data > ScrollLimitTopThreshold;
		raiseEvent = hitTop || data < ScrollLimitBottomThreshold;
		if (raiseEvent && ScrollLimit != null) {
			_lastScrollLimitEventAt = Time.realtimeSinceStartup;
			ScrollLimit(hitTop);
		}
	}

	/// <summary>
	/// Tops up the hidden widgets on each side from the data cursors. Each loop bound is
	/// re-evaluated per pass, and AddItem updates _lower and _upper as it goes.
	/// </summary>
	void CompleteScrollToMaxInvisibleChildren()
	{
		FindInvisibleChildren(ui_layout.rectChildren, _lower, _upper);

		for (int i = 0; i < elementOutOfScrollCount - _lower.Count; i++) {
			if (_data != null && _data.PreviousLower) {
				AddItem(_data.CurrentLower, true);
			}
			else {
				break;
			}
		}

		for (int i = 0; i < elementOutOfScrollCount - _upper.Count; i++) {
			if (_data != null && _data.NextUpper) {
				AddItem(_data.CurrentUpper);
			}
			else {
				break;
			}
		}
	}

	/// <summary>
	/// Collects the run of hidden children at the start and at the end. Example: hidden, hidden,
	/// visible, visible, hidden gives lower = first two and upper = last one.
	/// </summary>
	void FindInvisibleChildren(List<RectTransform> rectChildren, List<UIScrollItem> lower, List<UIScrollItem> upper)
	{
		lower.Clear();
		upper.Clear();

		int index;
		for (index = 0; index < rectChildren.Count; index++) {
			var rect = rectChildren [index];
			if (ChildRectInvisible(rect)) {
				lower.Add(rect.GetComponent<UIScrollItem>());
			}
			else {
				break;
			}
		}

		var hasVisibleChild = false;
		for (int i = rectChildren.Count - 1; i >= 0; i--) {
			var rect = rectChildren [i];
			if (ChildRectInvisible(rect)) {
				upper.Add(rect.GetComponent<UIScrollItem>());
			}
			else {
				hasVisibleChild = true;
				break;
			}
		}

		// When nothing is visible, all hidden children count only as lower, so none is counted
		// twice.
		if (!hasVisibleChild) upper.Clear();
	}
	#endregion

	public void StopScroll()
	{
		JobHelper.kill_job(ScrollToJob);
		JobHelper.kill_job(jumpToJob);
		scrollRect.StopMovement();
	}
	#endregion
	#region removing
	/// <summary>
	/// Jobs are stopped before widgets go back to the pool, so no coroutine touches them
	/// afterwards.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		JobHelper.kill_job(populateJob);
		JobHelper.kill_job(ScrollToJob);
		JobHelper.kill_job(jumpToJob);
		scrollRect.ScrollEvent -= OnScroll;
		PutWidgetsToPool();
		DestroyItems();
		UnsubscribeFromOnScreenDimensionChange();
	}

	/// <summary>
	/// Validate(null) empties the data and resets the cursors to 0 before widgets are pooled or
	/// destroyed.
	/// </summary>
	public void Clear()
	{
		if (_data == null) return;

		_data.Validate(null);
		foreach (var item in GetAllScrollWidgets()) {
			if (usePool) {
				RemoveItem(item);
			}
			else {
				item.transform.SetParent(null);
				Destroy(item.gameObject);
			}
		}
		ui_layout.Clear();
		content.anchoredPosition = Vector2.zero;
	}

	/// <summary>
	/// Only a private pool's objects are destroyed; a shared pool keeps its objects.
	/// </summary>
	void DestroyItems()
	{
		if (!scrollItemWidget.useSharedPool && _pool != null) {
			foreach (var item in _pool) {
				if (item != null) {
					Destroy(item.gameObject);
				}
			}
			_pool.Clear();
		}
	}

	/// <summary>
	/// Only with a shared pool are widgets handed back on disable or destroy, so that other lists
	/// can reuse them.
	/// </summary>
	void PutWidgetsToPool()
	{
		if (_pool == null) return;
		if (!scrollItemWidget.useSharedPool) return;

		foreach (var item in GetAllScrollWidgets()) {
			RemoveItem(item);
		}

		ui_layout.Clear();
	}
	#endregion
	public bool PutWidgetsToPoolOnDestroyOnly;

	/// <summary>
	/// Killing populateJob mid-run leaves _populated false, so Update stays idle until the next
	/// Refresh.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		JobHelper.kill_job(populateJob);
		JobHelper.kill_job(ScrollToJob);
		scrollRect.StopMovement();
		if (!PutWidgetsToPoolOnDestroyOnly)
			PutWidgetsToPool();
		ClearCashedItemsSizesByData();
	}
	#region information
	/// <summary>
	/// Scratch fields; the visibility tests below also share the corners buffer.
	/// </summary>
	Vector2 p1;
	Vector2 p3;

	/// <summary>
	/// Uses world corners: [0] is the minimum and [2] the maximum. True when either edge of the
	/// child along the axis lies inside the viewport. Example: viewport y 0..100, child 90..130 is
	/// visible.
	/// </summary>
	public bool ChildRectVisible(RectTransform childRect)
	{
		_scrollRectTransform.GetWorldCorners(corners);
		p1 = corners [0];
		p3 = corners [2];

		childRect.GetWorldCorners(corners);
		Vector2 cr1 = corners [0];
		Vector2 cr3 = corners [2];

		return (p1[_axis] <= cr1[_axis] && p3[_axis] >= cr1[_axis]) ||
		(p1[_axis] <= cr3[_axis] && p3[_axis] >= cr3[_axis]);
	}

	/// <summary>
	/// True when the child lies wholly at or beyond one viewport edge; touching counts as hidden.
	/// This is not the exact negation of ChildRectVisible: a child of -10..110 in a 0..100 viewport
	/// is neither.
	/// </summary>
	public bool ChildRectInvisible(RectTransform childRect)
	{
		_scrollRectTransform.GetWorldCorners(corners);
		p1 = corners [0];
		p3 = corners [2];

		childRect.GetWorldCorners(corners);
		Vector2 cr1 = corners [0];
		Vector2 cr3 = corners [2];

		var first = p1 [_axis] >= cr1[_axis] && p1 [_axis] >= cr3[_axis];
		var second = p3 [_axis] <= cr1[_axis] && p3 [_axis] <= cr3[_axis];

		return (first || second);
	}

	/// <summary>
	/// Tests against visibilityRect rather than the scroll rect, and both edges must be inside.
	/// </summary>
	public bool ChildRectFullVisible(RectTransform childRect)
	{
		visibilityRect.GetWorldCorners(corners);
		p1 = corners [0];
		p3 = corners [2];

		childRect.GetWorldCorners(corners);
		Vector2 cr1 = corners [0];
		Vector2 cr3 = corners [2];

		return (p1[_axis] <= cr1[_axis] && p3[_axis] >= cr1[_axis]) &&
		(p1[_axis] <= cr3[_axis] && p3[_axis] >= cr3[_axis]);
	}

	public RectOffset LayoutPadding
	{
		get
		{
			return ui_layout.padding;
		}
		set
		{
			ui_layout.padding = value;
			ui_layout.ArrangeChildren();
		}
	}

	/// <summary>
	/// Viewport length along the scroll axis; caches the rect transform on first use.
	/// </summary>
	public float scrollSize
	{
		get
		{
			CacheRectTransform();
			return _scrollRectTransform.rect.size [_axis];
		}
	}

	void CacheRectTransform()
	{
		if (_scrollRectTransform == null)
			_scrollRectTransform = scrollRect.GetComponent<RectTransform>();
	}

	#endregion
	#region refresh/populate
	private int _axis;
	RectTransform content;
	RectTransform _scrollRectTransform;
	bool _scrollInited;

	/// <summary>
	/// Runs once per component. When horizontal is set, the axis is x even if vertical is also set.
	/// _padding records the padding as it was at Init, for ResetPadding and centering.
	/// </summary>
	void Init()
	{
		if (_scrollInited) return;

		_scrollInited = true;

		if (_pool == null) {
			_pool = SharedScrollItemsPool.GetPool(scrollItemWidget);
		}

		SubscribeToOnScreenDimensionChange();

		_axis = scrollRect.horizontal ? 0 : 1;

		content = ui_layout.GetComponent<RectTransform>();
		CacheRectTransform();
		scrollRect.ScrollEvent += OnScroll;

		_padding = new RectOffset(ui_layout.padding.left, ui_layout.padding.right, ui_layout.padding.top, ui_layout.padding.bottom);
	}

	/// <summary>
	/// The wheel's y delta picks the speed, clamped to 10..20, and a one-item step against its
	/// sign. Example: delta.y 3 gives speed 10 and Step(-1). Unity's Mathf.Sign(0) is 1, so a zero
	/// delta also steps -1.
	/// </summary>
	private void OnScroll(Vector2 delta)
	{
		if (Locked)
			return;
		OnMouseWheel();
		scrollWheelSpeed = Mathf.Clamp(delta [1], scrollWheelMinSpeed, scrollWheelMaxSpeed);
		Step(-(int)Mathf.Sign(delta [1]));
	}


	/// <summary>
	/// A new Refresh kills any population still running.
	/// </summary>
	public void Refresh(List<IScrollItemData> data)
	{
		Init();
		JobHelper.kill_job(populateJob);
		populateJob = new Job(Populate(data), true);
	}

	RectOffset _padding;

	/// <summary>
	/// Only left and top are restored, because those are the values CheckForCenterContent changes.
	/// </summary>
	public void ResetPadding()
	{
		ui_layout.padding.left = _padding.left;
		ui_layout.padding.top = _padding.top;

		ui_layout.ArrangeChildren();
	}

	public bool Initialized
	{
		get { return _initialized; }
	}

	Job populateJob;
	bool _populated;
	bool _initialized;
	GameObject go;

	/// <summary>
	/// Waits while the object is inactive, stops if it is destroyed, then loads the data and pumps
	/// Fill so that its yields become frames. Empty data clears the list. ScrollPopulated fires
	/// after every run and ScrollInitialized only after the first.
	/// </summary>
	System.Collections.IEnumerator Populate(List<IScrollItemData> data)
	{
		go = gameObject;
		if (spinner != null)
			spinner.SetActive(true);
		_populated = false;

		while (go != null && !go.activeInHierarchy)
			yield return null;

		if (go == null)
			yield break;

		ResetPadding();
		// A static flag shared by every list; it stays set until this run reaches its end.
		UIScrollItem.CashSizeOnlyAfterForceUpdateCanvases = true;
		ClearCashedItemsSizesByData();
		if (_data == null) {
			_data = new ScrollData();
			if (skipOneFrameInRefresh)
				yield return null;
		}


		_data.Validate(data);


		if (_data.Count > 0) {
			var en = Fill();
			while (en.MoveNext()) {
				yield return en.Current;
			}
			#region Center Content
			CheckForCenterContent();
			#endregion
		}
		else {
			Clear();
		}

		UIScrollItem.CashSizeOnlyAfterForceUpdateCanvases = false;
		_populated = true;
		OnScrollPopulated();
		if (!_initialized) {
			_initialized = true;
			OnScrollInitialized();
		}
		if (spinner != null)
			spinner.SetActive(false);
	}

	#region CenterContentHelpers
	/// <summary>
	/// Centers short content by padding. Example: viewport 500 with content 300 gives a padding of
	/// 100; otherwise the recorded original padding is put back. The cast truncates.
	/// </summary>
	void CheckForCenterContent()
	{
		if (centerContent) {
			var shiftValue = 0;
			var currentSize = scrollSize;
			if (ui_layout.contentSizeWithoutPadding < currentSize) {
				shiftValue = (int)((currentSize - ui_layout.contentSizeWithoutPadding) * 0.5f);
			}
			else {
				if (_axis == 0) {
					shiftValue = _padding.left;
				}
				else {
					shiftValue = _padding.top;
				}
			}
			if (_axis == 0) {
				ui_layout.padding.left = shiftValue;
			}
			else {
				ui_layout.padding.top = shiftValue;
			}
			ui_layout.ArrangeChildren();
		}
	}
	#endregion

	int GetFirstVisibleWidgetIndex(List<UIScrollItem> list)
	{
		var first = GetFirstVisibleWidget(list);
		if (first == null) return -1;
		return list.IndexOf(first);
	}

	/// <summary>
	/// Prefers the first widget fully inside visibilityRect, and falls back to the first partly
	/// visible one.
	/// </summary>
	UIScrollItem GetFirstVisibleWidget(List<UIScrollItem> list)
	{
		var first = list.Find(w => ChildRectFullVisible(w.rectTransform));

		if (first == null) {
			first = list.Find(w => ChildRectVisible(w.rectTransform));
		}

		return first;
	}

	/// <summary>
	/// Widgets detached from the layout at the start of Fill. They are reused before the pool, and
	/// ReleaseWidgets returns any left over.
	/// </summary>
	Queue<UIScrollItem> _freeWidgets = new Queue<UIScrollItem>();

	/// <summary>
	/// Pool widgets get a top-left pivot and anchors and are parented to the content.
	/// </summary>
	UIScrollItem GetFreeWidget()
	{
		UIScrollItem widget;

		if (_freeWidgets.Count > 0) {
			widget = _freeWidgets.Dequeue();
			widget.fromPool = false;
		}
		else {
			widget = _pool.DequeueItem();
			widget.rectTransform.pivot = new Vector2(0, 1);
			widget.rectTransform.anchorMin = new Vector2(0, 1);
			widget.rectTransform.anchorMax = new Vector2(0, 1);
			widget.rectTransform.SetParent(content, false);
			if (!widget.fromPool) {
				_hasAttachedWidget = true;
			}
		}

		return widget;
	}

	void MarkWidgetsAsFree()
	{
		var widgets = GetAllScrollWidgets();
		foreach (var item in widgets) {
			if (_freeWidgets.Contains(item))
				continue;

			_freeWidgets.Enqueue(item);
		}

		ui_layout.Clear();
	}


	int _targetIndex = -1;

	/// <summary>
	/// Rebuilds the widgets around the lower cursor. It first adds up to elementOutOfScrollCount
	/// items before it, then items after it, then balances the sides, releases unused widgets and
	/// clamps the content position.
	/// </summary>
	System.Collections.IEnumerator Fill(bool jump = false)
	{
		_hasAttachedWidget = false;
		MarkWidgetsAsFree();
		// A jump first moves the content to visibilityRect's position.
		if (jump)
			AdjustContentPosition();
		_lower.Clear();
		_upper.Clear();

		var widget = AddItem(_data.CurrentLower);

		while (_lower.Count < elementOutOfScrollCount) {

			if (_data.PreviousLower) {

				widget = AddItem(_data.CurrentLower, true);

				if (widget.fromPool && !oneFramePupulating)
					yield return null;
			}
			else {
				break;
			}
		}

		var lowerMissing = Mathf.Max(elementOutOfScrollCount - _lower.Count, 0);
		// Continues while the end holds too few hidden widgets, while free widgets remain, or for
		// every item when pooling is off. Example: with a limit of 1 at data start, lowerMissing
		// is 1, so filling goes on until 3 widgets are hidden after the visible ones.
		while (_upper.Count < elementOutOfScrollCount + lowerMissing + 1
		       || _freeWidgets.Count > 0
		       || !usePool) {
			if (_data.NextUpper) {
				widget = AddItem(_data.CurrentUpper);

				if (widget.fromPool && !oneFramePupulating)
					yield return null;
			}
			else {
				break;
			}
		}

		ControlWidgetsOverLimits();
		ReleaseWidgets();
		CheckContentPosition();
	}

	void AdjustContentPosition()
	{
		content.anchoredPosition = visibilityRect.anchoredPosition;
	}

	void ReleaseWidgets()
	{
		while (_freeWidgets.Count > 0) {
			RemoveItem(_freeWidgets.Dequeue());
		}
	}

	/// <summary>
	/// Near the data end, covers the upper side's shortfall by adding items before. Example: limit
	/// 2, _upper 0, _lower 3 gives overflown 1, so one item is added.
	/// </summary>
	void ControlWidgetsOverLimits()
	{
		var upperMissing = elementOutOfScrollCount - _upper.Count;
		if (upperMissing > 0) {
			var lowerOverflown = Mathf.Max(0, _lower.Count - elementOutOfScrollCount);
			var rest = upperMissing - lowerOverflown;
			for (int i = 0; i < rest; i++) {
				if (_data.PreviousLower) {
					AddItem(_data.CurrentLower, true);
				}
				else {
					break;
				}
			}
		}
	}
	#endregion
	#region contentcheck
	/// <summary>
	/// Shifts _targetPosition by the same amount so a smooth scroll keeps its goal relative to the
	/// items, then rearranges the children.
	/// </summary>
	void ChangeContent(float delta)
	{
		var deltaVector = Vector2.zero;
		int multiplier = _axis == 0 ? -1 : 1;
		deltaVector[_axis] = delta * multiplier;
		_targetPosition -= deltaVector;
		scrollRect.UpdateContentAchoredPosition(-deltaVector);
		ui_layout.ArrangeChildren();
	}

	/// <summary>
	/// When the content is shorter than the viewport, adds earlier items until it fills or the data
	/// begins, then aligns. Otherwise it snaps back any overscroll.
	/// </summary>
	void CheckContentPosition()
	{
		if (ContentSizeLessThenScrollSize) {
			while (ContentSizeLessThenScrollSize) {
				if (!_data.PreviousLower) break;
				AddItem(_data.CurrentLower, true);
			}

			if (ui_layout.contentSize <= scrollSize) {
				AlignByTop();
			}
			else {
				AlignByBottom();
			}
		}
		else {
			if (TopReached())
				AlignByTop();
			if (BottomReached())
				AlignByBottom();
		}
	}

	void AlignByTop()
	{
		content.anchoredPosition = Vector2.zero;
	}

	/// <summary>
	/// Example: vertical content 800 in a 500 viewport gives y 300; horizontal gives x -300.
	/// </summary>
	void AlignByBottom()
	{
		var pos = content.anchoredPosition;
		var size = scrollSize;
		pos[_axis] = (_axis == 0) ? size - ui_layout.contentSize : ui_layout.contentSize - size;
		content.anchoredPosition = pos;
	}

	/// <summary>
	/// Also true when there is no data at all.
	/// </summary>
	public bool ContentSizeLessThenScrollSize
	{
		get { return ui_layout.contentSize < scrollSize || _data == null || _data.Count == 0; }
	}
	#endregion
	#region jump
	Job jumpToJob;

	public void JumpTo(int index)
	{
		JobHelper.kill_job(jumpToJob);
		jumpToJob = new Job(JumpToRoutine(index));
	}

	/// <summary>
	/// Sets _populated to false so Update and the recycling in OnValueChanged pause, then refills
	/// synchronously. An index past the end completes without moving; a negative index leaves the
	/// cursors as they are.
	/// </summary>
	System.Collections.IEnumerator JumpToRoutine(int index)
	{
		while (!_populated) {
			yield return null;
		}

		_populated = false;
		scrollRect.StopMovement();
		if (_data == null || index > _data.Count - 1) {
			_populated = true;
			OnScrollToCompleted();
			yield break;
		}

		_data.SetToIndex(index);
		var en = Fill(true);
		// Drains Fill in one frame, ignoring its yields.
		while (en.MoveNext())
			;

		ControlWidgetsVisibility();
		_populated = true;
		OnScrollToCompleted();
	}
	#endregion
	#region scrolling
	bool _formClosing;

	public List<UIScrollItem> GetVisibleWidgets()
	{
		return ui_layout.rectChildren
            .Where(e => ChildRectVisible(e))
            .Select(r => r.gameObject.GetComponent<UIScrollItem>())
            .ToList();
	}

	public List<UIScrollItem> GetAllScrollWidgets()
	{
		return ui_layout.rectChildren
            .Select(r => r.gameObject.GetComponent<UIScrollItem>())
            .ToList();
	}

	/// <summary>
	/// Uses each widget's stored Visible flag, not geometry.
	/// </summary>
	List<UIScrollItem> GetLowerInvisibleItems()
	{
		var widgets = GetAllScrollWidgets();
		var items = new List<UIScrollItem>();
		for (var i = 0; i < widgets.Count; i++) {
			var w = widgets [i];
			if (!w.Visible)
				items.Add(w);
			else
				break;
		}
		return items;
	}

	List<UIScrollItem> GetUpperInvisibleItems()
	{
		var widgets = GetAllScrollWidgets();
		var items = new List<UIScrollItem>();
		for (var i = widgets.Count - 1; i >= 0; --i) {
			var w = widgets [i];
			if (!w.Visible)
				items.Add(w);
			else
				break;
		}
		return items;
	}

	/// <summary>
	/// Sets _formClosing, after which OnValueChanged ignores every change; this class never resets
	/// it.
	/// </summary>
	public void RemoveInvisibleWidgets()
	{
		foreach (var w in GetLowerInvisibleItems()) {
			RemoveItem(w, true);
		}

		foreach (var w in GetUpperInvisibleItems()) {
			RemoveItem(w);
		}
		_formClosing = true;
	}

	public UIScrollItem GetWidgetAccordingData(IScrollItemData item)
	{
		if (_data == null) return null;
		var index = _data.IndexOf(item);
		return GetAllScrollWidgets().Find(e => _data.IndexOf(e.ScrollItemData) == index);
	}

	List<int> GetVisibleItemsIndices()
	{
		return GetVisibleItems().Select(e => _data.IndexOf(e)).ToList();
	}

	List<IScrollItemData> GetVisibleItems()
	{
		return GetVisibleWidgets().Select(w => w.ScrollItemData).ToList();
	}

	Job ScrollToJob;

	public void ScrollTo(int index, bool smooth = true)
	{
		if (Dragging) return;
		if (index == -1) return;

		JobHelper.kill_job(ScrollToJob);
		ScrollToJob = new Job(ScrollToRoutine(index, smooth));
	}

	/// <summary>
	/// A non-smooth request becomes a JumpTo. A smooth one only records _targetIndex, and
	/// ScrollToUpdate then steps toward it each frame.
	/// </summary>
	System.Collections.IEnumerator ScrollToRoutine(int index, bool smooth)
	{
		while (!_populated) {
			yield return null;
		}

		scrollRect.StopMovement();

		var currentIndex = GetDataIndex(GetFirstVisibleWidget(GetVisibleWidgets()));
		if (ContentSizeLessThenScrollSize || currentIndex == index) {
			OnScrollToCompleted();
			yield break;
		}

		if (!smooth) {
			JumpTo(index);
			yield break;
		}

		_targetIndex = index;
	}

	public void StepDown()
	{
		if (Locked)
			return;
		Step(1);
	}

	public void StepUp()
	{
		if (Locked)
			return;
		Step(-1);
	}

	/// <summary>
	/// Moves by the size plus spacing of the first visible widget when stepping back, or of the
	/// last one when stepping forward. The target is set from the current position, not the
	/// previous target. Example: vertical step 1 with size 60 and spacing 8 targets y + 68.
	/// </summary>
	void Step(int step)
	{
		if (ContentSizeLessThenScrollSize || Dragging) return;

		var widgets = GetVisibleWidgets();
		if (widgets.Count == 0) return;
		var index = step == -1 ? 0 : widgets.Count - 1;

		var forOneElementMovement = Vector2.zero;
		forOneElementMovement[_axis] = UILayout.GetChildSizeAlongAxis(widgets [index].rectTransform, _axis) + ui_layout.spacing;

		// A positive step moves vertical content up in anchoredPosition (toward the later items), so the sign flips for x.
		step = _axis == 0 ? step * -1 : step;
		_targetPosition = content.anchoredPosition + Mathf.Sign(step) * forOneElementMovement;
		_scrolling = true;
	}

	int GetIndexOfCentralWidget()
	{
		var widgets = GetVisibleWidgets();
		if (widgets.Count == 0) return -1;
		return _data.IndexOf(GetCentralWidget().ScrollItemData);
	}

	/// <summary>
	/// Vertical children use top-left anchors, so their y is negative; the widget with the smallest
	/// |y + center| is the one nearest the middle.
	/// </summary>
	UIScrollItem GetCentralWidget()
	{
		var widgets = GetVisibleWidgets();
		UIScrollItem widget;

		if (scrollRect.vertical) {
			var center = _scrollRectTransform.rect.height / 2;
			widget = widgets.MinBy(e => Mathf.Abs(e.rectTransform.anchoredPosition.y + center));
		}
		else {
			var center = _scrollRectTransform.rect.width / 2;
			widget = widgets.MinBy(e => Mathf.Abs(e.rectTransform.anchoredPosition.x - center));
		}

		return widget;
	}
	#endregion
	#region lock

	public bool Locked
	{
		get { return scrollRect.Locked; }
	}

	public void Lock()
	{
		scrollRect.Lock();
	}

	public void Unlock()
	{
		scrollRect.Unlock();
	}

	#endregion
	#region smooth
	bool _scrolling;
	Vector2 _targetPosition;

	/// <summary>
	/// ScrollToUpdate runs first, so a target set by its Step is lerped in the same frame.
	/// </summary>
	void Update()
	{
		if (!_populated) return;

		ScrollToUpdate();
		ScrollingUpdate();
	}

	void LateUpdate()
	{
		ControlIsMoving();
	}

	bool _scrollIsMoving;

	/// <summary>
	/// Raises the scroll move finished event.
	/// </summary>
	public Action<UIScrollList> ScrollMoveFinished;

	void ControlIsMoving()
	{
		if (_scrollIsMoving && Time.realtimeSinceStartup - _lastScrollMoveTime > ScrollMoveFinishedDeltaTime) {
			ResetScrollIsMoving();
			if (ScrollMoveFinished != null) {
				ScrollMoveFinished(this);
			}
		}
	}

	float _lastScrollMoveTime;

	void ResetScrollIsMoving()
	{
		_scrollIsMoving = false;
	}

	void SetScrollIsMoving()
	{
		_lastScrollMoveTime = Time.realtimeSinceStartup;
		_scrollIsMoving = true;
	}

	public float scrollWheelMinSpeed = 10f;
	public float scrollWheelMaxSpeed = 20f;
	float scrollWheelSpeed = 10f;
	public float scrollToSpeed = 10f;
	Vector3[] corners = new Vector3[4];

	/// <summary>
	/// Each frame covers time × speed of the remaining distance, capped at 0.8. Example: 0.016 s at
	/// speed 10 covers 16%. ScrollToCompleted fires at a bound or on arrival, for wheel steps too.
	/// </summary>
	void ScrollingUpdate()
	{
		if (!_scrolling)
			return;

		var speed = (_targetIndex != -1) ? scrollToSpeed : scrollWheelSpeed;

		content.anchoredPosition = Vector2.Lerp(
            content.anchoredPosition,
            _targetPosition,
            Mathf.Clamp(Time.unscaledDeltaTime * speed, 0, 0.8f));

		if (CheckBounds() || TargetReached()) {
			_scrolling = false;
			_targetIndex = -1;
			OnScrollToCompleted();
		}
	}

	/// <summary>
	/// Within 1 unit of the target. During a ScrollTo the first visible item must also be the
	/// target, or ScrollToUpdate keeps stepping.
	/// </summary>
	bool TargetReached()
	{
		var reached = (content.anchoredPosition - _targetPosition).magnitude < 1f;
		if (reached) {
			var targetIndexReached = GetDataIndex(GetFirstVisibleWidget(GetVisibleWidgets()));
			return _targetIndex == -1 || targetIndexReached == _targetIndex;
		}

		return false;
	}

	bool BottomReached()
	{
		return (_axis == 0)
			? ui_layout.contentSize + content.anchoredPosition[_axis] < scrollSize
			: ui_layout.contentSize - content.anchoredPosition[_axis] < scrollSize;
	}

	bool TopReached()
	{
		return (_axis == 0)
			? content.anchoredPosition[_axis] > 0
			: content.anchoredPosition[_axis] < 0;
	}

	/// <summary>
	/// Overscroll counts only when the edge widget holds the first or last data item, and then the
	/// content snaps to that edge. Otherwise recycling will bring in more items.
	/// </summary>
	bool CheckBounds()
	{
		var top = TopReached();
		var bottom = BottomReached();

		if (top || bottom) {
			var widgets = GetAllScrollWidgets();
			if (widgets.Count == 0) return false;

			UIScrollItem widget;

			if (top) {
				widget = widgets [0];
				if (GetDataIndex(widget) > 0) {
					top = false;
				}
				else {
					AlignByTop();
				}
			}

			if (bottom) {
				widget = widgets [widgets.Count - 1];
				if (GetDataIndex(widget) < _data.Count - 1) {
					bottom = false;
				}
				else {
					AlignByBottom();
				}
			}
		}

		return top || bottom;
	}

	/// <summary>
	/// Steps one item toward the target each frame until the overshoot check stops it.
	/// </summary>
	void ScrollToUpdate()
	{
		if (_targetIndex == -1)
			return;


		var currentIndex = GetDataIndex(GetFirstVisibleWidget(GetVisibleWidgets()));
		var offset = _targetIndex - currentIndex;
		if (ReScrollToTargetSoStopped(offset)) return;
		if (offset != 0) {
			Step(Mathf.Clamp(offset, -1, 1));
		}
	}

	void StopScrollTo()
	{
		_scrolling = false;
		_targetIndex = -1;

		StopScroll();
		OnScrollToCompleted();
	}

	int _previousOffset = int.MinValue;

	/// <summary>
	/// Stops when the offset's sign changes and the target widget is visible. Example: offsets 1
	/// then 0 differ in sign, so the scroll stops once item _targetIndex is on screen.
	/// </summary>
	bool ReScrollToTargetSoStopped(int offset)
	{
		if (_previousOffset != int.MinValue && Math.Sign(_previousOffset) != Math.Sign(offset)) {
			var widget = GetVisibleWidgets().Find(el => ItemsData.IndexOf(el.ScrollItemData) == _targetIndex);
			if (widget != null) {
				StopScrollTo();
				return true;
			}
		}

		_previousOffset = offset;
		return false;
	}

	void ResetPreviousOffset()
	{
		_previousOffset = int.MinValue;
	}
	#endregion

	public int GetDataIndex(UIScrollItem item)
	{
		if (item == null) return -1;
		return _data.IndexOf(item.ScrollItemData);
	}

	public void ClearCashedItemsSizesByData()
	{
		CashedItemsSizesByData.Clear();
	}

	bool _subscribedToOnScreenDimensionChange;

	/// <summary>
	/// Guarded so repeated Init calls attach the handler only once.
	/// </summary>
	void SubscribeToOnScreenDimensionChange()
	{
		if (_subscribedToOnScreenDimensionChange) return;
		MonoSingleton<UICamera>.get.OnScreenDimensionChangeCallback += OnScreenDimensionChangeHandler;
		_subscribedToOnScreenDimensionChange = true;
	}

	/// <summary>
	/// The detach is skipped when isInstantinated is false.
	/// </summary>
	void UnsubscribeFromOnScreenDimensionChange()
	{
		if (MonoSingleton<UICamera>.isInstantinated) {
			MonoSingleton<UICamera>.get.OnScreenDimensionChangeCallback -= OnScreenDimensionChangeHandler;
		}
		_subscribedToOnScreenDimensionChange = false;
	}

	void OnScreenDimensionChangeHandler()
	{
		ClearCashedItemsSizesByData();
	}
}
