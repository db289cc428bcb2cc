/*
 * A map tool that opens the leaderboard form and fills its three sheets: top players, top squads
 * and friends. When the form reports a sheet change, it asks TopHelper for player or squad data,
 * or binds friends through SocialAPI, and fills the sheet in the callback. Server rows become
 * TopPlayersItem or SquadInfo lists, and player lists are re-ranked locally after the current
 * user's row is overwritten with local fame, level and squad data. A user outside the top 100 gets
 * either a separator plus an estimated row, or the server's excerpt section. The tool also
 * refreshes the squad-challenge countdown on each builder timer tick and turns row actions (visit,
 * attack, view squad, invite) into actions or child tools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TopTool : ToolBase
{
	/// <summary>
	/// Sheet selected when the form is first set up; SetupFormTop applies it, and it defaults to
	/// TopSquads.
	/// </summary>
	private UIFormTop.SheetType _sheet;

	public TopTool(MapView view, UIFormTop.SheetType sheet = UIFormTop.SheetType.TopSquads)
		: base(view)
	{
		_sheet = sheet;
	}

	/// <summary>
	/// Subscribed to the form's sheet-change event. The players and squads sheets are filled only
	/// after TopHelper's request calls back. The friends sheet starts its own SocialAPI bind.
	/// </summary>
	private void CurrentSheetHandler(UIEventArgs args)
	{
		UIFormTop form = GetForm<UIFormTop>();
		if (form == null)
		{
			return;
		}
		if (form.CurrentSheet == UIFormTop.SheetType.TopPlayers)
		{
			MonoSingleton<TopHelper>.Get().GetTop(delegate
			{
				FillTopPlayersForm();
			});
		}
		else if (form.CurrentSheet == UIFormTop.SheetType.TopSquads)
		{
			MonoSingleton<TopHelper>.Get().GetSquadsTop(delegate
			{
				FillTopSquads();
			});
		}
		else if (form.CurrentSheet == UIFormTop.SheetType.TopFriends)
		{
			FillFriendsTop(form);
		}
	}

	/// <summary>
	/// Adds the current user to SocialAPI's friend list before binding, so the user is ranked among
	/// friends. In the bind callback it dedupes the list, converts and sorts it, and pushes it to
	/// the form. The callback does nothing once the tool is being destroyed.
	/// </summary>
	public void FillFriendsTop(UIFormTop form)
	{
		if (!(form == null))
		{
			AddMeToSocialApiFriends();
			form.TopFriendsLoadingText.gameObject.SetActive(value: true);
			MonoSingleton<SocialAPI>.Get().bindFriends(delegate
			{
				if (!_isDestroying)
				{
					List<SocialAPI.Friend> list = MonoSingleton<SocialAPI>.Get().friends.Unique();
					List<TopPlayersItem> list2 = ConvertFriendsToTopPlayerItemDataType(list);
					form.UpdateTopFriendsScrollData(list2);
					// Takes out the entry that AddMeToSocialApiFriends put in, by matching the
					// user name.
					MonoSingleton<SocialAPI>.Get().RemoveFriendByName(MonoSingleton<UserInfo>.Get().userName);
				}
			});
		}
	}

	/// <summary>
	/// old_fame is copied only when the user appears in top100, so it stays at its default
	/// otherwise. Without a squad, the squad fields fall back to 0, null and an empty string.
	/// </summary>
	private void AddMeToSocialApiFriends()
	{
		SocialAPI.Friend friend = new SocialAPI.Friend();
		friend.name = MonoSingleton<UserInfo>.Get().userName;
		friend.level = MonoSingleton<UserInfo>.Get().level;
		friend.fame = MonoSingleton<UserInfo>.Get().fame;
		int index = InTop();
		if (index != -1)
		{
			TopHelper.TopResponse.TopData topData = MonoSingleton<TopHelper>.Get().TopPlayers.top100[index];
			friend.old_fame = topData.old_fame;
		}
		friend.fb_id = MonoSingleton<UserInfo>.Get().fb_id;
		friend.gc_id = MonoSingleton<UserInfo>.Get().gc_id;
		friend.squad_id = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.id : 0);
		friend.squad_badge = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.badge : null);
		friend.squad_name = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.name : string.Empty);
		friend.squad_lvl = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.lvl : 0);
		MonoSingleton<SocialAPI>.Get().AddFriend(friend);
	}

	/// <summary>
	/// A null or empty input gives an empty list. The user's own row is refreshed from local data
	/// before sorting, so its rank reflects current fame. The index returned by the sort is not
	/// needed here.
	/// </summary>
	private List<TopPlayersItem> ConvertFriendsToTopPlayerItemDataType(List<SocialAPI.Friend> friends)
	{
		List<TopPlayersItem> list = new List<TopPlayersItem>();
		if (friends == null || friends.Count == 0)
		{
			return list;
		}
		for (int i = 0; i < friends.Count; i++)
		{
			SocialAPI.Friend friend = friends[i];
			TopPlayersItem topPlayersItem = new TopPlayersItem();
			topPlayersItem.PlayerName = friend.name;
			topPlayersItem.Fame = friend.fame;
			topPlayersItem.OldFame = friend.old_fame;
			topPlayersItem.Level = friend.level;
			topPlayersItem.SquadId = friend.squad_id;
			topPlayersItem.SquadLevel = friend.squad_lvl;
			topPlayersItem.Badge = friend.squad_badge;
			topPlayersItem.CorpName = friend.squad_name;
			if (topPlayersItem.PlayerName == MonoSingleton<UserInfo>.Get().userName)
			{
				FillMeWithLastActualData(topPlayersItem);
			}
			list.Add(topPlayersItem);
		}
		// Array.Sort needs an array, so the list is copied out, sorted in place and copied back in
		// the new order.
		TopPlayersItem[] array = list.ToArray();
		SortTopPlayersItemsByFameAndGetMyIndex(array);
		list.Clear();
		list.AddRange(array);
		return list;
	}

	/// <summary>
	/// Leaves OldFame and SquadLevel as they came in, so the old-rank pass of the sort still uses
	/// the friend's stored old_fame.
	/// </summary>
	private void FillMeWithLastActualData(TopPlayersItem me)
	{
		me.PlayerName = MonoSingleton<UserInfo>.Get().userName;
		me.Fame = MonoSingleton<UserInfo>.Get().fame;
		me.Level = MonoSingleton<UserInfo>.Get().level;
		me.CorpName = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.name : string.Empty);
		me.Badge = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.badge : null);
		me.SquadId = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.id : 0);
	}

	/// <summary>
	/// Sorts twice. The first pass orders by OldFame, descending with ties broken by lower-cased
	/// name, and records OldPosition. The second pass orders by Fame and records Rank, with
	/// PositionChange = OldPosition - Rank, so a positive value means the row moved up. Example: A
	/// has fame 100 and old 80, B has fame 90 and old 95. The old order B, A gives B 1 and A 2. The
	/// new order A, B gives A Rank 1 (change +1) and B Rank 2 (change -1). Returns the sorted index
	/// of the row named as the current user, or -1, including for a null array.
	/// </summary>
	public static int SortTopPlayersItemsByFameAndGetMyIndex(TopPlayersItem[] listForSort, int startRank = 0)
	{
		int result = -1;
		if (listForSort == null)
		{
			return result;
		}
		Array.Sort(listForSort, (TopPlayersItem p1, TopPlayersItem p2) => (p1.OldFame != p2.OldFame) ? ((p1.OldFame >= p2.OldFame) ? (-1) : 1) : p1.PlayerName.ToLower().CompareTo(p2.PlayerName.ToLower()));
		for (int num = 0; num < listForSort.Length; num++)
		{
			// A startRank of 0 numbers rows from 1. Any other value numbers them from startRank
			// itself.
			listForSort[num].OldPosition = ((startRank != 0) ? (num + startRank) : (num + 1));
		}
		Array.Sort(listForSort, (TopPlayersItem p1, TopPlayersItem p2) => (p1.Fame != p2.Fame) ? ((p1.Fame >= p2.Fame) ? (-1) : 1) : p1.PlayerName.ToLower().CompareTo(p2.PlayerName.ToLower()));
		for (int i = 0; i < listForSort.Length; i++)
		{
			TopPlayersItem topPlayersItem = listForSort[i];
			topPlayersItem.Rank = ((startRank != 0) ? (i + startRank) : (i + 1));
			topPlayersItem.PositionChange = topPlayersItem.OldPosition - topPlayersItem.Rank;
			if (topPlayersItem.PlayerName == MonoSingleton<UserInfo>.Get().userName)
			{
				result = i;
			}
		}
		return result;
	}

	/// <summary>
	/// With squad rows present, it fills the list and runs TimerHandler at once so the countdown
	/// shows without waiting for a tick. Otherwise it shows the coming-soon label in the loading
	/// text.
	/// </summary>
	private void FillTopSquads()
	{
		SetupUIForm<UIFormTop>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormTop formInstance = p.GetFormInstance<UIFormTop>();
			if (formInstance != null)
			{
				if (MonoSingleton<TopHelper>.Get().TopSquads != null && MonoSingleton<TopHelper>.Get().TopSquads.top500 != null && MonoSingleton<TopHelper>.Get().TopSquads.top500.Length > 0)
				{
					formInstance.UpdateSquadInfoData(ConvertTopSquadsResponseDataToSquadInfoDataType(MonoSingleton<TopHelper>.Get().TopSquads));
					TimerHandler();
				}
				else
				{
					formInstance.TopSquadsLoadingText.gameObject.SetActive(value: true);
					formInstance.TopSquadsLoadingText.text = GlobalConstants.FormTopConstants.SquadAreComingSoonLabel;
				}
			}
		});
	}

	/// <summary>
	/// The plain top-100 view is used when the server sent no excerpt, or when the user's fame
	/// reaches the last top-100 row. Otherwise the excerpt section is appended below the top 100.
	/// </summary>
	private void FillTopPlayersForm()
	{
		if (MonoSingleton<TopHelper>.Get().TopPlayers == null)
		{
			UpdatePlayersScrollWithEmpty();
		}
		else
		{
			SetupUIForm<UIFormTop>(delegate(UIFormProxy p, UIEventArgs a)
			{
				UIFormTop formInstance = p.GetFormInstance<UIFormTop>();
				if (formInstance != null)
				{
					if (MonoSingleton<TopHelper>.Get().TopPlayers.top_excerpt == null || IsMyFameBiggerOrEqualThanLastTop100PlayersFame())
					{
						GenerateTopPlayersListAndUpdateTopPlayersScroll(formInstance);
					}
					else
					{
						GenerateTopPlayersListWithExcerptSection(formInstance);
					}
				}
			});
		}
	}

	private void UpdatePlayersScrollWithEmpty()
	{
		SetupUIForm<UIFormTop>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormTop formInstance = p.GetFormInstance<UIFormTop>();
			if (formInstance != null)
			{
				formInstance.UpdateTopPlayersData((List<TopPlayersItem>)null);
			}
		});
	}

	/// <summary>
	/// Treats the last top100 element as the lowest fame in the list. Missing or empty data counts
	/// as not reaching it.
	/// </summary>
	private bool IsMyFameBiggerOrEqualThanLastTop100PlayersFame()
	{
		if (MonoSingleton<TopHelper>.Get().TopPlayers == null || MonoSingleton<TopHelper>.Get().TopPlayers.top100 == null || MonoSingleton<TopHelper>.Get().TopPlayers.top100.Length == 0)
		{
			return false;
		}
		TopHelper.TopResponse.TopData topData = MonoSingleton<TopHelper>.Get().TopPlayers.top100[MonoSingleton<TopHelper>.Get().TopPlayers.top100.Length - 1];
		return topData.fame <= MonoSingleton<UserInfo>.Get().fame;
	}

	/// <summary>
	/// Handles three cases. If the user is in top100, that server row is overwritten with local
	/// values. If the user is absent but has more fame than the last row, an extra row is appended
	/// and sorted in. If the user is absent and has no more fame than the last row, a separator and
	/// an estimated row are appended after the list.
	/// </summary>
	private void GenerateTopPlayersListAndUpdateTopPlayersScroll(UIFormTop form)
	{
		if (form == null)
		{
			return;
		}
		List<TopPlayersItem> list = new List<TopPlayersItem>();
		if (MonoSingleton<TopHelper>.Get().TopPlayers == null || MonoSingleton<TopHelper>.Get().TopPlayers.top100 == null || MonoSingleton<TopHelper>.Get().TopPlayers.top100.Length == 0)
		{
			UpdatePlayersScrollWithEmpty();
			return;
		}
		TopHelper.TopResponse.TopData[] top = MonoSingleton<TopHelper>.Get().TopPlayers.top100;
		TopHelper.TopResponse.TopData me = null;
		bool flag = false;
		int num = InTop();
		bool test = false;
		if (num != -1)
		{
			// Writes into TopHelper's cached top100 array, so the overwritten values stay there
			// for later reads.
			FillMeWithLastActualData(top[num]);
		}
		else
		{
			TopHelper.TopResponse.TopData topData = top[top.Length - 1];
			if (topData.fame < MonoSingleton<UserInfo>.Get().fame)
			{
				me = new TopHelper.TopResponse.TopData();
				FillMeWithLastActualData(me);
				// Setting old_fame equal to fame keeps the new row from looking like a jump when
				// the first sort pass orders by OldFame. The position fields are reset again after
				// sorting.
				me.old_fame = me.fame;
				test = true;
			}
			else
			{
				flag = true;
			}
		}
		// The extra row, when present, takes the last slot and is converted without the squads
		// dictionary. Its squad fields are filled later by FillMySquadInfoDataByLastActualData.
		TopPlayersItem[] array = ConvertTop100ToTopPlayersItemList(MonoSingleton<TopHelper>.Get().TopPlayers, MonoSingleton<TopHelper>.Get().TopPlayers.top100, me);
		num = SortTopPlayersItemsByFameAndGetMyIndex(array);
		list.AddRange(array);
		// A user who newly enters the list shows no movement. OldPosition is set to the new Rank
		// and the change to 0.
		if (test && num != -1)
		{
			TopPlayersItem topPlayersItem = list[num];
			topPlayersItem.OldPosition = topPlayersItem.Rank;
			topPlayersItem.PositionChange = 0;
		}
		if (flag)
		{
			TopPlayersItem stub = GetStub();
			list.Add(stub);
			stub.Index = list.Count - 1;
			TopPlayersItem meFake = GetMeFake();
			list.Add(meFake);
			meFake.Index = list.Count - 1;
			// MyIndex then points at the estimated row, which sits after the separator. For 100
			// rows, the separator has index 100 and the user's row 101.
			num = meFake.Index;
		}
		form.MyIndex = num;
		if (num != -1)
		{
			// Squad name, badge and id come from the local model, because the server row may
			// predate a squad change.
			FillMySquadInfoDataByLastActualData(list[num]);
		}
		form.UpdateTopPlayersData(list);
	}

	/// <summary>
	/// Builds the top 100 list, a separator, then the excerpt rows around the user. The user's
	/// excerpt row is refreshed from local data. If local fame differs from the server's, only the
	/// excerpt is re-sorted, starting from the first excerpt row's rank. Example: an excerpt with
	/// places 250 to 260 is re-ranked as 250 to 260 in the new fame order.
	/// </summary>
	private void GenerateTopPlayersListWithExcerptSection(UIFormTop form)
	{
		if (form == null)
		{
			return;
		}
		if (MonoSingleton<TopHelper>.Get().TopPlayers == null || MonoSingleton<TopHelper>.Get().TopPlayers.top100 == null || MonoSingleton<TopHelper>.Get().TopPlayers.top100.Length == 0 || MonoSingleton<TopHelper>.Get().TopPlayers.top_excerpt == null)
		{
			UpdatePlayersScrollWithEmpty();
			return;
		}
		TopPlayersItem[] array = ConvertTop100ToTopPlayersItemList(MonoSingleton<TopHelper>.Get().TopPlayers, MonoSingleton<TopHelper>.Get().TopPlayers.top100, null);
		SortTopPlayersItemsByFameAndGetMyIndex(array);
		List<TopPlayersItem> list = new List<TopPlayersItem>();
		list.AddRange(array);
		TopPlayersItem stub = GetStub();
		list.Add(stub);
		stub.Index = list.Count - 1;
		int num = InTop(inExcerptSection: true);
		bool flag = false;
		if (num != -1)
		{
			TopHelper.TopResponse.TopData topData = MonoSingleton<TopHelper>.Get().TopPlayers.top_excerpt[num];
			flag = (topData.fame != MonoSingleton<UserInfo>.Get().fame);
			FillMeWithLastActualData(topData);
		}
		TopPlayersItem[] array2 = ConvertTop100ToTopPlayersItemList(MonoSingleton<TopHelper>.Get().TopPlayers, MonoSingleton<TopHelper>.Get().TopPlayers.top_excerpt, null);
		if (flag)
		{
			// GetFirstPlayerRankValue reads the server place of the first row before sorting, so
			// the re-sort keeps the excerpt's rank range.
			SortTopPlayersItemsByFameAndGetMyIndex(array2, GetFirstPlayerRankValue(array2));
		}
		// Excerpt Index values continue after the separator. With 100 top rows, the separator is
		// index 100 and the excerpt starts at 101.
		SetupIndexesInTopList(array2, list.Count);
		list.AddRange(array2);
		// FindIndex returns the first row whose name matches the user, or -1 when none does.
		num = list.FindIndex((TopPlayersItem el) => el.PlayerName == MonoSingleton<UserInfo>.Get().userName);
		form.MyIndex = num;
		form.UpdateTopPlayersData(list);
	}

	/// <summary>
	/// Returns 0 for a null or empty array, which the sort treats as numbering from 1.
	/// </summary>
	private static int GetFirstPlayerRankValue(TopPlayersItem[] top)
	{
		int result = 0;
		if (top != null && top.Length > 0)
		{
			result = top[0].Rank;
		}
		return result;
	}

	private static void SetupIndexesInTopList(TopPlayersItem[] data, int indexInTopList)
	{
		for (int i = 0; i < data.Length; i++)
		{
			TopPlayersItem topPlayersItem = data[i];
			topPlayersItem.Index = indexInTopList;
			indexInTopList++;
		}
	}

	private void FillMySquadInfoDataByLastActualData(TopPlayersItem me)
	{
		me.CorpName = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.name : string.Empty);
		me.Badge = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.badge : null);
		me.SquadId = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.id : 0);
	}

	/// <summary>
	/// Returns the user's index in top100, or in top_excerpt when asked, or -1 when the data or
	/// that array is missing.
	/// </summary>
	private int InTop(bool inExcerptSection = false)
	{
		if (MonoSingleton<TopHelper>.Get().TopPlayers == null)
		{
			return -1;
		}
		TopHelper.TopResponse.TopData[] top = ((!inExcerptSection) ? MonoSingleton<TopHelper>.Get().TopPlayers.top100 : MonoSingleton<TopHelper>.Get().TopPlayers.top_excerpt);
		if (top == null)
		{
			return -1;
		}
		return FindMyIndexInTop(top);
	}

	/// <summary>
	/// Compares names exactly, case-sensitively, and returns the first match.
	/// </summary>
	private static int FindMyIndexInTop(TopHelper.TopResponse.TopData[] top)
	{
		TopHelper.TopResponse.TopData topData = null;
		for (int i = 0; i < top.Length; i++)
		{
			topData = top[i];
			if (MonoSingleton<UserInfo>.Get().userName == topData.name)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// When a row for the user is passed, the array is one longer than the server rows and that row
	/// fills the last slot. Rank and OldPosition keep the server places until a sort overwrites
	/// them.
	/// </summary>
	private TopPlayersItem[] ConvertTop100ToTopPlayersItemList(TopHelper.TopResponse topResponse, TopHelper.TopResponse.TopData[] top, TopHelper.TopResponse.TopData me)
	{
		int num = ((me != null) ? (top.Length + 1) : top.Length);
		TopPlayersItem[] array = new TopPlayersItem[num];
		for (int i = 0; i < top.Length; i++)
		{
			TopPlayersItem topPlayersItem = ConvertTopDataItemToTopPlayersItem(top[i], topResponse.squads);
			array[i] = topPlayersItem;
		}
		if (me != null)
		{
			array[array.Length - 1] = ConvertTopDataItemToTopPlayersItem(me);
		}
		return array;
	}

	/// <summary>
	/// Builds the user's row for a user outside the top 100. The rank is -1 at zero fame; otherwise
	/// TopHelper estimates a place from fame. OldPosition equals Rank, so no movement is shown.
	/// </summary>
	private TopPlayersItem GetMeFake()
	{
		TopPlayersItem topPlayersItem = new TopPlayersItem();
		if (MonoSingleton<UserInfo>.Get().fame == 0)
		{
			topPlayersItem.Rank = -1;
		}
		else
		{
			topPlayersItem.Rank = MonoSingleton<TopHelper>.Get().EvaluatePlaceOnTopCurve(MonoSingleton<UserInfo>.Get().fame);
		}
		topPlayersItem.PlayerName = MonoSingleton<UserInfo>.Get().userName;
		topPlayersItem.Fame = MonoSingleton<UserInfo>.Get().fame;
		topPlayersItem.Level = MonoSingleton<UserInfo>.Get().level;
		topPlayersItem.CorpName = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.name : string.Empty);
		topPlayersItem.Badge = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.badge : null);
		topPlayersItem.SquadId = ((ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null) ? ClassSingleton<LibModel>.Get().OurSquadBasicInfo.id : 0);
		topPlayersItem.OldPosition = topPlayersItem.Rank;
		topPlayersItem.PositionChange = 0;
		return topPlayersItem;
	}

	/// <summary>
	/// Separator row between sections; the caller sets its Index after adding it.
	/// </summary>
	private TopPlayersItem GetStub()
	{
		TopPlayersItem topPlayersItem = new TopPlayersItem();
		topPlayersItem.IsSeparator = true;
		return topPlayersItem;
	}

	/// <summary>
	/// Overwrites only name, fame and level. old_fame and the places keep their server values, so
	/// old rank and movement still come from server data.
	/// </summary>
	private void FillMeWithLastActualData(TopHelper.TopResponse.TopData me)
	{
		me.name = MonoSingleton<UserInfo>.Get().userName;
		me.fame = MonoSingleton<UserInfo>.Get().fame;
		me.lvl = MonoSingleton<UserInfo>.Get().level;
	}

	/// <summary>
	/// Returns null when no squad rows exist. Squad name, badge and level are looked up by squad_id
	/// as a string key; when no match is found, those fields keep their defaults.
	/// </summary>
	public SyncData.SquadInfo[] ConvertTopSquadsResponseDataToSquadInfoDataType(TopHelper.TopSquadsResponse topSquads)
	{
		if (topSquads == null || topSquads.top500 == null || topSquads.top500.Length == 0)
		{
			return null;
		}
		List<SyncData.SquadInfo> list = new List<SyncData.SquadInfo>();
		for (int i = 0; i < topSquads.top500.Length; i++)
		{
			TopHelper.TopSquadsResponse.TopData topData = topSquads.top500[i];
			SyncData.SquadInfo squadInfo = new SyncData.SquadInfo();
			squadInfo.id = topData.squad_id;
			squadInfo.members_count = topData.members_count;
			squadInfo.total_fame = topData.total_fame;
			squadInfo.place = topData.place;
			squadInfo.old_place = topData.old_place;
			TopHelper.SquadInfo squadInfo2 = ((topSquads.squads != null) ? DictionaryUtils.GetValueOrDefault(topSquads.squads, topData.squad_id.ToString(), null) : null);
			if (squadInfo2 != null)
			{
				squadInfo.badge = squadInfo2.badge;
				squadInfo.name = squadInfo2.name;
				squadInfo.lvl = squadInfo2.lvl;
			}
			list.Add(squadInfo);
		}
		return list.ToArray();
	}

	public TopPlayersItem ConvertTopDataItemToTopPlayersItem(TopHelper.TopResponse.TopData item, Dictionary<string, TopHelper.SquadInfo> squadsData = null)
	{
		TopPlayersItem topPlayersItem = new TopPlayersItem();
		topPlayersItem.PlayerName = item.name;
		topPlayersItem.Fame = item.fame;
		topPlayersItem.OldFame = item.old_fame;
		topPlayersItem.Level = item.lvl;
		topPlayersItem.Rank = item.place;
		topPlayersItem.OldPosition = item.old_place;
		// Positive means the row moved up. Example: old_place 12 and place 9 give +3.
		topPlayersItem.PositionChange = item.old_place - item.place;
		topPlayersItem.SquadId = item.squad_id;
		TopHelper.SquadInfo squadInfo = ((squadsData != null) ? DictionaryUtils.GetValueOrDefault(squadsData, item.squad_id.ToString(), null) : null);
		if (squadInfo != null)
		{
			topPlayersItem.Badge = squadInfo.badge;
			topPlayersItem.CorpName = squadInfo.name;
			topPlayersItem.SquadLevel = squadInfo.lvl;
		}
		return topPlayersItem;
	}

	/// <summary>
	/// Only the UIFormTop type name is handled. The proxy is registered, given SetupFormTop as its
	/// setup callback, then set up and shown.
	/// </summary>
	public override void AddForm(string type)
	{
		if (type == typeof(UIFormTop).Name)
		{
			UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormTop));
			AddFormProxy(formProxy);
			formProxy.SetupWithNullParam(SetupFormTop, false);
			formProxy.SetupForm(true);
			formProxy.ShowOrHide(true, string.Empty, null, null);
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormTop).Name);
	}

	public override void RemoveAllForms()
	{
		CloseFormProxy(GetFormProxy(typeof(UIFormTop)));
	}

	/// <summary>
	/// Wires every form event to its handler, takes the user's top100 index as the initial MyIndex,
	/// and applies the chosen sheet before the widgets update.
	/// </summary>
	private void SetupFormTop(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormTop formInstance = proxy.GetFormInstance<UIFormTop>();
		if (formInstance == null)
		{
			return;
		}
		Subscribe(formInstance.OnCloseEvent, CloseHandler);
		Subscribe(formInstance.OnVisitEvent, OnVisit);
		Subscribe(formInstance.OnAttackEvent, OnAttack);
		Subscribe(formInstance.OnViewSquadEvent, ViewSquadHandler);
		Subscribe(formInstance.InviteToSquadEvent, InviteToSquadHandler);
		Subscribe(formInstance.LeaderBoardEvent, LeaderBoardHandler);
		Subscribe(formInstance.CurrentSheetChangedEvent, CurrentSheetHandler);
		Subscribe(formInstance.NotInSquadMessageEvent, NotInSquadMessage);
		Subscribe(formInstance.NotInTopSquadsMessageEvent, NotInTopSquadsMessage);
		formInstance.MyIndex = InTop();
		formInstance.CurrentSheet = _sheet;
		formInstance.UpdateWidgets();
	}

	private void NotInSquadMessage(UIEventArgs args)
	{
		ShowMessage(L10N.GetLocalizedL10NInfo("squad_not_in_squad_msg", false), MessageDetailsType.Critical);
	}

	private void NotInTopSquadsMessage(UIEventArgs args)
	{
		ShowMessage(GlobalConstants.DialogStrings.YourSquadIsNotInTop, MessageDetailsType.Critical);
	}

	/// <summary>
	/// Google events are hooked only when SocialAPI already exists. The view must be a
	/// BuilderMapView, because the as-cast result is used directly.
	/// </summary>
	protected override void Initialize()
	{
		if (MonoSingleton<SocialAPI>.isInstantinated)
		{
			SocialAPI.gcFailEvent += GoogleFailedHandler;
			SocialAPI.gcInitializedEvent += GoogleInitializedHandler;
		}
		(base.View as BuilderMapView).BuilderTimer += TimerHandler;
	}

	/// <summary>
	/// Mirrors Initialize, so every handler added there is removed here under the same conditions.
	/// </summary>
	protected override void UnsubscribeToEvents()
	{
		if (MonoSingleton<SocialAPI>.isInstantinated)
		{
			SocialAPI.gcFailEvent -= GoogleFailedHandler;
			SocialAPI.gcInitializedEvent -= GoogleInitializedHandler;
		}
		(base.View as BuilderMapView).BuilderTimer -= TimerHandler;
	}

	/// <summary>
	/// Divides the server-time difference from started_at by 1000 and stores the result on
	/// TopSquads. It then shows the remaining time, clamped to 0 through total, and the elapsed
	/// fraction, clamped to 0 through 1. Example: with total 3600 and current 900, it shows 2700
	/// remaining at 0.25.
	/// </summary>
	private void TimerHandler()
	{
		if (!MonoSingleton<TopHelper>.isInstantinated || MonoSingleton<TopHelper>.Get().TopSquads == null)
		{
			return;
		}
		MonoSingleton<TopHelper>.Get().TopSquads.squad_challenge_current_time = (int)((MonoSingleton<SyncQueue>.Get().serverTime - MonoSingleton<TopHelper>.Get().TopSquads.started_at) / 1000);
		float percentage = Mathf.Clamp01((float)MonoSingleton<TopHelper>.Get().TopSquads.squad_challenge_current_time / (float)MonoSingleton<TopHelper>.Get().TopSquads.squad_challenge_total_time);
		SetupUIForm<UIFormTop>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormTop formInstance = p.GetFormInstance<UIFormTop>();
			if (formInstance != null && MonoSingleton<TopHelper>.isInstantinated && MonoSingleton<TopHelper>.Get().TopSquads != null)
			{
				formInstance.SetProgress(Mathf.Clamp(MonoSingleton<TopHelper>.Get().TopSquads.squad_challenge_total_time - MonoSingleton<TopHelper>.Get().TopSquads.squad_challenge_current_time, 0, MonoSingleton<TopHelper>.Get().TopSquads.squad_challenge_total_time), percentage);
			}
		});
	}

	/// <summary>
	/// The invite is sent only for a string parameter, when the helper allows inviting that name
	/// and the map has a squad object. Otherwise the invitation-sent message is shown.
	/// </summary>
	private void InviteToSquadHandler(UIEventArgs args)
	{
		string param;
		if (!UIEventArgsWithObj.GetParamString(args, out param))
		{
			return;
		}
		MapObject mapObject = base.View.FindSquad();
		if (InviteToSquadHelper.CanSendInvitation(param) && mapObject != null)
		{
			SquadInviteFriend action = new SquadInviteFriend(mapObject.Code, mapObject.State, mapObject.ObjectId, param);
			ExecuteAction(action);
		}
		else
		{
			ShowMessage(GlobalConstants.FormFriendsStrings.InvitationHasBeenSent, MessageDetailsType.Normal);
		}
	}

	/// <summary>
	/// Goes through SetupUIForm, so the timer is hidden only when the form instance exists.
	/// </summary>
	private void HideNextChallengeTimer()
	{
		SetupUIForm<UIFormTop>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormTop formInstance = p.GetFormInstance<UIFormTop>();
			if (formInstance != null)
			{
				formInstance.HideNextChallangeTimerProgress();
			}
		});
	}

	/// <summary>
	/// Goes through SetupUIForm, so the timer is shown only when the form instance exists.
	/// </summary>
	private void ShowNextChallengeTimer()
	{
		SetupUIForm<UIFormTop>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormTop formInstance = p.GetFormInstance<UIFormTop>();
			if (formInstance != null)
			{
				formInstance.ShowNextChallangeTimerProgress();
			}
		});
	}

	/// <summary>
	/// A successful Google sign-in redraws the form widgets.
	/// </summary>
	private void GoogleInitializedHandler(SocialAPI.User obj)
	{
		UpdateGoogleState();
	}

	/// <summary>
	/// A failed Google sign-in redraws the widgets as well, so the form reflects either outcome.
	/// </summary>
	private void GoogleFailedHandler(string obj)
	{
		UpdateGoogleState();
	}

	private void UpdateGoogleState()
	{
		SetupUIForm<UIFormTop>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormTop formInstance = p.GetFormInstance<UIFormTop>();
			if (formInstance != null)
			{
				formInstance.UpdateWidgets();
			}
		});
	}

	/// <summary>
	/// Starts a scan forced onto the named opponent. Only if the action runs does it show the
	/// loading blur and destroy this tool.
	/// </summary>
	private void OnAttack(UIEventArgs args)
	{
		string param;
		if (UIEventArgsWithObj.GetParamString(args, out param))
		{
			ScanAction scanAction = new ScanAction(1, null, 1, false);
			scanAction.SetForceOpponentNAME(param);
			if (ExecuteAction(scanAction))
			{
				MonoSingleton<App>.Get().SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, false, true, false);
				Destroy(false);
			}
		}
	}

	/// <summary>
	/// Visits the player named in the event parameter.
	/// </summary>
	private void OnVisit(UIEventArgs args)
	{
		string param;
		if (UIEventArgsWithObj.GetParamString(args, out param))
		{
			Visit(null, param, false, false, -1);
		}
	}

	/// <summary>
	/// With an SocialType.gc connection it opens the native leaderboard; without one it drops the
	/// chosen-account flag. Either way, the connection dialog is offered if needed.
	/// </summary>
	private void LeaderBoardHandler(UIEventArgs args)
	{
		if (MonoSingleton<SocialConnectionHelper>.Get().CheckConnection(SocialType.gc))
		{
			MonoSingleton<SocialAPI>.Get().showLeaderboardGUI();
		}
		else
		{
			MonoSingleton<SocialAPI>.Get().DropChosenAccountFlag();
		}
		MonoSingleton<SocialConnectionHelper>.Get().ShowConnectionDialogIfNeeded();
	}

	/// <summary>
	/// A null parameter means the user's own squad, taken from form.PlayerSquadId. An id of 0 means
	/// no squad, so nothing opens. Any child tool is removed first. The squad tool opens only when
	/// the active tool is a MainBuilderTool whose OpenLoginCheck passes.
	/// </summary>
	private void ViewSquadHandler(UIEventArgs args)
	{
		SyncData.SquadInfo param;
		UIEventArgsWithObj.GetParamT(args, out param);
		UIFormTop form = GetForm<UIFormTop>();
		if (form == null)
		{
			return;
		}
		int squadId;
		if (param == null)
		{
			if (form.PlayerSquadId == 0)
			{
				return;
			}
			squadId = form.PlayerSquadId;
		}
		else
		{
			squadId = param.id;
		}
		RemoveChildTool(stopAllJobs: false);
		if (base.View.ActiveTool != null && base.View.ActiveTool is MainBuilderTool && (base.View.ActiveTool as MainBuilderTool).OpenLoginCheck())
		{
			SquadInfoTool squadInfoTool = new SquadInfoTool(base.View, null, squadId, UIFormSquadInfo.Mode.View, UIFormSquadInfo.ContentType.Members);
			squadInfoTool.SetupTool();
			AddChildTool(squadInfoTool);
		}
	}

	/// <summary>
	/// Closing the form destroys this tool without stopping all jobs.
	/// </summary>
	private void CloseHandler(UIEventArgs args)
	{
		Destroy(stopAllJobs: false);
	}
}
