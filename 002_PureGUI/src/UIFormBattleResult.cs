/*
 * Fills in the post-battle results screen. Callers set the hidden public fields (outcome, earned
 * resources, fame, names and lost units) and then call UpdateWidgets. UpdateWidgets sets the
 * groups, counters, title, names and the lost-units scroll list in one pass. Crystal and
 * resource-counter layout are applied only on victory. The lost-units list shows a loading text
 * until the scroll raises ScrollInitialized. The handler then hides that text and locks or unlocks
 * scrolling by content size. The subscription is guarded so it is added once, and it is removed on
 * disable.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
public class UIFormBattleResult : UIForm
{
	private const int LaboratoryBuildingCode = 75100;

	public GameObject GotNothingGroup;
	public FxText TitleText;
	public FxText GotNothingLabel;
	public FxText GotNothingReasonLabel;
	public HorizontalLayoutGroup GotNothingLabelAndFameLayout;
	public GameObject YouGotConentPanelGroup;
	public FxText BuildLaboratoryHint;
	public int ResourcesThreeGroupsSpacing;
	public int ResourcesFourGroupsSpacing;
	public int ResourcesFourGroupsWithLaboratoryHintSpacing;

	[HideInInspector]
	public bool CampaignDefenceMode;
	[HideInInspector]
	public bool StreamingReplayMode;
	[HideInInspector]
	public bool StreamingDefenceSW;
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
	public int MineralsLootBuff;
	[HideInInspector]
	public int UraniumLootBuff;
	[HideInInspector]
	public int GoldOreLootBuff;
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
	[HideInInspector]
	public bool PVP;
	[HideInInspector]
	public List<DeployedUnits> LostUnits;
	[HideInInspector]
	public int DefenderFame;
	[HideInInspector]
	public string AttackerName = string.Empty;
	[HideInInspector]
	public string AttackerLevel = string.Empty;
	[HideInInspector]
	public string DefenderName = string.Empty;
	[HideInInspector]
	public string DefenderLevel = string.Empty;
	[HideInInspector]
	public bool OneStarBattle;
	public UIScrollLayoutGroup ResourcesCountersLayout;
	public UISmoothTextCounter OverallDamageCounter;
	public UISmoothTextCounter FameCounter;
	public UISmoothTextCounter MineralsCounter;
	public UISmoothTextCounter UraniumCounter;
	public UISmoothTextCounter GoldOreCounter;
	public UISmoothTextCounter MineralsLootCounter;
	public UISmoothTextCounter UraniumLootCounter;
	public UISmoothTextCounter GoldOreLootCounter;
	public GameObject ResourcesPanel;
	public GameObject CrystalGroup;
	public FxText CrystalCounter;
	public Image CrystalSmallSprite;
	public Image CrystalMiddleSprite;
	public Image CrystalBigSprite;
	public Image CrystalBoostSprite;
	public Image TitleGreenBack;
	public Image TitleRedBack;
	public UISmoothTextCounter AttackerFameCounter;
	public UISmoothTextCounter DefenderFameCounter;
	public FxText AttackerNameText;
	public FxText DefenderNameText;
	public FxText AttackerLevelText;
	public FxText DefenderLevelText;
	public FxText AttackerRoleLabel;
	public FxText DefenderRoleLabel;
	public FxText LoadingText;
	public UIScrollList DeployedUnitsList;

	public UIMaskableGraphicAnimator FiveStarsAnimator;
	public UIMaskableGraphicAnimator OneStarAnimator;

	public FxFontStyle FameColorDefeat;
	public FxFontStyle FameColorVictory;
	public FxFontStyle TitleVictoryColorStyle;
	public FxFontStyle TitleDefeatColorStyle;

	public FX_Btn ContinueButton;
	public FX_Btn ShareReplayButton;
	public bool Squadwar;

	public FxText UnitsExpendedLabelText;
	public FxText OveralDamageLabelText;
	public FxText YouGotLabelText;

	public FxFontStyle NormalCounterStyle;
	public FxFontStyle BuffCounterStyle;

	public GameObject ScrollShadowsGroup;
	public ScrollButtonsController ScrollButtons;

	public GameObject OneStarDamageGroup;
	public GameObject FiveStarsDamageGroup;

	private int _maxUserNameLength = 20;
	private float? _scrollPosition;
	private bool _subscribedToScrollIitialized;

	public UIAction CloseEvent = new UIAction();
	public UIAction ShareEvent = new UIAction();

	/// <summary>
	/// True for campaign defence, or for a streaming replay that is not the SW variant. In both
	/// cases the shown outcome is inverted from Victory.
	/// </summary>
	public bool OurDefence()
	{
		return CampaignDefenceMode || StreamingReplayNotSW;
	}

	public bool StreamingReplayNotSW
	{
		get
		{
			return StreamingReplayMode && !StreamingDefenceSW;
		}
	}

	/// <summary>
	/// One-star battles use their own animator. Every other battle uses the five-star one.
	/// </summary>
	public UIMaskableGraphicAnimator StarsAnimator
	{
		get
		{
			return OneStarBattle ? OneStarAnimator : FiveStarsAnimator;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		UnsubscribeFromScrollIitialized();
	}

	void SetDefaultTextValues()
	{
		OveralDamageLabelText.text = GlobalConstants.FormBattleResultConstants.OveralDamageLabelText;
		YouGotLabelText.text = GlobalConstants.FormBattleResultConstants.YouGotLabelText;
		ContinueButton.FxTextProp.text = GlobalConstants.DialogStrings.Continue;
		LoadingText.text = GlobalConstants.DialogStrings.Loading;
		GotNothingLabel.text = GlobalConstants.FormBattleResultConstants.GotNothing;
		GotNothingReasonLabel.text = GlobalConstants.FormBattleResultConstants.GotNothingReason;
		BuildLaboratoryHint.text = GlobalConstants.FormBattleResultConstants.BuildLaboratoryHint;
		AttackerRoleLabel.text = GlobalConstants.FormBattleResultConstants.AttackerRoleLabel;
		DefenderRoleLabel.text = GlobalConstants.FormBattleResultConstants.DefenderRoleLabel;
	}

	/// <summary>
	/// The flag prevents a second handler from being attached when UpdateWidgets runs more than
	/// once while the form is open.
	/// </summary>
	void SubscribeToScrollIitialized()
	{
		if (_subscribedToScrollIitialized)
		{
			return;
		}

		DeployedUnitsList.ScrollInitialized += ScrollListInitizalized;
		_subscribedToScrollIitialized = true;
	}

	void UnsubscribeFromScrollIitialized()
	{
		DeployedUnitsList.ScrollInitialized -= ScrollListInitizalized;
		_subscribedToScrollIitialized = false;
	}

	/// <summary>
	/// Runs once the list has built its content. Only then is the content size known, which
	/// ControlScrollLock needs.
	/// </summary>
	void ScrollListInitizalized(UIScrollList scroll)
	{
		LoadingText.gameObject.SetActive(false);
		ControlScrollLock();
	}

	public void ChangeShareButtonState(bool gray)
	{
		ShareReplayButton.SetGrayScale(!gray);
	}

	public void ShowShareReplayButton(bool visible, bool shareButtonEnabled)
	{
		ShareReplayButton.gameObject.SetActive(visible);
		ShareReplayButton.FxTextProp.text = GlobalConstants.DialogStrings.ShareReplay;
	}

	/// <summary>
	/// The star count is animated only after the form has opened, so Stars must be set before the
	/// form opens.
	/// </summary>
	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		StarsAnimator.UpdateObjects(Stars);
	}

	/// <summary>
	/// Run order matters: UpdateTitleAndLabels calls LostAnyUnits, which may clear LostUnits,
	/// before SetupScroll reads that list.
	/// </summary>
	public void UpdateWidgets()
	{
		OneStarDamageGroup.SetActive(OneStarBattle);
		FiveStarsDamageGroup.SetActive(!OneStarBattle);
		YouGotConentPanelGroup.SetActive(!CampaignDefenceMode);
		ResourcesPanel.SetActive(!CampaignDefenceMode);

		UpdateResourcesAndDamageCounters();
		SetupEarnedFame();

		UpdateTitleAndLabels(Victory);

		// Before the tutorial is completed, the generic player text always replaces the attacker's
		// name.
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			if (!string.IsNullOrEmpty(AttackerName))
			{
				string updatedAttackerName = string.Empty;
				string localized = AttackerName;
				// A name longer than 20 characters is cut to 17 and gets "...", so it stays at 20.
				// A 25-character name shows its first 17 characters plus "...".
				if (localized.Length > _maxUserNameLength)
				{
					updatedAttackerName = localized.Remove(_maxUserNameLength - 3);
					updatedAttackerName += "...";
					AttackerNameText.text = updatedAttackerName;
				}
				else
				{
					AttackerNameText.text = localized;
				}
			}
			else
			{
				AttackerNameText.text = GlobalConstants.FormBattleResultConstants.PlayerText;
			}
		}
		else
		{
			AttackerNameText.text = GlobalConstants.FormBattleResultConstants.PlayerText;
		}

		AttackerFameCounter.CounterValue = AttackerOriginalFame;
		AttackerLevelText.text = AttackerLevel;

		// Outside PVP, the defender name may be a localization key, so it is resolved and
		// truncated like the attacker's. In PVP it is shown as given, with only a null fallback.
		if (!PVP)
		{
			string localized = L10N.GetLocalizedOrInputValue(DefenderName);
			if (!string.IsNullOrEmpty(localized))
			{
				string updatedName = string.Empty;
				if (localized.Length > _maxUserNameLength)
				{
					updatedName = localized.Remove(_maxUserNameLength - 3);
					updatedName += "...";
					DefenderNameText.text = updatedName;
				}
				else
				{
					DefenderNameText.text = localized;
				}
			}
			else
			{
				DefenderNameText.text = GlobalConstants.QuestsTitles.Undefined;
			}
		}
		else
		{
			DefenderNameText.text = DefenderName ?? GlobalConstants.QuestsTitles.Undefined;
		}
		
		DefenderFameCounter.CounterValue = DefenderFame;
		DefenderLevelText.text = DefenderLevel;
		// The defender level is shown only for PVP or campaign defence.
		DefenderLevelText.gameObject.SetActive(PVP || CampaignDefenceMode);

		SetupScroll();

		// Crystal and resource-counter layout are refreshed only on victory, so after a defeat
		// they keep their previous state.
		if (Victory)
		{
			SetupCrystalSprite();
			ControlCountersActivity();
		}
	}

	/// <summary>
	/// Counters are reset before new values are assigned, so each one starts from zero instead of
	/// continuing from the last battle's values. Each loot-buff counter is hidden when its bonus is
	/// zero.
	/// </summary>
	private void UpdateResourcesAndDamageCounters() 
	{
		OverallDamageCounter.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
		OverallDamageCounter.ResetCounterValue();
		FameCounter.ResetCounterValue();
		MineralsCounter.ResetCounterValue();
		UraniumCounter.ResetCounterValue();
		GoldOreCounter.ResetCounterValue();

		OverallDamageCounter.CounterValue = OverallDamage;

		MineralsCounter.CounterValue = MineralsEarned;
		UraniumCounter.CounterValue = UraniumEarned;
		GoldOreCounter.CounterValue = GoldOreEarned;

		MineralsLootCounter.gameObject.SetActive(MineralsLootBuff != 0);
		MineralsLootCounter.CounterValue = MineralsLootBuff;
		UraniumLootCounter.gameObject.SetActive(UraniumLootBuff != 0);
		UraniumLootCounter.CounterValue = UraniumLootBuff;
		GoldOreLootCounter.gameObject.SetActive(GoldOreLootBuff != 0);
		GoldOreLootCounter.CounterValue = GoldOreLootBuff;
	}

	/// <summary>
	/// Fame counters appear only in PVP that is neither a squad war nor the SW streaming variant. A
	/// positive fame gets a "+" mask and the victory style. Zero or negative fame uses no mask and
	/// the defeat style.
	/// </summary>
	private void SetupEarnedFame()
	{
		bool isFameActive = PVP && !Squadwar && !StreamingDefenceSW;
		AttackerFameCounter.gameObject.SetActive(isFameActive);
		DefenderFameCounter.gameObject.SetActive(isFameActive);
		FameCounter.gameObject.SetActive(isFameActive);

		if (Fame > 0)
		{
			FameCounter.Mask = "+{0}";
		}
		else
		{
			FameCounter.Mask = string.Empty;
		}

		FameCounter.Counter.FxFontStyle = Fame > 0 ? FameColorVictory : FameColorDefeat;
		FameCounter.CounterValue = Fame;
	}

	/// <summary>
	/// Counts lost units plus one per lost hero, and stops at the first entry that brings the total
	/// above zero. If the total stays zero, LostUnits is cleared as a side effect. SetupScroll then
	/// shows an empty list.
	/// </summary>
	private bool LostAnyUnits()
	{
		int count = 0;
		if (LostUnits != null)
		{
			for (int i = 0; i < LostUnits.Count; ++i)
			{
				count += LostUnits[i].UnitsLost;
				if (LostUnits[i].IsHero)
				{
					count += 1;
				}

				if (count > 0)
				{
					break;
				}
			}

			if (count == 0)
			{
				LostUnits.Clear ();
			}
		}
		return LostUnits != null && LostUnits.Count > 0 && count > 0;
	}

	private void UpdateTitleAndLabels(bool victory)
	{
		// Victory is inverted when OurDefence is true. The title text set depends on whether this
		// is the non-SW streaming replay.
		victory = OurDefence() ? !victory : victory;
		TitleText.FxFontStyle = victory ? TitleVictoryColorStyle : TitleDefeatColorStyle;
		TitleText.text = StreamingReplayNotSW ? (victory ? GlobalConstants.FormBattleResultConstants.VictoryTitleText : GlobalConstants.FormBattleResultConstants.DefeatTitleText)
					   : (victory ? GlobalConstants.FormBattleResultConstants.StreamingReplayVictoryTitleText : GlobalConstants.FormBattleResultConstants.StreamingReplayDefeatTitleText);
		TitleGreenBack.gameObject.SetActive(victory);
		TitleRedBack.gameObject.SetActive(!victory);

		UpdateLabels();
	}

	void UpdateLabels()
	{
		// Reapplying the defaults first means each refresh starts from the same texts before the
		// outcome-specific labels replace them.
		SetDefaultTextValues();
		GotNothingReasonLabel.text = GlobalConstants.FormBattleResultConstants.GotNothingReason;

		UnitsExpendedLabelText.text = LostAnyUnits() ? (StreamingReplayNotSW || CampaignDefenceMode ? GlobalConstants.FormBattleResultConstants.UnitsExpendedLabelText : GlobalConstants.FormBattleResultConstants.StreamingReplayUnitsExpendedLabelText) : GlobalConstants.FormBattleResultConstants.NoUnitsExpendedLabelText;
		YouGotLabelText.text = StreamingReplayNotSW ? (StreamingDefenceSW ? GlobalConstants.FormBattleResultConstants.GotLabelText : GlobalConstants.FormBattleResultConstants.YouGotLabelText ): GlobalConstants.FormBattleResultConstants.EnemyGotLabelText;
	}

	/// <summary>
	/// Copies each lost-unit entry into a new DeployedUnits item and sorts the items by their
	/// default comparison. A null LostUnits locks the list. The loading text stays visible until
	/// the scroll-initialized handler hides it.
	/// </summary>
	private void SetupScroll()
	{
		ScrollShadowsGroup.SetActive(false);

		List<IScrollItemData> data = new List<IScrollItemData>();

		if (LostUnits != null)
		{
			for (int i = 0; i < LostUnits.Count; ++i)
			{
				var unit = LostUnits[i];
				data.Add(new DeployedUnits(unit.UnitClass, unit.UnitsCount, unit.UnitsLost, unit.UnitLevel, true, false, unit.IsHero));
			}
		}
		else
		{
			DeployedUnitsList.Lock();
		}
		
		LoadingText.gameObject.SetActive(true);

		SubscribeToScrollIitialized();
		data.Sort();
		DeployedUnitsList.Refresh(new List<IScrollItemData>(data));
	}

	/// <summary>
	/// When the content fits, scrolling and scroll buttons are turned off. Otherwise scrolling,
	/// shadows and buttons are turned on. The shadows were hidden at the start of SetupScroll.
	/// </summary>
	void ControlScrollLock()
	{
		if (DeployedUnitsList.ContentSizeLessThenScrollSize)
		{
			DeployedUnitsList.Lock();
			ScrollButtons.SetActive(false);
		}
		else
		{
			DeployedUnitsList.Unlock();
			ScrollShadowsGroup.SetActive(true);
			ScrollButtons.SetActive(true);
		}
	}

	public void CloseHandler()
	{
		InvokeUIAction(CloseEvent);
	}

	public void ShareHandler()
	{
		InvokeUIAction(ShareEvent);
	}

	/// <summary>
	/// When the fame counters are shown, the "got nothing" row is aligned right to leave room for
	/// them. Otherwise it is centred. The condition matches SetupEarnedFame.
	/// </summary>
	public void UpdateResourcesGroup(bool victory, bool PVP)
	{
		ResourcesCountersLayout.gameObject.SetActive(victory);
		GotNothingGroup.SetActive(!victory);
		GotNothingLabelAndFameLayout.childAlignment = PVP && !Squadwar && !StreamingDefenceSW ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter;
	}


	/// <summary>
	/// All crystal images are hidden first, so at most one is shown. During a streaming replay the
	/// normal counter style is always used. Otherwise the buff style appears only when
	/// HasCrystalBuff is set. No image is shown when ChooseCrystalObject returns null.
	/// </summary>
	private void SetupCrystalSprite()
	{
		ResetCrystalGroup();

		if (CrystalEarned == CrystalType.none)
		{
			return;
		}

		FxFontStyle crystalCounterFontStyle = StreamingReplayMode ? NormalCounterStyle : (HasCrystalBuff ? BuffCounterStyle : NormalCounterStyle);
		
		CrystalCounter.FxFontStyle = crystalCounterFontStyle;
		CrystalCounter.text = "1";

		Image sprite = FormUtility.ChooseCrystalObject<Image>(CrystalEarned, CrystalSmallSprite, CrystalMiddleSprite, CrystalBigSprite, CrystalBoostSprite);

		if (sprite == null)
		{
			return;
		}

		FormUtility.SetupImageToCrystalIcon(CrystalEarned, sprite);
		sprite.gameObject.SetActive(true);
	}

	private void ControlCountersActivity()
	{
		MineralsCounter.gameObject.SetActive(true);
		UraniumCounter.gameObject.SetActive(true);

		bool isGoldOre = Feature.GoldOreGUI();
		GoldOreCounter.gameObject.SetActive(isGoldOre);

		bool showCrystal = CrystalEarned != CrystalType.none;
		CrystalGroup.SetActive(showCrystal);

		// 3 groups - minerals, uranium and crystall, 4 groups - minerals goldOre uranium and crystall
		if (isGoldOre && showCrystal)
		{
			ResourcesCountersLayout.Spacing = ResourcesFourGroupsSpacing;
		}
		else
		{
			ResourcesCountersLayout.Spacing = ResourcesThreeGroupsSpacing;
		}

		// The laboratory hint appears only for a real, non-defence battle when the user has no
		// building under LaboratoryBuildingCode. Its spacing overrides the value chosen above.
		if (showCrystal)
		{
			var laboratoryCount = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "buildings", LaboratoryBuildingCode.ToString());
			var laboratoryBuilt = laboratoryCount > 0;
			var showHintAboutLaboratory = !laboratoryBuilt && !StreamingReplayMode && !CampaignDefenceMode;
			BuildLaboratoryHint.gameObject.SetActive(showHintAboutLaboratory);

			if (showHintAboutLaboratory)
			{
				ResourcesCountersLayout.Spacing = ResourcesFourGroupsWithLaboratoryHintSpacing;
			}
		}
	}

	/// <summary>
	/// Also hides the laboratory hint, which ControlCountersActivity turns on again only when
	/// needed.
	/// </summary>
	private void ResetCrystalGroup()
	{
		CrystalGroup.SetActive(false);
		CrystalSmallSprite.gameObject.SetActive(false);
		CrystalMiddleSprite.gameObject.SetActive(false);
		CrystalBigSprite.gameObject.SetActive(false);
		CrystalBoostSprite.gameObject.SetActive(false);
		BuildLaboratoryHint.gameObject.SetActive(false);
	}
}
