/// <summary>
/// Sends "init_steam_txn" for an item code, adding the "sandbox" flag only on stage builds with
/// RealPaymentsOnStage enabled.
/// </summary>
public class InitSteamTransactionAction : ActionBase
{
    public InitSteamTransactionAction(int code) : base(40101, -1, 1, 0)
    {
        AddParameter("item_code", code);
        if (Feature.IsItStage() && MonoSingleton<URLSchemeManager>.get.RealPaymentsOnStage)
            AddParameter("sandbox", true);
    }

    public override string ActionName { get { return "init_steam_txn"; } }
}
