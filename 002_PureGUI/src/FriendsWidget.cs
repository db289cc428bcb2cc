/*
 * Shows one row of a friends scroll list that holds up to two friends side by side. Refresh takes
 * a pair of friends, resets both photo slots, hides the second slot when the pair has only one
 * friend, and then fills in each slot's name, squad, level and fame. For each friend it asks a
 * shared picture loader for the photo. Photos arrive later through a callback, and SetPic matches
 * each one to a slot by comparing the friend's ident with current_friend1 and current_friend2, so
 * a photo that arrives after the row has been reused for other friends is not shown.
 */
using UnityEngine;
using PureGUI;

[System.Serializable]
[AddComponentMenu("PureGUI/Widgets/FriendsWidget")]
public class FriendsWidget : PureScrollItem
{
	/// <summary>
	/// Each friend's slot container; Friend2Group is hidden when a row holds a single friend.
	/// </summary>
	public PureWidget Friend1Group;
    public PureWidget Friend2Group;
    /// <summary>
    /// Containers for the name-with-squad layout, shown instead of the plain name label when the
    /// friend has a squad.
    /// </summary>
    public PureWidget Friend1NameWidthBadgeGroup;
    public PureWidget Friend2NameWidthBadgeGroup;
    /// <summary>
    /// Horizontal positions of the squad layout group: the WithBadge value applies when the squad
    /// has a badge, the WithoutBadge value otherwise.
    /// </summary>
    public float Friend1GroupWithoutBadgeX;
    public float Friend1GroupWithBadgeX;
    public float Friend2GroupWithoutBadgeX;
    public float Friend2GroupWithBadgeX;

    public exSprite FriendPhoto1;
    public exSprite NoPhotoPic1;
    public PureLORLEBEXLabelWidget FriendName1;
    public PureLORLEBEXLabelWidget FriendName1TextBadgeGroup;
    public PureLORLEBEXLabelWidget FriendSquad1;
    public BadgeWidget Badge1;
    public PureLORLEBEXLabelWidget Level1;
    public PureLORLEBEXLabelWidget Fame1;
    private string _friend1Name;

    public exSprite FriendPhoto2;
    public exSprite NoPhotoPic2;
    public PureLORLEBEXLabelWidget FriendName2;
    public PureLORLEBEXLabelWidget FriendName2TextBadgeGroup;
    public PureLORLEBEXLabelWidget FriendSquad2;
    public BadgeWidget Badge2;
    public PureLORLEBEXLabelWidget Level2;
    public PureLORLEBEXLabelWidget Fame2;

    public PureSprite MenuButton1;
    public PureSprite MenuButton2;

    static private int AVATAR_WIDTH = 200;
    static private int AVATAR_HEIGHT = 200;
    static private int NUMBER_OF_CACHED_USER_PICS = 50;

    /// <summary>
    /// Static, so every row shares one pool; the first Awake creates it with room for
    /// NUMBER_OF_CACHED_USER_PICS textures.
    /// </summary>
    static private SimplePoolTexture2D _textures_pool;

    public string Friend1Name
    {
        get
        {
            return _friend1Name;
        }
        // Writes the name into both the plain label and the squad-layout label, so whichever
        // layout is active shows it.
        private set
        {
            _friend1Name = value;
            FriendName1.Text = _friend1Name;
            FriendName1TextBadgeGroup.Text = _friend1Name;
        }
    }

    private string _friend2Name;
    public string Friend2Name
    {
        get
        {
            return _friend2Name;
        }
        private set
        {
            _friend2Name = value;
            FriendName2.Text = _friend2Name;
            FriendName2TextBadgeGroup.Text = _friend2Name;
        }
    }

    public SocialAPI.Friend		current_friend1 = null;
    public SocialAPI.Friend		current_friend2 = null;

    protected override void Awake()
	{
		base.Awake();

        if (_textures_pool == null)
		{
            _textures_pool = new SimplePoolTexture2D(NUMBER_OF_CACHED_USER_PICS);
        }
	}

	public override void Refresh(IScrollItemData data)
	{
        // Photos are cleared before the data is checked, so a recycled row never keeps the
        // previous friend's picture, even when the new data is not a pair.
        if (FriendPhoto1 != null)
        {
            FriendPhoto1.Clear();
            FriendPhoto1.Commit();
        }
        if (FriendPhoto2 != null)
        {
            FriendPhoto2.Clear();
            FriendPhoto2.Commit();
        }

		SocialAPI.PairOfFriends pair_of_friends = data as SocialAPI.PairOfFriends;
		if (pair_of_friends == null)
			return;

		// A null second friend hides the right slot, and UpdateFriend2 then returns without
		// touching its labels.
		if (pair_of_friends.Friend2 == null)
			Friend2Group.Active = false;
		else
			Friend2Group.Active = true;

        // The placeholders stay visible until SetPic receives a non-null texture for that slot.
        NoPhotoPic1.gameObject.SetActive(true);
        NoPhotoPic2.gameObject.SetActive(true);

		// Stored before the updates begin, so that SetPic, which runs from the loader callback,
		// can match the ident.
		current_friend1 = pair_of_friends.Friend1;
		current_friend2 = pair_of_friends.Friend2;
		UpdateFriend1(pair_of_friends.Friend1);
		UpdateFriend2(pair_of_friends.Friend2);
	}

