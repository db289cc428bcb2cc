/*
 * Fills the post-battle result screen from values a caller stores in the public hidden fields
 * before calling UpdateWidgets. UpdateWidgets sets the stars, fame, damage and resource counters,
 * the victory or defeat title, and both players' names, fame and level. It then builds the
 * lost-units scroll list and, on victory only, lays out the earned-resource groups and the crystal
 * icon. The scroll list's horizontal origin is captured on the first update and reused after that.
 * The loading label stays visible until the list reports that it has initialized, and button
 * presses arrive as PureMessage handlers that forward to the exit and share callbacks.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class FormBattleResult : PureForm
{
    // Public
    public Callback ExitBattleCallback;
    public Callback ShareCallback;
    public PureWidget ResourcesGroup;
    public PureWidget GotNothingGroup;
    public PureLORLEBEXLabelWidget GotNothingLabel;
    public PureLORLEBEXLabelWidget GotNothingReasonLabel;
    public PureWidget ResourcesMineralsGroup;
    public PureWidget ResourcesUraniumGroup;
    public PureWidget ResourcesGoldOreGroup;
    public PureWidget ResourcesCrystalGroup;
    /// <summary>
    /// X used for the crystal group while the build-laboratory hint is shown beside it, instead of
    /// lining up with the minerals group.
    /// </summary>
    public int ResourcesCrystalGroupWithHintX;
    public PureLORLEBEXLabelWidget BuildLaboratoryHint;
    /// <summary>
    /// Gap between the right edge of the crystal icon and the left edge of the hint.
    /// </summary>
    public int BuildLaboratoryHintOffset;

    public PureSprite CrystalSmallSprite;
    public PureSprite CrystalMiddleSprite;
    public PureSprite CrystalBigSprite;
    public PureSprite CrystalBoostSprite;

    /// <summary>
    /// Vertical spacing between resource groups, chosen by how many groups are shown; the
    /// four-group value is also used for any count other than two or three.
    /// </summary>
    public int ResourcesTwoGroupsOffset;
    public int ResourcesThreeGroupsOffset;
    public int ResourcesFourGroupsOffset;

    [HideInInspector]
    public string DefenderName = string.Empty;
    [HideInInspector]
    public string DefenderFame = string.Empty;
    [HideInInspector]
    public string DefenderLevel = string.Empty;

    [HideInInspector]
    public int OverallDamage;

    [HideInInspector]
    public int MineralsEarned;
    [HideInInspector]
    public int UraniumEarned;
    [HideInInspector]
    public int GoldOreEarned;
    [HideInInspector]
    public CrystalType CrystalEarned;
    [HideInInspector]
    public bool HasLootBuff;
    [HideInInspector]
    public bool HasCrystalBuff;

    [HideInInspector]
    public bool Victory;

    [HideInInspector]
    public int AttackerOriginalFame;

    [HideInInspector]
    public int Fame;
    [HideInInspector]
    public int Stars;

    //the battle was pvp
    [HideInInspector]
    public bool PVP;
    [HideInInspector]
    public List<DeployedUnits> LostUnits;

    public SmoothTextCounter overallDamageSprite;
    public SmoothTextCounter mineralsSprite;
    public SmoothTextCounter uraniumSprite;
    public SmoothTextCounter goldOreSprite;
    public SmoothTextCounter fameSprite;
    public SmoothTextCounter crystalSprite;

    public PureLORLEBEXLabelWidget attackerFame;
    public PureLORLEBEXLabelWidget defenderFame;
    public PureLORLEBEXLabelWidget victorySprite;
    public PureSprite titleGreen;
    public PureSprite titleRed;

    public PureLORLEBEXLabelWidget attackerName;
    public PureLORLEBEXLabelWidget defenderName;

    public PureLORLEBEXLabelWidget attackerLevel;
    public PureLORLEBEXLabelWidget defenderLevel;

    public PureWidget fameGroup;
    public PureLORLEBEXLabelWidget LoadingText;

    public PureWidget withFbButtons;
    public PureWidget withoutFbButtons;

    public PureScrollList DeployedUnitsList;

    //special sprites
    public StarsAnimator StarsAnimator;
    public exSpriteFontStyle FameColorDefeat;
    public exSpriteFontStyle FameColorVictory;
    public exSpriteFontStyle TitleVictoryColorStyle;
    public exSpriteFontStyle TitleDefeatColorStyle;
    //button
    public PureButton ContinueButton;
    public PureLORLEBEXLabelWidget ContinueButtonText;
    public PureLORLEBEXLabelWidget FBContinueButtonText;
    public PureButton ShareFBButton;
    public PureLORLEBEXLabelWidget ShareFBButtonText;
    public PureButton ShareFBGrayButton;
    public PureLORLEBEXLabelWidget ShareFBButtonGrayText;

    public PureLORLEBEXLabelWidget UnitsExpendedLabelText;
    public PureLORLEBEXLabelWidget OveralDamageLabelText;
    public PureLORLEBEXLabelWidget YouGotLabelText;

    public exSpriteFontStyle NormalCounterStyle;
    public exSpriteFontStyle BuffCounterStyle;

    /// <summary>
    /// Longest name shown uncut; longer names keep their first 17 characters followed by "...", so
    /// the shown text is exactly 20 characters.
    /// </summary>
    private int _maxUserNameLength = 20;
    /// <summary>
    /// Scroll list X captured on the first UpdateWidgets call and used as the fixed base for
    /// centering, so repeated updates don't add offsets to an already shifted position.
    /// </summary>
    private float? _scrollPosition;

    protected override void OnEnable()
    {
        base.OnEnable();

        OveralDamageLabelText.Text = GlobalConstants.FormBattleResultConstants.OveralDamageLabelText;
        YouGotLabelText.Text = GlobalConstants.FormBattleResultConstants.YouGotLabelText;
        ContinueButtonText.Text = GlobalConstants.FormBattleResultConstants.ContinueButtonText;
        FBContinueButtonText.Text = GlobalConstants.FormBattleResultConstants.ContinueButtonText;
        LoadingText.Text = GlobalConstants.DialogStrings.Loading;
        GotNothingLabel.Text = GlobalConstants.FormBattleResultConstants.GotNothing;
        GotNothingReasonLabel.Text = GlobalConstants.FormBattleResultConstants.GotNothingReason;
        BuildLaboratoryHint.Text = GlobalConstants.FormBattleResultConstants.BuildLaboratoryHint;
        // Subscribed here and removed in OnDisable, so a disabled form gets no list callbacks and
        // re-enabling doesn't add the handler twice.
        DeployedUnitsList.ScrollInitializedCallback += ScrollListInitizalized;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        DeployedUnitsList.ScrollInitializedCallback -= ScrollListInitizalized;
    }
    
    /// <summary>
    /// Hides the loading label that SetupScroll shows, once the list has initialized.
    /// </summary>
    private void ScrollListInitizalized(object obj)
    {
        LoadingText.Active = false;
    }

    /// <summary>
    /// Shows exactly one of the normal and gray share buttons.
    /// </summary>
    public void ChangeShareButtonState(bool gray)
    {
        ShareFBButton.Active = !gray;
        ShareFBGrayButton.Active = gray;
    }

    /// <summary>
    /// Switches between the button layout with share buttons and the one without, and gives both
    /// share labels the same text.
    /// </summary>
    public void ShowShareReplayButton(bool visible, bool shareButtonEnabled)
    {
        withFbButtons.Active = visible;
        withoutFbButtons.Active = !visible;
        ShareFBButtonText.Text = GlobalConstants.DialogStrings.ShareReplay;
        ShareFBButtonGrayText.Text = GlobalConstants.DialogStrings.ShareReplay;
    }
    
    public override void UpdateWidgets()
    {
        // Must be set before SetupScroll, which reads _scrollPosition.Value.
        if (_scrollPosition == null)
            _scrollPosition = DeployedUnitsList.Transform.X;

        // The damage counter shows its value followed by a percent sign and the damage text.
        overallDamageSprite.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
        // Zeroing every counter before the battle values are assigned further down means each
        // showing starts from zero rather than from the previous battle's figures.
        overallDamageSprite.CounterValue = 0;
        fameSprite.CounterValue = 0;
        mineralsSprite.CounterValue = 0;
        uraniumSprite.CounterValue = 0;
        goldOreSprite.CounterValue = 0;

        StarsAnimator.UpdateStars(Stars);

        // fame multiple counter
        if (Fame > 0)
        {
            fameSprite.LorlebexSprite.FontStyle = FameColorVictory;
            fameSprite.Mask = "+{0}";
        }
        else
        {
            fameSprite.LorlebexSprite.FontStyle = FameColorDefeat;
            fameSprite.Mask = string.Empty;
        }

        fameSprite.CounterValue = Fame;

        //victory
        if (Victory)
        {
            victorySprite.FontStyle = TitleVictoryColorStyle;
            victorySprite.Text = GlobalConstants.FormBattleResultConstants.VictoryTitleText;
        }
        else
        {
            victorySprite.FontStyle = TitleDefeatColorStyle;
            victorySprite.Text = GlobalConstants.FormBattleResultConstants.DefeatTitleText;
        }

        // Multiply counters
        overallDamageSprite.CounterValue = OverallDamage;
        mineralsSprite.CounterValue = MineralsEarned;
        uraniumSprite.CounterValue = UraniumEarned;
        goldOreSprite.CounterValue = GoldOreEarned;

        // One loot-buff flag styles all three resource counters; the crystal counter uses its own
        // flag in SetupCrystalSprite.
        exSpriteFontStyle style = HasLootBuff ? BuffCounterStyle : NormalCounterStyle;
        mineralsSprite.SetFontStyle(style);
        uraniumSprite.SetFontStyle(style);
        goldOreSprite.SetFontStyle(style);
        
        titleGreen.Active = Victory;
        titleRed.Active = !Victory;

        // Until the tutorial is completed, and whenever the user has no name, the generic player
        // text is shown.
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            if (!string.IsNullOrEmpty(UserInfo.get.userName))
            {
                string attackerNameString = string.Empty;
                string inputString = UserInfo.get.userName;

                // For example, a 25-character name becomes its first 17 characters plus "...".
                if (inputString.Length > _maxUserNameLength)
                {
                    attackerNameString = inputString.Remove(_maxUserNameLength - 3);
                    attackerNameString += "...";
                    attackerName.Text = attackerNameString;
                }
                else
                {
                    attackerName.Text = inputString;
                }
            }
            else
            {
                attackerName.Text = GlobalConstants.FormBattleResultConstants.PlayerText;
            }
        }
        else
        {
            attackerName.Text = GlobalConstants.FormBattleResultConstants.PlayerText;
        }

        attackerFame.Text = PureTextHelper.ToDigitNumber(AttackerOriginalFame);
        attackerLevel.Text = UserInfo.get.level.ToString();

        // Outside PVP the visited name is passed through L10N and cut like the attacker's; in PVP
        // the raw name is shown uncut, falling back to the undefined title when null.
        if (!PVP)
        {
            string userTitle = L10N.GetLocalizedL10NInfo(UserInfo.get.visitUserName);
            if (!string.IsNullOrEmpty(userTitle))
            {
                string defenderNameString = string.Empty;

                if (userTitle.Length > _maxUserNameLength)
                {
                    defenderNameString = userTitle.Remove(_maxUserNameLength - 3);
                    defenderNameString += "...";
                    defenderName.Text = defenderNameString;
                }
                else
                {
                    defenderName.Text = userTitle;
                }
            }
            else
            {
                defenderName.Text = GlobalConstants.QuestsTitles.Undefined;
            }
        }
        else
        {
            defenderName.Text = UserInfo.get.visitUserName ?? GlobalConstants.QuestsTitles.Undefined;   //no trim name - fixed width
        }
        
        defenderFame.Text = DefenderFame;
        defenderLevel.Text = DefenderLevel;
        // Defender level and the fame group are shown only in PVP.
        defenderLevel.Active = PVP;
        fameGroup.Active = PVP;
        
        // Adds losses entry by entry, counting a lost hero as one, and stops at the first positive
        // total, so lostUnits only tells whether anything was lost, not how many.
        int lostUnits = 0;
        if(LostUnits != null)
        {
            for(int i = 0; i < LostUnits.Count; ++i)
            {
                lostUnits += LostUnits[i].UnitsLost;
                if(LostUnits[i].IsHero)
                {
                    ++lostUnits;
                }

                if(lostUnits > 0)
                    break;
            }

            // When nothing was lost the list is emptied, so the scroll shows no entries and the
            // label reads as no units expended.
            if(lostUnits == 0)
            {
                LostUnits.Clear();
            }
        }

        UnitsExpendedLabelText.Text = LostUnits == null || LostUnits.Count == 0 || lostUnits == 0 ?
            GlobalConstants.FormBattleResultConstants.NoUnitsExpendedLabelText : GlobalConstants.FormBattleResultConstants.UnitsExpendedLabelText;

        SetupScroll();

        // Crystal setup must come first: it resets the crystal group and hint and sets
        // crystalSprite.Icon, which the hint placement during layout reads.
        if (Victory)
        {
            SetupCrystalSprite();
            SetupYPositionToResourcesEarnedGroups();
        }
    }

    /// <summary>
    /// Builds one scroll item per lost-unit entry, copying each into a new DeployedUnits with the
    /// clipping layer and mutations shown, and locks the list when every item fits.
    /// </summary>
    private void SetupScroll()
    {
        var data = new List<IScrollItemData>();

        // Number of items that fit the list width; for example, width 600 and element size 100
        // give 6.
        int showItemsAmount = (int)(DeployedUnitsList.Transform.Width / DeployedUnitsList.ElementDefaultSize);

        if (LostUnits != null)
        {
            for (int i = 0; i < LostUnits.Count; ++i)
            {
                var log = LostUnits[i];
                data.Add(new DeployedUnits(log.UnitClass, log.UnitsCount, log.UnitsLost, log.UnitLevel, "PureGUI_Clipping", showMutations: true, IsSpecial: false, IsHero: log.IsHero));
            }

            bool isCanMove = LostUnits.Count > showItemsAmount;
            DeployedUnitsList.Locked = !isCanMove;
            // When the items fit, the row is centred: with base X 0, width 600, item width 100 and
            // 4 entries, X becomes 0 + 300 - 200 = 100.
            DeployedUnitsList.Transform.X = isCanMove ? _scrollPosition.Value : _scrollPosition.Value + DeployedUnitsList.Transform.Width / 2f - DeployedUnitsList.Item.Transform.Width * LostUnits.Count / 2f;
        }
        else
        {
            DeployedUnitsList.Locked = true;
        }

        // Stays visible until ScrollListInitizalized hides it after the refresh.
        LoadingText.Active = true;
        DeployedUnitsList.ResetScrollPosAndBaseItem();
        // The list receives a copy of the built data.
        DeployedUnitsList.Refresh(new List<IScrollItemData>(data));
    }

    // Called by PureMessage
    void Exit_PureMessage()
    {
        if (ExitBattleCallback != null)
        {
            ExitBattleCallback();
        }
    }

    // Called by PureMessage
    void Share_PureMessage()
    {
        if (ShareCallback != null)
        {
            ShareCallback();
        }
    }

    /// <summary>
    /// Shows either the earned-resources group or the got-nothing group, as chosen by the caller.
    /// </summary>
    public void UpdateResourcesGroup(bool victory)
    {
        ResourcesGroup.Active = victory;
        GotNothingGroup.Active = !victory;
    }

    /// <summary>
    /// Resets the crystal group, then, if a crystal was earned, styles the counter by the crystal
    /// buff flag and picks, fills and shows the sprite for that crystal type as the counter's icon.
    /// The crystal group itself is made active in SetupYPositionToResourcesEarnedGroups.
    /// </summary>
    private void SetupCrystalSprite()
    {
        ResetCrystalGroup();

        if(CrystalEarned == CrystalType.none)
            return;

        exSpriteFontStyle style = HasCrystalBuff ? BuffCounterStyle : NormalCounterStyle;
        crystalSprite.SetFontStyle(style);
        
        PureSprite crystalObject = FormUtility.ChooseCrystalObject(CrystalEarned, CrystalSmallSprite, CrystalMiddleSprite, CrystalBigSprite, CrystalBoostSprite);
        
        if (crystalObject != null)
        {
            FormUtility.SetupImageToCrystalIcon(CrystalEarned, crystalObject);
            crystalObject.Active = true;
            crystalSprite.Icon = crystalObject;
        }
    }

    /// <summary>
    /// Stacks the groups in list order, centred on zero. For three groups of height 40 with offset
    /// 10, the total height is 3*40 + 2*10 = 140, the first centre is -70 + 20 = -50, and the
    /// groups land at -50, 0 and 50. Every step uses the first group's height.
    /// </summary>
    private void SetYPositionsToResourcesEarned(List<PureWidget> groups)
    {
        if (groups == null || groups.Count == 0)
        {
            return;
        }
        
        int offset = groups.Count == 2 ? ResourcesTwoGroupsOffset :
            groups.Count == 3 ? ResourcesThreeGroupsOffset : ResourcesFourGroupsOffset;

        float groupHeight = groups[0].Transform.Height;

        float totalHeight = groups.Count * groupHeight + (groups.Count - 1) * offset;
        float startPos = -totalHeight / 2f + groupHeight / 2f;

        for (int i = 0; i < groups.Count; ++i)
        {
            PureWidget group = groups[i];
            group.Transform.Y = startPos;

            // The crystal group's X and hint are set here, before its transform is updated.
            ControlCrystalGroupBuildLaboratoryHint(group);

            group.Transform.UpdateTransform();
            startPos += groupHeight + offset;
        }
    }

    /// <summary>
    /// Acts only on the crystal group. If the user has built at least one yellow crystal nest, the
    /// group lines up with the minerals group and no hint is shown; otherwise it moves to
    /// ResourcesCrystalGroupWithHintX and the hint appears right of the crystal icon, when there is
    /// one.
    /// </summary>
    private void ControlCrystalGroupBuildLaboratoryHint(PureWidget group)
    {
        if (group != ResourcesCrystalGroup)
        {
            return;
        }

        bool hasBuildYellowNest = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "buildings", ((int)StaticBuildID.YELLOW_CRYSTAL_NEST).ToString()) > 0;
        
        group.Transform.X = hasBuildYellowNest ? ResourcesMineralsGroup.Transform.X : ResourcesCrystalGroupWithHintX;

        if (hasBuildYellowNest)
        {
            return;
        }
        
        if(crystalSprite.Icon == null)
            return;

        BuildLaboratoryHint.Active = true;
        // Puts the hint's left edge BuildLaboratoryHintOffset past the icon's right edge: icon X
        // 0, width 40, offset 10 and hint width 100 give 0 + 20 + 10 + 50 = 80.
        BuildLaboratoryHint.Transform.X = crystalSprite.Icon.Transform.X + (crystalSprite.Icon.Transform.Width / 2f) + BuildLaboratoryHintOffset + BuildLaboratoryHint.Transform.Width / 2f;
        BuildLaboratoryHint.Transform.UpdateTransform();
    }

    /// <summary>
    /// Minerals and uranium are always listed; gold ore only when its feature is on and the battle
    /// was PVP, and crystal only when one was earned, so two to four groups reach the layout.
    /// </summary>
    private void SetupYPositionToResourcesEarnedGroups()
    {
        List<PureWidget> groups = new List<PureWidget>();
        groups.Add(ResourcesMineralsGroup);
        groups.Add(ResourcesUraniumGroup);

        if(Feature.GoldOreGUI() && PVP)
        {
            ResourcesGoldOreGroup.Active = true;
            groups.Add(ResourcesGoldOreGroup);
        }
        else
        {
            ResourcesGoldOreGroup.Active = false;
        }
        

        if (CrystalEarned != CrystalType.none)
        {
            ResourcesCrystalGroup.Active = true;
            groups.Add(ResourcesCrystalGroup);
        }

        SetYPositionsToResourcesEarned(groups);
    }

    /// <summary>
    /// Hides the crystal group, every crystal sprite and the hint, so a previous result's crystal
    /// doesn't carry over.
    /// </summary>
    private void ResetCrystalGroup()
    {
        ResourcesCrystalGroup.Active = false;
        CrystalSmallSprite.Active = false;
        CrystalMiddleSprite.Active = false;
        CrystalBigSprite.Active = false;
        CrystalBoostSprite.Active = false;
        BuildLaboratoryHint.Active = false;
    }
}
