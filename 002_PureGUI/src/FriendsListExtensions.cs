/*
 * Reduces a friends list to one bound friend per name. Bound friends are grouped by name, and a
 * name with several entries keeps the first friend that has both an fb_id and a pic_url, else the
 * first with a gc_id, else the first with an fb_id.
 */
using System;
using System.Collections.Generic;
public static class FriendsListExtensions
{
    public static List<SocialAPI.Friend> Unique(this List<SocialAPI.Friend> friends)
    {
        Dictionary<string, List<SocialAPI.Friend>> buckets = new Dictionary<string, List<SocialAPI.Friend>>();
        foreach (SocialAPI.Friend friend in friends.FindAll((SocialAPI.Friend f) => f.IsBinded))
        {
            if (!buckets.ContainsKey(friend.name)) buckets.Add(friend.name, new List<SocialAPI.Friend>());
            buckets[friend.name].Add(friend);
        }
        List<SocialAPI.Friend> _friends = new List<SocialAPI.Friend>();
        foreach (KeyValuePair<string, List<SocialAPI.Friend>> bucket in buckets)
        {
            if (bucket.Value.Count == 1)
            {
                _friends.Add(bucket.Value[0]);
            }
            else
            {
                SocialAPI.Friend fb_friend = bucket.Value.Find((SocialAPI.Friend f) => !String.IsNullOrEmpty(f.fb_id));
                SocialAPI.Friend gc_friend = bucket.Value.Find((SocialAPI.Friend f) => !String.IsNullOrEmpty(f.gc_id));
                // For example, an fb entry without pic_url plus a gc entry yields the gc entry,
                // while a group with neither id is dropped.
                if (fb_friend != null && !String.IsNullOrEmpty(fb_friend.pic_url)) _friends.Add(fb_friend);
                else if (gc_friend != null) _friends.Add(gc_friend);
                else if (fb_friend != null) _friends.Add(fb_friend);
            }
        }
        return _friends;
    }
}
