/// <summary>
/// Sends "check_cc_lvl" carrying the given level as "lvl_to_check".
/// </summary>
public class CheckCCLvlAction : ActionBase
{
    public CheckCCLvlAction(int level) : base(40101, -1, 1, 0)
    {
        AddParameter("lvl_to_check", level);
    }

    public override string ActionName { get { return "check_cc_lvl"; } }
}
