/// <summary>
/// Buys a shield by item code; SpiceNeeded unboxes spice_needed when present and is 1 otherwise.
/// </summary>
public class BuyShieldAction : ActionBase
{
	public int SpiceNeeded
	{
		get
		{
			if (Parameters.ContainsKey("spice_needed"))
			{
				return (int)Parameters["spice_needed"];
			}
			return 1;
		}
	}

	public BuyShieldAction(int item_code)
		: base(40101, -1, 1, 0)
	{
		AddParameter("item_code", item_code);
	}

	public override string ActionName
	{
		get
		{
			return "buy_shield";
		}
	}
}
