/*
 * Drives the replay playback overlay: attacker and defender names with optional squad badges,
 * damage percent, available and gained loot counters, stars, speed, timer, and pause, speed, home
 * and share buttons. The owner writes the public int fields and then calls UpdateWidgets, which
 * copies them into the smooth counters and star animator. Button presses arrive in the methods
 * ending in _PureMessage, which only forward to the matching Callback field when one is set.
 * OnEnable resets stars and damage and reapplies the label texts. The Paused setter keeps the
 * pause label and the speed button state in step.
 */
using UnityEngine;
using PureGUI;

public class FormPlayingReplay : PureForm
{
    /// <summary>
    /// Percent value shown through DamageText's mask; set to 0 on every enable.
    /// </summary>
    [HideInInspector]
    public int DamageDone;

    public Callback OnExitClicked;
    public Callback OnSpeedClicked;
    public Callback OnShareReplay;

    public PureButton SpeedChangeButton;
    public PureButton ReturnHomeButton;
    public PureButton ShareReplayButton;
    public PureWidget GoldOreAvailableGroup;
    public PureWidget GoldOreGainedLootGroup;

    public PureLORLEBEXLabelWidget ReturnHomeButtonText;
    public PureLORLEBEXLabelWidget DefenderLabelText;
    public PureLORLEBEXLabelWidget AttackerLabelText;

    public PureLORLEBEXLabelWidget SpeedText;
    public PureLORLEBEXLabelWidget AttackerNameText;
    public PureLORLEBEXLabelWidget DefenderNameText;
    public PureLORLEBEXLabelWidget AvailableLootText;
    public PureLORLEBEXLabelWidget LootGainedText;
    public PureLORLEBEXLabelWidget ReplayText;
    public PureLORLEBEXLabelWidget ShareReplayButtonTextSprite;

    public PureWidget AttackerSquad;
    public PureLORLEBEXLabelWidget AttackerSquadName;
    public BadgeWidget AttackerBadge;

    public PureWidget DefenderSquad;
    public PureLORLEBEXLabelWidget DefenderSquadName;
    public BadgeWidget DefenderBadge;

    public SmoothTextCounter AvailableMineralsCounter;
    public SmoothTextCounter AvailableUraniumCounter;
    public SmoothTextCounter AvailableGoldOreCounter;
    public SmoothTextCounter GainedMineralsCounter;
    public SmoothTextCounter GainedUraniumCounter;
    public SmoothTextCounter GainedGoldOreCounter;

    public PureSprite MineralsGainedIcon;
    public PureSprite UraniumGainedIcon;
    public PureSprite GoldOreGainedIcon;
    public PureSprite DefenderTextBack, AttackerTextBack;

    [HideInInspector]
    public int AvailableMinerals;
    [HideInInspector]
    public int AvailableUranium;
    [HideInInspector]
    public int AvailableGoldOre;
    [HideInInspector]
    public int AvailableFame;
    [HideInInspector]
    public int GainedMinerals;
    [HideInInspector]
    public int GainedUranium;
    [HideInInspector]
    public int GainedGoldOre;
    [HideInInspector]
    public int GainedFame;
    /// <summary>
    /// Scale applied to both squad badges in SetPlayerNames.
    /// </summary>
    private const int badgeScale = 40;

    public SmoothTextCounter DamageText;

    public StarsAnimator starsAnimator;

    public PureLORLEBEXLabelWidget PauseButtonLabelText;
    public PureButton PauseReplayButton;
    public Callback OnPauseClicked;
    private bool _paused = false;

    /// <summary>
    /// Once true, ShowButtons returns without doing anything. SetupFormForDemo sets it, and nothing
    /// in this class clears it.
    /// </summary>
    [HideInInspector]
    public bool LockEnableSpeedUpButton;

    public FormAttackTimer TimerForm;

    public PureWidget CheckerDataGroup;

    public Callback SaveTime;
    public Callback LoadTime;

    /// <summary>
    /// Setting this relabels the pause button and grays out and disables the speed button while
    /// paused.
    /// </summary>
    public bool Paused
    {
        get { return _paused; }
        set {
            _paused = value;
            SetupPauseButton(_paused);
            SetupSpeedButton(_paused);
        }
    }

    private ResourcesLootAnimation m_resourcesLootAnimation;

    public PureLORLEBEXLabelWidget LoadButtonText;

    [HideInInspector]
    public int Stars;
    public Callback RunInCheckerCallback;

    /// <summary>
    /// Padding added to the measured name width for the background sprites; a name 120 wide gets a
    /// back 150 wide.
    /// </summary>
    private float _replayTextBackOversize = 30f; 

