/// <summary>
/// Sends "buy_spice_save_state" carrying only the given item code.
/// </summary>
public class BuySpiceSaveStateAction : ActionBase
{
    public BuySpiceSaveStateAction(int item_code) : base(40101, -1, 1, 0)
    {
        AddParameter("item_code", item_code);
    }

    public override string ActionName { get { return "buy_spice_save_state"; } }
}
