/// <summary>
/// Gives the aurora building its level-dependent sizes and offsets, and decides which data drives
/// it while it is being upgraded. GetZOffset feeds both the upgrade bubble position and the rally
/// point. GetBSLocalScaleStatic is also called by other map objects. CanBeUpgraded keeps a cached
/// answer until ResetCanBeUpgraded clears it.
/// </summary>
public class AuroraBuilderMapObject : BuilderMapObject
{

    public static readonly UnityEngine.Vector3 AURORA_BS_LOCAL_SCALE_LVL_0_1 = new UnityEngine.Vector3(1.5f, 2, 1.5f);
    public static readonly UnityEngine.Vector3 AURORA_BS_LOCAL_SCALE_LVL_2 = new UnityEngine.Vector3(1.8f, 2, 2.5f);
    public static readonly UnityEngine.Vector3 AURORA_LAB_BS_LOCAL_SCALE_LVL_3 = new UnityEngine.Vector3(1.8f, 2, 3.3f);

    protected override UnityEngine.Vector3 GetBSLocalScale()
    {
        return GetBSLocalScaleStatic(this);
    }

    /// <summary>
    /// Levels 0 and 1 (and any lower value) share the smallest scale, level 2 has its own, and
    /// every level above 2 uses the level-3 scale.
    /// </summary>
    public static UnityEngine.Vector3 GetBSLocalScaleStatic(MapObject obj)
    {
        int lvl = obj.GetLevel();
        if (lvl <= 1)
        {
            return AURORA_BS_LOCAL_SCALE_LVL_0_1;
        }
        else if (lvl == 2)
        {
            return AURORA_BS_LOCAL_SCALE_LVL_2;
        }
        else
        {
            return AURORA_LAB_BS_LOCAL_SCALE_LVL_3;
        }
    }

    /// <summary>
    /// While a BuildingProcessState is active, the list comes from the config item named by
    /// UpgradeFrom (defaulting to this object's own code), so the building offers what it offered
    /// before the upgrade started. If that item is not found, or outside that state, the object's
    /// own CanBuildClasses is returned, which may be null.
    /// </summary>
    public string[] GetAvailableUnits()
    {
        if (GetObjStateBasedOnState(true) is BuildingProcessState)
        {
            int prevCode = (int)DictionaryUtils.GetValueOrDefault(this.Properties, "UpgradeFrom", this.Code);
            System.Collections.Generic.Dictionary<string, object> prevProps = LibProcessor.GetConfigItemByCode(prevCode);
            if (prevProps != null)
            {
                return DictionaryUtils.GetValueOrDefault(prevProps, "CanBuildClasses", null) as string[];
            }
        }

        return DictionaryUtils.GetValueOrDefault(this.Properties, "CanBuildClasses", null) as string[];
    }

    /// <summary>
    /// Example: at level 2 the base position moves 1 along x and 2.5 along z.
    /// </summary>
    protected override UnityEngine.Vector3 GetUpgradeBubblePosition()
    {
        int zOffset = GetZOffset();

        UnityEngine.Vector3 position = base.GetUpgradeBubblePosition();
        position.x += 1;
        position.z += (zOffset + 0.5f);

        return position;
    }

    /// <summary>
    /// Level 1 or below gives 1, level 2 gives 2, and higher levels give 3.
    /// </summary>
    private int GetZOffset()
    {
        int level = GetLevel();
        int zOffset = 1;
        if (level == 2)
        {
            zOffset = 2;
        }
        else if (level > 2)
        {
            zOffset = 3;
        }
        return zOffset;
    }

    /// <summary>
    /// Height / 2 + Height % 2 rounds half the height up. For Height 3 at level 2 the point moves 1
    /// + 1 + 2 = 4 cells along y, and is then optionally pulled back inside the walkable borders.
    /// </summary>
    public override Int2 UpdateRallyPosition(Int2 rallyPosition, bool setWithinWalkableBorders)
    {
        int zOffset = GetZOffset();
        rallyPosition.y += (Height / 2 + Height % 2 + zOffset);

        if (setWithinWalkableBorders)
        {
            MapView.SetPositionWithinWalkableBorders(ref rallyPosition);
        }

        return rallyPosition;
    }

    private bool? _canBeUpgraded = null;

    /// <summary>
    /// Runs an UpgradeAction once and caches the outcome. Only the command-center level mismatch
    /// error makes the answer false; any other error still counts as upgradable. Call
    /// ResetCanBeUpgraded when conditions change to force a new check.
    /// </summary>
    public bool CanBeUpgraded()
    {
        if (_canBeUpgraded != null)
        {
            return (bool)_canBeUpgraded;
        }

        UpgradeAction upg = new UpgradeAction(Code, State, ObjectId);
        upg.Execute(true, true, true, true);
        _canBeUpgraded = true;
        if (upg.ErrorCode(upg.GetFirstError()) == "command center upgrade level mismatch")
        {
            _canBeUpgraded = false;
        }

        return (bool)_canBeUpgraded;
    }

    public void ResetCanBeUpgraded()
    {
        _canBeUpgraded = null;
    }



    /// <summary>
    /// Reads this object's not_upgraded map entry inside ExecuteOnWorld. In visit mode it uses the
    /// visited world, otherwise the player's own world. A value of 0 means upgraded.
    /// </summary>
    public bool IsUpgraded()
    {

        System.Collections.Generic.Dictionary<string, object> world = ClassSingleton<LibModel>.get.our_world;
        if (MonoSingleton<App>.get.AppState == AppState.Visit)
        {
            world = ClassSingleton<LibModel>.get.visit_world;
        }

        bool isUpgraded = false;

        ClassSingleton<LibModel>.get.ExecuteOnWorld(world, () =>
        {
            isUpgraded = (int)ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "not_upgraded") == 0;
        });

        return isUpgraded;
    }


    /// <summary>
    /// A building that is not yet upgraded renders as its UpgradeTo code when one is set, otherwise
    /// as its own code.
    /// </summary>
    internal override string GetCodeForRendererInfo()
    {
        if (IsUpgraded())
        {
            return Code.ToString();
        }
        else
        {
            int upgradeTo = (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeTo", 0);
            if (upgradeTo == 0)
            {
                return Code.ToString();
            }
            else
            {
                return upgradeTo.ToString();
            }
        }

    }

    protected override void OnSelectedChanged()
    {
        if (Selected)
        {
            SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StartHiglightSelectForObject(GameObject);
        }
        else
        {
            SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StopHiglightSelectForObject(GameObject);
        }
    }

    /// <summary>
    /// Stops the selection highlight before the game object is released.
    /// </summary>
    public override void ReleaseGameObject(bool immediate = true)
    {
        SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StopHiglightSelectForObject(GameObject);
        base.ReleaseGameObject(immediate);
    }

    internal override bool CanHaveSelection()
    {
        return false;
    }
}
