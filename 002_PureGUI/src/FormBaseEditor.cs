/*
 * Drives the base editor toolbar and its horizontal strip of editable objects. Button messages are
 * passed to owner callbacks, and the enable-state properties grey a button out only when the value
 * changes. RefreshScroll(List) loads EditObjectData into ObjectsScroll, re-runs SetupScroll when
 * the layout may differ, then brings the selected item into view. SetupScroll decides whether
 * every item fits across the screen. If all items fit, the strip is "locked": centred with no
 * scrolling and no side frames. Otherwise it is clipped to the screen width minus edge offsets,
 * with decor frames and, on canvas, scroll buttons. A screen size change re-runs the layout
 * through a camera callback subscribed in OnEnable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

public class FormBaseEditor : PureForm {

	public const float FormSelectedObjectYInEditorMode = -92;

	public Callback SaveAndReturnCallback;
	public Callback ReturnWithoutSavingCallback;
	public Callback RemoveAllObjectsCallback;
	public Callback EnterEraseModeCallback;

	public PureButton HomeButton;
	public PureButton SaveButton;
	public PureButton RemoveAllButton;
	public PureButton EraseModeButton;

	public PureLORLEBEXLabelWidget HomeButtonTextSprite;
	public PureLORLEBEXLabelWidget SaveButtonTextSprite;
	public PureLORLEBEXLabelWidget RemoveAllButtonTextSprite;
	public PureLORLEBEXLabelWidget EraseModeButtonTextSprite;
	public PureLORLEBEXLabelWidget EditorModeText;
	public PureLORLEBEXLabelWidget TapHereText;
	public PureLORLEBEXLabelWidget SelectObjectHintText;
	public PureScrollList ObjectsScroll;

	public float SrollOffsetsFromEdgesValue;
	public float SrollOffsetsFromEdgesValueWeb;

	public exSpriteFontStyle NormalSateButtonTextFontStyle;
	public exSpriteFontStyle UnavailableSateButtonTextFontStyle;

	public string EraseModeButtonSwitchedOnImageId;
	public string EraseModeButtonSwitchedOffImageId;

	public PureWidget ScrollButtonsGroup;
	public DynamicClippingSetup ClippingSetup;
	public PureWidget DecorFramesGroup;
	public PureSprite LeftDecorFrame;
	public PureSprite RightDecorFrame;
	public float FrameDecorDefaultAbsX;
	public float FrameDecorWebAbsX;

	public PureWidget ArrowPointer;
	
	/// <summary>
	/// These start true, so an early setter call with true changes nothing visually; only a change
	/// to false greys the button.
	/// </summary>
	private bool _saveButtonEnableState = true;
	private bool _removeAllButtonEnableState = true;
	private bool _eraseModeButtonEnableState = true;
	private bool _eraseModeButtonSwitchedOn;
	public CallbackEditObjectData ItemClicked;


	/// <summary>
	/// Swaps the label font style and toggles button grayscale only when the value actually
	/// changes.
	/// </summary>
	public bool SaveButtonEnableState {
		get {
			return _saveButtonEnableState;
		}
		set {
			if(_saveButtonEnableState != value) {
				FormUtility.ControlButtonGrayscale(SaveButton, SaveButtonTextSprite, value ? NormalSateButtonTextFontStyle : UnavailableSateButtonTextFontStyle, !value);
			}
			_saveButtonEnableState = value;
		}
	}

	public bool RemoveAllButtonEnableState {
		get {
			return _removeAllButtonEnableState;
		}
		set {
			if (_removeAllButtonEnableState != value) {
				FormUtility.ControlButtonGrayscale(RemoveAllButton, RemoveAllButtonTextSprite, value ? NormalSateButtonTextFontStyle : UnavailableSateButtonTextFontStyle , !value);
			}
			_removeAllButtonEnableState = value;
		}
	}

	public bool EraseModeButtonEnableState {
		get {
			return _eraseModeButtonEnableState;
		}
		set {
			if (_eraseModeButtonEnableState != value) {
				FormUtility.ControlButtonGrayscale(EraseModeButton, EraseModeButtonTextSprite, value ? NormalSateButtonTextFontStyle : UnavailableSateButtonTextFontStyle, !value);
			}
			_eraseModeButtonEnableState = value;
		}
	}

	/// <summary>
	/// Unlike the enable-state setters, this applies on every set: it swaps the normal-state sprite
	/// image and the label text.
	/// </summary>
	public bool EraseModeButtonSwitchedOn {
		get {
			return _eraseModeButtonSwitchedOn;
		}
		set {
			_eraseModeButtonSwitchedOn = value;
			FormUtility.SetImageFromAtlas(
				EraseModeButton.NormalState.Sprite,
				value ? EraseModeButtonSwitchedOnImageId : EraseModeButtonSwitchedOffImageId
			);
			EraseModeButtonTextSprite.Text = value ? GlobalConstants.FormBaseEditorConstants.EraseModeButtonSwitchedOnText : GlobalConstants.FormBaseEditorConstants.EraseModeButtonSwitchedOffText;
		}
	}
	
	public FormBaseEditor() : base() {
	}

	protected override void OnEnable() {
		base.OnEnable();
		PureCamera.Instance.OnScreenDimensionChangeCallback += OnScreenDimensionChangeHandler;
		LocalizeLocalizableSpritesTexts();
	}

	protected override void OnDisable() {
		base.OnDisable();
		// Unsubscribes only when the camera singleton is instantiated.
		if (MonoSingleton<PureCamera>.isInstantinated) {
			PureCamera.Instance.OnScreenDimensionChangeCallback -= OnScreenDimensionChangeHandler;
		}
	}

	private void LocalizeLocalizableSpritesTexts(){
		HomeButtonTextSprite.Text = GlobalConstants.FormBaseEditorConstants.HomeButtonTextText;
		SaveButtonTextSprite.Text = GlobalConstants.FormBaseEditorConstants.SaveButtonTextText;
		RemoveAllButtonTextSprite.Text = GlobalConstants.FormBaseEditorConstants.RemoveAllButtonTextText;
		EditorModeText.Text = GlobalConstants.FormBaseEditorConstants.EditorModeText;
		TapHereText.Text = GlobalConstants.FormBaseEditorConstants.TapHereText;
		SelectObjectHintText.Text = GlobalConstants.FormBaseEditorConstants.SelectObjectText;
	}

	public void SetSelectObjectHint(bool enable) {
		SelectObjectHintText.Active = enable;
	}

	public void SetTapHereActive(bool active) {
		TapHereText.Active = active;
	}

	/// <summary>
	/// A screen size change can flip the locked state and the widths, so the layout is recomputed
	/// before the widgets are redrawn.
	/// </summary>
	private void OnScreenDimensionChangeHandler(object obj) {
		SetupScroll();
		UpdateWidgets();
	}

	/// <summary>
	/// A callback that was never assigned is a no-op.
	/// </summary>
	private void InvokeCallback(Callback cb) {
		if(cb != null) {
			cb();
		}
	}
	
	private void SaveAndReturn_PureMessage() {
		InvokeCallback(SaveAndReturnCallback);
	}
	
	private void ReturnWithoutSaving_PureMessage() {
		InvokeCallback(ReturnWithoutSavingCallback);
	}

	private void RemoveAllObjects_PureMessage() {
		InvokeCallback(RemoveAllObjectsCallback);
	}

	private void EnterEraseMode_PureMessage() {
		InvokeCallback(EnterEraseModeCallback);
	}

	/// <summary>
	/// A null list is ignored. NeedToSetupScroll must run before Refresh, because it compares the
	/// new count with the ItemsData that Refresh replaces.
	/// </summary>
	internal void RefreshScroll(List<EditObjectData> _objects, bool ignoreScrollMoveToSelected=false) {
		if(_objects == null)
			return;
		bool needToSetupScroll = NeedToSetupScroll(_objects);
		ObjectsScroll.Refresh(_objects.Cast<IScrollItemData>().ToList());
		if(needToSetupScroll) {
			SetupScroll();
		}
		if(!ignoreScrollMoveToSelected) {
			 ScrollMoveToSelected();
		}
	}

	/// <summary>
	/// Setup is needed on the first fill (ItemsData is null), when a locked strip changes count (a
	/// locked width equals the exact element width), or when the lock state would flip. Example:
	/// ElementDefaultSize 100, screen 1000, offsets 200 gives a max width of 800. Seven items need
	/// 700.1 and are locked; eight items need 800.1 and scroll.
	/// </summary>
	private bool NeedToSetupScroll(List<EditObjectData> _objects) {
		bool scrollContentCountChanged = ObjectsScroll.ItemsData != null && ObjectsScroll.ItemsData.Count != _objects.Count;
		
		bool lockStateIsOutdate = ScrollLockStateWillChange(_objects.Count);

		return ObjectsScroll.ItemsData == null || (ObjectsScroll.Locked && scrollContentCountChanged) || lockStateIsOutdate;
	}

	/// <summary>
	/// A locked strip shows every item, so it never moves. Otherwise nothing happens when no item
	/// is selected or when the selected item already has a displayed element.
	/// </summary>
	private void ScrollMoveToSelected() {
		if(ObjectsScroll.Locked) {
			return;
		}
		IScrollItemData selectedItemData = ObjectsScroll.ItemsData.Find(el => {
			return (el as EditObjectData).State == EditWidgetState.Selected;
		});
		if(selectedItemData == null || ObjectsScroll.GetUsedElementItem(selectedItemData) != null) {
			return;
		}
		int selectedDataIndex = ObjectsScroll.ItemsData.IndexOf(selectedItemData);
		if(selectedDataIndex == -1) {
			return;
		}
		// Sets the start index so the selected item sits in the middle. With 5 visible items the
		// offset is 2, so selected index 7 starts the view at 5 and lands third of five. With 4
		// visible the offset is 1. A negative start clamps to 0.
		int halfMinusCenter = (ObjectsScroll.VisibleItems % 2 != 0) ? (ObjectsScroll.VisibleItems / 2) : (ObjectsScroll.VisibleItems / 2 - 1); 
		int indexInIterator = selectedDataIndex - halfMinusCenter;

		if(indexInIterator >= 0) {
			ObjectsScroll.ScrollTo(indexInIterator, true);
		} else {
			ObjectsScroll.ScrollTo(0, true);
		}
	}

	/// <summary>
	/// Redraws with the current data and recentres on the selection, without recomputing the
	/// layout.
	/// </summary>
	public void RefreshScroll() {
		if(ObjectsScroll.ItemsData == null)
		{
			return;
		}
		ObjectsScroll.Refresh(ObjectsScroll.ItemsData);
		ScrollMoveToSelected();
	}

	/// <summary>
	/// The click comes from a child widget, so the enclosing EditBaseItemWidget is looked up to
	/// reach its data. Items holding no objects are ignored.
	/// </summary>
	private void ItemClicked_PureMessage(object sender) {
		var widget = sender as PureWidget;
		var parent = FormUtility.FindParentWidgetItem<EditBaseItemWidget>(widget);
		if(parent == null) {
			return;
		}
		var obj = parent.ScrollItemData as EditObjectData;
		if(obj == null || obj.Objects.Count == 0) {
			return;
		}
		if (ItemClicked != null) {
			ItemClicked.Invoke(obj);
		}
	}

	public void SetupScroll() {
		if(ObjectsScroll.ItemsData == null) {
			return;
		}
		// On canvas, the web offset overwrites this field, which the width calculation below
		// reads.
		SrollOffsetsFromEdgesValue = PlatformHelper.currentPlatform() == Platforms.canvas ? SrollOffsetsFromEdgesValueWeb : SrollOffsetsFromEdgesValue;
		float scrollMaxWidth, scrollElemetsWidth, screenWidth;
		bool scrollIsLocked;
		GetLockedStateAndScrollWidth(ObjectsScroll.ItemsData.Count, out scrollMaxWidth, out scrollElemetsWidth, out screenWidth, out scrollIsLocked);
		// The clip width is the smaller of the full content width and the space available between
		// the edge offsets.
		float clippingWidth = (scrollElemetsWidth <= scrollMaxWidth ? scrollElemetsWidth : scrollMaxWidth); 
		int newBaseVisibleItemscount = (int)(clippingWidth / ObjectsScroll.ElementDefaultSize + 0.5f);
		
		// Compared before the transform width is overwritten; only a width change needs a full
		// scroll reset.
		var needResetScroll = clippingWidth != ObjectsScroll.Transform.Width;
		var transform = ObjectsScroll.Transform;
		transform.Width = scrollIsLocked ? scrollElemetsWidth : clippingWidth;
		// When not locked, X is half the edge offset plus half the clip width. With offset 200 and
		// clip 800 this gives 100 + 400 = 500.
		transform.X = scrollIsLocked? screenWidth / 2 : SrollOffsetsFromEdgesValue / 2 + clippingWidth / 2;
		if(needResetScroll) {
			ObjectsScroll.ResetScroll();
		}
		// The position and base item are reset on every setup, even when the width is unchanged.
		ObjectsScroll.ResetScrollPosAndBaseItem();
		ObjectsScroll.Transform.UpdateTransform();
		ObjectsScroll.Locked = scrollIsLocked;
		// Scroll buttons appear only on canvas and only when items overflow.
		ScrollButtonsGroup.Active = !scrollIsLocked && PlatformHelper.currentPlatform() == Platforms.canvas;
		SetupDecorFrames(scrollIsLocked);
		// Keeps the existing clip height and sets its top from half the scaled screen height. A
		// locked strip clips the full screen width. Otherwise the clip starts half an offset in
		// from the left edge: with screen 1000, offset 200 and clip 800, it starts at -500 + 100 =
		// -400 and spans -400 to 400.
		if(scrollIsLocked) {
			ClippingSetup.ManualResetClippingSetup(new Rect(-screenWidth / 2, PureCamera.Instance.ScreenHeight * PureCamera.Instance.AspectDPI / 2 - ClippingSetup.Area.height, screenWidth, ClippingSetup.Area.height));
		} else {
			ClippingSetup.ManualResetClippingSetup(new Rect(-screenWidth / 2 + SrollOffsetsFromEdgesValue/2, PureCamera.Instance.ScreenHeight * PureCamera.Instance.AspectDPI / 2 - ClippingSetup.Area.height, clippingWidth, ClippingSetup.Area.height));
		}
	}
	
	/// <summary>
	/// The frames are hidden when locked and placed at mirrored X positions, with the left frame at
	/// +X and the right frame at -X.
	/// </summary>
	private void SetupDecorFrames(bool scrollIsLocked) {
		DecorFramesGroup.Active = !scrollIsLocked;
		LeftDecorFrame.Transform.X = PlatformHelper.currentPlatform() == Platforms.canvas ? FrameDecorWebAbsX : FrameDecorDefaultAbsX;
		LeftDecorFrame.Transform.UpdateTransform();
		RightDecorFrame.Transform.X = PlatformHelper.currentPlatform() == Platforms.canvas ? -FrameDecorWebAbsX : -FrameDecorDefaultAbsX;
		RightDecorFrame.Transform.UpdateTransform();
	}

	private void GetLockedStateAndScrollWidth(int scrollDataCount, out float scrollMaxWidth, out float scrollElemetsWidth,  out float screenWidth, out bool scrollIsLocked){
		screenWidth = PureCamera.Instance.ScreenWidth * PureCamera.Instance.AspectDPI;
		scrollMaxWidth = screenWidth - SrollOffsetsFromEdgesValue;
		// The 0.1 makes an exact fit count as overflow: 8 × 100 = 800 against a max of 800 becomes
		// 800.1, so the strip is not locked.
		scrollElemetsWidth = scrollDataCount * ObjectsScroll.ElementDefaultSize + 0.1f; // a small epsilon
		scrollIsLocked = scrollMaxWidth >= scrollElemetsWidth;
	}

	/// <summary>
	/// Works out, for a count not yet loaded, whether the lock state would differ from the scroll's
	/// current one.
	/// </summary>
	private bool ScrollLockStateWillChange(int scrollDataCount){
		float scrollMaxWidth, scrollElemetsWidth, screenWidth;
		bool scrollIsLocked;
		GetLockedStateAndScrollWidth(scrollDataCount, out scrollMaxWidth, out scrollElemetsWidth, out screenWidth, out scrollIsLocked);
		return scrollIsLocked != ObjectsScroll.Locked;
	}
}
