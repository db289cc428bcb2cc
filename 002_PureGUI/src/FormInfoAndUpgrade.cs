/*
 * Fills and lays out a Unity form that shows either an info view or an upgrade view for a unit or
 * map object. Callers set the public data fields first: CurrentObjectData, NextLevelItemConfig,
 * MaxLevelItemConfig, Cost, IsUnit, Experience, Statue and the scroll sources. Then they call
 * Init. Init stores the mode flags, clears every widget through Reset and builds a class name from
 * "class_id", adding "info" in info mode. That name selects an Info entry from the
 * InfoUpgradeSetup component on the same GameObject. The entry drives each setup step in turn:
 * titles, upgrade time, pooled field and line-scale rows stacked around a centre, a 3D model or
 * icon, a perks or technology scroll, and the crystals panel. Button presses arrive through the
 * *_PureMessage handlers and are forwarded to the public callbacks.
 */
using System;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

/// <summary>
/// Each Init call rebuilds the whole form from the current public fields. Nothing from a previous
/// Init survives Reset except the pools and the cached InfoUpgradeSetup.
/// </summary>
public class FormInfoAndUpgrade : PureForm
{
    /// <summary>
    /// Close, upgrade, back and under-fields callbacks are raised only by the matching
    /// *_PureMessage handlers, and only when they are not null.
    /// </summary>
    public Callback OnCloseClicked;
    public Callback OnUpgradeClicked;
    public Callback BackButtonClicked;
    public Callback UnderFieldsInfoButtonClicked;

    /// <summary>
    /// Receives the UnitDetails bound to the scroll item whose info button was pressed, via
    /// ItemInfoClicked_PureMessage.
    /// </summary>
    public CallbackUnitDetail OnScrollItemClicked;

    public PureLORLEBEXLabelWidget TitleTextSprite;
    public PureLORLEBEXLabelWidget LevelTextSprite;
    public PureLORLEBEXLabelWidget ReasonTextSprite;
    public PureLORLEBEXLabelWidget InfoBorderDescriptionTextSprite;
    public PureLORLEBEXLabelWidget DescriptionUnderBordersTextSprite;
    public PureLORLEBEXLabelWidget SquadHQIsFullText;

    public PureWidget AvailableTechnologyGroup;
    public PureLORLEBEXLabelWidget AvailableTechnologyTextSprite;
    public PureLORLEBEXLabelWidget LoadingScrollTextSprite;

    public PureWidget FieldInfoWidgetsGroup;
    /// <summary>
    /// Pre-filled pool of field rows. Each FieldInfoData entry claims the first widget whose busy
    /// flag is false, so the pool needs at least as many entries as the longest FieldInfoDataList.
    /// ResetFieldsWidgets frees them all again.
    /// </summary>
    public List<FieldInfoWidget> FieldsWidgetsPool = new List<FieldInfoWidget>();
    public PureWidget LineScalesWidgetsGroup;
    /// <summary>
    /// Pool for line-scale rows, claimed and released through the busy flag in the same way as
    /// FieldsWidgetsPool.
    /// </summary>
    public List<LineScaleWidget> LineScaleWidgetsPool = new List<LineScaleWidget>();

    public PureWidget StatueInfoGroup;
    public PureLORLEBEXLabelWidget StatueBonusLabelTextSprite;
    public PureLORLEBEXLabelWidget StatueReclaimLabelTextSprite;
    public PureLORLEBEXLabelWidget StatueBonusCounterTextSprite;
    public IconValueCostCounter StatueReclaimCostCounter;

    public PureScrollList AvailableTechnologyScroll;
    public PureScrollList PerksScroll;
    /// <summary>
    /// Perk class ids, compared as strings with ClassId.ToString() in IsPerkAvailable. Null or
    /// empty makes every perk unavailable.
    /// </summary>
    public string[] AvailablePerks;

    public PureButton BackButton;
    public PureLORLEBEXLabelWidget BackButtonTextSprite;

    public PureButton UnderFieldsInfoButton;
    public PureLORLEBEXLabelWidget UnderFieldsInfoButtonTextSprite;

    public PureWidget UpgradeButtonGroup;
    public PureButton UpgradeButton;
    public IconValueCostCounter UpgradeButtonCostCounter;
    /// <summary>
    /// Available, unavailable and gray styles for the cost counter. The available and gray styles
    /// also colour the under-fields button label.
    /// </summary>
    public exSpriteFontStyle UpgradeButtonCostAvailableFontStyle;
    public exSpriteFontStyle UpgradeButtonCostUnavailableFontStyle;
    public exSpriteFontStyle UpgradeButtonCostGrayFontStyle;

    public PureRenderer3DSetup Model;
    public PureSprite ModelGroupIcon;

    public CrystalsInfoPanel CrystalsPanel;

    public PureWidget TimeCounterExpLevelGroup;
    public PureLORLEBEXLabelWidget ExpLevelCounterTextSprite;
    public PureSprite ExpLevelStarIcon;
    public PureLORLEBEXLabelWidget TimeCounterWithIconTextSprite;
    /// <summary>
    /// Extra gap kept between the left edge of the experience text and the star icon in
    /// SetExpLevelCounter.
    /// </summary>
    public int TimeCounterExpLevelXOffset;

    public PureWidget UpgradeTimeWithLabelGroup;
    public PureLORLEBEXLabelWidget UpgradeTimeLabelTextSprite;
    public PureLORLEBEXLabelWidget UpgradeTimeCounterTextSprite;

    /// <summary>
    /// Both default to -1, and SetupUnitsReady prints them as they are, so the caller must set them
    /// before Init for a "ready/limit" row.
    /// </summary>
    public int SpaceportCurrentUnits = -1;
    public int SpaceportUnitsLimit = -1;
    /// <summary>
    /// Copied into ReasonTextSprite only in upgrade mode, by SetupReasonText.
    /// </summary>
    public string ReasonText = string.Empty;

    // Data
    public Dictionary<string, object> CurrentObjectData;
    /// <summary>
    /// Config of the level the upgrade leads to. It supplies next-level values, the build time and
    /// the description key when not in info mode.
    /// </summary>
    public Dictionary<string, object> NextLevelItemConfig;
    /// <summary>
    /// Config of the highest level. Its values go into each row's MaxCounterValue.
    /// </summary>
    public Dictionary<string, object> MaxLevelItemConfig;

    /// <summary>
    /// A null Cost skips the affordability check and is passed as it is to the cost counter.
    /// </summary>
    public CostValueType Cost;
    public bool IsUnit;
    public bool ForceHideUnderFieldsInfoButton = false;
    public bool GrayScaleUnderFieldsInfoButton = false;
    public MapObject SelectedObject = null;
    public bool UnderDroneBayBuff;
    /// <summary>
    /// A value above zero switches the timer area from the labelled-time group to the
    /// experience-and-time group in SetExpLevelCounter.
    /// </summary>
    public int Experience;
    public StatueItemData Statue;
    public List<AvailableTechnologyItem> AvailableTechnologyData;
    /// <summary>
    /// Y positions used for the in-border description when DescriptionType is InsideBorderCenter or
    /// InsideBorderBottom.
    /// </summary>
    public float DescriptionInsideBorderCenterY;
    public float DescriptionInsideBorderBottomY;

    /// <summary>
    /// Looked up once on the first SetupForm call and kept afterwards, so InitializeClassesInfo
    /// runs only once per form instance.
    /// </summary>
    private InfoUpgradeSetup _classesSetup;
    /// <summary>
    /// True for the info view and false for the upgrade view. Almost every setup step branches on
    /// it.
    /// </summary>
    private bool _info;
    /// <summary>
    /// Extra hitpoints shown as a second bonus on "Hitpoints" rows when UnderDroneBayBuff is set;
    /// see SetDroneBayBuff.
    /// </summary>
    private int _hpDronBay;
    /// <summary>
    /// Passed to the Config buff helpers when computing buffed values.
    /// </summary>
    private bool _ourWorld;
    private Info _setup;
    private object _descriptionParam;
    /// <summary>
    /// Guard flags that keep each ScrollInitializedCallback from being added more than once before
    /// it fires.
    /// </summary>
    private bool _perksScrollInitializedSubscribed;
    private bool _unitsAvailableTechnologynitializedSubscribed;
    /// <summary>
    /// Vertical gaps between rows. The "4Lines" gap is used when there are four or more line-scale
    /// rows.
    /// </summary>
    public int OffsetBetweenLineScaleWidgets;
    public int OffsetBetweenLineScaleWidgets4Lines;
    public int OffsetBetweenFieldInfoWidgets;

