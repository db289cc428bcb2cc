/*
 * Shows a yes/no text input form; on apply, it finds the squad on the city map and sends the
 * entered text as the "message" parameter of a SendMessageToSquadAction, then logs the result.
 * Both apply and cancel close the tool. The form remembers the last entered message in player
 * prefs under a fixed key.
 */
using System;
using UnityEngine;

[Serializable]
public class SendMessageToSquadTool : ToolBase
{
	public SendMessageToSquadTool(MapView view) : base(view)
	{
	}

	protected override void Initialize()
	{}
	
	protected override void UnsubscribeToEvents()
	{}
	
	public override void AddForm(string type)
	{
		if(type == typeof(UIFormMessageInputYesNo).Name)
		{
			UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormMessageInputYesNo));
			AddFormProxy(proxy);
			SetupUIFormAndSetModal<UIFormMessageInputYesNo>(SetupFormMessageInputBoxYesNo);
			proxy.ShowOrHide(true);
		}
	}

	private void SetupFormMessageInputBoxYesNo(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormMessageInputYesNo form = proxy.GetFormInstance<UIFormMessageInputYesNo>();
		if (form == null)
		{
			return;
		}

		Subscribe(form.OnApplyCallback, this.CommanderMessageInputApplyHandler);
		Subscribe(form.OnCancelCallback, this.CommanderMessageInputCancelHandler);

		// Typing starts as soon as the form is enabled only when no non-empty earlier message is
		// saved under the key the form writes to.
		bool isDefaultText = !PlayerPrefsManager.HasKey("commander_to_squad_last_message") || 
			string.IsNullOrEmpty(PlayerPrefsManager.GetString("commander_to_squad_last_message"));

		form.SetupForm(GlobalConstants.FormSquadControlConstants.SendMessage, GlobalConstants.FormSquadControlConstants.Send, 
			GlobalConstants.DialogStrings.Cancel, string.Empty, null, true, rememberOutMessageAndShowOnStartNextTime: true, 
			maxMessageSymbolsCount: ConfigConstants.squad_message_from_commander_max_length, startInputOnEnabled: isDefaultText, 
            playersPrefKeyToSaveLastInputedMessage: "commander_to_squad_last_message");
	}

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormMessageInputYesNo).Name);	
	}

	public override void RemoveAllForms()
	{		
		this.CloseFormProxy<UIFormMessageInputYesNo>();
	}

	public void CommanderMessageInputApplyHandler(UIEventArgs args)
	{
		string text;
		// If no text comes from the arguments, or no squad is found, nothing is sent, but the tool
		// still closes.
		if (UIEventArgsWithObj.GetParamString(args, out text))
		{
			MapObject squad = MonoSingleton<App>.get.CityMapView.FindSquad();
			if (squad != null)
			{
				SendMessageToSquadAction action = new SendMessageToSquadAction(squad.Code, squad.State, squad.ObjectId);
				action.AddParameter("message", text);
				// Execute returns an error string, and an empty or null one means the send
				// succeeded.
				string error_str = action.Execute();
				if(!String.IsNullOrEmpty(error_str))
					zalleZo.Warn("Message to squad send error: ", error_str);
				else
					zalleZo.Warn("Message to squad send: ", text);
				
			}
		}
		Destroy();
	}

	public void CommanderMessageInputCancelHandler(UIEventArgs args)
	{
		Destroy();
	}
}
