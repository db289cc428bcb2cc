/*
 * Singleton component that compares the mouse position with the screen rectangle every LateUpdate
 * and acts only on a change. Leaving the screen locks the game camera and flushes pending sync
 * requests. Re-entering unlocks the camera and resets input axes. The application-leaving event
 * runs the same flush. _mouseOutOfScreen starts true, so the first frame with the mouse inside
 * counts as an entry.
 */
using System;
using UnityEngine;

public class MouseOutOfScreenListener : MonoSingleton<MouseOutOfScreenListener>
{
	Rect bounds;
	bool _mouseOutOfScreen = true;

	private void Awake()
	{
		App.OnApplicationLeaving += ApplicationLeavingHandler;
	}

	public void StartListen()
	{
		this.enabled = true;
		this.gameObject.SetActive(true);
	}

	private void LateUpdate()
	{
		// Rebuilt every frame so a resized window is picked up.
		CheckBounds();
		if (!bounds.Contains(Input.mousePosition))
		{
			if (!_mouseOutOfScreen)
			{
				zalleZo.Debug(this, "Mouse out of screen");
				MonoSingleton<GameCamera>.get.LockCamera();
				_mouseOutOfScreen = true;

				SendAllRequests();
			}
		}
		else
		{
			if (_mouseOutOfScreen)
			{
				zalleZo.Debug(this, "Mouse in the screen");
				MonoSingleton<GameCamera>.get.UnlockCamera();
				// Zeroes axes and buttons for a frame so input from outside the window does not
				// carry into the game.
				Input.ResetInputAxes();
				_mouseOutOfScreen = false;
			}
		}
	}

	private void CheckBounds()
	{
		bounds.x = 0;
		bounds.y = 0;
		bounds.width = Screen.width;
		bounds.height = Screen.height;
	}

	private static void SendAllRequests()
	{
		// Nothing is sent unless the sync queue reports LastRequestWaitResponseState. When sent,
		// the battle is also saved if the App is in battle with a map view.
		if (!MonoSingleton<SyncQueue>.get.LastRequestWaitResponseState)
			{
			return;
			}

		MonoSingleton<SyncQueue>.get.SendAllRequestsImmediately(waitForResponse: true, sendEmpty: false);

		// save battle immediately to prevent cheating
		if (MonoSingleton<App>.isInstantinated &&
			MonoSingleton<App>.get.AppState == AppState.Battle &&
			MonoSingleton<App>.get.BattleMapView != null)
		{
			MonoSingleton<App>.get.BattleMapView.ViewHelper.SaveBattleImmediately(MonoSingleton<App>.get.BattleMapView);
		}
	}

	private void ApplicationLeavingHandler()
	{
		zalleZo.Debug(this, "Application leaving");
		SendAllRequests();
	}
}
