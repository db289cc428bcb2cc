/*
 * Runs the friends screen: a scroll list of FriendsWidget rows with up to two friend slots each,
 * invite buttons, and a popup menu for the chosen friend. Awake hooks the scroll events and shows
 * only the group for the current platform. UpdateWidgets sets the Facebook and Google captions
 * from whether the user has those accounts linked. Pressing a slot's menu button records
 * _lastClickedFriend, then positions and fills the popup. A popup button press routes that friend
 * to the visit, view-squad or invite callback by comparing the button's content text with the menu
 * constants. Scrolling and each top-level button hide the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using static SocialAPI;
using UnityEngine;

public class FormFriends : PureForm
{
    public Callback CloseCallback;
    public Callback AchievmentsCallback;
    public CallbackI ViewSquadCallback;
    public PureScrollList Scroll;
    /// <summary>
    /// The data UpdateScroll passes to Scroll.Refresh.
    /// </summary>
    public List<IScrollItemData> ScrollItemData;
    
    public Action<Friend> VisitClickedCallback;
    public Action<Friend> VisitCorpClickedCallback;
    public Action<Friend> InviteClickedCallback;

    public PureWidget FBInviteGroup;
    public PureWidget GPlusInviteGroup;
    public PureLORLEBEXLabelWidget TitleText;
    public PureLORLEBEXLabelWidget FBButtonText;
    public PureLORLEBEXLabelWidget GPlusButtonText;

    /// <summary>
    /// Written by FriendMenuClicked and read by SquadItemMenuButtonClicked_PureMessage; it stays
    /// null when the clicked slot holds no friend.
    /// </summary>
    private Friend _lastClickedFriend;
    private float _initialGPlusX = int.MinValue;

    public PureWidget IOS;
    public PureLORLEBEXLabelWidget IOSText;

    public PureWidget Android;
    public PureLORLEBEXLabelWidget AndroidText;
    
    public PureWidget Amazon;
    public PureLORLEBEXLabelWidget AmazonText;

    public SquadItemWidgetMenu SelectedItemMenu;

    public exSpriteFontStyle GrayButtonStyle;
    public exSpriteFontStyle BlueButtonStyle;

    public PureClippingSetup ClippingSetup;
    public PureWidget OverclipArea;

    public PureLORLEBEXLabelWidget DebugText;
    private bool _buttonTextSubscribed = false;

    public Callback FBInviteCallback;
    public Callback GPlusInviteCallback;

    void Awake()
    {
        // Prevents the scroll handlers from being attached twice if Awake runs again.
        if(!_buttonTextSubscribed)
        {
            Scroll.OnScrollActived += ScrollMovedHandler;
            Scroll.OnItemsUpdated += ItemsUpdatedHandler;
            _buttonTextSubscribed = true;
        }

        Android.Active = PlatformHelper.currentPlatform() == Platforms.android;
        IOS.Active = PlatformHelper.currentPlatform() == Platforms.iphone;
        Amazon.Active = PlatformHelper.currentPlatform() == Platforms.amazon;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        TitleText.Text = GlobalConstants.FormFriendsStrings.TitleText;
        AndroidText.Text = GlobalConstants.FormFriendsStrings.AndroidText;
        IOSText.Text = GlobalConstants.FormFriendsStrings.IosText;
    }

    public override void UpdateWidgets()
    {
        UpdateFBStatus();
        UpdateGoogleStatus();
    }

    private void UpdateGoogleStatus()
    {
        // A linked Google account gives the invite caption; otherwise the caption asks the user to
        // sign in.
        GPlusButtonText.Text = MonoSingleton<SocialAPI>.get.SocialUser.has_gc() ? 
            GlobalConstants.FormFriendsStrings.InviteFriendsButtonText :
            GlobalConstants.FormSettingsConstants.SignInWithGoogleButtonText;
    }

    private void UpdateFBStatus()
    {
        // A linked Facebook account gives the invite caption; otherwise the caption asks the user
        // to connect.
        FBButtonText.Text = MonoSingleton<SocialAPI>.get.SocialUser.has_fb() ?
            GlobalConstants.FormFriendsStrings.InviteFriendsButtonText :
            GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
    }

    protected void OnDestroy()
    {
        Scroll.OnScrollActived -= ScrollMovedHandler;
        base.OnDestroy();
    }

    private void ScrollMovedHandler(object obj)
    {
        SelectedItemMenu.Hide();
    }

    public void HideMenuButtons()
    {
        SelectedItemMenu.Hide();
    }

    private void ItemsUpdatedHandler(object obj)
    {
        // The scroll reports added items as an object; anything other than a list of
        // PureScrollItem is logged and ignored.
        List<PureScrollItem> addedItems = obj as List<PureScrollItem>;
        if (addedItems == null)
        {
            zalleZo.Error(this, "obj != List<PureScrollItem>");
            return;
        }

        // Every added item is expected to be a FriendsWidget row.
        List<FriendsWidget> friendsItems = addedItems.Cast<FriendsWidget>().ToList();
        if (friendsItems == null)
        {
            return;
        }
        
        // Collects avatar URLs from both slots of each added row, skipping empty slots and empty
        // URLs.
        List<string> avatarUrls = new List<string>();
        foreach(FriendsWidget item in friendsItems)
        {
            if(item.current_friend1 != null && !string.IsNullOrEmpty(item.current_friend1.pic_url))
            {
                avatarUrls.Add(item.current_friend1.pic_url);
            }
            if(item.current_friend2 != null && !string.IsNullOrEmpty(item.current_friend2.pic_url))
            {
                avatarUrls.Add(item.current_friend2.pic_url);
            }
        }
        
        // Duplicates are removed before the list reaches StopAllUnless. For example, two rows
        // showing the same friend's picture contribute that URL once.
        MonoSingleton<TextureDownloadManager>.get.StopAllUnless(avatarUrls.Distinct().ToList());
    }

    private void Close_PureMessage()
    {
        HideMenuButtons();
        if(CloseCallback != null)
        {
            CloseCallback();
        }
    }
    private void FBInviteClicked_PureMessage()
    {
        HideMenuButtons();
        if (FBInviteCallback != null)
        {
            FBInviteCallback();

        }
    }

    private void OnGooglePlusClicked_PureMessage()
    {
        HideMenuButtons();
        if (GPlusInviteCallback != null)
        {
            GPlusInviteCallback();
        }
    }

    public void UpdateScroll()
    {
        Scroll.Refresh(ScrollItemData);
    }
    
    private void Achievments_PureMessage()
    {
        HideMenuButtons();
        if (AchievmentsCallback != null)
        {
            AchievmentsCallback();
        }
    }
    
    /// <summary>
    /// Climbs from the sender up the parents until it reaches a FriendsWidget, or the root if there
    /// is none. It returns null only if the sender has no Transform.
    /// </summary>
    private PureTransform FindParentScrollItem(PureWidget senderAsWidget)
    {
        PureTransform currenTransform = senderAsWidget.Transform;
        if(currenTransform != null)
        {
            while (currenTransform.Parent != null && ! (currenTransform.Widget is FriendsWidget)) //found raw widget
            {
                currenTransform = currenTransform.Parent;
            }        
        }

        return currenTransform;
    }

    /// <summary>
    /// Returns the nearest ancestor named "Friend1" or "Friend2", or the topmost transform if
    /// neither name is found.
    /// </summary>
    private PureTransform FindFriendWidgetByName(PureWidget sender)
    {
        PureTransform currenTransform = sender.Transform;
        while (currenTransform.Parent != null)
        {
            if (currenTransform.Parent.name == "Friend1" || currenTransform.Parent.name == "Friend2")
            {
                return currenTransform.Parent;
            }

            currenTransform = currenTransform.Parent;
        }

        return currenTransform;
    }

    void FriendMenuClicked(object sender, int friend)
    {
        // Cleared first so a click on an empty slot leaves no stale friend for the popup buttons
        // to act on.
        _lastClickedFriend = null;
        PureWidget button = sender as PureWidget;
        PureTransform widgetItem = FindParentScrollItem(button);
        
        FriendsWidget item = widgetItem.Widget as FriendsWidget;
        PureWidget friendWidget = null;

        if (friend == 1 && item.current_friend1 != null)
        {
            _lastClickedFriend = item.current_friend1;
            friendWidget = item.Friend1Group;
        }
        else if (friend == 2 && item.current_friend2 != null)
        {
            _lastClickedFriend = item.current_friend2;
            friendWidget = item.Friend2Group;
        }

        PureSprite friendSprite;
        // The sprite is picked by slot number alone: 1 gives the first menu button, and any other
        // value gives the second.
        if (friend == 1)
        {
            friendSprite = item.MenuButton1;
        }
        else
        {
            friendSprite = item.MenuButton2;
        }
        
        Vector3 friendPosition = new Vector3(
            friendSprite.transform.position.x, 
            -friendSprite.transform.position.y,
            friendSprite.transform.position.z);

        // With no menu or an empty slot, nothing is repositioned or shown.
        if (SelectedItemMenu == null || friendWidget == null)
        {
            return;
        }
        // The menu is shifted left by half the sprite width plus half its own width. For example,
        // x 300, sprite width 40 and menu width 200 give 300 - 20 - 100 = 180.
        SelectedItemMenu.Transform.X = friendPosition.x - friendSprite.Transform.Width/2 - SelectedItemMenu.Transform.Width/2;
        SelectedItemMenu.Transform.Y = friendPosition.y;
        SelectedItemMenu.Transform.UpdateTransform();

        // Visit is always offered. ViewSquad is added only when the friend's squad_id is above 0,
        // and InviteToSquad only when the player is in a squad. For example, a squad_id of 0 with
        // the player in a squad gives Visit and InviteToSquad.
        List<string> fmb = new List<string>();
        fmb.Add(GlobalConstants.SelectedItemMenuConstants.Visit);
        if (_lastClickedFriend.squad_id > 0)
        {
            fmb.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);
        }
        
        if (ClassSingleton<LibModel>.get.IsInSquad)
        {
            fmb.Add(GlobalConstants.SelectedItemMenuConstants.InviteToSquad);
            
        }

        // The InviteToSquad button gets its setup from whether this friend has already been
        // invited, keyed by that button's label.
        var inviteToSquadButtonSetupInfo = new SquadItemWidgetMenu.ButtonSetupInfo(InviteToSquadHelper.IsInvited(_lastClickedFriend.uid),
                                                        string.Empty,
                                                        true);

        SelectedItemMenu.SetupButtonsCustomButtonsSetup(SquadItemWidgetMenu.VerticalAlingmentMode.Center, item, 
            Scroll, new Dictionary<string, SquadItemWidgetMenu.ButtonSetupInfo>(){ { GlobalConstants.SelectedItemMenuConstants.InviteToSquad, inviteToSquadButtonSetupInfo } }, fmb.ToArray());

        SelectedItemMenu.Show();
    }

    public void SquadItemMenuButtonClicked_PureMessage(object sender)
    {
        // The popup closes on any press, even when no action follows.
        SelectedItemMenu.Hide();

        if (_lastClickedFriend == null)
        {
            return;
        }

        PureButton button = sender as PureButton;
        if (button == null)
        {
            return;
        }

        string buttonText = button.Content.ContentString;

        // Buttons are matched by their displayed text, so the menu labels must equal these
        // constants. Invite is checked on its own, while Visit and ViewSquad share one if/else
        // chain.
        if (buttonText == GlobalConstants.SelectedItemMenuConstants.InviteToSquad && InviteClickedCallback != null)
        {
            InviteClickedCallback(_lastClickedFriend);
        }
        if (buttonText == GlobalConstants.SelectedItemMenuConstants.Visit)
        {
            VisitClickedCallback(_lastClickedFriend);
        }
        else if (buttonText == GlobalConstants.SelectedItemMenuConstants.ViewSquad && ViewSquadCallback != null)
        {
            ViewSquadCallback(_lastClickedFriend.squad_id);
        }
    }

    private void Friend1MenuClicked_PureMessage(object sender)
    {
        // Slot numbers 1 and 2 select the matching friend, group and menu sprite in
        // FriendMenuClicked.
        FriendMenuClicked(sender, 1);
    }

    private void Friend2MenuClicked_PureMessage(object sender)
    {
        FriendMenuClicked(sender, 2);
    }

    private void OnApplicationPause(bool pause)
    {
    }
}
