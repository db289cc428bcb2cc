/*
 * Runs a production building that reads its limits, counts and reinforcement data from LibModel
 * dictionaries keyed by its ObjectId, and shows them as a hint bubble, a progress icon and a light
 * colour. There are two counting schemes: a factory whose classes include "new_factory" compares
 * line plus total against a per-map limit, while others compare user counts for their
 * ProductionType against a user-wide limit. State effects also set the linked units lab's work
 * state. A game-object change resets the gates and relights both this factory and its military
 * base. Reinforcement cost and time are summed from unit configs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Заводы - здания, которые производят юниты и перки.
/// </summary>
public class FactoryBuilderMapObject : BuilderMapObject
{
    /// <summary>
    /// The scale returned by both GetBSLocalScale and GetBSLocalScaleStatic.
    /// </summary>
    public static readonly Vector3 FACTORY_BS_LOCAL_SCALE = new Vector3(2.5f, 1.8f, 1.8f);

    // Ссылки на другие объекты - исследования
    public MapObject ResearchCenter;

    // Военная база
    public MapObject MilitarBase;

    // Лаборатория для производства роботов.
    public MapObject UnitsLab;

    private bool _newFactory;
    private bool _inited;

    /// <summary>
    /// The empty override keeps the base hide logic from running for factories.
    /// </summary>
    protected override void HideBacklayer()
    {

    }

    /// <summary>
    /// The empty override keeps the base show logic from running for factories.
    /// </summary>
    protected override void ShowBacklayer()
    {
        
    }

    /// <summary>
    /// Registers with the back-plate renderer only when a backlayer is allowed.
    /// </summary>
    protected override void InitBacklayer()
    {
        if (CanContainBacklayer())
        {
            BackPlateRenderMgr.instance.RegisterBacklayerSegment(this);
        }
    }

    protected override void InitBacklayerOnInstantiate(bool buildingProcessPrefab)
    {
        InitBacklayer();
    }

    public override string FindPrefabCode(bool buildingProcessPrefab = false)
    {
        // A building-process prefab takes its code from the "UpgradeTo" property, falling back to
        // Code when that is missing or zero. In builder mode the "builder_suffix" property is
        // appended; for example, Code 5012 with suffix "_b" gives "5012_b".
        int code = !buildingProcessPrefab ? Code : (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeTo", (object)Code);
        if(code == 0)
            code = Code;
        return MonoSingleton<App>.Get().AppState == AppState.Builder ? string.Format("{0}{1}", code.ToString(), DictionaryUtils.GetValueOrDefault(Properties, "builder_suffix", (object)string.Empty)) : code.ToString();
    }

    protected override ResourceType GetConsumingResourceInWorkingState()
    {
        return GetConsumingResourceByUnitByParamName("out");
    }


    /// <summary>
    /// Read from the map entry for this ObjectId; GetCanBuildUnits treats 0 as having no lab.
    /// </summary>
    public int UnitsLabId
    { 
        get
        {
            return ClassSingleton<LibModel>.Get().GetFromOurWorldNoDry("map", ObjectId.ToString(), "units_lab_id");
        } 
    }

    public int UnitsLabCode
    { 
        get
        {
            return ClassSingleton<LibModel>.Get().GetFromOurWorldNoDry("map", ObjectId.ToString(), "lab_code");
        } 
    }

    /// <summary>
    /// Empty when the property is missing; other code compares it with "units" and "perks".
    /// </summary>
    public string ProductionType
    {
        get
        {
            if (Properties.ContainsKey("production_type"))
            {
                return Properties["production_type"].ToString();                
            }
            return string.Empty;
        }
    }

    public override string GetAnimationForCurrentState()
    {
        string animCode = string.Empty;
        if (ObjState is WorkingProcessState)
        {
            animCode = MapObject.SelectRandomAnimation(WorkingAnimationsList);
        }
        else if (ObjState is NormalState)
        {
            animCode = MapObject.SelectRandomAnimation(IdleAnimationsList);
        }
        // Returns an empty code when neither animation item is present, whatever the state.
        return AnimationItem != null || BasicAnimationItem != null ? animCode : string.Empty;
    }

    public override void EnableCurrentStateEffects()
    {
        EnableFreezeTransformsIfNeeded();
        // The linked units lab is put in its work state exactly when this factory is in
        // WorkingProcessState.
        SetWorkStateForUnitsLabBuilderMapObject();

        if (ObjState is WorkingProcessState)
        {
            EnableWorkingTransforms();
        }
        else if (ObjState is BuildingProcessState
            || ObjState is BuildingCancelState
            || ObjState is FreezeState
            || ObjState is WaitForNormalState)
        {
            DisableFreezeTransforms();
        }

    }


    public void SetWorkStateForUnitsLabBuilderMapObject()
    {
        if (UnitsLab != null)
        {
            var ul = UnitsLab as UnitsLabBuilderMapObject;
            
            if (ul != null)
            {
                ul.SetWorkState(ObjState is WorkingProcessState);
            }
		}
    }

    protected override Vector3 GetBSLocalScale()
    {
        return GetBSLocalScaleStatic();
    }

    public static Vector3 GetBSLocalScaleStatic()
    {
        return FACTORY_BS_LOCAL_SCALE;
    }

    /// <summary>
    /// A bubble is shown only after the tutorial, in builder mode, when the factory is unselected,
    /// not under construction and has a transform, and is either a units factory that can produce
    /// and is not working or a perks factory that is not working. In every other case the bubble
    /// goes back to the pool.
    /// </summary>
    public override void UpdateHintBubble()
    {
        if (ClassSingleton<LibModel>.Get().TutorialCompleted())
        {
            if (
                    ((CanProduce() && !(ObjState is WorkingProcessState)) && ProductionType == "units")
                    ||
                    ((!(ObjState is WorkingProcessState)) && ProductionType == "perks")
                )
            {
                if (!Selected && !(ObjState is BuildingProcessState) && MonoSingleton<App>.Get().AppState == AppState.Builder && ObjectTransform != null)
                {
                    if (!RequestAndSetupHintBubble())
                    {
                        return;
                    }

                    HintBubble bbl = _hintBubble.GetComponent<HintBubble>();

                    if (ProductionType == "perks")
                    {
                        if (CanProducePerks() == false)
                        {
                            bbl.UpdateHint(GlobalConstants.BubblesStrings.Full, string.Empty);
                        }
                        else
                        {
                            bbl.UpdateHint(GlobalConstants.BubblesStrings.Produce, string.Empty);
                        }
                    }
                    else
                    {
                        bbl.UpdateHint(GlobalConstants.BubblesStrings.Produce, "order");
                    }

                    // Returning here keeps the bubble; reaching the end of the method releases it.
                    return;
                }
            }
        }


        if (_hintBubble != null)
        {
            ReturnHintBubbleToPool();
        }
    }

    // Новый завод - определяется по классу объекта
    public bool NewFactory
    {
        get
        {
            if (!_inited)
            {
                // A factory counts as new when its Classes array contains "new_factory".
                _newFactory = Array.IndexOf(Classes, "new_factory") != -1;
            }
            return _newFactory;
        }
    }

    /// <summary>
    /// A new factory uses its per-map "limit"; others use the user-wide limit for their
    /// ProductionType.
    /// </summary>
    public int GetLimit()
    {
        int res = 0;
        if (NewFactory)
        {
            res = ClassSingleton<LibModel>.Get().Get("map", ObjectId.ToString(), "limit");
        }
        else
        {
            res = ClassSingleton<LibModel>.Get().Get("user", "limits", ProductionType);
        }

        return res;
    }

    public bool CanProduce()
    {// 2 способа определять, может ли завод производить юнитов 
        if (NewFactory)
        {// line + total < limit => true
            return GetCurrentUnits() < GetLimit();
        }
        else
        {// count < limits => true
            // This branch counts only "count", not "production". Example: count 10 with limits 10
            // gives false.
            int count = ClassSingleton<LibModel>.Get().Get("user", ProductionType, "count");
            int limits = GetLimit();
            return count < limits;
        }
    }

    /// <summary>
    /// Example: count 4, production 2 and limits 6 reach the limit, so this returns false and the
    /// bubble shows Full.
    /// </summary>
    private bool CanProducePerks()
    {
       int count = ClassSingleton<LibModel>.Get().Get("user", ProductionType, "count");
       int limits = ClassSingleton<LibModel>.Get().Get("user", "limits", ProductionType);
       int production = ClassSingleton<LibModel>.Get().Get("user", ProductionType, "production");
       bool perksFull = count + production >= limits;
       return perksFull == false;
    }
    
    public int GetOutUnitClass()
    {
       return ClassSingleton<LibModel>.Get().Get("map", ObjectId.ToString(), "out");
    }


    /// <summary>
    /// Returns LabUnit of the first unit whose ClassId matches, or false when none matches.
    /// </summary>
    public static bool IsGoldOreUnit(int in_altarUnitClass)
    {
        Dictionary<string, UnitDetails> units = AllUnits.GetAllUnits();

        foreach (var pair in units)
        {
            if (pair.Value.ClassId == in_altarUnitClass)
            {
                return pair.Value.LabUnit;
            }
        }
        return false;
    }


    /// <summary>
    /// The icon is set up only when the "out" class changes, so repeated calls for the same output
    /// leave it alone. Resetting to -1 outside the working state makes the next working state set
    /// the icon again.
    /// </summary>
    protected override void SetupIconForProgress()
    {
        ProgressBubble pBubble = _progressBubble.GetComponent<ProgressBubble>();

        if (pBubble == null)
            return;

        if (ObjState is WorkingProcessState)
        {
            int resIconClass = -1;

            resIconClass = ClassSingleton<LibModel>.Get().Get("map", ObjectId.ToString(), "out");
            if (resIconClass != -1 && _lastIconClassForProgress != resIconClass)
            {
                pBubble.SetupIcon(resIconClass);
            }
            _lastIconClassForProgress = resIconClass;
        }
        else
        {
            _lastIconClassForProgress = -1;
            pBubble.SwitchOffIcon();
        }
    }


    public int Line()
    {
        return ClassSingleton<LibModel>.Get().Get("map", ObjectId.ToString(), "line");
    }


    public int Total()
    {
        return ClassSingleton<LibModel>.Get().Get("factory_units", ObjectId.ToString(), "total");
    }


    public int GetCurrentUnits()
    {
        if (NewFactory)
        {
            return Line() + Total();
        }
        else
        {
           return  ClassSingleton<LibModel>.Get().Get("user", ProductionType,"count") +
                ClassSingleton<LibModel>.Get().Get("user", ProductionType, "production");
        }
    }

    /// <summary>
    /// Reads our_world["reinforce"][ObjectId], which maps unit-code strings to counts. Keys that
    /// are not numbers are skipped, and an empty dictionary is returned when either level is
    /// missing.
    /// </summary>
    public Dictionary<int, int> GetReinforce()
    {
        Dictionary<int, int> output = new Dictionary<int, int>();
        Dictionary<string, object> reinforce = DictionaryUtils.GetValueOrDefault(ClassSingleton<LibModel>.Get().our_world, "reinforce", null) as Dictionary<string, object>;
        if (reinforce == null)
            return output;

        Dictionary<string, object> factoryUnits = DictionaryUtils.GetValueOrDefault(reinforce, ObjectId.ToString(), null) as Dictionary<string, object>;
        if (factoryUnits == null)
            return output;

        int unitCode;
        foreach (var kvp in factoryUnits)
        {
            if (int.TryParse(kvp.Key, out unitCode))
            {
                output.Add(unitCode, (int)kvp.Value);
            }
        }

        return output;
    }
    
    /// <summary>
    /// Same shape as GetReinforce, but read from world["factory_units"].
    /// </summary>
    public Dictionary<int, int> GetFactoryUnits()
    {
        Dictionary<int, int> output = new Dictionary<int, int>();
        Dictionary<string, object> reinforce = DictionaryUtils.GetValueOrDefault(ClassSingleton<LibModel>.Get().world, "factory_units", null) as Dictionary<string, object>;
        if (reinforce == null)
            return output;

        Dictionary<string, object> factoryUnits = DictionaryUtils.GetValueOrDefault(reinforce, ObjectId.ToString(), null) as Dictionary<string, object>;
        if (factoryUnits == null)
            return output;

        int unitCode;
        foreach (var kvp in factoryUnits)
        {
            if (int.TryParse(kvp.Key, out unitCode))
            {
                output.Add(unitCode, (int)kvp.Value);
            }
        }

        return output;
    }

    /// <summary>
    /// Each unit code is mapped through the user's upgrades to a config. Example: 3 units costing
    /// 50 minerals with build time 10, plus 2 costing 20 minerals with build time 5, give 190
    /// minerals and time 40. Units without a config are skipped. With no reinforcements, only
    /// Factory is set and ReinforceCost stays unset.
    /// </summary>
    public ReinforceData GetReinforceCostAndTime()
    {
        ReinforceData res = new ReinforceData();

        Dictionary<int, int> units = GetReinforce();
        res.Factory = this;
        if (units.Count == 0) return res;
        res.ReinforceUnits = units;

        res.ReinforceCost = new Dictionary<ResourceType, CostValueType>();
        
        foreach (var pair in units)
        {
            int unitCode = ClassSingleton<LibModel>.Get().Get("user", "upgrades", pair.Key.ToString());
            Dictionary<string, object> config = LibProcessor.GetConfigUnitByCode(unitCode);
            if (config == null) continue;
            CostValueType unitCost = new CostValueType(0, (ResourceType)Enum.Parse(typeof(ResourceType), config["Resource"].ToString()));
            if (!res.ReinforceCost.ContainsKey(unitCost.Type))
            {
                res.ReinforceCost[unitCost.Type] = unitCost;
            }
            res.ReinforceCost[unitCost.Type].Value += (int)config["Cost"] * pair.Value;
            // вычисляем время
            res.Time += ((int)config["BuildTime"] * pair.Value);
        }

        return res;
    }

    /// <summary>
    /// Combines the factory's own CanBuildClasses with those of its lab's config; the lab part is
    /// added only when both lab id and lab code are nonzero and the config exists.
    /// </summary>
    public List<string> GetCanBuildUnits()
    {
        List<string> output = new List<string>();
        string[] localClasses = DictionaryUtils.GetValueOrDefault(Properties, "CanBuildClasses", null) as string[];
        if (localClasses != null)
        {
            output.AddRange(localClasses);
        }
        int labId = this.UnitsLabId;
        if (labId == 0)
            return output;

        int labCode = this.UnitsLabCode;
        if (labCode == 0)
            return output;

        Dictionary<string, object> labConfig = LibProcessor.GetConfigItemByCode(labCode);
        if (labConfig == null)
            return output;

        string[] labClasses = DictionaryUtils.GetValueOrDefault(labConfig, "CanBuildClasses", null) as string[];
        if (labClasses == null)
            return output;

        output.AddRange(labClasses);

        return output;
    }

    internal override bool IgnoreResChangedSound()
    {
        return true;
    }


	/// <summary>
	/// Gates are reset first; SetLights runs after the base handler and reads the controller of the
	/// current GameObject.
	/// </summary>
	protected override void GameObjectChanged()
	{
        if(GameObject != null)
        {
            FactoryController fc = GameObject.GetComponent<FactoryController>();
            if (fc != null)
            {
                fc.ResetGates();
            }
        }
	    base.GameObjectChanged();
		SetLights();
	}

    protected override Vector3 GetUpgradeBubblePosition()
    {
        Vector3 bblPos = base.GetUpgradeBubblePosition();
        // Moves the upgrade bubble one unit back on z from the base position.
        bblPos.z -= 1;
        return bblPos;
    }

	/// <summary>
	/// Does nothing without a game object or FactoryController; otherwise it also relights the
	/// linked military base.
	/// </summary>
	public void SetLights()
    {
        if (GameObject == null)
            return;

        FactoryController controller = GameObject.GetComponent<FactoryController>();
        if (controller == null)
            return;

        ColorsValues color = GetIndicatorColor();
        controller.LightColor = color;

        MilitaryBaseBuilderMapObject milBase = MilitarBase as MilitaryBaseBuilderMapObject;

        if(milBase != null)
        {
            milBase.SetLights();
        }
    }
    
    public ColorsValues GetIndicatorColor()
    {
        ColorsValues color = ColorsValues.Gray;
        
        if (MonoSingleton<App>.Get().BattleOrReplay())
        {
            color = ColorsValues.Gray;
        }
        else
        {
            Dictionary<string, object> worldToTempInto = MonoSingleton<App>.Get().AppState != AppState.Builder ? ClassSingleton<LibModel>.Get().visit_world : ClassSingleton<LibModel>.Get().our_world;
            Dictionary<string, object> origWorld = ClassSingleton<LibModel>.Get().world;
            ClassSingleton<LibModel>.Get().world = worldToTempInto;

            if (this.Total() == this.GetLimit())
            {
                color = ColorsValues.Green;
            }
            else if (this.GetCurrentUnits() == this.GetLimit())
            {
                color = ColorsValues.Yellow;
            }
            else
            {
                color = ColorsValues.Red;
            }	

            ClassSingleton<LibModel>.Get().world = origWorld;
		}

        return color;
    }

    /// <summary>
    /// Does nothing when there is no game object or FactoryController.
    /// </summary>
    public void OpenGate()
    {
        if (GameObject == null)
            return;

        FactoryController controller = GameObject.GetComponent<FactoryController>();
        if (controller == null)
            return;

        controller.PlayOpenGateAnimation();
    }
}
