/*
 * Drives the asteroid campaign map screen: it builds the screen's forms, reacts to taps on
 * asteroids and buttons, and starts the resulting game actions. SetupTool first refreshes the
 * reinforcement indicators, then records which asteroids have new events and plays their effects
 * one at a time through a coroutine job. Initialize wires camera, view and model events, and
 * UnsubscribeToEvents and Destroy remove them again. Selection state, scan flags and the pending
 * ScanAction are fields shared across handlers, so a scan can pause for a shield confirmation and
 * resume later. Form contents are refreshed through SetupUIForm callbacks whenever attacks, scans
 * or star bonus progress change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AsteroidsCampaignTool : ToolBase
{
    /// <summary>
    /// Setting _supportOwnBackHandler makes the base class use BackHandler, so the back input
    /// returns to the main builder mode.
    /// </summary>
    public AsteroidsCampaignTool(MapView view) : base(view)
    {
        _supportOwnBackHandler = true;
    }

    /// <summary>
    /// Coroutine job that plays the new-event effects; a new list of asteroids is ignored while it
    /// is still running.
    /// </summary>
    private Job _asteroidsEffectsJob;
    /// <summary>
    /// Static, so it is shared by every instance of this tool: it stays true until the first
    /// UpdateStarBonus callback runs. While true, newly earned stars are not animated.
    /// </summary>
    private static bool _firstTimeOpened = true;
    /// <summary>
    /// Starts true, so the first raycast hit after the tool opens is ignored. It is set again on
    /// every object touch, so the hit that comes with a touch does not deselect the object.
    /// </summary>
    private bool _doNotProcessNext = true;
    /// <summary>
    /// Set on the first shield-confirmation approval so that a repeated Yes press does not resend
    /// the scan.
    /// </summary>
    private bool _approveScanClicked;
    private bool _anyTouchHappened;
    /// <summary>
    /// Bit mask for the "AsteroidsMap" layer. For example, a layer index of 9 gives 1 &lt;&lt; 9 =
    /// 512.
    /// </summary>
    private int _hitLayerMask;
    private MapObject _selectedObject;
    private bool _scanClicked;
    /// <summary>
    /// Scan action kept between ScanClickedHandler and the later shield confirmation, so
    /// OnApproveScan can resend the same instance.
    /// </summary>
    private ScanAction _action;
    /// <summary>
    /// Asteroid from the last ExecuteAsteroidOnClick; BuildHarvester reads it to match resource
    /// types.
    /// </summary>
    private Asteroid _asteroidClicked;

    public override void BackHandler()
    {
        ReturnHome(null);
    }

    public override void SetupTool()
    {
        base.SetupTool();
        UpdateUnitsReinforceIndicatorAndButton();
        UpdateShipReinforceIndicatorAndButton();
		SaveAsteroidDataAndShowEffects();
    }

    /// <summary>
    /// Each time a child tool such as the star bonus reward or tutorial dialogs closes, the star
    /// bonus form is refreshed. This is skipped while the view is being torn down.
    /// </summary>
    protected override void OnChildRemoved()
    {
        base.OnChildRemoved();
        if (!((BuilderMapView) View).Destroying)
        {
            UpdateStarBonus();
        }
    }

    /// <summary>
    /// Picks the asteroids to animate, saves the view's asteroid data, focuses the camera and
    /// clears the last-battle markers in the model. Before the tutorial is completed the list stays
    /// empty, so no effects play, but the data is still saved and the markers still cleared.
    /// </summary>
    public void SaveAsteroidDataAndShowEffects()
    {
        _anyTouchHappened = false;
        List<int> newAsteroidsEventsIds = View.GetNewAsteroidsEventsIds();
        List<Asteroid> asteroids = new List<Asteroid>();

        if (ClassSingleton<LibModel>.instance.TutorialCompleted())
        {
            for (int i = 0; i < View.Asteroids.Count; i++)
            {
                Asteroid asteroid = View.Asteroids[i] as Asteroid;
                // An asteroid is kept if its id is in the new-events list or a mission was won on
                // it. Anything that is not an Asteroid is skipped.
                if (asteroid == null || !newAsteroidsEventsIds.Contains(asteroid.ObjectId) && !asteroid.WonMissionOnThisAsteroid())
                {
                    continue;
                }
                asteroids.Add(asteroid);
                // The previous state is read and attached before SaveAsteroidsData below, so each
                // effect can start from the state that was stored before this save.
                asteroid.SetPreviousEffect(View.GetAsteroidPreviousState(asteroid.ObjectId.ToString()));
            }
        }
        View.SaveAsteroidsData();
        if (asteroids.Count > 0)
        {
            StartAsteroidsEffectsJob(asteroids);
        }

        BuilderMapView builderMapView = View as BuilderMapView;
        // An explicit focus target overrides the per-asteroid camera moves in
        // AsteroidsEffectRoutine, which check the same AsteroidToFocus.
        if (builderMapView != null && builderMapView.AsteroidToFocus != null)
        {
            View.MoveCameraToObj(builderMapView.AsteroidToFocus);
        }

        // Cleared once the effect list has been built, so later calls start without a pending
        // last-battle asteroid.
        ClassSingleton<LibModel>.instance.LastAsteroidId = 0;
        ClassSingleton<LibModel>.instance.LastBattleWon = false;
    }

    private void StartAsteroidsEffectsJob(List<Asteroid> asteroids)
    {
        if (JobHelper.is_running(_asteroidsEffectsJob))
        {
            return;
        }
        _asteroidsEffectsJob = new Job(AsteroidsEffectRoutine(asteroids));
    }

    /// <summary>
    /// Plays effects in sequence: it moves to an asteroid, starts its effect, then yields one frame
    /// at a time until that animation ends before going to the next. The camera follows each
    /// asteroid only until the user touches the screen, because AnyTouchHandler sets
    /// _anyTouchHappened. It also does not follow when a focus asteroid is set. With three
    /// asteroids and no touch, the camera visits each one in list order.
    /// </summary>
    private IEnumerator AsteroidsEffectRoutine(List<Asteroid> asteroids)
    {
        for (int i = 0; i < asteroids.Count; i++)
        {
            Asteroid currentAsteroid = asteroids[i];
            if (!_anyTouchHappened)
            {
                BuilderMapView builderMapView = View as BuilderMapView;
                if (builderMapView != null && builderMapView.AsteroidToFocus == null)
                {
                    View.MoveCameraToObj(currentAsteroid);
                }
            }

            currentAsteroid.InstantiateNewEventEffect();

            while (currentAsteroid.AsteroidAnimationIsPlaying())
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Builds one form by its type name and adds it to this tool's proxies; names that match none
    /// of the four forms are ignored. The web settings form is set up directly with
    /// SetupForm(false), while the other three are set up with SetupUIFormAndSetModal and their
    /// setup callbacks.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type == typeof(UIFormWebSettingsButtons).Name)
        {
            UIFormProxy buttonsProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormWebSettingsButtons));
            AddFormProxy(buttonsProxy);
            buttonsProxy.SetupForm(false);
            buttonsProxy.ShowOrHide(true, "MainCanvas");
        }
        else if (type == typeof(UIFormCampaignAsteroidsButtons).Name)
        {
            UIFormProxy buttonsProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormCampaignAsteroidsButtons));
            AddFormProxy(buttonsProxy);
            SetupUIFormAndSetModal<UIFormCampaignAsteroidsButtons>(SetupFormCampaignAsteroidsButtons);
            buttonsProxy.ShowOrHide(true, "MainCanvas");
        }
        else if (type == typeof(UIFormUnitsLimit).Name)
        {
            UIFormProxy buttonsProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormUnitsLimit));
            AddFormProxy(buttonsProxy);
            SetupUIFormAndSetModal<UIFormUnitsLimit>(SetupFormUnitsLimit);
            buttonsProxy.ShowOrHide(true, "MainCanvas");
        }
        else if (type == typeof(UIFormShield).Name)
        {
            UIFormProxy buttonsProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormShield));
            AddFormProxy(buttonsProxy);
            SetupUIFormAndSetModal<UIFormShield>(SetupFormShield);
            buttonsProxy.ShowOrHide(true, "MainCanvas");
        }
    }

	/// <summary>
	/// The web settings form is not among these three and is added only through an explicit AddForm
	/// call. RemoveAllForms still closes it.
	/// </summary>
	public override void AddAllForms()
	{
		AddForm(typeof(UIFormCampaignAsteroidsButtons).Name);
        AddForm(typeof(UIFormUnitsLimit).Name);
        AddForm(typeof(UIFormShield).Name);
    }

	public override void RemoveAllForms()
	{
		CloseFormProxy<UIFormWebSettingsButtons>();
		CloseFormProxy<UIFormCampaignAsteroidsButtons>();
        CloseFormProxy<UIFormUnitsLimit>();
        CloseFormProxy<UIFormShield>();
    }

    /// <summary>
    /// Every Setup* callback returns without subscribing if the proxy has no form instance yet.
    /// </summary>
    private void SetupFormShield(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormShield buttons = proxy.GetFormInstance<UIFormShield>();
        if (buttons == null)
        {
            return;
        }
        Subscribe(buttons.OpenShieldEvent, OpenShieldHandler);
        Subscribe(buttons.OnShieldInfoEvent, ClickedForInfoPopupHandler);
        CheckShieldTime();
    }

    /// <summary>
    /// Connects the main button bar to its handlers, then fills it with the star bonus state, the
    /// battle log and scan button state, and the unseen-attack count.
    /// </summary>
    private void SetupFormCampaignAsteroidsButtons(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormCampaignAsteroidsButtons buttons = proxy.GetFormInstance<UIFormCampaignAsteroidsButtons>();
        if (buttons == null)
        {
            return;
        }
        Subscribe(buttons.HomeClickedCallback, ReturnHome);
        Subscribe(buttons.BattleLogClickedCallback, BattleLogClickedHandler);
        Subscribe(buttons.FightClickedCallback, ScanClickedHandler);
        Subscribe(buttons.GetBonusButtonClickedEvent, GetBonusButtonClickedEventHandler);
        Subscribe(buttons.AllStarsAnimationsCompleted, AllStarsAnimationsCompletedHandler);
        UpdateStarBonus();
        UpdateBattleLogAndScanButton();
        UpdateAttacksCounter();
    }
    
    private void SetupFormUnitsLimit(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormUnitsLimit buttons = proxy.GetFormInstance<UIFormUnitsLimit>();
        if (buttons == null)
        {
            return;
        }
        Subscribe(buttons.ReinforceAllEvent, ReinforceAllClickHandler);
        Subscribe(buttons.EnergyReinforceAllEvent, EnergyReinforceAllClickHandler);
        Subscribe(buttons.ShipInfoEvent, OnShipForPopupHandler);
        Subscribe(buttons.ArmyInfoEvent, OnArmyForPopupHandler);

        UpdateFormUnitsLimit();
    }

    /// <summary>
    /// Energy and unit reinforcement share ShowReinforcementTool; the last argument tells it which
    /// of the two is being shown.
    /// </summary>
    private void EnergyReinforceAllClickHandler(UIEventArgs args)
    {
        ReinforceData data = GetEnergyData();
        ShowReinforcementTool(data, GetEnergyInQueue(), GetSpiceForFinishEnergyRecharging(), true);
    }

    private void ReinforceAllClickHandler(UIEventArgs args)
    {
        ReinforceData data = GetAllReinforceUnits();
        ShowReinforcementTool(data, GetAllUnitsInQueues(), GetSpiceForFinishUnitsProduction(), false);
    }

    private void OnArmyForPopupHandler(UIEventArgs args)
    {
        OnClickedForPopupHandler(UIFormUnitsLimit.GetUnitsParamsWithOkButton());
    }

    private void OnShipForPopupHandler(UIEventArgs args)
    {
        OnClickedForPopupHandler(UIFormUnitsLimit.GetShipParamsWithOkButton());
    }

    private void OpenShieldHandler(UIEventArgs args)
    {
        OpenShopCategoryInternal(ShopCategory.Shield);
    }

    /// <summary>
    /// Shows how many attacks in the model are not yet marked seen. A null attack array gives zero;
    /// for example, three attacks with one seen shows 2.
    /// </summary>
    private void UpdateAttacksCounter()
    {
        SetupUIForm<UIFormCampaignAsteroidsButtons>(delegate(UIFormProxy proxy, UIEventArgs args)
        {
            UIFormCampaignAsteroidsButtons buttonsForm = proxy.GetFormInstance<UIFormCampaignAsteroidsButtons>();
            if (buttonsForm != null)
            {
                int count = 0;
                if (ClassSingleton<LibModel>.instance.Attacks != null)
                {
                    for (int i = 0; i < ClassSingleton<LibModel>.instance.Attacks.Length; i++)
                    {
                        if (!ClassSingleton<LibModel>.instance.Attacks[i].seen)
                        {
                            count++;
                        }
                    }
                }
                buttonsForm.SetNumberOfNewAttacks(count);
            }
        });
    }

    /// <summary>
    /// CheckPVPAvailable returns a non-empty Result when PvP cannot be used. That greys out both
    /// the battle log button and the scan cost.
    /// </summary>
    public void UpdateBattleLogAndScanButton()
    {
        SetupUIForm<UIFormCampaignAsteroidsButtons>(delegate(UIFormProxy proxy, UIEventArgs args)
        {
            UIFormCampaignAsteroidsButtons scanTimerForm = proxy.GetFormInstance<UIFormCampaignAsteroidsButtons>();
            if (scanTimerForm != null)
            {
                var result = CheckPVPAvailable();
                bool gray = !string.IsNullOrEmpty(result.Result);
                UpdateScanCost(gray);
                scanTimerForm.SetBattleLogButtonGray(gray);
            }
        });
    }

    /// <summary>
    /// Runs a fresh ScanAction with four true arguments only to read its ScanCost for display. The
    /// cost label is left unchanged when no cost is produced.
    /// </summary>
    private void UpdateScanCost(bool gray)
    {
        SetupUIForm<UIFormCampaignAsteroidsButtons>(delegate(UIFormProxy proxy, UIEventArgs args)
        {
            UIFormCampaignAsteroidsButtons scanTimerForm = proxy.GetFormInstance<UIFormCampaignAsteroidsButtons>();
            if (scanTimerForm != null)
            {
                ScanAction action = new ScanAction();
                action.Execute(true, true, true, true);
                if(action.ScanCost != null)
                    scanTimerForm.SetScanCost(action.ScanCost, gray);
            }
        });
    }

    private void YesHandler(UIEventArgs args)
    {
        OnApproveScan();
    }

    /// <summary>
    /// The Yes path of the shield dialog: SetCheckShield(0) is applied to the stored action, and
    /// the scan is then resent through ExecuteScanAction.
    /// </summary>
    private void OnApproveScan()
    {
        if (_approveScanClicked)
        {
            return;
        }
        _approveScanClicked = true;
        if (_action == null)
        {
            Destroy(false);
        }
        _action.SetCheckShield(0);
        ExecuteScanAction();
    }

    private void OnCancel()
    {
        ResetFlags();
    }

    /// <summary>
    /// Every handler added here has a matching removal in UnsubscribeToEvents. Mouse-over
    /// highlighting is subscribed only when its feature is on.
    /// </summary>
    protected override void Initialize()
    {
        SubscribeToHitsEvents();
        if (Feature.MapObjectHighlightUnderMouse())
        {
            MonoSingleton<GameCamera>.instance.dragControl.OnMouseMoveRayCallback +=
                ControlAsteroidsHighlightOnMouseMove;
        }
        MonoSingleton<GameCamera>.instance.raycastControl.OnRaycastHitCallback += OnRaycastHit;
        MonoSingleton<GameCamera>.instance.dragControl.OnAnyTouchCallback += AnyTouchHandler;
        var buildView = View as BuilderMapView;
        if (buildView != null)
        {
            buildView.BuilderTimer += BuilderTimerHandler;
            buildView.StarBonusQuestStartedEvent += UpdateStarBonus;
        }
        View.ResourcesChanged += ResourcesChangedHandler;
        _hitLayerMask = 1 << LayerMask.NameToLayer("AsteroidsMap");
        ClassSingleton<LibProcessor>.instance.ShowGUI += ShowGUIHandlerTutorialDialogsTool;
    }

    /// <summary>
    /// Picks the bonus widget state. A running quest shows progress, a completed quest shows the
    /// claim button, and any other case, or a view that is not a BuilderMapView, shows nothing.
    /// Progress counts are filled in only for the first two states. The callback also marks attacks
    /// seen in the model and clears _firstTimeOpened.
    /// </summary>
    private void UpdateStarBonus()
    {
        SetupUIForm<UIFormCampaignAsteroidsButtons>(delegate(UIFormProxy proxy, UIEventArgs args)
        {
            UIFormCampaignAsteroidsButtons buttonsForm = proxy.GetFormInstance<UIFormCampaignAsteroidsButtons>();
            if (buttonsForm != null)
            {
                BuilderMapView bobj = View as BuilderMapView;
                if (bobj != null)
                {
                    if (bobj.StarBonusQuestStarted())
                    {
                        buttonsForm.BonusVisualState = UIFormCampaignAsteroidsButtons.GetBonusState.BonusProgress;
                        SetBonusProgressCounterValue();
                    }
                    else if (bobj.StarBonusQuestCompleted())
                    {
                        buttonsForm.BonusVisualState = UIFormCampaignAsteroidsButtons.GetBonusState.GetBonusButton;
                        SetBonusProgressCounterValue();
                    }
                    else
                    {
                        buttonsForm.BonusVisualState = UIFormCampaignAsteroidsButtons.GetBonusState.Empty;
                    }
                }
                else
                {
                    buttonsForm.BonusVisualState = UIFormCampaignAsteroidsButtons.GetBonusState.Empty;
                }
            }
            if (ClassSingleton<LibModel>.isInstantinated)
            {
                ClassSingleton<LibModel>.instance.SetLastAttacksSeen();
            }
            _firstTimeOpened = false;
        });
    }

    /// <summary>
    /// The counter shows progress minus newly earned stars, and the form receives the new stars
    /// separately. For example, with current 7, target 10 and 3 new stars, it shows 4/10 with
    /// NewStars 3. The first time the tool opens, newCount is forced to 0, so it shows 7/10 with
    /// nothing new.
    /// </summary>
    private void SetBonusProgressCounterValue()
    {
        SetupUIForm<UIFormCampaignAsteroidsButtons>(delegate(UIFormProxy proxy, UIEventArgs args)
        {
            UIFormCampaignAsteroidsButtons buttonsForm = proxy.GetFormInstance<UIFormCampaignAsteroidsButtons>();
            if (buttonsForm != null)
            {
                BuilderMapView bobj = View as BuilderMapView;
                if (bobj != null)
                {
                    int currentProgess;
                    int targetProgress;
                    int newCount = bobj.GetStarsCurrentBonusProgress(out currentProgess, out targetProgress);
                    if (_firstTimeOpened)
                    {
                        newCount = 0;
                    }
                    buttonsForm.SetBonusProgressCounterValue(currentProgess - newCount, targetProgress);
                    buttonsForm.NewStars = newCount;
                    buttonsForm.CurrentStarsBonusProgress = currentProgess - buttonsForm.NewStars;
                    buttonsForm.TotalStarsBonusProgress = targetProgress;
                }
            }
        });
    }

    /// <summary>
    /// The camera handlers are removed only when the GameCamera singleton still exists. Removing a
    /// delegate that was never added, such as the mouse-move handler when highlighting is off, does
    /// nothing in C#.
    /// </summary>
    protected override void UnsubscribeToEvents()
    {
        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            MonoSingleton<GameCamera>.instance.dragControl.OnMouseMoveRayCallback -=
                ControlAsteroidsHighlightOnMouseMove;
            MonoSingleton<GameCamera>.instance.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
            MonoSingleton<GameCamera>.instance.dragControl.OnAnyTouchCallback -= AnyTouchHandler;
        }

        var buildView = View as BuilderMapView;
        if (buildView != null)
        {
            buildView.BuilderTimer -= BuilderTimerHandler;
            buildView.StarBonusQuestStartedEvent -= UpdateStarBonus;
        }
        View.ResourcesChanged -= ResourcesChangedHandler;

        if (ClassSingleton<LibProcessor>.isInstantinated)
            ClassSingleton<LibProcessor>.instance.ShowGUI -= ShowGUIHandlerTutorialDialogsTool;
    }

    private void AnyTouchHandler()
    {
        _anyTouchHappened = true;
    }

    /// <summary>
    /// A ground hit normally clears the selection. The flag makes it skip exactly one hit, either
    /// the first one after opening or the one that follows an object touch.
    /// </summary>
    private void OnRaycastHit(Vector3 hit)
    {
        if (_doNotProcessNext)
        {
            _doNotProcessNext = false;
            return;
        }

        DeselectLastSelectedObject();
    }

    /// <summary>
    /// Casts only against the asteroid layer and highlights the asteroid whose GameObject owns the
    /// hit collider. With no hit, the highlight is cleared by passing null.
    /// </summary>
    private void ControlAsteroidsHighlightOnMouseMove(Ray ray)
    {
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, float.MaxValue, _hitLayerMask))
        {
            CheckHighlight(View.Asteroids.Find(el => el.GameObject == hit.collider.gameObject));
            return;
        }
        CheckHighlight(null);
    }

    /// <summary>
    /// Called on each builder timer tick. Beginner help highlighting is checked only after the
    /// tutorial and while the player level is at most MAX_ITEMS, but the shield time is checked on
    /// every tick.
    /// </summary>
    public override void BuilderTimerHandler()
    {
        if (ClassSingleton<LibModel>.instance.TutorialCompleted() && MonoSingleton<UserInfo>.instance.level <= MAX_ITEMS)
        {
            CheckBeginnersHelpHighlight();
        }
        CheckShieldTime();
    }

    /// <summary>
    /// Every map object gets the touch handler. Only Asteroid instances also get the bubble and
    /// second-button handlers, and UnsubscribeToHitsEvents removes exactly the same set.
    /// </summary>
    private void SubscribeToHitsEvents()
    {
        Asteroid asteroid = null;
        foreach (var obj in View.Asteroids)
        {
            obj.ObjTouched += ObjTouchedHandler;
            asteroid = obj as Asteroid;
            if (asteroid != null)
            {
                asteroid.OnAsteroidBubbleClickedCallback += AsteroidOnClickHandler;
                asteroid.OnAsteroidButton2ClickedCallback += AsteroidOnButton2ClickHandler;
            }
        }
    }

    private void UnsubscribeToHitsEvents()
    {
        Asteroid asteroid = null;
        foreach (var obj in View.Asteroids)
        {
            obj.ObjTouched -= ObjTouchedHandler;
            asteroid = obj as Asteroid;
            if (asteroid != null)
            {
                asteroid.OnAsteroidBubbleClickedCallback -= AsteroidOnClickHandler;
                asteroid.OnAsteroidButton2ClickedCallback -= AsteroidOnButton2ClickHandler;
            }
        }
    }

    /// <summary>
    /// Touching a new object selects it. Touching the selected object again deselects it after the
    /// tutorial, but during the tutorial it acts as the bubble click.
    /// </summary>
    private void ObjTouchedHandler(MapObject obj)
    {
        _doNotProcessNext = true;
        if (_selectedObject == obj)
        {
            if (!ClassSingleton<LibModel>.instance.TutorialCompleted() && _selectedObject != null)
            {
                AsteroidOnClickHandler(_selectedObject);
            }
            else
            {
                DeselectLastSelectedObject();
            }
        }
        else
        {
            SelectObj(obj);
        }
    }

    /// <summary>
    /// The previous object is deselected first, so at most one object is selected at a time.
    /// </summary>
    private void SelectObj(MapObject obj)
    {
        DeselectLastSelectedObject();
        obj.Selected = true;
        _selectedObject = obj;
    }

    private void DeselectLastSelectedObject()
    {
        if (_selectedObject == null)
        {
            return;
        }
        _selectedObject.Selected = false;
        _selectedObject = null;
    }

    private void ReturnHome(UIEventArgs args)
    {
        ReturnHomeHandler();
    }

    private void ReturnHomeHandler()
    {
        if (!MonoSingleton<App>.isInstantinated || MonoSingleton<App>.instance.CityMapView == null)
        {
            return;
        }
        MonoSingleton<App>.instance.CityMapView.BackToMainBuilderMode();
    }

    /// <summary>
    /// When a spaceport storage already exists for the clicked asteroid's resource, a wait message
    /// with that storage's localized name is shown instead. Otherwise the request is passed to
    /// MainBuilderTool.Data with a 0.5 delay and the asteroid's recommended achievement id, and the
    /// screen returns home so the main builder can run it.
    /// </summary>
    private void BuildHarvester()
    {
        if (_asteroidClicked == null)
        {
            return;
        }
        for (int i = 0; i < View.SpaceportStorages.Count; i++)
        {
            // The two Resource properties are compared as strings, and a missing property becomes
            // an empty string.
            if (
                View.SpaceportStorages[i].Properties
                    .GetValueOrDefault("Resource", string.Empty)
                    .ToString() ==
                _asteroidClicked.Properties.GetValueOrDefault("Resource",
                    string.Empty).ToString())
            {
                string name = L10N.GetLocalizedL10NInfoClassIdOrCode(View.SpaceportStorages[i].ClassId.ToString(),
                                    View.SpaceportStorages[i].Code.ToString(),
                                        "shop_item_");
                ShowMessage(
                    string.Format(GlobalConstants.DialogStrings.PleaseWaitForHarvesterToBuild,
                        name), MessageDetailsType.Normal);
                return;
            }
        }

        var parameters = new Dictionary<string, object>();
        parameters.Add("delay", 0.5f);

        parameters.Add("asteroid_ach",
            _asteroidClicked.Properties.GetValueOrDefault("RecommendedAchId",
                string.Empty).ToString());
        MainBuilderTool.Data = new ExecuteData("BuildHarvesterJimCall", parameters);

        ReturnHome(null);
    }

    /// <summary>
    /// Both the PvP check and the login check must pass before the counter is cleared and the log
    /// opens.
    /// </summary>
    private void BattleLogClickedHandler(UIEventArgs args)
    {
        if (!CheckPVP())
        {
            return;
        }

        if (!OpenLoginCheck())
        {
            return;
        }

        DisableBattleLogCounter();
        OpenBattleLog(false);
    }

    private void DisableBattleLogCounter()
    {
        SetupUIForm<UIFormCampaignAsteroidsButtons>(delegate(UIFormProxy proxy, UIEventArgs args)
        {
            UIFormCampaignAsteroidsButtons buttonsForm = proxy.GetFormInstance<UIFormCampaignAsteroidsButtons>();
            if (buttonsForm != null)
            {
                buttonsForm.DisableBattleLogCounter();
            }
            if (ClassSingleton<LibModel>.isInstantinated)
            {
                ClassSingleton<LibModel>.instance.SetLastAttacksSeen();
            }
        });
    }

    /// <summary>
    /// _scanClicked blocks a second press from creating another action. Note that ExecuteScanAction
    /// clears it again through ResetFlags.
    /// </summary>
    private void ScanClickedHandler(UIEventArgs args)
    {
        if (!CheckPVP())
        {
            return;
        }

        if (!OpenLoginCheck())
        {
            return;
        }

        if (_scanClicked)
        {
            return;
        }

        _scanClicked = true;
        _action = new ScanAction();
        ExecuteScanAction();
    }

    private void ResetFlags()
    {
        _scanClicked = false;
        _approveScanClicked = false;
    }

    /// <summary>
    /// Execute(true) serves as the check: an empty result means the scan may go ahead, so it is run
    /// with Execute(false) and the scanning screen starts. An active shield asks for confirmation,
    /// and missing resources go through the prompting path with ScanStarted as its callback. Any
    /// other error tries a highlight dialog, and the raw message is shown only when the view has no
    /// highlight target or action.
    /// </summary>
    private void ExecuteScanAction()
    {
        if (_action == null)
        {
            return;
        }

        ResetFlags();
        string actionResult = _action.Execute(true);

        if (string.IsNullOrEmpty(actionResult))
        {
            _action.Execute(false);
            ScanStarted(null);
        }
        else if (_action.ErrorCode(_action.GetFirstError()) == "you have active shield")
        {
            ShowShieldResetMsgBox();
        }
        else if (_action.ErrorCode(_action.GetFirstError()) == "insufficient_resource" && View.ActiveTool != null)
        {
            ExecuteActionWithChecksAndPrompts(_action, ScanStarted);
        }
        else
        {
            HighlightWithDialog(_action);
            if (View.HighlightClassId < 0 || string.IsNullOrEmpty(View.HighlightAction))
            {
                ShowMessage(actionResult, MessageDetailsType.Normal);
            }
        }
    }

    /// <summary>
    /// Only a Yes answer is handled, through YesHandler. No and close just dismiss the box and keep
    /// the shield.
    /// </summary>
    private void ShowShieldResetMsgBox()
    {
        AddMessageBoxTool(true,
            SetupResetShieldMsgBox,
            null,
            YesHandler,
            null, null, true);
    }

    private void SetupResetShieldMsgBox(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form == null)
        {
            return;
        }
        form.SetMessage(
            UIFormMessageBox.ButtonsSetup.YesNo,
            GlobalConstants.DialogStrings.AreYouSure,
            GlobalConstants.DialogStrings.LoseActiveShield,
            null,
            null,
            UIFormMessageBox.WindowMode.Normal,
            ResourceType.none,
            null,
            false);
    }

    /// <summary>
    /// Records the statistic, switches to scan music and shows the blur screen with the scanning
    /// text.
    /// </summary>
    private void ScanStarted(object param)
    {
        MonoSingleton<StatUtils>.instance.scanStarted();
        MonoSingleton<MusicManager>.instance.StartScanMusic();
        MonoSingleton<App>.instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.Scanning, false, true);
    }

    /// <summary>
    /// Reacts only when the message box parameter's text matches YesParam.OpenShopArmy. It then
    /// queues the army shop category for the main builder with a 0.5 delay and returns home.
    /// </summary>
    public void OkMessageBoxHandler(UIEventArgs args)
    {
        var data = args as UIEventArgsWithObj;
        object param = data == null ? null : data.param;
        if (param != null && param.ToString() == YesParam.OpenShopArmy.ToString())
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add("delay", 0.5f);
            MainBuilderTool.Data = new ExecuteData("OpenArmyShopCategory", parameters);

            ReturnHome(null);
        }
    }

    /// <summary>
    /// Does nothing when already destroying or when the app is quitting. Otherwise it stops the
    /// effects job and the target watcher, removes the asteroid handlers and clears the selection
    /// before the base teardown.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying || MonoSingleton<App>.instance.isQuit)
        {
            return;
        }

        JobHelper.kill_job(_asteroidsEffectsJob);

        if (MonoSingleton<TargetWatcher>.isInstantinated)
        {
            MonoSingleton<TargetWatcher>.instance.Stop();
        }

        CursorMarkerTool.Instance.Hide();
        UnsubscribeToHitsEvents();
        ClearAllMessages();
        DeselectLastSelectedObject();
        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.instance.CityMapView != null)
        {
            MonoSingleton<App>.instance.CityMapView.SetCameraToNormalMode();
        }
        base.Destroy(stopAllJobs);
    }
      
    /// <summary>
    /// Ignores asteroids that fail the command-center level check. If a pre-battle tutorial dialog
    /// is opened instead, that dialog later calls ExecuteAsteroidOnClick itself.
    /// </summary>
    public void AsteroidOnClickHandler(MapObject obj)
    {
        Asteroid asteroid = obj as Asteroid;
        if (asteroid == null || !asteroid.AvailableCCLevel())
        {
            return;
        }

        if (!DialogsCreated(obj))
        {
            ExecuteAsteroidOnClick(obj);
        }
    }

    /// <summary>
    /// The confirmation's Yes handler, ChangeBaseHandler, works on the currently selected object
    /// rather than on the argument passed here.
    /// </summary>
    private void AsteroidOnButton2ClickHandler(MapObject obj)
    {
        AddMessageBoxTool(true,
            SetupChangeAsteroidBaseMsgBox,
            null, ChangeBaseHandler,
            null, null, true);
    }

    /// <summary>
    /// Sends the base change for the selected object, refreshes its bubble and, for an asteroid,
    /// restarts its capsule landing, then deselects it. Without a selection nothing happens.
    /// </summary>
    private void ChangeBaseHandler(UIEventArgs args)
    {
        if (_selectedObject == null) return;

        ChangeAsteroidBaseAction action = new ChangeAsteroidBaseAction(
                            _selectedObject.Code,
                            _selectedObject.State,
                            _selectedObject.ObjectId);

        ExecuteAction(action);
        View.SendActions();
        _selectedObject.UpdateAsteroidBubble();

        Asteroid a = _selectedObject as Asteroid;
        if (a != null)
        {
            a.RestartCapsuleLanding();
        }

        DeselectLastSelectedObject();
    }

    private void SetupChangeAsteroidBaseMsgBox(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form == null)
        {
            return;
        }
        form.SetMessage(
            UIFormMessageBox.ButtonsSetup.YesNoClose,
            GlobalConstants.AsteroidBubbleConstants.ChangeTitle,
            GlobalConstants.AsteroidBubbleConstants.ChangeMsg,
            null,
            null,
            UIFormMessageBox.WindowMode.Normal,
            ResourceType.none,
            null,
            false);
        form.SetupButtonsTexts(GlobalConstants.AsteroidBubbleConstants.Change,
            GlobalConstants.DialogStrings.Cancel);
    }

    /// <summary>
    /// Returns true only when it has just opened a pre-battle tutorial dialog. It returns false for
    /// pirate-captured asteroids, for a mission code of -1, and when a tutorial dialog tool is
    /// already the child, so the caller runs the click directly.
    /// </summary>
    private bool DialogsCreated(MapObject obj)
    {
        Asteroid asteroid = obj as Asteroid;
        if (asteroid == null || asteroid.CapturedByPirates())
        {
            return false;
        }

        int missionCode = asteroid.GetMissionCode();
        if (missionCode == -1)
        {
            return false;
        }
        if (!(ChildTool is TutorialDialogsTool))
        {
            RemoveChildTool(false);
            AddTutorialDialogsTool();
            (ChildTool as TutorialDialogsTool).AsteroidBeforeBattle(missionCode, asteroid, ExecuteAsteroidOnClick);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stores the asteroid for BuildHarvester, then checks the asteroid's click action with
    /// Execute(true) and runs it only when that check returns no error. A command-center level
    /// mismatch opens a highlight dialog, and other errors are shown as messages.
    /// </summary>
    public void ExecuteAsteroidOnClick(MapObject obj)
    {
        Asteroid asteroid = obj as Asteroid;
        if (asteroid == null)
        {
            return;
        }

        _asteroidClicked = asteroid;

        ActionBase action = asteroid.GetAsteroidOnClickAction();

        if (action == null)
        {
			return;
        }

        string errorMessage = action.Execute(true);

        if (!string.IsNullOrEmpty(errorMessage))
        {
			if ( action.ErrorCode( action.GetFirstError() ) == "command center upgrade level mismatch" )
			{
				HighlightWithDialog( action );
			}
			else
			{
                    ShowMessage( errorMessage, MessageDetailsType.Normal );
			}

            return;
        }

        action.Execute(false);
        // A missing "show_blurscreen" parameter defaults to false, so the loading blur appears
        // only when the action asks for it.
        bool showBlurScreen = bool.Parse(action.Parameters
            .GetValueOrDefault("show_blurscreen", bool.FalseString).ToString());

        if (showBlurScreen)
        {
            MonoSingleton<App>.instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, false, true);
        }
    }

    /// <summary>
    /// Any current child tool is removed first, so the reward tool becomes the only child; closing
    /// it triggers OnChildRemoved, which refreshes the star bonus.
    /// </summary>
    private void GetBonusButtonClickedEventHandler(UIEventArgs args)
    {
        RemoveChildTool(false);
        StarBonusRewardTool starBonusRewardTool = new StarBonusRewardTool(View);
        starBonusRewardTool.SetupTool();
        AddChildTool(starBonusRewardTool);
    }

    private void AllStarsAnimationsCompletedHandler(UIEventArgs args)
    {
        UpdateStarBonus();    
    }
}
