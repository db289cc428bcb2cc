/*
 * Drives a statue form through four states. In Start the player picks one of four statue types and
 * an item from StatueScroll, which moves the form to StatueChosen. The create/finish button then
 * raises CreateStatueButtonClickedEvent in StatueChosen or FinishStatueButtonClickedEvent in
 * InProcess, and Finished shows the animated statue with deploy and reclaim buttons. Each
 * assignment to FormState reruns ControlGroupsActivityByState, which clears the shared captions
 * and groups and rebuilds them. Each assignment to SelectedContentType restyles the type buttons
 * and raises OnStartStateContentTypeChangedEvent. Costs, timers and texts are pushed in by callers
 * through the public Update and SetEnable methods.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFormTechLab : UIForm
{
    /// <summary>
    /// StatueChosen, InProcess and Finished read SelectedStatueItem when entered, so it must be set
    /// before FormState takes any of them. Entering Start clears it.
    /// </summary>
    public enum State
    {
        Start,          //Есть выбор, состояние песочных часик отсутствует
        StatueChosen,   //Выбрали идол, песочные часики запущены на ожидание
        InProcess,      //Ринно, песочные часики запущены на завершение
        Finished        //Ринно, песочные часики стоп
    }

    /// <summary>
    /// Event с подпиской для закрытия формы
    /// </summary>
    public UIAction OnCloseEvent = new UIAction();
    /// <summary>
    /// Нажатие на кнопку назад
    /// </summary>
    public UIAction BackClickedCallback = new UIAction();
    /// <summary>
    /// Смена контента
    /// </summary>
    public UIAction OnStartStateContentTypeChangedEvent = new UIAction();
    /// <summary>
    /// Тыкнули в скроле айтем
    /// </summary>
    public UIAction OnStatueItemClickedEvent = new UIAction();
    /// <summary>
    /// Create Button clicked
    /// </summary>
    public UIAction CreateStatueButtonClickedEvent = new UIAction();
    /// <summary>
    /// Finish Button clicked
    /// </summary>
    public UIAction FinishStatueButtonClickedEvent = new UIAction();
    /// <summary>
    /// Deploy button clickecd
    /// </summary>
    public UIAction DeployStatueButtonClickedEvent = new UIAction();
    /// <summary>
    /// Reclaim Button Clicked
    /// </summary>
    public UIAction ReclaimStatueButtonClickedEvent = new UIAction();

    /// <summary>
    /// Заголовок формы
    /// </summary>
    public FxText TitleTextSprite;
    /// <summary>
    /// Group ids passed to EnableLogicalGroup after every group is disabled. NotStartStateGroupId
    /// is enabled in each state except Start, and StatueChosenOrInProcessStateGroupId in both
    /// StatueChosen and InProcess.
    /// </summary>
    public string StartStateGroupId;
    public string NotStartStateGroupId;
    public string StatueChosenOrInProcessStateGroupId;
    public string FinishedStateGroupId;

    /// <summary>
    /// Back Button
    /// </summary>
    public FX_Btn BackButton;
    /// <summary>
    /// Выбранный айтем идола
    /// </summary>
    [HideInInspector]
    public StatueItemData SelectedStatueItem;

    /// <summary>
    /// Null until the first read of FormState or the first OnEnable, which lets both detect a form
    /// that has never had a state.
    /// </summary>
    State? _formSate;

    /// <summary>
    /// Панель кристаликов
    /// </summary>
    public UICrystalsInfoPanel CrystalsPanel;
    /// <summary>
    /// Реасон для сущностных статуй
    /// </summary>
    public FxText StatueReasonTextSprite;
    /// <summary>
    /// Кнопка для сущностных статуй
    /// </summary>
    public FX_Btn EntityButton;
    /// <summary>
    /// Кол-во кристаликов для сущностных статуй
    /// </summary>
    public UIIconValueCostCounter EntityButtonTextSprite;
    /// <summary>
    /// Кнопка для теневых статуй
    /// </summary>
    public FX_Btn ShadowButton;
    /// <summary>
    /// Кол-во кристаликов для теневых статуй
    /// </summary>
    public UIIconValueCostCounter ShadowButtonTextSprite;
    /// <summary>
    /// Кнопка для духовных статуй
    /// </summary>
    public FX_Btn SpiritButton;
    /// <summary>
    /// Кол-во кристаликов для духовных статуй
    /// </summary>
    public UIIconValueCostCounter SpiritButtonTextSprite;
    /// <summary>
    /// Кнопка для импульсных релик
    /// </summary>
    public FX_Btn ImpulseButton;
    /// <summary>
    /// Кол-во кристаликов для импульсных статуй
    /// </summary>
    public UIIconValueCostCounter ImpulseButtonTextSprite;
    /// <summary>
    /// Скролл статуй
    /// </summary>
    public UIScrollList StatueScroll;
    /// <summary>
    /// Сообщение о загрузке
    /// </summary>
    public FxText LoadingMessageTextSprite;

    /// <summary>
    /// Null until first set. It keeps the chosen type across disable and enable, since OnEnable
    /// only fills it when null.
    /// </summary>
    StatueType? _selectedContentType;

    /// <summary>
    /// True while StatueScrollPopulated is attached; the handler clears it by detaching itself.
    /// </summary>
    bool _statueScrollPopulatedSubscribed = false;

    /// <summary>
    /// Рисовалка модели статуи
    /// </summary>
    public UIRenderer3D Model;
    /// <summary>
    /// Часики
    /// </summary>
    public FxText TimeCounterTitleTextSprite;
    /// <summary>
    /// This and the next two captions are emptied on every state change, then refilled by the
    /// state's branch or by callers.
    /// </summary>
    public FxText TimeCounterTextSprite;
    public FxText ButtonActionInfoTextSprite;
    public FxText InfoTextSprite;
    /// <summary>
    /// Причина невозможности сразу создать, показывается когда идет производство
    /// </summary>
    public FxText ResearchReasonText;
    /// <summary>
    /// Create/Finish button
    /// </summary>
    public FX_Btn CreateFinishButton;
    /// <summary>
    /// Create/Finish caption counter
    /// </summary>
    public UIIconValueCostCounter CreateFinishButtonCostCounter;
    /// <summary>
    /// Нормальный стиль тектса для Create/Finish
    /// </summary>
    public FxFontStyle NormalCreateFinishButtonFontStyle;
    /// <summary>
    /// Стиль текста для Create/Finish при невозможности нажать
    /// </summary>
    public FxFontStyle UnavailableCreateFinishButtonFontStyle;
    /// <summary>
    /// Стиль текста для Create/Finish для использования кнопки бустера
    /// </summary>
    public FxFontStyle GrayCreateFinishButtonFontStyle;
    /// <summary>
    /// Deploy/Revive Button
    /// </summary>
    public FX_Btn DeployStatueButton;
    /// <summary>
    /// Reclaim/Sacrifice
    /// </summary>
    public FX_Btn ReclaimStatueButton;

    /// <summary>
    /// Текст над часиками при StateDeployed
    /// </summary>
    public FxText DeployToGetBonusText;
    /// <summary>
    /// Текст над часиками при StatueReclaimed
    /// </summary>
    public FxText ReclaimToReceiveBonusText;
    /// <summary>
    /// Счетчик бонуса который дает статуя
    /// </summary>
    public FxText DeployToGetBonusCounterText;
    /// <summary>
    /// Счетчик бонуса который отдает статуя
    /// </summary>
    public UIIconValueCostCounter ReclaimToReceiveCounter;

    /// <summary>
    /// Сообщение об ошибке при создании
    /// </summary>
    public FxText ErrorTextSprite;
    /// <summary>
    /// Hidden on every state change; only ControlBuffsCapText, reached in Finished, shows it.
    /// </summary>
    public FxText FinishedStateGroupBottomText;

    /// <summary>
    /// The Deploy, Reclaim and Disable styles are used by the two SetEnable methods. The Selected
    /// and Normal styles are used by ControlContent for the type buttons.
    /// </summary>
    public FxFontStyle DeployNormalStateButtonStyle;
    public FxFontStyle ReclaimNormalStateButtonStyle;
    public FxFontStyle DisableStateButtonStyle;
    public FxFontStyle SelectedStateButtonStyle;
    public FxFontStyle NormalStateButtonStyle;

    /// <summary>
    /// Reading FormState before any state is set assigns Start through the setter, so that first
    /// read also rebuilds the groups. The setter has no equality check, so assigning the current
    /// state again reruns the full rebuild.
    /// </summary>
    public State FormState
    {
        get
        {
            if (_formSate == null)
            {
                FormState = State.Start;
            }
            return _formSate.Value;
        }
        set
        {
            _formSate = value;
            ControlGroupsActivityByState(value);
        }
    }

    /// <summary>
    /// Выбранный вид
    /// </summary>
    public StatueType SelectedContentType
    {
        // The first read assigns Entity through the setter, which also raises
        // OnStartStateContentTypeChangedEvent.
        get
        {
            if (_selectedContentType == null)
            {
                SelectedContentType = StatueType.Entity;
            }
            return _selectedContentType.Value;
        }
        // Every assignment, even of the current type, restyles the buttons and raises the event.
        set
        {
            _selectedContentType = value;
            ControlContent(value);
            InvokeUIAction(OnStartStateContentTypeChangedEvent);
        }
    }

    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();
        StatueScroll.gameObject.SetActive(true);
    }

    /// <summary>
    /// Texts are localized first. Type and state are defaulted only when still null, so values set
    /// earlier survive a disable and enable, and a state already set is not reassigned, so its
    /// groups are not rebuilt here. ControlContent runs again at the end because, when the type was
    /// already set, no setter call has restyled the buttons.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        LocalizeLocalizableSpritesTexts();
        if (_selectedContentType == null)
        {
            SelectedContentType = StatueType.Entity;
        }
        if (_formSate == null)
        {
            FormState = State.Start;
        }
        ControlContent(SelectedContentType);
    }

    /// <summary>
    /// Detaches the populate handler while the form is disabled; UpdateStatueScroll attaches it
    /// again when new data arrives.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        UnsubscribeFromStatueScrollPopulated();
    }

    void LocalizeLocalizableSpritesTexts()
    {
        LoadingMessageTextSprite.text = GlobalConstants.DialogStrings.Loading;
        BackButton.FxTextProp.text = GlobalConstants.ShopStrings.BackText;

        DeployStatueButton.FxTextProp.text = GlobalConstants.FormSelectedObjectConstants.ButtonTextDeploy;
        ReclaimStatueButton.FxTextProp.text = GlobalConstants.FormSelectedObjectConstants.ButtonTextReclaim;

        DeployToGetBonusText.text = GlobalConstants.FormTechLabConstants.DeployToGetBonusText;
        ReclaimToReceiveBonusText.text = GlobalConstants.FormTechLabConstants.ReclaimToReceiveText;
        ResearchReasonText.text = GlobalConstants.FormTechLabConstants.ResearchReasonText;

        LocalizeRelicButtons();
    }

    /// <summary>
    /// The callback runs before the switch to Start, which clears SelectedStatueItem and hides the
    /// back button.
    /// </summary>
    public void BackButtonClicked()
    {
        InvokeUIAction(BackClickedCallback);
        FormState = State.Start;
    }

    public void CloseButtonClicked()
    {
        InvokeUIAction(OnCloseEvent);
    }

    /// <summary>
    /// Starts by disabling every logical group, hiding the back, create/finish, reason, crystals
    /// and bottom-text elements and emptying all state captions, so nothing from the previous state
    /// carries over. The switch then turns on only what the new state needs, and the crystal
    /// counters are refreshed last for every state.
    /// </summary>
    void ControlGroupsActivityByState(State state)
    {
        DisableAllLogicalGroups();
        BackButton.gameObject.SetActive(false);
        TimeCounterTextSprite.text = string.Empty;
        ButtonActionInfoTextSprite.text = string.Empty;
        InfoTextSprite.text = string.Empty;
        ResearchReasonText.gameObject.SetActive(false);
        ErrorTextSprite.text = string.Empty;
        TimeCounterTitleTextSprite.text = string.Empty;
        FinishedStateGroupBottomText.text = string.Empty;
        FinishedStateGroupBottomText.gameObject.SetActive(false);
        CrystalsPanel.gameObject.SetActive(false);
        ButtonActionInfoTextSprite.gameObject.SetActive(false);
        CreateFinishButton.gameObject.SetActive(false);

        // Outside Start, with an item selected, the title is the localized name looked up from the
        // item code with the "shop_item_" prefix. Otherwise it is the default form title.
        TitleTextSprite.text = state != State.Start && SelectedStatueItem != null
            ? L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, SelectedStatueItem.ItemCode.ToString(), "shop_item_")
            : GlobalConstants.FormTechLabConstants.TitleText;
        // The info text is looked up from the same item code with an empty prefix.
        if (SelectedStatueItem != null)
        {
            UpdateInfoText(L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, SelectedStatueItem.ItemCode.ToString(), string.Empty));
        }
        switch (state)
        {
            // Start drops the selection and shows the start group and the crystals panel; the
            // create/finish and back buttons stay hidden.
            case State.Start:
                SelectedStatueItem = null;
                EnableLogicalGroup(StartStateGroupId);
                CrystalsPanel.gameObject.SetActive(true);
                break;
            // StatueChosen is the only state that shows the back button. The model is rendered
            // only if LibProcessor has a config for the item code, since no fallback properties
            // are passed.
            case State.StatueChosen:
                TimeCounterTitleTextSprite.text = GlobalConstants.FormTechLabConstants.TimeCounterTotalTimeTitleText;
                EnableLogicalGroup(NotStartStateGroupId);
                EnableLogicalGroup(StatueChosenOrInProcessStateGroupId);
                BackButton.gameObject.SetActive(true);
                CrystalsPanel.gameObject.SetActive(true);
                CreateFinishButton.gameObject.SetActive(true);
                SetModelToRenderer(SelectedStatueItem.ItemCode.ToString(), null);
                break;
            // InProcess keeps the chosen-state groups but swaps the timer title, shows the finish
            // caption and the research reason, and leaves the back button hidden.
            case State.InProcess:
                TimeCounterTitleTextSprite.text = GlobalConstants.FormTechLabConstants.ResearchTimeEstimateLabelText;
                ButtonActionInfoTextSprite.text = GlobalConstants.FormTechLabConstants.FinishSculptingText;
                ButtonActionInfoTextSprite.gameObject.SetActive(true);
                EnableLogicalGroup(NotStartStateGroupId);
                EnableLogicalGroup(StatueChosenOrInProcessStateGroupId);
                CrystalsPanel.gameObject.SetActive(true);
                ResearchReasonText.gameObject.SetActive(true);
                CreateFinishButton.gameObject.SetActive(true);
                SetModelToRenderer(SelectedStatueItem.ItemCode.ToString(), null);
                break;
            // Finished hides the crystals panel and the create/finish button. The model is looked
            // up by the prefab code string, with the config for ItemCode passed as fallback
            // properties.
            case State.Finished:
                EnableLogicalGroup(NotStartStateGroupId);
                EnableLogicalGroup(FinishedStateGroupId);
                SetModelToRenderer(GetStatuePrefabCode(SelectedStatueItem), LibProcessor.GetConfigItemByCode(SelectedStatueItem.ItemCode));
                ControlBuffsCapText();

                // The animation player is fetched or added on the model container. This happens
                // after SetModelToRenderer has stopped any Animation on the rendered object. The
                // player then gets the statue animation name and randomizing, and PlayAnim is
                // called.
                UIRenderer3dAnimationPlayer statueAnimationPlayer = Model.ModelContainer.GetComponent<UIRenderer3dAnimationPlayer>();
                if (statueAnimationPlayer == null)
                    statueAnimationPlayer = Model.ModelContainer.AddComponent<UIRenderer3dAnimationPlayer>();
                if(statueAnimationPlayer != null)
                {
                    statueAnimationPlayer.AnimName = AnimationConstants.STATUE_ANIMATION_NAME;
                    statueAnimationPlayer.ShouldRandomizeAnim = true;
                    statueAnimationPlayer.PlayAnim(true);
                }
                break;
        }
        UpdateCrystallCounters();
    }

    void ControlBuffsCapText()
    {
        // The cap line appears only when the global buffs_cap setting equals 1 and a config exists
        // for the item's BuffCode.
        if (ConfigConstants.buffs_cap == 1)
        {
            Dictionary<string, object> Item = LibProcessor.GetConfigItemByCode(SelectedStatueItem.BuffCode);
            if (Item != null)
            {
                // A missing buff_cap falls back to int.MaxValue, and a stored value must unbox as
                // int. The text gets the cap and twice the cap: buff_cap 25 gives 25 and 50, while
                // int.MaxValue doubled wraps to -2 in an unchecked context.
                int buffCap = (int)Item.GetValueOrDefault("buff_cap", int.MaxValue);
                FinishedStateGroupBottomText.text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.MaxAllStatuesEffect, buffCap, buffCap * 2);
                FinishedStateGroupBottomText.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Pushes the three UserInfo counters for each of the four crystal types, plus statue_booster,
    /// into CrystalsPanel. It runs at the end of every state change, and callers can call it after
    /// balances change.
    /// </summary>
    public void UpdateCrystallCounters()
    {
        CrystalsPanel.UpdateEntityCrystallsCounters(MonoSingleton<UserInfo>.get.entity_fr, MonoSingleton<UserInfo>.get.entity_sh, MonoSingleton<UserInfo>.get.entity_cr);
        CrystalsPanel.UpdateShadowCrystallsCounters(MonoSingleton<UserInfo>.get.shadow_fr, MonoSingleton<UserInfo>.get.shadow_sh, MonoSingleton<UserInfo>.get.shadow_cr);
        CrystalsPanel.UpdateSpiritCrystallsCounters(MonoSingleton<UserInfo>.get.spirit_fr, MonoSingleton<UserInfo>.get.spirit_sh, MonoSingleton<UserInfo>.get.spirit_cr);
        CrystalsPanel.UpdateImpulseCrystallsCounters(MonoSingleton<UserInfo>.get.impulse_fr, MonoSingleton<UserInfo>.get.impulse_sh, MonoSingleton<UserInfo>.get.impulse_cr);
        CrystalsPanel.UpdateBoostCounter(MonoSingleton<UserInfo>.get.statue_booster);
    }

    /// <summary>
    /// Clicks are resolved to the enclosing UIStatueWidget, and a sender outside one is ignored.
    /// The widget's data must be a StatueItemData, because entering StatueChosen renders its
    /// ItemCode. The state changes before the event is raised with the selected item.
    /// </summary>
    void StatueItemClicked(object sender)
    {
        UIStatueWidget widget = FormUtility.FindParentObject<UIStatueWidget>(sender as UIBehaviour);
        if (widget == null)
        {
            return;
        }
        SelectedStatueItem = widget.ScrollItemData as StatueItemData;
        FormState = State.StatueChosen;
        InvokeUIAction(OnStatueItemClickedEvent, new UIEventArgsWithObj(this, SelectedStatueItem));
    }

    /// <summary>
    /// The sender is compared by reference with the four type buttons; any other sender changes
    /// nothing.
    /// </summary>
    void ContentButtonClicked(object sender)
    {
        FX_Btn widget = sender as FX_Btn;
        if (widget == EntityButton)
        {
            SelectedContentType = StatueType.Entity;
        }

        if (widget == ShadowButton)
        {
            SelectedContentType = StatueType.Shadow;
        }

        if (widget == SpiritButton)
        {
            SelectedContentType = StatueType.Spirit;
        }

        if (widget == ImpulseButton)
        {
            SelectedContentType = StatueType.Impulse;
        }
    }

    /// <summary>
    /// Resets all four buttons to interactable with the normal style. It then makes the chosen
    /// type's button non-interactable with the selected style and sets its reason text, so the
    /// current type cannot be picked again.
    /// </summary>
    void ControlContent(StatueType type)
    {
        EntityButton.interactable = true;
        ShadowButton.interactable = true;
        SpiritButton.interactable = true;
        ImpulseButton.interactable = true;

        EntityButtonTextSprite.ValueCounter.FxFontStyle = NormalStateButtonStyle;
        ShadowButtonTextSprite.ValueCounter.FxFontStyle = NormalStateButtonStyle;
        SpiritButtonTextSprite.ValueCounter.FxFontStyle = NormalStateButtonStyle;
        ImpulseButtonTextSprite.ValueCounter.FxFontStyle = NormalStateButtonStyle;

        switch (type)
        {
            case StatueType.Entity:
                StatueReasonTextSprite.text = GlobalConstants.FormTechLabConstants.EnityStatuesReasonText;
                EntityButton.interactable = false;
                EntityButtonTextSprite.ValueCounter.FxFontStyle = SelectedStateButtonStyle;
                break;
            case StatueType.Shadow:
                StatueReasonTextSprite.text = GlobalConstants.FormTechLabConstants.ShadowStatuesReasonText;
                ShadowButton.interactable = false;
                ShadowButtonTextSprite.ValueCounter.FxFontStyle = SelectedStateButtonStyle;
                break;
            case StatueType.Spirit:
                StatueReasonTextSprite.text = GlobalConstants.FormTechLabConstants.SpiritStatuesReasonText;
                SpiritButton.interactable = false;
                SpiritButtonTextSprite.ValueCounter.FxFontStyle = SelectedStateButtonStyle;
                break;
            case StatueType.Impulse:
                StatueReasonTextSprite.text = GlobalConstants.FormTechLabConstants.ImpulseStatuesReasonText;
                ImpulseButton.interactable = false;
                ImpulseButtonTextSprite.ValueCounter.FxFontStyle = SelectedStateButtonStyle;
                break;
        }
    }

    void SubscribeToStatueScrollPopulated()
    {
        if (_statueScrollPopulatedSubscribed)
        {
            return;
        }
        StatueScroll.ScrollPopulated += StatueScrollPopulated;
        _statueScrollPopulatedSubscribed = true;
    }

    void UnsubscribeFromStatueScrollPopulated()
    {
        StatueScroll.ScrollPopulated -= StatueScrollPopulated;
        _statueScrollPopulatedSubscribed = false;
    }

    /// <summary>
    /// Runs once per UpdateStatueScroll call with data. It detaches itself first, then hides the
    /// loading message and sets the scroll lock.
    /// </summary>
    void StatueScrollPopulated(object obj)
    {
        UnsubscribeFromStatueScrollPopulated();
        HideLoadingMessage();
        ControlScrollLock();
    }

    void ControlScrollLock()
    {
        if (StatueScroll.ContentSizeLessThenScrollSize)
        {
            StatueScroll.Lock();
        }
        else
        {
            StatueScroll.Unlock();
        }
    }

    /// <summary>
    /// With data, the loading message stays up until StatueScrollPopulated fires. The handler is
    /// attached before Refresh so it is in place even if Refresh raises the event before returning.
    /// Null or empty data clears the scroll and hides the message at once, because no populate
    /// event is awaited.
    /// </summary>
    public void UpdateStatueScroll(List<StatueItemData> data)
    {
        if (data != null && data.Count > 0)
        {
            ShowLoadingMessage();
            SubscribeToStatueScrollPopulated();
            StatueScroll.Refresh(data.Cast<IScrollItemData>().ToList());
        }
        else
        {
            StatueScroll.Clear();
            HideLoadingMessage();
        }
    }

    public void UpdateStatuePlacedCounters(int count, int max)
    {
        CrystalsPanel.UpdateStatuePlacedCounters(count, max);
    }

    public void ShowLoadingMessage()
    {
        LoadingMessageTextSprite.text = GlobalConstants.DialogStrings.Loading;
        LoadingMessageTextSprite.gameObject.SetActive(true);
    }

    public void HideLoadingMessage()
    {
        LoadingMessageTextSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Looks up the config by code and falls back to properties; if both are null, nothing is
    /// passed to the renderer. asset_version defaults to "1" and builder_suffix to empty. Any
    /// Animation found under the rendered object is stopped.
    /// </summary>
    private void SetModelToRenderer(string code, Dictionary<string, object> properties)
    {
        Dictionary<string, object> item = LibProcessor.GetConfigItemByCode(code);
        item = item != null ? item : properties;
        if (item != null)
        {
            FormUtility.SetModelToRenderer(Model, null, false, code, item.GetValueOrDefault("asset_version", "1").ToString(),
                item.GetValueOrDefault("builder_suffix", string.Empty).ToString());
            if (Model.ObjectToRender != null)
            {
                var animation = Model.ObjectToRender.GetComponentInChildren<Animation>();
                if (animation != null)
                {
                    animation.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Dispatches on the current state; a click in Start or Finished raises nothing.
    /// </summary>
    public void CreateFinishButtonClicked()
    {
        if (FormState == State.StatueChosen)
        {
            InvokeUIAction(CreateStatueButtonClickedEvent, new UIEventArgsWithObj(this, SelectedStatueItem));
        }
        else if (FormState == State.InProcess)
        {
            InvokeUIAction(FinishStatueButtonClickedEvent);
        }
    }

    /// <summary>
    /// The value is a count of seconds, formatted by FormUtility.
    /// </summary>
    public void UpdateStatueBuildingTimeCounter(int value)
    {
        TimeCounterTextSprite.text = FormUtility.FormatSecondsWithoutZeros(value);
    }

    /// <summary>
    /// Uses the unavailable style only when the cost exceeds the player's spice. With spice 100, a
    /// cost of 100 keeps the normal style and 101 switches it. Grayscale is removed in both cases.
    /// </summary>
    public void UpdateFinishNowButton(CostValueType value)
    {
        FxFontStyle fontStyle = null;
        if (value.Value > MonoSingleton<UserInfo>.get.spice)
        {
            fontStyle = UnavailableCreateFinishButtonFontStyle;
        }
        else
        {
            fontStyle = NormalCreateFinishButtonFontStyle;
        }

        CreateFinishButtonCostCounter.SetupCost(value, fontStyle);
        UIExtentions.SetGrayScale(CreateFinishButton, false);
    }

    /// <summary>
    /// SetupCost gets no style. ControlCreateFinishButtonGrayScale then sets the gray or normal
    /// style, and grayscale, to match grayScales.
    /// </summary>
    public void UpdateCreateFinishButton(CrystalCost value, bool grayScales = false)
    {
        CreateFinishButtonCostCounter.SetupCost(value, null);
        ControlCreateFinishButtonGrayScale(grayScales);
    }

    private void ControlCreateFinishButtonGrayScale(bool grayScales)
    {
        CreateFinishButtonCostCounter.SetFontStyle(grayScales ? GrayCreateFinishButtonFontStyle : NormalCreateFinishButtonFontStyle);
        UIExtentions.SetGrayScale(CreateFinishButton, grayScales);
    }

    public void UpdateInfoText(string value)
    {
        InfoTextSprite.text = value;
    }

    public void DeployStatueButtonClicked()
    {
        InvokeUIAction(DeployStatueButtonClickedEvent);
    }

    public void ReclaimStatueButtonClicked()
    {
        InvokeUIAction(ReclaimStatueButtonClickedEvent);
    }

    public void UpdateDeployToGetBonusCounter(string description)
    {
        DeployToGetBonusCounterText.text = description;
    }

    public void UpdateReclaimToReceiveBonusCounter(CrystalCost value)
    {
        ReclaimToReceiveCounter.SetupCost(value, null, true, TextAnchor.MiddleLeft);
    }

    public void UpdateErrorTextCounter(string text)
    {
        ErrorTextSprite.text = text;
    }

    /// <summary>
    /// Disabling grays the button and switches its caption style; ForceRefresh follows the style
    /// change.
    /// </summary>
    public void SetEnableToDeployButton(bool enabled)
    {
        DeployStatueButton.SetGrayScale(!enabled);
        DeployStatueButton.FxTextProp.FxFontStyle = !enabled ? DisableStateButtonStyle : DeployNormalStateButtonStyle;
        DeployStatueButton.ForceRefresh();
    }

    /// <summary>
    /// Unlike the deploy button, this one toggles interactable instead of grayscale.
    /// </summary>
    public void SetEnableToReclaimButton(bool enabled)
    {
        ReclaimStatueButton.interactable = enabled;
        ReclaimStatueButton.FxTextProp.FxFontStyle = !enabled ? DisableStateButtonStyle : ReclaimNormalStateButtonStyle;
        ReclaimStatueButton.ForceRefresh();
    }

    /// <summary>
    /// Each type button gets its caption and the icon of that type's _fr crystal.
    /// </summary>
    void LocalizeRelicButtons()
    {
        EntityButtonTextSprite.SetupTextAndIcon(GlobalConstants.FormTechLabConstants.EnityButtonText, CrystalType.entity_fr);
        ShadowButtonTextSprite.SetupTextAndIcon(GlobalConstants.FormTechLabConstants.ShadowButtonText, CrystalType.shadow_fr);
        SpiritButtonTextSprite.SetupTextAndIcon(GlobalConstants.FormTechLabConstants.SpiritButtonText, CrystalType.spirit_fr);
        ImpulseButtonTextSprite.SetupTextAndIcon(GlobalConstants.FormTechLabConstants.ImpulseButtonText, CrystalType.impulse_fr);
    }

    /// <summary>
    /// Returns the item code as a string, the same code that StatueChosen and InProcess render.
    /// </summary>
    string GetStatuePrefabCode(StatueItemData data)
    {
        return data.ItemCode.ToString();
    }
}
