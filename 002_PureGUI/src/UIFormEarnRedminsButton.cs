/*
 * Controls the earn button: it pulses when a new positive achievement count arrives, shows that
 * count or a ruby icon, and reports clicks through EarnRedminsCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

// Button with a counter for achievements.
public class UIFormEarnRedminsButton : UIForm {

	public UIForm.UIAction EarnRedminsCallback = new UIForm.UIAction();

	public CounterSpriteAnimation Pulse;
	public FxText ButtonText;

	public GameObject AchievementsCounterGroup;
	public FxText CounterAchievements;

	public Image IconRuby;

	private float _buttonInitialY;

	#region standart functions
	protected override void OnEnable()
	{
		base.OnEnable();
		ButtonText.text = GlobalConstants.GuiButtons.EarnText;
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		StopPulse();
	}
	#endregion

	#region Pulsation
	public void StartPulse()
	{
		// The button only pulses once the tutorial is finished.
		if( ClassSingleton<LibModel>.get.TutorialCompleted() )
			Pulse.StartAnimation();
	}

	public void StopPulse()
	{
		Pulse.StopAnimation();
	}
	#endregion

	public void ButtonClicked()
	{
		StopPulse();
		InvokeUIAction(EarnRedminsCallback);
	}

	#region Achievements

	/// <summary>
	/// Starts at -1 so that the first positive count always differs and starts the pulse.
	/// </summary>
	private int achievementsCounter = -1;

	public void SetAchievementsCounter(int counter)
	{
		achievementsCounter = counter;
	}

	public void EnableAchievementsCounter(int counter)
	{
		// Going from 2 to 3 starts the pulse, while receiving 3 again or receiving 0 stops it.
		if (counter > 0 && counter != achievementsCounter)
			StartPulse();
		else
			StopPulse();

		achievementsCounter = counter;
		
		CounterAchievements.text = counter.ToString();
		if( !AchievementsCounterGroup.activeSelf )
			AchievementsCounterGroup.SetActive(true);

		// Runs after the group is shown, so an active video quest can hide the counter again in
		// favour of the ruby icon.
		ControlCounterOrRubyIconActivity();
	}

	private void ControlCounterOrRubyIconActivity()
	{
		// The ruby icon replaces the counter only when a video quest has started and an ad is
		// ready.
		bool videoQuestIsActivated = LibModel.VideoQuestIsStarted() && fxUnityAds.IsReady();
		AchievementsCounterGroup.SetActive(!videoQuestIsActivated);
		IconRuby.gameObject.SetActive(videoQuestIsActivated);
	}

	public void DisableAchievementsCounter()
	{
		achievementsCounter = 0;
		StopPulse();
		AchievementsCounterGroup.SetActive(false);
		IconRuby.gameObject.SetActive(false);
	}
	#endregion
}
