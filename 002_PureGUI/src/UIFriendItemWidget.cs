using UnityEngine;

// Script for controll FriendItem prefab.
// Holds instances of UI components and defines some specific methods to controll widget's visibility and5 values.
public class UIFriendItemWidget : UIScrollItem
{
    public UIFriend friend1;
    public UIFriend friend2;

    //Rewrite for binding escpecific method - Refresh(IScrollItemData);
    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);

        var item = data as SocialAPI.PairOfFriends;

        // Either half of the pair may be null; UIFriend then hides that slot.
        friend1.Refresh(item.Friend1);
        friend2.Refresh(item.Friend2);
    }
}
