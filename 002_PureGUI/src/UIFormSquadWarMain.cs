/*
 * Drives the main squad war screen. OnEnable sets the fixed captions, hides the attack button and
 * shows the return-home button. It then sets the remaining-attacks counter, loot group,
 * wins/progress group and not-a-member label from the war state and our member data held by the
 * LibModel singleton. Other code fills the screen through the Update methods: badges scaled to a
 * fixed size, names, levels, win counts and star progress bars. The star bars are drawn by setting
 * their width between the configured minimum and maximum. Each button handler forwards to its
 * UIAction callback with no payload, and OnDisable hides the return-home button again.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFormSquadWarMain : UIForm
{
    /// <summary>
    /// Size passed to SetScale for both our badge and the enemy badge after each one is
    /// initialised.
    /// </summary>
    private const int SQUAD_ICON_SIZE = 36;
	
    public GameObject WarInfoLootGroup;
    public FxText WarInfoLootLabel;
    public UISmoothTextCounter WarInfoLootMineralsCounter;
    public UISmoothTextCounter WarInfoLootUraniumCounter;
    public UISmoothTextCounter WarInfoLootGoldOreCounter;
    public UIBadgeWidget MySquadBadge;
    public FxText MySquadName;
    public FxText PreparationTimeLabel;
    public FxText PreparationTimeCounter;
    public UIBadgeWidget EnemySquadBadge;
    public FxText EnemySquadName;
    public FX_Btn ReturnHomeButton;
    public FX_Btn InfoButton;
    public FX_Btn AttackButton;
    public FX_Btn EnemySquadMembersButton;
    public FX_Btn OurSquadMembersButton;
    public FxText AttackButtonText;
    public FX_Btn WarInfoButton;
    public FxText AttacksRemainingCounter;
    public FxText YouAreNotWarMemberLabel;
    public FxText MyWinsCounter;
    public FxText MyAllAtckasCounter;
    public FxText EnemyWinsCounter;
    public FxText EnemyAllAtckasCounter;
    public Image MyProgressSlider;
    public Image EnemyProgressSlider;
    public FxText MyProgressCounter;
    public FxText EnemyProgressCounter;
    /// <summary>
    /// Bar width at progress 0; ProgressSliderMaxWidth is the width at progress 1, and
    /// GetProgressValue interpolates between the two.
    /// </summary>
    public float ProgressSliderMinWidth;
    public float ProgressSliderMaxWidth;
    public GameObject WinsAndProgressCountersGroup;
    public GameObject MySquadLevelCounterGroup;
    public FxText MySquadLevelCounter;
    public GameObject EnemySquadLevelCounterGroup;
    public FxText EnemySquadLevelCounter;

    public UIAction ReturnHomeCallback = new UIAction();
    public UIAction InfoCallback = new UIAction();
    public UIAction AttackCallback = new UIAction();
    public UIAction EnemySquadMembersCallback = new UIAction();
    public UIAction OurSquadMembersCallback = new UIAction();
    public UIAction WarInfoCallback = new UIAction();
    public FxText ReturnHomeText;

    protected override void OnEnable()
    {
        base.OnEnable();
        ReturnHomeText.text = GlobalConstants.GuiButtons.AsteroidsHome;
        AttackButtonText.text = GlobalConstants.FormSquadWarMainConstants.AttackButtonText;
        WarInfoButton.FxTextProp.text = GlobalConstants.FormSquadWarMainConstants.WarInfoButtonText;
        WarInfoLootLabel.text = GlobalConstants.FormSquadWarMainConstants.WarWinLootLabelText;
        EnemySquadMembersButton.FxTextProp.text = GlobalConstants.FormSquadWarMainConstants.EnemyButtonText;
        OurSquadMembersButton.FxTextProp.text = GlobalConstants.FormSquadWarMainConstants.AllyButtonText;
        // Hidden every time the form is enabled, whatever the war state.
        AttackButton.gameObject.SetActive(false);
        ActivateButtons(true);
        CheckAttackRemainingCounterAndWarInfoLootGroupActive();
        SetupYouAreNotWarMemberLabelText();
    }

    private void SetupYouAreNotWarMemberLabelText()
    {
        // Visibility depends only on membership, meaning non-null war member data, while the text
        // chosen below depends only on the war state.
        bool isMember = (ClassSingleton<LibModel>.Instance.GetOurSquadWarMemberData() != null);
        YouAreNotWarMemberLabel.gameObject.SetActive(!isMember);
        SyncData.SquadWarState warState = GetWarState();
        // Searching and active share the battle text and results has its own. None, preparing and
        // any other value fall through to the preparation text.
        switch (warState)
        {
            case SyncData.SquadWarState.searching:
            case SyncData.SquadWarState.active:
                YouAreNotWarMemberLabel.text = GlobalConstants.FormSquadWarMainConstants.NotWarMemberBattle;
                break;
            case SyncData.SquadWarState.results:
                YouAreNotWarMemberLabel.text = GlobalConstants.FormSquadWarMainConstants.NotWarMemberBattleResult;
                break;
            case SyncData.SquadWarState.none:
            default:
                YouAreNotWarMemberLabel.text = GlobalConstants.FormSquadWarMainConstants.NotWarMemberPeparation;
                break;
        }
    }


    /// <summary>
    /// Reads squad_war_state from our squad info and casts it to the enum; with no squad info it
    /// falls back to the enum value 0.
    /// </summary>
    private static SyncData.SquadWarState GetWarState()
    {
        SyncData.SquadWarState warState = (SyncData.SquadWarState)(ClassSingleton<LibModel>.Instance.OurSquadInfo != null ?
            ClassSingleton<LibModel>.Instance.OurSquadInfo.squad_war_state : 0);
        return warState;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        ActivateButtons(false);
    }

    internal void SetPreparationLabel(string text)
    {
        PreparationTimeLabel.text = text;
    }

    public void UpdateAttackRemaingCounter(int remainingAttacks, int maxAttacks)
    {
        AttacksRemainingCounter.text = string.Format(GlobalConstants.FormSquadWarMainConstants.AttacksRemainingFormatText,
            TextHelper.ToDigitNumber(remainingAttacks),
            TextHelper.ToDigitNumber(maxAttacks));        
    }

    public void CheckAttackRemainingCounterAndWarInfoLootGroupActive()
    {
        bool isMember = (ClassSingleton<LibModel>.Instance.GetOurSquadWarMemberData() != null);
        // Both conditions are required: a non-member, or a member in any state other than active,
        // gets the attacks counter and loot group hidden.
        bool isEventActive = isMember && GetWarState() == SyncData.SquadWarState.active;
        AttacksRemainingCounter.gameObject.SetActive(isEventActive);
        WarInfoLootGroup.SetActive(isEventActive);
        // Shown in every state except preparing, regardless of membership; the war state is read
        // again here rather than reused from the line above.
        WinsAndProgressCountersGroup.SetActive(GetWarState() != SyncData.SquadWarState.preparing);
    }

    public void SetPreparationTimerActive(bool active)
    {
        PreparationTimeCounter.gameObject.SetActive(active);
    }

    public void UpdatePreparationTimeCounter(string preparationTime)
    {        
        // Reset is called before each new time string is assigned, on every update.
        PreparationTimeCounter.SetEmptyTimeFormatStrings();        
        PreparationTimeCounter.text = preparationTime;
    }

    public void UpdateMySliderProgres(float value)
    {
        // Only the width changes; the bar keeps its current height.
        MyProgressSlider.rectTransform.sizeDelta = new Vector2(GetProgressValue(value), MyProgressSlider.rectTransform.sizeDelta.y);
    }

    public void UpdateEnemySliderProgres(float value)
    {
        EnemyProgressSlider.rectTransform.sizeDelta = new Vector2(GetProgressValue(value), EnemyProgressSlider.rectTransform.sizeDelta.y);
    }

    /// <summary>
    /// Linear mapping with no clamping. Example: min 10, max 210, value 0.25 gives 200 * 0.25 + 10
    /// = 60; a value above 1 makes the bar wider than the maximum.
    /// </summary>
    private float GetProgressValue(float value)
    {
        return (ProgressSliderMaxWidth - ProgressSliderMinWidth) * value + ProgressSliderMinWidth;
    }

    public void UpdateMyWinsCounter(int winsCount, int allAttacks)
    {
        MyWinsCounter.text = TextHelper.ToDigitNumber(winsCount);
        MyAllAtckasCounter.text = TextHelper.ToDigitNumber(allAttacks);
    }

    public void UpdateEnemyWinsCounter(int winsCount, int allAttacks)
    {
        EnemyWinsCounter.text = TextHelper.ToDigitNumber(winsCount);
        EnemyAllAtckasCounter.text = TextHelper.ToDigitNumber(allAttacks);
    }

    public void UpdateMyStarsProgress(int currentStars, int maxStars)
    {
        // The guard avoids dividing by zero: with maxStars 0 or less the bar sits at the minimum
        // width. Example: 3 of 12 stars gives 0.25. The counter text shows only the current star
        // count.
        UpdateMySliderProgres(maxStars <= 0 ? 0 : (float)currentStars / (float)maxStars);
        MyProgressCounter.text = TextHelper.ToDigitNumber(currentStars);
    }

    public void UpdateEnemyStarsProgress(int currentStars, int maxStars)
    {
        UpdateEnemySliderProgres(maxStars <= 0 ? 0 : (float)currentStars / (float)maxStars);
        EnemyProgressCounter.text = TextHelper.ToDigitNumber(currentStars);
    }

    private void ActivateButtons(bool value)
    {
        // Only the return-home button is toggled: shown from OnEnable and hidden from OnDisable.
        ReturnHomeButton.gameObject.SetActive(value);
    }
    public void ReturnHomeButtonClicked()
    {
        // Every button handler here forwards to its own callback with a null argument, leaving the
        // actual action to whoever subscribed.
        InvokeUIAction(ReturnHomeCallback, null);
    }

    public void InfoButtonClicked()
    {
        InvokeUIAction(InfoCallback, null);
    }
    public void AttackButtonClicked()
    {
        InvokeUIAction(AttackCallback, null);
    }
    public void EnemySquadMembersButtonClicked()
    {
        InvokeUIAction(EnemySquadMembersCallback, null);
    }
    public void OurSquadMembersButtonClicked()
    {
        InvokeUIAction(OurSquadMembersCallback, null);
    }
    public void WarinfoButtonClicked()
    {
        InvokeUIAction(WarInfoCallback, null);
    }

    public void UpdateMySquadBadge(SyncData.Badge badge)
    {
        MySquadBadge.InitWithBadge(badge);
        MySquadBadge.SetScale(SQUAD_ICON_SIZE);
    }

    public void UpdateEnemySquadBadge(SyncData.Badge badge)
    {
        EnemySquadBadge.InitWithBadge(badge);
        EnemySquadBadge.SetScale(SQUAD_ICON_SIZE);
    }

    public void UpdateMySquadName(string name)
    {
        MySquadName.text = name;
    }

    public void UpdateEnemySquadName(string name)
    {
        EnemySquadName.text = name;
    }

    public void UpdateMySquadLevel(int level)
    {
        // The level group is visible only when the config flag equals 1, but the level text is
        // written either way, so it is already current if the flag changes.
        MySquadLevelCounterGroup.SetActive(ConfigConstants.show_squads_level == 1);
        MySquadLevelCounter.text = level.ToString();
    }

    public void UpdateEnemySquadLevel(int level)
    {
        EnemySquadLevelCounterGroup.SetActive(ConfigConstants.show_squads_level == 1);
        EnemySquadLevelCounter.text = level.ToString();
    }
}
