/*
 * Base cost holding a value and a loot value; by default it has no type and is always enough.
 */
using System;

public class Cost
{
	public Cost () {}
    public int Value {get; set;}
    public int LootValue { get; protected set; }
	public virtual Type CostType { get { return null; } }
	public virtual Enum GetCostTypeValue() {return null;}
    public virtual bool Enough() {return true;}
}