    private void SaveTime_PureMessage()
    {
        if (this.SaveTime != null)
        {
            this.SaveTime();
        }
    }

    private void LoadTime_PureMessage()
    {
        if (this.LoadTime != null)
        {
            this.LoadTime();
        }
    }

    /// <summary>
    /// Shows the checker group only while the FPS counter is enabled. It looks up
    /// ResourcesLootAnimation on the same GameObject each time, so that component must be present,
    /// and clears its started flag so the loot animation can trigger again.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        CheckerDataGroup.Active = FpsCounter.FPSEnabled;

        m_resourcesLootAnimation = gameObject.GetComponent<ResourcesLootAnimation>();
        m_resourcesLootAnimation.LootAnimationIsStarts = false;

        ReturnHomeButtonText.Text = GlobalConstants.FormPlayingReplayConstants.ReturnHomeButtonText;

        Stars = 0;

        DamageDone = 0;

        // The mask starts with "{0}%", so a counter value of 45 is shown as 45% followed by the
        // localized damage text.
        DamageText.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
        AvailableLootText.Text = GlobalConstants.FormPlayingReplayConstants.AvailableLootText;
        LootGainedText.Text = GlobalConstants.FormPlayingReplayConstants.LootGainedText;
        ReplayText.Text = GlobalConstants.FormPlayingReplayConstants.ReplayLabelText;
        ShareReplayButtonTextSprite.Text = GlobalConstants.DialogStrings.ShareReplay;

