/*
 * Drives the builder ship on the base map: its hint bubble, energy recharge figures, activation
 * check, progress bubble and a pooled screen effect. Class 90200 shows an activation hint from
 * CanBeActivated, which caches the result of a RepairAction run until ResetCanBeActivated clears
 * it. Class 90100 shows Ready or Recover, based on the energy figures. The energy limit comes from
 * the config item of the user's upgrade stored under 90100, and EnergyToLimit subtracts energy
 * plus queued recharges from that limit. InstantiateMapObject takes the effect from a pool, and
 * Clear returns it.
 */
using System.Collections.Generic;
using System;

public class ShipBuilderMapObject : BuilderMapObject
{
    public static Int2 BuilderPosition = new Int2(-33, -38, true);
    bool? _canBeActivated = null;
    BlurScreenHyperionEnv m_blurScreenEnv;

    internal override bool CanHaveSelection()
    {
        return false;
    }
    
    public override void UpdateHintBubble()
    {
        if (LibModel.get.TutorialCompleted() && (ClassId == 90100 || ClassId == 90200) &&
            !Selected && !(ObjState is BuildingProcessState) && !(ObjState is WorkingProcessState) && 
            App.get.AppState == AppState.Builder && ObjectTransform != null)
        {
            // Nothing is shown when RequestAndSetupHintBubble reports failure.
            if (!RequestAndSetupHintBubble())
                return;
            HintBubble hintBubble = _hintBubble.GetComponent<HintBubble>();
            if(ClassId == 90200)
            {
                if (CanBeActivated())
                    hintBubble.UpdateHint(GlobalConstants.BubblesStrings.Activate);
                else
                    hintBubble.UpdateHint(GlobalConstants.BubblesStrings.NotActivated);
            }
            else
            {
                if (FullOrFullRechargeInProgress())
                    hintBubble.UpdateHint(GlobalConstants.BubblesStrings.Ready);
                else
                    hintBubble.UpdateHint(GlobalConstants.BubblesStrings.Recover, "recharge_all");
            }
        }
        else
            if (_hintBubble != null)
                ReturnHintBubbleToPool();
    }

