/*
 * Plain data holder: reinforcement costs by resource, unit counts, time, factory and energy flag.
 */
using System.Collections.Generic;

public class ReinforceData
{
	public Dictionary<ResourceType, CostValueType> ReinforceCost;
	public Dictionary<int, int> ReinforceUnits;
	public int Time;
	public FactoryBuilderMapObject Factory;
	public bool Energy; 
}
