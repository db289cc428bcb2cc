/*
 * A bomb building that stays hidden during battle, strikes one target or a splash area, and
 * removes itself after its allowed number of attacks. Attack raises AttacksCounter and logs the
 * attack. It then either fills the splash cells and calls DealSplashDamage, or calls DealDamage on
 * the single Target. Both paths run CheckAttackSelfDestruction when they deal damage, and it
 * switches to SelfDestroyState once the counter reaches AttacksBeforeDie. Properties supply the
 * target cap, the ignored classes and a housing-space damage budget. A broken bomb loads a
 * separate prefab and, in builder mode, shows a rearm hint.
 */
#define PRINT_CLASS_NAMES
using UnityEngine;
using System.Collections.Generic;
using static AI;

public class BombBattleMapObject : AttackerBattleMapObject
{
    #region Data

    /// <summary>
    /// Appended to the class id in FindPrefabCode, giving "&lt;ClassId&gt;.broken" for a broken
    /// bomb's prefab.
    /// </summary>
    private const string BROKEN_SUFFIX = "broken";
    #endregion

    public override MapObjectType GetObjectType()
    {
        return MapObjectType.Bomb;
    }

    protected override void DefaultSelectedSound()
    {
        if (Selected)
        {
            MapObjPlay3DSound("buildings", "tap_mine");
        }
    }

    /// <summary>
    /// int.MinValue marks "not yet read". The first access caches the max_targets property, where 0
    /// means no cap.
    /// </summary>
    private int _maxTargets = int.MinValue;

    public int MaxTargets
    {
        get
        {
            if (_maxTargets != int.MinValue)
            {
                return _maxTargets;
            }
            _maxTargets = (int)Properties.GetValueOrDefault("max_targets", 0);
            return _maxTargets;
        }
    }

    /// <summary>
    /// Null when the property is missing or is not a string array, and then no class is ignored.
    /// </summary>
    public string[] IgnoreClasses
    {
        get { return Properties.GetValueOrDefault("ignore_classes", null) as string[]; }
    }

    public string[] TriggerIgnoreClasses
    {
        get { return Properties.GetValueOrDefault("trigger_ignore", null) as string[]; }
    }

    /// <summary>
    /// Counts targets across every splash pass of this bomb, and nothing in this class resets it,
    /// so MaxTargets limits the bomb's whole life.
    /// </summary>
    private int _totalTargets = 0;

