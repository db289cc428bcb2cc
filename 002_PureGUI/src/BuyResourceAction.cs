/*
 * Buys by item code, and its getters read amount and spice_needed back from Parameters.
 */
using System.Collections.Generic;

public class BuyResourceAction : ActionBase
{
	public int SpiceNeeded
	{
		get
		{
			// The constructor adds neither key, so SpiceNeeded reads 1 and Amount reads 0 until
			// they are set.
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "spice_needed", (object)1);
		}
	}

	public int Amount
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "amount", (object)0);
		}
	}

	public BuyResourceAction(int item_code)
		: base(40101, -1, 1, 0)
	{
		AddParameter("item_code", item_code);
	}

	public override string ActionName
	{
		get
		{
			return "buy_resource";
		}
	}
}
