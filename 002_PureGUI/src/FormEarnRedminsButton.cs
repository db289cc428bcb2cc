/*
 * Drives the earn button, which can pulse for attention and show an achievements counter badge.
 * Awake records the starting Y of the button label and the counter group. OnButtonStateChange then
 * passes both values to GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup on
 * every visual state change. OnEnable and OnDisable add and remove that state handler. When the
 * camera's snapshot layer exists, they also add and remove a handler that hides the counter group
 * while a screenshot is captured and restores it afterwards. EnableAchievementsCounter and
 * DisableAchievementsCounter keep the saved visibility flag in step with what they set, so a
 * restore shows the latest state.
 */
using PureGUI;
using UnityEngine;

public class FormEarnRedminsButton : PureForm
{
    public SpritePulse Pulse;
    public PureButton Button;
    public PureLORLEBEXLabelWidget ButtonText;
    public Callback EarnRedminsCallback;
    public PureWidget AchievementsCounterGroup;
    public PureLORLEBEXLabelWidget CounterAchievements;
 
    private float _buttonTextInitialY;
    /// <summary>
    /// Starts at -1 so the first EnableAchievementsCounter call with any real count differs and
    /// sets the pulse. For example, -1 followed by EnableAchievementsCounter(0) runs StopPulse, and
    /// a first call with 2 runs StartPulse.
    /// </summary>
    private int achievementsCounter = -1;
    private float _counterGroupInitialY;
    /// <summary>
    /// Group visibility to put back when a screenshot is cleared; EnableAchievementsCounter and
    /// DisableAchievementsCounter overwrite it along with the group itself.
    /// </summary>
    private bool m_activeStateBeforeCapture;

    public FormEarnRedminsButton()
    {
    }
 
    private void Awake()
    {
        _buttonTextInitialY = ButtonText.Transform.Y;
        _counterGroupInitialY = AchievementsCounterGroup.Transform.Y;
    }
 
    protected override void OnEnable()
    {
        base.OnEnable();
        if (PureCamera.IsSnapshotLayerInstantiated) {
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback += OnSnapShotHandler;
        }
        ButtonText.Text = GlobalConstants.GuiButtons.EarnText;
        Button.PureWidgetStateChange += OnButtonStateChange;
    }
 
    protected override void OnDisable()
    {
        base.OnDisable();
        if (PureCamera.IsSnapshotLayerInstantiated) {   
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback -= OnSnapShotHandler;
        }
        Button.PureWidgetStateChange -= OnButtonStateChange;
    }
    
    public void StartPulse()
    {
        // The pulse starts only after the tutorial is completed; StopPulse has no such condition.
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            Pulse.StartPulse();
        }
    }
    
    public void StopPulse()
    {
        Pulse.StopPulse();
    }
 
    private void Tasks_PureMessage(object sender)
    {
        // The pulse is stopped on press before the callback runs; a null callback just skips the
        // invoke.
        Pulse.StopPulse();
        if (EarnRedminsCallback != null)
        {
            EarnRedminsCallback.Invoke();
        }
    }

    public void SetAchievementsCounter(int counter)
    {
        // Stores the count without touching the pulse, label or group, so a later
        // EnableAchievementsCounter with the same number leaves the pulse as it is.
        achievementsCounter = counter;
    }
    
    public void EnableAchievementsCounter(int counter)
    {
        // The pulse changes only when the count changes. With 3 stored, calling with 3 leaves the
        // pulse untouched, but the group is still shown and the label still set to "3".
        if (counter != achievementsCounter) {
            achievementsCounter = counter;
            if (achievementsCounter > 0) {
                StartPulse();
            } else {
                StopPulse();   
            }
        }
        AchievementsCounterGroup.Active = true;
        // Updating the saved flag too means a screenshot clear arriving after this call shows the
        // group instead of restoring the value saved at capture.
        m_activeStateBeforeCapture = true;
        CounterAchievements.Text = counter.ToString();
    }
    
    public void DisableAchievementsCounter()
    {
        // Resets to 0, not -1, so a later EnableAchievementsCounter(0) counts as unchanged and
        // does not call StopPulse again.
        achievementsCounter = 0;
        StopPulse();
        AchievementsCounterGroup.Active = false;
        m_activeStateBeforeCapture = false;
    }
 
    private void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
    {
        GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(ButtonText, _buttonTextInitialY, AchievementsCounterGroup, _counterGroupInitialY, in_toState);
    }

    private void OnSnapShotHandler(bool m_isCapture)
    {
        // True marks a capture and false marks a clear.
        if (m_isCapture) {
            // Store achievementCounter state
            m_activeStateBeforeCapture = AchievementsCounterGroup.Active;
            // Disable Achievements Group in order to prevent achievements counter to be seeing at snapshots captures
            AchievementsCounterGroup.Active = false;
        }
        else {
            AchievementsCounterGroup.Active = m_activeStateBeforeCapture;
        }
    }
}
