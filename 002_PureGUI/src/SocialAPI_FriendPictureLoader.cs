/*
 * Hands friend profile pictures to callers as Texture2D through callbacks, caching each successful
 * picture by the friend's ident. A request finds the friend by name, answers from the pool if it
 * can, and otherwise starts a job that waits for GetFriendPic. GetFriendPic uses the friend's own
 * texture, downloads a resized image from the friend's URL, or gives null. Every path passes the
 * friend name back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using UnityEngine;

public class SocialAPI_FriendPictureLoader : MonoSingleton<SocialAPI_FriendPictureLoader>
{

	Dictionary<string, Texture2D> _texturesPool = new Dictionary<string, Texture2D>();


	public void UpdateFriendPic(string friendName, int pic_width, int pic_height, Action<Texture2D, string> cb)
	{
		GetFromPoolOrDownloadFriendPhoto(friendName, pic_width, pic_height, cb);
	}

	void GetFromPoolOrDownloadFriendPhoto(string friendName, int pic_width, int pic_height, Action<Texture2D, string> cb)
	{
		if (_texturesPool == null || string.IsNullOrEmpty(friendName))
		{
			cb(null, friendName); return;
		}

		// With duplicate names, Find returns the first match.
		var friend = SocialAPI.get.friends.Unique().Find(f => f.name == friendName);
		if (friend == null)
		{
			cb(null, friendName); return;
		}

		// The pool ignores the requested size, so a later call with other dimensions gets the
		// first cached texture.
		var pic = DictionaryUtils.GetValueOrDefault(_texturesPool, friend.ident, null);
		if (pic != null)
		{
			cb(pic, friendName);
		}
		else
		{
			Job.make(LoadAndSetPic(friend, pic_width, pic_height,
			                       delegate(Texture2D res)
			{
				// Null results stay uncached, so the next request tries again.
				if (res != null)
				{
					_texturesPool[friend.ident] = res;
				}

				cb(res, friendName);
			}));
		}
	}

	IEnumerator LoadAndSetPic(SocialAPI.Friend friend, int pic_width, int pic_height, Action<Texture2D> cb)
	{
		bool loading = true;
		// A callback that runs at once clears the flag before the loop, so the job ends
		// immediately.
		GetFriendPic(friend, pic_width, pic_height, delegate(Texture2D tex)
		{
			loading = false;
			if (cb != null) cb(tex);
		});
		
		while (loading) yield return null;
	}
	
	private void GetFriendPic(SocialAPI.Friend friend, int width, int height, Action<Texture2D> cb)
	{
		if (friend.pic_texture != null)
		{
			cb(friend.pic_texture);
		}
		else if (!String.IsNullOrEmpty(friend.pic_url))
		{
			TextureDownloadManager.DownloadElement scale = new TextureDownloadManager.DownloadElement();
			scale.url = friend.pic_url;
			scale.newWidth = width;
			scale.newHeight = height;
			TextureDownloadManager.get.Load(scale, cb);
		}
		else
		{
			cb(null);
		}
	}

	void DestroyAllPoolTextures()
	{
		var pool = _texturesPool.Values.ToList();
		for (int i = 0; i < pool.Count; i++)
		{
			var tex = pool[i];
			if (tex != null) Destroy(pool[i]);
		}
		
		_texturesPool.Clear();
	}

	void OnApplicationPause(bool pause)
	{
	}
}