    /// <summary>
    /// Texts are re-applied on every enable, so the fixed labels always show the current
    /// GlobalConstants strings.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        LocalizeLocalizableSpritesTexts();
    }

    /// <summary>
    /// Drops the selected object and detaches the scroll-initialized handlers, so a scroll that
    /// finishes initializing while the form is hidden does not call back into it.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        SelectedObject = null;

        UnsubscribeFromPerksScrollInitialized();
        UnsubscribeFromAvailableTechnologyScrollInitialized();
    }

    private void LocalizeLocalizableSpritesTexts()
    {
        UpgradeTimeLabelTextSprite.Text = GlobalConstants.FormBuildingUpgradeConstants.UpgradeTimeLabelText;
        SquadHQIsFullText.Text = GlobalConstants.FormBuildingUpgradeConstants.SquadHQIsFullText;
        LoadingScrollTextSprite.Text = GlobalConstants.DialogStrings.Loading;
        BackButtonTextSprite.Text = GlobalConstants.FormSquadControlConstants.SquadInfoBackButton; // Back
        StatueBonusLabelTextSprite.Text = GlobalConstants.FormBuildingUpgradeConstants.StatueBonusLabel;
        StatueReclaimLabelTextSprite.Text = GlobalConstants.FormTechLabConstants.ReclaimToReceiveText;
    }

    /// <summary>
    /// Entry point for each showing. Reset must run before SetupForm, because the setup steps only
    /// switch on the widgets they need and rely on everything else already being hidden. HpDronBay
    /// feeds the drone bay bonus on Hitpoints rows, and descriptionParam fills {0} of the
    /// under-borders description.
    /// </summary>
    public void Init(bool info, int HpDronBay = 0, bool ourWorld = true, bool backButton = false, MapObject selectedObject = null, object descriptionParam = null)
    {
        _info = info;
        _hpDronBay = HpDronBay;
        _ourWorld = ourWorld;
        _setup = null;
        _descriptionParam = descriptionParam;
        SelectedObject = selectedObject;

        Reset(backButton);

        string className = GetClassName(info);
        SetupForm(className);
    }

    /// <summary>
    /// Public, so it can rebuild the form for another class name without Init. The mode flags and
    /// data fields from the last Init are still used.
    /// </summary>
    public void SetupForm(string className)
    {
        if (_classesSetup == null)
        {
            // The InfoUpgradeSetup must sit on the same GameObject. Without it the form logs an
            // error and stays in its reset state.
            _classesSetup = gameObject.GetComponent<InfoUpgradeSetup>();
            if (_classesSetup == null)
            {
                zalleZo.Error(this, "'InfoUpgradeSetup' component not found");
                return;
            }

            _classesSetup.InitializeClassesInfo();
        }

       

        // Matched by exact ClassName. A null className from GetClassName simply finds no entry.
        _setup = _classesSetup.ClassesInfo.Find(el => el.ClassName == className);
        // Runs before the null check, so in upgrade mode the button still appears when no setup
        // matched, because the DontShowUpgradeButton test is skipped for a null _setup.
        SetupUpgradeButton();

        if (_setup == null)
        {
            zalleZo.Error(this, "Setup info for current class name not found");
            return;
        }

        // The order matters in one place: UpdateScroll uses the scroll label from setup, and the
        // field rows are positioned after SetupTexts has chosen the description layout.
        SetupTexts(_setup);
        SetupBuildTimeAndExp(_setup);
        SetupFieldsAndScaleInfoWidgets(_setup);
        SetupRenderer(_setup);
        UpdateScroll(_setup);
        SetupReasonText();
        SetupCrystalsInfoGroup(_setup);
    }

    /// <summary>
    /// The panel appears only when the setup asks for it, the app is in the Builder state and the
    /// selected object is a TechLabBuilderMapObject. In every other case it keeps the hidden state
    /// that Reset gave it.
    /// </summary>
    private void SetupCrystalsInfoGroup(Info setup)
    {
        if (!setup.ShowCrystalsInfoPanel || MonoSingleton<App>.instance.AppState != AppState.Builder)
        {
            return;
        }

        TechLabBuilderMapObject lab = SelectedObject as TechLabBuilderMapObject;

        if (lab == null)
        {
            return;
        }

        UserInfo info = MonoSingleton<UserInfo>.instance;
        // Passes the user's twelve crystal counters, the statue booster, the current statue count
        // and the lab's statue limit to the panel in one call.
        CrystalsPanel.SetupCounters(info.entity_fr, info.entity_sh, info.entity_cr,
            info.shadow_fr, info.shadow_sh, info.shadow_cr, info.spirit_fr, info.spirit_sh, info.spirit_cr,
            info.impulse_fr, info.impulse_sh, info.impulse_cr, info.statue_booster, TechLabBuilderMapObject.GetStatuesCount(), lab.GetMaxStatues());

        CrystalsPanel.Active = true;
    }

    /// <summary>
    /// Info views never show a reason text. In the upgrade view an empty ReasonText just clears the
    /// label.
    /// </summary>
    private void SetupReasonText()
    {
        if (_info)
        {
            return;
        }

        ReasonTextSprite.Text = ReasonText;
    }

    /// <summary>
    /// Also called from SetUpgradeButtonGray(false) to restore the normal cost colour after
    /// graying.
    /// </summary>
    private void SetupUpgradeButton()
    {
        if (_info)
        {
            return;
        }

        if (_setup != null && _setup.DontShowUpgradeButton)
        {
            return;
        }

        UpgradeButtonGroup.Active = true;
        // The cost starts in the available style and switches to unavailable only when the
        // matching resource is short. For example, a mineral cost of 500 with 450 minerals in
        // UserInfo gets the unavailable style. Other resource types are never marked unavailable
        // here.
        exSpriteFontStyle upgradeCost = UpgradeButtonCostAvailableFontStyle;

        if (Cost != null)
        {
            if ((Cost.Type == ResourceType.minerals && Cost.Value > MonoSingleton<UserInfo>.instance.minerals) ||
                (Cost.Type == ResourceType.uranium && Cost.Value > MonoSingleton<UserInfo>.instance.uranium) ||
                (Cost.Type == ResourceType.gold_ore && Cost.Value > MonoSingleton<UserInfo>.instance.gold_ore))
            {
                upgradeCost = UpgradeButtonCostUnavailableFontStyle;
            }
        }

        UpgradeButtonCostCounter.Setup(Cost, upgradeCost, 1f);
    }

    /// <summary>
    /// Shows nothing in info mode or when the setup hides upgrade time. Otherwise it fills both
    /// time labels, and SetExpLevelCounter decides which of their two groups is visible.
    /// </summary>
    private void SetupBuildTimeAndExp(Info setup)
    {
        if (_info)
        {
            return;
        }

        if (setup.DontShowUpgradeTime)
        {
            return;
        }

        SetExpLevelCounter();

        // Units take their own "UpgradeTime" from the current data. Other objects take "BuildTime"
        // from the next-level config. A missing key counts as 0.
        int seconds = IsUnit ? (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "UpgradeTime", 0) : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "BuildTime", 0);

        // Zero seconds shows the instant label in both places instead of a formatted duration.
        if (seconds == 0)
        {
            UpgradeTimeCounterTextSprite.Text = GlobalConstants.FormBuildingUpgradeConstants.InstantLabelText;
            TimeCounterWithIconTextSprite.Text = GlobalConstants.FormBuildingUpgradeConstants.InstantLabelText;
            return;
        }

        string formattedTime = FormUtility.FormatSecondsWithoutZeros(seconds);
        UpgradeTimeCounterTextSprite.Text = formattedTime;
        TimeCounterWithIconTextSprite.Text = formattedTime;
    }

    /// <summary>
    /// Shows a 3D model or, if the setup has no model, the class icon from CurrentObjectData
    /// "class_id".
    /// </summary>
    private void SetupRenderer(Info setup)
    {
        if (setup.ShowModel)
        {
            Model.Widget.Active = true;

            // The default model is the current object's code in info mode and the next level's
            // code in upgrade mode.
            int typeId = _info ? (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "code", 0) : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "code", 0);

            // A positive ClassForModel replaces the code with a type id stored in LibModel under
            // user/upgrades.
            if (setup.ClassForModel > 0)
            {
                typeId = ClassSingleton<LibModel>.instance.Get("user", "upgrades", setup.ClassForModel.ToString());
                if (!_info)
                {
                    // In upgrade mode the looked-up type is followed one step along its
                    // "UpgradeTo" link, so the model shows the next level. A missing or zero
                    // UpgradeTo keeps the type id as it is.
                    Dictionary<string, object> myUnit = IsUnit ? LibProcessor.GetConfigAllUnitsByCode(typeId) : LibProcessor.GetConfigItemByCode(typeId);

                    if (myUnit != null)
                    {
                        int upgradeTo = (int)DictionaryUtils.GetValueOrDefault(myUnit, "UpgradeTo", 0);

                        if (upgradeTo == 0)
                        {
                            upgradeTo = typeId;
                        }

                        typeId = upgradeTo;
                    }
                }
            }

            SetModelToRenderer(typeId);

            // Optional per-class hook that can adjust the renderer after the model is set.
            if (setup.SetupModelDelegate != null)
            {
                setup.SetupModelDelegate.Invoke(Model);
            }
        }
        else
        {
            ModelGroupIcon.Active = true;
            FormUtility.SetIcon(ref ModelGroupIcon, (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "PureGUI", true);
        }
    }

    /// <summary>
    /// Unit and item configs are read from different tables. A missing config leaves the renderer
    /// without a new model.
    /// </summary>
    private void SetModelToRenderer(int code)
    {
        if (IsUnit)
        {
            Dictionary<string, object> info = LibProcessor.GetConfigAllUnitsByCode(code);
            if (info != null)
            {
                // "asset_version" defaults to "1" when the config lacks it.
                FormUtility.SetModelToRenderer(Model, code, DictionaryUtils.GetValueOrDefault(info, "asset_version", "1").ToString());
            }
        }
        else
        {
            Dictionary<string, object> info = LibProcessor.GetConfigItemByCode(code);
            if (info != null)
            {
                // Items also pass "builder_suffix", with empty as the default, when choosing the
                // asset.
                FormUtility.SetModelToRenderer(Model, code, DictionaryUtils.GetValueOrDefault(info, "asset_version", "1").ToString(),
                    DictionaryUtils.GetValueOrDefault(info, "builder_suffix", string.Empty).ToString());

                if (Model.ObjectToRender != null)
                {
                    // Any Animation under the rendered object is stopped, so the model is shown
                    // without playing its clip.
                    Animation animation = Model.ObjectToRender.GetComponentInChildren<Animation>();
                    if (animation != null)
                    {
                        animation.Stop();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requires CurrentObjectData to contain "level", "class_id" and, when no localized title
    /// exists, "Name", because these are read with the indexer and not with a default.
    /// </summary>
    private void SetupTexts(Info setup)
    {
        int level = (int)CurrentObjectData["level"];
        string title;
        // The description key, which is "class_id" or an overriding "description_id", is also the
        // suffix of the title key: "unit_" for units and "shop_item_" for items.
        string description = GetDescriptionKey();

        if (IsUnit)
        {
            title = L10N.GetLocalizedL10NInfo("unit_" + description);
        }
        else
        {
            title = L10N.GetLocalizedL10NInfo("shop_item_" + description);
        }

        // The level label is hidden for level 0 or below but still receives its text.
        LevelTextSprite.Active = level > 0;
        LevelTextSprite.Text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.CounterLevelText, level.ToString());

        if (_info)
        {
            TitleTextSprite.Text = !string.IsNullOrEmpty(title) ? title : CurrentObjectData["Name"].ToString();
        }
        else
        {
            // In upgrade mode the title is wrapped in the "upgrade to" format string. Both modes
            // fall back to the config "Name" when localization returns null or empty.
            TitleTextSprite.Text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.UpgradeToTitleText, !string.IsNullOrEmpty(title) ? title : CurrentObjectData["Name"].ToString());
        }

        string descriptionText = L10N.GetLocalizedL10NInfo(description);

        // With the drone bay feature on, this one class_id uses a separate localization key built
        // from the class id.
        if (Feature.DroneBayBuff() && (int)CurrentObjectData["class_id"] == 80100)
        {
            descriptionText = L10N.GetLocalizedL10NInfo(string.Format("{0}r8", CurrentObjectData["class_id"]));
        }

        // DescriptionType chooses where the description goes: inside the border at one of two Y
        // positions, under the borders, or under the borders with the statue group. None shows no
        // description.
        switch (setup.DescriptionType)
        {
            case Info.Description.InsideBorderBottom:
                InfoBorderDescriptionTextSprite.Active = true;
                InfoBorderDescriptionTextSprite.Text = descriptionText;
                InfoBorderDescriptionTextSprite.Transform.Y = DescriptionInsideBorderBottomY;
                InfoBorderDescriptionTextSprite.Transform.UpdateTransform();
                break;
            case Info.Description.InsideBorderCenter:
                InfoBorderDescriptionTextSprite.Active = true;
                InfoBorderDescriptionTextSprite.Text = descriptionText;
                InfoBorderDescriptionTextSprite.Transform.Y = DescriptionInsideBorderCenterY;
                InfoBorderDescriptionTextSprite.Transform.UpdateTransform();
                break;
            case Info.Description.UnderBorders:
                SetupUnderbordersDescription(descriptionText);
                break;
            case Info.Description.StatueBuffWithUnderBorders:
                SetupStatue();
                SetupUnderbordersDescription(descriptionText);
                break;
            case Info.Description.None:
            default:
                break;
        }
    }

    /// <summary>
    /// The key starts as the current "class_id", and a "description_id" from the active config
    /// overrides it. Info mode reads the current data and upgrade mode reads the next-level config.
    /// The fallback still comes from the current data in upgrade mode.
    /// </summary>
    private string GetDescriptionKey()
    {
        Dictionary<string, object> data = _info ? CurrentObjectData : NextLevelItemConfig;

        string description = DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", string.Empty).ToString();
        description = DictionaryUtils.GetValueOrDefault(data, "description_id", description).ToString();

        return description;
    }

    /// <summary>
    /// The text is used as a format string with _descriptionParam as {0}, so a localized text
    /// containing other braces would make string.Format throw.
    /// </summary>
    private void SetupUnderbordersDescription(string description)
    {
        DescriptionUnderBordersTextSprite.Active = true;
        DescriptionUnderBordersTextSprite.Text = string.Format(description, _descriptionParam);
    }

    /// <summary>
    /// A null Statue leaves the statue group hidden even for the StatueBuffWithUnderBorders layout.
    /// </summary>
    private void SetupStatue()
    {
        if (Statue == null)
        {
            return;
        }

        StatueInfoGroup.Active = true;
        StatueBonusCounterTextSprite.TextWithColor = Statue.BuffText;
        StatueReclaimCostCounter.Setup(TextAnchor.MiddleLeft, Statue.ReclaimCrystal);
    }

    /// <summary>
    /// Builds the key that selects the Info entry. For example, a class_id of 1200 gives "1200" for
    /// upgrade and "1200info" for info. A missing data dictionary or class_id logs an error and
    /// returns null.
    /// </summary>
    private string GetClassName(bool info)
    {
        if (CurrentObjectData == null)
        {
            zalleZo.Error(this, "Error: CurrentObjectData == null");
            return null;
        }

        string className = DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", string.Empty).ToString();

        if (string.IsNullOrEmpty(className))
        {
            zalleZo.Error(this, "Error: classId not found.");
            return null;
        }

        if (info)
        {
            className += "info";
        }

        return className;
    }

    //  Scroll

    public void ShowLoadingScrollMessage()
    {
        LoadingScrollTextSprite.Active = true;
    }

    public void HideLoadingScrollMessage()
    {
        LoadingScrollTextSprite.Active = false;
    }

    #region Model

    /// <summary>
    /// Overload that also switches the model widget on before setting the asset.
    /// </summary>
    private void SetModelToRenderer(int code, string asset_version, string builderSuffix)
    {
        Model.Widget.Active = true;
        FormUtility.SetModelToRenderer(Model, code, asset_version, builderSuffix);
    }
    
    #endregion

    #region PureMessages

    /// <summary>
    /// The four handlers below are reached by PureGUI messages named after them. Each one only
    /// forwards to its callback.
    /// </summary>
    private void UpgradeButtonClicked_PureMessage(object sender)
    {
        if (OnUpgradeClicked != null)
        {
            OnUpgradeClicked();
        }
    }

    private void BackButtonClicked_PureMessage(object sender)
    {
        if (BackButtonClicked != null)
        {
            BackButtonClicked();
        }
    }

    private void UnderFieldsInfoButtonClicked_PureMessage(object sender)
    {
        if (UnderFieldsInfoButtonClicked != null)
        {
            UnderFieldsInfoButtonClicked();
        }
    }

    private void CloseDialog_PureMessage(object sender)
    {
        if (OnCloseClicked != null)
        {
            OnCloseClicked();
        }
    }
    #endregion

    #region SetStates

    /// <summary>
    /// Gray mode grays the button and counter and applies the gray font. Turning gray off reruns
    /// SetupUpgradeButton, which picks the available or unavailable style again from current
    /// resources.
    /// </summary>
    public void SetUpgradeButtonGray(bool gray)
    {
        UpgradeButton.SetGrayscalesValueForStates(gray);
        UpgradeButtonCostCounter.SetGrayScale(gray);

        if (gray)
        {
            UpgradeButtonCostCounter.SetFontStyle(UpgradeButtonCostGrayFontStyle);
        }
        else
        {
            SetupUpgradeButton();
        }
    }

    #endregion

    /// <summary>
    /// Exactly one of the two timer groups is active in upgrade mode, chosen by Experience &gt; 0.
    /// Both stay off in info mode.
    /// </summary>
    private void SetExpLevelCounter()
    {
        TimeCounterExpLevelGroup.Active = Experience > 0 && !_info;
        UpgradeTimeWithLabelGroup.Active = Experience == 0 && !_info;

        ExpLevelCounterTextSprite.Text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.ExperienceCounterFormat.TrimStart(), Experience.ToDigitNumber());
        // The star is placed left of the counter text: its X is the text's X minus the measured
        // text width minus the configured offset. For example, text at X 100 with width 40 and
        // offset 6 puts the star at 54.
        ExpLevelStarIcon.Transform.X = ExpLevelCounterTextSprite.Transform.X - ExpLevelCounterTextSprite.GetTextWidth() - TimeCounterExpLevelXOffset;
        ExpLevelStarIcon.Transform.UpdateTransform();
    }

    /// <summary>
    /// Hides and empties every optional widget, so each setup step only has to switch on what it
    /// uses. BackButton is the one widget whose visibility comes from the caller.
    /// </summary>
    private void Reset(bool backButton)
    {
        // simple
        TitleTextSprite.Text = string.Empty;
        LevelTextSprite.Text = string.Empty;
        InfoBorderDescriptionTextSprite.Text = string.Empty;
        DescriptionUnderBordersTextSprite.Text = string.Empty;
        InfoBorderDescriptionTextSprite.Active = false;
        DescriptionUnderBordersTextSprite.Active = false;
        ReasonTextSprite.Text = string.Empty;
        UpgradeButtonGroup.Active = false;
        UpgradeButtonCostCounter.Clear();
        AvailableTechnologyGroup.Active = false;
        Model.Widget.Active = false;
        ModelGroupIcon.Active = false;
        SquadHQIsFullText.Active = false;
        HideLoadingScrollMessage();
        BackButton.Active = backButton;
        AvailableTechnologyScroll.Active = false;
        PerksScroll.Active = false;
        TimeCounterExpLevelGroup.Active = false;
        UpgradeTimeWithLabelGroup.Active = false;
        StatueInfoGroup.Active = false;
        StatueBonusCounterTextSprite.Text = string.Empty;
        StatueReclaimCostCounter.Clear();
        UnderFieldsInfoButton.Active = false;
        UnderFieldsInfoButtonTextSprite.Text = string.Empty;
        CrystalsPanel.Active = false;

        // pools
        ResetFieldsWidgets();
        ResetLineScaleWidget();
    }

    /// <summary>
    /// Frees every field row by clearing its text, hiding it and clearing busy, so
    /// GetFromPoolNotBusyFieldInfoWidget can hand it out again.
    /// </summary>
    private void ResetFieldsWidgets()
    {
        FieldInfoWidgetsGroup.Active = false;

        foreach (FieldInfoWidget widget in FieldsWidgetsPool)
        {
            widget.Counter.TextWithColor = string.Empty;
            widget.Widget.Active = false;
            widget.busy = false;
        }
    }

    /// <summary>
    /// Same release for line-scale rows. SavingSpace is also cleared here because
    /// GetLineScaleWidgetsForData only sets it on the data objects.
    /// </summary>
    private void ResetLineScaleWidget()
    {
        LineScalesWidgetsGroup.Active = false;

        foreach (LineScaleWidget widget in LineScaleWidgetsPool)
        {
            widget.RightLowerCounterTextSprite.TextWithColor = string.Empty;
            widget.RightUpperLabelTextSprite.TextWithColor = string.Empty;
            widget.Widget.Active = false;
            widget.busy = false;
            widget.SavingSpace = false;
        }
    }

    #region scroll events
    /// <summary>
    /// The sender is the pressed child widget. The nearest UnitOrderItemWidget_Normal parent holds
    /// the scroll item data, which is passed on as UnitDetails.
    /// </summary>
    private void ItemInfoClicked_PureMessage(object sender)
    {
        UnitOrderItemWidget_Normal item = FormUtility.FindParentWidgetItem<UnitOrderItemWidget_Normal>(sender as PureWidget);

        if (item != null && OnScrollItemClicked != null)
        {
            OnScrollItemClicked(item.ScrollItemData as UnitDetails);
        }
    }
    #endregion

    #region scrolls 

    #region update and clear

    /// <summary>
    /// Shows the technology group when the setup has any scroll type, sets its label, and fills at
    /// most one of the two scrolls. The loading message is hidden first and shown again only if a
    /// scroll is actually filled.
    /// </summary>
    public void UpdateScroll(Info data)
    {
        HideLoadingScrollMessage();

        AvailableTechnologyGroup.Active = data.ScrollType != Info.InfoScroll.None;
        AvailableTechnologyScroll.Active = false;
        PerksScroll.Active = false;
        AvailableTechnologyTextSprite.Text = data.GetScrollLabelText();

        switch (data.ScrollType)
        {
            case Info.InfoScroll.None:
                break;
            case Info.InfoScroll.Perks:
                UpdatePerksScroll();
                break;
            case Info.InfoScroll.UnitsAndTechnologies:
                UpdateAvailableTechnologyScroll();
                break;
        }
    }

    /// <summary>
    /// A null AvailableTechnologyData leaves the group's label visible with neither scroll active.
    /// </summary>
    private void UpdateAvailableTechnologyScroll()
    {
        if (AvailableTechnologyData == null)
        {
            return;
        }

        ShowLoadingScrollMessage();
        // send message "_initialized_"
        AvailableTechnologyScroll.Active = true;
        // The handler is attached before Refresh, so the loading message is hidden when the scroll
        // reports its initialization even if that happens during Refresh.
        SubscribeToAvailableTechnologyScrollInitialized();
        AvailableTechnologyScroll.ResetScrollPosAndBaseItem();
        // The scroll receives a new list, so later changes to AvailableTechnologyData do not
        // change the shown items.
        AvailableTechnologyScroll.Refresh(new List<IScrollItemData>(AvailableTechnologyData.ToArray()));
    }

    /// <summary>
    /// When there are no perks, the perks scroll stays hidden and no loading message appears.
    /// </summary>
    private void UpdatePerksScroll()
    {
        List<UnitDetails> perksDetails = CreatePerksUnitDetailsScrollData();

        if (perksDetails != null && perksDetails.Count > 0)
        {
            ShowLoadingScrollMessage();
            // send message "_initialized_"
            SubscribeToPerksScrollInitialized();
            PerksScroll.Active = true;
            PerksScroll.ResetScrollPosAndBaseItem();
            PerksScroll.Refresh(new List<IScrollItemData>(perksDetails.ToArray()));
            // The scroll is locked when every perk fits in its width. For example, a 600-wide
            // scroll with 150-wide items fits 4, so 4 or fewer perks lock it.
            PerksScroll.Locked = (perksDetails.Count <= (int)(PerksScroll.Transform.Width / PerksScroll.Item.Transform.Width));
        }
    }

    /// <summary>
    /// Marks every perk from AllUnits as available or not. In upgrade mode, a perk that is not yet
    /// available but appears in the next item's CanBuildClasses is flagged IsNew.
    /// </summary>
    private List<UnitDetails> CreatePerksUnitDetailsScrollData()
    {
        List<UnitDetails> myDetails = new List<UnitDetails>();

        List<UnitDetails> perksDetails = AllUnits.GetAllUnitsByType("perks");

        // Uses the config that the current object upgrades to. When there is no "UpgradeTo" or no
        // matching item, it falls back to the current data.
        Dictionary<string, object> data = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "UpgradeTo", 0));
        if (data == null)
        {
            data = CurrentObjectData;
        }
        string[] canBuildClasses = DictionaryUtils.GetValueOrDefault(data, "CanBuildClasses", null) as string[];

        for (int i = 0; i < perksDetails.Count; i++)
        {
            UnitDetails details = perksDetails[i];
            bool available = IsPerkAvailable(details.ClassId.ToString());
            // IsNew is always false in info mode and for perks that are already available.
            details.IsNew = !available && !_info && canBuildClasses != null && Array.IndexOf(canBuildClasses, details.ClassId.ToString()) != -1;
            details.Available = available;
            myDetails.Add(details);
        }

        return myDetails;
    }

    /// <summary>
    /// Linear search with ordinal string equality. For example, "3001" matches only an exact "3001"
    /// entry.
    /// </summary>
    private bool IsPerkAvailable(string perkId)
    {
        if (AvailablePerks == null || AvailablePerks.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < AvailablePerks.Length; i++)
        {
            if (AvailablePerks[i] == perkId)
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region ScrollListInitialized events
    /// <summary>
    /// Subscriptions are one-shot: the handler unsubscribes itself when it fires, and the flag
    /// prevents a second attachment while one is pending.
    /// </summary>
    private void SubscribeToPerksScrollInitialized()
    {
        if (_perksScrollInitializedSubscribed)
        {
            return;
        }

        PerksScroll.ScrollInitializedCallback += PerksScrollInitialized;
        _perksScrollInitializedSubscribed = true;
    }

    /// <summary>
    /// Removing a handler that is not attached does nothing, so this can also be called from
    /// OnDisable without checking the flag.
    /// </summary>
    private void UnsubscribeFromPerksScrollInitialized()
    {
        PerksScroll.ScrollInitializedCallback -= PerksScrollInitialized;
        _perksScrollInitializedSubscribed = false;
    }

    /// <summary>
    /// Fires once after the perks scroll finishes its first layout. It removes itself and hides the
    /// loading text.
    /// </summary>
    private void PerksScrollInitialized(object obj)
    {
        UnsubscribeFromPerksScrollInitialized();
        HideLoadingScrollMessage();
    }

    /// <summary>
    /// Same one-shot scheme as the perks scroll, for the technology scroll.
    /// </summary>
    private void SubscribeToAvailableTechnologyScrollInitialized()
    {
        if (_unitsAvailableTechnologynitializedSubscribed)
        {
            return;
        }

        AvailableTechnologyScroll.ScrollInitializedCallback += AvailableTechnologyScrollInitialized;
        _unitsAvailableTechnologynitializedSubscribed = true;
    }

    private void UnsubscribeFromAvailableTechnologyScrollInitialized()
    {
        AvailableTechnologyScroll.ScrollInitializedCallback -= AvailableTechnologyScrollInitialized;
        _unitsAvailableTechnologynitializedSubscribed = false;
    }

    /// <summary>
    /// Hides the loading text once the technology scroll reports that it is initialized.
    /// </summary>
    private void AvailableTechnologyScrollInitialized(object obj)
    {
        UnsubscribeFromAvailableTechnologyScrollInitialized();
        HideLoadingScrollMessage();
    }
    #endregion

    #endregion

    #region fields info

    #region lineScales and fieldInfo

    /// <summary>
    /// Frees both pools again so a direct SetupForm call starts from empty pools. Widths are fixed
    /// before the line-scale widgets are built, because their Refresh reads the width.
    /// </summary>
    private void SetupFieldsAndScaleInfoWidgets(Info info)
    {
        ResetFieldsWidgets();
        ResetLineScaleWidget();

        CheckLineScaleWidgetsWidthType(info);

        SetupYPositionForFieldInfoWidgets(info, GetFieldInfoWidgetsForData(info.FieldInfoDataList), OffsetBetweenFieldInfoWidgets);
        // A list of fewer than 4 line-scale rows uses the normal gap. Four or more rows use the
        // tighter 4-line gap.
        SetupYPositionForLineScaleWidgets(info, GetLineScaleWidgetsForData(info.LineScaleInfoDataList), (info.LineScaleInfoDataList.Count < 4) ? OffsetBetweenLineScaleWidgets : OffsetBetweenLineScaleWidgets4Lines);
    }

    /// <summary>
    /// Centres the rows around Y 0. The first row's centre is minus half the block height plus half
    /// a row height.
    /// </summary>
    private void SetupYPositionForLineScaleWidgets(Info info, List<PureWidget> widgets, int YOffsetBetweenWidgets, bool fieldsInfoWidgets = false)
    {
        if (widgets == null || widgets.Count == 0)
        {
            return;
        }

        float widgetHeight;
        float totalHeight;

        GetTotalHeight(widgets, YOffsetBetweenWidgets, out widgetHeight, out totalHeight);
        float firstWidgetY = -totalHeight / 2f + widgetHeight / 2f;

        SetupYPositionForWidgets(widgets, YOffsetBetweenWidgets, widgetHeight, firstWidgetY);
    }

    /// <summary>
    /// Like the line-scale layout, but the block height includes the optional under-fields button.
    /// The whole block is shifted by FieldsInfoGroupFromTopOffset when one is set.
    /// </summary>
    private void SetupYPositionForFieldInfoWidgets(Info info, List<PureWidget> widgets, int YOffsetBetweenWidgets)
    {
        if (widgets == null || widgets.Count == 0)
        {
            return;
        }

        float widgetHeight;
        float totalHeight;

        GetTotalHeight(widgets, YOffsetBetweenWidgets, out widgetHeight, out totalHeight);
        totalHeight = SetupUnderFieldsInfoButton(totalHeight, info, YOffsetBetweenWidgets);

        float firstWidgetY = (info.FieldsInfoGroupFromTopOffset == null ? 0 : info.FieldsInfoGroupFromTopOffset.Value) - totalHeight / 2f + widgetHeight / 2f;

        SetupYPositionForWidgets(widgets, YOffsetBetweenWidgets, widgetHeight, firstWidgetY);
    }

    /// <summary>
    /// Every row is assumed to have the first row's height. For example, 3 rows of height 40 with a
    /// gap of 10 give a total height of 3*40 + 2*10 = 140.
    /// </summary>
    private static void GetTotalHeight(List<PureWidget> widgets, int YOffsetBetweenWidgets, out float widgetHeight, out float totalHeight)
    {
        widgetHeight = widgets[0].Transform.Height;
        totalHeight = widgetHeight * widgets.Count + YOffsetBetweenWidgets * (widgets.Count - 1);
    }

    /// <summary>
    /// Activates each row and steps its Y by one height plus one gap. Continuing the example, the
    /// first Y is -70 + 20 = -50, then the rows sit at -50, 0 and 50.
    /// </summary>
    private static void SetupYPositionForWidgets(List<PureWidget> widgets, int YOffsetBetweenWidgets, float widgetHeight, float firstWidgetY)
    {
        float firstY = firstWidgetY;

        for (int i = 0; i < widgets.Count; i++)
        {
            PureWidget widget = widgets[i];
            widget.Active = true;
            widget.Transform.Y = firstY;
            widget.Transform.UpdateTransform();
            firstY += widgetHeight + YOffsetBetweenWidgets;
        }
    }

    #endregion 

    #region UnderFields

    /// <summary>
    /// Adds the button's height plus its gap to the block and puts the button in the last slot. For
    /// example, rows totalling 140 plus a 30-high button and a gap of 10 give 180. The button
    /// centre is 90 - 15 = 75 and the rows start at -90 + 20 = -70.
    /// </summary>
    private float SetupUnderFieldsInfoButton(float totalHeight, Info info, int YOffsetBetweenWidgets)
    {
        if (!info.ShowUnderFieldsInfoButton || ForceHideUnderFieldsInfoButton)
        {
            return totalHeight;
        }

        // The gap above the button is UnderFieldsInfoButtonYOffset when set, otherwise the normal
        // gap between rows.
        float buttonHeight = UnderFieldsInfoButton.Transform.Height + (info.UnderFieldsInfoButtonYOffset == null ? YOffsetBetweenWidgets : info.UnderFieldsInfoButtonYOffset.Value);
        totalHeight += buttonHeight;
        UnderFieldsInfoButton.Active = true;
        UnderFieldsInfoButton.Transform.Y = (info.FieldsInfoGroupFromTopOffset == null ? 0 : info.FieldsInfoGroupFromTopOffset.Value) + totalHeight / 2f - UnderFieldsInfoButton.Transform.Height / 2f;
        UnderFieldsInfoButton.Transform.UpdateTransform();
        ControlUnderFieldsInfoButtonGrayScale();

        UnderFieldsInfoButtonTextSprite.Text = Info.GetCustomLabelText(info.UnderFieldsInfoButtonText);

        return totalHeight;
    }

    /// <summary>
    /// The gray flag controls both the button states and the label style. Like the upgrade cost,
    /// the label uses the gray or available font.
    /// </summary>
    private void ControlUnderFieldsInfoButtonGrayScale()
    {
        UnderFieldsInfoButtonTextSprite.FontStyle = GrayScaleUnderFieldsInfoButton ? UpgradeButtonCostGrayFontStyle : UpgradeButtonCostAvailableFontStyle;
        UnderFieldsInfoButton.SetGrayscalesValueForStates(GrayScaleUnderFieldsInfoButton);
    }

    #endregion 

    #region LineScales

    /// <summary>
    /// Sets each row's width from LineScalesIsShort by casting 1 or 0 to WidthType. Any field rows
    /// then force every line-scale row to Short, so both columns fit side by side.
    /// </summary>
    private void CheckLineScaleWidgetsWidthType(Info info)
    {
        List<FieldInfoData> fielInfos = info.FieldInfoDataList;
        List<LineScaleInfoData> lineScaleInfos = info.LineScaleInfoDataList;

        for (int i = 0; i < lineScaleInfos.Count; i++)
        {
            lineScaleInfos[i].Width = (LineScaleInfoData.WidthType)(info.LineScalesIsShort ? 1 : 0);
        }

        if (fielInfos != null && fielInfos.Count > 0 && lineScaleInfos != null)
        {
            for (int i = 0; i < lineScaleInfos.Count; i++)
            {
                lineScaleInfos[i].Width = LineScaleInfoData.WidthType.Short;
            }
        }
    }

    /// <summary>
    /// Takes one free pooled widget per data entry, fills the entry's values through
    /// SetupScalesTexts, and only then refreshes the widget from it. The returned list keeps the
    /// data order for layout.
    /// </summary>
    private List<PureWidget> GetLineScaleWidgetsForData(List<LineScaleInfoData> lineScaleInfoDataList)
    {
        List<PureWidget> widgets = new List<PureWidget>();

        if (lineScaleInfoDataList == null || lineScaleInfoDataList.Count == 0)
        {
            return widgets;
        }

        LineScalesWidgetsGroup.Active = true;

        for (int i = 0; i < lineScaleInfoDataList.Count; i++)
        {
            LineScaleInfoData data = lineScaleInfoDataList[i];
            LineScaleWidget widget = GetFromPoolNotBusyLineScaleWidget();
            widget.busy = true;
            // More than 3 rows switches every row to the space-saving layout.
            data.SavingSpace = lineScaleInfoDataList.Count > 3;
            SetupScalesTexts(data);
            widget.Refresh(data, _info);
            widgets.Add(widget.Widget);
        }

        return widgets;
    }

    /// <summary>
    /// Picks the value source for one row from UniqType. None reads ConfigPropertyName directly,
    /// and each special type computes its values its own way. An unknown type leaves the data
    /// unchanged.
    /// </summary>
    private void SetupScalesTexts(LineScaleInfoData data)
    {
        switch (data.UniqType)
        {
            case LineScaleInfoData.LineScaleUniq.None:
                SetupTextByPropertyName(data);
                break;
            case LineScaleInfoData.LineScaleUniq.SquadUnitsCapacity:
                SetupSquadUnitsCapacity(data);
                break;
            case LineScaleInfoData.LineScaleUniq.SquadUnitsInside:
                SetupSquadUnitsInside(data);
                break;
            case LineScaleInfoData.LineScaleUniq.EnergyCapacityInfo:
                SetupEnergyCapacityInfo(data);
                break;
            case LineScaleInfoData.LineScaleUniq.UnitsReady:
                SetupUnitsReady(data);
                break;
            case LineScaleInfoData.LineScaleUniq.LoadingCost:
                SetupLoadingCost(data);
                break;
            case LineScaleInfoData.LineScaleUniq.DividedByCellSize:
                SetupPropertyDividedByRadius(data);
                break;
            case LineScaleInfoData.LineScaleUniq.TotalPerkDamage:
                SetupTotalPerkDamage(data);
                break;
            case LineScaleInfoData.LineScaleUniq.PerkDuration:
                SetupPerkDuration(data);
                break;
            case LineScaleInfoData.LineScaleUniq.PrismaticDamage:
                SetupPrismaticDamage(data);
                break;
            case LineScaleInfoData.LineScaleUniq.HeroRegenTime:
                SetupHeroRegenTime(data);
                break;
            case LineScaleInfoData.LineScaleUniq.HeroPerkDPSIncrease:
                SetupHeroPerkDPSIncrease(data);
                break;
            case LineScaleInfoData.LineScaleUniq.HeroPerkMoveSpeedIncrease:
                SetupHeroPerkMoveSpeedIncrease(data);
                break;
            case LineScaleInfoData.LineScaleUniq.DefencePerkDuration:
                SetupDefencePerkDuration(data);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Values are in milliseconds and are shown in seconds with at most one decimal plus the
    /// seconds suffix. For example, 12500 shows as "12.5" and a next value of 15000 adds an
    /// increase of "2.5".
    /// </summary>
    private void SetupDefencePerkDuration(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0);

        float increase = data.CounterNextValue - data.CounterValue;
        if (increase == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, string.Format("{0:0.#}{1}",
                data.CounterValue / 1000f, GlobalConstants.FormUtilityConstants.s));
        }
        else
        {

            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat, string.Format("{0:0.#}",
                data.CounterValue / 1000f, GlobalConstants.FormUtilityConstants.s), string.Format("{0:0.#}{1}", increase / 1000f, GlobalConstants.FormUtilityConstants.s));
        }
    }

    /// <summary>
    /// Returns the DPS gain that the perk's property adds to the hero's damage. AttackSpeed is in
    /// milliseconds, with 1000 as the default and 0 treated as 1 second. For example, damage 90 at
    /// 1500 ms gives floor(60) = 60, and +30 from the perk gives 80, so the result is 20.
    /// </summary>
    private int GetHeroIncreaseDPS(LineScaleInfoData data, Dictionary<string, object> heroConfig, Dictionary<string, object> perkConfig)
    {
        float attackSpeed = float.Parse(DictionaryUtils.GetValueOrDefault(heroConfig, "AttackSpeed", 1000f).ToString()) / 1000; // int
        if (attackSpeed == 0)
        {
            attackSpeed = 1;
        }

        float damage = float.Parse(DictionaryUtils.GetValueOrDefault(heroConfig, "Damage", 0).ToString());

        int previousDPS = Mathf.FloorToInt(damage / attackSpeed);
        int increasedDPS = Mathf.FloorToInt((damage + (int)DictionaryUtils.GetValueOrDefault(perkConfig, data.ConfigPropertyName, 0)) / attackSpeed);

        return increasedDPS - previousDPS;
    }

    /// <summary>
    /// Needs a selected HeroplaceBuilderMapObject with a linked Hero. Otherwise the row keeps
    /// whatever values its data already held.
    /// </summary>
    private void SetupHeroPerkDPSIncrease(LineScaleInfoData data)
    {
        if (SelectedObject == null)
        {
            return;
        }

        HeroplaceBuilderMapObject heroPlace = SelectedObject as HeroplaceBuilderMapObject;

        if (heroPlace == null)
        {
            return;
        }

        Hero hero = heroPlace.LinkedHero as Hero;

        if (hero == null)
        {
            return;
        }

        Dictionary<string, object> heroProperties = hero.Properties;
        // The next-level hero config follows the hero's "UpgradeTo", falling back to its own code.
        // The max-level config comes from walking the UpgradeTo chain.
        Dictionary<string, object> nextLevelHeroProperties = LibProcessor.GetConfigHeroByCode(
            (int)DictionaryUtils.GetValueOrDefault(heroProperties, "UpgradeTo", hero.Code));
        Dictionary<string, object> maxLevelHeroProperties = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", heroProperties);

        int currentValue = GetHeroIncreaseDPS(data, heroProperties, CurrentObjectData);
        // When the current and next-level configs are the same dictionary, the next value is
        // reused instead of computed.
        int nextValue = CurrentObjectData == NextLevelItemConfig ? currentValue : GetHeroIncreaseDPS(data, nextLevelHeroProperties, NextLevelItemConfig);
        int maxValue = GetHeroIncreaseDPS(data, maxLevelHeroProperties, MaxLevelItemConfig);

        data.CounterValue = currentValue;
        data.CounterNextValue = _info ? 0 : nextValue;
        data.MaxCounterValue = maxValue;

        int increase = nextValue - currentValue;
        // No positive gain in upgrade mode, or info mode, shows only the current DPS gain.
        if (increase <= 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, currentValue.ToDigitNumber());
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat, currentValue.ToDigitNumber(), increase.ToDigitNumber());
        }
    }

    /// <summary>
    /// Shows how much the perk's speed value exceeds the hero's own MoveSpeed at the current, next
    /// and max levels. The same hero lookup guard as the DPS row applies.
    /// </summary>
    private void SetupHeroPerkMoveSpeedIncrease(LineScaleInfoData data)
    {
        if (SelectedObject == null)
        {
            return;
        }

        HeroplaceBuilderMapObject heroPlace = SelectedObject as HeroplaceBuilderMapObject;

        if (heroPlace == null)
        {
            return;
        }

        Hero hero = heroPlace.LinkedHero as Hero;

        if (hero == null)
        {
            return;
        }

        Dictionary<string, object> heroProperties = hero.Properties;
        Dictionary<string, object> nextLevelHeroProperties = LibProcessor.GetConfigHeroByCode(
            (int)DictionaryUtils.GetValueOrDefault(heroProperties, "UpgradeTo", hero.Code));
        Dictionary<string, object> maxLevelHeroProperties = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", heroProperties);

        // For example, a perk value of 450 with a hero MoveSpeed of 300 gives a current bonus of
        // 150.
        int currentValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) - (int)DictionaryUtils.GetValueOrDefault(heroProperties, "MoveSpeed", 0);
        int nextValue = (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) - (int)DictionaryUtils.GetValueOrDefault(nextLevelHeroProperties, "MoveSpeed", 0);
        int maxValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) - (int)DictionaryUtils.GetValueOrDefault(maxLevelHeroProperties, "MoveSpeed", 0);

        data.CounterValue = currentValue;
        data.CounterNextValue = _info ? 0 : nextValue;
        data.MaxCounterValue = maxValue;

        int increase = nextValue - currentValue;
        if (increase == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, currentValue.ToDigitNumber());
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat, currentValue.ToDigitNumber(), increase.ToDigitNumber());
        }
    }

    /// <summary>
    /// The values are passed as seconds to the two-unit formatter, both for the current time and
    /// for any increase.
    /// </summary>
    private void SetupHeroRegenTime(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0);

        float increase = data.CounterNextValue - data.CounterValue;
        if (increase == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, FormUtility.FormatSecondsTwoMaxNoZeros((int)data.CounterValue, false, true));
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat,
                FormUtility.FormatSecondsTwoMaxNoZeros((int)data.CounterValue, false, true), FormUtility.FormatSecondsTwoMaxNoZeros((int)increase, false, true));
        }
    }

    /// <summary>
    /// Reads the hero-perk code stored under the row's property and returns that perk's "level". It
    /// returns 0 when the code matches no hero-perk config.
    /// </summary>
    private int GetHeroPerkLevel(LineScaleInfoData data, Dictionary<string, object> config)
    {
        int heroPerkCode = (int)DictionaryUtils.GetValueOrDefault(config, data.ConfigPropertyName, 0);
        Dictionary<string, object> heroPerkConfig = LibProcessor.GetConfigHeroPerkByCode(heroPerkCode);
        int heroPerkLevel = heroPerkConfig == null ? 0 : (int)DictionaryUtils.GetValueOrDefault(heroPerkConfig, "level", 0);

        return heroPerkLevel;
    }

    /// <summary>
    /// Shows a "min - max" damage range per second: the row's property is the low end and
    /// "overheat_2_dmg" is the high end. All values are absolute. For example, 60 and 120 at an
    /// AttackSpeed of 2000 ms show "30 - 60".
    /// </summary>
    private void SetupPrismaticDamage(LineScaleInfoData data)
    {
        data.CounterValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0));
        data.CounterNextValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0));
        data.MaxCounterValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0));

        int currentOverHeat = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "overheat_2_dmg", 0));
        int nextOverHeat = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "overheat_2_dmg", 0));

        float tempCounterValue = data.CounterValue;
        float tempCurrentOverHeat = currentOverHeat;
        float tempNextOverHeat = nextOverHeat;
        // The buffed value is computed from the current overheat damage, so in info mode the bonus
        // is measured against the high end of the range.
        float buffedValue = System.Math.Abs(Config.GetBuffedValueOfVal(currentOverHeat,
            (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "Damage", _ourWorld));
        int attackSpeed = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackSpeed", 0);
        float attackSpeedF = attackSpeed / 1000f;

        if (attackSpeed == 0)
        {
            attackSpeedF = 1;
        }

        tempCounterValue /= attackSpeedF;
        tempCurrentOverHeat /= attackSpeedF;
        tempNextOverHeat /= attackSpeedF;
        float buffedValueF = buffedValue / attackSpeedF;

        tempCounterValue = Mathf.FloorToInt(tempCounterValue);
        currentOverHeat = Mathf.FloorToInt(tempCurrentOverHeat);
        nextOverHeat = Mathf.FloorToInt(tempNextOverHeat);
        buffedValue = Mathf.FloorToInt(buffedValueF);

        if (_info)
        {
            SetupBuffedCounterTextValuePrismatic(data, tempCounterValue, buffedValue, currentOverHeat);
        }
        else
        {
            string beforeValues = string.Format("{0} - {1}", tempCounterValue.ToDigitNumber(), currentOverHeat.ToDigitNumber());
            // In upgrade mode only the change in the high end is shown as the increase. A next
            // overheat of 160 in the example adds 80 raw, or 20 per second.
            int increase = nextOverHeat - currentOverHeat;
            if (increase == 0)
            {
                data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, beforeValues);
            }
            else
            {
                data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat, beforeValues, increase);
            }
        }
    }

    /// <summary>
    /// Durations are stored in milliseconds and shown as whole seconds. Integer division truncates,
    /// so 12500 becomes 12.
    /// </summary>
    private void SetupPerkDuration(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) / 1000;
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) / 1000;
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) / 1000;

        SetCounterTextValueGreenIncrease(data);
    }

    /// <summary>
    /// Total damage is |Damage| times "AttacksBeforeDie" at each level. For example, 25 damage and
    /// 4 attacks give 100.
    /// </summary>
    private void SetupTotalPerkDamage(LineScaleInfoData data) // example - Rage Perk
    {
        int counterAttacksBeforeDie = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttacksBeforeDie", 0);
        int counterNextAttacksBeforeDie = (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "AttacksBeforeDie", 0);
        int maxLevelAttacksBeforeDie = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "AttacksBeforeDie", 0);

        data.CounterValue = Mathf.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "Damage", 0)) * counterAttacksBeforeDie;
        data.CounterNextValue = Mathf.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "Damage", 0)) * counterNextAttacksBeforeDie;
        data.MaxCounterValue = Mathf.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "Damage", 0)) * maxLevelAttacksBeforeDie;

        // The buffed value comes from the row's ConfigPropertyName, while the counter is the total
        // damage product. Info mode compares those two numbers.
        float buffedValue = System.Math.Abs(Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0),
            data.ConfigPropertyName, CurrentObjectData, _ourWorld));

        if (_info)
        {
            SetupBuffedCounterTextValue(data, data.CounterValue, buffedValue);
        }
        else
        {
            float increase = data.CounterNextValue - data.CounterValue;

            if (increase == 0)
            {
                SetCounterTextValueOneParameter(data, data.CounterValue);
            }
            else
            {
                // The increase is shown with the same "#G...##" tags as the green-increase helper,
                // and with no per-row format string.
                data.CounterTextValue = string.Format("{0}#G+{1}##", data.CounterValue.ToDigitNumber(), increase.ToDigitNumber());
            }
        }
    }

    /// <summary>
    /// Integer-divides every level's value by 40. For example, 300 shows as 7.
    /// </summary>
    private void SetupPropertyDividedByRadius(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) / 40;
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) / 40;
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) / 40;

        SetCounterTextValueGreenIncrease(data);
    }

    private void SetCounterTextValueBlueIncrease(LineScaleInfoData data)
    {
        SetCounterTextValueIncrease(data, "{0}#B+{1}##");
    }

    private void SetCounterTextValueGreenIncrease(LineScaleInfoData data)
    {
        SetCounterTextValueIncrease(data, "{0}#G+{1}##");
    }

    /// <summary>
    /// Info mode shows only the bare number and ignores the row's format strings. Upgrade mode uses
    /// the one-value format when nothing changes, otherwise colorFormat with the current value and
    /// the difference.
    /// </summary>
    private void SetCounterTextValueIncrease(LineScaleInfoData data, string colorFormat)
    {
        if (_info)
        {
            data.CounterTextValue = data.CounterValue.ToDigitNumber();
        }
        else
        {
            float increase = data.CounterNextValue - data.CounterValue;
            if (increase == 0)
            {
                SetCounterTextValueOneParameter(data, data.CounterValue);
            }
            else
            {
                data.CounterTextValue = string.Format(colorFormat, data.CounterValue.ToDigitNumber(), increase.ToDigitNumber());
            }
        }
    }

    /// <summary>
    /// The shown cost is the per-attack value times "max_attacks". For example, 50 times 4 gives
    /// 200 at each level.
    /// </summary>
    private void SetupLoadingCost(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) * (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "max_attacks", 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) * (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "max_attacks", 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) * (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "max_attacks", 0);

        SetCounterTextValueGreenIncrease(data);
    }

    /// <summary>
    /// Shows spaceport units as "current/limit" from the public fields set by the caller. No next
    /// value is set.
    /// </summary>
    private void SetupUnitsReady(LineScaleInfoData data)
    {
        data.CounterValue = SpaceportCurrentUnits;
        data.MaxCounterValue = SpaceportUnitsLimit;
        data.CounterTextValue = string.Format("{0}/{1}", SpaceportCurrentUnits.ToDigitNumber(), SpaceportUnitsLimit.ToDigitNumber());
    }

    /// <summary>
    /// Shows the user's current energy against this object's "energy_limit".
    /// </summary>
    private void SetupEnergyCapacityInfo(LineScaleInfoData data)
    {
        int counterValue = MonoSingleton<UserInfo>.instance.energy;
        int maxValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "energy_limit", 0);
        data.CounterValue = counterValue;
        data.MaxCounterValue = maxValue;
        data.CounterTextValue = string.Format("{0}/{1}", counterValue.ToDigitNumber(), maxValue.ToDigitNumber());
    }

    /// <summary>
    /// Capacity always compares the next level's "max_donated_units" with the current one, whatever
    /// the mode. A non-zero difference is shown with "#B" tags.
    /// </summary>
    private void SetupSquadUnitsCapacity(LineScaleInfoData data)
    {
        int nextValue = (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "max_donated_units", 0);
        int counterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "max_donated_units", 0);
        int greenValue = nextValue - counterValue;
        int maxValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "max_donated_units", 0);
        data.CounterValue = counterValue;
        data.CounterNextValue = nextValue;
        data.MaxCounterValue = maxValue;
        if (greenValue == 0)
        {
            SetCounterTextValueOneParameter(data, counterValue);
        }
        else
        {
            data.CounterTextValue = string.Format("{0}#B+{1}##", counterValue.ToDigitNumber(), greenValue.ToDigitNumber());
        }
    }

    /// <summary>
    /// Counts housing used in the squad against its donate limit. The "full" label is shown once
    /// the count reaches the limit.
    /// </summary>
    private void SetupSquadUnitsInside(LineScaleInfoData data)
    {
        int counterValue = SquadBuilderMapObject.SquadCurrentArmyHousingSpace();
        int maxValue = SquadBuilderMapObject.SquadDonateLimit();
        data.CounterValue = counterValue;
        data.MaxCounterValue = maxValue;
        SquadHQIsFullText.Active = counterValue >= maxValue;
        data.CounterTextValue = string.Format("{0}/{1}", counterValue.ToDigitNumber(), maxValue.ToDigitNumber());
    }
    #endregion

    #region textValues

    /// <summary>
    /// The default row reads absolute values of ConfigPropertyName at the current, next and max
    /// levels, then shows a buffed bonus in info mode or the next-level difference in upgrade mode.
    /// </summary>
    private void SetupTextByPropertyName(LineScaleInfoData data)
    {
        data.CounterValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0));
        data.CounterNextValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0));
        data.MaxCounterValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0));

        float tempCounterValue = data.CounterValue;
        float tempCounterNextValue = data.CounterNextValue;
        float buffedValue = System.Math.Abs(Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0),
            data.ConfigPropertyName, CurrentObjectData, _ourWorld));

        // Damage is shown per second unless the row asks for per-shot damage. AttackSpeed is in
        // milliseconds and 0 counts as one second. For example, 100 damage at 800 ms gives
        // floor(125) = 125.
        if (data.ConfigPropertyName == "Damage" && !data.DamagePerShot)
        {
            int attackSpeed = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackSpeed", 0);
            float attackSpeedF = attackSpeed / 1000f;

            if (attackSpeed == 0)
            {
                attackSpeedF = 1;
            }

            tempCounterValue = data.CounterValue / attackSpeedF;
            tempCounterNextValue = data.CounterNextValue / attackSpeedF;
            float buffedValueF = buffedValue / attackSpeedF;

            tempCounterValue = Mathf.FloorToInt(tempCounterValue);
            tempCounterNextValue = Mathf.FloorToInt(tempCounterNextValue);
            buffedValue = Mathf.FloorToInt(buffedValueF);
        }

        if (_info)
        {
            SetupBuffedCounterTextValue(data, tempCounterValue, buffedValue);
        }
        else
        {
            SetCounterTextValueTwoParameters(data, tempCounterValue, tempCounterNextValue - tempCounterValue);
        }
    }

    /// <summary>
    /// The increase is the buffed high end minus the unbuffed high end. A zero increase shows the
    /// range alone.
    /// </summary>
    private void SetupBuffedCounterTextValuePrismatic(LineScaleInfoData data, float counterValue, float buffedValue, float currentMaxValue)
    {
        float increase = buffedValue - currentMaxValue;
        string allValues = string.Format("{0} - {1}", counterValue.ToDigitNumber(), currentMaxValue.ToDigitNumber());

        if (increase == 0)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, allValues);
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat, allValues, increase.ToDigitNumber());
        }
    }

    /// <summary>
    /// Counts which bonuses apply: a positive buff over the counter value, and the drone bay
    /// hitpoints. It then chooses the one-, two- or three-value format. For example, counter 500,
    /// buffed 550 and a drone bay bonus of 40 give count 2 and show 500, +50 and +40.
    /// </summary>
    private int SetupBuffedCounterTextValue(LineScaleInfoData data, float counterValue, float buffedValue)
    {
        float increase = buffedValue - counterValue;
        int count = 0;

        if (increase > 0)
        {
            count++;
        }

        if (SetDroneBayBuff(data))
        {
            count++;
        }

        if (count == 0)
        {
            SetCounterTextValueOneParameter(data, counterValue);
        }
        else if (count == 1)
        {
            // With one bonus, the drone bay wins if it applies. Otherwise the buff difference is
            // shown.
            if (SetDroneBayBuff(data))
            {
                SetCounterTextValueTwoParameters(data, counterValue, _hpDronBay);
            }
            else
            {
                SetCounterTextValueTwoParameters(data, counterValue, increase);
            }
        }
        else if (count == 2)
        {
            SetCounterTextValueTreeParameters(data, counterValue, increase, _hpDronBay);
        }
        return count;
    }

    #endregion

    private void SetCounterTextValueOneParameter(LineScaleInfoData data, float counterValue)
    {
        data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, counterValue.ToDigitNumber());
    }

    /// <summary>
    /// A zero second value falls back to the one-value format, so "+0" is never shown.
    /// </summary>
    private void SetCounterTextValueTwoParameters(LineScaleInfoData data, float counterValue, float counter2Value)
    {
        if (counter2Value == 0)
        {
            SetCounterTextValueOneParameter(data, counterValue);
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat, counterValue.ToDigitNumber(), counter2Value.ToDigitNumber());
        }
    }

    /// <summary>
    /// When either bonus is zero, the call reduces to the two-value format with the other bonus. If
    /// both are zero, that in turn falls back to one value.
    /// </summary>
    private void SetCounterTextValueTreeParameters(LineScaleInfoData data, float counterValue, float counter2Value, float counter3Value)
    {
        if (counter2Value == 0)
        {
            SetCounterTextValueTwoParameters(data, counterValue, counter3Value);
        }
        else if (counter3Value == 0)
        {
            SetCounterTextValueTwoParameters(data, counterValue, counter2Value);
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTwoBuffTextFormat, counterValue.ToDigitNumber(), counter2Value.ToDigitNumber(), counter3Value.ToDigitNumber());
        }
    }

    /// <summary>
    /// Applies only to "Hitpoints" rows, when the object is under the drone bay buff and HpDronBay
    /// is above zero.
    /// </summary>
    private bool SetDroneBayBuff(LineScaleInfoData data)
    {
        return data.ConfigPropertyName == "Hitpoints" && UnderDroneBayBuff && _hpDronBay > 0;
    }

    /// <summary>
    /// Returns the first widget in pool order whose busy flag is false, or null when all are taken.
    /// </summary>
    private LineScaleWidget GetFromPoolNotBusyLineScaleWidget()
    {
        LineScaleWidget widget = LineScaleWidgetsPool.Find(el => !el.busy);

        return widget;
    }
    #endregion 

    #region FieldInfos

    #region fields

    /// <summary>
    /// Mirrors GetLineScaleWidgetsForData for the field rows: claim a free widget, fill the data's
    /// text, refresh the widget, and keep the order for layout.
    /// </summary>
    private List<PureWidget> GetFieldInfoWidgetsForData(List<FieldInfoData> fieldsInfoDataList)
    {
        List<PureWidget> widgets = new List<PureWidget>();

        if (fieldsInfoDataList == null || fieldsInfoDataList.Count == 0)
        {
            return widgets;
        }

        FieldInfoWidgetsGroup.Active = true;

        for (int i = 0; i < fieldsInfoDataList.Count; i++)
        {
            FieldInfoData data = fieldsInfoDataList[i];
            FieldInfoWidget widget = GetFromPoolNotBusyFieldInfoWidget();

            widget.busy = true;
            SetupFieldInfoDataText(data);
            widget.Refresh(data);
            widgets.Add(widget.Widget);
        }

        return widgets;
    }

    #endregion

    #region infosTextsSetup

    /// <summary>
    /// Public, so callers can fill a FieldInfoData outside the form. CounterValue is cleared first,
    /// so None and unknown types show an empty value.
    /// </summary>
    public void SetupFieldInfoDataText(FieldInfoData data)
    {
        data.CounterValue = string.Empty;

        switch (data.type)
        {
            case InfoUpgradeSetup.FieldsInfoValueType.None:
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.Range:
            case InfoUpgradeSetup.FieldsInfoValueType.TriggerRadius:
                SetupRange(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.IonCannonRange:
                SetupIonCannonRange(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DamageRadiusBombs:
                SetupDamageRadiusBombs(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DroneBayRange:
                SetupIntCounterValueForField(data, "BuffRange");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.IncreaseHP:
                SetupIntCounterValueForField(data, "HPBuff");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DamageType:
                SetupDamageType(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.Targets:
                SetupTargets(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.TargetsIonCannon:
                SetupTargetsIonCannon(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.FavoriteTarget:
                SetupFavoriteTarget(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.HousingSpace:
                SetupIntCounterValueForField(data, "HousingSpace");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.MovementSpeed:
                SetupIntCounterValueForField(data, "MoveSpeed");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.TrainingTime:
                SetupTime(data, "BuildTime");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsGround:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsExplosives:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.PerkAffectsExplosivesText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsAll:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundAndAirText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.EffectTypeSingle:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.SingleText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.EffectTypeSplash:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.SplashText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.EnergyCost:
                SetupIntCounterValueForField(data, "base_energy");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.RagePerkDuration:
                SetupTime(data, "AttackSpeed", true);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.HeroPerkUnitType:
                SetupRagePerkUnitType(data);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Converts "summoned_units_class_id" to a MapObjectType and shows its localized name. A value
    /// that does not parse shows the "any" text.
    /// </summary>
    private void SetupRagePerkUnitType(FieldInfoData data)
    {
        MapObjectType mapObjectType;
        int typeAsInt = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "summoned_units_class_id", MapObjectType.Unknown);

        if (EnumUtils.TryParse(typeAsInt, out mapObjectType))
        {
            data.CounterValue = mapObjectType.GetLocalizedEnumTypeValueMapObjectType();
        }
        else
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.AnyText;
        }
    }

    /// <summary>
    /// Reads a whole-second duration. With milliseconds set, the value is integer-divided by 1000
    /// first, so 2500 becomes 2.
    /// </summary>
    private void SetupTime(FieldInfoData data, string propertyName, bool milliseconds = false)
    {
        int seconds = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, propertyName, 0);
        if (milliseconds)
        {
            seconds /= 1000;
        }

        data.CounterValue = FormUtility.FormatSecondsWithoutZeros(seconds);
    }

    /// <summary>
    /// Only the first preferred target type is shown. Its damage multiplier is added only when it
    /// is above 1; otherwise the second format slot is empty.
    /// </summary>
    private void SetupFavoriteTarget(FieldInfoData data)
    {
        MapObjectType targetType;
        string[] values = DictionaryUtils.GetValueOrDefault(CurrentObjectData, "PreferedTargetBuilding", null) as string[];

        if (values != null && values.Length > 0 && EnumUtils.TryParse(values[0], out targetType))
        {
            int bonus = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "PreferedTargetDamageMod", 0);

            string bonusText = bonus > 1 ? string.Format(GlobalConstants.FormBuildingUpgradeConstants.XParamFormat, bonus) : string.Empty;
            data.CounterValue = string.Format(GlobalConstants.FormBuildingUpgradeConstants.TwoParamsFormat, targetType.GetLocalizedEnumTypeValueMapObjectType(), bonusText);
        }
        else
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.AnyText;
        }
    }

    /// <summary>
    /// A selected IonCannon reports its live air and ground abilities. Any other selection falls
    /// back to the config flags via SetupTargets.
    /// </summary>
    private void SetupTargetsIonCannon(FieldInfoData data)
    {
        IonCannon cannon = SelectedObject as IonCannon;

        if (cannon == null)
        {
            SetupTargets(data);
        }
        else
        {
            bool air = cannon.CanAttackAirTargets;
            bool ground = cannon.CanAttackGroundTargets;
            bool all = air && ground;

            if (all)
            {
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundAndAirText;
            }
            else
            {
                data.CounterValue = air ? GlobalConstants.FormBuildingUpgradeConstants.AirText : GlobalConstants.FormBuildingUpgradeConstants.GroundText;
            }
        }
    }

    /// <summary>
    /// Both flags show "ground and air" and air alone shows "air". Ground alone, or neither flag,
    /// shows "ground".
    /// </summary>
    private void SetupTargets(FieldInfoData data)
    {
        bool air = (bool)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AirTargets", false);
        bool ground = (bool)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "GroundTargets", false);
        bool all = air && ground;

        if (all)
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundAndAirText;
        }
        else
        {
            data.CounterValue = air ? GlobalConstants.FormBuildingUpgradeConstants.AirText : GlobalConstants.FormBuildingUpgradeConstants.GroundText;
        }
    }

    /// <summary>
    /// The splash radius is integer-divided by 40, so any radius below 40, such as 30, counts as
    /// single-target damage.
    /// </summary>
    private void SetupDamageType(FieldInfoData data)
    {
        int radius = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "SplashRadius", 0);
        radius /= 40;
        data.CounterValue = radius == 0 ? GlobalConstants.FormBuildingUpgradeConstants.SingleText : GlobalConstants.FormBuildingUpgradeConstants.SplashText;
    }

    private void SetupDamageRadiusBombs(FieldInfoData data)
    {
        int radius = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "SplashRadius", 0) / 40;
        data.CounterValue = radius.ToDigitNumber();
    }

    /// <summary>
    /// The ground-only range field is used when the selected IonCannon cannot attack all target
    /// kinds. Otherwise, or without a selected cannon, the plain "AttackRange" is used.
    /// </summary>
    private void SetupIonCannonRange(FieldInfoData data)
    {
        IonCannon cannon = SelectedObject as IonCannon;
        string fieldName = "AttackRange";

        if (cannon != null && !cannon.CanAttackAll())
        {
            fieldName = "AttackRangeGround";
        }

        SetupRangeForField(data, fieldName);
    }

    private void SetupRange(FieldInfoData data)
    {
        SetupRangeForField(data, "AttackRange");
    }

    /// <summary>
    /// Both ranges are integer-divided by 40. For example, a range of 280 and a minimum of 120 show
    /// "3 - 7", and a minimum below 40 shows only "7".
    /// </summary>
    private void SetupRangeForField(FieldInfoData data, string attackRangeFieldName)
    {
        int range = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, attackRangeFieldName, 0);
        int minRange = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "MinAttackRange", 0);

        range /= 40;
        minRange /= 40;

        if (minRange == 0)
        {
            data.CounterValue = range.ToDigitNumber();
        }
        else
        {
            data.CounterValue = string.Format("{0} - {1}", minRange.ToDigitNumber(), range.ToDigitNumber());
        }
    }

    /// <summary>
    /// Shows an integer config value as it is, with 0 when the key is missing.
    /// </summary>
    private void SetupIntCounterValueForField(FieldInfoData data, string propertyName)
    {
        int value = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, propertyName, 0);
        data.CounterValue = value.ToDigitNumber();
    }

    #endregion

    #region pool

    /// <summary>
    /// Same first-free lookup as the line-scale pool. It returns null when every field widget is
    /// busy.
    /// </summary>
    private FieldInfoWidget GetFromPoolNotBusyFieldInfoWidget()
    {
        FieldInfoWidget widget = FieldsWidgetsPool.Find(el => !el.busy);

        return widget;
    }

    #endregion

    #endregion
}
