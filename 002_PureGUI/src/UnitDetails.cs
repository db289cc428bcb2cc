/*
 * Describes one unit type. Class id, cost, code, level requirements and category classes are fixed
 * at construction, while availability and count fields are set from outside. The order units form
 * marks Available per factory. Current counts are read from the model by Code, and housing space
 * is loaded from the unit config and cached.
 */
using System.Collections.Generic;

public class UnitDetails : IScrollItemData
{
    /// <summary>
    /// Leaves cost, code, requirements at defaults and Classes null; only the full constructor sets
    /// them.
    /// </summary>
    public UnitDetails (int classId, bool available)
    {
        ClassId = classId;
        Available = available;
    }

    public UnitDetails (int classId, CostValueType unitCost, int unitCode, int level, 
        int requiredFactoryLevel, int requiredUnitLabLevel, int requiredAuroraLevel, bool available, string[] classes) :
        this(classId, available)
    {
        UnitCost = unitCost;
        Code = unitCode;
        Level = level;
        RequiredFactoryLevel = requiredFactoryLevel;
        RequiredUnitLabLevel = requiredUnitLabLevel;
        RequiredAuroraLevel = requiredAuroraLevel;
        Classes = classes;
    }

    public int ClassId
    {
        get;
        private set;
    }

    public CostValueType UnitCost
    {
        get;
        private set;
    }

    public int Code
    {
        get;
        private set;
    }

    public int Level
    {
        get;
        private set;
    }

    public int RequiredFactoryLevel
    {
        get;
        private set;
    }

    public int RequiredUnitLabLevel
    {
        get;
        private set;
    }

    public int RequiredAuroraLevel
    {
        get;
        private set;
    }

    public bool Available
    {
        get;
        set;
    }

    public bool IsNew;

    public int maxUnits;

    public int currentUnits;

    public int factoryId;

    public bool LabUnit
    {
        get;
        set;
    }

    public bool AuroraPerk
    {
        get;
        set;
    }

	public int OnlineUnitsInside;

    public string[] Classes
    {
        get;
        private set;
    }

    private int _housingSpace;

    public int GetCurrentCountInModel ()
    {
        // Reads the count under army, then the unit code, then "count" in the model.
        return ClassSingleton<LibModel>.get.Get("army", Code.ToString(), "count");
    }
	public int CurrentCountWithDonateQueue()
	{
		// Subtracts units listed as donated in the online state from the model count.
		return GetCurrentCountInModel() - OnlineStateManager.Instance.ReadOnlineStateAllUids ("my_donated_units", Code.ToString());
	}
    public int HousingSpace
    {
        get
        {
            // Zero means not loaded yet, so a unit whose config lacks the value, or gives 0, is
            // looked up again on every read.
            if (_housingSpace != 0)
            {
                return _housingSpace;
            }
            else
            {
                Dictionary<string, object> unitConfig = LibProcessor.GetConfigUnitByCode(Code);
                if (unitConfig != null)
                {
                    // Falls back to 0 when the key is absent; the cast expects a boxed int.
                    _housingSpace = (int)DictionaryUtils.GetValueOrDefault(unitConfig, "HousingSpace", (object)0);
                }
            }
            return _housingSpace;
        }
    }

    public string Name
    {
        get
        {
            // The class id as text.
            return ClassId.ToString();
        }
    }
}
