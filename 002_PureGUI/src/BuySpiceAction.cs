/*
 * Builds the "buy_spice" request for a purchase, carrying the item code, the payment transaction,
 * the configured subscription check and stage-only test flags. Execute passes its flags to the
 * base and plays the "buy_rubin" GUI sound only after a non-dry run whose result is null or empty.
 * SpiceAmount and Bonus read "spice_amount" and "_bonus" from the parameter map, with defaults of
 * 1 and 0.
 */
using System.Collections.Generic;

public class BuySpiceAction : ActionBase
{
    public BuySpiceAction(int item_code, Payments.PurchaseTransaction transaction) : base(40101, -1, 1, 0)
    {   
        AddParameter("check_subscriptions", ConfigConstants.check_subscriptions);
        // Both stage checks mean production builds never send "test_no_consume" or "sandbox".
        if (Feature.IsItStage() && DebugTool.TestNoConsume)
            AddParameter("test_no_consume", true);
        AddParameter("item_code", item_code);
        AddParameter("transaction", transaction);
        if (Feature.IsItStage() && MonoSingleton<URLSchemeManager>.get.RealPaymentsOnStage)
            AddParameter("sandbox", true);
    }

    public override string ActionName { get { return "buy_spice"; } }

    public override string Execute(bool dry = false, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        string result = base.Execute(dry, sendAndCommit, doNotLogGets, clearDryWorld);
        if (string.IsNullOrEmpty(result) && !dry)
            MapView.PlaySound2D("gui", "buy_rubin");
        return result;
    }

    public int SpiceAmount
    {
        get
        {
            return (int)Parameters.GetValueOrDefault<string, object>("spice_amount", 1);
        }
    }

    public int Bonus
    {
        get
        {
            return (int)Parameters.GetValueOrDefault<string, object>("_bonus", 0);
        }
    }
}
