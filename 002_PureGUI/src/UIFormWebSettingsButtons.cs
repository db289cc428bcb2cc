/*
 * Web settings panel with zoom, fullscreen and sound buttons, placed vertically according to the
 * app state.
 */
using UnityEngine;

public class UIFormWebSettingsButtons : UIForm
{
	public RectTransform RootObject;

	public GameObject soundOnButton;
	public GameObject soundOffButton;

	public UINestedButtons nestedButtons;

	public float RootObjectBuilderStateY;
	public float RootObjectBattleStateYUp;
	public float RootObjectBattleStateY;
	public float RootObjectReplayStateY;

	private bool _battleStateUpperMode;
	public bool BattleStateUpperMode
	{
		get
		{
			return _battleStateUpperMode;
		}
		set
		{
			_battleStateUpperMode = value;
			ControlFormY();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		SoundOn = WebSoundController.SoundOn;
		ControlFormY();
	}

	/// <summary>
	/// Only the y of the anchored position changes: Battle uses the upper or normal height chosen
	/// by BattleStateUpperMode, Replay its own height, and every other state the builder height.
	/// </summary>
	private void ControlFormY()
	{
		switch(MonoSingleton<App>.get.AppState)
		{
			case AppState.Battle:
				{
					RootObject.anchoredPosition = new Vector2(RootObject.anchoredPosition.x, _battleStateUpperMode ? RootObjectBattleStateYUp : RootObjectBattleStateY);
					break;
				}
			case AppState.Replay:
				{
					RootObject.anchoredPosition = new Vector2(RootObject.anchoredPosition.x, RootObjectReplayStateY);
					break;
				}
			default:
				{
					RootObject.anchoredPosition = new Vector2(RootObject.anchoredPosition.x, RootObjectBuilderStateY);
					break;
				}
		}
	}

	private bool _soundOn = true;
	/// <summary>
	/// The setter swaps which of the two sound buttons is visible; OnSoundClick also pushes the new
	/// value to WebSoundController.
	/// </summary>
	public bool SoundOn
	{
		get
		{
			return _soundOn;
		}
		
		set
		{
			_soundOn = value;

			soundOnButton.SetActive(value);
			soundOffButton.SetActive(!value);


		}
	}

	private const float ZOOM_STEP = 0.1f;
	
	/// <summary>
	/// Each click moves the camera height target percent by 0.1: from 0.5, ZoomIn aims at 0.4 and
	/// ZoomOut at 0.6.
	/// </summary>
	public void ZoomIn()
	{
		MonoSingleton<GameCamera>.get.heightControl.SetTargetPercent(MonoSingleton<GameCamera>.get.heightControl.Percent - ZOOM_STEP);
	}

	public void ZoomOut()
	{
		MonoSingleton<GameCamera>.get.heightControl.SetTargetPercent(MonoSingleton<GameCamera>.get.heightControl.Percent + ZOOM_STEP);
	}

	public void FullscreenClick()
	{
		MonoSingleton<FullScreenManager>.get.ToggleFullscreen();
	}

	public void OnSoundClick()
	{
		SoundOn = !SoundOn;
		WebSoundController.SoundOn = SoundOn;
	}

	public void ResetZoomButtons()
	{
		nestedButtons.ResetButtons();
	}
}
