/*
 * Prices something in one of the user's crystal or booster resources. Affordability is checked by
 * comparing the amount, kept in the base Cost's Value, with the matching counter read from
 * UserInfo.get. CostType and GetCostTypeValue expose the resource kind as the CrystalType enum, so
 * callers can handle costs generically.
 */
using System;

public class CrystalCost : Cost
{
	public CrystalCost(int cost, CrystalType type)
	{
		this.Value = cost;
		this.Type = type;
	}
	
	public CrystalType Type { get; set; }
	/// <summary>
	/// Alias for the base Value, so setting Cost or Value changes the same number.
	/// </summary>
	public int Cost { get { return Value; } set { Value = value; } }

	public static bool EnoughResources(CrystalCost cost)
	{
		return GetUserResourceCount(cost.Type) >= cost.Value;
    }

	override public bool Enough()
    {
        return GetUserResourceCount(Type) >= Value;
    }

	/// <summary>
	/// Maps each resource kind to its UserInfo.get counter. none and unlisted values give -1, so a
	/// cost of 0 or more of such a type never counts as enough.
	/// </summary>
	private static int GetUserResourceCount(CrystalType type)
	{
        switch (type)
        {
            case CrystalType.entity_fr:
                return UserInfo.get.entity_fr;
            case CrystalType.entity_sh:
                return UserInfo.get.entity_sh ;
            case CrystalType.entity_cr:
                return UserInfo.get.entity_cr ;
            case CrystalType.shadow_fr:
                return UserInfo.get.shadow_fr ;
            case CrystalType.shadow_sh:
                return UserInfo.get.shadow_sh ;
            case CrystalType.shadow_cr:
                return UserInfo.get.shadow_cr ;
            case CrystalType.spirit_fr:
                return UserInfo.get.spirit_fr ;
            case CrystalType.spirit_sh:
                return UserInfo.get.spirit_sh ;
            case CrystalType.spirit_cr:
                return UserInfo.get.spirit_cr;
            case CrystalType.impulse_fr:
                return UserInfo.get.impulse_fr ;
            case CrystalType.impulse_sh:
                return UserInfo.get.impulse_sh ;
            case CrystalType.impulse_cr:
                return UserInfo.get.impulse_cr ;
            case CrystalType.statue_booster:
                return UserInfo.get.statue_booster;
            case CrystalType.none:
            default:
				return -1;
		}
	}

    override public Type CostType
    {
        get { return typeof(CrystalType); }
    }

    override public Enum GetCostTypeValue()
    {
        return Type;
    }
}
