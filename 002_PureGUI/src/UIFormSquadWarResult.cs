/*
 * Fills a squad war result screen from the LibModel singleton. UpdateResultsFromModel copies our
 * squad and its enemy into public fields: result, names, badges, levels, stars and attack stats.
 * It also derives loot amounts and experience into those fields, then calls UpdateWidgets to push
 * them into texts, badges and loot counters. Result sets the title text, its font style and which
 * colored title background is shown. OnEnable reapplies the static label texts, the two loading
 * methods toggle content against a loading message, and the button handlers raise UIAction events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using static SyncData;

public class UIFormSquadWarResult : UIForm
{
    /// <summary>
    /// Codes passed to LibProcessor.GetConfigSquadExpByCode in UpdateExperience; each one selects a
    /// config entry whose "exp" value is read.
    /// </summary>
    private const int ONE_BASE_DESTROY_EXP_CODE = 1;
    private const int WAR_VICTORY_EXP_CODE = 2;
    private const int STARS_30_PERCENT_EXP_CODE = 3;
    private const int STARS_60_PERCENT_EXP_CODE = 4;

    public FxText TitleSprite;

    public UIBadgeWidget MySquadBadge;
    public FxText MySquadNameCounter;
    public FxText MySquadStarsCounter;

    public UIBadgeWidget EnemySquadBadge;
    public FxText EnemySquadNameCounter;
    public FxText EnemySquadStarsCounter;

    #region Exp labels
    public FxText EarnedExpLabel;
    public FxText ExpForDestroyLabel;
    public FxText FirstWarExpStarsLabel;
    public FxText SecondWarExpStarsLabel;
    public FxText WarVictoryExpLabel;
    #endregion
    //My squad counters
    public FxText MySquadExpForDestroyCounter;
    public FxText MySquadFirstWarExpStarsCounter;
    public FxText MySquadSecondWarExpStarsCounter;
    public FxText MySquadWarVictoryExpCounter;
    //Enemy squad counters
    public FxText EnemySquadExpForDestroyCounter;
    public FxText EnemySquadFirstWarExpStarsCounter;
    public FxText EnemySquadSecondWarExpStarsCounter;
    public FxText EnemySquadWarVictoryExpCounter;

    public FxText WarReportLabel;
    public FxText AttacksUsedLabel;
    public FxText AttacksWonLabel;
    public FxText NewStarsPerAttackLabel;
    public FxText AverageDestructionLabel;

    public FxText MySquadAttacksUsedCounter;
    public FxText MySquadAttacksWonCounter;
    public FxText MySquadNewStarsPerAttackCounter;
    public FxText MySquadAverageDestructionCounter;

    public FxText EnemySquadAttacksUsedCounter;
    public FxText EnemySquadAttacksWonCounter;
    public FxText EnemySquadNewStarsPerAttackCounter;
    public FxText EnemySquadAverageDestructionCounter;

    /// <summary>
    /// Parent of the loot counters; SetupSmoothCounters hides it whenever it gets no loot.
    /// </summary>
    public VerticalLayoutGroup SmoothCountersLayout;
    public FxText SmoothCountersLabel;
    /// <summary>
    /// Slots are filled in order from a Cost array; slots past the array length are hidden, and
    /// costs past the slot count are not shown.
    /// </summary>
    public UISmoothTextCounter[] SmoothCounters;

    public FX_Btn VeiwMapButton;
    public FX_Btn StartWarButton;
    public FxText LoadingTextCounter;

    /// <summary>
    /// The hidden fields below hold the snapshot written by UpdateResultsFromModel and
    /// UpdateExperience and read by UpdateWidgets.
    /// </summary>
    [HideInInspector]
    public SyncData.Badge EnemySquadIcon;
    [HideInInspector]
    public string EnemySquadName;
    [HideInInspector]
    public int EnemySquadStars;
    [HideInInspector]
    public int EnemySquadLevel;
    [HideInInspector]
    public int EnemySquadAttacksUsed;
    [HideInInspector]
    public int EnemySquadAttacksWon;
    [HideInInspector]
    public string EnemySquadNewStarsPerAttack;
    [HideInInspector]
    public string EnemySquadAverageDestruction;

    [HideInInspector]
    public SyncData.Badge MySquadIcon;
    [HideInInspector]
    public string MySquadName;
    [HideInInspector]
    public int MySquadStars;
    [HideInInspector]
    public int MySquadLevel;
    [HideInInspector]
    public int MySquadAttacksUsed;
    [HideInInspector]
    public int MySquadAttacksWon;
    [HideInInspector]
    public string MySquadNewStarsPerAttack;
    [HideInInspector]
    public string MySquadAverageDestruction;

    [HideInInspector]
    public int MySquadExpForDestroy;
    [HideInInspector]
    public int MySquadFirstWarExpStars;
    [HideInInspector]
    public int MySquadSecondWarExpStars;
    [HideInInspector]
    public int MySquadWarVictoryExp;
    [HideInInspector]
    public int EnemySquadExpForDestroy;
    [HideInInspector]
    public int EnemySquadFirstWarExpStars;
    [HideInInspector]
    public int EnemySquadSecondWarExpStars;
    [HideInInspector]
    public int EnemySquadWarVictoryExp;

    /// <summary>
    /// After SetTitleBack, only the background matching Draw, Victory or Defeated is active; for
    /// any other Result all three are off. ResetTitleBack shows only the blue one.
    /// </summary>
    public GameObject BlueTitleBack;
    public GameObject GreenTitleBack;
    public GameObject RedTitleBack;

    [HideInInspector]
    public ButtleResult Result;

    [HideInInspector]
    public Cost[] Loot;

    public GameObject MySquadLevelCounterGroup;
    public FxText MySquadLevelCounter;

    public GameObject EnemySquadLevelCounterGroup;
    public FxText EnemySquadLevelCounter;

    public FxFontStyle TitleVictoryColorStyle;
    public FxFontStyle TitleDefeatColorStyle;

    public void SetStartWarButtonState(bool active)
    {
        StartWarButton.gameObject.SetActive(active);
    }

    /// <summary>
    /// Label texts are reapplied each time the form becomes enabled, not only once.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        LocalizeLocalizableSpritesTexts();
    }

    private void LocalizeLocalizableSpritesTexts()
    {
        //Exp labels
        EarnedExpLabel.text = GlobalConstants.FormSquadWarResultConstants.EarnedExpText;
        ExpForDestroyLabel.text = GlobalConstants.FormSquadWarResultConstants.ExpForDestroyText;
        // The configured star counts are inserted into the label text. UpdateExperience compares
        // the same counts against star percentages.
        FirstWarExpStarsLabel.text = string.Format(GlobalConstants.FormSquadWarResultConstants.EarnedStarsFormatText, ConfigConstants.first_war_exp_stars_count);
        SecondWarExpStarsLabel.text = string.Format(GlobalConstants.FormSquadWarResultConstants.EarnedStarsFormatText, ConfigConstants.second_war_exp_stars_count);
        WarVictoryExpLabel.text = GlobalConstants.FormSquadWarResultConstants.WarVictoryText;
        //War statistics
        WarReportLabel.text = GlobalConstants.FormSquadWarResultConstants.WarReportText;
        AttacksUsedLabel.text = GlobalConstants.FormSquadWarResultConstants.AttacksUsedText;
        AttacksWonLabel.text = GlobalConstants.FormSquadWarResultConstants.AttacksWonText;
        NewStarsPerAttackLabel.text = GlobalConstants.FormSquadWarResultConstants.NewStarsPerAttackText;
        AverageDestructionLabel.text = GlobalConstants.FormSquadWarResultConstants.AverageDestructionText;

        SmoothCountersLabel.text = GlobalConstants.FormSquadWarResultConstants.YouCanCollectLootText;
        VeiwMapButton.FxTextProp.text = GlobalConstants.FormSquadWarResultConstants.ViewMapButtonText;
        StartWarButton.FxTextProp.text = GlobalConstants.FormSquadWarResultConstants.StartWarButtonText;
    }

    /// <summary>
    /// Only copies cached fields into widgets and reads nothing from the model, so the fields must
    /// be filled first; UpdateResultsFromModel calls this as its last step. Counts go through
    /// TextHelper.ToDigitNumber, while per-attack stars and destruction are already formatted
    /// strings.
    /// </summary>
    public void UpdateWidgets()
    {
        SetTitleBack();
        SetTitleText();
        EnemySquadBadge.InitWithBadge(EnemySquadIcon);
        EnemySquadNameCounter.text = EnemySquadName;
        EnemySquadStarsCounter.text = TextHelper.ToDigitNumber(EnemySquadStars);
        EnemySquadAttacksUsedCounter.text = TextHelper.ToDigitNumber(EnemySquadAttacksUsed);
        EnemySquadAttacksWonCounter.text = TextHelper.ToDigitNumber(EnemySquadAttacksWon);
        EnemySquadNewStarsPerAttackCounter.text = EnemySquadNewStarsPerAttack;
        EnemySquadAverageDestructionCounter.text = EnemySquadAverageDestruction;

        MySquadBadge.InitWithBadge(MySquadIcon);
        MySquadNameCounter.text = MySquadName;
        MySquadStarsCounter.text = TextHelper.ToDigitNumber(MySquadStars);
        MySquadAttacksUsedCounter.text = TextHelper.ToDigitNumber(MySquadAttacksUsed);
        MySquadAttacksWonCounter.text = TextHelper.ToDigitNumber(MySquadAttacksWon);
        MySquadNewStarsPerAttackCounter.text = MySquadNewStarsPerAttack;
        MySquadAverageDestructionCounter.text = MySquadAverageDestruction;

        MySquadExpForDestroyCounter.text = TextHelper.ToDigitNumber(MySquadExpForDestroy);
        MySquadFirstWarExpStarsCounter.text = TextHelper.ToDigitNumber(MySquadFirstWarExpStars);
        MySquadSecondWarExpStarsCounter.text = TextHelper.ToDigitNumber(MySquadSecondWarExpStars);
        MySquadWarVictoryExpCounter.text = TextHelper.ToDigitNumber(MySquadWarVictoryExp);

        EnemySquadExpForDestroyCounter.text = TextHelper.ToDigitNumber(EnemySquadExpForDestroy);
        EnemySquadFirstWarExpStarsCounter.text = TextHelper.ToDigitNumber(EnemySquadFirstWarExpStars);
        EnemySquadSecondWarExpStarsCounter.text = TextHelper.ToDigitNumber(EnemySquadSecondWarExpStars);
        EnemySquadWarVictoryExpCounter.text = TextHelper.ToDigitNumber(EnemySquadWarVictoryExp);

        // A null or empty Loot hides the whole loot area.
        SetupSmoothCounters(GlobalConstants.FormSquadWarResultConstants.YouCanCollectLootText, Loot);
    }

    private void SetTitleText()
    {
        // Only Defeated gets the defeat style; Draw and any other value use the victory style.
        TitleSprite.FxFontStyle = Result == ButtleResult.Defeated ? TitleDefeatColorStyle : TitleVictoryColorStyle;

        switch (Result)
        {
            case ButtleResult.Draw:
                TitleSprite.text = GlobalConstants.FormBattleResultConstants.DrawTitleText;
                break;
            case ButtleResult.Victory:
                TitleSprite.text = GlobalConstants.FormBattleResultConstants.VictoryTitleText;
                break;
            case ButtleResult.Defeated:
                TitleSprite.text = GlobalConstants.FormBattleResultConstants.DefeatTitleText;
                break;
            // An unrecognized result leaves the title blank.
            default:
                TitleSprite.text = string.Empty;
                break;
        }
    }

    /// <summary>
    /// Example: 3 costs and 5 slots show slots 0 to 2 and hide 3 and 4; 3 costs and 2 slots drop
    /// the third cost.
    /// </summary>
    public void SetupSmoothCounters(string smoothCountersLabel, params Cost[] counterValues)
    {
        // Hidden first so the early return leaves the area hidden instead of showing stale
        // counters.
        SmoothCountersLayout.gameObject.SetActive(false);

        if (counterValues == null || counterValues.Length == 0)
        {
            return;
        }

        SmoothCountersLayout.gameObject.SetActive(true);
        // The label is hidden when the text is null or empty, but the text is still assigned.
        SmoothCountersLabel.gameObject.SetActive(!string.IsNullOrEmpty(smoothCountersLabel));
        SmoothCountersLabel.text = smoothCountersLabel;

        int minCount = Mathf.Min(SmoothCounters.Length, counterValues.Length);

        for (int i = 0; i < minCount; i++)
        {
            UISmoothTextCounter counter = SmoothCounters[i];
            counter.gameObject.SetActive(true);
            counter.CostValue = counterValues[i];
        }

        for (int i = minCount; i < SmoothCounters.Length; i++)
        {
            SmoothCounters[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Button handlers; each forwards its matching UIAction to InvokeUIAction.
    /// </summary>
    public void ViewMap()
    {
        InvokeUIAction(ViewMapEvent);
    }

    public void StartWar()
    {
        InvokeUIAction(StartWarEvent);
    }

    public void Close()
    {
        InvokeUIAction(CloseEvent);
    }

    /// <summary>
    /// Events raised by ViewMap, StartWar and Close through InvokeUIAction.
    /// </summary>
    public UIForm.UIAction ViewMapEvent = new UIForm.UIAction();
    public UIForm.UIAction StartWarEvent = new UIForm.UIAction();
    public UIForm.UIAction CloseEvent = new UIForm.UIAction();

    /// <summary>
    /// Loading state: hides the logical groups, shows the loading text and forces the blue-only
    /// title background regardless of Result.
    /// </summary>
    public void HideContentShowLoadingMessage()
    {
        DisableAllLogicalGroups();
        LoadingTextCounter.gameObject.SetActive(true);
        ResetTitleBack();
    }

    /// <summary>
    /// Restores the content and picks the title background from the current Result, so Result
    /// should be set before this call.
    /// </summary>
    public void ShowContentHideLoadingMessage()
    {
        EnableAllLogicalGroups();
        LoadingTextCounter.gameObject.SetActive(false);
        SetTitleBack();
    }

    private void SetTitleBack()
    {
        BlueTitleBack.SetActive(Result == ButtleResult.Draw);
        GreenTitleBack.SetActive(Result == ButtleResult.Victory);
        RedTitleBack.SetActive(Result == ButtleResult.Defeated);
    }

    private void ResetTitleBack()
    {
        BlueTitleBack.SetActive(true);
        GreenTitleBack.SetActive(false);
        RedTitleBack.SetActive(false);
    }

    /// <summary>
    /// Returns early without touching any field or widget if either our squad or its enemy squad is
    /// missing. Result is read first because the loot percentage and experience depend on it.
    /// UpdateWidgets runs last so it sees every updated field.
    /// </summary>
    internal void UpdateResultsFromModel()
    {
        if(ClassSingleton<LibModel>.get.OurSquadInfo == null || ClassSingleton<LibModel>.get.OurSquadInfo.enemy_squad == null)
        {
            return;
        }
        Result = ClassSingleton<LibModel>.get.OurSquadInfo.GetSquadWarResult();

        MySquadName = ClassSingleton<LibModel>.get.OurSquadInfo.name;
        MySquadIcon = ClassSingleton<LibModel>.get.OurSquadInfo.badge;
        EnemySquadName = ClassSingleton<LibModel>.get.OurSquadInfo.enemy_squad.name; ;
        EnemySquadIcon = ClassSingleton<LibModel>.get.OurSquadInfo.enemy_squad.badge;

        MySquadLevel = ClassSingleton<LibModel>.get.OurSquadInfo.lvl;
        EnemySquadLevel = ClassSingleton<LibModel>.get.OurSquadInfo.enemy_squad.lvl;

        MySquadStars = ClassSingleton<LibModel>.get.OurSquadInfo.GetOurSquadCurrentStars();
        EnemySquadStars = ClassSingleton<LibModel>.get.OurSquadInfo.GetEnemySquadCurrentStars();

        // The "0.00" format always gives two decimals, for example 1.5 becomes "1.50". Both
        // formats use the current culture's decimal separator.
        MySquadNewStarsPerAttack = ClassSingleton<LibModel>.get.OurSquadInfo.GetOurAverageNewStarsPerAttack().ToString("0.00");
        EnemySquadNewStarsPerAttack = ClassSingleton<LibModel>.get.OurSquadInfo.GetEnemyAverageNewStarsPerAttack().ToString("0.00"); ;

        // N2 adds group separators and two decimals, for example 1234.5 becomes "1,234.50 %" under
        // a culture that groups with commas.
        MySquadAverageDestruction = String.Format("{0:N2} %", ClassSingleton<LibModel>.get.OurSquadInfo.GetOurAverageDmgPerAttack());
        EnemySquadAverageDestruction = String.Format("{0:N2} %", ClassSingleton<LibModel>.get.OurSquadInfo.GetEnemyAverageDmgPerAttack());

        MySquadAttacksUsed = ClassSingleton<LibModel>.get.OurSquadInfo.GetOurTotalAttacks();
        EnemySquadAttacksUsed = ClassSingleton<LibModel>.get.OurSquadInfo.GetEnemyTotalAttacks();

        MySquadAttacksWon = ClassSingleton<LibModel>.get.OurSquadInfo.GetOurVictoriousAttacks();
        EnemySquadAttacksWon = ClassSingleton<LibModel>.get.OurSquadInfo.GetEnemyVictoriousAttacks();

        // Level widgets are written here directly, because UpdateWidgets does not touch them.
        UpdateMySquadLevel();
        UpdateEnemySquadLevel();

        // Starts from the won percentage; only Defeated and Draw replace it, so any other result
        // keeps the won value.
        float lootPercent = ConfigConstants.squadwar_won_percent;
        if(Result == ButtleResult.Defeated)
        {
            lootPercent = ConfigConstants.squadwar_lost_percent;
        }
        else if(Result == ButtleResult.Draw)
        {
            lootPercent = ConfigConstants.squadwar_tie_percent;
        }
        // Dividing by 100 turns a config value such as 40 into the factor 0.4; the clamp raises a
        // negative result to 0.
        lootPercent = Mathf.Clamp(lootPercent / 100, 0, 100);

        // With no member data every amount is 0, but the array still has three entries, so the
        // loot area is shown with zeros.
        SquadWarMember ourMemberData = ClassSingleton<LibModel>.get.GetOurSquadWarMemberData();

        // Each amount is floored after scaling, for example 1234 minerals at 0.4 gives 493.6,
        // which becomes 493.
        Loot = new Cost[]
        {
            new CostValueType(Mathf.FloorToInt((ourMemberData == null) ? 0 : ourMemberData.mineral_total_loot * lootPercent), ResourceType.minerals),
            new CostValueType(Mathf.FloorToInt((ourMemberData == null) ? 0 : ourMemberData.uranium_total_loot * lootPercent), ResourceType.uranium),
            new CostValueType(Mathf.FloorToInt((ourMemberData == null) ? 0 : ourMemberData.gold_ore_total_loot * lootPercent), ResourceType.gold_ore)
        };

        UpdateExperience(Result);
        UpdateWidgets();
    }

    /// <summary>
    /// Fills the four experience pairs. War victory experience goes only to the winning side. Star
    /// experience depends on each side's stars as a percentage of its maximum. Base destruction
    /// experience is the per-base value times the bases destroyed. A config entry that is not found
    /// leaves the fields it would set holding their earlier values.
    /// </summary>
    private void UpdateExperience(ButtleResult warResult)
    {
        if (ClassSingleton<LibModel>.get.OurSquadInfo == null || ClassSingleton<LibModel>.get.OurSquadInfo.enemy_squad == null)
        {
            return;
        }

        Dictionary<string, object> warVictoryExpData = LibProcessor.GetConfigSquadExpByCode(WAR_VICTORY_EXP_CODE);
        if (warVictoryExpData != null)
        {
            // On a Draw both sides get 0. The (int) cast unboxes the value, so "exp" must be
            // stored as a boxed int.
            MySquadWarVictoryExp = (warResult == ButtleResult.Victory) ? (int)DictionaryUtils.GetValueOrDefault<string, object>(warVictoryExpData, "exp", 0) : 0;
            EnemySquadWarVictoryExp = (warResult == ButtleResult.Defeated) ? (int)DictionaryUtils.GetValueOrDefault<string, object>(warVictoryExpData, "exp", 0) : 0;
        }

        // Integer arithmetic truncates: 7 of 20 stars gives 35, and 2 of 3 gives 66.
        int currentOurStars = ClassSingleton<LibModel>.get.OurSquadInfo.GetOurSquadCurrentStars() * 100 / ClassSingleton<LibModel>.get.OurSquadInfo.GetOurSquadMaxStars();
        int currentEnemyStars = ClassSingleton<LibModel>.get.OurSquadInfo.GetEnemySquadCurrentStars() * 100 / ClassSingleton<LibModel>.get.OurSquadInfo.GetEnemySquadMaxStars();

        Dictionary<string, object> starsExpData = LibProcessor.GetConfigSquadExpByCode(STARS_30_PERCENT_EXP_CODE); //30 % Stars

        if (warVictoryExpData != null)
        {
            // Experience is awarded when the percentage reaches the configured count. For example,
            // with a count of 30, 35 earns it and 29 does not.
            MySquadFirstWarExpStars = currentOurStars < ConfigConstants.first_war_exp_stars_count ? 0 : (int)DictionaryUtils.GetValueOrDefault<string, object>(starsExpData, "exp", 0);
            EnemySquadFirstWarExpStars = currentEnemyStars < ConfigConstants.first_war_exp_stars_count ? 0 : (int)DictionaryUtils.GetValueOrDefault<string, object>(starsExpData, "exp", 0);
        }

        Dictionary<string, object> secondStarsExpData = LibProcessor.GetConfigSquadExpByCode(STARS_60_PERCENT_EXP_CODE); //60 % Stars

        if (warVictoryExpData != null)
        {
            // Same rule with the second configured count. For example, with 60, a squad at 66
            // earns both star rewards, while one at 35 earns only the first.
            MySquadSecondWarExpStars = currentOurStars < ConfigConstants.second_war_exp_stars_count ? 0 : (int)DictionaryUtils.GetValueOrDefault<string, object>(secondStarsExpData, "exp", 0);
            EnemySquadSecondWarExpStars = currentEnemyStars < ConfigConstants.second_war_exp_stars_count ? 0 : (int)DictionaryUtils.GetValueOrDefault<string, object>(secondStarsExpData, "exp", 0);
        }

        // The counts cross over: bases our squad destroyed feed our experience, and bases the
        // enemy destroyed feed the enemy's.
        var enemyDestroyedBases = ClassSingleton<LibModel>.get.OurSquadInfo.GetDestroyedByOurSquadBasesCount();
        var ourDestroyedBases = ClassSingleton<LibModel>.get.OurSquadInfo.GetDestroyedByEnemySquadBasesCount();

        Dictionary<string, object> oneBaseExpData = LibProcessor.GetConfigSquadExpByCode(ONE_BASE_DESTROY_EXP_CODE);
        if (oneBaseExpData != null)
        {
            // Per-base experience times the count, for example 10 per base and 4 bases gives 40.
            MySquadExpForDestroy = (int)DictionaryUtils.GetValueOrDefault<string, object>(oneBaseExpData, "exp", 0) * enemyDestroyedBases;
            EnemySquadExpForDestroy = (int)DictionaryUtils.GetValueOrDefault<string, object>(oneBaseExpData, "exp", 0) * ourDestroyedBases;
        }
    }

    /// <summary>
    /// The level group is visible only when show_squads_level equals 1, but the level text is set
    /// either way.
    /// </summary>
    public void UpdateMySquadLevel()
    {
        MySquadLevelCounterGroup.SetActive(ConfigConstants.show_squads_level == 1);
        MySquadLevelCounter.text = MySquadLevel.ToString();
    }

    /// <summary>
    /// Same visibility rule as UpdateMySquadLevel, applied to the enemy's level group.
    /// </summary>
    public void UpdateEnemySquadLevel()
    {
        EnemySquadLevelCounterGroup.SetActive(ConfigConstants.show_squads_level == 1);
        EnemySquadLevelCounter.text = EnemySquadLevel.ToString();
    }
}