    public bool CanBeActivated()
    {
        if (_canBeActivated.HasValue)
            return _canBeActivated.Value;
        // The action is built only when nothing is cached; a null or empty result from Execute
        // counts as activatable.
        RepairAction ra = new RepairAction(Code, State, ObjectId, (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeTo", 0));
        string result = ra.Execute();
        _canBeActivated = string.IsNullOrEmpty(result);
        return _canBeActivated.Value;
    }

    public void ResetCanBeActivated()
    {
        _canBeActivated = null;
    }

    public int Recharges()
    {
        return LibModel.get.Get("map", ObjectId.ToString(), "recharges");
    }

    public bool FullOrFullRechargeInProgress()
    {
        // With limit 10, energy 7 and 3 recharges queued, the gap is 0, so this is true even
        // before the recharges finish.
        return EnergyToLimit() <= 0;
    }

    public bool Full()
    {
        return UserInfo.get.energy >= GetLimit();
    }

    public static int GetLimit()
    {
        int upgrade_id = LibModel.get.Get("user", "upgrades", 90100.ToString());
        Dictionary<string, object> prop = LibProcessor.GetConfigItemByCode(upgrade_id);
        // A missing config item gives a limit of 0, which makes FullOrFullRechargeInProgress true
        // unless energy plus recharges is negative.
        if (prop == null)
            return 0;
        return (int)DictionaryUtils.GetValueOrDefault(prop, "energy_limit", 0);
    }

    public int EnergyAndRecharges()
    {
        return UserInfo.get.energy + Recharges();
    }

    public int EnergyToLimit()
    {
        return GetLimit() - EnergyAndRecharges();
    }

    public string[] GetAvailablePerks()
    {
        if (ObjState is BuildingProcessState)
        {
            // While under construction, the perks come from the config item named by UpgradeFrom,
            // which defaults to this object's own Code. If that item is missing, the object's own
            // Properties are used.
            int index = (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeFrom", Code);
            Dictionary<string, object> prop = LibProcessor.GetConfigItemByCode(index);
            if (prop != null)
                return DictionaryUtils.GetValueOrDefault(prop, "CanBuildClasses", null) as string[];
        }
        return DictionaryUtils.GetValueOrDefault(Properties, "CanBuildClasses", null) as string[]; 
    }

    protected override void SetupIconForProgress()
    {
        ProgressBubble bubble = _progressBubble.GetComponent<ProgressBubble>();
        if (bubble == null)
            return;
        if (ObjState is WorkingProcessState)
        {
            // The icon is set only when the class differs from the last one shown; the timer is
            // refreshed on every call.
            if (_lastIconClassForProgress != ClassId)
                bubble.SetupIcon(GlobalConstants.LineScaleWidgetConstants.IconsMapping[LineScaleInfoData.IconType.Energy]);
            _lastIconClassForProgress = ClassId;
            bubble.UpdateTimer(GetTotalRechargeTime());
        }
        else
        {
            // -1 forces the icon to be set again the next time the working state is shown.
            _lastIconClassForProgress = -1;
            bubble.SwitchOffIcon();
        }       
    }

    protected override string GetProgressText()
    {
        if (ObjState is BuildingProcessState)
            return base.GetProgressText();
        return string.Format(GlobalConstants.BubblesStrings.BubbleEnergyProgress, UserInfo.get.energy, EnergyAndRecharges());
    }

    int GetTotalRechargeTime()
    {
        if (!(ObjState is WorkingProcessState))
            return 0;
        int res = Recharges();
        int secondsToComplete = At - SyncQueue.get.serverTimeSec;
        if (secondsToComplete <= 0)
            return 0;
        // The recharge in progress is already covered by secondsToComplete, so only the remaining
        // queued recharges use recharge_time.
        res -= 1;
        int recharge_per_object_sec = (int)DictionaryUtils.GetValueOrDefault(Properties, "recharge_time", 0);
        int total = res * recharge_per_object_sec;
        // Boost divides only the queued time; a boost_amp of 0 leaves that time unchanged.
        if (BoostTill > 0)
        {
            int boost = (int)DictionaryUtils.GetValueOrDefault(Properties, "boost_amp", 1);
            if (boost != 0)
                total = total / boost;
        }
        // Example: 3 recharges, 20 seconds left and recharge_time 60 give 2 * 60 = 120. A
        // boost_amp of 2 halves that to 60, for a total of 80 seconds.
        return total + secondsToComplete;
    }

    public override void InstantiateMapObject(bool buildingProcessPrefab = false, bool preview = false)
    {
        // preview is always passed to the base as false, whatever the caller gave.
        base.InstantiateMapObject(buildingProcessPrefab, false);
        SetHyperionWaitingState();

        if (GameObject != null)
        {
            HyperionAnimationController horizontalSwingController = GameObject.GetComponent<HyperionAnimationController>();
            // Level becomes a zero-based index clamped at 0, so level 1 or a missing level gives
            // 0, and level 3 gives 2.
            int hyperionLevel = Math.Max((int)DictionaryUtils.GetValueOrDefault(Properties, "level", 1) - 1, 0);
            int layerId = UnityEngine.LayerMask.NameToLayer("Default");
            UnityEngine.Transform parentTransform = MonoSingleton<GameCamera>.get.viewControl.mainCamera.transform;
            m_blurScreenEnv = BlurScreenHyperionEnv.GetFromPoolAndSetupEngineEffect(parentTransform, layerId, horizontalSwingController.GetRootAnimationTransform(),
                new BlurScreenHyperionEnv.PartsDesc(hyperionLevel, false, false, false, false, true, true, false));
            if (m_blurScreenEnv != null)
            {
                m_blurScreenEnv.gameObject.SetActive(true);
            }
        }
    }

    public void SetHyperionWaitingState()
    {
        if (GameObject != null)
        {
            HyperionAnimationController c = GameObject.GetComponent<HyperionAnimationController>();
            if (c == null)
                return;
            c.SetHyperionToWaitState();
        }
    }

    protected override void OnSelectedChanged()
    {
        if (Selected)
            SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StartHiglightSelectForObject(GameObject);
        else
            SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StopHiglightSelectForObject(GameObject);
    }

    public override void ReleaseGameObject(bool immediate = true)
    {
        // Stops highlighting before the base release, while GameObject still refers to the
        // instance.
        SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StopHiglightSelectForObject(GameObject);
        base.ReleaseGameObject(immediate);
    }

    public override bool IgnoreHighlight()
    {
        return true;
    }

    public override void Clear()
    {
        if (m_blurScreenEnv != null)
        {
            // Returning the effect and nulling the field keeps a second Clear from returning it
            // twice.
            m_blurScreenEnv.ReturnToPool();
            m_blurScreenEnv = null;
        }
        base.Clear();
    }

    public override UnityEngine.Vector3 GetInstantiatePosition()
    {
        // An existing instance keeps its current position; otherwise the configured start
        // coordinate is parsed.
        if (GameObject != null)
            return GameObject.transform.position;
        return ConfigConstants.ConvertStringToVector(ConfigConstants.builder_ship_start_coord);
    }

    public string GetRechargeHint()
    {
        return GlobalConstants.BubblesStrings.Recharge;
    }
}
