/*
 * Keeps a squad building's badge in step with squad info and reads the squad donation figures from
 * LibModel. It also decides the hint bubble from the request state and whether the squad is full.
 * The handler is subscribed in AfterInstantiate and unsubscribed in Clear, so the two calls must
 * pair. Request timing is in server seconds: GetLastRequestTime is the stored request_at minus the
 * current server time. It is positive while a request is still running and negative once it has
 * expired. RaiseRequestExpired uses this to fire RequestExpiredCallback once per request.
 */
using System.Collections.Generic;
using UnityEngine;

public class SquadBuilderMapObject : BuilderMapObject
{
	public Callback RequestExpiredCallback;

	/// <summary>
	/// -1 means no expiry has been reported yet. Otherwise it holds the request_at value whose
	/// expiry was already reported.
	/// </summary>
	private int _requestExpiredCalled = -1;

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		// LibModel may not exist yet, so the subscription is skipped in that case. Clear makes the
		// same check before unsubscribing.
		if (ClassSingleton<LibModel>.isInstantinated)
		{
			ClassSingleton<LibModel>.get.SquadInfoChanged += SquadInfoChangedHandler;
		}
	}

	public override void Clear()
	{
		base.Clear();
		if (ClassSingleton<LibModel>.isInstantinated)
		{
			ClassSingleton<LibModel>.get.SquadInfoChanged -= SquadInfoChangedHandler;
		}
	}

	private void SquadInfoChangedHandler()
	{
		RefreshBadge(GameObject);
	}

	public static void RefreshBadge(GameObject squadObject)
	{
		if (!(squadObject == null))
		{
			BadgeRTTController component = squadObject.GetComponent<BadgeRTTController>();
			if (!(component == null))
			{
				component.RenderToTextureBadge();
			}
		}
	}

	public static bool AtLeastSquadLevelOneBuilt()
	{
		return ClassSingleton<LibModel>.get.Get("user", "squad", "built") > 0;
	}

	public static int SquadDonateLimit()
	{
		return ClassSingleton<LibModel>.get.GetOurOrVisitValue("user", "squad", "donate_limit");
	}

	public static int SquadDonateLimitSquadwar()
	{
		return ClassSingleton<LibModel>.get.GetOurOrVisitValue("squad_army_sw", "donate_limit", "total");
	}

	public static int SquadCurrentArmyHousingSpace()
	{
		return GetCurrentSquadHousingSpace(false);
	}

	public static int SquadCurrentArmyHousingSpaceSquadwar()
	{
		return GetCurrentSquadHousingSpace(true);
	}

	private static int GetCurrentSquadHousingSpace(bool squadWar)
	{
		// In Visit state the online data is read under the fixed visit key instead of the current
		// user's id.
		string uid = ((MonoSingleton<App>.get.AppState != AppState.Visit) ? MonoSingleton<UserInfo>.get.uniqueIdentifier : "__VISIT_UID__");
		OnlineStateManager.OnlineAndVersion online = OnlineStateManager.Instance.GetOnline(uid);
		if (online == null)
		{
			return 0;
		}
		Dictionary<string, int> units = online.GetUnits(squadWar);
		if (units == null)
		{
			return 0;
		}
		int num = 0;
		// Keys are unit codes stored as strings and values are counts. An entry with a non-numeric
		// key is skipped, and a unit with no config adds nothing. For example, code 12 with
		// HousingSpace 5 and count 3 adds 15.
		foreach (KeyValuePair<string, int> item in units)
		{
			int result;
			if (!int.TryParse(item.Key, out result))
			{
				continue;
			}
			int result2;
			if (!int.TryParse(item.Value.ToString(), out result2))
			{
				continue;
			}
			Dictionary<string, object> configAllUnitsByCode = LibProcessor.GetConfigAllUnitsByCode(result);
			if (configAllUnitsByCode != null)
			{
				num += (int)DictionaryUtils.GetValueOrDefault(configAllUnitsByCode, "HousingSpace", 0) * result2;
			}
		}
		return num;
	}

	public static int LastDonateRequest()
	{
		return ClassSingleton<LibModel>.get.Get("user", "squad", "request_at");
	}

	public override void UpdateHintBubble()
	{
		// The bubble shows only when all of these hold: the tutorial is done, the user is in a
		// squad, there is no active request or the squad is full, the object is not selected or
		// under construction, the app is in Builder mode, and the transform exists. Otherwise any
		// existing bubble goes back to the pool.
		if (ClassSingleton<LibModel>.get.TutorialCompleted() && ClassSingleton<LibModel>.get.squadId != 0 && (!HasActiveRequestAndNormalState() || Full()) && !Selected && !(base.ObjState is BuildingProcessState) && MonoSingleton<App>.get.AppState == AppState.Builder && base.ObjectTransform != null)
		{
			if (!RequestAndSetupHintBubble())
			{
				return;
			}
			HintBubble component = _hintBubble.GetComponent<HintBubble>();
			// Being full takes priority over the request prompt.
			if (Full())
			{
				component.UpdateHint(GlobalConstants.BubblesStrings.Full, string.Empty);
			}
			else
			{
				component.UpdateHint(GlobalConstants.BubblesStrings.Request, "request");
			}
		}
		else if (_hintBubble != null)
		{
			ReturnHintBubbleToPool();
		}
	}

	public bool HasActiveRequestAndNormalStateAndSameSquad()
	{
		OnlineStateManager.OnlineAndVersion online = OnlineStateManager.Instance.GetOnline(MonoSingleton<UserInfo>.get.uniqueIdentifier);
		// This adds one check to HasActiveRequestAndNormalState: the online "dnts"/"sid" value
		// (default 0) must equal our squad's id.
		return HasActiveRequestAndNormalState() && ClassSingleton<LibModel>.get.OurSquadBasicInfo != null && online != null && online.ReadOnlineState("dnts", "sid", 0) == ClassSingleton<LibModel>.get.OurSquadBasicInfo.id;
	}

	public bool HasActiveRequestAndNormalState()
	{
		int lastRequestTime = GetLastRequestTime();
		// The state check uses OR, so having at least one squad level built is enough even when
		// the object's state is not normal.
		return (ObjStateIsNormal() || AtLeastSquadLevelOneBuilt()) && lastRequestTime > 0 && ClassSingleton<LibModel>.get.IsInSquad;
	}

	public bool Full()
	{
		int num = SquadDonateLimit();
		int num2 = SquadCurrentArmyHousingSpace();
		// The squad counts as full when donated housing space meets or exceeds the limit. With a
		// limit of 20, a space of 20 is already full.
		return num2 >= num;
	}

	public string SendDonateRequest(string message, bool squadWar)
	{
		SendRequestAction sendRequestAction = new SendRequestAction(Code, State, ObjectId, message, squadWar);
		// The first Execute result is treated as an error message. Only when it is null or empty
		// does Execute run again with false as its first argument, and the sent-confirmation
		// string is returned. Otherwise that message is returned and the second call is skipped.
		string text = sendRequestAction.Execute(true, true, true, true);
		if (string.IsNullOrEmpty(text))
		{
			sendRequestAction.Execute(false, true, true, true);
			return GlobalConstants.FormSelectedObjectConstants.DonateRequestSent;
		}
		return text;
	}

	public float RequestTimePercent
	{
		get
		{
			// This is the remaining request time divided by donate_req_time, clamped to 0..1. With
			// 30 of 120 seconds left it gives 0.25. An expired request, with negative time left,
			// gives 0.
			return Mathf.Clamp01((float)GetLastRequestTime() / float.Parse(Properties["donate_req_time"].ToString()));
		}
	}

	public void RaiseRequestExpired()
	{
		int num = LastDonateRequest();
		// If expiry was already reported for this same request_at value, nothing is fired again.
		if (_requestExpiredCalled != -1 && _requestExpiredCalled == num)
		{
			return;
		}
		// Only a negative remaining time counts as expired. Exactly 0 does not.
		if (GetLastRequestTime() < 0)
		{
			_requestExpiredCalled = num;
			if (RequestExpiredCallback != null)
			{
				RequestExpiredCallback();
			}
		}
	}

	public int GetLastRequestTime()
	{
		return LastDonateRequest() - MonoSingleton<SyncQueue>.get.serverTimeSec;
	}
}
