/*
 * Resource-typed cost that compares the player's current amount of one resource, read from the
 * UserInfo singleton, against Value. The instance Enough and both static EnoughResources overloads
 * share one lookup.
 */
using System;

public class CostValueType : Cost
{
	public CostValueType (int val, ResourceType type)
	{
		Value = val;
		Type = type;
	}

    /// <summary>
    /// Among the constructors shown, only this one sets LootValue; the two-argument form leaves it
    /// at 0.
    /// </summary>
    public CostValueType(int val, ResourceType type, int lootVal) : this(val, type)
    {
        LootValue = lootVal;
    }
	
	public ResourceType Type{get; set;}
	
	public override string ToString ()
	{
		return string.Format ("[CostValueType: Value={0}, Type={1}]", Value, Type);
	}
    public override bool Enough()
    {
        return GetUserResourceCount(Type) >= Value;
	}
    /// <summary>
    /// Static checks for callers holding a cost object or a bare type and amount; they apply the
    /// same comparison as Enough.
    /// </summary>
    public static bool EnoughResources(CostValueType cost) { return GetUserResourceCount(cost.Type) >= cost.Value; }
    public static bool EnoughResources(ResourceType type, int value) { return GetUserResourceCount(type) >= value;}
        
    /// <summary>
    /// Maps each resource type to its UserInfo field. Types none, currency and unlisted ones give
    /// -1, so the check fails for any Value of 0 or more and passes only when Value is -1 or less.
    /// </summary>
    static int GetUserResourceCount(ResourceType type) 
    {
        switch(type)
        {
            case ResourceType.none: 		return -1;
			case ResourceType.builders: 	return MonoSingleton<UserInfo>.get.builders;
			case ResourceType.uranium:		return MonoSingleton<UserInfo>.get.uranium;
			case ResourceType.minerals:		return MonoSingleton<UserInfo>.get.minerals;
			case ResourceType.spice:		return MonoSingleton<UserInfo>.get.spice;
			case ResourceType.currency:		return -1;
			case ResourceType.energy:		return MonoSingleton<UserInfo>.get.energy;
			case ResourceType.gold_ore:     return MonoSingleton<UserInfo>.get.gold_ore;
        }
        return -1;
    }

    public override Type CostType {
        get { return typeof(ResourceType); }
    }
    public override Enum GetCostTypeValue() 
    {
        return Type;
    }
}
