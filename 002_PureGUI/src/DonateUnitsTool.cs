/*
 * Drives the unit-donation form for one chat donation request held in _message. Initialize
 * subscribes to server events, unit creation and online-state updates, and UnsubscribeToEvents
 * removes them. Each handler either refreshes the form through its proxy or closes the tool with
 * Destroy(false). A newer message for the same request replaces _message and rebuilds the unit
 * list, and a reached donation limit for that request closes the form. Clicking a unit enqueues a
 * donate action only while the request still allows donating and has room for it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DonateUnitsTool : ToolBase
{
    SyncData.ChatMessage	_message;

	public DonateUnitsTool(MapView view, SyncData.ChatMessage message) : base(view)
	{
		_message = message;
	}


	#region Implementing base functionality

	protected override void Initialize()
	{
		SmartFoxManager.onDonateLimitReached += DonateLimitReached;
		SmartFoxManager.onSquadWarDonateLimitReached += SquadWarDonateLimitReached;
		SmartFoxManager.onNewPublicMessage += NewMessageHandler;

		View.UnitCreatedCallback += UnitCreatedHandler;

		var bMapView = View as BuilderMapView;
		if (bMapView != null)
		{
			bMapView.OnlineUpdatedForUid += OnlineUpdatedHandler;
		}
	}

	protected override void UnsubscribeToEvents()
	{
		// The static server events are removed only while the SmartFoxManager instance exists, and
		// the online handler only while the builder view is not being destroyed.
		if (MonoSingleton<SmartFoxManager>.isInstantinated)
		{
			SmartFoxManager.onDonateLimitReached -= DonateLimitReached;
			SmartFoxManager.onSquadWarDonateLimitReached -= SquadWarDonateLimitReached;
			SmartFoxManager.onNewPublicMessage -= NewMessageHandler;
		}

		View.UnitCreatedCallback -= UnitCreatedHandler;

		var bMapView = View as BuilderMapView;
		if (bMapView != null && !bMapView.Destroying)
		{
			bMapView.OnlineUpdatedForUid -= OnlineUpdatedHandler;
		}
	}

	private void NewMessageHandler(SyncData.ChatMessage msg)
	{
		// Accepts only a strictly newer message for the same sender, squad-war flag and war id;
		// older or equal timestamps are ignored.
		if (msg.IsItSameRequest(_message.sender_uid, _message.is_squad_war, _message.squad_war_id) && msg.timestamp > _message.timestamp)
		{
			_message = msg;
			UpdateDonateForm();
		}
	}

	private void OnlineUpdatedHandler(string recipientUid)
	{
		// Reacts only when squad chat is available and the online update concerns the requester.
		if (!MonoSingleton<SmartFoxManager>.isInstantinated || !MonoSingleton<SmartFoxManager>.get.isSquadChatAvailable() || _message.sender_uid != recipientUid)
		{
			return;
		}

		UIFormProxy proxyDonateForm = GetFormProxy<UIFormDonateUnits>();
		if (proxyDonateForm == null)
		{
			return;
		}
		proxyDonateForm.Setup(RefreshDonateForm);
	}

	public void RefreshDonateForm(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormDonateUnits formInstance = proxy.GetFormInstance<UIFormDonateUnits>();
		if (formInstance != null)
		{
			if (_message.CanDonate())
			{
				// The second value is max_user_limit minus user_limit, for example 5 and 2 give 3;
				// once donating is no longer allowed the tool closes instead.
				formInstance.Refresh(_message.max_user_limit, _message.max_user_limit - _message.user_limit, _message.limit_left, _message.CanDonate(), GetOnlineUnitsInside(_message.is_squad_war, _message.sender_uid), _message);
			}
			else
			{
				Destroy(false);
			}
		}
	}

	private void UnitCreatedHandler(string unitCode)
	{
		UIFormProxy proxyDonateForm = GetFormProxy<UIFormDonateUnits>();
		if (proxyDonateForm == null)
		{
			return;
		}

		// The unit code travels in the event args because the callback receives only the proxy and
		// those args.
		proxyDonateForm.Setup(UnitCreatedUpdate, new UIEventArgsWithObj(null, unitCode));
	}

	private void UnitCreatedUpdate(UIFormProxy proxy, UIEventArgs args)
	{
		string unitCode;
		if (!UIEventArgsWithObj.GetParamString(args, out unitCode))
		{
			return;
		}

		UIFormDonateUnits formInstance = proxy.GetFormInstance<UIFormDonateUnits>();
		if (formInstance != null)
		{
			formInstance.RefreshOneUnit(unitCode, _message.limit_left, _message.CanDonate());
		}
	}

	private void DonateLimitReached(string recipientUid, string unit_code, string token)
	{
		DonateLimitReachedInternal(recipientUid, unit_code, false);
	}

	private void SquadWarDonateLimitReached(string recipientUid, string unit_code, string token)
	{
		DonateLimitReachedInternal(recipientUid, unit_code, true);
	}

	private void DonateLimitReachedInternal(string recipientUid, string unit_code, bool forSquadWar)
	{
		// The request's own squad_war_id is passed, so the match turns on the recipient uid and
		// the war flag.
		if (_message.IsItSameRequest(recipientUid, forSquadWar, _message.squad_war_id))
		{
			Destroy(false);
		}
	}

	#endregion


	#region Tooltip handling

	public override void AddForm(string type)
	{
		if (type == typeof(UIFormDonateUnits).Name)
		{
			UIFormProxy formProxyDonateForm = UIFormManager.Instance.GetFormProxy(typeof(UIFormDonateUnits));
			AddFormProxy(formProxyDonateForm);

			// Modal setup runs SetupDonateForm, which subscribes the close and donate events
			// before filling the list.
			SetupUIFormAndSetModal<UIFormDonateUnits>(SetupDonateForm);

			formProxyDonateForm.ShowOrHide(true);
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormDonateUnits).Name);
	}

	public override void RemoveAllForms()
	{
		UIFormProxy formProxyDonateForm = GetFormProxy<UIFormDonateUnits>();
		CloseFormProxy(formProxyDonateForm);
	}

	#endregion


	void UpdateDonateForm()
	{
		UIFormProxy proxyDonateForm = GetFormProxy<UIFormDonateUnits>();
		if (proxyDonateForm == null)
		{
			return;
		}

		proxyDonateForm.SetupWithNullParam(SetupDonateFormInternal);
	}

	private void SetupDonateFormInternal(UIFormProxy proxy, UIEventArgs args)
	{
		// A missing message, or one the local player sent, closes the tool instead of showing a
		// form.
		if (_message == null || _message.IsItOurs())
		{
			Destroy(false);
			return;
		}

		var dForm = proxy.GetFormInstance<UIFormDonateUnits>();
		if (dForm != null)
		{
			Dictionary<string, UnitDetails> allUnits = AllUnits.GetAllUnits();
			List<UnitDetails> units = new List<UnitDetails>();
			foreach (KeyValuePair<string, UnitDetails> kvp in allUnits)
			{
				// Every unit entry from AllUnits gets Available set to false, including ones not
				// listed; only entries whose Classes contain "units" reach the form.
				kvp.Value.Available = false;
				if (Array.IndexOf(kvp.Value.Classes, "units") != -1)
				{
					units.Add(kvp.Value);
				}
			}

			dForm.UpdateUnitsInfo(units.ToArray(), _message.max_user_limit, _message.max_user_limit - _message.user_limit, _message.limit_left, _message.CanDonate(), GetOnlineUnitsInside(_message.is_squad_war, _message.sender_uid), _message);
		}

	}

	private void SetupDonateForm(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormDonateUnits dForm = proxy.GetFormInstance<UIFormDonateUnits>();
		if (dForm == null)
		{
			return;
		}

		Subscribe(dForm.OnCloseClickedEvent, CloseHandler);
		Subscribe(dForm.OnDonateUnitClickedEvent, DonateHandler);

		SetupDonateFormInternal(proxy, args);
	}

	private void DonateHandler(UIEventArgs args)
	{
		UIEventArgsWithObjects uiArgs = args as UIEventArgsWithObjects;
		// Expects exactly two parameters: the chosen UnitDetails and the ChatMessage it is for.
		if (uiArgs == null || uiArgs.parameters == null || uiArgs.parameters.Length != 2 )
		{
			return;
		}

		var ud = uiArgs.parameters[0] as UnitDetails;
		if (ud == null)
		{
			return;
		}

		SyncData.ChatMessage msg = uiArgs.parameters[1] as SyncData.ChatMessage;
		if (msg == null)
		{
			return;
		}

		int limitLeft = msg.limit_left;
		// A unit needing more housing space than is left is ignored, for example 3 left and a unit
		// of size 5.
		if (msg == null || !msg.CanDonate() || limitLeft < ud.HousingSpace)
		{
			return;
		}

		DonateData.EnqueueAction(msg.sender_uid, msg.sender_name, ud.Code, ud.HousingSpace, msg.is_squad_war, msg.squad_war_id);
	}


	private Dictionary<string, int> GetOnlineUnitsInside(bool isSquadWar, string uid)
	{
		// Returns null when no online state is known for the uid, and that null is passed on to
		// the form.
		OnlineStateManager.OnlineAndVersion online = OnlineStateManager.Instance.GetOnline(uid);
		if (online == null)
		{
			return null;
		}

		return online.GetUnits(isSquadWar);
	}

	private void CloseHandler(UIEventArgs args)
	{
		Destroy(false);
	}
}