        DefenderLabelText.Text = GlobalConstants.FormPlayingReplayConstants.DefenderLabelText;
        AttackerLabelText.Text = GlobalConstants.FormPlayingReplayConstants.AttackerLabelText;
    }

    /// <summary>
    /// Clears the loot animation flag on disable as well, so a later enable starts from a clean
    /// state.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        m_resourcesLootAnimation.LootAnimationIsStarts = false;
    }

    private void Share_PureMessage(object sender)
    {
        if (OnShareReplay != null)
        {
            OnShareReplay();
        }
    }

    private void UpdateStars()
    {
        starsAnimator.UpdateStars(Stars);
    }

    public void HideButtons()
    {
        SpeedChangeButton.Active = false;
        ReturnHomeButton.Active = false;
        ShareReplayButton.Active = false;
        PauseReplayButton.Active = false;
    }

    /// <summary>
    /// Does nothing while locked. The pause button appears only when the config value is non-zero.
    /// </summary>
    public void ShowButtons()
    {
        if (LockEnableSpeedUpButton)
        {
            return;
        }

        SpeedChangeButton.Active = true;
        ReturnHomeButton.Active = true;
        ShareReplayButton.Active = true;
        PauseReplayButton.Active = ConfigConstants.show_pause_button_in_replay != 0;
    }

    /// <summary>
    /// Demo layout keeps only speed and, if configured, pause. It then locks the buttons so later
    /// ShowButtons calls cannot bring back home or share.
    /// </summary>
    private void SetupFormForDemo()
    {
        SpeedChangeButton.Active = true;
        PauseReplayButton.Active = ConfigConstants.show_pause_button_in_replay != 0;
        ReturnHomeButton.Active = false;
        ShareReplayButton.Active = false;
        LockEnableSpeedUpButton = true;
    }

    /// <summary>
    /// Switches every counter, including damage, between animated and instant updates at once.
    /// </summary>
    public void SetEnableSmoothForCounters(bool value)
    {
        DamageText.EnableSmooth = value;
        AvailableMineralsCounter.EnableSmooth = value;
        AvailableUraniumCounter.EnableSmooth = value;
        AvailableGoldOreCounter.EnableSmooth = value;
        GainedMineralsCounter.EnableSmooth = value;
        GainedUraniumCounter.EnableSmooth = value;
        GainedGoldOreCounter.EnableSmooth = value;
    }

    public void ShowTime(float timeLeft, bool battleStarted, bool retreat)
    {
        TimerForm.ShowTime(timeLeft, battleStarted, retreat);
    }

    /// <summary>
    /// The gold ore groups follow the feature flag on each refresh, not just once.
    /// </summary>
    public override void UpdateWidgets()
    {
        GoldOreGainedLootGroup.Active = Feature.GoldOreGUI();
        GoldOreAvailableGroup.Active = Feature.GoldOreGUI();

        UpdateStars();

        if (SpeedText != null)
        {
            // Shows the app speed, e.g. speed 2 becomes "x 2".
            SpeedText.Text = string.Format("x {0}", App.get.Speed);
        }

        if (DamageText != null)
        {
            DamageText.CounterValue = DamageDone;
        }

        AvailableMineralsCounter.CounterValue = AvailableMinerals;
        AvailableUraniumCounter.CounterValue = AvailableUranium;
        AvailableGoldOreCounter.CounterValue = AvailableGoldOre;
        GainedMineralsCounter.CounterValue = GainedMinerals;
        GainedUraniumCounter.CounterValue = GainedUranium;
        GainedGoldOreCounter.CounterValue = GainedGoldOre;

        // Zero stars means no loot was gained. The gained icons are grayed out, and the loot
        // animation flag is set to true only when at least one star was earned and the flag is not
        // already set.
        bool notGainResorce=Stars==0;

        if (!m_resourcesLootAnimation.LootAnimationIsStarts && !notGainResorce)
        {
            m_resourcesLootAnimation.LootAnimationIsStarts = true;
        }
        MineralsGainedIcon.SetGrayscalesValueForStates(notGainResorce);
        UraniumGainedIcon.SetGrayscalesValueForStates(notGainResorce);
        GoldOreGainedIcon.SetGrayscalesValueForStates(notGainResorce);
    }

    private void ReturnHomeButtonClicked_PureMessage(object sender)
    {
        if (OnExitClicked != null)
        {
            OnExitClicked();
        }
    }

    /// <summary>
    /// Refreshes right after the callback so the speed text shows the new value.
    /// </summary>
    private void SpeedChangeButtonClicked_PureMessage(object sender)
    {
        if (OnSpeedClicked != null)
        {
            OnSpeedClicked();
        }
        UpdateWidgets();
    }

    private void Pause_PureMessage(object sender)
    {
        if (OnPauseClicked != null)
        {
            OnPauseClicked();
        }
    }

    /// <summary>
    /// Reads the names and squads from the LibModel singleton and sizes each name background to its
    /// measured text plus padding. A squad group is shown, and its name and badge are set, only
    /// when that side's badge is non-null.
    /// </summary>
    public void SetPlayerNames()
    {
        DefenderNameText.Text = ClassSingleton<LibModel>.get.ReplayDefenderName;
        AttackerNameText.Text = ClassSingleton<LibModel>.get.ReplayAttackerName;

        float defenderNameTextWidth = PureTextHelper.GetTextWidth(DefenderNameText);
        float attackerNameTextWidth = PureTextHelper.GetTextWidth(AttackerNameText);

        DefenderTextBack.Transform.Width = defenderNameTextWidth + _replayTextBackOversize;
        AttackerTextBack.Transform.Width = attackerNameTextWidth + _replayTextBackOversize;

        if(ClassSingleton<LibModel>.get.ReplayAttackerSquadBadge != null)
        {
            AttackerSquad.Active = true;
            AttackerSquadName.Text = ClassSingleton<LibModel>.get.ReplayAttackerSquadName;
            AttackerBadge.InitWithBadge(ClassSingleton<LibModel>.get.ReplayAttackerSquadBadge);
            AttackerBadge.SetScale(badgeScale);
        }else{
            AttackerSquad.Active = false;
        }

        if(ClassSingleton<LibModel>.get.ReplayDefenderSquadBadge != null)
        { 
            DefenderSquad.Active = true;
            DefenderSquadName.Text = ClassSingleton<LibModel>.get.ReplayDefenderSquadName;
            DefenderBadge.InitWithBadge(ClassSingleton<LibModel>.get.ReplayDefenderSquadBadge);
            DefenderBadge.SetScale(badgeScale);
        }else{
            DefenderSquad.Active = false;
        }
    }

    private void SetupPauseButton(bool pause)
    {
        PauseButtonLabelText.Text = pause ? GlobalConstants.FormPlayingReplayConstants.UnpauseText : GlobalConstants.FormPlayingReplayConstants.PauseText;
    }

    /// <summary>
    /// Paused means grayed out and disabled; unpausing restores both.
    /// </summary>
    private void SetupSpeedButton(bool pause)
    {
        SpeedChangeButton.SetGrayscalesValueForStates(pause);
        SpeedChangeButton.Enabled = !pause;
    }

    /// <summary>
    /// Sets the load button label directly; nothing else in this class writes it.
    /// </summary>
    internal void SetLoadBtnText(string text)
    {
        LoadButtonText.Text = text;
    }

    private void RunInChecker_PureMessage()
    {
        if (RunInCheckerCallback != null)
        {
            RunInCheckerCallback();
        }
    }
}
