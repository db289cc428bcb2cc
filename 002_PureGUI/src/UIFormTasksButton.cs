/*
 * Drives a button that pulses and shows a numeric badge. Pulsing starts only once LibModel reports
 * the tutorial completed, and a new badge count pulses when it is positive and differs from the
 * last count stored.
 */
using UnityEngine;

public class UIFormTasksButton : UIForm
{
    public CounterSpriteAnimation Pulse;
    public FxText ButtonText;

    public GameObject AchievementsCounterGroup;
    public FxText CounterAchievements;

    public UIAction TasksCallback = new UIAction();
    float _buttonInitialY = 0;
    /// <summary>
    /// Starts at -1 so the first positive count counts as new. SetAchievementsCounter stores a
    /// count without touching the badge, so a later matching count will not pulse.
    /// </summary>
    int achievementsCounter = -1;

    protected override void OnEnable()
    {
        base.OnEnable();
        ButtonText.text = GlobalConstants.GuiButtons.GoalsText;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        StopPulse();
    }

    public void StartPulse()
    {
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
            Pulse.StartAnimation();
    }

    public void StopPulse()
    {
        Pulse.StopAnimation();
    }

    public void ButtonClicked()
    {
        StopPulse();
        InvokeUIAction(TasksCallback);
    }

    public void SetAchievementsCounter(int counter)
    {
        achievementsCounter = counter;
    }

    /// <summary>
    /// Example: with 3 stored, a counter of 3 stops the pulse and 5 starts it. A counter of 0 stops
    /// it but still shows the badge with 0.
    /// </summary>
    public void EnableAchievementsCounter(int counter)
    {
        if (counter > 0 && counter != achievementsCounter)
        {
            StartPulse();
        }
        else
        {
            StopPulse();
        }
        achievementsCounter = counter;
        AchievementsCounterGroup.SetActive(true);
        CounterAchievements.text = counter.ToString();
    }

    public void DisableAchievementsCounter()
    {
        achievementsCounter = 0;
        StopPulse();
        AchievementsCounterGroup.SetActive(false);
    }
}
