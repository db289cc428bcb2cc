/*
 * Fills one row of an account selection list from a social-status user record: name, formatted
 * fame and level, a network icon with its label, and a highlighted look for the selected row.
 * Refresh first puts every sprite back to a deselected default, then turns on only what the record
 * calls for, so a row refreshed with other data keeps nothing from before.
 */
using System;

using UnityEngine;
using PureGUI;

[Serializable, AddComponentMenu("PureGUI/Widgets/AccountItemWidget")]
public class AccountItemWidget : PureScrollItem
{
	public PureLORLEBEXLabelWidget PlayerName;		// player name
	public PureLORLEBEXLabelWidget PlayerFame;		// fame level
	public PureLORLEBEXLabelWidget PlayerLevel;		// player level
	
	public PureSprite SelectRect;
	public PureSprite SelectedBkg;
	public PureSprite DeselectedBkg;
	public PureSprite AccountFacebook;
	public PureSprite AccountGC;
	public PureSprite AccountGPS;
	public PureSprite AccountGuest;
	public PureSprite AccountAmazon;
	public PureLORLEBEXLabelWidget NetworkName;
	public exSpriteFontStyle BlueTextStyle;
	public exSpriteFontStyle WhiteTextStyle;
	
	private PureWidget _scroll;
	
	public bool PlayerFameToDigitNumber = true;	// need to convert player fame to format like 1 000 000
	public bool PlayerLevelToDigitNumber = true;// need to convert player level to format like 1 000 000

	#region PureGUI
	
	/// <summary>
	/// Walks up the parents until it reaches a PureScrollList or the top of the hierarchy and
	/// returns that widget, so with no scroll list above, the topmost widget comes back.
	/// </summary>
	private PureWidget FindOwnerScroll(PureWidget child)
	{
		PureTransform trans = child.Transform;
		if (trans != null)
		{
			while (trans.Parent != null && !(trans.Widget is PureScrollList))
				trans = trans.Parent;
		}
		return trans.Widget;
	}
	
	public override void Refresh(IScrollItemData data)
	{
		SocialAPI.SendSocialStatusResponse.UserData player = data as SocialAPI.SendSocialStatusResponse.UserData;
		// A record flagged fake_name shows a generic player label; an empty name shows a
		// not-available text.
		if (player.fake_name)
		{
			PlayerName.Text = GlobalConstants.FormAccountSelectConstants.PlayerText;
		}
		else
		{
			PlayerName.Text = string.IsNullOrEmpty(player.name) ? GlobalConstants.FormSquadControlConstants.NATextSquadItemWidget : player.name;
		}

		FormUtility.ControlFormatedDigitsText(PlayerFame, player.fame.ToString(), PlayerFameToDigitNumber);
		FormUtility.ControlFormatedDigitsText(PlayerLevel, player.level.ToString(), PlayerLevelToDigitNumber);

		// Defaults: deselected background, no network icon, blue network text.
		SelectRect.Active = false;
		SelectedBkg.Active = false;
		DeselectedBkg.Active = true;
		AccountFacebook.Active = false;
		AccountGC.Active = false;
		AccountGPS.Active = false;
		AccountGuest.Active = false;
		AccountAmazon.Active = false;
		NetworkName.FontStyle = BlueTextStyle;
		
		// Network name
		if (!string.IsNullOrEmpty(player.fb_id))
		{
			SetFacebookIconsAndTextEnabled();
		}
		else if (!string.IsNullOrEmpty(player.gc_id))
		{
			// A game-center id picks its icon by platform; on any other platform no icon is shown
			// and NetworkName keeps its previous text.
			switch (PlatformHelper.currentPlatform())
			{
				case Platforms.android:
					SetGooglePlusIconsAndTextEnabled();
					break;

				case Platforms.iphone:
					SetOSIconsAndTextEnabled();
					break;

				case Platforms.amazon:
					SetAmazonIconsAndTextEnabled();
					break;
			}
		}
		else
		{
			SetGuestIconsAndTextEnabled();
		}
		
		// highlight current item
		_scroll = FindOwnerScroll(Transform.Widget);
		if (_scroll != null)
		{
			// && binds tighter than ||: the row is selected when the scroll's content string
			// equals this uid, or when that string is empty and the uid is the current user's.
			if (_scroll.Content.ContentString == player.uid || String.IsNullOrEmpty(_scroll.Content.ContentString) &&
			                                                   MonoSingleton<UserInfo>.get.uniqueIdentifier == player.uid)
			{
				SelectRect.Active = true;
				SelectedBkg.Active = true;
				DeselectedBkg.Active = false;
				NetworkName.FontStyle = WhiteTextStyle;
			}
		}
	}
	
	private void SetFacebookIconsAndTextEnabled() {
		AccountFacebook.Active = true;
		NetworkName.Text = GlobalConstants.FormAccountSelectConstants.FacebookText;
	}
	
	private void SetGuestIconsAndTextEnabled() {
		AccountGuest.Active = true;
		NetworkName.Text = GlobalConstants.FormAccountSelectConstants.GuestText;
	}
	
	private void SetOSIconsAndTextEnabled() {
		AccountGC.Active = true;
		NetworkName.Text = GlobalConstants.FormAccountSelectConstants.GameCenterText;
	}
	
	private void SetAmazonIconsAndTextEnabled() {
		AccountAmazon.Active = true;
		NetworkName.Text = GlobalConstants.FormAccountSelectConstants.GameCircleText;
	}
	
	private void SetGooglePlusIconsAndTextEnabled() {
		AccountGPS.Active = true;
		NetworkName.Text = GlobalConstants.FormAccountSelectConstants.GooglePlusText;
	}
	#endregion
}