    private void UpdateFriendPic(SocialAPI.Friend friend, exSprite photo_placeholder)
    {
        // The uid is captured for the callback; if the loader answers for a different uid, the
        // texture becomes null and the slot falls back to the no-photo placeholder.
        string uid = friend.uid;
        MonoSingleton<SocialAPI_FriendPictureLoader>.get.UpdateFriendPic(
            friend.uid,
            (int) photo_placeholder.Size.x,
            (int) photo_placeholder.Size.y,
            delegate(Texture2D res, string friendUid)
            {
                if (friendUid != uid)
                {
                    res = null;
                }
                SetPic(friend.ident, res);
            }
        );
    }

    private void UpdateFriend1(SocialAPI.Friend friend)
	{
		if (friend == null)
			return;

        Friend1Name = friend.name;

        // A non-zero squad_id selects the squad layout. X is first set to the no-badge position,
        // overwritten when a badge exists, and then applied by UpdateTransform.
        if (friend.squad_id != 0)
        {
            Friend1NameWidthBadgeGroup.Active = true;
            FriendName1.Active = false;
            FriendSquad1.Text = friend.squad_name;
            Friend1NameWidthBadgeGroup.Transform.X = Friend1GroupWithoutBadgeX;
            if (friend.squad_badge != null)
            {
		        Badge1.InitWithBadge(friend.squad_badge);
                Badge1.SetScale(ConfigConstants.badge_scroll_scale);
                Friend1NameWidthBadgeGroup.Transform.X = Friend1GroupWithBadgeX;
            }
            Friend1NameWidthBadgeGroup.Transform.UpdateTransform();
		}
		else
        {
            Friend1NameWidthBadgeGroup.Active = false;
            FriendName1.Active = true;
		}
		// Level is converted to text first; fame is passed as it is.
		Level1.Text = PureTextHelper.ToDigitNumber(friend.level.ToString());
		Fame1.Text = PureTextHelper.ToDigitNumber(friend.fame);

        UpdateFriendPic(friend, FriendPhoto1);
	}

	private void UpdateFriend2(SocialAPI.Friend friend)
	{
		if (friend == null)
			return;

        Friend2Name = friend.name;

        if (friend.squad_id != 0)
        {
            Friend2NameWidthBadgeGroup.Active = true;
            FriendName2.Active = false;
            FriendSquad2.Text = friend.squad_name;
            Friend2NameWidthBadgeGroup.Transform.X = Friend2GroupWithoutBadgeX;
            if (friend.squad_badge != null)
            {
                Badge2.InitWithBadge(friend.squad_badge);
                Badge2.SetScale(ConfigConstants.badge_scroll_scale);
                Friend2NameWidthBadgeGroup.Transform.X = Friend2GroupWithBadgeX;
            }
            Friend2NameWidthBadgeGroup.Transform.UpdateTransform();
        }
        else
        {
            Friend2NameWidthBadgeGroup.Active = false;
            FriendName2.Active = true;
        }

        Level2.Text = PureTextHelper.ToDigitNumber(friend.level.ToString());
        Fame2.Text = PureTextHelper.ToDigitNumber(friend.fame);

        UpdateFriendPic(friend, FriendPhoto2);
	}

    private bool CheckIdent(string ident)
    {
        if (current_friend1 != null && current_friend1.ident == ident)
            return true;
        if (current_friend2 != null && current_friend2.ident == ident)
            return true;
        return false;
    }

    private void SetPic(string ident, Texture2D texture)
    {
        // With no friends in the row there is nothing to match. Slot one is checked first, so if
        // both friends had the same ident only slot one would get the picture.
        if (current_friend1 == null && current_friend2 == null)
            return;

        if (current_friend1 != null && current_friend1.ident == ident)
        {
            if (FriendPhoto1 != null)
            {
                // A null texture keeps the no-photo placeholder visible.
                NoPhotoPic1.gameObject.SetActive(texture == null);
                FriendPhoto1.SetTexture(texture);
                FriendPhoto1.Commit();
            }
        }
        else if (current_friend2 != null && current_friend2.ident == ident)
        {
            if (FriendPhoto2 != null)
            {
                NoPhotoPic2.gameObject.SetActive(texture == null);
                FriendPhoto2.SetTexture(texture);
                FriendPhoto2.Commit();
            }
        }
    }
}
