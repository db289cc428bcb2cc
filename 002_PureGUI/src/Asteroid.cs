/*
 * Represents an asteroid on the map, read from its Properties dictionary, its State and server
 * time, and drives both a floating bubble UI and the view controller's building and drop-pod
 * animations. A state change refreshes the bubble, then the asteroid objects, then the selection.
 * SetupAsteroidBubble picks bubble parameters based on the matching spaceport and dry-runs the
 * on-click action, which can gray the button or switch to complete-campaign parameters. Bubble
 * button clicks are forwarded to the two public callbacks. InstantiateNewEventEffect and
 * SetPreviousEffect choose capture, drop-pod or battle animations; SetPreviousEffect records a
 * building code that GetCodeForEffect later prefers.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Asteroid : BuilderMapObject
{
    private const float MOVE_INTERVAL_BETWEEN_ASTEROIDS = 2.0f;
    public const int EMPTY_ASTEROID_STATE = 6;
    /// <summary>
    /// Compared with State in CampaignAsteroidAvailable; a regular campaign counts as open only in
    /// this state.
    /// </summary>
    public const int ACTIVE_CAMPAIGN_ASTEROID_STATE = 7;
    /// <summary>
    /// Compared with State in BossCampaignIsActive, while the other state checks in this class use
    /// AsteroidStatesEnum values.
    /// </summary>
    public const int ACTIVE_BOSS_CAMPAIGN_ASTEROID_STATE = 10;
    /// <summary>
    /// Keeps SubscribeToOnAsteroidBubbleClick from adding the handlers a second time; only
    /// UnsubscribeToOnAsteroidBubbleClick resets it.
    /// </summary>
    private bool _asteroidBubbleClickSubscribed = false;
    /// <summary>
    /// Last last_base_change timestamp that triggered a bubble refresh in OnSelectedChanged;
    /// because it starts at 0, the first nonzero timestamp already in the past causes a refresh.
    /// </summary>
    private int _lastBaseChangeCheck = 0;

    /// <summary>
    /// Called with this asteroid when the bubble's avatar button is clicked; it may be null, in
    /// which case the click is ignored.
    /// </summary>
    public CallbackMapObject OnAsteroidBubbleClickedCallback;
    /// <summary>
    /// Called with this asteroid when the bubble's second button is clicked; null means the click
    /// is ignored.
    /// </summary>
    public CallbackMapObject OnAsteroidButton2ClickedCallback;

    // We need a reference to this so we can clean it up OnDestroy.
    private SelectAsteroidHelper _selectAsteroid;

    // We hold on to the code and show the drop pod at the start of the battle.
    private string _previousBuildingCode = null;

    /// <summary>
    /// Builds a finish action stamped with the current server time and runs it only if a first
    /// Execute(true) pass returns an empty string; any non-empty return drops the action without
    /// running it.
    /// </summary>
    public override void ExecuteOnFinish(bool process = true)
    {
        OnFinishAction action = new OnFinishAction(Code, State, ObjectId, MonoSingleton<SyncQueue>.@get.serverTimeSec);

        ResourceType resource;
        // Resource goes through ToString and TryParse, so either an enum or a string value works;
        // a missing Resource falls back to ResourceType.none, which parses, so a spaceport id is
        // still looked up.
        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.@get.AppState == AppState.Builder && MonoSingleton<App>.@get.CityMapView != null && EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(Properties, "Resource", ResourceType.none).ToString(), out resource))
        {
            int spaceportId = MonoSingleton<App>.@get.CityMapView.GetSpaceportIdForResource(resource);
            action.AddParameter("spaceport_id", spaceportId);
        }

        string ret = action.Execute(true);
        if (String.IsNullOrEmpty(ret))
        {
            // The real run happens only after the check pass has succeeded.
            action.Execute(false);
            if (process)
            {
                // When process is false, no ProcessRequests call is made here.
                ClassSingleton<LibProcessor>.@get.ProcessRequests(false);
            }
        }
    }

    public override string FindPrefabCode(bool buildingProcessPrefab = false)
    {
        // A prefab_code property overrides the prefab; without one, the text of Code is used.
        return DictionaryUtils.GetValueOrDefault (Properties, "prefab_code", Code.ToString ()).ToString (); 
    }

    public override MapObjectType GetObjectType() { return MapObjectType.Asteroid; }

    public override ObjectPrefabType GetPrefabType() { return ObjectPrefabType.Asteroid;}

    public override void OnStateChanged()
    {
        // Order matters: bubble parameters are computed first, then the animation objects, then
        // the select effect and the bubble's Selected flag, and the inbox check comes last.
        base.OnStateChanged();

        // Things that need to be updated after we get the Asteroid Mission data.
        UpdateAsteroidBubble();
        UpdateAsteroidObjects();
        OnSelectedChanged();

        ClassSingleton<LibModel>.@get.CheckAsteroidCampaignInboxMessage(Code, ObjectId);
    }

    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();

        // See if this asteroid has a snow theme for the next mission, 
        // if so, apply the snow material to this asteroid
        int firstMission = (int)DictionaryUtils.GetValueOrDefault(Properties, "first_mission", 0);
        Dictionary<string, object> currentMission = LibProcessor.GetConfigCampaignMissionByCode(firstMission.ToString());
        if (currentMission != null)
        {
            string theme = DictionaryUtils.GetValueOrDefault(currentMission, "asteroid_theme", null) as string;
            if (!String.IsNullOrEmpty(theme) && theme == "snow")
            {
                SnowShaderSetter snowSetter = SubsystemMgrBase<SceneRenderMgr>.instance.GetSnowShaderSetter();
                if (snowSetter != null)
                {
                    snowSetter.SetHyperionAsteroidSnowMat(true);
                }
            }
        }
    }

    private void UpdateAsteroidObjects(bool forceDelete = false)
    {
        // When this returns true, the animation objects are left untouched.
        if (SetPreviousLockEffect())
            return;

        // This method handles the wrench/player building + drop pod/retrace animation and gui effect.
        AsteroidViewController currentController = EffectsController as AsteroidViewController;
        if (currentController != null)
        {
            // forceDelete is passed straight through; ReturnAsteroidBubbleToPool passes true.
            currentController.CheckBuildingItem(forceDelete, GetAsteroidDefaultAnimationState(), GetAsteroidBuildingCode());
        }
    }

    private AsteroidViewController.AsteroidObjectType_ENUM GetAsteroidDefaultAnimationState()
    {
        // Checked in priority order: player building first, then drop pod, else empty. For
        // example, a pirate-held asteroid that is not captured by the player gives DROP_POD.
        if (IsAsteroidCaptured() || IsPlayerAsteroid() || BossAsteroidIsCaptured(State))
            return AsteroidViewController.AsteroidObjectType_ENUM.PLAYER_BUILDING;
        else if (CampaignAsteroidAvailable() || CapturedByPirates())
            return AsteroidViewController.AsteroidObjectType_ENUM.DROP_POD;
        else
            return AsteroidViewController.AsteroidObjectType_ENUM.EMPTY;
    }

    private bool CampaignAsteroidAvailable()
    {
        int startAfterCampaign = (int)DictionaryUtils.GetValueOrDefault(Properties, "start_after_campaign", 0);
        // The campaign counts as done when start_after_campaign is 0 or the user's counter for
        // that campaign is above 0. For example, start_after_campaign 12 with counter 0 is not
        // done.
        bool campaignCompleted = startAfterCampaign == 0 || ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "campaign", startAfterCampaign.ToString()) > 0;

        bool bossCampaignActive = BossCampaignIsActive();

        // An active boss campaign makes the asteroid available whatever the regular-state,
        // campaign and level checks say.
        return bossCampaignActive || ((State == ACTIVE_CAMPAIGN_ASTEROID_STATE) && campaignCompleted && AvailableCCLevel());
    }

    public bool AvailableCCLevel()
    {
        // A missing CommandCenterLevel requires level 0.
        return ClassSingleton<LibProcessor>.@get.cc_level() >= (int)DictionaryUtils.GetValueOrDefault(Properties, "CommandCenterLevel", 0);
    }

    /// <summary>
    /// True when the asteroid needs exactly one command center level above the current one (current
    /// 3, required 4). Otherwise it is false when the prerequisite campaign is done. If not, it is
    /// true only if the asteroid that owns the prerequisite campaign has its own prerequisite done,
    /// meaning this asteroid is next in the chain.
    /// </summary>
    public bool IsLockedOrNext()
    {
        if (ClassSingleton<LibProcessor>.@get.cc_level() + 1 == (int)DictionaryUtils.GetValueOrDefault(Properties, "CommandCenterLevel", 0))
        {
            return true;
        }
        else
        {
            int startAfterCampaign = (int)DictionaryUtils.GetValueOrDefault(Properties, "start_after_campaign", 0);
            bool campaignCompleted = startAfterCampaign == 0 || ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "campaign", startAfterCampaign.ToString()) > 0;
            if (campaignCompleted)
            {
                return false;
            }

            // Needs App and CityMapView to exist. List.Find returns the first asteroid whose
            // campaign_id matches, or null.
            MapObject preAsteroid = MonoSingleton<App>.@get.CityMapView.Asteroids.Find(el =>
            {
                int campaign_id = (int)DictionaryUtils.GetValueOrDefault(el.Properties, "campaign_id", 0);
                return campaign_id == startAfterCampaign;
            });

            if (preAsteroid == null)
            {
                return false;
            }
            else
            {
                int startAfterCampaignAux = (int)DictionaryUtils.GetValueOrDefault(preAsteroid.Properties, "start_after_campaign", 0);
                return (startAfterCampaignAux == 0 || ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "campaign", startAfterCampaignAux.ToString()) > 0);
            }
        }
    }

    // This determines if an asteroid is a boss asteroid and it's state is captured by the player
    internal bool BossAsteroidIsCaptured(int state)
    {
        // Takes the state as a parameter so SetPreviousEffect can test a state that is not yet
        // applied. The window ends at the campaign_end property.
        return (state == (int)AsteroidStatesEnum.EMPTY_ASTEROID_STATE) && BossCampaignIsActiveNow() && AvailableCCLevel();
    }

    private bool BossCampaignIsActive()
    {
        // The window ends at the map entry's "at" value rather than campaign_end.
        return ((State == ACTIVE_BOSS_CAMPAIGN_ASTEROID_STATE) && BossCampaignIsActiveOnAsteroid() && AvailableCCLevel());
    }

    private bool BossCampaignIsActiveOnAsteroid()
    {
        return BossCampaignIsActiveInternal(ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("map", ObjectId.ToString(), "at"));
    }

    private bool BossCampaignIsActiveNow()
    {
        return BossCampaignIsActiveInternal((int)DictionaryUtils.GetValueOrDefault(Properties, "campaign_end", 0));
    }

    private bool BossCampaignIsActiveInternal(int at)
    {
        // A missing campaign_start is 0, so only the end bound matters then.
        int campaignStart = (int)DictionaryUtils.GetValueOrDefault(Properties, "campaign_start", 0);
        int campaignEnd = at;
        int now = MonoSingleton<SyncQueue>.@get.serverTimeSec;

        // Half-open window [start, end): with start 1000 and end 2000, now 1999 is active and now
        // 2000 is not. An end of 0 is never active.
        return (now >= campaignStart) && (now < campaignEnd);
    }

    private string GetAsteroidBuildingCode()
    {
        // For the player's own asteroid, the building shown is the user's current spaceport
        // upgrade value; a captured asteroid shows its extractor_code; any other asteroid shows
        // nothing.
        if (IsPlayerAsteroid())
        {
            return ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "upgrades", ((int)SpaceportEnum.UpgradeId).ToString()).ToString();
        }
        else if (IsAsteroidCaptured() || BossAsteroidIsCaptured(State))
        {
            return GetAsteroidExtractorCode();
        }
        else
        {
            return string.Empty;
        }
    }

    private string GetCodeForEffect()
    {
        // Set by SetPreviousEffect, for example to "gm_dropPod", and used by the pirate capture
        // animation as its starting building.
        if (!string.IsNullOrEmpty(_previousBuildingCode))
        {
            return _previousBuildingCode;
        }

        return GetAsteroidBuildingCode();
    }

    private string GetAsteroidExtractorCode()
    {
        return DictionaryUtils.GetValueOrDefault(Properties, "extractor_code", string.Empty).ToString();
    }

    public override Vector3 GetInstantiatePosition()
    {
        // Parsed from the coords string; this same position is also used for the select effect.
        string str_coords = DictionaryUtils.GetValueOrDefault(Properties, "coords", string.Empty).ToString();
        Vector3 coords = ConfigConstants.ConvertStringToVector(str_coords);
        return coords;
    }

    public void SwitchWireframeObject(bool in_active, Material in_material)
    {
        AsteroidViewController currentController = EffectsController as AsteroidViewController;
        if (currentController != null)
        {
            currentController.SwitchWireframeObject(in_active, in_material);
        }
    }

    public override void UpdateNameLevelBubble() { }

    public override void UpdateProgressBubble() { }

    public override void UpdateAsteroidBubble()
    {
        // The bubble is requested from the pool only once, at the GameObject's position. If the
        // pool returns nothing, setup is skipped until the next call.
        if (_asteroidBubble == null && GameObject != null)
        {
            Vector3 pos = GameObject.transform.position;
            _asteroidBubble = ObjectsPool.instance.request_obj_instance("800100", "1", pos, Quaternion.identity, ObjectPrefabType.Bubble);

            if (_asteroidBubble == null)
            {
                return;
            }

            UIFormManager.Instance.AttachBubble(_asteroidBubble, "AsteroidBubbles");
            SetBubbleRotationScript(_asteroidBubble, BubbleOffset, true, GameObject.transform);
        }

        // Runs on every call, so an existing bubble gets its parameters reapplied.
        SetupAsteroidBubble();
    }

    protected override void ReturnAsteroidBubbleToPool()
    {
        // The objects are reset with forceDelete and the handlers removed before the base call
        // returns the bubble.
        UpdateAsteroidObjects(true);
        UnsubscribeToOnAsteroidBubbleClick();
        base.ReturnAsteroidBubbleToPool();
    }

    private void UnsubscribeToOnAsteroidBubbleClick()
    {
        if(_asteroidBubble == null)
        {
            return;
        }

        AsteroidBubble bubble = _asteroidBubble.GetComponent<AsteroidBubble>();
        if (bubble == null)
        {
            return;
        }

        // Removal works with new delegate instances because delegates that point to the same
        // method on the same target are equal.
        bubble.AvatarButtonClicked -= new System.Action(OnAsteroidBubbleClicked);
        bubble.Button2Clicked -= new System.Action(OnAsteroidButton2Clicked);
        _asteroidBubbleClickSubscribed = false;
    }

    private void SubscribeToOnAsteroidBubbleClick()
    {
        // The flag prevents double subscription; repeated SetupAsteroidBubble calls would
        // otherwise make each click fire the callback several times.
        if (_asteroidBubble == null || _asteroidBubbleClickSubscribed)
        {
            return;
        }

        AsteroidBubble bubble = _asteroidBubble.GetComponent<AsteroidBubble>();
        if (bubble == null)
        {
            return;
        }

        bubble.AvatarButtonClicked += new System.Action(OnAsteroidBubbleClicked);
        bubble.Button2Clicked += new System.Action(OnAsteroidButton2Clicked);
        _asteroidBubbleClickSubscribed = true;
    }

    private void SetupAsteroidBubble()
    {
        if (_asteroidBubble == null)
        {
            return;
        }

        AsteroidBubble bubble = _asteroidBubble.GetComponent<AsteroidBubble>();
        if (bubble == null)
        {
            return;
        }

        // GetAsteroidOnClickAction computes the GUI parameters again on its own, so the parameters
        // are built twice per setup.
        GetAsteroidGUIParamsAction action = GetGuiParamsAction();

        ActionBase onClickAction = GetAsteroidOnClickAction();
        if (onClickAction != null)
        {
            // A dry run of the on-click action; its first error code selects a grayed button or
            // the complete-campaign parameters.
            string result = onClickAction.Execute(true);
            if (!string.IsNullOrEmpty(result))
            {
                if (onClickAction.ErrorCode(onClickAction.GetFirstError()) == "command center upgrade level mismatch")
                {
                    action.AddParameter("button.grayscale", true);
                }
                else if(onClickAction.ErrorCode(onClickAction.GetFirstError()) == "complete previous campaign")
                {
                    GetCompleteCampaignGUIParamsAction previousCampaignAction = new GetCompleteCampaignGUIParamsAction(Code, State, ObjectId);
                    result = previousCampaignAction.Execute(true);
                    // The swap happens only if the complete-campaign parameters were produced
                    // without error; otherwise the default parameters stay.
                    if(String.IsNullOrEmpty(result))
                    {
                        action = previousCampaignAction;
                    }
                }
            }
        }


        if (action != null)
        {
            bubble.ApplyParams(action.Parameters);
        }
        // Subscribed after the parameters are applied; it does nothing if already subscribed.
        SubscribeToOnAsteroidBubbleClick();
    }

    private GetAsteroidGUIParamsAction GetGuiParamsAction()
    {
        // Only a captured resource asteroid with a live city map gets spaceport-dependent
        // parameters; everything else falls through to the default parameters.
        if (IsResourceAsteroid() && IsAsteroidCaptured() && MonoSingleton<App>.isInstantinated && MonoSingleton<App>.@get.CityMapView != null)
        {
            // Make sure we have a spaceport for this asteroid resource.
            int spaceportClass = (int)DictionaryUtils.GetValueOrDefault(Properties, "SpaceportClass", 0);
            SpaceportStorageBuilderMapObject spaceport = null;
            // Takes the first storage whose class matches SpaceportClass and whose Resource text
            // matches this asteroid's.
            for (int i = 0; i < MonoSingleton<App>.@get.CityMapView.SpaceportStorages.Count; i++)
            {
                MapObject obj = MonoSingleton<App>.@get.CityMapView.SpaceportStorages[i];
                if (spaceportClass != obj.ClassId)
                {
                    continue;
                }

                if (DictionaryUtils.GetValueOrDefault(obj.Properties, "Resource", string.Empty).ToString() != DictionaryUtils.GetValueOrDefault(Properties, "Resource", string.Empty).ToString())
                {
                    continue;
                }
                spaceport = obj as SpaceportStorageBuilderMapObject;
                break;
            }

            if (spaceport == null)
            {
                GetAsteroidNoSpaceportGUIParamsAction action = new GetAsteroidNoSpaceportGUIParamsAction(Code, State, ObjectId);
                action.Execute(true);
                return action;
            }

            if (!spaceport.CanHarvest())
            {
                // A missing level reads as 0, which counts as level 1 or below.
                if (!spaceport.RealStateIsNormal() && (int)DictionaryUtils.GetValueOrDefault(spaceport.Properties, "level", 0) <= 1)
                {
                    GetAsteroidGUIParamsAction action = new GetAsteroidGUIParamsAction(Code, State, ObjectId);
                    int gridId = spaceport.ClassId;
                    string buildingName = L10N.GetLocalizedL10NInfoClassIdOrCode(gridId.ToString(), spaceport.Code.ToString(), "shop_item_");
                    action.Execute(true);
                    action.AddParameter("hint", string.Format(GlobalConstants.DialogStrings.PleaseWaitForHarvesterToBuild, buildingName));
                    return action; // disable on click.
                }
                else if (spaceport.HarvesterIsFull())
                {
                    GetFullHarvesterGUIParamsAction action = new GetFullHarvesterGUIParamsAction(Code, State, ObjectId);
                    action.Execute(true);
                    return action;
                }
            }
        }

        // Also reached when the spaceport can harvest, or when it cannot harvest but is neither
        // still building at level 1 or below nor full.
        GetAsteroidGUIParamsAction onClickAction = new GetAsteroidGUIParamsAction(Code, State, ObjectId);
        onClickAction.Execute(true);
        return onClickAction;
    }

    public bool IsAsteroidCaptured()
    {
        // Captured status comes from the type of state object, not from comparing State numbers.
        return GetObjStateBasedOnState() is CapturedResourceAsteroidState;
    }
    
    internal bool CapturedByPirates()
    {
        return GetObjStateBasedOnState() is PiratesAsteroidState;
    }

    public bool IsResourceAsteroid()
    {
        // Looks for the exact tag in the Classes array.
        return Array.IndexOf(Classes, "res_asteroid") != -1;
    }

    private bool IsPlayerAsteroid()
    {
        return Array.IndexOf(Classes, "player_asteroid") != -1;
    }

    private bool IsEnemyAsteroid()
    {
        // The enemy flag only marks the select effect.
        return !IsAsteroidCaptured() && IsResourceAsteroid();
    }

    #region Select/deselect

    protected override void OnSelectedChanged()
    {
        // The large select effect is used only for the map's own asteroid.
        if (Selected)
        {
            bool isBigAsteroid = false;
            Asteroid ourAsteroid = MonoSingleton<App>.@get.CityMapView.OurAsteroid;
            if (ourAsteroid == this)
            {
                isBigAsteroid = true;
            }

            TurnOnSelectEffect(isBigAsteroid, IsEnemyAsteroid() || BossCampaignIsActive());
        }
        else
        {
            TurnOffSelectEffect();
        }

        // Account for the fact that client and server can be out of sync.
        if (ClassSingleton<LibModel>.isInstantinated && MonoSingleton<SyncQueue>.isInstantinated)
        {
            int lastBaseChange = ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("map", ObjectId.ToString(), "last_base_change");
            if (lastBaseChange != _lastBaseChangeCheck && lastBaseChange < MonoSingleton<SyncQueue>.@get.serverTimeSec)
            {
                _lastBaseChangeCheck = lastBaseChange;
                UpdateAsteroidBubble();
            }
        }

        if (_asteroidBubble == null)
        {
            return;
        }

        AsteroidBubble asteroidBubble = _asteroidBubble.GetComponent<AsteroidBubble>();
        if (asteroidBubble == null)
        {
            return;
        }

        // Reaching this line needs a bubble with an AsteroidBubble component.
        asteroidBubble.Selected = Selected;
    }

    /// <summary>
    /// Returns the mission code of this asteroid, or -1 if there is none.
    /// </summary>
    public int GetMissionCode()
    {
        // Dry-run only; any error gives -1, and so does a missing mission_code.
        GetAsteroidMissionAction action = new GetAsteroidMissionAction(Code, State, ObjectId);
        string result = action.Execute(true);
        if (String.IsNullOrEmpty(result))
        {
            return (int)DictionaryUtils.GetValueOrDefault(action.Parameters, "mission_code", -1);
        }

        return -1;
    }

    private void OnAsteroidBubbleClicked()
    {
        if (OnAsteroidBubbleClickedCallback != null)
        {
            OnAsteroidBubbleClickedCallback(this);
        }
    }

    private void OnAsteroidButton2Clicked()
    {
        if (OnAsteroidButton2ClickedCallback != null)
        {
            OnAsteroidButton2ClickedCallback(this);
        }
    }

    public ActionBase GetAsteroidOnClickAction()
    {
        // A fresh parameter set is built on each call. An empty or missing on_click gives null, so
        // SetupAsteroidBubble skips the dry run.
        GetAsteroidGUIParamsAction guiAction = GetGuiParamsAction();
        string onClick = DictionaryUtils.GetValueOrDefault(guiAction.Parameters, "on_click", string.Empty).ToString();
        if(string.IsNullOrEmpty(onClick))
        {
            return null;
        }
        return new BasicAction(Code, ObjectId, State, guiAction.Parameters, onClick);
    }

    public override void Clear()
    {
        // The helper reference is dropped before the base clear; the helper is created again on
        // the next select or deselect.
        _selectAsteroid = null;

        base.Clear();
    }

    #endregion // Select/deselect

    #region Map Effects
    private void TurnOnSelectEffect(bool isBigAsteroid, bool isEnemy)
    {
        if (_selectAsteroid == null)
        {
            // Created on first use, by TurnOffSelectEffect too.
            _selectAsteroid = new SelectAsteroidHelper();
        }
        // The effect is placed at the coords position on the AsteroidsMap layer.
        _selectAsteroid.TurnOnSelectEffect(isBigAsteroid, isEnemy, GetInstantiatePosition(), "AsteroidsMap");
    }

    private void TurnOffSelectEffect()
    {
        if (_selectAsteroid == null)
        {
            _selectAsteroid = new SelectAsteroidHelper();
        }

        _selectAsteroid.TurnOffSelectEffect();
    }
    #endregion //Map Effects

    #region public methods

    public bool AsteroidAnimationIsPlaying()
    {
        // Without an asteroid view controller, this reports that no animation is playing.
        AsteroidViewController currentController = EffectsController as AsteroidViewController;
        if (currentController == null)
            return false;
        return currentController.AnimationIsPlaying;
    }
    #endregion

    public bool WonMissionOnThisAsteroid()
    {
        // True only for the asteroid of the last battle, and only if that battle was won.
        return (ObjectId == ClassSingleton<LibModel>.@get.LastAsteroidId && ClassSingleton<LibModel>.@get.LastBattleWon);
    }

    internal void InstantiateNewEventEffect()
    {
        // Checks locked
        if (InstantiateNewLockEffect())
            return;

        AsteroidViewController currentController = EffectsController as AsteroidViewController;
        if (currentController == null)
            return;

        // We don't need to do anything for the center asteroid
        if (IsPlayerAsteroid())
            return;

        // Checked in order: captured, pirates, won battle, open campaign, else retrace; the first
        // match wins. A capture animates from the drop pod to the player building, and a pirate
        // capture the other way, starting from GetCodeForEffect.
        if (IsAsteroidCaptured() || BossAsteroidIsCaptured(State))
        {
            currentController.SetAnimationState(2.0f, AsteroidViewController.AsteroidAnimationState_ENUM.CAPTURE, AsteroidViewController.AsteroidObjectType_ENUM.DROP_POD, AsteroidViewController.AsteroidObjectType_ENUM.PLAYER_BUILDING, string.Empty, GetAsteroidBuildingCode());
        }
        else if (CapturedByPirates())
        {
            currentController.SetAnimationState(2.0f, AsteroidViewController.AsteroidAnimationState_ENUM.CAPTURE, AsteroidViewController.AsteroidObjectType_ENUM.PLAYER_BUILDING, AsteroidViewController.AsteroidObjectType_ENUM.DROP_POD, GetCodeForEffect(), string.Empty);
        }
        else if (WonMissionOnThisAsteroid())
        {
            currentController.PlayBattleEffect(2.0f);
        }
        else if (CampaignAsteroidAvailable())
        {
            currentController.SetAnimationState(2.0f, AsteroidViewController.AsteroidAnimationState_ENUM.CAPTURE, AsteroidViewController.AsteroidObjectType_ENUM.EMPTY, AsteroidViewController.AsteroidObjectType_ENUM.DROP_POD, string.Empty, string.Empty);
        }
        else
        {
            //If we got here and we don't have any effects show the retrace
            currentController.CheckBuildingItem(true, AsteroidViewController.AsteroidObjectType_ENUM.EMPTY, null);
        }
    }

    internal void RestartCapsuleLanding()
    {
        AsteroidViewController currentController = EffectsController as AsteroidViewController;

        if (currentController == null)
            return;

        // Replays the capture with a first argument of 0, and with the drop pod as both the
        // starting and ending object.
        currentController.SetAnimationState(
            0f,
            AsteroidViewController.AsteroidAnimationState_ENUM.CAPTURE,
            AsteroidViewController.AsteroidObjectType_ENUM.DROP_POD,
            AsteroidViewController.AsteroidObjectType_ENUM.DROP_POD,
            string.Empty,
            string.Empty);
    }

    /// <summary>
    /// Restores the last shown effect from saved data: data[1] is a state number and data[2] a
    /// launched flag. data[0] is not read. Null or fewer than three items clears to empty, and
    /// unparsable values fall back to 0 and false; for example "abc" gives state 0.
    /// </summary>
    internal void SetPreviousEffect(string[] data)
    {
        if (SetPreviousLockEffect())
            return;

        AsteroidViewController currentController = EffectsController as AsteroidViewController;
        if (currentController != null)
        {
            if (data == null || data.Length < 3)
            {
                currentController.CheckBuildingItem(true, AsteroidViewController.AsteroidObjectType_ENUM.EMPTY, null);
                return;
            }

            int newState = 0;
            if (string.IsNullOrEmpty(data[1]) || !int.TryParse(data[1], out newState))
            {
                newState = 0;
            }
            bool launched = false;
            if (string.IsNullOrEmpty(data[2]) || !bool.TryParse(data[2], out launched))
            {
                launched = false;
            }

            // If it is showing improvements and is not in the "launched" state we show the new building.
            bool isCaptured = newState == (int)AsteroidStatesEnum.CAPTURED_RESOURCE_ASTEROID_STATE
				|| BossAsteroidIsCaptured(newState);
            if (isCaptured)
            {
                _previousBuildingCode = GetAsteroidExtractorCode();
                currentController.CheckBuildingItem(false, AsteroidViewController.AsteroidObjectType_ENUM.PLAYER_BUILDING, _previousBuildingCode);
                return;
            }

            if (!launched)
            {
                // Drop pod landed, ignore it.
                currentController.CheckBuildingItem(true, AsteroidViewController.AsteroidObjectType_ENUM.EMPTY, null);
                return;
            }

            // A launched asteroid in any other state keeps its current building, and the stored
            // code does not change.
            if (newState ==(int)AsteroidStatesEnum.CAPTURED_PIRATES_ASTEROID_STATE
				|| newState ==(int)AsteroidStatesEnum.ACTIVE_QUEST_ASTEROID_STATE
				|| newState ==(int)AsteroidStatesEnum.ACTIVE_BOSS_CAMPAIGN_ASTEROID_STATE)
            {
                _previousBuildingCode = "gm_dropPod";
                currentController.CheckBuildingItem(false, AsteroidViewController.AsteroidObjectType_ENUM.DROP_POD, null);
            }
        }
    }

    private bool InstantiateNewLockEffect()
    {
        return false;
    }

    private bool SetPreviousLockEffect()
    {
        return false;
    }
}
