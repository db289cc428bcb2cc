/*
 * Queues unit donations. Each donation first reserves the unit through OnlineStateManager, which
 * returns a token, and is then sent over SmartFox while squad chat is available. SendActionToSF
 * sends at most one entry per call, always the oldest. If chat is not available, the entry stays
 * queued for a later call. ConfirmDonate releases a reserved patch by recipient and token, and
 * ResetDonateQueue releases all of them and empties the queue.
 */
using UnityEngine;
using System.Collections.Generic;

public class DonateData
{
	public string RecipientUid;
	public string RecipientName;
	public int UnitCode;
	public bool SquadWar;
	public int SquadWarId;
	public int Limit;
	public string Token;

	private static List<DonateData> RequestedDonateActions = new List<DonateData>();

	public static void EnqueueAction(string recipientUid, string recipientName, int unitCode, int limitToDonate, bool squadWar, int squadWarId)
	{
		// Squad-war and regular donations use different key strings, and for squad wars the last
		// key is null.
		var patchToken = OnlineStateManager.Instance.ReserveDonateUnit(
			MonoSingleton<UserInfo>.get.userName, 
            recipientUid, 
            unitCode,
			limitToDonate, 
            squadWar?"dntws":"dnts", 
            squadWar?"dntwu":"dntu",
			squadWar?null:"dntus");
		
		var data = new DonateData()
		{
			RecipientUid = recipientUid,
			SquadWar = squadWar,
			SquadWarId = squadWarId,
			Limit = limitToDonate,
			UnitCode = unitCode,
			RecipientName = recipientName,
			Token = patchToken
		};
		
		RequestedDonateActions.Add(data);
		
		// Only the head of the queue is sent, so while a backlog exists the new entry waits behind
		// older ones.
		SendActionToSF();
	}

	public static void SendActionToSF()
	{
		if (RequestedDonateActions.Count == 0)
		{
			return;
		}
		
		if (SmartFoxManager.isInstantinated && MonoSingleton<SmartFoxManager>.get.isSquadChatAvailable())
		{
			DonateData data = RequestedDonateActions[0];
			// The entry leaves the queue before sending, so this queue keeps no copy to send
			// again.
			RequestedDonateActions.Remove(data);
			
			MonoSingleton<SmartFoxManager>.get.SendUnitDonated(data.RecipientUid, data.RecipientName,
			                                         data.UnitCode.ToString(), data.Limit, data.Token, data.SquadWar);
		}
	}

	public static void ConfirmDonate(string recipientUid, string token)
	{
		OnlineStateManager.Instance.ResetPatch(recipientUid, token);
	}

	public static void ResetDonateQueue()
	{
		OnlineStateManager.Instance.ClearPatch();
		RequestedDonateActions.Clear();
	}
}
