/*
 * Drives the messages overlay and its connection-lost icon from server-response and SmartFox
 * events. _lastServerResponseSuccessful makes server events act only on transitions. A failure
 * after a success starts a 3-second delayed job that shows the icon. A success after a failure
 * cancels that job and shows the icon only when SmartFox is not connected but could be. A SmartFox
 * login cancels the delay and shows the icon only if the last server response failed, while a
 * disconnect starts the delay. Whenever AllowedToShowDisconnectIcon is false, the icon is forced
 * off.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessagesTool : ToolBase
{
	private Job _connectionLostShowIconDelay;
	private bool _lastServerResponseSuccessful;

	public MessagesTool(MapView view) : base(view) { }

	#region Initialize

	protected override void SubscribeToAllowEvents()
	{
		// Do not dispatch events while mode changed for MessagesTool
	}

	protected override void Initialize()
	{
		App.get.Paused += OnPausedHandler;
		SyncQueue.get.OnSuccessServerResponse += OnSuccessServerResponseHandler;
		SyncQueue.get.OnFailServerResponse += OnFailServerResponceeHandler;
		SmartFoxManager.onLoggedIn += OnLoggedInSmartFoxHandler;
		SmartFoxManager.onDisconnect += OnDisconnectSmartFoxHandler;
	}

	protected override void UnsubscribeToEvents()
	{
		// Each unsubscribe is guarded by that source's isInstantinated check, unlike Initialize,
		// which subscribes without checks.
		if (App.isInstantinated)
		{
			App.get.Paused -= OnPausedHandler;
		}

		if (SmartFoxManager.isInstantinated)
		{
			SmartFoxManager.onLoggedIn -= OnLoggedInSmartFoxHandler;
			SmartFoxManager.onDisconnect -= OnDisconnectSmartFoxHandler;
		}

		if (SyncQueue.isInstantinated)
		{
			SyncQueue.get.OnSuccessServerResponse -= OnSuccessServerResponseHandler;
			SyncQueue.get.OnFailServerResponse -= OnFailServerResponceeHandler;
		}
	}

	public override void AddForm(string type)
	{
		if (type == typeof(UIFormMessages).Name)
		{
			var member = UIFormManager.Instance.GetFormProxy(typeof(UIFormMessages));
			AddFormProxy(member);
			member.ShowOrHide(true, "TopCanvas");
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormMessages).Name);
	}

	public override void RemoveAllForms()
	{
		CloseFormProxy<UIFormMessages>();
	}

	public void AddMessage(string message, MessageDetailsType type)
	{
        SetupUIForm<UIFormMessages>(
            delegate(UIFormProxy p, UIEventArgs a)
            { 
                var form = p.GetFormInstance<UIFormMessages>();
                if (form != null)
                {
                    form.AddMessage(message, type);
                }
            }
        );
	}

	public void ClearMessages()
	{
		SetupUIForm<UIFormMessages>(
			delegate(UIFormProxy p, UIEventArgs a)
		{ 
			var form = p.GetFormInstance<UIFormMessages>();
			if (form != null)
			{
				form.ClearAllMessages();
			}
		}
		);
	}
	#endregion Initialize

	public override void Destroy(bool stopAllJobs = false)
	{
		base.Destroy(stopAllJobs);
		// The pending delay is killed as well, so a queued show cannot reach the form after
		// teardown.
		JobHelper.kill_job(_connectionLostShowIconDelay);
	}

	private void OnLoggedInSmartFoxHandler()
	{
		zalleZo.Debug (this, "OnLoggedInSmartFoxHandler -> _lastServerResponseSuccessful = " + _lastServerResponseSuccessful);
		// Login cancels any pending delayed show, and the icon stays visible only when the last
		// server response failed.
		JobHelper.kill_job (_connectionLostShowIconDelay);
		SetActiveToConnectionLostIcon(!_lastServerResponseSuccessful);
	}

	private void OnDisconnectSmartFoxHandler()
	{
		zalleZo.Warn(this, "OnDisconnectSmartFoxHandler ...");
		ShowDisconnectIcon();
	}

	private void ShowDisconnectIcon()
	{
		if (!AllowedToShowDisconnectIcon())
		{
			return;
		}

		// A repeated disconnect restarts the 3-second wait rather than running a second job
		// alongside the first.
		JobHelper.kill_job(_connectionLostShowIconDelay);
		_connectionLostShowIconDelay = Job.make(ConnectionLostShowIconWithDelay());
	}

	private bool AllowedToShowDisconnectIcon()
	{
		// All four conditions must hold, so a show_disconnect_icon of 0 keeps the icon hidden for
		// good.
		return ConfigConstants.show_disconnect_icon != 0 && App.IsBlurScreenOrPreloaderNotActive && ClassSingleton<LibModel>.isInstantinated && ClassSingleton<LibModel>.get.TutorialCompleted();
	}

	private System.Collections.IEnumerator ConnectionLostShowIconWithDelay()
	{
		// realtimeSinceStartup is unaffected by timeScale. For example, a job started at 10.0 s
		// shows the icon on the first frame at or after 13.0 s.
		const float delay = 3f;
		float targetTime = Time.realtimeSinceStartup + delay;
		while (Time.realtimeSinceStartup < targetTime)
		{
			yield return null;
		}

		SetActiveToConnectionLostIcon(true);
	}

	private void SetActiveToConnectionLostIcon(bool active)
	{
		// The check only blocks showing: a request for false passes through unchanged, so hiding
		// always goes ahead.
		if (!AllowedToShowDisconnectIcon())
		{
			if (active)
			{
				zalleZo.Debug (this, "SetActiveToConnectionLostIcon -> (!AllowedToShowDisconnectIcon() && active): " + true);
				active = false;
			}
		}

		zalleZo.Debug (this, "SetActiveToConnectionLostIcon -> active: " + active);
		SetupUIForm<UIFormMessages>(
			delegate(UIFormProxy p, UIEventArgs a)
			{
				var form = p.GetFormInstance<UIFormMessages>();
				if (form != null)
				{
					form.SetActiveConnectionLostIcon(active);
				}
			}
		);
	}

	private void OnPausedHandler(bool pause)
	{
	}

	private void OnSuccessServerResponseHandler()
	{
		// The field starts false, so the first success always acts, and repeated successes after
		// it do nothing.
		if (_lastServerResponseSuccessful)
		{
			return;
		}

		// The icon stays on when SmartFox is not connected yet the app is able to connect to it.
		// Otherwise it is hidden.
		var smartFoxNotConnected = !SmartFoxManager.get.Connected() && App.get.CanConnectToSmartFox();
		zalleZo.Debug (this, "OnSuccessServerResponseHandler -> smartFoxNotConnected = " + smartFoxNotConnected);

		_lastServerResponseSuccessful = true;
		JobHelper.kill_job (_connectionLostShowIconDelay);
		SetActiveToConnectionLostIcon(smartFoxNotConnected);
	}

	private void OnFailServerResponceeHandler()
	{
		zalleZo.Debug (this, "OnFailServerResponceeHandler() ...");

		// Because the field starts false, failures before any success, or repeated failures, start
		// no delay.
		if (!_lastServerResponseSuccessful)
		{
			return;
		}

		_lastServerResponseSuccessful = false;
		ShowDisconnectIcon();
	}
}
