/*
 * Shows one friend slot: photo, name, level, fame and, for friends in a squad, a badge with the
 * squad name and level. Refresh hides the root for null input; otherwise it stores the friend in
 * _friend, fills the labels, and calls UpdateFriendPic. That method uses a cached texture or asks
 * SocialAPI_FriendPictureLoader for one, whose callback compares the returned name with the
 * current _friend, so a late picture for a friend no longer shown here is dropped.
 */
using UnityEngine;
using UnityEngine.UI;

// Script for controll Friend prefab.
// Holds instances of UI components and defines some specific methods to controll widget's visibility and5 values.
public class UIFriend : UIBase
{
    public RawImage photo;
    public FxText fameCounter;
    public FxText levelCounter;
    public FxText playerName;
    public FxText playerNameWithBadge;

    public FxText squadName;
    public FxText squadLvl;

    public GameObject root;
    public GameObject badgeWithPlayerGroup;
    public UIBadgeWidget badge;

    public Texture2D defaultImage;

    /// <summary>
    /// Last non-null friend given to Refresh; a null refresh hides the slot but leaves this
    /// unchanged.
    /// </summary>
    private SocialAPI.Friend _friend;


    public void OnMenuButtonClick()
    {
        // Ancestors receive this widget and can read the Friend property to know which friend was
        // chosen.
        SendMessageUpwards("OnMenu", this);
    }

    public SocialAPI.Friend Friend { get { return _friend; } }

    public void Refresh(SocialAPI.Friend friend)
    {
        if (friend == null)
        {
            root.SetActive(false);
            return;
        }

        root.SetActive(true);

        _friend = friend;
        // A squad_id of 0 shows the plain name; any other value shows the name-with-badge group
        // instead.
        badgeWithPlayerGroup.SetActive(friend.squad_id != 0);

        playerName.gameObject.SetActive(friend.squad_id == 0);
        // The badge is initialized even for friends without a squad, while its group is hidden.
        badge.InitWithBadge(friend.squad_badge);
        badge.SetScale(ConfigConstants.badge_scroll_scale);
        playerName.text = friend.name;
        playerNameWithBadge.text = friend.name;
        squadName.text = friend.squad_name;
        levelCounter.text = TextHelper.ToDigitNumber(friend.level);
        fameCounter.text = TextHelper.ToDigitNumber(friend.fame);
        squadLvl.text = TextHelper.ToDigitNumber(friend.squad_lvl);

        UpdateFriendPic(friend);
    }

    private void UpdateFriendPic(SocialAPI.Friend friend)
    {
        //Проверяем картинка уже существует или еще надо запращивать
        if (friend.pic_texture != null)
        {
            // A cached texture is used directly and no request is made.
            photo.texture = friend.pic_texture;
        }
        else
        {
            //обновляем картинку друга из API
            MonoSingleton<SocialAPI_FriendPictureLoader>.get.UpdateFriendPic(friend.name,
                                                                  (int)photo.rectTransform.sizeDelta.x,
                                                                  (int)photo.rectTransform.sizeDelta.y,
                                                                  delegate (Texture2D res, string friendName)
                                                                  {
                                                                      //убеждаемся, что картинка, вернувшаяся из сервиса предназначена какраз для этого виджета
                                                                      if(photo == null || photo.texture == null)
                                                                      {
                                                                          // When the RawImage is gone or has no texture at
                                                                          // all, neither the result nor defaultImage is
                                                                          // applied.
                                                                          return;
                                                                      }

                                                                      // The slot may have been refreshed with another
                                                                      // friend before the request finished; a name
                                                                      // mismatch discards the picture.
                                                                      if (_friend == null || friendName != _friend.name)
                                                                            res = null; //иначе подставит картинку от друга

                                                                      // defaultImage covers a missing or discarded result;
                                                                      // if it is also unset, the old texture stays.
                                                                      if (res != null)
                                                                          photo.texture = res;
                                                                      else if (defaultImage != null)
                                                                            photo.texture = defaultImage;
                                                                  }
                                                                  );
        }
    }
}
