/*
 * Shows a scrollable list of accounts with a caption and a change button, and passes the close and
 * change button messages to callbacks set by the owner. OnEnable subscribes to the scroll's
 * selection event and sets the localized texts, and OnDisable removes that subscription. When the
 * selection becomes a user entry, its uid is stored as the scroll's content string and the list is
 * redrawn from ScrollItemData.
 */
using System.Collections.Generic;
using PureGUI;
using static SocialAPI;
using UnityEngine;

public class FormAccountSelect : PureForm {
	public Callback CloseCallback;
	public Callback ChangeCallback;

	public PureButton AccountSelectButton;
	public PureLORLEBEXLabelWidget ButtonText;
	public PureLORLEBEXLabelWidget CaptionText;
	public PureScrollList Scroll;

	public List<IScrollItemData> ScrollItemData;

	public FormAccountSelect() : base() {
	}

	protected override void OnEnable() {
		base.OnEnable();
		Scroll.OnSelectedItemChanged += OnScrollSelectedItemChangedHandler;
		ButtonText.Text = GlobalConstants.FormAccountSelectConstants.ChangeText;
		CaptionText.Text = GlobalConstants.FormAccountSelectConstants.TitleText;
	}

	protected override void OnDisable() {
		base.OnDisable();
		Scroll.OnSelectedItemChanged -= OnScrollSelectedItemChangedHandler;
	}

	public override void UpdateWidgets() {
		UpdateScroll();
	}

	private void UpdateScroll() {
		Scroll.Refresh(ScrollItemData);
	}

	private void CloseDialog_PureMessage(object sender) {
		if(CloseCallback != null) {
			CloseCallback();
		}
	}

	private void ChangeAccountClicked_PureMessage(object sender) {
		if(ChangeCallback != null) {
			ChangeCallback();
		}
	}

	private void OnScrollSelectedItemChangedHandler(object sender) {
		PureScrollList scroll = sender as PureScrollList;
		// The `as` cast yields null for selected items of any other type, so those selections
		// change nothing.
		SendSocialStatusResponse.UserData item = scroll.SelectedItem as SendSocialStatusResponse.UserData;
		if(item != null) {
			// The chosen uid is written before the refresh so the redrawn list reflects the new
			// selection.
			scroll.Content.ContentString = item.uid;
			UpdateScroll();
		}
	}

}
