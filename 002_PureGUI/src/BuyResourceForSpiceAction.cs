/*
 * Buys an amount of one resource for spice, keeping the enum alongside the string name sent in
 * Parameters.
 */
using System.Collections.Generic;

public class BuyResourceForSpiceAction : ActionBase
{
	private ResourceType _resource;

	public int Amount
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "amount", (object)0);
		}
	}

	public ResourceType Resource
	{
		get
		{
			return _resource;
		}
	}

	public int SpiceNeeded
	{
		get
		{
			// Defaults to 1, not 0, when spice_needed is absent, while Amount reads back the
			// "amount" parameter that the constructor stores.
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "spice_needed", (object)1);
		}
	}

	public BuyResourceForSpiceAction(ResourceType resource, int amount)
		: base(40101, -1, 1, 0)
	{
		_resource = resource;
		AddParameter("resource", resource.ToString());
		AddParameter("amount", amount);
	}

	public override string ActionName
	{
		get
		{
			return "buy_resource_for_spice";
		}
	}
}
