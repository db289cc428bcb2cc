/*
 * Creates units, registers each one under its unit code in side-specific collections, and places
 * it on the scene. It also applies batches of model changes to map objects, copies user resources
 * and stats into UserInfo, and saves asteroid state. AddUnit subscribes the unit's events, calls
 * AddPathMap to attach it to a shared per-code path map in battle or replay, and in builder or
 * visit mode binds it to a military base and positions it. ApplyChanges runs in three phases: it
 * handles non-map changes immediately while collecting per-object map data and flags, then applies
 * that data per object, then runs the deferred follow-ups the flags call for.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

#endregion

public partial class MapView : MonoBehaviour {
    /// <summary>
    /// Returns null when CreateUnit does not yield a Unit, and no counter or collection is touched
    /// in that case. The type-name string picks the subclass. A defending hero gets HeroDefender
    /// only in battle or replay. A hero perk always gets an empty name. Other defenders get the
    /// name GetDefenderType derives from config; for example, a code whose class_id is 1200 gets
    /// "BerserkDefender".
    /// </summary>
    public MapObject AddUnit
        (
        int unitCode, bool hero = false, bool heroPerk = false, Int2 factoryPos = default(Int2), bool setState = true,
        bool squadArmy = false, bool defendersArmy = false, MapObject militaryBase = null, bool defendersSquad = true
        ) {
        Unit ret = null;
        if (hero) {
            ret = MapObject.CreateUnit(unitCode, defendersArmy ? GetHeroType(defendersArmy) : string.Empty)
                    as Unit;
        } else if (heroPerk) {
            ret = MapObject.CreateUnit(unitCode, string.Empty) as Unit;
        } else {
            ret = MapObject.CreateUnit(unitCode, defendersArmy ? GetDefenderType(unitCode) : string.Empty) as Unit;
        }

        if (ret == null) {
            return null;
        }

        // The counter is incremented before it is used, so each unit gets the post-increment count
        // as UnitIndex. The same value also picks the rally slot in GetShipRallyPosition below.
        _totalUnits += 1;

        ret.UnitIndex = _totalUnits;
        ret.IsDeployed = false;

        // These handlers are attached for every unit, whatever its side or role.
        // DefenderAttackedHandler is added on top of them in the defender branches below.
        ret.Destroyed += UnitDestroyedHandler;
        ret.UnitDeployedNotIgnore += UnitDeployedNotIgnore;
        ret.Moved += UnitMovedHandler;
        ret.UnitUnhide += UnitUnhideHandler;
        ret.UnitHide += UnitHideHandler;
        ret.Attacked += UnitAttackedHandler;
        ret.Retreated += UnitRetreatedHandler;
        ret.LeavingCurrentPosition += UnitWentAway;
        ret.MovingToPosition += UnitGoingIn;

        // Only one registry branch runs, and squadArmy wins over hero and defendersArmy. Each side
        // keeps two dictionaries keyed by unit code, and the list for a code is created the first
        // time that code appears.
        if (squadArmy) {
            if (!SquadUnits.ContainsKey(unitCode)) {
                SquadUnits.Add(unitCode, new List<MapObject>());
            }
            SquadUnits[unitCode].Add(ret);
            if (!SquadUnitsGeneral.ContainsKey(unitCode)) {
                SquadUnitsGeneral.Add(unitCode, new List<MapObject>());
            }
            SquadUnitsGeneral[unitCode].Add(ret);
            ret.SquadUnit = true;
        } else if (hero) {
            // Defending heroes get the extra attacked handler only while a battle or replay is
            // running. Attacking heroes are only listed.
            if (defendersArmy) {
                if (MonoSingleton<App>.get.BattleOrReplay()) {
                    ret.Attacked += DefenderAttackedHandler;
                }
                DefenderHeroes.Add(ret);
            } else {
                AttackerHeroes.Add(ret);
            }
        } else if (defendersArmy) {
            if (MonoSingleton<App>.get.BattleOrReplay()) {
                ret.Attacked += DefenderAttackedHandler;
            }
            if (!DefendersSquadUnits.ContainsKey(unitCode)) {
                DefendersSquadUnits.Add(unitCode, new List<MapObject>());
            }
            DefendersSquadUnits[unitCode].Add(ret);
            if (!DefendersSquadUnitsGeneral.ContainsKey(unitCode)) {
                DefendersSquadUnitsGeneral.Add(unitCode, new List<MapObject>());
            }
            DefendersSquadUnitsGeneral[unitCode].Add(ret);
            // Exactly one of these two flags ends up true, chosen by defendersSquad.
            ret.DefenderSquadUnit = defendersSquad;
            ret.DefenderUnit = !defendersSquad;
        } else {
            if (!Units.ContainsKey(unitCode)) {
                Units.Add(unitCode, new List<MapObject>());
            }
            Units[unitCode].Add(ret);
            if (!UnitsGeneral.ContainsKey(unitCode)) {
                UnitsGeneral.Add(unitCode, new List<MapObject>());
            }
            UnitsGeneral[unitCode].Add(ret);
        }

        // Runs for every created unit, but AddPathMap itself only acts in battle or replay for
        // units that need a path.
        AddPathMap(hero, ret);

        // Placement only happens in builder or visit mode and is never done for heroes.
        if (MonoSingleton<App>.get.BuilderOrVisit() && !hero) {
            ret.UnitMilitaryBase = militaryBase;

            // GetMilitaryBaseOnStart can still return null when no military bases exist, so
            // UnitMilitaryBase may remain null.
            if (ret.UnitMilitaryBase == null) {
                //find base
                ret.UnitMilitaryBase = GetMilitaryBaseOnStart(ret);
            }
            // An uninitialised factoryPos (the default) means no factory position was given. Such
            // a unit is added to its base now and flagged to update the base again when it
            // arrives.
            if (!factoryPos.Inited) {
                ret.UpdateMilitaryBaseWhenArrived = true;
                ret.AddToMilitaryBase();
            }

            // Position priority: factoryPos if initialised, otherwise the unit's own rally
            // position, otherwise the ship rally slot for this unit's index. InstantiateUnit's
            // second argument is true when either factoryPos or the chosen point is initialised.
            var customPosition = ret.GetRallyPosition();

            var point = !customPosition.Inited ? GetShipRallyPosition(_totalUnits) : customPosition;

            ret.InstantiateUnit(!factoryPos.Inited ? point : factoryPos, factoryPos.Inited || point.Inited);
            ret.Position = !factoryPos.Inited ? point : factoryPos;
            ret.UnitIndex = _totalUnits;
            ret.UpdatePositionOffset(true);
            ret.SyncModelPositionWithPositionOnce();
            // With setState false the unit is left without the stopped builder state, and the
            // caller must set one.
            if (setState) {
                ret.SetState(new BuilderSceneStoppedState(ret), false);
            }
            // Runs last, after position and state are set.
            ret.RandomRotate();
        }

        return ret;
    }

    /// <summary>
    /// The deploy borders are widened by BorderForDeploy on both sides. For example, MapOffset 10,
    /// LeftOuterBorder 5, RightOuterBorder 5, BorderForDeploy 3 and MapSize 100 give left 12 and
    /// right 108. Path maps are keyed by unit code, so every unit of a code shares one map, and
    /// each unit subscribes its own PathChangedHandler to it.
    /// </summary>
    private void AddPathMap(bool hero, Unit unit) {
        int leftBorder = MapOffset + LeftOuterBorder - BorderForDeploy;
        int rightBorder = MapSize + MapOffset - RightOuterBorder + BorderForDeploy;

        //graph-path
        if (unit.NeedPath && MonoSingleton<App>.get.BattleOrReplay()) {
            UnitPath.AddPathMap(
                unit.Code, _map, MapObjects, MapObjectsByPosition, MapObjectsByType, MapOffset, leftBorder,
                rightBorder, hero
                );
            UnitPath.GetPathMap(unit.Code).PathChanged += unit.PathChangedHandler;
        }
    }

    /// <summary>
    /// Returns the HeroDefender type name only when both conditions hold. Otherwise CreateUnit
    /// receives an empty string.
    /// </summary>
    private string GetHeroType(bool defendersArmy) {
        return defendersArmy && MonoSingleton<App>.get.BattleOrReplay() ? typeof(HeroDefender).Name : string.Empty;
    }

    /// <summary>
    /// Looks up the unit's config by code and reads class_id, with -1 when the key is absent. A
    /// missing config or class_id gives an empty string. Each listed class_id maps to its own
    /// defender class name, 1650 and 19150 give an empty string, and any other class_id falls
    /// through to UnitTargeted.
    /// </summary>
    private static string GetDefenderType(int code) {
        var unit = LibProcessor.GetConfigAllUnitsByCode(code);
        if (unit == null) {
            return string.Empty;
        }
        var defenderId = (int)DictionaryUtils.GetValueOrDefault(unit, "class_id", -1);
        if (defenderId == -1) {
            return string.Empty;
        }

        if (defenderId == 800) {
            return typeof(HealerDefender).Name;
        }
        if (defenderId == 1100) {
            return typeof(DragonflyDefender).Name;
        }
        if (defenderId == 1150) {
            return typeof(MaverickDefender).Name;
        }
        if (defenderId == 1200) {
            return typeof(BerserkDefender).Name;
        }
        if (defenderId == 1300) {
            return typeof(HerculesDefender).Name;
        }
        if (defenderId == 1400) {
            return typeof(SeeresDefender).Name;
        }
        if (defenderId == 1500) {
            return typeof(MorosDefender).Name;
        }
        if (defenderId == 1600) {
            return typeof(BlastDefender).Name;
        }
        if (defenderId == 1700) {
            return typeof(RavenDefender).Name;
        }
        if (defenderId == 1800) {
            return typeof(LurkerDefender).Name;
        }
        if (defenderId == 1650 || defenderId == 19150) {
            return string.Empty;
        }
        return typeof(UnitTargeted).Name;
    }

    /// <summary>
    /// Empty in this class, so an attack on a unit does nothing here unless a subclass overrides
    /// this.
    /// </summary>
    protected virtual void UnitAttackedHandler(object obj, int val, long time) { }

    /// <summary>
    /// Empty in this class. It is only subscribed for defenders during battle or replay.
    /// </summary>
    protected virtual void DefenderAttackedHandler(object obj, int val, long lVal) { }

    /// <summary>
    /// Returns a point shifted right from the research center's position by the rounded-up half of
    /// its width; a width of 5 gives 2 + 1 = 3. Returns the default Int2 when no research center is
    /// found.
    /// </summary>
    private Int2 GetResearchCenterRallyPosition() {
        var researchCenter = FindResearchCenterWithMinX(false);
        if (researchCenter != null) {
            var point = researchCenter.Position;
            point.x += researchCenter.Width / 2 + researchCenter.Width % 2;
            return point;
        }
        return default(Int2);
    }

    public List<MapObject> UnitsLabs {
        get { return _unitsLabs; }
    }

    public List<MapObject> MilitaryBases {
        get { return _militaryBases; }
    }

    /// <summary>
    /// Picks a starting base for a unit. When _factoryUnits is empty it is first filled from the
    /// world model's "factory_units" entry, taken from visit_world in Visit state and from
    /// our_world otherwise. The entry maps a spaceport id string to a map of unit-code strings and
    /// counts. Then one count is consumed from the first factory holding the unit's ClassId, and
    /// that factory's base is returned. With no such count left, the base with the smallest X is
    /// used.
    /// </summary>
    private MapObject GetMilitaryBaseOnStart(MapObject unit) {
        if (_militaryBases.Count == 0) {
            return null;
        }

        var worldModel = MonoSingleton<App>.get.AppState != AppState.Visit
            ? ClassSingleton<LibModel>.get.our_world
            : ClassSingleton<LibModel>.get.visit_world;
        // The dictionary is only refilled while empty. Counts consumed on earlier calls therefore
        // persist, and entries that reach zero keep it non-empty, so it is not read again.
        if (_factoryUnits.Count == 0 && worldModel.ContainsKey("factory_units")) {
            var unitsFromFactories = worldModel["factory_units"] as Dictionary<string, object>;

            foreach (var spaceport in unitsFromFactories.Keys) {
                var dic = unitsFromFactories[spaceport] as Dictionary<string, object>;
                foreach (var unitCode in dic) {
                    int code;
                    // Unit-code keys that do not parse as integers are skipped. The spaceport key,
                    // by contrast, goes through int.Parse and throws if it is not numeric.
                    if (int.TryParse(unitCode.Key, out code)) {
                        var sp = int.Parse(spaceport);
                        if (!_factoryUnits.ContainsKey(sp)) {
                            _factoryUnits[sp] = new Dictionary<int, int> {{code, 0}};
                        }
                        if (!_factoryUnits[sp].ContainsKey(code)) {
                            _factoryUnits[sp][code] = 0;
                        }
                        // Overwrites the zero placeholder set above with the stored count. For
                        // example, {"12": {"1200": 2}} yields _factoryUnits[12][1200] = 2.
                        _factoryUnits[sp][code] = int.Parse(unitCode.Value.ToString());
                    }
                }
            }
        }

        foreach (var factoryUnit in _factoryUnits) {
            // Matches on the unit's ClassId, not its Code. A later unit of the same class finds
            // the count one lower; for example, 2 becomes 1 and then 0, after which the min-X
            // fallback applies.
            if (factoryUnit.Value.ContainsKey(unit.ClassId) && factoryUnit.Value[unit.ClassId] > 0) {
                factoryUnit.Value[unit.ClassId]--;
                return FindMilitaryBaseForFactoryId(factoryUnit.Key);
            }
        }

        return FindMilitaryBaseWithMinX();
    }

    /// <summary>
    /// Only regular and squad unit codes are rebuilt; defender and hero codes are not visited.
    /// GetPathMap returns null for codes that never got a map, because maps are only created in
    /// battle or replay for units that need a path.
    /// </summary>
    public void BuildAllPaths() {
        foreach (var code in Units.Keys) {
            var pathMap = UnitPath.GetPathMap(code);
            if (pathMap != null) {
                pathMap.BuildPaths();
            }
        }
        foreach (var code in SquadUnits.Keys) {
            var pathMap = UnitPath.GetPathMap(code);
            if (pathMap != null) {
                pathMap.BuildPaths();
            }
        }
    }

    protected void GetChangesFromModelAndApply(Changes changes) {
        ApplyChanges(changes);
    }

    /// <summary>
    /// Copies the current resource amounts, limits and stats from the model into the UserInfo
    /// singleton, one field per model key.
    /// </summary>
    protected void OnModifiersCallback() {
        MonoSingleton<UserInfo>.get.minerals = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.minerals.ToString());
        MonoSingleton<UserInfo>.get.energy = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.energy.ToString());
        MonoSingleton<UserInfo>.get.uranium = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.uranium.ToString());
        MonoSingleton<UserInfo>.get.gold_ore = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.gold_ore.ToString());
        MonoSingleton<UserInfo>.get.spice = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.spice.ToString());
        MonoSingleton<UserInfo>.get.uraniumLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.uranium.ToString());
        MonoSingleton<UserInfo>.get.goldOreLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.gold_ore.ToString());
        MonoSingleton<UserInfo>.get.mineralsLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.minerals.ToString());
        MonoSingleton<UserInfo>.get.buildersLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.builders.ToString());
        MonoSingleton<UserInfo>.get.builders = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.builders.ToString());
        MonoSingleton<UserInfo>.get.experience = ClassSingleton<LibModel>.get.Get("user", "stats", "exp");
        MonoSingleton<UserInfo>.get.level = ClassSingleton<LibModel>.get.Get("user", "stats", "level");
        MonoSingleton<UserInfo>.get.fame = ClassSingleton<LibModel>.get.Get("user", "stats", "fame");
        MonoSingleton<UserInfo>.get.win_attacks = ClassSingleton<LibModel>.get.Get("user", "stats", "win_attacks");
        MonoSingleton<UserInfo>.get.entity_fr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.entity_fr.ToString());
        MonoSingleton<UserInfo>.get.entity_sh = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.entity_sh.ToString());
        MonoSingleton<UserInfo>.get.entity_cr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.entity_cr.ToString());
        MonoSingleton<UserInfo>.get.impulse_fr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.impulse_fr.ToString());
        MonoSingleton<UserInfo>.get.impulse_sh = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.impulse_sh.ToString());
        MonoSingleton<UserInfo>.get.impulse_cr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.impulse_cr.ToString());
        MonoSingleton<UserInfo>.get.spirit_fr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.spirit_fr.ToString());
        MonoSingleton<UserInfo>.get.spirit_sh = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.spirit_sh.ToString());
        MonoSingleton<UserInfo>.get.spirit_cr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.spirit_cr.ToString());
        MonoSingleton<UserInfo>.get.shadow_fr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.shadow_fr.ToString());
        MonoSingleton<UserInfo>.get.shadow_sh = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.shadow_sh.ToString());
        MonoSingleton<UserInfo>.get.shadow_cr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.shadow_cr.ToString());
        MonoSingleton<UserInfo>.get.statue_booster = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.statue_booster.ToString());
    }

    /// <summary>
    /// First pass: the loop over changes handles hero, buff, user and army changes at once, and
    /// gathers "map" changes per object id into items. Second pass: creates or updates each object
    /// in items. Last: runs the deferred building starts, position syncs, special-map refreshes and
    /// indicator updates that the collected flags request.
    /// </summary>
    protected void ApplyChanges(Changes changes) {
        var items = new Dictionary<int, Dictionary<string, object>>();
        var wasLaboratoryResearched = false;
        var upgradesChanged = false;
        var harvestersCountChanged = false;
        var resourcesDecreased = false;
        var createsMilitaryBase = false;
        var createsResearchCenter = false;
        var reinforceNeedsUpdate = false;
        var shouldStartBuilding = false;
        var createsLabAndMbForFactory = false;
        var buildingFinished = false;
        // An empty batch never resets highlights. A limit_seen_for_cc change also clears this flag
        // for the whole batch.
        var mainChange = changes.Count > 0;
        var startFromDeployingState = false;
        var objectsWithSomethingChanged = new HashSet<MapObject>();
        var objectsAfterLoad = new HashSet<MapObject>();
        MapObject updatedFactory = null;
        var delta = 0;
        // Stays -1 until a map change or an army count change supplies an object id. Each later
        // one overwrites it, so after the loop it holds the last id seen.
        var index = -1;
        var onBoardingHeroErrorMessage = string.Empty;
        var userChanged = false;

        foreach (var change in changes) {
            if (change.Class == "heroes") {
                if (change.Name == "code") {
                    // An old code of 0 stores the change's Object text to start the hero appearing
                    // job at the end. Otherwise the defending hero with the old code is updated,
                    // or the change is skipped when no such hero exists.
                    if (change.OldValue == 0) {
                        onBoardingHeroErrorMessage = change.Object;
                    } else {
                        var hero = DefenderHeroes.Find(h => h.Code == change.OldValue);
                        if (hero == null) {
                            continue;
                        }

                        UpdateHero(hero, change);
                    }
                }
            } else if (change.Class == "buffs") {
                RefreshBuffs();
            } else if (change.Class == "map") {
                index = AddMapChangesToObjectData(items, change);
            } else if (change.Class == "user") {
                if (change.Object == "shop_inventory") {
                    ClassSingleton<LibModel>.get.UpdateInventoryInbox();
                }
                userChanged = true;
                if (change.Object == "resources") {
                    UpdateUpgradeBubbles();
                    RefreshLaboratoryHint();
                    reinforceNeedsUpdate = true;
                    if (change.Name == ResourceType.spice.ToString()) {
                        harvestersCountChanged = true;
                        // The spice delta is kept for the whole batch and passed to
                        // UpdatesForRemovingObject later; a positive delta plays the purchase
                        // sound.
                        delta = change.Value - change.OldValue;
                        if (delta > 0) {
                            PlaySound2D("gui", "buy_rubin");
                        }
                    }
                    // Any decrease marks the batch for the resource sound. TryToCallJim only runs
                    // for non-decreases while the player's level is 4 or lower and no spice change
                    // has been seen earlier in the batch.
                    if (change.Value < change.OldValue) {
                        resourcesDecreased = true;
                    } else if (!harvestersCountChanged && MonoSingleton<UserInfo>.get.level <= 4) {
                        TryToCallJim();
                    }
                    if (ResourceChanged(change)) {
                        UpdateStoragesPrefabs();
                    }
                }
                if (change.Object == "limit_seen_for_cc") {
                    var mainTool = ActiveTool as MainBuilderTool;
                    if (mainTool != null) {
                        mainTool.UpdateShopCategoriesSeen();
                    }
                    mainChange = false;
                }

                if (change.Object == "limits") {
                    if (ResourceChanged(change)) {
                        CheckHarvesters();
                    } else if (change.Name == "builders") {
                        CreateAndInstantiateDrone();
                    }
                }
                if (change.Object == "tutor" && change.Name == "completed" && change.Value == 1) {
                    UpdatesOnTutorialComplete();
                }
                if (change.Object == "units") {
                    reinforceNeedsUpdate = true;
                    UpdateFactoriesLights();
                }
                if (change.Object == "stats" && change.Name == "last_activity") {
                    RefreshSocialAchievements();
                }
            } else if (change.Class == "army") {
                UpdateFactoriesLights();
                // The affected object id comes from the first factory_units change in the same
                // batch, searched from the start of the batch.
                if (change.Name == "count") {
                    foreach (var u in changes) {
                        if (u.Class == "factory_units") {
                            index = int.Parse(u.Object);
                            break;
                        }
                    }

                    if (MapObjectsGeneral[index] is FactoryBuilderMapObject &&
                        (MapObjectsGeneral[index] as FactoryBuilderMapObject).ProductionType ==
                        ProductionType.units.ToString()) {
                        UpdatesForUnitsChanges(index, change);
                    } else if (MapObjectsGeneral[index] is FactoryBuilderMapObject &&
                               (MapObjectsGeneral[index] as FactoryBuilderMapObject).ProductionType ==
                               ProductionType.perks) {
                        var dif = change.Value - change.OldValue;
                        if (dif > 0) {
                            PlaySound2D("perks", "ready");
                        }
                    } else if (MapObjectsGeneral[index] is LaboratoryBuilderMapObject) {
                        // Only increases count. UpdateUnitsAfterUpgrade runs for each such change,
                        // but the single-unit update and OnResearchComplete fire only once per
                        // batch.
                        if (change.Value - change.OldValue <= 0) {
                            continue;
                        }
                        var code = UpdateUnitsAfterUpgrade(changes, change);
                        if (!wasLaboratoryResearched) {
                            AllUnits.UpdateUnit(code);
                            OnResearchComplete(MapObjectsGeneral[index]);
                            wasLaboratoryResearched = true;
                        }
                    }
                }
            }
            // Checked for every change class, not just army changes.
            if (change.Object == "upgrades") {
                upgradesChanged = true;
            }

            // Fallback research completion: when upgrades changed and the last object id is a
            // laboratory, all units are updated and OnResearchComplete fires, again at most once
            // per batch.
            if (!wasLaboratoryResearched && index != -1 && upgradesChanged) {
                if (MapObjectsGeneral.ContainsKey(index)) {
                    if (MapObjectsGeneral[index] is LaboratoryBuilderMapObject) {
                        wasLaboratoryResearched = true;
                        AllUnits.UpdateAllUnits();
                        OnResearchComplete(MapObjectsGeneral[index]);
                    }
                }
            }
        }

        // Runs once after the loop, however many user changes arrived.
        if (userChanged) {
            OnResourcesChanged();
            OnStatsChanged();
        }

        if (mainChange) {
            ResetHighlightClassAndAction();
        }

        // The sound is checked against the last object id only. It plays when that id is unknown
        // or the object does not suppress it.
        if (resourcesDecreased) {
            if (!MapObjectsGeneral.ContainsKey(index)) {
                PlaySound2D("gui", "change_resources");
            } else if (!MapObjectsGeneral[index].IgnoreResChangedSound()) {
                PlaySound2D("gui", "change_resources");
            }
        }

        foreach (var i in items.Keys) {
            // An id that resolves to no object or asteroid is created from its accumulated data;
            // creation failures are skipped.
            var obj = GetObjOrAsteroidById(i);
            if (obj == null) {
                var newObj = AddMapObject(items[i], i);
                if (newObj == null) {
                    continue;
                }
                AddToSpecialHeightCoords(newObj);
                var type = newObj.GetObjectType();
                // Type-specific setup. Factories and military bases request a base and
                // research-center relink at the end, units labs request the same through
                // createsResearchCenter, and ships request a reinforce update.
                if (newObj is FactoryBuilderMapObject) {
                    MonoSingleton<TargetWatcher>.get.SetTarget(
                        newObj.Position.ToVector3_XZ(), true,
                        !ClassSingleton<LibModel>.get.TutorialCompleted(), 1.5f
                        );
                    createsMilitaryBase = true;
                } else if (newObj is ShipBuilderMapObject) {
                    (newObj as ShipBuilderMapObject).ResetCanBeActivated();
                    reinforceNeedsUpdate = true;
                } else if (newObj is MilitaryBaseBuilderMapObject) {
                    createsMilitaryBase = true;
                } else if (newObj is UnitsLabBuilderMapObject) {
                    if (ClassSingleton<LibModel>.get.TutorialCompleted()) {
                        MonoSingleton<TargetWatcher>.get.SetTarget(
                            newObj.Position.ToVector3_XZ(), true, false, 1.5f
                            );
                    }
                    createsResearchCenter = true;
                } else if (newObj is Statue) {
                    AllStatues.Reset();
                } else if (newObj is SpaceportStorageBuilderMapObject) {
                    SetReadyToHarvestForSpaceport(newObj as SpaceportStorageBuilderMapObject);
                    UpdateAsteroidBubbles();
                }
                // Objects with a nonzero need_builder, other than walls and heroplaces, either
                // skip the deploying buildsite (instantiated now and started from the work state
                // after the loop) or are queued to start from the deploying state. A drone is
                // taken for each of them except ships.
                var need_builder = (int)DictionaryUtils.GetValueOrDefault(
                    newObj.Properties, "need_builder", 0
                    ) != 0;
                if (need_builder && type != MapObjectType.Wall && type != MapObjectType.Heroplace) {
                    if (newObj.ShouldSkipDeployingBuildsite()) {
                        newObj.InstantiateMapObject();
                        newObj.SetObjStateBasedOnState();
                        objectsAfterLoad.Add(newObj);
                    } else {
                        shouldStartBuilding = true;
                        objectsWithSomethingChanged.Add(newObj);
                    }
                    if (!(newObj is ShipBuilderMapObject)) {
                        BusyDrone(newObj);
                    }
                } else {
                    newObj.InstantiateMapObject();
                    newObj.SetObjStateBasedOnState();
                }
                UpdateAfterNewBuilding(newObj);
            } else {
                // Existing objects apply their changed fields in a fixed order: code, state,
                // position, "at", stopped.
                var changesFlags = GetChangesFlags(items, i);

                if (changesFlags.CodeChanged) {
                    var previousCode = obj.Code;
                    obj.Code = (int)items[i]["code"];
                    // A code of 0 removes the object. The break then leaves the items loop, so
                    // later objects in items are not handled in this call, while the deferred
                    // steps below still run.
                    if (obj.Code == 0) {
                        UpdatesForRemovingObject(
                            harvestersCountChanged, delta, items, i, previousCode
                            );
                        break;
                    }

                    // Keeps any true value set earlier in the batch and adds this object's
                    // result.
                    shouldStartBuilding |= UpdateObjectAfterCodeChange(
                        objectsWithSomethingChanged, i, changesFlags
                        );
                }

                // prevState must be read before SetObjStateBasedOnState below applies the new
                // state; the transitions below compare prevState with the new state.
                if (changesFlags.StateChanged) {
                    obj.State = (int)items[i]["state"];
                    obj.SetUpgradeBubble();

                    var prevState = obj.ObjState;
                    var state = obj.GetObjStateBasedOnState();
                    var objectType = obj.GetObjectType();

                    var createdFlag = false;

                    if (objectType == MapObjectType.Obstacle) {
                        UpdateObstacleAfterStateChanged(i, prevState, state);
                    } else if (obj.IsHeroplace()) {
                        // Entering the working state with need_builder set takes a drone and
                        // queues a start from the deploying state. Leaving it frees the drone and
                        // marks the object as created for the HP buff update.
                        if (state is WorkingProcessState) {
                            var need_builder = (int)
                                                   DictionaryUtils.GetValueOrDefault(
                                                       obj.Properties, "need_builder", 0
                                                   ) != 0;

                            if (need_builder) {
                                BusyDrone(obj);
                                shouldStartBuilding = true;
                                startFromDeployingState = true;
                                objectsWithSomethingChanged.Add(obj);
                            }
                            obj.UnregisterBoost();
                        } else if (prevState is WorkingProcessState) {
                            RemoveFromConsumingObjectsAndFreeDrone(i);
                            createdFlag = true;
                        }

                        RefreshCriusAura(obj);
                    } else {
                        // A cancelled build is removed, its drone is freed, the shop counter is
                        // bumped, and the break ends the items loop as in the removal case.
                        if (state is BuildingCancelState) {
                            objectsWithSomethingChanged.Add(obj);
                            obj.SetObjStateBasedOnState();

                            UpdateRemoveObject(obj);
                            RemoveFromConsumingObjectsAndFreeDrone(i);
                            if (ActiveTool is MainBuilderTool) {
                                (ActiveTool as MainBuilderTool).IncrementShopCounter();
                            }
                            break;
                        }
                        // Leaving the building state means the build finished: the drone is freed,
                        // and positions are synced after the loop.
                        if (prevState is BuildingProcessState) {
                            buildingFinished = true;

                            RemoveFromConsumingObjectsAndFreeDrone(i);

                            updatedFactory = UpdateObjAfterUpgrade(
                                objectsWithSomethingChanged, index,
                                i
                            );
                            objectsWithSomethingChanged.Add(obj);

                            if (obj.GetObjectType() == MapObjectType.MilitaryBase) {
                                UpdateMilitaryBasesBubbles();
                                UpdateMilitaryBaseUnitsCoords(obj);
                                // For a military base, the factory linked to this spaceport id
                                // replaces the factory returned above.
                                updatedFactory = FindFactoryForSpaceportId(obj.ObjectId);
                                AddAdditionalWalkableCoordsToSpecialMap();
                                createsLabAndMbForFactory = true;
                            }
                            createdFlag = true;
                        } else if (state is BuildingProcessState) {
                            var need_builder = (int)
                                                   DictionaryUtils.GetValueOrDefault(
                                                       obj.Properties, "need_builder", 0
                                                   ) != 0;
                            if (need_builder) {
                                BusyDrone(obj);
                                shouldStartBuilding = true;
                                startFromDeployingState = true;
                                objectsWithSomethingChanged.Add(MapObjectsGeneral[i]);
                            }
                            // Reports the command center's level property whenever it enters the
                            // building state.
                            if (CommandCenter == obj) {
                                MonoSingleton<StatUtils>.get
                                    .townhall((int)CommandCenter.Properties["level"]);
                            }

                            var researchCenter = obj as FactoryResearchCenter;
                            if (researchCenter != null) {
                                updatedFactory = FindFactoryForResearchCenterId(researchCenter.ObjectId);
                                if (updatedFactory != null) {
                                    shouldStartBuilding = true;
                                    startFromDeployingState = true;
                                    objectsWithSomethingChanged.Add(updatedFactory);
                                }
                            }

                            obj.UnregisterBoost();
                        }
                    }

                    obj.SetObjStateBasedOnState();
                    // Only objects that finished building or left a heroplace work state refresh
                    // their HP buff.
                    if (createdFlag) {
                        obj.UpdateHPBuff();
                    }
                    obj.CheckBoost();

                    if (obj is ShipBuilderMapObject) {
                        reinforceNeedsUpdate = true;
                    }

                    AddIfObjConsumeResource(obj);
                    CheckAsteroidStateChanged(obj);
                }

                if (changesFlags.PositionChanged) {
                    UpdatesAfterPositionChanged(i, changesFlags);
                }

                if (changesFlags.AtChanged) {
                    obj.At = (int)items[i]["at"];
                    obj.UpdateBubbles();
                    if (obj.GetObjectType() == MapObjectType.Statue) {
                        obj.CheckBoost();
                    }
                }

                if (changesFlags.StoppedChanged) {
                    obj.SetObjStateBasedOnState();
                }
            }
        }

        // startFromDeployingState is one flag for the whole batch, so every queued object receives
        // the same value.
        if (shouldStartBuilding) {
            foreach (var mapObject in objectsWithSomethingChanged) {
                mapObject.StartBuildingFromDeployingState(startFromDeployingState);
            }
        }

        foreach (var mapObject in objectsAfterLoad) {
            mapObject.StartBuildindFromWorkState();
        }

        if (buildingFinished) {
            foreach (var mapObject in objectsWithSomethingChanged) {
                mapObject.SyncModelPositionWithPosition();
            }
        }

        // FillSpecialHeightCoords runs once in total: here when no military base finished
        // building, otherwise in the block below.
        if (createsMilitaryBase || createsResearchCenter) {
            SetResearchCenterAndMilitaryBaseToFactories();
            AddAdditionalWalkableCoordsToSpecialMap();
            if (!createsLabAndMbForFactory) {
                FillSpecialHeightCoords();
            }
        }

        if (createsLabAndMbForFactory) {
            FillSpecialHeightCoords();
        }

        if (updatedFactory != null) {
            updatedFactory.OnStateChanged();
        }

        // Factory lights refresh after a new factory or military base, or after any factory was
        // updated.
        if ((createsMilitaryBase || updatedFactory != null)) {
            UpdateFactoriesLights();
        }

        if (reinforceNeedsUpdate) {
            UpdateReinforceIndicatorAndButton();
        }

        // Set only by a hero code change whose old code was 0.
        if (!string.IsNullOrEmpty(onBoardingHeroErrorMessage)) {
            StartHeroAppearingJob(onBoardingHeroErrorMessage);
        }
    }

    /// <summary>
    /// A null spaceport is ignored. Otherwise it is marked ready before its harvest check runs.
    /// </summary>
    private void SetReadyToHarvestForSpaceport(SpaceportStorageBuilderMapObject spaceport) {
        if (spaceport == null) {
            return;
        }
        spaceport.SetReadyToHarvest();
        spaceport.CheckHarvest(false, true);
    }

    /// <summary>
    /// Only acts while the main builder tool is active.
    /// </summary>
    private void RefreshSocialAchievements() {
        var _tool = ActiveTool as MainBuilderTool;
        if (_tool != null) {
            _tool.RefreshSocialAchievements();
        }
    }

    public void SaveAsteroidsData() {
        PlayerPrefsManager.SetString(GetAsteroidsDataKey(), GetAsteroidsData());
    }

    /// <summary>
    /// Appends the user name when one is set, so each user's asteroid data is stored under its own
    /// key.
    /// </summary>
    private static string GetAsteroidsDataKey() {
        var key = ASTEROIDS_DATA_KEY;
        if (!string.IsNullOrEmpty(MonoSingleton<UserInfo>.get.userName)) {
            key = string.Format("{0}{1}", ASTEROIDS_DATA_KEY, MonoSingleton<UserInfo>.get.userName);
        }
        return key;
    }

    /// <summary>
    /// Joins each asteroid's state data with ";" separators and no trailing separator. An empty
    /// list gives an empty string.
    /// </summary>
    private string GetAsteroidsData() {
        var data = new System.Text.StringBuilder();
        int count = 0;

        for (var i = 0; i < Asteroids.Count; i++) {
            if (count > 0) {
                data.Append(";");
            }
            data.Append(GetAsteroidStateData(Asteroids[i]));
            count++;
        }
        return data.ToString();
    }
}
