/// <summary>
/// Action named beta_reset_account, built with fixed base arguments and no parameters.
/// </summary>
public class BetaResetAccount : ActionBase
{
	public BetaResetAccount()
		: base(40101, -1, 1, 0)
	{
	}

	public override string ActionName
	{
		get
		{
			return "beta_reset_account";
		}
	}
}