    public override void Attack(long time)
    {
        DelayAttackBegin();
        // Raised before any damage so the self-destruction check in this same call sees it. With
        // AttacksBeforeDie 1, the counter goes 0 to 1 and the first attack destroys the bomb.
        AttacksCounter++;

        var favouriteTarget = GetFavouriteTarget();

        // With no bullets, and when the effect was not already shown on entering the attack, the
        // damage effect is shown here.
        if (NumberOfBullets == 0 && !DamageEffectOnEnterAttack)
        {
            this.InstantiateDamageEffectAnyway();
        }

        if (SplashRadius > 0)
        {
            BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.A, -1);
            // Recentres the splash on the target's cell. Without SplashCoordToTarget the splash
            // coordinate already set is used.
            if (SplashCoordToTarget && Target != null)
            {
                SetNewSplashCoord(Target.Position);
            }
            FillSplashCoords(ConfigConstants.bombs_damage_reduction_coeff);
            this.ClearSplashData();

            FillTargetsForBuildingsSplash();

            DealSplashDamage(time, favouriteTarget);

            CheckAttackSelfDestruction(time);
        }
        else
        {
            BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.A, Target != null ? (Target as Unit).UnitIndex : -1);
            DealDamage(time, favouriteTarget);            
        }
    }

    /// <summary>
    /// Compares squared distances. With _squareRadius 9, an offset of (2,2) gives 8 and is reached,
    /// while (3,1) gives 10 and is not. A null radius never excludes a cell.
    /// </summary>
    protected override bool CheckIfSplashDoesntReachCoord(int x, int y)
    {
        return _squareRadius != null && (int)_squareRadius < x * x + y * y;
    }

    public override void UpdateHintBubble()
    {
        // Shows the rearm hint only for an unselected, broken bomb in builder mode that has a
        // transform. In every other case a held bubble goes back to the pool.
        if (!Selected)
            if (ObjState is BrokenState 
            && MonoSingleton<App>.Instance.AppState == AppState.Builder
            && ObjectTransform != null)
            {
                // If no bubble can be obtained, it returns without touching any pooled bubble.
                if (!RequestAndSetupHintBubble())
                {
                    return;
                }
                var hint = _hintBubble.GetComponent<HintBubble>();
                hint.UpdateHint(GlobalConstants.BubblesStrings.Rearm, "rearm");
                return;
            }

        if (_hintBubble != null)
        {
            ReturnHintBubbleToPool();
        }
    }

    protected override void CheckAttackSelfDestruction(long time)
    {
        // A limit of zero or less never self-destructs. Otherwise the bubble is released, the bomb
        // is marked destroyed, logged, switched to SelfDestroyState and OnDestroyed runs.
        if (AttacksBeforeDie > 0 && AttacksCounter >= AttacksBeforeDie)
        {
            ReturnBubbleToPool();
            IsDestroyed = true;
            BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.De);
            SetState(new SelfDestroyState(this), false);
            OnDestroyed(time);
        }
    }

    protected override void DealDamage(long time, MapObjectType favouriteTarget)
    {
        if (Target == null)
        {
            zalleZo.Warn(this, "WARN: Trying to deal damage without having a target");
            return;
        }

        int dmg = Damage;
        // A favourite object type multiplies the damage, so 40 damage with a mod of 3 becomes 120.
        if (favouriteTarget == Target.GetObjectType())
        {
            dmg *= PreferedTargetDamageMod;
        }

        // An ignored class takes no damage, but the attack still counts toward self-destruction
        // below.
        if (TargetNotIgnored(Target.ClassId.ToString()))
        {
            (Target as BattleMapObject).ReceiveDamage(dmg, time, false, Code, IsItAttacker(), false, this.GetFixedPosition());            
        }
        CheckAttackSelfDestruction(time);
    }

    /// <summary>
    /// Hits are collected first so they can be sorted and checked against the housing-space budget
    /// before any damage lands.
    /// </summary>
    private struct DamageInfo
    {
        public BattleMapObject Target;
        public int Dmg;
        public int HousingSpace;
        public int SortID;
    }

    protected override void DealSplashDamage(long time, MapObjectType favouriteTarget)
    {
        var special = GameObject != null ? GameObject.GetComponent<SpecialDestroyToTargets>() : null;
        bool hasDestroySpecial = special != null;
        // When a SpecialDestroyToTargets component is present, objects it destroys stay active
        // until time plus its DestroyTimeInMS.
        long maxSpecialTime = time;
        if (hasDestroySpecial)
        {
            maxSpecialTime += special.DestroyTimeInMS;
        }
        
        var limitHousingSpaceDmg = (int)Properties.GetValueOrDefault("MaxDmgLimit", 0);
        // The MaxDmgLimit budget applies only when it is positive and the AI version supports it.
        // While it applies, the MaxTargets cap below is not checked.
        bool hasLimitHousingSpaceDmg = limitHousingSpaceDmg > 0 && AIVersionHelper.BombsSupportLimitHousingSpaceDmg();
        List<DamageInfo> targets = new List<DamageInfo>();
        bool reached_max_targets = false;
        List<GameObject> objectsToApplySpecial = new List<GameObject>();

        foreach (Int2 coord in _targetsCoords.Keys)
        {
            if (_splashCoords.ContainsKey(coord))
            {
                // Sorts the cell's list in place with CompareUnitsByDeployTime, so that order
                // decides which objects fall under the cap.
                _targetsCoords[coord].Sort(MapObject.CompareUnitsByDeployTime);

                for (int i = 0; i < _targetsCoords[coord].Count; ++i)
                {
                    MapObject mo = _targetsCoords[coord][i];
                    // With MaxTargets 2 and two targets counted, the third object sets the flag,
                    // and the break leaves both loops.
                    if (!hasLimitHousingSpaceDmg && MaxTargets > 0 && _totalTargets >= MaxTargets)
                    {
                        reached_max_targets = true;
                        break;
                    }

                    if (TargetNotIgnored(mo.ClassId.ToString()))
                    {
                        int dmg = _splashCoords[coord];
                        if (favouriteTarget == mo.GetObjectType())
                        {
                            dmg *= PreferedTargetDamageMod;
                        }

                        var battleMobj = mo as BattleMapObject;
                        int housingSpace = (int) battleMobj.Properties.GetValueOrDefault("HousingSpace", 0);
                        targets.Add(new DamageInfo{ Dmg = dmg, HousingSpace = housingSpace, 
                            Target = battleMobj, SortID = battleMobj.GetAISortId() });
                    }

                    // Counted even when the class is ignored, so ignored objects still use up the
                    // cap.
                    _totalTargets++;
                }

                if (reached_max_targets)
                {
                    break;
                }
            }
        }
        // Ascending housing space, with ties broken by AI sort id, so smaller objects use the
        // budget first.
        if (hasLimitHousingSpaceDmg)
        {
            targets.Sort(delegate(DamageInfo l, DamageInfo r)
            {
                return l.HousingSpace == r.HousingSpace ? l.SortID.CompareTo(r.SortID) : l.HousingSpace.CompareTo(r.HousingSpace);
            });
        }
        for (int i = 0; i < targets.Count; i++)
        {
            // Objects bigger than the remaining budget are skipped, and the loop stops at zero.
            // With a budget of 10 and sizes 2, 5 and 6, the first two are hit (leaving 3) and the
            // 6 is skipped.
            if(hasLimitHousingSpaceDmg)
            {
                if (limitHousingSpaceDmg <= 0)
                    break;                
                if (limitHousingSpaceDmg < targets[i].HousingSpace)
                    continue;
                limitHousingSpaceDmg -= targets[i].HousingSpace;
            }
            var info = targets[i];
            var target = info.Target;
            // Holds whether the target was still alive before this hit, despite its name.
            var destroyed = !target.IsDestroyed;
            // The forced special destroy is set before the hit so it is in place if the hit
            // destroys the target. It is cleared again when the hit does not.
            if (hasDestroySpecial && target.CanHaveForcedDestroy())
            {
                target.SetForcedSpecialDestroy(true);
            }
            target.ReceiveDamage(targets[i].Dmg, time, true, Code, IsItAttacker(), false, _lastSplashCoord);
            // Only objects that this very hit destroyed get the special destroy effect and its
            // deadline.
            if (hasDestroySpecial && destroyed && target.IsDestroyed && target.CanHaveForcedDestroy())
            {
                objectsToApplySpecial.Add(target.GameObject);
                target.SetDestroyActiveTill(maxSpecialTime);
            }
            else
            {
                target.SetForcedSpecialDestroy(false);
            }
        }
        if (hasDestroySpecial)
        {
            special.ApplyDestroyEffectToObjects(objectsToApplySpecial);
        }
    }

    protected override void SetRadiusToGroundEffect(GameObject in_groundEfect)
    {
        base.SetRadiusToGroundEffect(in_groundEfect);
        if (in_groundEfect != null)
        {
            CircleAnimation circleAnimation = in_groundEfect.GetComponent<CircleAnimation>();
            if (circleAnimation != null)
            {
                // The ground effect circle scales with the splash radius.
                circleAnimation.ScaleMulForRadiusTransform = SplashRadius;
            }
        }
    }

    /// <summary>
    /// Checks the trigger_ignore list, while the private overload checks ignore_classes. A missing
    /// list ignores nothing.
    /// </summary>
    public bool TargetNotIgnored(Unit unit)
    {
        return TriggerIgnoreClasses == null || 
            System.Array.IndexOf(TriggerIgnoreClasses, unit.ClassId.ToString()) == -1;
    }

    private bool TargetNotIgnored(string classId)
    {
        return IgnoreClasses == null || System.Array.IndexOf(IgnoreClasses, classId) == -1;
    }

    #region Hide and Reveal
    /// <summary>
    /// True means shown and false means hidden, while null means unknown, so both Reveal and Hide
    /// act. A failed enable or disable leaves the value where the next call retries.
    /// </summary>
    bool? _objectEnabled = true;

    public override void Reveal()
    {
        if (_objectEnabled == null || _objectEnabled == false)
        {
            _objectEnabled = EnableObject();
        }
    }

    public override void Hide()
    {
        if (_objectEnabled == null || _objectEnabled == true)
        {
            _objectEnabled = !DisableObject();
        }
    }
    #endregion

    #region Effects
    public override void EnableCurrentStateEffects()
    {
        base.EnableCurrentStateEffects();
        // When idle or searching, the bomb is visible only in builder and base editor modes and
        // hidden otherwise. During activation it is always revealed.
        if (ObjStateIsNormal() ||
            ObjState is SearchingForTargetState)
        {
            if (MonoSingleton<App>.Instance.AppState == AppState.Builder
                || MonoSingleton<App>.Instance.AppState == AppState.BaseEditor)
            {
                Reveal();
            }
            else
            {
                Hide();
            }
        }
        else if (ObjState is ActivationState)
        {
            Reveal();
        }
    }

    public override void RegisterFreeze(bool fade)
    {
        base.RegisterFreeze(fade);
        BombEffectsControllerBase effectsController = EffectsController as BombEffectsControllerBase;
        // Once the base freeze is registered, the bomb's effects controller is told to start
        // unhiding.
        BombEffectsControllerBaseHelper.StartUnhide(effectsController);
    }
    #endregion

    public override string GetAnimationForCurrentState()
    {
        if (ObjState is SelfDestroyState)
        {
            return SelectRandomAnimation(SelfDestroyAnimationsList);
        }
        return string.Empty;
    }

    public override void ReleaseGameObject(bool immediate)
    {
        // The freeze is unregistered before the base releases the game object.
        UnregisterFreeze(false);
        base.ReleaseGameObject(immediate);
    }

    public override void SetObjStateBasedOnState()
    {
        // The old state is kept so that a move into or out of BrokenState rebuilds the object, and
        // FindPrefabCode then picks the matching prefab.
        GameObjectState state = ObjState;
        base.SetObjStateBasedOnState();
        if (state is BrokenState || ObjState is BrokenState)
        {
            InstantiateMapObject(false);
        }
    }

    public override string FindPrefabCode(bool buildingProcessPrefab = false)
    {
        if (ObjState is BrokenState)
        {
            return string.Format("{0}.{1}", ClassId.ToString(), BROKEN_SUFFIX);
        }

        return base.FindPrefabCode(buildingProcessPrefab);
    }
}
