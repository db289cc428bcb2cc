/// <summary>
/// Action named beta_transfer_account_from_prod, built with fixed base arguments and no parameters.
/// </summary>
public class BetaTransferAccountFromProd : ActionBase
{
	public BetaTransferAccountFromProd()
		: base(40101, -1, 1, 0)
	{
	}

	public override string ActionName
	{
		get
		{
			return "beta_transfer_account_from_prod";
		}
	}
}
